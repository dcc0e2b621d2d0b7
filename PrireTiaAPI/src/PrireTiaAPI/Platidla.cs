/*
 * Set of payments applied to a receipt total, together with the resulting Vydavok. ApplyPayments
 * walks PouzitePlatidla once. It rejects a payment type used twice and lets each Platidlo
 * normalize its sign and fill in Hodnota or Kurz through ApplyRounding. It sums Hodnota over all
 * payments and, separately, over those whose PaymentDef has ChangeMoney. It then checks the sum
 * against the total, whose sign mode may force first, and sets Vydavok only on the validated path
 * with a non-negative total.
 */
namespace PrireTiaAPI
{
    using System;
    using PrireTia;

    public class Platidla
    {
        private Platidlo[] pouzitePlatidla;
        private decimal? vydavok;

        public Platidla()
        {
        }

        /// <summary>
        /// Single-payment shortcut: the whole sum as one TypPlatidla.P1 payment, with Hodnota equal
        /// to HodnotaM and Kurz set to 1.
        /// </summary>
        internal Platidla(decimal suma)
        {
            Platidlo platidlo = new Platidlo();
            platidlo.Typ = TypPlatidla.P1;
            platidlo.Hodnota = suma;
            platidlo.HodnotaM = suma;
            platidlo.Kurz = 1m;
            this.PouzitePlatidla = new Platidlo[] { platidlo };
        }

        public Platidlo[] PouzitePlatidla
        {
            get
            {
                return this.pouzitePlatidla;
            }
            set
            {
                this.pouzitePlatidla = value;
            }
        }

        public decimal? Vydavok
        {
            get
            {
                return this.vydavok;
            }
            set
            {
                this.vydavok = value;
            }
        }

        /// <summary>
        /// A null Vydavok, as when ApplyPayments never assigned it, reads as 0m; ApplyPayments
        /// never clears an earlier value.
        /// </summary>
        public decimal GetVydavok()
        {
            if (this.Vydavok.HasValue)
            {
                return this.Vydavok.Value;
            }
            return 0m;
        }

        internal void ApplyPayments(bool validate, decimal total, string mode, global::PrireTia.Print.PrintSettings.PaymentDefs paymentDefs)
        {
            decimal sum = 0m;
            decimal changeAllowed = 0m;

            // When mode equals the first mode string, the total is forced non-negative; the second
            // mode string forces it non-positive, so a total of 10 becomes -10. Any other mode
            // keeps the caller's sign.
            if (mode == StringResources.GetString(797375288))
            {
                total = Math.Abs(total);
            }
            else if (mode == StringResources.GetString(797375279))
            {
                total = -1m * Math.Abs(total);
            }

            // One slot per payment type: the enum's integer value minus one must be 0 to 4,
            // otherwise indexing throws IndexOutOfRangeException. PouzitePlatidla must be set
            // before this loop.
            bool[] usedTypes = new bool[5];
            foreach (Platidlo platidlo in this.PouzitePlatidla)
            {
                int index = (int)platidlo.Typ - 1;
                // A second payment of the same type throws whatever validate is.
                if (usedTypes[index])
                {
                    throw new PrireTiaException(-1, string.Format(StringResources.GetString(797375270), platidlo.Typ));
                }
                usedTypes[index] = true;

                global::PrireTia.Print.PrintSettings.PaymentDef paymentDef = null;
                if (paymentDefs != null)
                {
                    paymentDef = paymentDefs.GetPayment((int)platidlo.Typ);
                }

                // ApplyRounding must run before GetHodnota because it fills in Hodnota when only
                // HodnotaM, and possibly Kurz, was given; otherwise GetHodnota would throw on a
                // null Hodnota.
                platidlo.ApplyRounding(validate, mode, paymentDef);
                sum += platidlo.GetHodnota();
                // Only payments whose definition has ChangeMoney count toward the cap on Vydavok;
                // when paymentDefs is null, nothing counts, so the cap is 0.
                if (paymentDef != null && paymentDef.ChangeMoney)
                {
                    changeAllowed += platidlo.GetHodnota();
                }
            }

            // In either sign-forcing mode the payments must equal the total exactly, and any
            // surplus is not turned into Vydavok.
            if (mode == StringResources.GetString(797375288) || mode == StringResources.GetString(797375279))
            {
                if (sum != total && validate)
                {
                    string modeName = mode == StringResources.GetString(797375288)
                        ? StringResources.GetString(797375187)
                        : mode == StringResources.GetString(797375279) ? StringResources.GetString(797375199) : mode;
                    throw new PrireTiaException(-1, string.Format(StringResources.GetString(797375175), total, sum, modeName));
                }
            }
            else if (total >= 0m)
            {
                // Example: with a total of 10, one ChangeMoney payment of 20 gives Vydavok 10. A
                // payment of 12 whose type lacks ChangeMoney first gives 2, which is then capped
                // to changeAllowed, 0.
                if (sum >= total)
                {
                    if (validate)
                    {
                        this.Vydavok = sum - total;
                        if (this.Vydavok > changeAllowed)
                        {
                            this.Vydavok = changeAllowed;
                        }
                    }
                }
                else if (validate)
                {
                    // Underpayment throws only when validating; with validate false it is accepted
                    // and Vydavok is left unchanged.
                    throw new PrireTiaException(-1, string.Format(StringResources.GetString(797374884), total, sum));
                }
            }
            else if (sum != total && validate)
            {
                // A negative total outside the sign-forcing modes must also be matched exactly.
                throw new PrireTiaException(-1, string.Format(StringResources.GetString(797374793), total, sum));
            }
        }
    }
}
