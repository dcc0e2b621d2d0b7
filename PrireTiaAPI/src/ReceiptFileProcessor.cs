/*
 * Reads one XML import file that describes either a register document or a special command, runs
 * it through the given PrireTiaAPI instance, can write an XML result file, and then deletes or
 * moves the input. ProcessImportFile makes a single forward pass with an XmlTextReader. When it
 * meets the header, items or payments element, it hands that same reader to ReadReceiptHeader,
 * ImportItems or ImportPayments, which read attributes or advance the reader in place. The header
 * element therefore has to come before the items and payments elements. After parsing, a non-empty
 * command takes precedence over any parsed document. Result, processed and error file names are
 * built from path templates by BuildFileName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using PrireTiaAPI;



// Functions for processing data
internal sealed class ReceiptFileProcessor
{
    // reads real numbers from XML
    internal static double ReadDoubleAttribute(System.Xml.XmlReader reader, string attributeName)
    {
        string value = reader.GetAttribute(attributeName);
        if (!string.IsNullOrEmpty(value)) return Convert.ToDouble(value, PrireTiaAPI.PrireTiaAPI.culture);
        return 0;
    }


    // importuje platidla z XML suboru
    private static void ImportPayments(System.Xml.XmlReader reader, RegisterReceiptRequest request)
    {
        // Payments are collected here and attached to the request only after the whole container
        // has been read.
        List<Platidlo> payments = new List<Platidlo>();


        // importuju vsetky platidla
        while (true)
        {
            // The reader enters positioned on the opening container element and leaves on its
            // closing tag, or at the end of the stream when the container has none (written
            // empty). The outer loop then continues after the container without seeing the child
            // elements again.
            if (reader.EOF || reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.LocalName == StringResources.GetString(797355656)) break;
            // Matching is by local name at any depth, so any other element inside the container is
            // stepped over.
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName == StringResources.GetString(797355705))
            {
                Platidlo payment = new Platidlo();
                // The amount passes through double before decimal, and Convert.ToDecimal(double)
                // keeps at most 15 significant digits.
                payment.HodnotaM = Convert.ToDecimal(ReadDoubleAttribute(reader, StringResources.GetString(797360562)));
                // Both amounts hold the same value and the rate is fixed at 1, so every imported
                // payment is taken in a single currency.
                payment.Hodnota = payment.HodnotaM;
                payment.Kurz = 1;

                string paymentType = reader.GetAttribute(StringResources.GetString(797355691));
                // If the type attribute is missing or matches none of the five strings, Typ keeps
                // its default value.
                if (paymentType == StringResources.GetString(797355737))
                    payment.Typ = TypPlatidla.P1;
                else if (paymentType == StringResources.GetString(797355728))
                    payment.Typ = TypPlatidla.P2;
                else if (paymentType == StringResources.GetString(797355719))
                    payment.Typ = TypPlatidla.P3;
                else if (paymentType == StringResources.GetString(797355774))
                    payment.Typ = TypPlatidla.P4;
                else if (paymentType == StringResources.GetString(797355765))
                    payment.Typ = TypPlatidla.P5;

                payments.Add(payment);
            }
            // This read is needed on every pass, including the first, where the reader still sits
            // on the container start tag; without it the loop would never move.
            reader.Read();
        }


        // pridavam platidla do requestu
        if (payments.Count > 0)
        {
            // The Platidla object is built from the request's GetAmount value. A container with no
            // payment elements leaves request.Platidla untouched. The request comes from the
            // header read earlier, so the header must already have been parsed.
            request.Platidla = new Platidla(Convert.ToDecimal(request.GetAmount()));
            request.Platidla.PouzitePlatidla = payments.ToArray();
        }
    }


    // importuje polozky z XML suboru
    private static void ImportItems(System.Xml.XmlReader reader, PokladnicnyDokladParams receipt)
    {
        // importuju vsetky polozky
        while (true)
        {
            // Uses the same stopping rule as ImportPayments: the container's end tag, or the end
            // of the stream for an empty container.
            if (reader.EOF || reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.LocalName == StringResources.GetString(797360168)) break;
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName == StringResources.GetString(797361658))
            {
                PokladnicnyDokladPolozka item = new PokladnicnyDokladPolozka();
                item.Nazov = reader.GetAttribute(StringResources.GetString(797361632));
                item.RefId = reader.GetAttribute(StringResources.GetString(797361442));
                // Enum.Parse throws when the type attribute is missing or is not a member name,
                // and the whole import then fails.
                item.TypPolozky = (PokladnicnyDokladTypPolozky) Enum.Parse(typeof(PokladnicnyDokladTypPolozky), reader.GetAttribute(StringResources.GetString(797361647)));
                // Missing quantity, VAT rate or price attributes become 0 through
                // ReadDoubleAttribute, not an error.
                item.Pocet = ReadDoubleAttribute(reader, StringResources.GetString(797361457));
                item.SadzbaDPH = ReadDoubleAttribute(reader, StringResources.GetString(797361061));
                item.Cena = ReadDoubleAttribute(reader, StringResources.GetString(797361469));
                // A missing voucher attribute becomes an empty string, whereas missing name and
                // RefId stay null.
                item.CisloPoukazu = reader.GetAttribute(StringResources.GetString(797361481)) ?? string.Empty;
                // Copies the attribute into the item's print parameters under the same name; the
                // value is null when the attribute is absent.
                item.AddPrintParam(StringResources.GetString(797355756), reader.GetAttribute(StringResources.GetString(797355756)));
                // receipt is set only when the header declared the receipt kind, so items need
                // that header to appear before them in the file.
                receipt.PridajPolozku(item);
            }
            reader.Read();
        }
    }


    /// <summary>
    /// Fills a path template. For example, a template that is just a directory such as out\ with
    /// input C:\in\a.xml first becomes out\a.xml, and then the OKP, SID, tick and input-name
    /// placeholders are replaced in that order.
    /// </summary>
    private static string BuildFileName(string inputFile, string template, string sid, string okp)
    {
        string result = template;
        // When the template names no file, the input's file name is appended; any placeholder text
        // inside that name is then replaced by the steps below.
        if (string.IsNullOrEmpty(Path.GetFileName(template))) result = Path.Combine(result, Path.GetFileName(inputFile));
        // OKP and SID are made safe for file names. A null or empty value removes its placeholder,
        // because string.Replace with a null replacement deletes the match.
        result = result.Replace(StringResources.GetString(797355548), ToFileNamePart(okp));
        result = result.Replace(StringResources.GetString(797355534), ToFileNamePart(sid));
        // The current DateTime tick count makes names from successive runs differ, so File.Move is
        // less likely to collide with an existing target.
        result = result.Replace(StringResources.GetString(797355583), System.DateTime.Now.Ticks.ToString());
        // This replacement runs last, so placeholder text inside the input name is not expanded
        // here; Path.GetFileName leaves no directory part in it.
        result = result.Replace(StringResources.GetString(797355569), System.IO.Path.GetFileName(inputFile));
        return result;
    }


    // hodnota dosadzovana do nazvu suboru nesmie obsahovat oddelovace ani odkaz na nadradeny priecinok
    private static string ToFileNamePart(string value)
    {
        // Null and empty values are returned unchanged, so BuildFileName still removes the
        // placeholder.
        if (string.IsNullOrEmpty(value)) return value;
        char[] invalid = Path.GetInvalidFileNameChars();
        StringBuilder sb = new StringBuilder(value.Length);
        // Each character the platform rejects in file names becomes an underscore, for example a/b
        // becomes a_b.
        foreach (char c in value) sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
        string part = sb.ToString();
        // A value made only of dots and spaces, such as .. , would name the current or parent
        // folder; its dots become underscores, so .. turns into __.
        if (part.Trim('.', ' ').Length == 0) part = part.Replace('.', '_');
        return part;
    }


    /// <summary>
    /// Copies the header attributes into the request without moving the reader. The six amounts go
    /// to SetAmounts, where a missing attribute becomes 0, and the remaining attributes are applied
    /// only to request kinds that support them.
    /// </summary>
    private static void ReadReceiptHeader(System.Xml.XmlReader reader, RegisterReceiptRequest request)
    {
        // nacitanie objemu dokladu
        request.SetAmounts(ReadDoubleAttribute(reader, StringResources.GetString(797360562)), ReadDoubleAttribute(reader, StringResources.GetString(797360329)), ReadDoubleAttribute(reader, StringResources.GetString(797360374)), ReadDoubleAttribute(reader, StringResources.GetString(797360350)), ReadDoubleAttribute(reader, StringResources.GetString(797360309)), ReadDoubleAttribute(reader, StringResources.GetString(797360265)));


        // ulozenie externeho IC
        String extId = reader.GetAttribute(StringResources.GetString(797355554));
        // A non-empty external ID is stored both as a print parameter and as ExtId.
        if (!string.IsNullOrEmpty(extId))
        {
            request.AddPrintParam(StringResources.GetString(797355554), extId);
            request.ExtId = extId;
        }


        // cislo faktury
        String nrFakt = reader.GetAttribute(StringResources.GetString(797360467));
        // The invoice number is kept only for invoice-payment requests and is ignored for all
        // other kinds.
        if (!string.IsNullOrEmpty(nrFakt) && request is UhradaFakturyParams) ((UhradaFakturyParams) request).CisloFaktury = nrFakt;


        string stornoIC = reader.GetAttribute(StringResources.GetString(797360511));
        // The cancel marker is compared with the same resource string that the result files write
        // for a successful status.
        if (!string.IsNullOrEmpty(stornoIC) && stornoIC == StringResources.GetString(797360497))
        {
            // Deposits and withdrawals ignore the cancel data. ParseExact throws when the date
            // attribute is missing or does not fit the format, and that exception leaves
            // ProcessImportFile.
            if (request is PokladnicnyDokladParams)
            {
                ((PokladnicnyDokladParams) request).CisloParagonu = reader.GetAttribute(StringResources.GetString(797360486));
                ((PokladnicnyDokladParams) request).Datum = DateTime.ParseExact(reader.GetAttribute(StringResources.GetString(797355598)), StringResources.GetString(797355644), CultureInfo.InvariantCulture);
            }
            else if (request is UhradaFakturyParams)
            {
                ((UhradaFakturyParams) request).CisloParagonu = reader.GetAttribute(StringResources.GetString(797360486));
                ((UhradaFakturyParams) request).Datum = DateTime.ParseExact(reader.GetAttribute(StringResources.GetString(797355598)), StringResources.GetString(797355644), CultureInfo.InvariantCulture);
            }
        }
    }


    // import dokladov z XML suboru
    internal static PrireTiaAPISendStatus ProcessImportFile(PrireTiaAPI.PrireTiaAPI api, PrireTiaAPI.PrireTiaAPI.ImportujDokladParams pars)
    {
        // overenie, ci existuje vstupny subor
        if (!File.Exists(pars.VstupnySubor))
        {
            // Returns early without deleting or moving anything, because there is no file to
            // handle.
            return new PrireTiaAPISendStatus { OK = false, ErrorCode = 8013, Message = StringResources.GetString(797355618) + pars.VstupnySubor + StringResources.GetString(797355413) };
        }


        // Each document kind keeps its own typed variable so the dispatch after parsing can call
        // the matching API method, while request always points to the header parsed most recently.
        RegisterReceiptRequest request = null;
        PokladnicnyDokladParams receipt = null;
        VkladParams deposit = null;
        VyberParams withdrawal = null;
        UhradaFakturyParams invoicePayment = null;
        PrireTiaAPISendStatus status = null;

        // commandSucceeded starts false, so an unrecognised command is reported as a failure.
        bool commandSucceeded = false;
        string okp = string.Empty;
        string fcSID = string.Empty;
        string command = string.Empty;

        // processed decides whether the finally block routes the input to the processed location
        // or to the error location.
        bool processed = false;
        // This try has no catch. A parse or API exception still passes through the finally block,
        // which handles the input as unprocessed, and then reaches the caller.
        try
        {
            // The using block closes the reader, and with it the input file, before the finally
            // block deletes or moves that file.
            using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(pars.VstupnySubor))
            {
                // cyklus pre kazdy element
                while (reader.Read())
                {
                    // Only start tags drive dispatch; the helper methods consume their own child
                    // nodes.
                    if (reader.NodeType != System.Xml.XmlNodeType.Element) continue;


                    // ----- platbovy doklad -----
                    if (reader.LocalName == StringResources.GetString(797360534))
                    {
                        // An unknown type creates nothing and leaves request as it was. If a file
                        // holds several headers, each kind keeps its last instance, and dispatch
                        // below prefers receipt, then deposit, withdrawal and invoice payment.
                        string receiptType = reader.GetAttribute(StringResources.GetString(797360516));
                        if (receiptType == StringResources.GetString(797361690))
                        {
                            receipt = new PokladnicnyDokladParams();
                            request = receipt;
                            ReadReceiptHeader(reader, request);
                        }
                        else if (receiptType == StringResources.GetString(797375288))
                        {
                            deposit = new VkladParams();
                            request = deposit;
                            ReadReceiptHeader(reader, request);
                        }
                        else if (receiptType == StringResources.GetString(797375279))
                        {
                            withdrawal = new VyberParams();
                            request = withdrawal;
                            ReadReceiptHeader(reader, request);
                        }
                        else if (receiptType == StringResources.GetString(797360274))
                        {
                            invoicePayment = new UhradaFakturyParams();
                            request = invoicePayment;
                            ReadReceiptHeader(reader, request);
                        }
                    }


                    // ----- polozky dokladu -----
                    else if (reader.LocalName == StringResources.GetString(797360168)) ImportItems(reader, receipt);


                    // ----- platidla -----
                    else if (reader.LocalName == StringResources.GetString(797355656)) ImportPayments(reader, request);


                    // ----- zoznam prikazov -----
                    else if (reader.LocalName == StringResources.GetString(797355394))
                    {
                        // fcSID becomes null when the attribute is absent, and it is later used in
                        // file names and in the result XML.
                        fcSID = reader.GetAttribute(StringResources.GetString(797355445));
                    }


                    // ----- nazov prikazu -----
                    else if (reader.LocalName == StringResources.GetString(797355434))
                    {
                        // This skips forward from the command-list element until it reaches the
                        // element that holds the command name, or the end of the stream when the
                        // file has none.
                        while (true)
                        {
                            reader.Read();
                            if (reader.LocalName == StringResources.GetString(797355479) || reader.EOF) break;
                        }

                        // At this point the reader is on the name element or at the end of the
                        // stream.
                        if (reader.LocalName == StringResources.GetString(797355479))
                        {
                            // One more read moves onto the element's content node, whose Value is
                            // taken as the command.
                            reader.Read();
                            command = reader.Value;
                        }
                    }
                }
            }


            // vykreslenie specialneho prikazu
            string outputFile;
            string commandMessage;
            // A command takes precedence: when one is present, any document parsed from the same
            // file is not sent.
            if (!string.IsNullOrEmpty(command))
            {
                commandMessage = string.Empty;
                // Any command string matched by none of the branches below keeps these values, so
                // the result file reports a failure with an empty message.
                commandSucceeded = false;

                // ----- otvorenie zasuvky -----
                if (command == StringResources.GetString(797355465))
                {
                    // Opens the drawer with type X and takes its OK flag and message as the
                    // outcome.
                    PrireTiaAPI.OtvorZasuvkuStatus drawerStatus = api.OtvorZasuvku(new PrireTiaAPI.OtvorZasuvkuPars { Typ = TypZasuvky.X });
                    commandSucceeded = drawerStatus.OK;
                    commandMessage = drawerStatus.Message;
                }


                // ----- kopia dokladu -----
                else if (command == StringResources.GetString(797355511))
                {
                    // Prints a copy through KopiaDokladu and takes its OK flag and message as the
                    // outcome.
                    PrireTiaAPIKopiaStatus copyStatus = api.KopiaDokladu(new PrireTiaAPI.PrireTiaAPIKopiaPars { TlacVystup = TlacVystup.Tlacit });
                    commandSucceeded = copyStatus.OK;
                    commandMessage = copyStatus.Message;
                }


                // ----- X a Z pariky -----
                else if (command == StringResources.GetString(797355295) || command == StringResources.GetString(797355274))
                {
                    // Both command strings run the same PredbeznaUzavierka call with printing.
                    PredbeznaUzavierkaStatus closureStatus = api.PredbeznaUzavierka(new PredbeznaUzavierkaPars { TlacVystup = TlacVystup.Tlacit });
                    commandSucceeded = closureStatus.OK;
                    commandMessage = closureStatus.Message;
                }


                // ----- neodoslane doklady -----
                else if (command == StringResources.GetString(797355317) || command == StringResources.GetString(797355299))
                {
                    // The return value of OdosliNeodoslane is not read, so this command is always
                    // reported as successful.
                    api.OdosliNeodoslane(new PrireTiaAPI.PrireTiaAPIOdosliNeodoslaneParams());
                    commandSucceeded = true;
                    commandMessage = string.Empty;
                }


                // ----- test spojenia -----
                else if (command == StringResources.GetString(797355335))
                {
                    // The connection test calls nothing and simply reports success.
                    commandSucceeded = true;
                    commandMessage = string.Empty;
                }


                // vytvorenie vystupneho suboru
                if (!string.IsNullOrEmpty(pars.VystupnySubor))
                {
                    // No document was sent, so the OKP placeholder is given an empty value.
                    outputFile = BuildFileName(pars.VstupnySubor, pars.VystupnySubor, fcSID, string.Empty);
                    using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(outputFile, Encoding.UTF8))
                    {
                        writer.Namespaces = true;
                        // Writes a root element and a status child, both with the same prefix and
                        // namespace.
                        writer.WriteStartElement(StringResources.GetString(797355377), StringResources.GetString(797355365), StringResources.GetString(797355142));
                        writer.WriteStartElement(StringResources.GetString(797355377), StringResources.GetString(797355394), StringResources.GetString(797355142));
                        // The status attribute holds one resource string for success and another
                        // for failure.
                        if (commandSucceeded) writer.WriteAttributeString(StringResources.GetString(797355213), StringResources.GetString(797360497));
                        else writer.WriteAttributeString(StringResources.GetString(797355213), StringResources.GetString(797355263));
                        // Command results write a fixed resource value here, whereas document
                        // results write the status's ErrorCode in the same attribute.
                        writer.WriteAttributeString(StringResources.GetString(797355251), StringResources.GetString(797353483));
                        writer.WriteAttributeString(StringResources.GetString(797355038), fcSID);
                        writer.WriteAttributeString(StringResources.GetString(797355020), StringResources.GetString(797355070));
                        writer.WriteAttributeString(StringResources.GetString(797355060), StringResources.GetString(797355043));
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        // The message is written as an XML comment after the root element has been
                        // closed.
                        writer.WriteComment(StringResources.GetString(797355128) + commandMessage);
                    }
                    // processed is set only after a result file is written. A command run with no
                    // output path therefore goes to the error location, and because status is
                    // never assigned on this path, the method returns null unless handling the
                    // file fails.
                    processed = true;
                }
            }


            // ----- spracovanie dokladu -----
            else
            {
                // Every document sent through this path is printed.
                if (request != null) request.TlacVystup = TlacVystup.Tlacit;
                // Only one API call is made, chosen in the fixed order receipt, deposit,
                // withdrawal, invoice payment. If no header was recognised, status stays null and
                // no result file is written.
                if (receipt != null) status = api.PokladnicnyDoklad(receipt);
                else if (deposit != null) status = api.Vklad(deposit);
                else if (withdrawal != null) status = api.Vyber(withdrawal);
                else if (invoicePayment != null) status = api.UhradaFaktury(invoicePayment);


                // ziskanie doplnajucich udajov pre vystupny subor
                if (status != null) okp = status.OKP;


                // vytvorenie vystupneho suboru
                if (!string.IsNullOrEmpty(pars.VystupnySubor) && status != null)
                {
                    // vytvorenie vystupneho suboru
                    outputFile = BuildFileName(pars.VstupnySubor, pars.VystupnySubor, fcSID, status.OKP);
                    // A result file is written whether or not status.OK is true.
                    using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(outputFile, Encoding.UTF8))
                    {
                        writer.Namespaces = true;
                        writer.WriteStartElement(StringResources.GetString(797355377), StringResources.GetString(797354911), StringResources.GetString(797355142));
                        writer.WriteStartElement(StringResources.GetString(797355377), StringResources.GetString(797355394), StringResources.GetString(797355142));
                        if (status.OK) writer.WriteAttributeString(StringResources.GetString(797355213), StringResources.GetString(797360497));
                        else writer.WriteAttributeString(StringResources.GetString(797355213), StringResources.GetString(797355263));

                        // The status's ErrorCode is written as text, for example 0 becomes "0".
                        writer.WriteAttributeString(StringResources.GetString(797355251), status.ErrorCode.ToString());

                        writer.WriteAttributeString(StringResources.GetString(797355038), fcSID);
                        writer.WriteAttributeString(StringResources.GetString(797355020), StringResources.GetString(797355070));
                        writer.WriteAttributeString(StringResources.GetString(797355060), StringResources.GetString(797355043));
                        writer.WriteEndElement();
                        writer.WriteStartElement(StringResources.GetString(797355377), StringResources.GetString(797360534), StringResources.GetString(797355142));
                        // Echoes the header element name with the ReceiptId and OKP returned by
                        // the API.
                        writer.WriteAttributeString(StringResources.GetString(797354881), status.ReceiptId);
                        writer.WriteAttributeString(StringResources.GetString(797354936), status.OKP);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteComment(StringResources.GetString(797354926) + status.Message);
                    }
                    // A send that returned a failed status is still counted as processed once its
                    // result file exists.
                    processed = true;
                }
            }
        }
        finally
        {
            // zmazanie alebo presunutie spracovaneho suboru
            bool moving = false;
            string targetFile = string.Empty;
            try
            {
                // An empty target path means the input is deleted; otherwise it is moved to the
                // name built from that template, using the same fcSID and okp values as the result
                // file.
                if (processed)
                {
                    if (string.IsNullOrEmpty(pars.SpracovanySubor)) File.Delete(pars.VstupnySubor);
                    else
                    {
                        moving = true;
                        // okp is empty here for command files and for documents whose send
                        // returned no status.
                        targetFile = BuildFileName(pars.VstupnySubor, pars.SpracovanySubor, fcSID, okp);
                        File.Move(pars.VstupnySubor, targetFile);
                    }
                }
                else if (string.IsNullOrEmpty(pars.ChybnySubor)) File.Delete(pars.VstupnySubor);
                else
                {
                    moving = true;
                    targetFile = BuildFileName(pars.VstupnySubor, pars.ChybnySubor, fcSID, okp);
                    File.Move(pars.VstupnySubor, targetFile);
                }
            }
            catch (Exception ex)
            {
                // A status object is created if needed so that the returned value carries the file
                // error. If an exception is already propagating, it still reaches the caller and
                // this status is not returned.
                if (status == null) status = new PrireTiaAPISendStatus();
                status.OK = false;
                status.ErrorCode = 8013;
                // The move message receives both paths as format arguments and the delete message
                // only the input path, each followed by the exception text.
                if (moving) status.Message = string.Format(StringResources.GetString(797354963), pars.VstupnySubor, targetFile) + ex.Message;
                else status.Message = string.Format(StringResources.GetString(797354814), pars.VstupnySubor) + ex.Message;


                // premenujeme subor, aby sa nabuduce nespracoval

                try
                {
                    // Adds a suffix to the input's name so that the next scan does not pick it up
                    // again; a failure of this rename is ignored.
                    File.Move(pars.VstupnySubor, pars.VstupnySubor + StringResources.GetString(797354871));
                }
                catch
                {
                }
            }
        }


        // Returns the API status for documents, the status built above when the input file could
        // not be handled, and null for a command file whose input was handled without error.
        return status;
    }
}
