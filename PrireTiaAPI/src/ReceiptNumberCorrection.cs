/*
 * A correction that sets the stamp's last receipt number and date from NastavenieDokladuPars.
 * GetBytes serializes a CorrectReceiptId built from this message.
 */
using System;
using System.Xml.Serialization;
using PrireTia.CHDU;

internal sealed class ReceiptNumberCorrection : PrireTia.CHDU.CorrectMessage
{
    private int Cislo;
    private DateTime Datum;

    internal ReceiptNumberCorrection(PrireTiaAPI.NastavenieDokladuPars data)
    {
        Cislo = data.CisloPoslednehoDokladu;
        Datum = data.GetReferenceDate();
        Message = data.Dovod;
    }
    public int GetLastReceiptNumber()
    {
        return Cislo;
    }
    public void SetLastReceiptNumber(int c)
    {
        Cislo = c;
    }
    internal DateTime GetLastReceiptDate()
    {
        return Datum;
    }
    internal void SetLastReceiptDate(DateTime d)
    {
        Datum = d;
    }

    public override void CorrectStamp(ref MessageStamp stamp)
    {
        // Replaces the number outright. It is not added to or incremented.
        stamp.LastReceiptNumber = GetLastReceiptNumber();
        // As in ChduExchangeMessage, DateTime.MinValue or DateTime.MaxValue means "no date" and is
        // replaced by the current local time.
        if (GetLastReceiptDate() != DateTime.MinValue && GetLastReceiptDate() != DateTime.MaxValue)
        {
            stamp.LastReceiptDate = GetLastReceiptDate();
        }
        else
        {
            stamp.LastReceiptDate = System.DateTime.Now;
        }
    }

    public override PrireTia.CHDU.EMessageType GetMessageType()
    {
        return EMessageType.CorrectReceiptId;
    }

    public override byte[] GetBytes()
    {
        return BConvert.GetObjectBytes(new PrireTiaAPI.CorrectReceiptId(this));
    }
}
