/*
 * Parses the service's XML answer into identifiers, state, error code, texts and validation
 * errors, and keeps the raw text so Validate can check its XML signature. Element and attribute
 * names come from resource strings and are matched by local name in one forward pass with a reader
 * that resolves no external resources. FromFirewallHTML builds the same object from an HTML page
 * instead, setting a fixed error code and cutting an error text out of the page. Parsing never
 * throws: a failure sets ValidResponse false and puts the error into the response text.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.IO;

namespace PrireTia.WebClient

{
    public class ResponseMessage
    {

        public ResponseMessage()
        {

        }

        public ResponseMessage(string xml)
        {
            
            parseXml(xml);
        }

        public static ResponseMessage FromFirewallHTML(string html)
        {
            var message = new ResponseMessage();
            // The raw data and body are the whole page, so Validate and getBody still have text.
            message._ResponseData = html;
            message.MessageBody = html;
            message.EkasaErrorCode = ResourceStrings.Get(-332974406);
            try {
                var indexOfBody = html.IndexOf( ResourceStrings.Get(-332974393));
                // Text is taken from the body marker when it appears after the first character,
                // then cut before the end marker; when no body marker is found the validation
                // error is still null, the next step throws, and the catch puts the whole page in
                // the description if that is empty.
                if (indexOfBody>0){
                    message._ValidationError = html.Substring(indexOfBody);
                }
                indexOfBody = message._ValidationError.IndexOf( ResourceStrings.Get(-332960674));

                if (indexOfBody>0){
                    message._ValidationError = message._ValidationError.Substring(0,indexOfBody);
                }
            } catch (Exception) {
                if (string.IsNullOrEmpty(message._ResponseDescription))
                {
                    message._ResponseDescription = html;
                }
            }
        
            return message;
        }

        public bool ValidResponse
        {
            get { return _validResponse; }
        }

        private Boolean _validResponse;
        public void parseXml(string xml)
        {
            try
            {
                // The raw text is stored first so it is kept even when parsing fails.
                _ResponseData = xml;
                cutBodyMessage(xml);
                using (var stringReader = new StringReader(xml))
                using (var xmlReader = new XmlTextReader(stringReader))
                {
                    // No resolver, so external DTDs and entities are not fetched while reading.
                    xmlReader.XmlResolver = null;
                    xmlReader.WhitespaceHandling = WhitespaceHandling.None;

                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            var name = xmlReader.LocalName;
                            if (name == ResourceStrings.Get(-332981567))
                            {
                                _MessageUUID = xmlReader.GetAttribute(ResourceStrings.Get(-332974544));
                                _MessageId = xmlReader.GetAttribute( ResourceStrings.Get(-332974526));
                                // This element gives the UUID, id and state from its attributes;
                                // missing attributes give null.
                                MessageState = xmlReader.GetAttribute( ResourceStrings.Get(-332981340));
                            }
                            else if (name == ResourceStrings.Get(-332981538))
                            {
                                _ReceiptId = xmlReader.GetAttribute( ResourceStrings.Get(-332984554));
                            }
                            else if (name == ResourceStrings.Get(-332974370))
                            {
                                _DateOfServing = xmlReader.GetAttribute( ResourceStrings.Get(-332984554));
                            }
                            else if (name == ResourceStrings.Get(-332974357))
                            {
                                // The error code comes from the first attribute, or from the
                                // second when the first is absent.
                                EkasaErrorCode = xmlReader.GetAttribute( ResourceStrings.Get(-332974508)) ?? xmlReader.GetAttribute(ResourceStrings.Get(-332974485));
                            }
                            else if (name == ResourceStrings.Get(-332974345))
                            {
                                // Read moves to the node after the start tag, so Value is the
                                // element's text when text comes first.
                                xmlReader.Read();
                                _ResponseText = xmlReader.Value;
                            }
                            else if (name == ResourceStrings.Get(-332971714))
                            {
                                xmlReader.Read();
                                _ResponseDescription = xmlReader.Value;
                            }
                            else if (name == ResourceStrings.Get(-332974592))
                            {
                                xmlReader.Read();
                                // Each validation-error element adds one entry, in document order.
                                ValidationErrors.Add(xmlReader.Value);
                            }
                            else if (name == ResourceStrings.Get(-332974570))
                            {
                                xmlReader.Read();
                                Signature = xmlReader.Value;
                            }
                        }
                    }
                }

                // Reached only when the whole document was read without error; fields filled
                // before an error keep their values.
                _validResponse = true;
            }
            catch (Exception e)
            {
                _validResponse = false;
                // The error text replaces any response text read before the failure.
                _ResponseText = ResourceStrings.Get(-332974205) + e.Message;
            }
        }

        private string _MessageId;


        private string Signature = string.Empty;

        public bool Validate()
        {

            try
            {
                var xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.PreserveWhitespace = true;
                // The raw text is loaded with whitespace kept, as the signature check needs the
                // exact text.
                xd.LoadXml(_ResponseData);

                // The certificate comes from the base64 text parseXml stored in Signature; an
                // empty value makes this throw, which returns false.
                var x509 = new X509Certificate2(Convert.FromBase64String(Signature));
                XmlNodeList nodeList = xd.GetElementsByTagName(ResourceStrings.Get(-332984571));
                var sx = new SignedXml(xd);
                // The first element with the resource-named tag is taken as the signature; when
                // there is none this throws and returns false.
                sx.LoadXml((XmlElement) nodeList[0]);

                // With false, CheckSignature checks the certificate as well as the signature.
                return sx.CheckSignature(x509, false);
            }
            catch (Exception)
            {
                // Any failure, parsing or cryptographic, reads as an invalid signature.
                return false;
            }
        }

        void cutBodyMessage(string xml)
        {
            var start = xml.IndexOf(ResourceStrings.Get(-332981919));
            var end = xml.IndexOf(ResourceStrings.Get(-332974180));

            // The body runs from the start marker through 11 characters past the end marker's
            // index: with start 100 and end 500 that is 411 characters, indexes 100 to 510;
            // otherwise the whole text is the body.
            if (start > -1 && end > start+11)
            {
                MessageBody = xml.Substring(start, end - start+11);
            }
            else
            {
                MessageBody = xml;
            }

        }
        #region geters
        public string getReceiptId()
        {
            return _ReceiptId;
        }

        public string getDescription()
        {
            return _ResponseDescription;
        }

        public string getText()
        {
            return _ResponseText;
        }

        public string getEkasaErrorCode()
        {
            return EkasaErrorCode;
        }

        public string getBody()
        {
            return MessageBody;
        }

        public int getResponseCode()
        {
            return ResponseCode;
        }

        public void setResponseCode(int responseCode)
        {
            ResponseCode = responseCode;
        }

        public void setekasaErrorCode(string responseCode)
        {
            EkasaErrorCode = responseCode;
        }

        public string getResponseData()
        {
            // Returns the value set by setResponseData, not the raw text stored by parseXml.
            return _AssignedResponseData;
        }

        public void setResponseData(string responseData)
        {
            _AssignedResponseData = responseData;
        }
        public List<string> getValidationErrors()
        {
            return ValidationErrors;
        }

        public string getResponseErrorMessage()
        {
            return _ValidationError;
        }

        public void setResponseErrorMessage(string responseErrorMessage)
        {
            _ValidationError = responseErrorMessage;
        }
        #endregion


        #region FIELDS
        private List<string> ValidationErrors = new List<string>();
        string _ResponseDescription;
        string _ReceiptId, _DateOfServing, _MessageUUID;

        string _ResponseText;
        string MessageBody;

        private int ResponseCode;
        string EkasaErrorCode;
        string MessageState;
        string _ResponseData = string.Empty;
        string _AssignedResponseData;
        string _ValidationError;
        #endregion
    }
}
