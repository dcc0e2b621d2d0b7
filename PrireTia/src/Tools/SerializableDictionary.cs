/*
 * Lets XmlSerializer handle a Dictionary by implementing IXmlSerializable itself. WriteXml writes
 * one item element per pair, each holding a key and a value element, and each content is written
 * by a serializer built for TKey or TValue. ReadXml expects exactly that layout back and fills the
 * dictionary entry by entry.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PrireTia.Tools
{
    /// <summary>
    /// A dictionary that the XmlSerializer can write and read: one item element per entry, with
    /// its key and value elements.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            // Checked before moving on: an empty dictionary element has no end tag, so after
            // stepping past it nothing is left to read.
            bool empty = reader.IsEmptyElement;
            reader.Read();
            if (empty)
                return;

            // The None test stops at the end of input. Whitespace and comments between entries
            // fall into the skip branch below.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }
                // Each entry must be item, then key, then value, in that order. Any other element
                // name makes ReadStartElement throw.
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // The indexer, not Add, so a repeated key keeps its last value instead of
                // throwing.
                this[key] = value;
                reader.MoveToContent();
            }
            // Consumes the dictionary's own end tag, leaving the caller's reader just past this
            // element.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>String keys and values, as the template checksums file holds them.</summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary : SerializableDictionary<string, string>
    {
    }
}
