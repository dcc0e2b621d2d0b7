/*
 * Writes XML text by hand to a StringWriter given through setOutput, which must come before any
 * other call. The closed flag marks whether the last start tag still awaits its closing
 * characters, so attributes may follow startTag until text, xml, another startTag or endTag writes
 * them.
 */
using System;
using System.IO;

namespace PrireTia.WebClient
{
    public class XmlSerializer
    {
        private StringWriter writer;
        private bool closed = true;

        public XmlSerializer()
        {

        }

        public void startTag(string name)
        {
            if (!closed) writer.Write(ResourceStrings.Get(-332960655));
            writer.Write('<');
            writer.Write(name);
            closed = false;
        }

        public void attribute(string name, string value)
        {
            // A null value writes no attribute; other values get three resource-defined
            // replacements before going between quotes.
            if (value == null) return;

            writer.Write(' ');
            writer.Write(name);
            writer.Write(ResourceStrings.Get(-332975231));
            writer.Write(value.Replace(ResourceStrings.Get(-332975224), ResourceStrings.Get(-332975216)).Replace(ResourceStrings.Get(-332969913), ResourceStrings.Get(-332975204)).Replace(ResourceStrings.Get(-332960674), ResourceStrings.Get(-332975189)));
            writer.Write('"');
        }

        public void text(string value)
        {
            if (!closed)
            {
                writer.Write(ResourceStrings.Get(-332960655));
                closed = true;
            }
            // The text is written as given, with no escaping; xml below does the same.
            writer.Write(value);
        }

        public void xml(string value)
        {
            if (!closed)
            {
                writer.Write(ResourceStrings.Get(-332960655));
                closed = true;
            }
            writer.Write(value);
        }

        public void endTag(string name)
        {
            if (!closed)
            {
                writer.Write(ResourceStrings.Get(-332960655));
                closed = true;
            }
            // Even right after a start tag, endTag first closes it and then writes a separate end
            // tag.
            writer.Write(ResourceStrings.Get(-332960647));
            writer.Write(name);
            writer.Write('>');
        }

        public void setOutput(StringWriter writer)
        {
            this.writer = writer;
        }

        public void flush()
        {
            this.writer.Flush();
        }


    }
}
