/*
 * A correction that moves an amount from one payment type to another. CorrectStamp subtracts the
 * amount from the source total and adds it to the target total. It records the amount as negative
 * for the source and positive for the target, sets the stamp's Amount and the TotalMoneyChange
 * receipt type, and then moves the last receipt date forward. GetBytes serializes a CorrectPayment
 * built from this message.
 */
using System.Xml.Serialization;
using PrireTia.CHDU;
using PrireTiaAPI;

internal sealed class PaymentReplacementMessage : PrireTia.CHDU.CorrectMessage
{
    private TypPlatidla sourceType;
    private TypPlatidla targetType;
    private decimal hodnota;

    internal PaymentReplacementMessage(PrireTiaAPI.TaxisZamenaPlatidlaParams data)
    {
        sourceType = data.ZobratZ;
        targetType = data.VlozitDo;
        hodnota = data.Hodnota;
        Message = data.Dovod;
    }
    public TypPlatidla GetSourceType()
    {
        return sourceType;
    }
    public void SetSourceType(TypPlatidla t)
    {
        sourceType = t;
    }
    public TypPlatidla GetTargetType()
    {
        return targetType;
    }
    public void SetTargetType(TypPlatidla t)
    {
        targetType = t;
    }
    public decimal GetAmount()
    {
        return hodnota;
    }
    public void SetAmount(decimal h)
    {
        hodnota = h;
    }
    /**
     * 根据输入的更正值修改POS根数据
     *
     */
    public override void CorrectStamp(ref MessageStamp posStamp)
    {
        // A type outside P1 to P5 matches no case and leaves the totals untouched. For example,
        // source P1, target P3 and amount 10 give Total_P1 -= 10 with Amount_P1 = -10, then
        // Total_P3 += 10 with Amount_P3 = 10.
        switch (GetSourceType())
        {
            case TypPlatidla.P1:
                posStamp.Total_P1 -= GetAmount();
                posStamp.Amount_P1 = -1 * GetAmount();
                break;
            case TypPlatidla.P2:
                posStamp.Total_P2 -= GetAmount();
                posStamp.Amount_P2 = -1 * GetAmount();
                break;
            case TypPlatidla.P3:
                posStamp.Total_P3 -= GetAmount();
                posStamp.Amount_P3 = -1 * GetAmount();
                break;
            case TypPlatidla.P4:
                posStamp.Total_P4 -= GetAmount();
                posStamp.Amount_P4 = -1 * GetAmount();
                break;
            case TypPlatidla.P5:
                posStamp.Total_P5 -= GetAmount();
                posStamp.Amount_P5 = -1 * GetAmount();
                break;
        }
        // This runs after the source switch. If source and target are the same type, the total
        // nets to no change, but that type's Amount ends at +amount because this assignment comes
        // last.
        switch (GetTargetType())
        {
            case TypPlatidla.P1:
                posStamp.Total_P1 += GetAmount();
                posStamp.Amount_P1 = GetAmount();
                break;
            case TypPlatidla.P2:
                posStamp.Total_P2 += GetAmount();
                posStamp.Amount_P2 = GetAmount();
                break;
            case TypPlatidla.P3:
                posStamp.Total_P3 += GetAmount();
                posStamp.Amount_P3 = GetAmount();
                break;
            case TypPlatidla.P4:
                posStamp.Total_P4 += GetAmount();
                posStamp.Amount_P4 = GetAmount();
                break;
            case TypPlatidla.P5:
                posStamp.Total_P5 += GetAmount();
                posStamp.Amount_P5 = GetAmount();
                break;
        }
        posStamp.Amount = GetAmount();
        posStamp.SetReceiptType(EReceiptType.TotalMoneyChange);
        // Runs only when the calendar day differs. If the month or year also differs, the receipt
        // number restarts at 0, for example last receipt on the 31st and the stamp on the 1st of
        // the next month. Within the same month the number is kept. Either way, the last receipt
        // date becomes the stamp date, time included.
        if (posStamp.LastReceiptDate.Date != posStamp.Date.Date)
        {
            if (posStamp.LastReceiptDate.Year != posStamp.Date.Year || posStamp.LastReceiptDate.Month != posStamp.Date.Month)
            {
                posStamp.LastReceiptNumber = 0;
            }
            posStamp.LastReceiptDate = posStamp.Date;
        }
    }

    public override PrireTia.CHDU.EMessageType GetMessageType()
    {
        return EMessageType.CorrectPayment;
    }

    public override byte[] GetBytes()
    {
        return BConvert.GetObjectBytes(new PrireTiaAPI.CorrectPayment(this));
    }
}
