using System;

namespace PrireTiaAPI
{
    /// <summary>
    /// Predstavuje Zoznam organizačných jednotiek, do ktorých bola vysielaná ekáčka 
    /// </summary>
    public class TaxisOrganizationUnit
    {
        private string _organizationUnitName;
        private string _cashRegisterCode;
        private TaxisPhysicalAddress _physicalAddress;
        private CashRegisterType _type;

        public TaxisOrganizationUnit()
        {

        }

        /// <summary>
        /// Obchodné meno prevádzky / miesta predaja - je to názov predajného miesta
        /// </summary>
        public string organizationUnitName
        {
            get { return _organizationUnitName; }
            set { _organizationUnitName = value; }
        }

        /// <summary>
        /// Fyzická adresa prevádzky / miesta predaja
        /// </summary>
        public TaxisPhysicalAddress  physicalAddress
        {
            get { return _physicalAddress; }
            set { _physicalAddress = value; }
        }

        /// <summary>
        /// Identifikátor ekáčky
        /// </summary>
        public string cashRegisterCode
        {
            get { return _cashRegisterCode; }
            set { _cashRegisterCode = value; }
        }

        /// <summary>
        /// Typ eKc. Standardná alebo Mobilná
        /// </summary>
        public CashRegisterType cashRegisterType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Je organizačná jednotka definovaná správne
        /// </summary>
        public Boolean valid
        {
            get
            {
                // Requires a non-empty register code and a valid physical address; the
                // organization unit name is not checked.
                return cashRegisterCode != null && cashRegisterCode.Length > 0 &&
                                physicalAddress != null && physicalAddress.valid;
            }
            // The empty setter only lets serializers write the property; the value is always
            // computed.
            set { }
        }
        public void SetCashRegisterType(String type)
        {
            // Matching ignores case, so "standard" maps to STANDARD. A null type throws, and any
            // other text gives UNKNOWN.
            switch (type.ToUpper())
            {
                case "STANDARD":
                    this.cashRegisterType = CashRegisterType.STANDARD;
                    return;
                case "PORTABLE":
                    this.cashRegisterType = CashRegisterType.PORTABLE;
                    return;
                default:
                    this.cashRegisterType = CashRegisterType.UNKNOWN;
                    return;
            }
        }
    }
}
