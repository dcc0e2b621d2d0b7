/*
 * A correction message that carries a last receipt number, a receipt date and five payment totals
 * taken from VymenaChduParams. CorrectStamp overwrites the stamp's values with them rather than
 * adding to them. GetBytes sends only the message type and the Message text inside a
 * ServiceMessage, so the numbers reach the stamp through CorrectStamp alone.
 */
using System;
using PrireTia.CHDU;

internal sealed class ChduExchangeMessage : PrireTia.CHDU.CorrectMessage
{
    private decimal totalP1;
    private decimal totalP2;
    private decimal totalP3;
    private decimal totalP4;
    private decimal totalP5;
    private int receiptNumber;
    private DateTime receiptDate;

    internal ChduExchangeMessage(PrireTiaAPI.VymenaChduParams data)
    {
        SetReceiptNumber(data.LastReceiptNumber);
        SetReceiptDate(data.LastreceiptDate);
        SetTotalP1(data.Total_P1);
        SetTotalP2(data.Total_P2);
        SetTotalP3(data.Total_P3);
        SetTotalP4(data.Total_P4);
        SetTotalP5(data.Total_P5);
        Message = string.Format("", data.SerialNumber, data.SerialNumberN);
    }
    public decimal GetTotalP1()
    {
        return totalP1;
    }
    public void SetTotalP1(decimal t)
    {
        totalP1 = t;
    }
    public decimal GetTotalP2()
    {
        return totalP2;
    }
    public void SetTotalP2(decimal t)
    {
        totalP2 = t;
    }
    public decimal GetTotalP3()
    {
        return totalP3;
    }
    public void SetTotalP3(decimal t)
    {
        totalP3 = t;
    }
    public decimal GetTotalP4()
    {
        return totalP4;
    }
    public void SetTotalP4(decimal t)
    {
        totalP4 = t;
    }
    public decimal GetTotalP5()
    {
        return totalP5;
    }
    public void SetTotalP5(decimal t)
    {
        totalP5 = t;
    }
    public int GetReceiptNumber()
    {
        return receiptNumber;
    }
    public void SetReceiptNumber(int n)
    {
        receiptNumber = n;
    }
    public DateTime GetReceiptDate()
    {
        return receiptDate;
    }
    public void SetReceiptDate(DateTime d)
    {
        receiptDate = d;
    }

    public override void CorrectStamp(ref MessageStamp stamp)
    {
        stamp.LastReceiptNumber = GetReceiptNumber();
        // DateTime.MinValue and DateTime.MaxValue both count as "no date" and are replaced with
        // the current local time.
        if (GetReceiptDate() != DateTime.MinValue && GetReceiptDate() != DateTime.MaxValue)
        {
            stamp.LastReceiptDate = GetReceiptDate();
        }
        else
        {
            stamp.LastReceiptDate = DateTime.Now;
        }
        // These are plain assignments. For example, a stamp Total_P1 of 500 and a message total of
        // 120 leave 120, not 620, unlike TotalCorrectionMessage, which adds.
        stamp.Total_P1 = GetTotalP1();
        stamp.Total_P2 = GetTotalP2();
        stamp.Total_P3 = GetTotalP3();
        stamp.Total_P4 = GetTotalP4();
        stamp.Total_P5 = GetTotalP5();
    }

    public override PrireTia.CHDU.EMessageType GetMessageType()
    {
        return EMessageType.ExchangeChdu;
    }

    /// <summary>
    /// Uses the ExchangeChdu type value, the same one GetMessageType reports.
    /// </summary>
    public override byte[] GetBytes()
    {
        ServiceMessage message = new ServiceMessage();
        message.Type = (int)EMessageType.ExchangeChdu;
        message.Message = Message;
        return BConvert.GetObjectBytes(message);
    }
}
