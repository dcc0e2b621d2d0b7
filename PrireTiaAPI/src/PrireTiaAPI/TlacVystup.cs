namespace PrireTiaAPI
{
    using System;
    using PrireTia;

    /// <summary>
    /// Where a document goes: the API's name for the engine's PrireTiaPrintOptions. Each value is
    /// one of the engine's options and converts to and from it, so a TlacVystup passes wherever
    /// the engine asks for its print options. Nie and NiestlacitDoklad print nothing, Preview
    /// only renders the HTML, Final and Tlacit print and return the HTML.
    /// </summary>
    [Serializable]
    public struct TlacVystup : IEquatable<TlacVystup>
    {
        public static readonly TlacVystup Nie = new TlacVystup(PrireTiaPrintOptions.No);
        public static readonly TlacVystup NiestlacitDoklad = new TlacVystup(PrireTiaPrintOptions.No);
        public static readonly TlacVystup Preview = new TlacVystup(PrireTiaPrintOptions.ToHTML);
        public static readonly TlacVystup Final = new TlacVystup(PrireTiaPrintOptions.All);
        public static readonly TlacVystup Tlacit = new TlacVystup(PrireTiaPrintOptions.All);

        private PrireTiaPrintOptions value;

        public TlacVystup(PrireTiaPrintOptions value)
        {
            this.value = value;
        }

        public PrireTiaPrintOptions Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public static implicit operator PrireTiaPrintOptions(TlacVystup vystup)
        {
            return vystup.value;
        }

        public static implicit operator TlacVystup(PrireTiaPrintOptions options)
        {
            return new TlacVystup(options);
        }

        public static bool operator ==(TlacVystup a, TlacVystup b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(TlacVystup a, TlacVystup b)
        {
            return a.value != b.value;
        }

        public bool Equals(TlacVystup other)
        {
            return this.value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is TlacVystup && this.Equals((TlacVystup)obj);
        }

        public override int GetHashCode()
        {
            return (int)this.value;
        }

        public override string ToString()
        {
            return this.value.ToString();
        }
    }
}
