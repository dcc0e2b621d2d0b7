/*
 * Item list whose Add and PridajPolozku both just call base.Add; the new Add hides List.Add
 * without changing its behaviour.
 */
namespace PrireTiaAPI
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot("Polozky")]
    public class PokladnicnyDokladPolozky : List<PokladnicnyDokladPolozka>
    {
        public new void Add(PokladnicnyDokladPolozka polozka)
        {
            base.Add(polozka);
        }

        public void PridajPolozku(PokladnicnyDokladPolozka polozka)
        {
            base.Add(polozka);
        }
    }
}
