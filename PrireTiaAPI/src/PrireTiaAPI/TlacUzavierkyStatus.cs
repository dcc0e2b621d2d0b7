/*
 * Carries a printed closing's HTML on a TaxisStatus, built empty, from another status, or from an
 * exception.
 */
namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// A printed closing: its HTML.
    /// </summary>
    public class TlacUzavierkyStatus : TaxisStatus
    {
        public TlacUzavierkyStatus()
        {
        }

        internal TlacUzavierkyStatus(TaxisStatus status) : base(status)
        {
        }

        internal TlacUzavierkyStatus(Exception ex) : base(ex)
        {
        }

        public string HTML { get; set; }
    }
}
