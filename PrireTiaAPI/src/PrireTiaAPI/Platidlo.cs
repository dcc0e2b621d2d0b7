/*
 * One payment of a given TypPlatidla. HodnotaM is required, while Hodnota and Kurz are optional
 * and linked by Hodnota = HodnotaM / Kurz. Platidla.ApplyPayments calls ApplyRounding for each
 * payment. It normalizes signs by mode, checks HodnotaM's decimal places against the payment
 * definition, then derives whichever of Hodnota and Kurz is missing. After it returns without
 * throwing, Hodnota always has a value.
 */
namespace PrireTiaAPI
{
    using System;
    using PrireTia;

    public class Platidlo
    {
        private TypPlatidla typ;
        private decimal? hodnota;
        private decimal? hodnotaM;
        private decimal? kurz;

        public TypPlatidla Typ
        {
            get
            {
                return this.typ;
            }
            set
            {
                this.typ = value;
            }
        }

        public decimal? Hodnota
        {
            get
            {
                return this.hodnota;
            }
            set
            {
                this.hodnota = value;
            }
        }

        public decimal? HodnotaM
        {
            get
            {
                return this.hodnotaM;
            }
            set
            {
                this.hodnotaM = value;
            }
        }

        public decimal? Kurz
        {
            get
            {
                return this.kurz;
            }
            set
            {
                this.kurz = value;
            }
        }

        public decimal GetHodnota()
        {
            // Throws InvalidOperationException while Hodnota is null, so call it only after
            // ApplyRounding or after an explicit assignment.
            return this.Hodnota.Value;
        }

        public decimal GetHodnotaM()
        {
            // Same as GetHodnota: it throws while HodnotaM is null.
            return this.HodnotaM.Value;
        }

        public decimal GetKurz()
        {
            // A missing Kurz reads as 1, but the stored value stays null.
            if (!this.Kurz.HasValue)
            {
                return 1m;
            }
            return this.Kurz.Value;
        }

        internal void ApplyRounding(bool validate, string mode, global::PrireTia.Print.PrintSettings.PaymentDef paymentDef)
        {
            // Every path below reads HodnotaM.Value, so a missing HodnotaM is rejected first.
            if (!this.HodnotaM.HasValue)
            {
                throw new PrireTiaException(-1, string.Format(StringResources.GetString(797374651), (int)this.Typ));
            }

            // Only a present Hodnota has its sign adjusted here; a missing Hodnota is derived
            // later from the already adjusted HodnotaM.
            if (mode == StringResources.GetString(797375288))
            {
                this.HodnotaM = Math.Abs(this.HodnotaM.Value);
                if (this.Hodnota.HasValue)
                {
                    this.Hodnota = Math.Abs(this.Hodnota.Value);
                }
            }
            else if (mode == StringResources.GetString(797375279))
            {
                this.HodnotaM = -1m * Math.Abs(this.HodnotaM.Value);
                if (this.Hodnota.HasValue)
                {
                    this.Hodnota = -1m * Math.Abs(this.Hodnota.Value);
                }
            }

            // Checked only when a payment definition exists, using the count that
            // MessageUtils.getDecimalPlaces returns for the sign-adjusted HodnotaM.
            if (paymentDef != null && global::PrireTia.WebClient.MessageUtils.getDecimalPlaces(this.HodnotaM.Value) > paymentDef.DecimalPlaces)
            {
                throw new PrireTiaException(-1, string.Format(StringResources.GetString(797374719), global::PrireTia.WebClient.MessageUtils.getDecimalPlaces(this.HodnotaM.Value), paymentDef.DecimalPlaces, (int)this.Typ));
            }

            // With neither value given, the payment is taken at face value: Kurz is 1 and Hodnota
            // equals HodnotaM.
            if (!this.Kurz.HasValue && !this.Hodnota.HasValue)
            {
                this.Kurz = 1m;
                this.Hodnota = this.HodnotaM.Value;
                return;
            }

            if (!this.Kurz.HasValue && this.Hodnota.HasValue)
            {
                // A zero Hodnota would mean dividing by zero, so it is accepted only when HodnotaM
                // is also zero, which gives Kurz 1.
                if (this.Hodnota.Value == 0m)
                {
                    if (this.HodnotaM.Value == 0m)
                    {
                        this.Kurz = 1m;
                        return;
                    }
                    throw new PrireTiaException(-1, string.Format(StringResources.GetString(797362136), (int)this.Typ));
                }
                // Kurz is rounded to three places using Math.Round's default round-half-to-even
                // rule; for example, HodnotaM 10 and Hodnota 3 give 3.333.
                this.Kurz = Math.Round(this.HodnotaM.Value / this.Hodnota.Value, 3);
                return;
            }

            // When both Kurz and Hodnota are supplied, no branch runs and both are kept as given,
            // without being checked against HodnotaM.
            if (this.Kurz.HasValue && !this.Hodnota.HasValue)
            {
                // A zero Kurz is allowed only with a zero HodnotaM, which sets Hodnota to 0.
                if (this.Kurz.Value == 0m)
                {
                    if (this.HodnotaM.Value == 0m)
                    {
                        this.Hodnota = this.HodnotaM.Value;
                        return;
                    }
                    throw new PrireTiaException(-1, string.Format(StringResources.GetString(797362029), (int)this.Typ));
                }
                // Hodnota is rounded to two places, half to even. For example, HodnotaM 26.5 and
                // Kurz 25.3 give about 1.0474, which rounds to 1.05.
                this.Hodnota = Math.Round(this.HodnotaM.Value / this.Kurz.Value, 2);
            }
        }
    }
}
