namespace PrireTiaAPI
{
    /// <summary>
    /// Reloading of the print templates: from their folder anew, or the loaded ones with their
    /// checksum worked out again.
    /// </summary>
    public class InicializaciaSablonParams
    {
        public bool InicializovatSablony { get; set; }

        public bool PrepocitatKontrolySucet { get; set; }
    }
}
