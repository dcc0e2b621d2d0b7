namespace PrireTia.Print
{
    /// <summary>
    /// The item types a validation's itemA1, itemAR (A0), itemA10, itemA15, itemA20, itemHS and
    /// itemSL attributes list required placeholders for.
    /// </summary>
    public static class CodeDefinitions
    {
        public const string A0 = "A0";
        public const string A1 = "A1";
        public const string A10 = "A10";
        public const string A15 = "A15";
        public const string A20 = "A20";
        public const string HS = "HS";
        public const string SL = "SL";
    }
}
