/*
 * Holds the string names that identity data are looked up by. Most are element names of the
 * identity data XML, and the organization unit's address fields use a dotted form that begins with
 * organizationUnit.
 */
namespace PrireTia.WebClient.v2
{
    /// <summary>
    /// Names of the identity data (the element names of the eKasa identity data XML, and the
    /// logical names GetParam answers for).
    /// </summary>
    public static class EEKasa
    {
        public const string PARAM_DIC = "dic";
        public const string PARAM_ICO = "ico";
        public const string PARAM_IC_DPH = "icDph";
        public const string PARAM_CORPORATEBODY = "corporateBodyFullName";
        /// <summary>
        /// PARAM_NAZOV carries the organization unit's name, not the corporate body's name; that
        /// one is PARAM_CORPORATEBODY.
        /// </summary>
        public const string PARAM_NAZOV = "organizationUnitName";
        public const string PARAM_CASHREGISTERCODE = "cashRegisterCode";
        public const string PARAM_CASHREGISTERTYPE = "cashRegisterType";
        public const string PARAM_MUNICIPALITY = "municipality";
        public const string PARAM_STREETNAME = "streetName";
        public const string PARAM_BUILDINGNUMBER = "buildingNumber";
        public const string PARAM_PROPERTYREGISTRATIONNUMBER = "propertyRegistrationNumber";
        public const string PARAM_POSTALCODE = "postalCode";
        public const string PARAM_COUNTRY = "country";
        /// <summary>
        /// This names the organization unit element itself. The four entries below reach its fields
        /// by joining that name, a dot and a field name, so organizationUnit.municipality is a
        /// different value from the top-level municipality.
        /// </summary>
        public const string PARAM_ORGANIZATIONUNITSUBJECT = "organizationUnit";
        public const string PARAM_SERVICETYPE = "serviceType";
        public const string PARAM_ORGANIZATIONUNITSUBJECT_MUNICIPALITY = "organizationUnit.municipality";
        public const string PARAM_ORGANIZATIONUNITSUBJECT_POSTALCODE = "organizationUnit.postalCode";
        public const string PARAM_ORGANIZATIONUNITSUBJECT_STREETNAME = "organizationUnit.streetName";
        public const string PARAM_ORGANIZATIONUNITSUBJECT_COUNTRY = "organizationUnit.country";
    }
}
