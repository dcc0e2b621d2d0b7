using System.Xml;

namespace PrireTia.Print
{
    /// <summary>Reads a configuration file of the template folder; one that is not well-formed XML throws.</summary>
    public static class ConfigFileLoader
    {
        public static XmlDocument Load(string path)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.Load(path);
            return document;
        }
    }
}
