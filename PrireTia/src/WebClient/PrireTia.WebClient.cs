/*
 * Parses an XML document of a tax subject's and cash register's registration data into string
 * fields. It then exposes those values through individual getters, derived flags and a GetParam
 * lookup keyed by the same EEKasa parameter names that the parser matches on. The constructor
 * reads the XML in one forward pass. While it is inside the organization-unit element, address
 * elements fill the organization-unit fields; otherwise they fill the subject's own address
 * fields. After parsing, the DIC and cash register code must be present and a given IČO must be
 * numeric, or construction throws. MessageConstants gathers service URLs and application name and
 * version strings.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Web;
using System.Xml.Schema;
using System.Security.Cryptography.X509Certificates;
using PrireTia.WebClient.v2;

namespace PrireTia.WebClient
{
	/// <summary>
	/// Identifikačné údaje pre PrireTia.win
	/// </summary>
	public class IdentityData
	{
		#region Members

		/// <summary>
		/// Every field starts null and stays null unless the XML contains a matching non-empty
		/// element; if an element occurs more than once, the last value read wins.
		/// </summary>
		private string dic = null;				// DIC daňového subjektu
		private string ico = null;				// IČO daňového subjektu 
		private string ic_dph = null; 			// IČ DPH daňového subjektu
		private string cashRegisterCode = null;	// Kód pokladne
		private string cashRegisterType = null;	// Typ pokladne
		private string corporateBodyFullName = null;		// Obchodný názov/meno osoby vykonávajúca podnikateľskú činnosť
		private string organizationUnitName = null;			// Názov organozačnej zložky
		private string municipality = null;		// Obec
		private string streetName = null;		// Ulica
		private string buildingNumber = null;	// Orientačné číslo
		private string propertyRegistrationNumber = null;	// Súpisné číslo
		private string postalCode = null;		// PSČ
		private string country = null;			// Krajina daňového subjektu
		/// <summary>
		/// These organization-unit fields are set only between the start and end tags of the
		/// organization-unit element; the same element names outside it go to the subject's address
		/// fields above.
		/// </summary>
		private string organizationUnitMunicipality = null;				// organizationUnitMunicipality
		private string organizationUnitStreetName = null;				// organizationUnitStreetName
		private string organizationUnitBuildingNumber = null;			// organizationUnitBuildingNumber
		private string organizationUnitPropertyRegistrationNumber = null;// organizationUnitPropertyRegistrationNumber
		private string organizationUnitPostalCode = null;				// organizationUnitPostalCode
		private string organizationUnitCountry = null;					// organizationUnitCountry

		/// <summary>
		/// The constructor never sets Logo, so it stays null until a caller assigns it.
		/// </summary>
		public PrireTiaPicture Logo = null; // Logo

		#endregion Members

		/// <summary>
		/// Konštruktor
		/// </summary>
		/// <param name="xml">XML reťazec, ktorý je konzumovaný</param>
		public IdentityData(string xml)
		{
			// Parse the xml
			try
			{				
				// Any exception from reading the XML is wrapped by the catch below, including a
				// null xml argument.
				using (StringReader stringReader = new StringReader(xml))
				using (XmlTextReader reader = new XmlTextReader(stringReader))
				{
					// Skipping whitespace nodes makes the single Read() after a start tag land on
					// the element's text rather than on indentation between tags.
					reader.WhitespaceHandling = WhitespaceHandling.None;
					// With no resolver the reader does not fetch external resources that the
					// document references.
					reader.XmlResolver = null;

					// Tracks whether parsing is inside the organization-unit element; the end-tag
					// branch below resets it, so address elements after that element go back to
					// the subject's fields.
					bool inOrganizationUnit = false;

					// Only start tags of non-empty elements are examined. Unknown names fall
					// through the switch, and the loop still visits their children, so the match
					// works on local names at any depth regardless of namespace prefix.
					while (reader.Read())
						if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
							switch (reader.LocalName)
							{
								case EEKasa.PARAM_DIC:
									// Each case advances one node and takes its Value; for
									// <DIC>2020123456</DIC> the Read moves onto the text node,
									// giving "2020123456".
									reader.Read();
									dic = reader.Value;
									break;
								case EEKasa.PARAM_ICO:
									reader.Read();
									ico = reader.Value;
									break;
								case EEKasa.PARAM_IC_DPH:
									reader.Read();
									ic_dph = reader.Value;
									break;
								// This case reads nothing itself, so the loop continues into the
								// element's children, which the address cases then route by the
								// flag.
								case EEKasa.PARAM_ORGANIZATIONUNITSUBJECT:
									inOrganizationUnit = true;
									break;
								case EEKasa.PARAM_CORPORATEBODY:
									reader.Read();
									corporateBodyFullName = reader.Value;
									break;
								case EEKasa.PARAM_NAZOV:
									reader.Read();
									organizationUnitName = reader.Value;
									break;
								case EEKasa.PARAM_CASHREGISTERCODE:
									reader.Read();
									cashRegisterCode = reader.Value;
									break;
								case EEKasa.PARAM_CASHREGISTERTYPE:
									reader.Read();
									cashRegisterType = reader.Value;
									break;
								case EEKasa.PARAM_MUNICIPALITY:
									reader.Read();
									// For example, a municipality element inside the
									// organization-unit element sets organizationUnitMunicipality,
									// while the same element elsewhere sets municipality.
									if (inOrganizationUnit)
										organizationUnitMunicipality = reader.Value;
									else
										municipality = reader.Value;
									break;
								case EEKasa.PARAM_STREETNAME:
									reader.Read();
									if (inOrganizationUnit)
										organizationUnitStreetName = reader.Value;
									else
										streetName = reader.Value;
									break;
								case EEKasa.PARAM_BUILDINGNUMBER:
									reader.Read();
									if (inOrganizationUnit)
										organizationUnitBuildingNumber = reader.Value;
									else
										buildingNumber = reader.Value;
									break;
								case EEKasa.PARAM_COUNTRY:
									reader.Read();
									if (inOrganizationUnit)
										organizationUnitCountry = reader.Value;
									else
										country = reader.Value;
									break;
								case EEKasa.PARAM_POSTALCODE:
									reader.Read();
									if (inOrganizationUnit)
										organizationUnitPostalCode = reader.Value;
									else
										postalCode = reader.Value;
									break;
								case EEKasa.PARAM_PROPERTYREGISTRATIONNUMBER:
									reader.Read();
									if (inOrganizationUnit)
										organizationUnitPropertyRegistrationNumber = reader.Value;
									else
										propertyRegistrationNumber = reader.Value;
									break;
							}
						else if (reader.NodeType == XmlNodeType.EndElement)
							if (reader.LocalName == EEKasa.PARAM_ORGANIZATIONUNITSUBJECT)
								inOrganizationUnit = false;
				}
			}
			catch (Exception ex)
			{
				// Only parse errors are wrapped as InputParseError. The validation below runs
				// after the try block, so its PrireTiaException is thrown unwrapped.
				throw new PrireTiaWebClientException(PrireTiaErrorCode.WebClient.InputParseError, "Chyba pri konzumácii (parametry zaradenia do registra, parametra eKasa)", ex);
			}

			// Check validity
			if (String.IsNullOrEmpty(dic) || String.IsNullOrEmpty(cashRegisterCode))
				throw new PrireTiaException((int)PrireTiaErrorCode.WebClient.InputParseError, "DIC daňového subjektu/Kód pokladne: Parameter musí byť vyplnený");

			// The IČO is optional; it is checked only when non-empty.
			if (!String.IsNullOrEmpty(ico))
				try
				{
					// The converted number is discarded, and ico keeps the original string; the
					// call only serves to throw on text that is not a non-negative integer fitting
					// in 64 bits, such as "12A45".
					Convert.ToUInt64(ico);
				}
				catch (Exception)
				{
					// A format error and an overflow both end here and become the same
					// PrireTiaException.
					throw new PrireTiaException((int)PrireTiaErrorCode.WebClient.InputParseError, "IČO daňového subjektu: Parametr nemá korektne XML byť celé číslo");
				}
		}

		/// <summary>
		/// Vráti hodnotu parametra (logický názov)
		/// </summary>
		/// <param name="param">Logický názov parametra</param>
		/// <returns>Hodnota parametra</returns>
		public string GetParam(string param)
		{
			// Most names return a stored field unchanged; the street and service-type entries are
			// composed on each call from several fields.
			switch (param)
			{
				case EEKasa.PARAM_CASHREGISTERCODE:
					return cashRegisterCode;
				case EEKasa.PARAM_DIC:
					return dic;
				case EEKasa.PARAM_IC_DPH:
					return ic_dph;
				case EEKasa.PARAM_CORPORATEBODY:
					return corporateBodyFullName;
				case EEKasa.PARAM_ICO:
					return ico;
				case EEKasa.PARAM_COUNTRY:
					return country;
				case EEKasa.PARAM_MUNICIPALITY:
					return municipality;
				case EEKasa.PARAM_STREETNAME:
					// Null parts concatenate as empty strings. With streetName "Hlavná",
					// propertyRegistrationNumber "123" and buildingNumber "4" this returns
					// "Hlavná, 123, 4". Only the inner number pair is trimmed of slashes and
					// spaces at its ends, so buildingNumber "4/" gives "Hlavná, 123, 4".
					return String.Concat(streetName, ", ", String.Concat(propertyRegistrationNumber, ", ", buildingNumber).Trim(new char[] { '/', ' ' }));
				case EEKasa.PARAM_NAZOV:
					return organizationUnitName;
				case EEKasa.PARAM_POSTALCODE:
					return postalCode;
				case EEKasa.PARAM_SERVICETYPE:
					// Each pair of flags are complements, so the result always holds one word from
					// each pair with no separator, for example "platcamobil" or
					// "neplatcastacionar".
					return String.Concat(JePlatca ? "platca" : String.Empty, JeNeplatca ? "neplatca" : String.Empty, JeMobilna ? "mobil" : String.Empty, JeStacionarna ? "stacionar" : String.Empty); 
				case EEKasa.PARAM_ORGANIZATIONUNITSUBJECT_MUNICIPALITY:
					return organizationUnitMunicipality;
				case EEKasa.PARAM_ORGANIZATIONUNITSUBJECT_POSTALCODE:
					return organizationUnitPostalCode;
				case EEKasa.PARAM_ORGANIZATIONUNITSUBJECT_STREETNAME:
					// Builds the organization-unit street the same way as the subject's street
					// above, from that unit's own number fields.
					return String.Concat(organizationUnitStreetName, ", ", String.Concat(organizationUnitPropertyRegistrationNumber, ", ", organizationUnitBuildingNumber).Trim(new char[] { '/', ' ' }));
				case EEKasa.PARAM_ORGANIZATIONUNITSUBJECT_COUNTRY:
					return organizationUnitCountry;
				// Any name not listed, including ones that have a field such as the cash register
				// type, returns null.
				default:
					return null;
			}
		}

		/// <summary>
		/// Priznak: Je platca DPH
		/// </summary>
		public bool JePlatca
		{
			// Whether ic_dph is present decides the payer status, and an empty string counts as
			// absent.
			get { return !String.IsNullOrEmpty(ic_dph); }
		}

		/// <summary>
		/// Priznak: Nie je platca DPH
		/// </summary>
		public bool JeNeplatca
		{
			get { return String.IsNullOrEmpty(ic_dph); }
		}

		/// <summary>
		/// Priznak: Je pokladnica typu mobilna
		/// </summary>
		public bool JeMobilna
		{
			// The comparison is exact and case-sensitive, so "mobilna" or a null type counts as
			// stationary.
			get { return (cashRegisterType == "MOBILNA"); }
		}

		/// <summary>
		/// Priznak: Nie je pokladnica typu mobilna
		/// </summary>
		public bool JeStacionarna
		{
			// Always the negation of JeMobilna, so exactly one of the two flags is true.
			get { return (cashRegisterType != "MOBILNA"); }
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getDic()
		{
			return this.dic;
		}

		/// <summary>
		/// Getter 
		/// </summary>
		/// <returns></returns>
		public String getIco()
		{
			return this.ico;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getIcDph()
		{
			return this.ic_dph;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getCorporateBodyFullName()
		{
			return this.corporateBodyFullName;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getOrganizationUnitName()
		{
			return this.organizationUnitName;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getCashRegisterCode()
		{
			return this.cashRegisterCode;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getCashRegisterType()
		{
			return this.cashRegisterType;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getCountry()
		{
			return this.country;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getMunicipality()
		{
			return this.municipality;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getStreetName()
		{
			// Returns only the street, without the numbers that GetParam appends.
			return this.streetName;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getBuildingNumber()
		{
			return this.buildingNumber;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getPropertyRegistrationNumber()
		{
			return this.propertyRegistrationNumber;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getPostalCode()
		{
			return this.postalCode;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getOrganizationUnitMunicipality()
		{
			return this.organizationUnitMunicipality;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getOrganizationUnitStreetName()
		{
			// Returns only the organization unit's street; the building and registration numbers
			// come from their own getters.
			return this.organizationUnitStreetName;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getOrganizationUnitBuildingNumber()
		{
			return this.organizationUnitBuildingNumber;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getOrganizationUnitPropertyRegistrationNumber()
		{
			return this.organizationUnitPropertyRegistrationNumber;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getOrganizationUnitPostalCode()
		{
			return this.organizationUnitPostalCode;
		}

		/// <summary>
		/// Getter
		/// </summary>
		/// <returns></returns>
		public String getOrganizationUnitCountry()
		{
			return this.organizationUnitCountry;
		}

	}

	/// <summary>
	/// Message constants
	/// </summary>
	public class MessageConstants
	{
		// URLs
		public const String EKASA_URL = "https://ekasa.financnasprava.sk/mdu/soap/services/v2";
		/// <summary>
		/// Test endpoint that has the same path as the production URL.
		/// </summary>
		public const String EKASA_URL_TEST = "https://iekasa.financnasprava.sk/mdu/soap/services/v2";
		/// <summary>
		/// Derived from the production URL only, so it never points at the test endpoint.
		/// </summary>
		public const String EKASA_URL_WSDL = EKASA_URL + "/ekasa_v2.wsdl";

		// Informácie k aplikácii
		public const String COMPANY_NAME = "Example Software, s. r. o.";
		public const String PPEKK_NAME = "prireTia.win";
		public const String CHDU_NAME = "taxIS.CHDU";
		/// <summary>
		/// Plain string constants; nothing here reads them from the running assembly.
		/// </summary>
		public const String PPEKK_VERSION = "1.0.12.0";
		public const String CHDU_VERSION = "v1.01";

	}
}
