using System;

using FiscalBatchProcessing;

namespace FiscalPrinter
{
    internal partial class EcrDriver
    {
        #region Vklad a výber hotovosti
        /// <summary>
        /// Cash-in and cash-out use the mode numbers of the other documents (1 sale, 3 invoice): 4
        /// and 5. The device is reached only by PrintRecCash, whose one record is the whole document.
        /// </summary>
        public int BeginCashIn(string sParameter)
        {
            m_iOnlineMode = 4;
            return ERR_OK;
        }

        public int BeginCashOut(string sParameter)
        {
            m_iOnlineMode = 5;
            return ERR_OK;
        }

        /// <summary>
        /// Sends the amount as a Cash_In record in mode 4 or a Cash_Out record in mode 5; in any
        /// other mode returns ERR_CANCEL without contacting the device. The amount is in currency
        /// units, with the culture's decimal comma replaced by a dot as in the other records.
        /// </summary>
        public int PrintRecCash(decimal dAmount, int iPaymentType, string sText)
        {
            string sHead;

            switch (m_iOnlineMode)
            {
                case 4:
                    sHead = "Cash_In";
                    break;
                case 5:
                    sHead = "Cash_Out";
                    break;
                default:
                    return ERR_CANCEL;
            }

            string sAmount = dAmount.ToString().Replace(',', '.');
            _ECR_HeadRemoveAll();
            _ECR_HeadAdd(sHead);
            _ECR_DataAdd(sAmount);

            return SendRecord(sHead + " = " + sAmount);
        }
        #endregion

        /// <summary>
        /// The counts are those FiscalInfoRead reads: the last Z report number and the current
        /// receipt number. Other features are not implemented for this register.
        /// </summary>
        public int RunSpecialFeature(enmSpecialFeature eFeature, string sParameter, out string sResult)
        {
            int iErr;
            sResult = string.Empty;

            switch (eFeature)
            {
                case enmSpecialFeature.GetCountDailyReport:
                case enmSpecialFeature.GetCountReceipt:
                    iErr = FiscalInfoRead();
                    if (iErr != ERR_OK) return iErr;

                    sResult = (eFeature == enmSpecialFeature.GetCountDailyReport ? m_iDeviceNumber : m_iPrintedCount).ToString();
                    return ERR_OK;
            }
            return ERR_EINIT - ERR_ENOIMPLEMENTED;
        }

        /// <summary>
        /// The register offers no action for these; like the others it lacks, they return
        /// ERR_EINIT - ERR_ENOIMPLEMENTED without contacting the device.
        /// </summary>
        public int PrintDateRangeReport(DateTime datFrom, DateTime datTo, string sTypeReport)
        {
            return ERR_EINIT - ERR_ENOIMPLEMENTED;
        }

        public int PrintCopy(string sCopyType, int iFrom, int iTo)
        {
            return ERR_EINIT - ERR_ENOIMPLEMENTED;
        }

        public int AdjustTotal(enmAdjustmentType eType, decimal dAmount, string sName, decimal? dValue1 = null, decimal? dValue2 = null, decimal? dValue3 = null, decimal? dValue4 = null, decimal? dValue5 = null)
        {
            return ERR_EINIT - ERR_ENOIMPLEMENTED;
        }

        public int ReadDateTime(byte bType, out DateTime datDateTime)
        {
            datDateTime = m_datDateTime;
            return ERR_EINIT - ERR_ENOIMPLEMENTED;
        }

        public int PrintFooterLines()
        {
            return ERR_EINIT - ERR_ENOIMPLEMENTED;
        }

        public int OpenDrawer(int iDrawer)
        {
            return ERR_EINIT - ERR_ENOIMPLEMENTED;
        }

        /// <summary>
        /// These operations have no device action here and always report success.
        /// </summary>
        public int GetStatus()
        {
            return ERR_OK;
        }

        public bool GetIsOpen()
        {
            return false;
        }

        public DateTime GetDeviceTime()
        {
            return m_datDateTime;
        }

        public int ReadStatus()
        {
            return ERR_OK;
        }

        public int BeginNonFiscal()
        {
            return ERR_OK;
        }

        public int EndNonFiscal(bool bPrint)
        {
            return ERR_OK;
        }

        public int PrintHeaderLines()
        {
            return ERR_OK;
        }

        public int PrintNormal(string sText)
        {
            return ERR_OK;
        }

        public int ClearDisplay(int iDisplay)
        {
            return ERR_OK;
        }

        public int DisplayTextAt(int iRow, int iColumn, string sText)
        {
            return ERR_OK;
        }

        public int ResetDevice()
        {
            return ERR_OK;
        }
    }
}
