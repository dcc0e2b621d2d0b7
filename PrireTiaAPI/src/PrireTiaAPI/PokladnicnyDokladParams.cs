/*
 * Receipt request built on RegisterReceiptRequest and serialized with XML root PokladnicnyDoklad.
 * Its properties add no logic. Suma goes through GetAmount/SetAmount, and the other properties
 * forward to base members such as TaxBaseBasic or ParagonNumber, so either name reads and writes
 * the same value. Items are kept in a PokladnicnyDokladPolozky list created in the constructor and
 * reached through Polozky or PridajPolozku.
 */
namespace PrireTiaAPI
{
    using System;
    using System.Xml.Serialization;

    [XmlRoot("PokladnicnyDoklad")]
    public class PokladnicnyDokladParams : RegisterReceiptRequest
    {
        /// <summary>
        /// The base constructor receives a resource string before the item list is created; the
        /// items field belongs to the base class.
        /// </summary>
        public PokladnicnyDokladParams() : base(StringResources.GetString(797361690))
        {
            this.items = new PokladnicnyDokladPolozky();
        }

        /// <summary>
        /// Suma has no field of its own; its value is kept wherever the base GetAmount and
        /// SetAmount keep it.
        /// </summary>
        public double Suma
        {
            get
            {
                return this.GetAmount();
            }
            set
            {
                this.SetAmount(value);
            }
        }

        public double Zaklad0
        {
            get
            {
                return this.TaxFreeAmount;
            }
            set
            {
                this.TaxFreeAmount = value;
            }
        }

        public double Zaklad1
        {
            get
            {
                return this.TaxBaseReduced;
            }
            set
            {
                this.TaxBaseReduced = value;
            }
        }

        public double Zaklad2
        {
            get
            {
                return this.TaxBaseBasic;
            }
            set
            {
                this.TaxBaseBasic = value;
            }
        }

        public double DPH1
        {
            get
            {
                return this.ReducedVatAmount;
            }
            set
            {
                this.ReducedVatAmount = value;
            }
        }

        public double DPH2
        {
            get
            {
                return this.BasicVatAmount;
            }
            set
            {
                this.BasicVatAmount = value;
            }
        }

        public DateTime Datum
        {
            get
            {
                return this.IssueDate;
            }
            set
            {
                this.IssueDate = value;
            }
        }

        public string CisloParagonu
        {
            get
            {
                return this.ParagonNumber;
            }
            set
            {
                this.ParagonNumber = value;
            }
        }

        /// <summary>
        /// Read-only property: callers add to the returned list but cannot replace it, and this
        /// class assigns items only in its constructor.
        /// </summary>
        [XmlArray("Polozky")]
        public PokladnicnyDokladPolozky Polozky
        {
            get
            {
                return this.items;
            }
        }

        public void PridajPolozku(PokladnicnyDokladPolozka polozka)
        {
            this.items.PridajPolozku(polozka);
        }

        /// <summary>
        /// Overrides the base action; NeplatnyDokladParams overrides it again.
        /// </summary>
        public override string GetRestAction()
        {
            return StringResources.GetString(797361681);
        }
    }
}
