/*
 * A correction that adds five per-payment-type amounts to the stamp totals and records each as
 * that type's latest amount. It marks the stamp as a TotalCorrection receipt and applies the same
 * month rollover to the receipt number as PaymentReplacementMessage. Unlike that class, it leaves
 * the stamp's overall Amount unchanged. GetBytes serializes a CorrectTotal built from this
 * message.
 */
using PrireTia.CHDU;

internal sealed class TotalCorrectionMessage : PrireTia.CHDU.CorrectMessage
{
    private decimal cenaP1;
    private decimal cenaP2;
    private decimal cenaP3;
    private decimal cenaP4;
    private decimal cenaP5;

    internal TotalCorrectionMessage(PrireTiaAPI.OpravaSumyPars data)
    {
        // The P1 value comes from Cena; the other four come from their suffixed fields.
        SetPriceP1(data.Cena);
        SetPriceP2(data.Cena_P2);
        SetPriceP3(data.Cena_P3);
        SetPriceP4(data.Cena_P4);
        SetPriceP5(data.Cena_P5);
        Message = data.Dovod;
    }
    public decimal GetPriceP1()
    {
        return cenaP1;
    }
    public void SetPriceP1(decimal c)
    {
        cenaP1 = c;
    }
    public decimal GetPriceP2()
    {
        return cenaP2;
    }
    public void SetPriceP2(decimal c)
    {
        cenaP2 = c;
    }
    public decimal GetPriceP3()
    {
        return cenaP3;
    }
    public void SetPriceP3(decimal c)
    {
        cenaP3 = c;
    }
    public decimal GetPriceP4()
    {
        return cenaP4;
    }
    public void SetPriceP4(decimal c)
    {
        cenaP4 = c;
    }
    public decimal GetPriceP5()
    {
        return cenaP5;
    }
    public void SetPriceP5(decimal c)
    {
        cenaP5 = c;
    }

    public override void CorrectStamp(ref MessageStamp posStamp)
    {
        // All five are applied, including zeros. A zero leaves the total unchanged but still sets
        // that type's Amount to 0. For example, Total_P2 of 100 and a price of -20 give 80, with
        // Amount_P2 = -20.
        posStamp.Total_P1 += GetPriceP1();
        posStamp.Amount_P1 = GetPriceP1();
        posStamp.Total_P2 += GetPriceP2();
        posStamp.Amount_P2 = GetPriceP2();
        posStamp.Total_P3 += GetPriceP3();
        posStamp.Amount_P3 = GetPriceP3();
        posStamp.Total_P4 += GetPriceP4();
        posStamp.Amount_P4 = GetPriceP4();
        posStamp.Total_P5 += GetPriceP5();
        posStamp.Amount_P5 = GetPriceP5();
        posStamp.SetReceiptType(EReceiptType.TotalCorrection);
        // If the stamp's date falls on another day, the last receipt date moves to the stamp date.
        // The receipt number resets to 0 only when the month or year changes too.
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
        return EMessageType.CorrectTotal;
    }

    public override byte[] GetBytes()
    {
        return BConvert.GetObjectBytes(new PrireTiaAPI.CorrectTotal(this));
    }
}
