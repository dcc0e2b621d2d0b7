namespace PrireTiaAPI
{
    /// <summary>
    /// The item types of an eKasa receipt; the name is written to the document: K a sale, Z a
    /// discount, O a deducted advance, V a returned item, VO a returned container, OZ a
    /// correction, VP a voucher exchange.
    /// </summary>
    public enum PokladnicnyDokladTypPolozky
    {
        K,
        Z,
        O,
        V,
        VO,
        OZ,
        VP,
    }
}
