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

        public void startTag(string s1)
        {
            if (!closed) writer.Write(ResourceStrings.Get(-332960655));
            writer.Write('<');
            writer.Write(s1);
            closed = false;
        }

        public void attribute(string s1, string s2)
        {
            if (s2 == null) return;

            writer.Write(' ');
            writer.Write(s1);
            writer.Write(ResourceStrings.Get(-332975231));
            writer.Write(s2.Replace(ResourceStrings.Get(-332975224), ResourceStrings.Get(-332975216)).Replace(ResourceStrings.Get(-332969913), ResourceStrings.Get(-332975204)).Replace(ResourceStrings.Get(-332960674), ResourceStrings.Get(-332975189)));
            writer.Write('"');
        }

        public void text(string s)
        {
            if (!closed)
            {
                writer.Write(ResourceStrings.Get(-332960655));
                closed = true;
            }
            writer.Write(s);
        }

        public void xml(string s)
        {
            if (!closed)
            {
                writer.Write(ResourceStrings.Get(-332960655));
                closed = true;
            }
            writer.Write(s);
        }

        public void endTag(string s1)
        {
            if (!closed)
            {
                writer.Write(ResourceStrings.Get(-332960655));
                closed = true;
            }
            writer.Write(ResourceStrings.Get(-332960647));
            writer.Write(s1);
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
