/*
 * A text line with an optional timestamp.
 */
using System;

internal struct DatedEntry
{
    private DateTime timestamp;
    private string text;

    public DateTime GetTimestamp()
    {
        return timestamp;
    }
    public void SetTimestamp(DateTime d)
    {
        timestamp = d;
    }
    public string GetText()
    {
        return text;
    }
    public void SetText(string s)
    {
        text = s;
    }

    public override string ToString()
    {
        // An entry whose timestamp is DateTime.MinValue, as ReceiptBatch.AddLine creates, prints
        // as its text alone.
        if (GetTimestamp() > DateTime.MinValue)
        {
            return string.Format("", GetTimestamp()) + "" + GetText();
        }
        return GetText();
    }
}
