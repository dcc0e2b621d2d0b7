using System;
using System.Xml.Serialization;
using PrireTiaAPI;
using PrireTia;
using System.ComponentModel;
using PrireTia.CHDU;
using System.Security.Cryptography;
using System.IO;
using System.Text;


namespace PrireTiaAPI
{
    /// <summary>
    /// Informace o driveru externího HW bezpečnostního prvku
    /// </summary>
    [Serializable]
    [XmlRoot("CHDU")] //informace o driveru externího HW bezpečnostního prvku
    public class InitializationDriverDataExt
    {
        /// <summary>
        /// Konstruktor třídy
        /// </summary>
        public InitializationDriverDataExt()
        {
        }

        /// <summary>
        /// Konstruktor pro vytvoření instance z InitializationDriverData
        /// </summary>
        /// <param name="idata">InitializationDriverData</param>
        internal InitializationDriverDataExt(InitializationDriverData idata)
        {
            BlockID = idata.BlockID;
            Date = idata.Date;
            ExternalSerialNumber = idata.ExternalSerialNumber;
            Key = idata.Key;
            Mode = idata.Mode;
            DIC = idata.DIC;
        }

        /// <summary>
        /// Metoda pro převod ChduMessage do InitializationDriverDataExt
        /// </summary>
        /// <param name="cm">ChduMessage</param>
        /// <returns>InitializationDriverDataExt</returns>
        internal static InitializationDriverDataExt ParseInitializationMessage(ChduMessage cm)
        {
            try
            {
                InitializationDriverData idd = BConvert.GetObject(cm.RequestData, typeof(InitializationDriverData)) as InitializationDriverData;
                if (idd != null)
                {
                    idd.BlockID = cm.StartBlockID;
                    return new InitializationDriverDataExt(idd);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// ID bločku
        /// </summary>
        [XmlIgnore]
        public long BlockID { get; set; }

        /// <summary>
        /// Sériové číslo zasílající strany
        /// </summary>
        [XmlElement("KEY")]
        public string Key { get; set; }

        /// <summary>
        /// Datum a čas požadavku na inicializaci
        /// </summary>
        [XmlElement("DT")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Externí sériové číslo
        /// </summary>
        [XmlElement("ESN")]
        public string ExternalSerialNumber { get; set; }

        /// <summary>
        /// Mód CHDU
        /// </summary>
        [XmlElement("MODE")]
        [DefaultValue(0)]
        public Int32 Mode { get; set; }

        /// <summary>
        /// Odpověď inicializace
        /// </summary>
        [XmlElement("MSG")]
        [DefaultValue("")]
        public string Message { get; set; }

        /// <summary>
        /// Identifikační číslo CHDU
        /// </summary>
        [XmlElement("DIC")]
        [DefaultValue("")]
        public string DIC { get; set; }


        /// <summary>
        /// Metoda pro vygenerování IV
        /// </summary>
        /// <param name="key">serial number CHDU</param>
        /// <returns>IV</returns>
        private byte[] generateIV(string key)
        {
            string strForSHA = StringResources.GetString(797368532);
            return ASCIIEncoding.ASCII.GetBytes(strForSHA);
        }

        /// <summary>
        /// Metoda pro vygenerování sůl (salt)
        /// </summary>
        /// <returns>sůl (slat)</returns>
        private byte[] generateSalt()
        {
            string strForSHA = StringResources.GetString(797368573);
            return ASCIIEncoding.ASCII.GetBytes(strForSHA);
        }

        /// <summary>
        /// Metoda pro zašifrování dat
        /// </summary>
        /// <param name="plainText">plainText</param>
        /// <param name="key">serial number CHDU</param>
        /// <returns>zašifrovaný text</returns>
        private string EncryptStringAES(string plainText, string key)
        {
            var aesAlg = new AesManaged();

            try
            {
                aesAlg.KeySize = 128;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(generateIV(key), generateSalt());

                byte[] encrypted;
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        encrypted = msEncrypt.ToArray();
                    }
                }

                return Convert.ToBase64String(encrypted);
            }
            finally
            {
                aesAlg.Clear();
            }
        }

        /// <summary>
        /// Nastavení dat na základy dodaného klíče.
        /// </summary>
        /// <param name="serialNumber">sériové číslo CHDU</param>
        /// <param name="usedBlockCount">počet použitých bloků</param>
        /// <param name="message">odpověď inicializace</param>
        /// <param name="dic">identifikační číslo (DIC)</param>
        /// <returns>nová inicializační data</returns>
        internal InitializationDriverDataExt CreateInitializationData(string serialNumber, long usedBlockCount, string message, string dic)
        {
            var ids = new InitializationDriverData()
            {
                BlockID = this.BlockID,
                Date = DateTime.Now,
                ExternalSerialNumber = this.ExternalSerialNumber,
                Key = this.Key,
                Mode = this.Mode
            };
            ids.Key = EncryptStringAES((usedBlockCount - 1).ToString() + StringResources.GetString(797368550) + serialNumber + StringResources.GetString(797368550) + ids.GetRegisterKey(serialNumber), serialNumber);
            ids.Mode = 1;
            return new InitializationDriverDataExt(ids) { Message = message, DIC = dic };
        }

        /// <summary>
        /// Metoda pro získání bytového pole z objektu
        /// </summary>
        /// <returns>byová pole objektu</returns>
        public byte[] GetBytes()
        {
            return PrireTia.CHDU.BConvert.GetObjectBytes(this);
        }

        /// <summary>
        /// Metoda pro zápis inicializačních dat bezpečnostního prvku
        /// </summary>
        /// <param name="chddriver">ChduDriver</param>
        /// <param name="message">odpověď inicializace</param>
        /// <param name="dic">identifikační číslo (DIC)</param>
        /// <returns>true pokud bylo úspěšně inicializováno</returns>
        internal static bool WriteInitializationMessage(ChduDriver chddriver, string message, string dic)
        {
            var cm = chddriver.ReadLastMessage(EMessageType.Initialization);
            var prevIdd = ParseInitializationMessage(cm);
            if (prevIdd==null)
                throw new PrireTia.PrireTiaException(4024, StringResources.GetString(797368350));
            var iDataEx = prevIdd.CreateInitializationData(chddriver.GetSerialNumber(), chddriver.GetUsedBlockCount(), message, dic);
            var stamp = MessageStamp.CreateMessageStamp(StringResources.GetString(797368407));
            chddriver.WriteBytes(EMessageType.Initialization, iDataEx.GetBytes(), stamp, false);
            return true;
        }

        /// <summary>
        /// Metoda pro získání DIC z HW
        /// </summary>
        /// <param name="chdrdriver">ChduDriver</param>
        /// <returns>DIC jako string</returns>
        internal static string ReadDicFromLastMessage(ChduDriver chdrdriver)
        {
            string rstr = string.Empty;
            if (chdrdriver != null)
            {
                try
                {
                    var cm = chdrdriver.ReadLastMessage(EMessageType.Initialization);
                    var prevIdd = ParseInitializationMessage(cm);
                    if (prevIdd != null && !string.IsNullOrEmpty(prevIdd.DIC))
                    {
                        {
                            rstr = prevIdd.DIC;
                        }
                    }
                }
                catch (Exception) { }

            }
            return rstr;
        }
    }
}
