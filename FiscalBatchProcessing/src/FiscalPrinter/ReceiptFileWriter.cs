/*
 * Writes a fiscal response to one file at the configured folder and name, either as JSON from the
 * jResponse alone or as indented XML built by copying fields from a ReceiptBuilder's details into
 * an xResponse tree. Both save paths call OpenFile, WriteText and CloseFile in that order, sharing
 * m_Stream, which OpenFile sets and CloseFile clears. Each save and delete method catches
 * exceptions and reports the outcome as a bool instead of throwing. Every save replaces the file's
 * earlier contents, and DeleteFile removes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Management;


namespace FiscalPrinter
{
    class ReceiptFileWriter
    {
        #region Private Properties

        private string m_FileFolder = string.Empty;
        private string m_FileName = string.Empty;
        /// <summary>
        /// Non-null only between OpenFile and CloseFile; WriteText and CloseFile do nothing when it
        /// is null.
        /// </summary>
        private StreamWriter m_Stream = null;
            #endregion

        #region Public Methods

        /// <summary>
        /// Stores the folder and name without checking them; a bad path shows up later as a false
        /// return from OpenFile or DeleteFile.
        /// </summary>
        public ReceiptFileWriter(string FileFolder, string FileName)
        {
            m_FileFolder = FileFolder;
            m_FileName = FileName;
        }

        ~ReceiptFileWriter()
        {
        }

        /// <summary>
        /// Returns true both when the file was deleted and when it did not exist; false only when
        /// the existence check or the delete throws, such as for a locked file or an inaccessible
        /// folder.
        /// </summary>
        public bool DeleteFile()
        {
            try
            {
                if (File.Exists(Path.Combine(m_FileFolder, m_FileName)))
                {
                    File.Delete(Path.Combine(m_FileFolder, m_FileName));
                }
                return true;
            }
            catch
            {
                return false;
            }
        }


        public bool SaveResponse(FiscalBatchProcessing.jResponse Response, bool UseXml = false, ReceiptBuilder Receipt = null)
        {
            try
            {
                // The JSON path ignores Receipt. The XML path reads Receipt.Details throughout
                // and needs a non-null Receipt.
                if (!UseXml) return SaveJsonResponse(Response);
                else return SaveReceiptXml(Response, Receipt);
            }
            catch
            {
                return false;
            }
        }

        public bool SaveJsonResponse(FiscalBatchProcessing.jResponse Response)
        {
            try
            {
                if (Response == null)
                {
                    return false;
                }

                // Serializing into memory first means a serialization failure returns false before
                // OpenFile truncates the existing file.
                System.Runtime.Serialization.Json.DataContractJsonSerializer js = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(FiscalBatchProcessing.jResponse));
                MemoryStream ms = new MemoryStream();
                js.WriteObject(ms, Response);
                // DataContractJsonSerializer writes UTF-8 to a stream, so the buffer is decoded as
                // UTF-8 here; OpenFile's writer then re-encodes the text with Encoding.Default.
                string s = Encoding.UTF8.GetString(ms.ToArray(), 0, (int)ms.Length);
                if (!OpenFile()) return false;
                if (!WriteText(s)) return false;
                if (!CloseFile()) return false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SaveReceiptXml(FiscalBatchProcessing.jResponse Response, ReceiptBuilder Receipt)
        {
            try
            {
                // Holds either the XML text or an exception message; serialized records which one
                // it is and decides the return value after the file is written.
                string response = string.Empty;
                bool serialized = true;
                // This inner try catches any exception while building or serializing the receipt,
                // including a null Response or Receipt. Such failures end up in the file and make
                // the method return false.
                try
                {
                    // Copies version and result from the jResponse, then fills the receipt section
                    // field by field from Receipt.Details.
                    FiscalBatchProcessing.xResponse ComResponse = new FiscalBatchProcessing.xResponse();
                    ComResponse.version = Response.version;
                    ComResponse.result = new FiscalBatchProcessing.xResult();
                    ComResponse.result.status = Response.result.status;
                    ComResponse.result.code = Response.result.code;
                    ComResponse.result.message = Response.result.message;
                    ComResponse.receipt = new FiscalBatchProcessing.xReceipt();
                    ComResponse.receipt.header = Receipt.Details.StoreName;
                    ComResponse.receipt.transactionId = Receipt.Details.StoreAddress;
                    ComResponse.receipt.datetime = Receipt.Details.IssuedAt;
                    ComResponse.receipt.branch = Receipt.Details.TerminalId;
                    ComResponse.receipt.hosts = Receipt.Details.CashierName;
                    ComResponse.receipt.receiptNumber = Receipt.Details.CustomerName;
                    ComResponse.receipt.cashier = Receipt.Details.CurrencyCode;
                    ComResponse.receipt.items = new List<FiscalBatchProcessing.xItem>();
                    // Items is looped over without a null check, so a null Items list throws into
                    // the inner catch. Adjustments, Payments and Taxes are checked for null.
                    foreach (ReceiptBuilder.ReceiptItem item in Receipt.Details.Items)
                    {
                        FiscalBatchProcessing.xItem i = new FiscalBatchProcessing.xItem();
                        i.SetItem(item.ItemId, item.Description, item.UnitPrice, item.ExtendedPrice, item.Quantity, item.Discount, item.Sku, item.Category, item.UnitOfMeasure, item.Barcode, item.Note);
                        if (item.Adjustments != null)
                        {
                            // The adjustments list is created only when the source has one, so it
                            // stays null otherwise. Payments and taxes below are always created
                            // and stay empty when their source is null.
                            i.adjustments = new List<FiscalBatchProcessing.xAdjustment>();
                            foreach (ReceiptBuilder.ReceiptAdjustment aItem in item.Adjustments)
                            {
                                FiscalBatchProcessing.xAdjustment a = new FiscalBatchProcessing.xAdjustment();
                                a.SetAdjustment(aItem.ItemId, aItem.Reason, aItem.Amount, aItem.Sequence, aItem.Code, aItem.Note);
                                i.adjustments.Add(a);
                            }
                        }
                        ComResponse.receipt.items.Add(i);
                    }
                    ComResponse.receipt.payments = new List<FiscalBatchProcessing.xPayment>();
                    if (Receipt.Details.Payments != null)
                    {
                        foreach (ReceiptBuilder.ReceiptPayment item in Receipt.Details.Payments)
                        {
                            FiscalBatchProcessing.xPayment p = new FiscalBatchProcessing.xPayment();
                            p.SetPayment(item.Amount, item.TenderedAmount, item.MethodCode, item.MethodName, item.Reference, item.Provider);
                            ComResponse.receipt.payments.Add(p);
                        }
                    }

                    ComResponse.receipt.taxes = new List<FiscalBatchProcessing.TaxEntry>();
                    if (Receipt.Details.Taxes != null)
                    {
                        foreach (ReceiptBuilder.ReceiptTax item in Receipt.Details.Taxes)
                        {
                            FiscalBatchProcessing.TaxEntry t = new FiscalBatchProcessing.TaxEntry();
                            t.SetTax(item.TaxId, item.TaxName, item.TaxableAmount, item.TaxRate, item.TaxAmount, item.GrossAmount);
                            ComResponse.receipt.taxes.Add(t);
                        }
                    }
                    // Footer is read without a null check; a null Footer throws into the inner
                    // catch like the other missing details.
                    ComResponse.receipt.signatures = new FiscalBatchProcessing.xSignatures();
                    ComResponse.receipt.signatures.fik = Receipt.Details.Footer.Phone;
                    ComResponse.receipt.signatures.pkp = Receipt.Details.Footer.Website;
                    ComResponse.receipt.signatures.bkp = Receipt.Details.Footer.Header;
                    ComResponse.receipt.signatures.okp = Receipt.Details.Footer.Promotion;
                    ComResponse.receipt.signatures.uid = Receipt.Details.Footer.Message;
                    ComResponse.receipt.signatures.qr = Receipt.Details.Footer.Disclaimer;
                    ComResponse.receipt.footer = Receipt.Details.Memo;
                    System.Xml.Serialization.XmlSerializer serializer2 = new System.Xml.Serialization.XmlSerializer(typeof(FiscalBatchProcessing.xResponse));
                    using (MemoryStream xmlStream = new MemoryStream())
                    {
                        System.Xml.XmlWriterSettings xmlSettings = new System.Xml.XmlWriterSettings();
                        // Uses the same Encoding.Default as the decode below and the writer in
                        // OpenFile, so the bytes go through one encoding from serializer to file.
                        xmlSettings.Encoding = System.Text.Encoding.Default;
                        xmlSettings.Indent = true;
                        using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(xmlStream, xmlSettings))
                        {
                            serializer2.Serialize(xmlWriter, ComResponse);
                        }
                        // XmlWriter writes the encoding's byte-order mark when it has one, which
                        // decodes to a leading U+FEFF character; trimming it keeps that character
                        // from being written as text at the start of the file.
                        response = System.Text.Encoding.Default.GetString(xmlStream.ToArray()).TrimStart('\uFEFF');
                    }
                }
                catch (Exception ex)
                {
                    // On a serialization failure, the exception message is written to the file in
                    // place of the XML, and the method returns false.
                    response = ex.Message; //Error serializing the message to an XML-Format
                    serialized = false;
                }

                // The file is written even when serialization failed, so the file then holds the
                // exception message instead of XML.
                if (!OpenFile()) return false;
                if (!WriteText(response)) return false;
                if (!CloseFile()) return false;
                // Returns false when an error message, not XML, was written, even though the file
                // write itself succeeded.
                return serialized;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the folder when it is missing and opens the file with append set to false, so
        /// earlier content is replaced. The save methods pair each call with WriteText and
        /// CloseFile.
        /// </summary>
        private bool OpenFile()
        {
            try
            {
                if (!Directory.Exists(m_FileFolder))
                {
                    Directory.CreateDirectory(m_FileFolder);
                }
                m_Stream = new StreamWriter(Path.Combine(m_FileFolder, m_FileName), false, System.Text.Encoding.Default);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool WriteText(string Response)
        {
            try
            {
                // With no open stream it writes nothing and still returns true, so callers rely on
                // OpenFile having succeeded first.
                if (m_Stream != null)
                {
                    m_Stream.Write(Response);
                    // Flushing after each write pushes the text to the file before CloseFile runs.
                    m_Stream.Flush();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool CloseFile()
        {
            try
            {
                // The null check makes a second close a no-op that returns true; resetting the
                // field to null stops WriteText from using a closed writer.
                if (m_Stream != null)
                {
                    m_Stream.Close();
                    m_Stream.Dispose();
                    m_Stream = null;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
