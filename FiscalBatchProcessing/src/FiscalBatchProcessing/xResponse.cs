/*
 * Defines the object shape that XmlSerializer maps to and from a <response> document. It holds a
 * version string, a <result> block with status, numeric code and message, and a <receipt> block
 * with receipt details, item, payment and tax lists, signatures and a footer. Every property is a
 * plain field-backed getter and setter with no checks, so whatever the serializer reads is stored
 * unchanged. Deserializing fills the nested xResult and xReceipt objects through their setters,
 * and serializing reads the same properties back out as elements.
 */
using System;
using System.Xml.Serialization;

namespace FiscalBatchProcessing
{

	/// <summary>
	/// Only this class carries XmlRoot, so a document read as xResponse must have &lt;response&gt;
	/// as its root element. xResult and xReceipt appear only as child elements, named by the
	/// properties that hold them.
	/// </summary>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("response")]
	public class xResponse {
        /// <summary>
        /// Reference-typed properties like this one stay null when their element is missing, and a
        /// null value is left out when serializing.
        /// </summary>
        private string versionField;

		private xResult resultField;

		private xReceipt receiptField;

        [System.Xml.Serialization.XmlElement("version")]
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        /// <summary>
        /// Null when &lt;result&gt; is missing, so callers must check it before reading status or
        /// code.
        /// </summary>
        [System.Xml.Serialization.XmlElement("result")]
		public xResult result {
			get {
				return this.resultField;
			}
			set {
				this.resultField = value;
			}
		}

		[System.Xml.Serialization.XmlElement("receipt")]
		public xReceipt receipt {
			get {
				return this.receiptField;
			}
			set {
				this.receiptField = value;
			}
		}
	}

	public class xResult {
        private string statusField;

		/// <summary>
		/// An int with no nullable form: a missing &lt;code&gt; leaves 0, which looks the same as a
		/// real 0. Non-integer text makes deserialization throw.
		/// </summary>
		private int codeField;

		private string messageField;

        /// <summary>
        /// Stored as plain text; no fixed set of status values is enforced here.
        /// </summary>
        [System.Xml.Serialization.XmlElement("status")]
        public string status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("code")]
		public int code {
			get {
				return this.codeField;
			}
			set {
				this.codeField = value;
			}
		}

		[System.Xml.Serialization.XmlElement("message")]
		public string message {
			get {
				return this.messageField;
			}
			set {
				this.messageField = value;
			}
		}
	}

	/// <summary>
	/// Receipt body nested under &lt;response&gt;; the scalar fields are free text except datetime.
	/// </summary>
	public class xReceipt {
		private string headerField;

		private string transactionIdField;

		/// <summary>
		/// A value type, so a missing &lt;datetime&gt; leaves DateTime.MinValue rather than null.
		/// The text must be in xs:dateTime form or deserialization throws.
		/// </summary>
		private DateTime datetimeField;

		private string branchField;

		private string hostsField;

		private string receiptNumberField;

		private string cashierField;

        private System.Collections.Generic.List<xItem> itemsField;

        private System.Collections.Generic.List<xPayment> paymentsField;

		private System.Collections.Generic.List<TaxEntry> taxesField;

		private xSignatures signaturesField;

		private string footerField;

        [System.Xml.Serialization.XmlElement("header")]
        public string header
        {
            get
            {
                return this.headerField;
            }
            set
            {
                this.headerField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("transactionId")]
        public string transactionId
        {
            get
            {
                return this.transactionIdField;
            }
            set
            {
                this.transactionIdField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("datetime")]
        public System.DateTime datetime
        {
            get
            {
                return this.datetimeField;
            }
            set
            {
                this.datetimeField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("branch")]
        public string branch
        {
            get
            {
                return this.branchField;
            }
            set
            {
                this.branchField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("hosts")]
        public string hosts
        {
            get
            {
                return this.hostsField;
            }
            set
            {
                this.hostsField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("receiptNumber")]
        public string receiptNumber
        {
            get
            {
                return this.receiptNumberField;
            }
            set
            {
                this.receiptNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("cashier")]
        public string cashier
        {
            get
            {
                return this.cashierField;
            }
            set
            {
                this.cashierField = value;
            }
        }

        /// <summary>
        /// XmlArray names the wrapper and XmlArrayItem names each entry, so
        /// &lt;items&gt;&lt;item&gt;…&lt;/item&gt;&lt;item&gt;…&lt;/item&gt;&lt;/items&gt; yields a
        /// two-entry list. If &lt;items&gt; is missing, the list stays null rather than empty.
        /// </summary>
        [System.Xml.Serialization.XmlArray("items")]
        [System.Xml.Serialization.XmlArrayItem("item")]
        public System.Collections.Generic.List<xItem> items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        /// <summary>
        /// Same wrapper pattern, with &lt;payment&gt; entries inside &lt;payments&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlArray("payments")]
        [System.Xml.Serialization.XmlArrayItem("payment")]
        public System.Collections.Generic.List<xPayment> payments
        {
            get
            {
                return this.paymentsField;
            }
            set
            {
                this.paymentsField = value;
            }
        }

        /// <summary>
        /// Same wrapper pattern, with &lt;tax&gt; entries inside &lt;taxes&gt;. The attributes are
        /// listed in the reverse order from the lists above, which has no effect.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("tax")]
        [System.Xml.Serialization.XmlArray("taxes")]
        public System.Collections.Generic.List<TaxEntry> taxes
        {
            get
            {
                return this.taxesField;
            }
            set
            {
                this.taxesField = value;
            }
        }

        /// <summary>
        /// A single nested element, not a list; it is null when &lt;signatures&gt; is missing.
        /// </summary>
        [System.Xml.Serialization.XmlElement("signatures")]
        public xSignatures signatures
        {
            get
            {
                return this.signaturesField;
            }
            set
            {
                this.signaturesField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("footer")]
        public string footer
        {
            get
            {
                return this.footerField;
            }
            set
            {
                this.footerField = value;
            }
        }
    }
}
