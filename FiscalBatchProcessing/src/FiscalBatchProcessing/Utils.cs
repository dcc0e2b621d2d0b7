/*
 * Holds the XML-mapped records of a fiscal receipt (items with nested adjustments, payments, tax
 * levels and signatures), the data-contract classes used to build a response, and two helpers. The
 * XML classes are filled either by XmlSerializer, which maps each property to the element named in
 * its attribute, or by their Set methods, which assign every field they take in one call. The
 * response classes leave out empty or default members so that only populated fields are written.
 * DeviceFingerprint derives a fixed-format identifier from WMI hardware data, a key and a version;
 * VatCalculator adds or extracts VAT using away-from-zero rounding.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace FiscalBatchProcessing
{

    #region Clases XML
    /// <summary>
    /// One receipt line as serialized to XML; its adjustments are written as an adjustments element
    /// that wraps one adjustment element per entry.
    /// </summary>
    public class xItem
    {

        [XmlElement("type")]
        public int type { get; set; }

        [XmlElement("itemName")]
        public string itemName { get; set; }

        [XmlElement("price")]
        public decimal price { get; set; }

        [XmlElement("quantity")]
        public decimal quantity { get; set; }

        [XmlElement("vatId")]
        public int vatId { get; set; }

        [XmlElement("unitPrice")]
        public decimal unitPrice { get; set; }

        [XmlElement("unitName")]
        public string unitName { get; set; }

        [XmlElement("preLine")]
        public string preLine { get; set; }

        [XmlElement("posLine")]
        public string posLine { get; set; }

        [XmlElement("itemTyp")]
        public string itemTyp { get; set; }

        [XmlElement("referenceId")]
        public string referenceId { get; set; }

        [XmlArray("adjustments")]
        [XmlArrayItem("adjustment")]
        public List<xAdjustment> adjustments { get; set; }

        /// <summary>
        /// Overwrites every scalar field, then replaces adjustments with a new empty list, so
        /// calling it on an item that already has adjustments drops them; add adjustments only
        /// after this call.
        /// </summary>
        public void SetItem(int p_type, string p_itemName, decimal p_price, decimal p_quantity, int p_vatId, decimal p_unitPrice, string p_unitName, string p_preLine, string p_posLine, string p_itemType, string p_referenceId)
        {
            type = p_type;
            itemName = p_itemName;
            price = p_price;
            quantity = p_quantity;
            vatId = p_vatId;
            unitPrice = p_unitPrice;
            unitName = p_unitName;
            preLine = p_preLine;
            posLine = p_posLine;
            itemTyp = p_itemType;
            referenceId = p_referenceId;
            adjustments = new List<xAdjustment>();
        }

    }

    /// <summary>
    /// A per-item modifier that sits inside xItem.adjustments and carries its own vatId and print
    /// lines.
    /// </summary>
    public class xAdjustment
    {

        [XmlElement("adjustmentType")]
        public int adjustmentType { get; set; }

        [XmlElement("description")]
        public string description { get; set; }

        [XmlElement("amount")]
        public decimal amount { get; set; }

        [XmlElement("vatId")]
        public int vatId { get; set; }

        [XmlElement("preLine")]
        public string preLine { get; set; }

        [XmlElement("posLine")]
        public string posLine { get; set; }

        /// <summary>
        /// Assigns all six fields at once; nothing is validated or derived.
        /// </summary>
        public void SetAdjustment(int p_adjustmentType, string p_description, decimal p_amount, int p_vatId, string p_preLine, string p_posLine)
        {
            adjustmentType = p_adjustmentType;
            description = p_description;
            amount = p_amount;
            vatId = p_vatId;
            preLine = p_preLine;
            posLine = p_posLine;
        }

    }

    /// <summary>
    /// One payment record; totalValue and paymentValue are stored as given and their relation is
    /// not checked here.
    /// </summary>
    public class xPayment
    {

        [XmlElement("totalValue")]
        public decimal totalValue { get; set; }

        [XmlElement("paymentValue")]
        public decimal paymentValue { get; set; }

        [XmlElement("paymentTyp")]
        public int paymentTyp { get; set; }

        [XmlElement("paymentDescription")]
        public string paymentDescription { get; set; }

        [XmlElement("preLine")]
        public string preLine { get; set; }

        [XmlElement("posLine")]
        public string posLine { get; set; }

        public void SetPayment(decimal p_totalValue, decimal p_paymentValue, int p_paymentTyp, string p_paymentDescription, string p_preLine, string p_posLine)
        {
            totalValue = p_totalValue;
            paymentValue = p_paymentValue;
            paymentTyp = p_paymentTyp;
            paymentDescription = p_paymentDescription;
            preLine = p_preLine;
            posLine = p_posLine;
        }

    }

    /// <summary>
    /// One VAT level's totals; SetTax stores the three amounts as passed and does not check that
    /// valueWithoutTax plus taxValue equals valueWithTax.
    /// </summary>
    public class TaxEntry
    {

        [XmlElement("taxLevelIndex")]
        public int taxLevelIndex { get; set; }

        [XmlElement("taxLevelMark")]
        public string taxLevelMark { get; set; }

        [XmlElement("taxRate")]
        public decimal taxRate { get; set; }

        [XmlElement("valueWithoutTax")]
        public decimal valueWithoutTax { get; set; }

        [XmlElement("taxValue")]
        public decimal taxValue { get; set; }

        [XmlElement("valueWithTax")]
        public decimal valueWithTax { get; set; }

        public void SetTax(int p_taxLevelIndex, string p_taxLevelMark, decimal p_taxRate, decimal p_valueWithoutTax, decimal p_taxValue, decimal p_valueWithTax)
        {
            taxLevelIndex = p_taxLevelIndex;
            taxLevelMark = p_taxLevelMark;
            taxRate = p_taxRate;
            valueWithoutTax = p_valueWithoutTax;
            taxValue = p_taxValue;
            valueWithTax = p_valueWithTax;
        }

    }

    /// <summary>
    /// Signature and code fields of a receipt, each mapped to its own XML element.
    /// </summary>
    public class xSignatures
    {

        [XmlElement("bkp")]
        public string bkp { get; set; }

        [XmlElement("pkp")]
        public string pkp { get; set; }

        [XmlElement("fik")]
        public string fik { get; set; }

        [XmlElement("qr")]
        public string qr { get; set; }

        [XmlElement("uid")]
        public string uid { get; set; }

        [XmlElement("okp")]
        public string okp { get; set; }

        /// <summary>
        /// Sets only uid, okp and qr; bkp, pkp and fik keep whatever value they already had.
        /// </summary>
        public void SetSignatures(string p_UID, string p_OKP, string p_QR)
        {
            uid = p_UID;
            okp = p_OKP;
            qr = p_QR;
        }

    }
    #endregion


    #region Clases Json Respones

    /// <summary>
    /// Top-level response; the Order values fix the member sequence as version, input, result,
    /// receipt, signatures rather than declaration order.
    /// </summary>
    [DataContract, System.Reflection.Obfuscation(Exclude = true, Feature = "-rename")]
    internal class jResponse
    {

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string version { get; set; }

        /// <summary>
        /// Unlike the other members it has no EmitDefaultValue=false, so result is written even
        /// when it is null.
        /// </summary>
        [DataMember(Order = 3)]
        public jResult result { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string input { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public string receipt { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public jSignatures signatures { get; set; }

        /// <summary>
        /// Only version is set here; result, input, receipt and signatures stay null and, apart
        /// from result, are omitted until assigned.
        /// </summary>
        public jResponse(string version)
        {
            this.version = version;
        }

    }

    [DataContract, System.Reflection.Obfuscation(Exclude = true, Feature = "-rename")]
    internal class jResult
    {

        [DataMember]
        public string status { get; set; }

        /// <summary>
        /// With EmitDefaultValue=false a code of 0 is not written, so a result built from the
        /// one-argument constructor shows only its status.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int code { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string message { get; set; }

        /// <summary>
        /// The three constructors let callers give status alone, status and code, or all three;
        /// members not passed keep their defaults and are then omitted.
        /// </summary>
        public jResult(string status, int code, string message)
        {
            this.status = status;
            this.code = code;
            this.message = message;
        }

        public jResult(string status, int code)
        {
            this.status = status;
            this.code = code;
        }

        public jResult(string status)
        {
            this.status = status;
        }
    }

    [DataContract, System.Reflection.Obfuscation(Exclude = true, Feature = "-rename")]
    internal class jSignatures
    {

        [DataMember(EmitDefaultValue = false)]
        public string qr { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string uid { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string okp { get; set; }

        /// <summary>
        /// Empty strings are turned into null so that, with EmitDefaultValue=false, a blank
        /// signature is left out of the output instead of being written as an empty value.
        /// </summary>
        public jSignatures(string p_UID, string p_OKP, string p_QR)
        {
            this.uid = String.IsNullOrEmpty(p_UID) ? null : p_UID;
            this.okp = String.IsNullOrEmpty(p_OKP) ? null : p_OKP;
            this.qr = String.IsNullOrEmpty(p_QR) ? null : p_QR;
        }

    }
    #endregion


}
namespace FiscalPrinter
{

    using System;
    using System.IO;
    using System.Management;
    using System.Text;

    /// <summary>
    /// Builds an identifier tied to this machine, a caller key and a version by hashing each with
    /// SHA-256 and interleaving slices of the hex digests.
    /// </summary>
    class DeviceFingerprint
    {

        /// <summary>
        /// Any exception, including a WMI failure or a value too short for Substring, prints its
        /// message and ends the process with the exception's HResult as exit code.
        /// </summary>
        public string ComputeDeviceId(Version version, string key)
        {
            try
            {
                string drive = string.Empty;
                // Takes the root of the first ready drive, e.g. "C:\\"; later drives are not
                // examined.
                foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
                {
                    if (driveInfo.IsReady == true)
                    {
                        drive = driveInfo.RootDirectory.ToString();
                        break;
                    }
                }
                // Strips ":\\" so "C:\\" becomes "C", the bare letter that GetVolumeSerial expects
                // before it appends its own colon.
                if (drive.EndsWith(":\\"))
                {
                    drive = drive.Substring(0, drive.Length - 2);
                }
                // Only the first four characters of the processor ID and of the volume serial feed
                // the hash; either value shorter than four characters makes Substring throw.
                byte[] hardwareBytes = System.Text.Encoding.UTF8.GetBytes("" + GetProcessorId().Substring(0, 4) + GetVolumeSerial(drive).Substring(0, 4));
                // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes
                // leaves a 64-character digest string that the slicing below indexes into.
                string hardwareHash = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(hardwareBytes)).Replace("-", System.String.Empty);
                byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
                string keyHash = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(keyBytes)).Replace("-", System.String.Empty);
                byte[] versionBytes = System.Text.Encoding.UTF8.GetBytes(Convert.ToChar(version.Major).ToString() + Convert.ToChar(version.Minor).ToString() + Convert.ToChar(version.Build).ToString() + Convert.ToChar(version.Revision).ToString());
                string versionHash = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(versionBytes)).Replace("-", System.String.Empty);
                // Produces four dash-separated groups of eight characters; group n (n from 0 to 3)
                // is versionHash, keyHash and hardwareHash at offset 2n, then hardwareHash at
                // offset 8+2n, two characters each, giving 35 characters in all.
                string deviceId = (versionHash.Substring(0, 2) + keyHash.Substring(0, 2) + hardwareHash.Substring(0, 2) + hardwareHash.Substring(8, 2) + "-" + versionHash.Substring(2, 2) + keyHash.Substring(2, 2) + hardwareHash.Substring(2, 2) + hardwareHash.Substring(10, 2) + "-" + versionHash.Substring(4, 2) + keyHash.Substring(4, 2) + hardwareHash.Substring(4, 2) + hardwareHash.Substring(12, 2) + "-" + versionHash.Substring(6, 2) + keyHash.Substring(6, 2) + hardwareHash.Substring(6, 2) + hardwareHash.Substring(14, 2)).ToUpper();
                return deviceId;
            }
            catch (Exception ex) 
            { 
                Console.WriteLine(ex.Message);
                // Environment.Exit does not return, so the following return is reached only in
                // form and exists to satisfy the compiler.
                Environment.Exit(ex.HResult);
                return System.String.Empty;
            }
        }
        
        /// <summary>
        /// Queries WMI Win32_LogicalDisk by DeviceID, e.g. "C:" for the letter "C", and returns its
        /// VolumeSerialNumber as text.
        /// </summary>
        private string GetVolumeSerial(string drive)
        {
            ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
            disk.Get();
            // Indexing a null property value with ToString throws, which ComputeDeviceId's catch
            // turns into a process exit.
            string serial = disk["VolumeSerialNumber"].ToString();
            // The object is disposed only on the success path; an exception in Get or ToString
            // skips this line.
            disk.Dispose();
            return serial;
        }

        /// <summary>
        /// Returns the processorID of the first processor instance WMI reports; on a machine with
        /// no instance it returns an empty string.
        /// </summary>
        private string GetProcessorId()
        {
            string processorId = "";
            ManagementClass processorClass = new ManagementClass("win32_processor");
            foreach (ManagementObject processor in processorClass.GetInstances())
            {
                // processorId is still empty on the first pass, and the break stops after it, so
                // only one instance is ever read.
                if (processorId == "")
                {
                    processorId = processor.Properties["processorID"].Value.ToString();
                    break;
                }
            }
            return processorId;
        }
    }

    /// <summary>
    /// VAT helpers in double and decimal; amounts are gross-inclusive for the Extract and GetVat
    /// methods, and rate is a percentage such as 21 for 21%.
    /// </summary>
    class VatCalculator
    {
        /// <summary>
        /// Adds VAT to a net amount: the VAT is rounded first, then the sum is rounded, e.g. 19.99
        /// at 21 gives VAT 4.1979, rounded to 4.20, and a total of 24.19.
        /// </summary>
        public double AddVat(double amount, double rate, byte decimals = 2, byte vatDecimals = 2)
        {
            double result = 0;
            // A zero rate skips the VAT step and only rounds the amount to decimals places.
            if (rate == 0)
            {
                result = Round(amount, decimals, RoundingDirection.Nearest);
            }
            else
            {
                double vat = 0;
                vat = amount * (rate / 100);
                vat = Round(vat, vatDecimals, RoundingDirection.Nearest);
                result = amount + vat;
                result = Round(result, decimals, RoundingDirection.Nearest);
            }
            return result;
        }

        /// <summary>
        /// Extracts the net from a gross amount via gross/(1+rate/100); rounding the VAT first and
        /// subtracting keeps net plus VAT equal to the gross, e.g. 121 at 21 gives VAT 21 and net
        /// 100.
        /// </summary>
        public double ExtractNet(double amount, double rate, byte decimals = 2, byte vatDecimals = 2)
        {
            double vat = 0;
            vat = amount - (amount / (1 + rate / 100));
            vat = Round(vat, vatDecimals, RoundingDirection.Nearest);
            double net = 0;
            net = amount - vat;
            net = Round(net, decimals, RoundingDirection.Nearest);
            return net;
        }
        /// <summary>
        /// Returns only the VAT part of a gross amount, computed the same way as ExtractNet and
        /// rounded to decimals places.
        /// </summary>
        public double GetVatAmount(double amount, double rate, byte decimals = 2)
        {
            double vat = 0;
            vat = amount - (amount / (1 + rate / 100));
            vat = Round(vat, decimals, RoundingDirection.Nearest);
            return vat;
        }

        /// <summary>
        /// Decimal form of ExtractNet; decimal arithmetic avoids binary fractions such as 0.1 that
        /// double cannot hold exactly.
        /// </summary>
        public decimal ExtractNetDecimal(decimal amount, decimal rate, byte decimals = 2, byte vatDecimals = 2)
        {
            decimal vat = 0;
            vat = amount - (amount / (1 + (rate / 100)));
            vat = Round(vat, vatDecimals);
            decimal net = 0;
            net = amount - vat;
            net = Round(net, decimals);
            return net;
        }
        /// <summary>
        /// Decimal form of GetVatAmount, rounded away from zero, so a midpoint such as 2.345
        /// becomes 2.35.
        /// </summary>
        public decimal GetVatAmountDecimal(decimal amount, decimal rate, byte decimals = 2)
        {
            decimal vat = 0;
            vat = amount - (amount / (1 + (rate / 100)));
            vat = Round(vat, decimals);
            return vat;
        }
        /// <summary>
        /// Same computation as ExtractNetDecimal: gross-based VAT rounded to vatDecimals, then the
        /// net rounded to decimals.
        /// </summary>
        public decimal ExtractNetRounded(decimal amount, decimal rate, byte decimals = 2, byte vatDecimals = 2)
        {
            decimal vat = 0;
            vat = amount - (amount / (1 + (rate / 100)));
            vat = Round(vat, vatDecimals);
            decimal net = 0;
            net = amount - vat;
            net = Round(net, decimals);
            return net;
        }
        /// <summary>
        /// Same computation as GetVatAmountDecimal.
        /// </summary>
        public decimal GetVatAmountRounded(decimal amount, decimal rate, byte decimals = 2)
        {
            decimal vat = 0;
            vat = amount - (amount / (1 + (rate / 100)));
            vat = Round(vat, decimals);
            return vat;
        }
        /// <summary>
        /// Uses the rate factor rounded to four places, so results can differ from
        /// ExtractNetDecimal: 121 at 21 gives factor 0.1736, VAT 21.0056 rounded to 21.01, and a
        /// net of 99.99 instead of 100.
        /// </summary>
        public decimal ExtractNetByRate(decimal amount, decimal rate, byte decimals = 2, byte vatDecimals = 2)
        {
            decimal vat = 0;
            vat = amount * GetRateFactor(rate);
            vat = Round(vat, vatDecimals);
            decimal net = 0;
            net = amount - vat;
            net = Round(net, decimals);
            return net;
        }
        /// <summary>
        /// VAT from gross using the four-place rate factor, e.g. 121 at 21 gives 21.01.
        /// </summary>
        public decimal GetVatByRate(decimal amount, decimal rate, byte decimals = 2)
        {
            decimal vat = 0;
            vat = amount * GetRateFactor(rate);
            vat = Round(vat, decimals);
            return vat;
        }
        private decimal GetRateFactor(decimal rate)
        {
            // rate/(100+rate) is the share of VAT in a gross amount, e.g. 21/121 = 0.173553...,
            // which rounds to 0.1736.
            return Round(rate / (100 + rate), 4);
        }

        public enum RoundingDirection
        {
            Nearest = 1,
            Down = 2,
            Up = 3
        }

        /// <summary>
        /// Rounds a double in the chosen direction; zero returns at once, and Math.Round accepts at
        /// most 15 digits, so a larger digits value throws.
        /// </summary>
        private double Round(double value, byte digits, RoundingDirection direction = RoundingDirection.Nearest)
        {
            double original = 0;
            original = value;
            if (value == 0)
            {
                return original;
            }
            double step = 0;
            double result = 0;
            if (direction == RoundingDirection.Nearest)
            {
                if (digits >= 0)
                {
                    // AwayFromZero sends an exact midpoint to the larger magnitude rather than the
                    // even neighbour.
                    result = Math.Round(value, digits, MidpointRounding.AwayFromZero);
                }
                else if (digits < 0)
                {
                    result = Math.Round(value, 0, MidpointRounding.AwayFromZero);
                    step = Math.Pow(10, Math.Abs((short)digits));
                    result = Math.Round(result / step, 0, MidpointRounding.AwayFromZero);
                    result = Math.Round(result * step, 0, MidpointRounding.AwayFromZero);
                }
            }
            else if (direction == RoundingDirection.Down)
            {
                if (digits >= 0)
                {
                    // Down rounds to nearest and, if that overshot, steps back one unit of the
                    // last place, e.g. 2.567 at 2 digits gives 2.57, which is above the input, so
                    // the result is 2.56.
                    step = 1 / Math.Pow(10, Math.Abs((short)digits));
                    result = Math.Round(value, digits, MidpointRounding.AwayFromZero);
                    if (result > value)
                    {
                        result -= step;
                    }
                }
                else
                {
                    result = Math.Round(value, 0, MidpointRounding.AwayFromZero);
                    if (result > value)
                    {
                        result -= 1;
                    }
                    step = Math.Pow(10, Math.Abs((short)digits));
                    result /= step;
                    if (result < Math.Round(result, 0, MidpointRounding.AwayFromZero))
                    {
                        result = Math.Round(result, 0, MidpointRounding.AwayFromZero) - 1;
                    }
                    result *= step;
                }
            }
            else if (direction == RoundingDirection.Up)
            {
                if (digits >= 0)
                {
                    // Up mirrors Down: 2.561 at 2 digits rounds to 2.56, which is below the input,
                    // so one step is added to give 2.57.
                    step = 1 / Math.Pow(10, Math.Abs((short)digits));
                    result = Math.Round(value, digits, MidpointRounding.AwayFromZero);
                    if (result < value)
                    {
                        result += step;
                    }
                }
                else
                {
                    result = Math.Round(value, 0, MidpointRounding.AwayFromZero);
                    if (result < value)
                    {
                        result += 1;
                    }
                    step = Math.Pow(10, Math.Abs((short)digits));
                    result /= step;
                    if (result > Math.Round(result, 0, MidpointRounding.AwayFromZero))
                    {
                        result = Math.Round(result, 0, MidpointRounding.AwayFromZero) + 1;
                    }
                    result *= step;
                }
            }
            return result;
        }

        /// <summary>
        /// Decimal rounding always to nearest and away from zero; a zero value is returned exactly
        /// as passed, with its own scale kept.
        /// </summary>
        private decimal Round(decimal value, byte digits)
        {
            decimal original = 0;
            original = value;
            if (value == 0)
            {
                return original;
            }
            decimal result = 0;
            if (digits >= 0)
            {
                result = Math.Round(value, digits, MidpointRounding.AwayFromZero);
            }
            else
            {
                result = original;
            }
            return result;
        }
    }
}
