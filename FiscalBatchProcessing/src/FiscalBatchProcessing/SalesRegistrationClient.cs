/*
 * Registers one sale at a time with a remote SOAP sales-registration service and keeps the outcome
 * in fields for later reading. A caller first runs Inicializovať, which stores the taxpayer,
 * premises, cash desk and certificate identifiers, the two modes, the endpoint chosen by
 * environment and a clamped timeout. The three EvidovaťTržbu methods then build an
 * EetRegisterRequest from that shared state plus per-receipt amounts, compute BKP and PKP, send
 * the request and hand the reply to Spracovať_Odpoveď. Each method returns only a bool; the error
 * code, error text, BKP, PKP and FIK are reset on each call and read afterwards through the Vrátiť
 * getters.
 */
using System;
using System.Xml;

namespace FiscalBatchProcessing
{
    /// <summary>
    /// One instance holds one configuration and only the latest call's results, so read the getters
    /// before starting the next registration on the same instance.
    /// </summary>
    public class SalesRegistrationClient
    {
        /// <summary>
        /// Holds 0 after success, -1 for a missing identifier in Inicializovať, -2 for a reply with
        /// repeated elements, the numeric 'kod' of a Chyba element, or a caught exception's
        /// HResult.
        /// </summary>
        private int m_ChybaKód;
        /// <summary>
        /// The constructor never sets this, so Vrátiť_ChybaPopis returns null until the first
        /// Inicializovať or registration call.
        /// </summary>
        private string m_ChybaPopis;

        private Rezim m_Režim;
        /// <summary>
        /// Picks the endpoint only inside Inicializovať; changing it later has no effect on
        /// m_EET_URL.
        /// </summary>
        private bool m_Produkčný;

        private Overeni m_Overenie;

        private string m_DIČ_Poplatník;
        private string m_ID_Prevádzka;
        private string m_ID_Pokladňa;
        private string m_SN_Certifikát;

        /// <summary>
        /// Both codes are stored before the request is sent, so they stay filled even when sending
        /// or reply processing fails afterwards.
        /// </summary>
        private string m_BKP;
        private string m_PKP;
        /// <summary>
        /// Filled only from the 'fik' attribute of a Potvrzeni element in the reply; stays empty
        /// when the reply has none.
        /// </summary>
        private string m_FIK;

        private string m_EET_URL;
        /// <summary>
        /// Milliseconds, passed unchanged to sendRequest; the constructor's default comment gives
        /// 5000 as 5 seconds.
        /// </summary>
        private int m_Timeout;

        private const int c_Timeout_Predvolený = 5000;
        /// <summary>
        /// Lower bound applied in Inicializovať; smaller requested timeouts are raised to this
        /// value.
        /// </summary>
        private const int c_Timeout_Minimálny = 2000;

        /// <summary>
        /// Identifiers and the endpoint stay empty here, so a registration attempted without
        /// Inicializovať passes empty strings to the builder and to sendRequest.
        /// </summary>
        public SalesRegistrationClient()
        {
            // Režim bežný/zjednodušený
            m_Režim = Rezim.BEZNY;

            // Testovacie/Produkčné prostredie
            m_Produkčný = true;

            // Režim overovania
            m_Overenie = Overeni.OVEROVACI;

            // DIC poplatníka
            m_DIČ_Poplatník = string.Empty;

            // ID prevádzky
            m_ID_Prevádzka = string.Empty;

            // ID cashdesk
            m_ID_Pokladňa = string.Empty;

            // Serial Number
            m_SN_Certifikát = string.Empty;

            // Poslaný BKP
            m_BKP = string.Empty;

            // Poslaný PKP
            m_PKP = string.Empty;

            // Obdržané FIK
            m_FIK = string.Empty;

            // EET SOAP URL
            m_EET_URL = string.Empty;

            // TimeOut (default 5 sec.)
            m_Timeout = c_Timeout_Predvolený;
        }

        ~SalesRegistrationClient()
        {
        }

