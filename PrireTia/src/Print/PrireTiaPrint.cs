/*
 * Renders print definitions into a text block wrapped in an object element whose pages param
 * carries the page width, optionally inside a full HTML page. The GenerateHTML overloads differ in
 * how they choose a definition and supply data: from a definition file, by name from the loaded
 * Definitions, by receipt type and VAT status, or from typed objects. The file and receipt-type
 * overloads both hand off to the DataMessage overload that renders header, items and footer.
 * LoadDefintions must run before any member that reads the Definitions field. FixHTML and
 * ReplaceControls post-process output with the same node definitions, and the byte helpers add or
 * strip print markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrireTia.WebClient;
using PrireTia.Common;

namespace PrireTia.Print
{
    public class PrireTiaPrint
    {
        /// <summary>
        /// Filled by LoadDefintions and read by the name-based GenerateHTML overloads, FixHTML and
        /// ReplaceControls, which throw NullReferenceException while it is still null.
        /// </summary>
        public PrintDefinitions Definitions;

        /// <summary> Vstupný bod pre tlač dokumentu</summary>
        public PrireTiaPrint()
        {
        }

        /// <summary>Metoda LoadDefintions loading print defintions from json files on path
        /// path-lokácia definícií</summary>
        public void LoadDefintions(string path)
        {
            // A new instance replaces any set loaded earlier instead of adding to it.
            Definitions = new PrintDefinitions();
            Definitions.LoadFromDirectory(path);
        }

        /// <summary> Vráti formát tlače ako HTML</summary>
        /// <param name="definitions">tlačové definície</param>
        /// <param name="definitonPath">Názov definície (zvyčajne cesta na disku na subor definicie</param>
        /// <param name="printSettings">Nastavenia tlače .../param>
        /// <param name="dataMessage">Dáta na tlač z XML</param>
        /// <param name="id">Identifikačné údaje (obsahujú aj príznak neplatcu DPH)</param>
        /// <param name="kopia">Výstup je v tvare určenom pre tlač kópie dokladu</param>
        /// <param name="fullHTML">Ma sa vratit iba telo (false) HTML alebo cele HTML(true</param>
        /// <returns>Formát tlače v  HTML</returns>
        public string GenerateHTML(PrintDefinitions definitions, string definitonPath, PrintSettings printSettings, DataMessage dataMessage, IdentityData id, bool kopia, bool fullHTML)
        {
            // The path is read here and also handed to PrintDefinition as the definition's name; a
            // missing file throws before any output is built.
            string definition = System.IO.File.ReadAllText(definitonPath);

            if (printSettings.IgnoreCRLF)
            {
                // Strips every PrintDefinitions.NewLine from the raw text before it is parsed.
                definition = definition.Replace(PrintDefinitions.NewLine, String.Empty);
            }

            // Built against the definitions argument rather than the Definitions field.
            PrintDefinition pd = new PrintDefinition(definitions, definitonPath, definition);
            return GenerateHTML(pd, printSettings, dataMessage, id, kopia, fullHTML);
        }

        /// <param name="fullHTML">Ma sa vratit iba telo (false) HTML alebo cele HTML(true</param>
        public string GenerateHTML(PrintParams printParams, IdentityData id, string definition, bool fullHTML)
        {
            // Unknown names throw TemplateNotFound instead of yielding empty output.
            if (!Definitions.ContainsKey(definition))
            {
                throw new PrireTiaException(ErrorCodes.TemplateNotFound, "Nenájdená definícia " + definition + ". Je možné že presnahujete že je súbor nie je definovaný v StoreDefinition.zip a nie je zverejnený a certifikovaný v NCA.");
            }

            PrintDefinition structDef = Definitions[definition];
            StringBuilder sb = new StringBuilder();

            // A width set on the definition wins; a null or empty one falls back to the global
            // settings width, and the same value feeds the pages param below.
            string width = structDef.Width;

            if (String.IsNullOrEmpty(width))
            {
                width = Definitions.Settings.Width;
            }

            if (fullHTML)
            {
                AppendHeader(sb, structDef, Definitions.Settings);
            }

            // The object wrapper and its pages param are written whether or not fullHTML adds the
            // page around them.
            sb.AppendLine("<object type='text/plain'>\n<param name='pages' value='" + width + "'>\n");

            // Only free sections are rendered, in stored order, each with a null data context and
            // both boolean flags false.
            foreach (PrintSection p in structDef.FreeSections)
            {
                sb.Append(p.GetContentSimple(structDef, printParams, id, Definitions.Settings, null, false, false));
            }

            sb.AppendLine("</object>");

            if (fullHTML)
            {
                AppendFooter(sb);
            }

            return sb.ToString();
        }

        /// <param name="fullHTML">Ma sa vratit iba telo (false) HTML alebo cele HTML(true</param>
        public string GenerateHTML(DataMessage dataMessage, PrintSettings printSettings, IdentityData id, bool kopia, bool fullHTML)
        {
            string definition = string.Empty;

            // Tries "<receiptType>_neplatca" or "_platca" by VAT status, then the bare
            // receiptType. Error 2002 is raised only when both are missing.
            if (id.JeNeplatca)
            {
                definition = dataMessage.receiptType + "_neplatca";
            }
            else
            {
                definition = dataMessage.receiptType + "_platca";
            }

            // Example: receipt type R with JeNeplatca true tries "R_neplatca" and then "R"; the
            // error message names both.
            if (!Definitions.ContainsKey(definition))
            {
                if (!Definitions.ContainsKey(dataMessage.receiptType))
                {
                    throw new PrireTiaException(ErrorCodes.TemplateNotFound, "Nenájdená definícia " + definition + " ani " + dataMessage.receiptType);
                }
                definition = dataMessage.receiptType;
            }

            // From here the printSettings argument, not Definitions.Settings, supplies width and
            // header to the DataMessage overload.
            PrintDefinition structDef = Definitions[definition];

            return GenerateHTML(structDef, printSettings, dataMessage, id, kopia, fullHTML);
        }

        /// <summary>
        /// Closes the body and html elements that AppendHeader opens; callers add both only when
        /// fullHTML is true.
        /// </summary>
        internal static void AppendFooter(StringBuilder sb)
        {
            sb.Append("</body>\n</html>");
        }

        /// <summary>
        /// Writes the page head with an embedded stylesheet: the body rule gets a size from the
        /// definition width or the settings width, and each node definition with a non-empty
        /// HtmlStyle adds a line "key{style}" inside that body rule, in enumeration order.
        /// </summary>
        internal static void AppendHeader(StringBuilder sb, PrintDefinition definition, PrintSettings settings)
        {
            string width = definition.Width;
            if (String.IsNullOrEmpty(width))
            {
                width = settings.Width;
            }

            sb.AppendLine("<html>");
            sb.AppendLine("<head>");
            sb.AppendLine("<meta HTTP-EQUIV='Content-Type' CONTENT='text/html' charset='utf-8'>");
            sb.AppendLine("<title>Eknizky</title>");
            sb.AppendLine("<style type='text/css'>");
            sb.AppendLine("<!--");
            sb.AppendLine("body {");
            sb.AppendLine("size: " + width + " auto;");

            foreach (var nodeDef in settings.NodeDefs)
            {
                if (!String.IsNullOrEmpty(nodeDef.Value.HtmlStyle))
                {
                    sb.Append(' ');
                    sb.AppendLine(nodeDef.Key + "{" + nodeDef.Value.HtmlStyle + "}");
                }
            }

            sb.AppendLine("}");
            sb.AppendLine("-->");
            sb.AppendLine("</style>");
            sb.AppendLine("</head>");
            sb.AppendLine("<body>");
        }

        /// <summary>
        /// Renders arbitrary objects: header and footer sections each get their own data object,
        /// and each item is matched to an item section by the short Name of its runtime type.
        /// </summary>
        public string GenerateHTML(PrintDefinition pd, PrintSettings printSettings, IdentityData id, PrintParams customParams, object headerData, IEnumerable<object> itemData, object footerData, bool fullHTML)
        {
            StringBuilder sb = new StringBuilder();
            string width = pd.Width;
            if (String.IsNullOrEmpty(width))
            {
                width = printSettings.Width;
            }

            if (fullHTML)
            {
                AppendHeader(sb, pd, printSettings);
            }

            sb.AppendLine("<object type='text/plain'>\n<param name='pages' value='" + width + "'>\n");

            //print header
            if (pd.Header != null)
            {
                // Header and footer are optional here, unlike the DataMessage overload, which
                // appends both without a null check.
                sb.Append(pd.Header.GetContentSimple(pd, customParams, id, printSettings, headerData, false, false));
            }

            //print items
            if (itemData != null)
            {
                // Output follows itemData order; items whose type name has no section are skipped
                // silently, and null itemData skips the item block.
                foreach (object itemContext in itemData)
                {
                    var itemType = itemContext.GetType();
                    if (pd.Items.ContainsKey(itemType.Name))
                    {
                        sb.Append(pd.Items[itemType.Name].GetContentSimple(pd, customParams, id, printSettings, itemContext, false, false));
                    }
                }
            }
            
            //print footer
            if (pd.Footer != null)
            {
                sb.Append(pd.Footer.GetContentSimple(pd, customParams, id, printSettings, footerData, false, false));
            }

            // Appended without a trailing line break, as in the DataMessage overload; the
            // name-based overload adds one.
            sb.Append("</object>");

            if (fullHTML)
            {
                AppendFooter(sb);
            }

            return sb.ToString();
        }

        /// <param name="fullHTML">Ma sa vratit iba telo (false) HTML alebo cele HTML(true</param>
        public string GenerateHTML(PrintDefinition pd, PrintSettings printSettings, DataMessage dataMessage, IdentityData id, bool kopia, bool fullHTML)
        {
            // Sections render with the settings of the definitions pd was loaded with;
            // printSettings only supplies the width fallback and the HTML header.
            StringBuilder sb = new StringBuilder();
            // True only for formatted-text receipts; passed to every section and triggers the
            // marker pass after the footer.
            bool neplatneZaznamenanie;
            // Reused: idx first indexes items, then both idx and vstup hold character offsets into
            // the rendered text.
            int idx, vstup;

            // Appended after whichever label matches below, so a copy of a combined receipt is
            // labelled "Kombinovaný Kópia ".
            string kopiaHeader = kopia ? "Kópia " : String.Empty;

            string width = pd.Width;
            if (String.IsNullOrEmpty(width))
            {
                width = printSettings.Width;
            }

            // Later set to where the sections start; the head and the object opener before that
            // offset are copied unchanged by the marker pass.
            int printBeginIndex = 0;

            if (fullHTML)
            {
                AppendHeader(sb, pd, printSettings);
            }

            sb.AppendLine("<object type='text/plain'>\n<param name='pages' value='" + width + "'>\n");

            neplatneZaznamenanie = false;
            string specialInfoForPrintParams = string.Empty;
            // Branch order matters: a missing receiptId wins over every type test except formatted
            // text, so a combined receipt without receiptId is labelled "Zjednodušená evidencia";
            // unmatched types leave the label empty.
            if (String.IsNullOrEmpty(dataMessage.receiptId) && dataMessage.receiptType != EETReceiptType.ReceiptFormatedText)
            {
                specialInfoForPrintParams += "Zjednodušená evidencia " + kopiaHeader;
            }
            else if (EETReceiptType.ReceiptNotPrinted.Equals(dataMessage.receiptType) && (kopia || dataMessage.blank))
            {
                // Not-printed receipts are labelled only as a copy or a blank message; otherwise
                // they match no later branch and stay unlabelled.
                specialInfoForPrintParams += "Zaznamenanie neúčtovanej tržby " + kopiaHeader;
            }
            else if (EETReceiptType.ReceiptFormatedText.Equals(dataMessage.receiptType))
            {
                specialInfoForPrintParams += "Prázdne " + kopiaHeader;
                // Every formatted-text receipt lands here whether or not it has a receiptId, since
                // the first branch excludes that type; this is the only place the invalid flag is
                // set.
                neplatneZaznamenanie = true;
            }
            else if (EETReceiptType.Combined.Equals(dataMessage.receiptType))
            {
                specialInfoForPrintParams += "Kombinovaný " + kopiaHeader;
            }
            else if (EETReceiptType.OperativeEvidention.Equals(dataMessage.receiptType))
            {
                specialInfoForPrintParams += "Operatívna evidencia " + kopiaHeader;
            }
            else if (EETReceiptType.InlineText.Equals(dataMessage.receiptType))
            {
                specialInfoForPrintParams += "Inline f.text " + kopiaHeader;
            }

            // Stored under this key in the message's own PrintParams, which keeps the value after
            // the call.
            dataMessage.PrintParams["specialInfoForPrintParams"] = specialInfoForPrintParams;

            if (neplatneZaznamenanie)
            {
                // Example: LineLength 48 gives (48 - 17) / 2 = 15, so PadLeft(30) adds one '-' to
                // the 29-character text and PadRight fills it to 48. At LineLength 46 or less,
                // PadLeft adds nothing. The result is stored in those shared settings,
                // so it stays set for later calls.
                int delkaNulnehoTextu =  (pd.Definitions.Settings.LineLength - 17) / 2;
                pd.Definitions.Settings.NeplatnyDokladTxt = "N E P L A T N Ý * D O K L A D".PadLeft(delkaNulnehoTextu + 15, '-').PadRight(pd.Definitions.Settings.LineLength, '-') + PrintDefinitions.NewLine;
            }

            string dm;

            //Header
            //zachytavat text pred hlavickou, aby sa v pripade nahrady za neplatny doklad zachoval
            printBeginIndex = sb.Length;
            // Before and After sections are optional, but Header and Footer are dereferenced
            // directly, so this overload needs both.
            if (pd.BeforeHeader != null)
            {
                sb.Append(pd.BeforeHeader.GetContent(pd, dataMessage, null, id, pd.Definitions.Settings, kopia, neplatneZaznamenanie));
            }
            sb.Append(pd.Header.GetContent(pd, dataMessage, null, id, pd.Definitions.Settings, kopia, neplatneZaznamenanie));
            if (pd.AfterHeader != null)
            {
                sb.Append(pd.AfterHeader.GetContent(pd, dataMessage, null, id, pd.Definitions.Settings, kopia, neplatneZaznamenanie));
            }

            //Section
            string idxItemType = null;
            // Each item uses the section named by its printItemType, or by itemType when that is
            // empty; an unknown name aborts the whole render with ItemDefinitionNotExists.
            for (idx = 0; idx != dataMessage.items.Count; idx++)
            {
                idxItemType = dataMessage.items[idx].printItemType;

                if (String.IsNullOrEmpty(idxItemType))
                {
                    idxItemType = dataMessage.items[idx].itemType;
                }
                if (!pd.Items.ContainsKey(idxItemType) )
                {
                    throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.ItemDefinitionNotExists, "Neznámy ItemType " + idxItemType);
                }
                // Only items get a data context of their own; the surrounding sections receive
                // null.
                sb.Append(pd.Items[idxItemType].GetContent(pd, dataMessage, dataMessage.items[idx], id, pd.Definitions.Settings, kopia, neplatneZaznamenanie));
            }

            //Footer
            if (pd.BeforeFooter != null)
            {
                sb.Append(pd.BeforeFooter.GetContent(pd, dataMessage, null, id, pd.Definitions.Settings, kopia, neplatneZaznamenanie));
            }
            sb.Append(pd.Footer.GetContent(pd, dataMessage, null, id, pd.Definitions.Settings, kopia, neplatneZaznamenanie));
            if (pd.AfterFooter != null)
            {
                sb.Append(pd.AfterFooter.GetContent(pd, dataMessage, null, id, pd.Definitions.Settings, kopia, neplatneZaznamenanie));
            }

            // Rebuilds the text from printBeginIndex, inserting NeplatnyDokladTxt after every
            // second NewLine: with NL standing for NewLine, "a NL b NL c NL d NL e" becomes "a NL
            // b NL", marker, "c NL d NL", marker, "e".
            if (neplatneZaznamenanie)
            {
                //hladat a nahradzovat TextNeplatnoho dokladu za celou sekciou
                idx = 0;
                vstup = 0;
                string strConcated = sb.ToString();
                sb = new StringBuilder();
                // The part before the sections is copied first and never gets a marker.
                sb.Append(strConcated, 0, printBeginIndex);
                idx = printBeginIndex;
                dm = PrintDefinitions.NewLine;
                if (pd.IgnoreCRLF)
                {
                    // Under IgnoreCRLF, "</span>" followed by "\n" or " \n" becomes NewLine, so
                    // those span ends count as line breaks in the loop below.
                    strConcated = strConcated.Replace("</span>\n", PrintDefinitions.NewLine).Replace("</span> \n", PrintDefinitions.NewLine);
                    dm = PrintDefinitions.NewLine;
                }
                while (true)
                {
                    vstup = idx;
                    // Steps past two NewLine occurrences; vstup turns -1 as soon as one is
                    // missing.
                    for (int i = 0; i != 2; i++)
                    {
                        vstup = strConcated.IndexOf(dm, vstup);
                        if (vstup == -1)
                        {
                            break;
                        }
                        vstup += dm.Length;
                    }
                    if (vstup == -1)
                    {
                        // Fewer than two line breaks remain, so the tail is copied with no marker
                        // after it.
                        sb.Append(strConcated.Substring(idx));
                        break;
                    }

                    sb.Append(strConcated, idx, vstup - idx);
                    // Uses the text set earlier in this same call, since this block runs only when
                    // that assignment did.
                    sb.Append(pd.Definitions.Settings.NeplatnyDokladTxt);

                    idx = vstup;
                }
            }

            // Appended after the marker pass, so the closing tag is never counted or followed by a
            // marker.
            sb.Append("</object>");

            if (fullHTML)
            {
                AppendFooter(sb);
            }

            return sb.ToString();
        }

        /// <summary>
        /// For each node marked NoHtml, removes its bare opening tag "&lt;key&gt;" only where
        /// NewLine follows it directly; other occurrences and closing tags stay.
        /// </summary>
        public string FixHTML(string html)
        {
            foreach (var nodeDef in Definitions.Settings.NodeDefs)
            {
                if (nodeDef.Value.NoHtml)
                {
                    html = html.Replace("<" + nodeDef.Key + ">" + PrintDefinitions.NewLine, String.Empty);
                }
            }
            return html;
        }

        /// <summary>
        /// Turns markup into printer control strings: each node's start tag becomes its on string
        /// and, only when the start tag occurred, its end tag becomes its off string, both built
        /// with the settings encoding; a lone end tag therefore stays in the text.
        /// </summary>
        public string ReplaceControls(string textToPrinter)
        {
            string tag = null;

            foreach (PrintSettings.NodeDef nodeDef in Definitions.Settings.NodeDefs.Values)
            {
                tag = nodeDef.StartTagName;
                if (!string.IsNullOrEmpty(tag) && textToPrinter.IndexOf(tag) > -1)
                {
                    textToPrinter = textToPrinter.Replace(tag, nodeDef.PrintOnString(Definitions.Settings.Encoding));

                    tag = nodeDef.EndTagName;                   
                    if (!string.IsNullOrEmpty(tag))
                    {
                        textToPrinter = textToPrinter.Replace(tag, nodeDef.PrintOffString(Definitions.Settings.Encoding));
                    }
                }
            }
            return textToPrinter;
        }

        /// <summary>
        /// Fallback for WrapBytesWithTag when no encoding is passed; on .NET Core this code page
        /// needs a registered encoding provider or GetEncoding throws.
        /// </summary>
        internal static Encoding GetDefaultEncoding ()
        {
            return Encoding.GetEncoding("windows-1250");
        }

        /// <summary>
        /// Example: body "x" with tag "b" gives "&lt;print&gt;b&lt;/print&gt;x&lt;/print&gt;", the
        /// tag name between the first pair and a second closing marker after the body; an empty
        /// body or tag returns body unchanged.
        /// </summary>
        internal static string WrapWithTag (string body, string tagName)
        {
            if (!String.IsNullOrEmpty(tagName) && !String.IsNullOrEmpty(body))
            {
                return "<print>" + tagName + "</print>" + body + "</print>";
            }

            return body;
        }

        /// <summary>
        /// Byte form of WrapWithTag, except that an empty body is still wrapped; a null encoding
        /// falls back to GetDefaultEncoding.
        /// </summary>
        internal static byte[] WrapBytesWithTag (byte[] body, string tagName, Encoding encoding)
        {
            if (!String.IsNullOrEmpty(tagName))
            {
                if (encoding == null)
					encoding = GetDefaultEncoding ();

                byte[] prefix = encoding.GetBytes ("<print>" + tagName + "</print>");
                byte[] suffix = encoding.GetBytes ("</print>");

                return prefix.Concat (body).Concat (suffix).ToArray ();
            }

            return body;
        }

        /// <summary>
        /// Existing markers are stripped before the new tag is applied, and because removal runs
        /// first the encoding must already be non-null here; an empty tagName returns just the
        /// stripped body.
        /// </summary>
        internal static byte[] WrapBytesWithTags (byte[] body, string tagName, Encoding encoding)
        {
            body = RemoveTaggedBytes (body, encoding);
            if (!String.IsNullOrEmpty (tagName)) {
                return WrapBytesWithTag (body, tagName, encoding);    
            }

            return body;
        }

        /// <summary>
        /// Example: "&lt;print&gt;b&lt;/print&gt;x&lt;/print&gt;y" first loses
        /// "&lt;print&gt;b&lt;/print&gt;", then the "&lt;/print&gt;" after x, leaving "xy".
        /// </summary>
        internal static byte[] RemoveTaggedBytes (byte[] body, Encoding encoding)
        {
            // encoding must not be null. Each pass removes from the first "<print>" to the end of
            // the first "</print>", then the next "</print>" that closes the body. The loop
            // stops once either marker is absent.
            while (true) {
                int beginPos = BytesTools.IndexOf (body, encoding.GetBytes ("<print>"));
                int endPos = BytesTools.IndexOf (body, encoding.GetBytes ("</print>"));

                if (beginPos == -1 || endPos == -1) {
                    break;
                }

                byte[] endTag = encoding.GetBytes ("</print>");
                body = BytesTools.RemoveBytes (body, beginPos, endPos - beginPos + endTag.Length);

                int closePos = BytesTools.IndexOf (body, endTag);
                if (closePos != -1) {
                    body = BytesTools.RemoveBytes (body, closePos, endTag.Length);
                }
            }

            return body;
        }
    }
}
