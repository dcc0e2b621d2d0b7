/*
 * Keeps a table of print definitions keyed by type, plus a table of sections keyed by type, and
 * loads both from a templates directory. The constructor fills the sections from assembly
 * resources whose names contain "sysdoc." and end in ".xml", and LoadFromDirectory later replaces
 * them. LoadFromDirectory first checks the directory hash through SecureDir. It then reads the
 * checksums, the settings and the optional validation config, and only after that clears and
 * refills both tables from sysdoc.*.xml and sys.*.* files. Reload and CalculateChecksum use the
 * path saved by the last LoadFromDirectory, so that load must run first or they work on an empty
 * path.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;

using PrireTia.WebClient;
using PrireTia.Tools;

namespace PrireTia.Print
{
    public partial class PrintDefinitions : Dictionary<string, PrintDefinition>
    {
        #region private fields
        /// <summary>
        /// Replaced on every LoadFromDirectory: it is read from the checksums file in the templates
        /// directory, or set to a new empty dictionary when that file is absent.
        /// </summary>
        private SerializableDictionary checksums = null;

        /// <summary>
        /// Parsed from the print settings file on each load; its IgnoreCRLF and Validations decide
        /// how the template files are read and checked.
        /// </summary>
        private PrintSettings settings;
        /// <summary>
        /// Set by LoadFromDirectory after the hash, directory and checksums steps succeed but
        /// before the settings file check, so a load that fails on a missing settings file still
        /// changes this path.
        /// </summary>
        private string templatesPath = string.Empty;
        #endregion

        #region public fields
        /// <summary>
        /// Sections keyed by their Type. The constructor fills it from embedded resources, and
        /// LoadFromDirectory clears it and refills it from the directory only, so embedded sections
        /// are not kept after a load.
        /// </summary>
        public Dictionary<string, PrintSection> EmbeddedSections = new Dictionary<string, PrintSection>();
        public static readonly string NewLine = Environment.NewLine;
        #endregion

        #region public constructor
        /// <summary>
        /// A resource section whose Type repeats makes Dictionary.Add throw here.
        /// </summary>
        public PrintDefinitions()
        {
            LoadEmbedded();
        }
        #endregion

        #region public properties
        public PrintSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public string TemplatesPath
        {
            get { return templatesPath; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Writing the hash first makes the hash check in LoadFromDirectory pass for the
        /// directory's current contents.
        /// </summary>
        public void Reload(bool calculateChecksum)
        {
            if(calculateChecksum)
                SecureDir.WriteDirectoryHash(templatesPath);
            
            LoadFromDirectory(templatesPath);
        }

        public void CalculateChecksum()
        {
            SecureDir.WriteDirectoryHash(templatesPath);
        }

        public void LoadFromDirectory(string path)
        {
            // On a mismatch the hash is rewritten only if a secret has been written; otherwise the
            // load stops with InvalidDirectoryHash. This check runs before the directory existence
            // test.
            if(!PrireTia.DisableSecureTemplates &&
               !SecureDir.CompareDirectoryHash(path, false))
            {//ak nesedí hash tak
                if(PrireTia.HasSecretWriten)
                {//ak existuje dané heslo ceširo           
                    SecureDir.WriteDirectoryHash(path);
                }
                else
                {
                    string msg = "Adresár šablon '" + path + "' nemá zodpovedajúcu kontrolu hashu '" + SecureDir.ComputeDirectoryHash(path) + 
                        "', pre ktorú neexistuje dané heslo. \r\nPoužite metódy CalculateChecksum\r\nalebo nastavte vlastnosť DisableSecureTemplates na true\r\n";
                    throw new PrireTiaException(ErrorCodes.InvalidDirectoryHash, msg);
                }
            }

            PrintDefinition printDefinition;

            System.IO.DirectoryInfo di = new DirectoryInfo(path);
            if(!di.Exists)
            {
                throw new PrireTiaException(ErrorCodes.DirectoryNotFound, "Neexistujúci adresár " + path);
            }

            string checksumsFile = Path.Combine(path, PrireTia.CHECKSUMS_SETTINGS);
            if(File.Exists(checksumsFile))
                this.checksums = (SerializableDictionary)StringSerializer.Deserialize(
                        File.ReadAllText(checksumsFile), typeof(SerializableDictionary));
            else
                this.checksums = new SerializableDictionary();

            string printSettingsFile = Path.Combine(path, PrireTia.PRINT_SETTINGS);            

            templatesPath = path;
            if(!File.Exists(printSettingsFile))
            {
                throw new PrireTiaException(ErrorCodes.FileNotFound, "Chýba súbor definícií " + printSettingsFile + "'");
            }

            string validateFile = Path.Combine(path, PrireTia.VALIDATE_XML);
            if(File.Exists(validateFile))
                ConfigFileLoader.Load(validateFile);


            string xml = File.ReadAllText(printSettingsFile);
            this.Settings = new PrintSettings(xml);

            // Validation rules come from the embedded resource, not from the directory, and must
            // be loaded before the loop below looks up Settings.Validations for each type.
            using(XmlTextReader reader = new XmlTextReader(GetResourceStream("PrireTia.sysdoc.valid.xml")))
            {
                reader.Read();
                Settings.LoadValidations(reader);
            }

            // Clearing happens only after the settings are parsed, so a failure up to here leaves
            // the previous tables intact, while a failure inside the loops leaves them partly
            // filled.
            Clear();
            EmbeddedSections.Clear();

            foreach(FileInfo fi in di.GetFiles("sysdoc.*.xml"))
            {
                string text = File.ReadAllText(fi.FullName);

                // Sections drop both NewLine and bare \n, while definition files below drop only
                // NewLine.
                if(Settings.IgnoreCRLF)
                    text = text.Replace(NewLine, string.Empty).Replace("\n", string.Empty);
                
                PrintSection section = null;

                using(XmlTextReader reader = new XmlTextReader(new StringReader(text)))
                {
                    // With no resolver, external DTDs and entities referenced by a template are
                    // not fetched.
                    reader.XmlResolver = null;
                    // An empty file gives no section and is skipped.
                    if(reader.Read())
                    {
                        section = PrintSection.ReadFromXml(reader, this);
                    }
                }

                if(section != null)
                {
                    if(EmbeddedSections.ContainsKey(section.Type))
                    {
                        throw new PrireTiaException(ErrorCodes.DuplicitFileDefinition, 
                            "Dvojitá definícia '" + section.Type + "' šablony " + fi.FullName);                        
                    }
                    EmbeddedSections.Add(section.Type, section);
                }
            }

            foreach(FileInfo fi in di.GetFiles("sys.*.*"))
            {
                // Upper-casing makes the prefix and settings-file comparisons case-insensitive,
                // e.g. "sys.print.x" matches "SYS.PRINT.".
                string fileNameUpper = fi.Name.ToUpper();
                if(fileNameUpper.StartsWith("SYS.PRINT."))//ignoruj header a footer
                    continue;

                string text = null;

                if(fileNameUpper.StartsWith("SYS."))
                {
                    if(fileNameUpper != PrireTia.PRINT_SETTINGS.ToUpper())
                    {//ignoruj príznakový súbor s nastavením šablón
                        text = File.ReadAllText(fi.FullName);//NEPOUZIVAT TrimEnd();
                        
                        if(Settings.IgnoreCRLF)
                            text = text.Replace(NewLine, string.Empty);
                    }
                }

                if(text != null)
                {
                    printDefinition = new PrintDefinition(this, fi.FullName, text);
                    printDefinition.IgnoreCRLF = Settings.IgnoreCRLF;

                    // Two files with the same Type stop the load, and the message names the new
                    // file and the one already added.
                    if(ContainsKey(printDefinition.Type))
                    {
                        string exists = this[printDefinition.Type].FileName;
                        throw new PrireTiaException(ErrorCodes.DuplicitFileDefinition, "Dvojitá definícia '" + printDefinition.Type + "' súbor '" + fileNameUpper + "' -> '" + exists + "'");
                    }

                    //bol dany doklad typu na validaciu
                    if(Settings.Validations.ContainsKey(printDefinition.Type))
                        printDefinition.Validate(Settings.Validations[printDefinition.Type]);

                    Add(printDefinition.Type, printDefinition);
                }
            }
        }

        /// <summary>
        /// Every embedded resource whose name ends in ".xml" and contains "sysdoc." is parsed; a
        /// resource that gives nothing to read is skipped.
        /// </summary>
        protected void LoadEmbedded()
        {
            string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();

            if(resources != null && resources.Length > 0)
            {
                foreach(string resource in resources)
                {
                    if(resource.EndsWith(".xml") && resource.Contains("sysdoc."))
                    {
                        using(Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                        {
                            using(XmlTextReader reader = new XmlTextReader(stream))
                            {
                                if(reader.Read())
                                {
                                    PrintSection section = PrintSection.ReadFromXml(reader, this);
                                    EmbeddedSections.Add(section.Type, section);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the name is not a resource of this assembly; the caller owns and
        /// disposes the stream.
        /// </summary>
        public Stream GetResourceStream(string resource)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
        }

        /// <summary>
        /// Reads the whole resource as text; a missing resource makes the StreamReader constructor
        /// throw because the stream is null.
        /// </summary>
        public string GetResource(string resource)
        {
            string text = string.Empty;
            using(Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                using(StreamReader sReader = new StreamReader(stream))
                    text = sReader.ReadToEnd();
            return text;
        }

        /// <summary>
        /// Looks up the key "SYSDOC." + type, so type "X" finds "SYSDOC.X"; a missing key throws
        /// TemplateNotFound rather than returning null.
        /// </summary>
        public PrintDefinition GetUnsentDefinition(string type)
        {
            string name = "SYSDOC." + type;
            if(ContainsKey(name))
            {
                return this[name];
            }
            else
            {
                throw new PrireTiaException(ErrorCodes.TemplateNotFound, "Nebola nájdená embedded šablona zadaného typu dokladu '" + name);
            }
        }
        #endregion

    }
}
