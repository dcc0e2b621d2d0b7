using System;

namespace FiscalBatchProcessing
{
  /// <summary> Trieda reprezentujuca Denne spravy.
  /// </summary>
  public class clsDay
  {
    /// <summary> Datum prijatia trzby.
		/// </summary>
    public DateTime eet_DátumPrijatiaTržby;

    /// <summary> Celkova Ciastka Trzby.
		/// </summary>
    public decimal eet_CelkováČiastkaTržby;

    /// <summary> Celkovy Pocet uctoviek.
		/// </summary>
    public int eet_CelkovýPočetÚčteniek;

    /// <summary> Celkovy znizeny zaklad dane pri nulovej sadzbe.
		/// </summary>
    public decimal eet_NulováSadzba_CelkovýZáklad;

    /// <summary> Celkovy Zaklad dane zo zakladnej sadzby.
		/// </summary>
    public decimal eet_ZákladnáSadzba_CelkovýZáklad;

    /// <summary> Celkova zdanena suma zo zakladnej sadzby.
		/// </summary>
    public decimal eet_ZákladnáSadzba_CelkováDaň;

    /// <summary> Celkovy znizeny zaklad dane pri prvej zazsade.
		/// </summary>
    public decimal eet_PrváZníženáSadzba_CelkovýZáklad;

    /// <summary> Celkova zdanena suma z prvej zazsady.
		/// </summary>
    public decimal eet_PrváZníženáSadzba_CelkováDaň;

    /// <summary> Celkovy znizeny zaklad dane pri druhej zazsade.
		/// </summary>
    public decimal eet_DruháZníženáSadzba_CelkovýZáklad;

    /// <summary> Celkova zdanena suma z druhej zazsady.
		/// </summary>
    public decimal eet_DruháZníženáSadzba_CelkováDaň;

    /// <summary> Celkova suma trzby, ktore sa urcili na cerpanie.
		/// </summary>
    public decimal eet_CelkováČiastka_UrčenáNaČerpanie;

    /// <summary> Celkova suma trzby, ktore sa nasledne budu cerpat.
		/// </summary>
    public decimal eet_CelkováČiastka_NáslednéČerpanie;
  }
}
