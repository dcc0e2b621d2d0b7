/*
 * Variant of PokladnicnyDokladParams, serialized with XML root NeplatnyDoklad, that changes only
 * the receipt type and the REST action.
 */
namespace PrireTiaAPI
{
    using System.Xml.Serialization;

    [XmlRoot("NeplatnyDoklad")]
    public class NeplatnyDokladParams : PokladnicnyDokladParams
    {
        public NeplatnyDokladParams()
        {
            this.SetReceiptType(StringResources.GetString(797375467));
        }

        public override string GetRestAction()
        {
            return StringResources.GetString(797375458);
        }
    }
}