        /// <summary>
        /// Must succeed before any registration call. True for p_RežimBežný selects BEZNY,
        /// otherwise ZJEDNODUSENY; true for p_MÓD_Overenie selects OVEROVACI, otherwise OSTRY.
        /// Example timeouts: 1500 becomes 2000, 3000 stays 3000, and omitting it gives 5000.
        /// </summary>
        public bool Inicializovať(bool p_RežimBežný, bool p_MÓD_Produkčný, bool p_MÓD_Overenie, string p_DIČ_Poplatník, string p_ID_Prevádzka, string p_ID_Pokladňa, string p_SN_Certifikát, int p_Timeout = c_Timeout_Predvolený)
        {
            // Clears any error left by a previous call so a successful run reports code 0 and
            // empty text.
            m_ChybaKód = 0;
            m_ChybaPopis = string.Empty;

            // Timeout, modes and endpoint are assigned before any identifier is checked, so a
            // validation failure still leaves them changed.
            try
            {
                // Timeout
                m_Timeout = (p_Timeout < c_Timeout_Minimálny) ? c_Timeout_Minimálny : p_Timeout;

                // Režim bežný
                m_Režim = (p_RežimBežný == true) ? (Rezim.BEZNY) : (Rezim.ZJEDNODUSENY);

                // Režim overovania
                m_Overenie = (p_MÓD_Overenie == true) ? (Overeni.OVEROVACI) : (Overeni.OSTRY);

                // Testovacie/Produkčné prostredie
                m_Produkčný = p_MÓD_Produkčný;

                // EET URL
                if (m_Produkčný)
                {
                    // EET PRODUCTION
                    m_EET_URL = "https://prod.eet.cz:443/eet/services/EETServiceSOAP/v3";
                }
                else
                {
                    // EET TEST
                    m_EET_URL = "https://pg.eet.cz:443/eet/services/EETServiceSOAP/v3";
                }

                // DIČ
                m_DIČ_Poplatník = (string.IsNullOrEmpty(p_DIČ_Poplatník) == true) ? (string.Empty) : (p_DIČ_Poplatník);

                // Null input was already turned into an empty string above, so this one test
                // rejects both null and empty, and the message then shows empty quotes.
                if (string.IsNullOrEmpty(m_DIČ_Poplatník) == true)
                {
                    m_ChybaKód = -1;
                    m_ChybaPopis = "Chyba inicializácie: Nepodarilo sa nainicializovať DIČ poplatníka ! DIČ poplatníka: '" + m_DIČ_Poplatník + "'.";
                    return (false);
                }

                // ID prevádzky
                m_ID_Prevádzka = (string.IsNullOrEmpty(p_ID_Prevádzka) == true) ? (string.Empty) : (p_ID_Prevádzka);

                // Checks run in a fixed order and stop at the first failure, so later identifiers
                // keep their previous values.
                if (string.IsNullOrEmpty(m_ID_Prevádzka) == true)
                {
                    m_ChybaKód = -1;
                    m_ChybaPopis = "Chyba inicializácie: Nepodarilo sa nainicializovať ID prevádzky ! ID prevádzky: '" + m_ID_Prevádzka + "'.";
                    return (false);
                }

                // ID pokladne
                m_ID_Pokladňa = (string.IsNullOrEmpty(p_ID_Pokladňa) == true) ? (string.Empty) : (p_ID_Pokladňa);

                if (string.IsNullOrEmpty(m_ID_Pokladňa) == true)
                {
                    m_ChybaKód = -1;
                    m_ChybaPopis = "Chyba inicializácie: Nepodarilo sa nainicializovať ID pokladne ! ID pokladne: '" + m_ID_Pokladňa + "'.";
                    return (false);
                }

                // Sériové číslo certifikátu
                m_SN_Certifikát = (string.IsNullOrEmpty(p_SN_Certifikát) == true) ? (string.Empty) : (p_SN_Certifikát);

                // Only the certificate serial number is stored here; the certificate itself is not
                // loaded or checked by this method.
                if (string.IsNullOrEmpty(m_SN_Certifikát) == true)
                {
                    m_ChybaKód = -1;
                    m_ChybaPopis = "Chyba inicializácie: Nepodarilo sa nainicializovať sériové číslo certifikátu ! Sériové číslo certifikátu: '" + m_SN_Certifikát + "'.";
                    return (false);
                }
            }
            catch (Exception p_Chyba)
            {
                // Any exception in the block is turned into a false result with its HResult and
                // message rather than being rethrown.
                m_ChybaKód = p_Chyba.HResult;
                m_ChybaPopis = p_Chyba.Message;

                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Builds the request with only the standard-rate base and tax plus the two drawing
        /// amounts, without the zero-rate or reduced-rate fields. securityProtocol receives
        /// whatever sendRequest reports, or stays empty when the call fails before sending.
        /// </summary>
        public bool EvidovaťTržbu_Old(bool p_PrvéOdoslanieÚdajov, string p_PoradovéČísloÚčtenky, DateTime p_DátumČasPrijatiaTržby, double p_CelkováČiastkaTržby, double p_ZákladnáSadzba_CelkovýZáklad, double p_ZákladnáSadzba_CelkováDaň, double p_CelkováČiastka_UrčenáNaČerpanie, double p_CelkováČiastka_NáslednéČerpanie, out string securityProtocol)
        {
            EetRegisterRequest v_EetRegisterRequest;
            string v_BKP;
            string v_PKP;
            string v_SOAP_Request;
            string v_SOAP_Response;

            // Every result field is reset first, so after a failure the getters never return
            // values left over from an earlier receipt.
            securityProtocol = string.Empty;
            m_ChybaKód = 0;
            m_ChybaPopis = string.Empty;
            m_BKP = string.Empty;
            m_PKP = string.Empty;
            m_FIK = string.Empty;

            try
            {
                // Vytvorenie EET dátového balíka
                v_EetRegisterRequest = EetRegisterRequest.builder().overeni(m_Overenie).rezim(m_Režim).dic_popl(m_DIČ_Poplatník).id_provoz(m_ID_Prevádzka).id_pokl(m_ID_Pokladňa).serial_number(m_SN_Certifikát).porad_cis(p_PoradovéČísloÚčtenky).dat_trzby(p_DátumČasPrijatiaTržby).celk_trzba(p_CelkováČiastkaTržby).zakl_dan1(p_ZákladnáSadzba_CelkovýZáklad).dan1(p_ZákladnáSadzba_CelkováDaň).urceno_cerp_zuct(p_CelkováČiastka_UrčenáNaČerpanie).cerp_zuct(p_CelkováČiastka_NáslednéČerpanie).prvni_zaslani((p_PrvéOdoslanieÚdajov == true) ? (PrvniZaslani.PRVNI) : (PrvniZaslani.OPAKOVANE)).build();

                // BasePrimaryCode
                if ((v_BKP = v_EetRegisterRequest.formatBkp()) == null)
                {
                    // Thrown exceptions are caught below, which turns this text into m_ChybaPopis
                    // and the exception's HResult into m_ChybaKód.
                    throw new ApplicationException("BKP is null");
                }
                // Set before the PKP step, so a later failure leaves BKP filled while PKP and FIK
                // stay empty.
                m_BKP = v_BKP;

                // PrimaryCode
                if ((v_PKP = v_EetRegisterRequest.formatPkp()) == null)
                {
                    throw new ApplicationException("PKP is null");
                }
                m_PKP = v_PKP;

                // SOAP Request
                if ((v_SOAP_Request = v_EetRegisterRequest.generateSoapRequest()) == null)
                {
                    throw new ApplicationException("SOAP request is null");
                }

                // SOAP Response
                if ((v_SOAP_Response = v_EetRegisterRequest.sendRequest(v_SOAP_Request, m_EET_URL, m_Timeout, out securityProtocol)) == null)
                {
                    // A null response becomes an error here; a non-null reply is always passed on
                    // for parsing, whatever it contains.
                    throw new ApplicationException("response is null");
                }

                // Spracovanie odpovede
                if (Spracovať_Odpoveď(v_SOAP_Response) == false)
                {
                    // Spracovať_Odpoveď has already set the error fields, so they are not
                    // overwritten here.
                    return (false);
                }
            }
            catch (Exception p_Chyba)
            {
                m_ChybaKód = p_Chyba.HResult;
                m_ChybaPopis = p_Chyba.Message;

                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Sends only the total sales amount, with no tax base, tax or drawing fields; otherwise it
        /// follows the same steps and error handling as the other registration methods.
        /// </summary>
        public bool EvidovaťTržbu_Neplátca(bool p_PrvéOdoslanieÚdajov, string p_PoradovéČísloÚčtenky, DateTime p_DátumČasPrijatiaTržby, double p_CelkováČiastkaTržby, out string securityProtocol)
        {
            EetRegisterRequest v_EetRegisterRequest;
            string v_BKP;
            string v_PKP;
            string v_SOAP_Request;
            string v_SOAP_Response;

            securityProtocol = string.Empty;
            m_ChybaKód = 0;
            m_ChybaPopis = string.Empty;
            m_BKP = string.Empty;
            m_PKP = string.Empty;
            m_FIK = string.Empty;

            try
            {
                // Vytvorenie EET dátového balíka
                v_EetRegisterRequest = EetRegisterRequest.builder().overeni(m_Overenie).rezim(m_Režim).dic_popl(m_DIČ_Poplatník).id_provoz(m_ID_Prevádzka).id_pokl(m_ID_Pokladňa).serial_number(m_SN_Certifikát).porad_cis(p_PoradovéČísloÚčtenky).dat_trzby(p_DátumČasPrijatiaTržby).celk_trzba(p_CelkováČiastkaTržby).prvni_zaslani((p_PrvéOdoslanieÚdajov == true) ? (PrvniZaslani.PRVNI) : (PrvniZaslani.OPAKOVANE)).build();

                // BasePrimaryCode
                if ((v_BKP = v_EetRegisterRequest.formatBkp()) == null)
                {
                    throw new ApplicationException("BKP is null");
                }
                m_BKP = v_BKP;

                // PrimaryCode
                if ((v_PKP = v_EetRegisterRequest.formatPkp()) == null)
                {
                    throw new ApplicationException("PKP is null");
                }
                m_PKP = v_PKP;

                // SOAP Request
                if ((v_SOAP_Request = v_EetRegisterRequest.generateSoapRequest()) == null)
                {
                    throw new ApplicationException("SOAP request is null");
                }

                // SOAP Response
                if ((v_SOAP_Response = v_EetRegisterRequest.sendRequest(v_SOAP_Request, m_EET_URL, m_Timeout, out securityProtocol)) == null)
                {
                    throw new ApplicationException("response is null");
                }

                // Spracovanie odpovede
                if (Spracovať_Odpoveď(v_SOAP_Response) == false)
                {
                    return (false);
                }
            }
            catch (Exception p_Chyba)
            {
                m_ChybaKód = p_Chyba.HResult;
                m_ChybaPopis = p_Chyba.Message;

                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Sends the zero-rate base, the base and tax for the standard and both reduced rates, and
        /// the two drawing amounts, in addition to the fields shared with the other variants.
        /// </summary>
        public bool EvidovaťTržbu_Plátca(bool p_PrvéOdoslanieÚdajov, string p_PoradovéČísloÚčtenky, DateTime p_DátumČasPrijatiaTržby, double p_CelkováČiastkaTržby, double p_NulováSadzba_CelkovýZáklad, double p_ZákladnáSadzba_CelkovýZáklad, double p_ZákladnáSadzba_CelkováDaň, double p_PrváZníženáSadzba_CelkovýZáklad, double p_PrváZníženáSadzba_CelkováDaň, double p_DruháZníženáSadzba_CelkovýZáklad, double p_DruháZníženáSadzba_CelkováDaň, double p_CelkováČiastka_UrčenáNaČerpanie, double p_CelkováČiastka_NáslednéČerpanie, out string securityProtocol)
        {
            EetRegisterRequest v_EetRegisterRequest;
            string v_BKP;
            string v_PKP;
            string v_SOAP_Request;
            string v_SOAP_Response;

            securityProtocol = string.Empty;
            m_ChybaKód = 0;
            m_ChybaPopis = string.Empty;
            m_BKP = string.Empty;
            m_PKP = string.Empty;
            m_FIK = string.Empty;

            try
            {
                // Vytvorenie EET dátového balíka
                v_EetRegisterRequest = EetRegisterRequest.builder().overeni(m_Overenie).rezim(m_Režim).dic_popl(m_DIČ_Poplatník).id_provoz(m_ID_Prevádzka).id_pokl(m_ID_Pokladňa).serial_number(m_SN_Certifikát).porad_cis(p_PoradovéČísloÚčtenky).dat_trzby(p_DátumČasPrijatiaTržby).celk_trzba(p_CelkováČiastkaTržby).zakl_nepodl_dph(p_NulováSadzba_CelkovýZáklad).zakl_dan1(p_ZákladnáSadzba_CelkovýZáklad).dan1(p_ZákladnáSadzba_CelkováDaň).zakl_dan2(p_PrváZníženáSadzba_CelkovýZáklad).dan2(p_PrváZníženáSadzba_CelkováDaň).zakl_dan3(p_DruháZníženáSadzba_CelkovýZáklad).dan3(p_DruháZníženáSadzba_CelkováDaň).urceno_cerp_zuct(p_CelkováČiastka_UrčenáNaČerpanie).cerp_zuct(p_CelkováČiastka_NáslednéČerpanie).prvni_zaslani((p_PrvéOdoslanieÚdajov == true) ? (PrvniZaslani.PRVNI) : (PrvniZaslani.OPAKOVANE)).build();

                // BasePrimaryCode
                if ((v_BKP = v_EetRegisterRequest.formatBkp()) == null)
                {
                    throw new ApplicationException("BKP is null");
                }
                m_BKP = v_BKP;

                // PrimaryCode
                if ((v_PKP = v_EetRegisterRequest.formatPkp()) == null)
                {
                    throw new ApplicationException("PKP is null");
                }
                m_PKP = v_PKP;

                // SOAP Request
                if ((v_SOAP_Request = v_EetRegisterRequest.generateSoapRequest()) == null)
                {
                    throw new ApplicationException("SOAP request is null");
                }

                // SOAP Response
                if ((v_SOAP_Response = v_EetRegisterRequest.sendRequest(v_SOAP_Request, m_EET_URL, m_Timeout, out securityProtocol)) == null)
                {
                    throw new ApplicationException("response is null");
                }

                // Spracovanie odpovede
                if (Spracovať_Odpoveď(v_SOAP_Response) == false)
                {
                    return (false);
                }
            }
            catch (Exception p_Chyba)
            {
                m_ChybaKód = p_Chyba.HResult;
                m_ChybaPopis = p_Chyba.Message;

                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Read after Inicializovať or a registration call returns false; after a reply that
        /// contains a Chyba element the code can be non-zero even though the call returned true.
        /// </summary>
        public int Vrátiť_ChybaKód()
        {
            return (m_ChybaKód);
        }

        public string Vrátiť_ChybaPopis()
        {
            return (m_ChybaPopis);
        }

        public string Vrátiť_BKP()
        {
            return (m_BKP);
        }

        public string Vrátiť_PKP()
        {
            return (m_PKP);
        }

        /// <summary>
        /// Empty unless the last registration received a reply with a Potvrzeni element.
        /// </summary>
        public string Vrátiť_FIK()
        {
            return (m_FIK);
        }

        /// <summary>
        /// Resets the error fields again, then extracts FIK, warnings and any error from the reply.
        /// It returns false only for repeated Potvrzeni or Chyba elements or an exception; a single
        /// Chyba element is reported through the fields while the method still returns true.
        /// </summary>
        private bool Spracovať_Odpoveď(string p_EET_Response)
        {
            XmlDocument v_EET_Response_XML;
            XmlNamespaceManager v_EET_Response_NS;
            XmlNodeList v_EET_Response_Nodes;

            m_ChybaKód = 0;
            m_ChybaPopis = string.Empty;

            try
            {
                // Spracovanie obdržanej odpovede
                v_EET_Response_XML = new XmlDocument();

                // Text that is not well-formed XML throws here and ends in the catch block with
                // the parser's message.
                v_EET_Response_XML.LoadXml(p_EET_Response);

                v_EET_Response_NS = new XmlNamespaceManager(v_EET_Response_XML.NameTable);

                // The queries below use the 'eet' prefix, so only elements in this namespace
                // match; the leading '//' finds them at any depth, including inside the SOAP
                // envelope.
                v_EET_Response_NS.AddNamespace("eet", "http://fs.mfcr.cz/eet/schema/v3");

                v_EET_Response_Nodes = v_EET_Response_XML.SelectNodes("//eet:Potvrzeni", v_EET_Response_NS);

                // Zero matches are accepted, in which case m_FIK keeps the empty value set by the
                // caller.
                if (v_EET_Response_Nodes.Count > 1)
                {
                    m_ChybaKód = -2;
                    m_ChybaPopis = "Nesprávna štruktúra odpovede. Viacnásobný výskyt elementu 'Potvrzeni' !";
                    return (false);
                }

                // FIK
                foreach (XmlNode v_EET_Response_Node in v_EET_Response_Nodes)
                {
                    // A Potvrzeni without a 'fik' attribute makes the indexer return null, and the
                    // resulting exception is caught below.
                    m_FIK = v_EET_Response_Node.Attributes["fik"].Value;
                }

                // Varovania
                v_EET_Response_Nodes = v_EET_Response_XML.SelectNodes("//eet:Varovani", v_EET_Response_NS);

                foreach (XmlNode v_EET_Response_Node in v_EET_Response_Nodes)
                {
                    // Warnings are joined with one space; for two Varovani elements with texts A
                    // and B the result is "A B". The code stays 0, so warnings alone still count
                    // as success.
                    m_ChybaPopis += ((m_ChybaPopis.Length == 0) ? ("") : (" ")) + v_EET_Response_Node.InnerText;
                }

                // Chyby
                v_EET_Response_Nodes = v_EET_Response_XML.SelectNodes("//eet:Chyba", v_EET_Response_NS);

                // A second Chyba element discards the collected warning text and reports -2
                // instead.
                if (v_EET_Response_Nodes.Count > 1)
                {
                    m_ChybaKód = -2;
                    m_ChybaPopis = "Nesprávna štruktúra odpovede. Viacnásobný výskyt elementu 'Chyba' !";
                    return (false);
                }

                foreach (XmlNode v_EET_Response_Node in v_EET_Response_Nodes)
                {
                    // A 'kod' value that is not an integer makes int.Parse throw, so the error
                    // becomes the parse exception's HResult and message. The Chyba text replaces
                    // any warnings gathered above.
                    m_ChybaKód = int.Parse(v_EET_Response_Node.Attributes["kod"].Value);
                    m_ChybaPopis = v_EET_Response_Node.InnerText;
                }
            }
            catch (Exception p_Chyba)
            {
                m_ChybaKód = p_Chyba.HResult;
                m_ChybaPopis = p_Chyba.Message;
                return (false);
            }

            // Also reached when a single Chyba element was found, so callers must check
            // Vrátiť_ChybaKód as well as the result.
            return (true);
        }
    }
}
