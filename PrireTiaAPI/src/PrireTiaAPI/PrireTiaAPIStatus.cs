/*
 * Carries the outcome of an API call as an OK flag, error and warning codes and a message, built
 * from a TaxisStatus, a driver PrireTiaStatusResult or a caught exception. When a driver result is
 * attached, the four public getters read from it and the local fields are ignored, so the setters
 * change what callers see only when no driver result is present. UserMessage is kept separately
 * and is never filled from either source.
 */
using System;

namespace PrireTiaAPI {

    public class PrireTiaAPIStatus {

        private bool m_ok;
        private int m_warningCode;
        private int m_errorCode;
        private PrireTia.PrireTiaStatusResult m_status;
        private string m_message = string.Empty;
        private string m_userMessage = null;

        public PrireTiaAPIStatus() {
        }

        /// <summary>
        /// Copies the four values into the local fields; Status stays null, so the getters return
        /// these copies.
        /// </summary>
        internal PrireTiaAPIStatus(TaxisStatus status) {
            this.OK = status.OK;
            this.ErrorCode = status.ErrorCode;
            this.WarningCode = status.WarningCode;
            this.Message = status.Message;
        }

        internal PrireTiaAPIStatus(PrireTia.PrireTiaStatusResult status) {
            this.Status = status;
        }

        /// <summary>
        /// OK is false and the message is copied. The error code is taken from
        /// PrireTia.PrireTiaException first, then from PrireTiaAPIException; any other exception,
        /// such as an IOException, gives ErrorCode -1.
        /// </summary>
        internal PrireTiaAPIStatus(Exception except) {
            this.OK = false;
            this.Message = except.Message;
            if (except is PrireTia.PrireTiaException) {
                this.ErrorCode = (except as PrireTia.PrireTiaException).ErrorCode;
            } else if (except is PrireTiaAPIException) {
                this.ErrorCode = (except as PrireTiaAPIException).ErrorCode;
            } else {
                this.ErrorCode = -1;
            }
        }

        /// <summary>
        /// When non-null, this overrides m_ok, m_message, m_warningCode and m_errorCode in every
        /// public getter.
        /// </summary>
        private PrireTia.PrireTiaStatusResult Status {
            get { return m_status; }
            set { m_status = value; }
        }

        public bool OK {
            get {
                if (this.Status != null) {
                    return this.Status.OK;
                } else {
                    return this.m_ok;
                }
            }
            set {
                this.m_ok = value;
            }
        }

        public string Message {
            get {
                if (this.Status != null) {
                    return this.Status.Message;
                } else {
                    return this.m_message;
                }
            }
            set {
                this.m_message = value;
            }
        }

        public int WarningCode {
            get {
                if (this.Status != null) {
                    return this.Status.WarningCode;
                } else {
                    return this.m_warningCode;
                }
            }
            set {
                this.m_warningCode = value;
            }
        }

        public int ErrorCode {
            get {
                if (this.Status != null) {
                    return this.Status.ErrorCode;
                } else {
                    return this.m_errorCode;
                }
            }
            set {
                this.m_errorCode = value;
            }
        }

        public string UserMessage {
            get { return m_userMessage; }
            set { m_userMessage = value; }
        }

    }

}
