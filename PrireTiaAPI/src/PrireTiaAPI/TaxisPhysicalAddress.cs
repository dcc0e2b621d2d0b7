using System;

namespace PrireTiaAPI
{
    /// <summary>
    /// Predstavuje fyzickú adresou prevádzky a miesta podnikania
    /// </summary>
    public class TaxisPhysicalAddress
    {
        private string _country;
        private string _municipality;
        private string _streetName;
        private string _buildingNumber;
        private string _propertyRegistrationNumber;
        private TaxisDeliveryAddress _deliveryAddress;

        public TaxisPhysicalAddress()
        {
        }
        /// <summary>
        /// Stat
        /// </summary>
        public string country
        {
            get { return _country; }
            set { _country = value; }
        }
        /// <summary>
        /// Obec 
        /// </summary>
        public string municipality
        {
            get { return _municipality; }
            set { _municipality = value; }
        }
        /// <summary>
        /// Ulica
        /// </summary>
        public string streetName
        {
            get { return _streetName; }
            set { _streetName = value; }
        }
        /// <summary>
        /// Popis / Číslo domu
        /// </summary>
        public string buildingNumber
        {
            get { return _buildingNumber; }
            set { _buildingNumber = value; }
        }
        /// <summary>
        /// parcelné číslo pre mestská časť 
        /// </summary>
        public string propertyRegistrationNumber
        {
            get { return _propertyRegistrationNumber; }
            set { _propertyRegistrationNumber = value; }
        }

        /// <summary>
        /// Adresa pre doručovanie
        /// </summary>
        public TaxisDeliveryAddress deliveryAddress
        {
            get { return _deliveryAddress; }
            set { _deliveryAddress = value; }
        }

        /// <summary>
        /// Je organizačná jednotka definovaná správne
        /// </summary>
        public Boolean valid
        {
            get
            {
                // Building number and property registration number may both be empty; the delivery
                // address must be present and valid itself.
                return country != null && country.Length > 0 &&
                     municipality != null && municipality.Length > 0 &&
                     streetName != null && streetName.Length > 0 &&
                     deliveryAddress != null && deliveryAddress.valid;
            }
            // The empty setter keeps the property writable for serializers without changing the
            // computed result.
            set { }
        }

    }
}
