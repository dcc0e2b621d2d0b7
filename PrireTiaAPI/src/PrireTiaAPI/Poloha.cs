namespace PrireTiaAPI
{
    /// <summary>
    /// A location not yet sent: GPS coordinates, an address, or another description.
    /// </summary>
    public class Poloha : OdosielanaSprava
    {
        public double Lat { get; set; }

        public double Lon { get; set; }

        public string Ulica { get; set; }

        public string OrientacneCislo { get; set; }

        public string SupisneCislo { get; set; }

        public string Mesto { get; set; }

        public string Psc { get; set; }

        public string InaAdresa { get; set; }
    }
}
