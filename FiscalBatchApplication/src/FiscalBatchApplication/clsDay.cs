/*
 * Holds, in public fields and with no logic of its own, the totals for one day: the receipt date,
 * the overall amount and receipt count, and the base and tax sums for each rate.
 */
using System;

namespace FiscalBatchApplication
{
  /// <summary>
  /// Zbierka udajov potrebnych pre EET v dennom rezime evidencie.
  /// </summary>
  public class clsDay
  {
    public DateTime eet_DátumPrijatiaTržby;
    public decimal eet_CelkováČiastkaTržby;
    public int eet_CelkovýPočetÚčteniek;
    /// <summary>
    /// The zero rate has only a base field, while the basic rate and both reduced rates each pair a
    /// base with a tax total.
    /// </summary>
    public decimal eet_NulováSadzba_CelkovýZáklad;
    public decimal eet_ZákladnáSadzba_CelkovýZáklad;
    public decimal eet_ZákladnáSadzba_CelkováDaň;
    public decimal eet_PrváZníženáSadzba_CelkovýZáklad;
    public decimal eet_PrváZníženáSadzba_CelkováDaň;
    public decimal eet_DruháZníženáSadzba_CelkovýZáklad;
    public decimal eet_DruháZníženáSadzba_CelkováDaň;
    public decimal eet_CelkováČiastka_UrčenáNaČerpanie;
    public decimal eet_CelkováČiastka_NáslednéČerpanie;
  }
}
