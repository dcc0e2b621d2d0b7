/*
 * Turns the engine's IdentityData into a tree of API objects: the DIC, ICO, IC DPH and full name
 * at the top, then the organisation unit with its cash register code and type, its physical
 * address and, inside that, the postal code. IdentifikacneUdaje carries that tree as the Udaje of
 * a TaxisStatus.
 */
using PrireTia.WebClient;

namespace PrireTiaAPI
{
    /// <summary>
    /// The identity data (IU) of the cash register as the API returns them: the DIC and the
    /// organisation unit with its address.
    /// </summary>
    public class TaxisIdentityData
    {
        public TaxisIdentityData()
        {
        }

        public TaxisIdentityData(IdentityData data)
        {
            dic = data.getDic();
            ico = data.getIco();
            icDph = data.getIcDph();
            corporateBodyFullName = data.getCorporateBodyFullName();
            organizationUnit = new TaxisOrganizationUnit
            {
                organizationUnitName = data.getOrganizationUnitName(),
                cashRegisterCode = data.getCashRegisterCode(),
                physicalAddress = new TaxisPhysicalAddress
                {
                    country = data.getOrganizationUnitCountry(),
                    municipality = data.getOrganizationUnitMunicipality(),
                    streetName = data.getOrganizationUnitStreetName(),
                    buildingNumber = data.getOrganizationUnitBuildingNumber(),
                    propertyRegistrationNumber = data.getOrganizationUnitPropertyRegistrationNumber(),
                    deliveryAddress = new TaxisDeliveryAddress { postalCode = data.getOrganizationUnitPostalCode() }
                }
            };
            // A null cash register type is passed on as an empty string, so SetCashRegisterType
            // never receives null.
            organizationUnit.SetCashRegisterType(data.getCashRegisterType() ?? string.Empty);
        }

        public string dic { get; set; }
        public string ico { get; set; }
        public string icDph { get; set; }
        public string corporateBodyFullName { get; set; }
        public TaxisOrganizationUnit organizationUnit { get; set; }
    }

    /// <summary>The postal part of an address.</summary>
    public class TaxisDeliveryAddress
    {
        public string postalCode { get; set; }

        /// <summary>
        /// Always derived from postalCode: true for a non-empty code, false for null or an empty
        /// one; the empty setter discards any assigned value.
        /// </summary>
        public bool valid
        {
            get { return !string.IsNullOrEmpty(postalCode); }
            set { }
        }
    }

    /// <summary>The identity data of the cash register, as IdentifikacneUdaje returns them.</summary>
    public class IdentifikacneUdaje : TaxisStatus
    {
        public IdentifikacneUdaje()
        {
        }

        /// <summary>
        /// Udaje is built from data by the conversion in TaxisIdentityData, and the status fields
        /// come from TaxisStatus's parameterless constructor.
        /// </summary>
        internal IdentifikacneUdaje(IdentityData data)
        {
            Udaje = new TaxisIdentityData(data);
        }

        public TaxisIdentityData Udaje { get; set; }
    }
}
