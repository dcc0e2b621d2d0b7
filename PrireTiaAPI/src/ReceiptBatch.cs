/*
 * An in-memory list of log lines that Flush appends to a file as one block and then clears. Write
 * turns a trace event into one tab-separated line. Every line is stored with a DateTime.MinValue
 * timestamp, so it renders as bare text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal sealed class ReceiptBatch : List<DatedEntry>
{
    private int traceLevel;
    private string directory = string.Empty;
    private string filePath = string.Empty;

    public ReceiptBatch(string path, int traceLevel)
    {
        this.traceLevel = traceLevel;
        filePath = path;
        if (!string.IsNullOrEmpty(path))
        {
            // Filled only when a path is given. Otherwise GetDirectory returns an empty string.
            directory = Path.GetDirectoryName(path);
        }
    }
    public string GetFilePath()
    {
        return filePath;
    }
    public int GetTraceLevel()
    {
        return traceLevel;
    }
    public string GetDirectory()
    {
        return directory;
    }
    public void AddLine(string line)
    {
        DatedEntry entry = default(DatedEntry);
        entry.SetText(line);
        entry.SetTimestamp(DateTime.MinValue);
        Add(entry);
    }

    /// <summary>
    /// A trace event: its type and text, as one line.
    /// </summary>
    public void Write(PrireTia.PrireTia.TraceEventType eventType, string message)
    {
        AddLine(eventType + "\t" + message);
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        foreach (DatedEntry entry in this)
        {
            builder.AppendLine(entry.ToString());
        }
        return builder.ToString();
    }

    /// <summary>
    /// Without a file path the lines are simply discarded. If AppendAllText throws, Clear is not
    /// reached and the lines stay in the list.
    /// </summary>
    internal void Flush()
    {
        if (!string.IsNullOrEmpty(filePath))
        {
            File.AppendAllText(filePath, ToString());
        }
        Clear();
    }
}
