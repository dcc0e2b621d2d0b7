namespace PrireTia.Print
{
    /// <summary>
    /// Document types the rendering labels apart (PrireTiaPrint.GenerateHTML). A formatted text is
    /// the eKasa invalid document ND, printed with the void banner; the others are no eKasa
    /// receipt type and keep their names.
    /// </summary>
    public static class EETReceiptType
    {
        public const string ReceiptFormatedText = "ND";
        public const string InlineText = "InlineText";
        public const string Combined = "Combined";
        public const string OperativeEvidention = "OperativeEvidention";
        public const string ReceiptNotPrinted = "ReceiptNotPrinted";
    }
}
