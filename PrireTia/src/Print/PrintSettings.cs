/*
 * Parses an XML settings string into what the print engine needs: text encoding, printer type,
 * cash-drawer mode, quantity precision, line-break handling, paper roll and QR code options, and
 * tables of tag-to-printer byte sequences, validations, payment types and mailings. The
 * constructor makes one forward-only pass over the XML and dispatches each element by local name
 * to a nested definition class that reads its own attributes. The validations block is instead
 * consumed by LoadValidations, which advances the same reader to its end tag. Any failure while
 * parsing is rethrown as a PrireTiaException with the settings-parse error code. After
 * construction, ResolvePlaceholder and ResolveNumericCode map short codes to configured texts,
 * taking payment names and currencies from the loaded payment definitions.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using System.Globalization;
using System.IO;
using System;
using PrireTia.CHDU;
using System.Linq;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

namespace PrireTia.Print
{
#pragma warning disable 1591

	/// <summary>
	/// Built only from an XML string; properties whose elements or attributes are absent keep their
	/// initialized or default values (for example Printer stays Epson and QRCodePrintMode stays
	/// Printer).
	/// </summary>
	public class PrintSettings
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="xmldata">XML with seetings string</param>
		public PrintSettings(string xmldata)
		{
			// Set before parsing so the precision is 4 when the XML carries no precision
			// attribute.
			quantityPrecision = 4;
			validationIdsString = string.Empty;
			try
			{
				// The collections are created before reading because the element handlers add into
				// them; a settings string lacking an element leaves the matching collection empty
				// rather than null.
				NodeDefs = new Dictionary<string, NodeDef>();
				Validations = new Dictionary<string, ValidationDef>();
				Payments = new PaymentDefs();
				Mailings = new MailingDefs();

				using (StringReader sr = new StringReader(xmldata))
				using (XmlTextReader xr = new XmlTextReader(sr))
				{
					// With no resolver, the reader does not fetch external resources such as DTDs
					// or entities referenced by the settings text.
					xr.XmlResolver = null;

					// Only element start nodes are acted on; text, comments and end tags are
					// skipped, and matching by LocalName ignores any namespace prefix.
					while (xr.Read())
					{
						if (xr.NodeType == XmlNodeType.Element)
						{
							switch (xr.LocalName)
							{
								case PrintDefinitions.PrintSettingsElementName:
									// GetEncoding throws for an unknown encoding name, which
									// surfaces as a settings parse error.
									string encoding = xr.GetAttribute(PrintDefinitions.Encoding) ?? PrintDefinitions.DefaultEncoding;
									Encoding = System.Text.Encoding.GetEncoding(encoding);

									string printerType = xr.GetAttribute(PrintDefinitions.PrinterType);
									if (!string.IsNullOrEmpty(printerType))
									{
										// Enum.Parse is case-sensitive and also accepts numeric
										// text, so "Zebra" and "3" both give Zebra, while an
										// unknown name throws.
										Printer = (PrinterType)Enum.Parse(typeof(PrinterType), printerType);
									}

									string mode = xr.GetAttribute(PrintDefinitions.ECashDrawerMode);
									if (!string.IsNullOrEmpty(mode))
									{
										ECashDrawerMode = (ECashDrawerMode)Enum.Parse(typeof(ECashDrawerMode), mode);
									}
									else
									{
										ECashDrawerMode = ECashDrawerMode.A;
									}

									// This local shadows the field of the same name, which is why
									// the assignments below use this.
									string quantityPrecision = xr.GetAttribute(PrintDefinitions.QuantityPrecision);
									if (!string.IsNullOrEmpty(quantityPrecision))
									{
										this.quantityPrecision = Convert.ToInt32(quantityPrecision);
										// Out-of-range values are reset to 4 rather than clamped:
										// "7" and "-1" both give 4, "2" stays 2; non-numeric text
										// throws FormatException.
										if (this.quantityPrecision < 0 || this.quantityPrecision > 4)
										{
											this.quantityPrecision = 4;
										}
									}

									// Convert.ToBoolean accepts only "true" or "false" in any
									// case, so a value such as "1" throws and becomes a parse
									// error.
									IgnoreCRLF = Convert.ToBoolean(xr.GetAttribute(PrintDefinitions.IgnoreCRLF) ?? PrintDefinitions.DefaultIgnoreCRLF);

									if (IgnoreCRLF)
									{
										LineBreak = PrintDefinitions.NewIgnoreLine;
									}
									else
									{
										LineBreak = global::PrireTia.Print.PrintDefinitions.NewLine;
									}

									break;

								case PrintDefinitions.PaperRollElementName:
									// A missing or empty line length falls back to 40 through
									// GetIntAttribute's default.
									LineLength = GetIntAttribute(xr.GetAttribute(PrintDefinitions.LineLengthAttributeName));
									Width = xr.GetAttribute(PrintDefinitions.WidthAttributeName) ?? PrintDefinitions.DefaultWidth;
									break;

								case PrintDefinitions.QRCodeElementName:
									QRCodeDotSize = xr.GetAttribute(PrintDefinitions.DotSizeAttributeName) ?? PrintDefinitions.QRCodeDefaultDotSize;

									string modeAttribute = xr.GetAttribute(PrintDefinitions.QRCodePrintModeName);
									if (!string.IsNullOrEmpty(modeAttribute))
									{
										// The mode must be known before the image-only attributes
										// below, because they are read only in Image mode.
										QRCodePrintMode = (QRCodePrintModeVariants)Enum.Parse(typeof(QRCodePrintModeVariants), modeAttribute);
									}

									// In Printer mode the dot size and density attributes are
									// ignored and both properties stay 0.
									if (QRCodePrintMode == QRCodePrintModeVariants.Image)
									{
										string dotSize = xr.GetAttribute(PrintDefinitions.QRCodePrintDotSizeName);
										if (!string.IsNullOrEmpty(dotSize))
										{
											QRCodePrintDotSize = Convert.ToUInt16(dotSize);
										}

										// Dot size has a floor of 5: "3" or an absent attribute
										// gives 5, "8" stays 8; negative or too-large text makes
										// ToUInt16 throw.
										if (QRCodePrintDotSize < 5)
										{
											QRCodePrintDotSize = 5;
										}

										string density = xr.GetAttribute(PrintDefinitions.QRCodePrintDensityName);
										if (!string.IsNullOrEmpty(density))
										{
											// Density has no bounds check and stays 0 when absent.
											QRCodePrintDensity = Convert.ToUInt16(density);
										}
									}
									break;

								case PrintDefinitions.NodeElementName:
									// NodeDef reads its attributes from the element the reader is
									// on now; a second node with the same name makes AddNode
									// throw.
									NodeDef node = new NodeDef(xr);
									AddNode(node);
									break;

								case PrintDefinitions.ValidationsElementName:
									// LoadValidations advances the shared reader through the whole
									// validations block, so the outer loop resumes after its end
									// tag.
									LoadValidations(xr);
									break;

								case PrintDefinitions.TypesOfPayment:
									// Each payment element becomes one entry keyed by its index; a
									// repeated index throws from the dictionary.
									Payments.AddPayment(new PaymentDef(xr));
									break;

								case PrintDefinitions.MailingsElementName:
									Mailings.AddMail(new MailDef(xr));
									break;

								default:
									break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Every exception raised while parsing, including the PrireTiaException from
				// PaymentDef, is replaced by one carrying the parse error code, with the original
				// message appended.
				throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.SettingsFileParseError, PrintDefinitions.Exception + ex.Message);
			}
		}

		#region Private items
		private int quantityPrecision;
		private string validationIdsString;
		/// <summary>
		/// Shared by all instances; it has no columns or rows and serves only as the evaluator
		/// behind Evaluate.
		/// </summary>
		static DataTable _table = new DataTable();
		/// <summary>
		/// A fixed culture so that ResolveNumericCode parses "10.5" the same way whatever the
		/// current thread culture is.
		/// </summary>
		internal static CultureInfo usCulture = CultureInfo.GetCultureInfo(1033);
		/// <summary>
		/// These texts are copied from PrintDefinitions once, at type initialization, and are what
		/// the two resolve methods return.
		/// </summary>
		static string spocetCislo = PrintDefinitions.InvoiceNumberOfPayments;
		static string spocetPrijme = PrintDefinitions.InvoicePaymentsTerm;
		static string spocetVydaju = PrintDefinitions.InvoiceExpenses;
		static string informacni = PrintDefinitions.InformationalTicket;
		static string stornoTicket = PrintDefinitions.StornoTicket;
		static string kopieTicket = PrintDefinitions.CopyOfTicket;
		/// <summary>
		/// Compared for exact equality against the parsed code in ResolveNumericCode.
		/// </summary>
		static double VAT0 = 0d;
		static double VAT10 = 10d;
		static double VAT20 = 20d;
		#endregion

		#region Public items
		//preformated text
		/// <summary>
		/// Maximum character count on a line in preformatted text
		/// </summary>
		public int LineLength { get; set; }
		/// <summary>
		/// Maximum character count on a line in preformatted text
		/// </summary>
		public string Width { get; set; }

		/// <summary>
		/// Quantity precision in document items
		/// </summary>
		public int QuantityPrecision
		{
			// Read-only from outside; the value comes only from the XML and is kept within 0 to 4.
			get { return quantityPrecision; }
		}

		/// <summary>
		/// Definition of non-eet supplied receipts.
		/// </summary>
		public string NeplatnyDokladTxt { get; set; }

		// QR code printing
		public string QRCodeDotSize { get; set; }
		public ushort QRCodePrintDotSize { get; set; }
		public ushort QRCodePrintDensity { get; set; }

		public QRCodePrintModeVariants QRCodePrintMode { get; set; }

		//html tags and their values
		/// <summary>
		/// Definition of html tags and appropriate values
		/// </summary>
		public Dictionary<string, NodeDef> NodeDefs { get; set; }
		/// <summary>
		/// Keyed by each ValidationDef's Type and filled only by LoadValidations.
		/// </summary>
		public Dictionary<string, ValidationDef> Validations { get; set; }
		public PaymentDefs Payments { get; set; }
		public MailingDefs Mailings { get; set; }

		/// <summary>
		/// Save node def to
		/// </summary>
		/// <param name="node"></param>
		protected void AddNode(NodeDef node)
		{
			// Dictionary.Add throws ArgumentException for a repeated name and
			// ArgumentNullException when the name attribute is missing; the constructor turns both
			// into parse errors.
			NodeDefs.Add(node.Name, node);
		}

		/// <summary>
		/// Null or empty text gives the default ("" gives 40), numeric text is converted ("32"
		/// gives 32), and anything else throws FormatException.
		/// </summary>
		int GetIntAttribute(string value, int defaultValue = 40)
		{
			if (string.IsNullOrEmpty(value))
			{
				return defaultValue;
			}

			return Convert.ToInt32(value);
		}
		#endregion Public items

		#region XMLPrinterSettings
		public Encoding Encoding { get; set; }

		public bool IgnoreCRLF { get; set; }

		public String LineBreak { get; set; }

		public PrinterType Printer { get; set; }

		public ECashDrawerMode ECashDrawerMode { get; set; }
		#endregion XMLPrinterSettings

		private static object Evaluate(string expression)
		{
			// DataTable.Compute evaluates the text with DataColumn expression syntax, so "2*3+1"
			// yields 7; the null filter applies no row filter.
			return _table.Compute(expression, null);
		}

		/// <summary>
		/// The reader must be positioned on the validations element; on any other element the
		/// method returns and changes nothing.
		/// </summary>
		public void LoadValidations(XmlReader xr)
		{
			// if this is not a initial node
			if (xr.LocalName != PrintDefinitions.ValidationsElementName)
			{
				return;
			}
			// Cleared so that a second call replaces the earlier set instead of adding to it,
			// which would throw on repeated types.
			Validations.Clear();

			// Read before the empty-element check so that a self-closing element still records its
			// ids, which may be null.
			validationIdsString = xr.GetAttribute(PrintDefinitions.Ids);
			// A self-closing element produces no end tag, so reading on would swallow the rest of
			// the document looking for one.
			if (xr.IsEmptyElement)
			{
				return;
			}

			while (xr.Read())
			{
				if (xr.NodeType == XmlNodeType.Element)
				{
					// Other elements inside the block are skipped; each validation is keyed by its
					// Type, so a repeated type throws.
					if (xr.LocalName == PrintDefinitions.ValidationElementName)
					{
						ValidationDef vd = new ValidationDef(xr);
						Validations.Add(vd.Type, new ValidationDef(xr));
					}
				}
				else if (xr.NodeType == XmlNodeType.EndElement)
				{
					if (xr.LocalName == PrintDefinitions.ValidationsElementName)
					{
						// Returns with the reader on the closing tag, leaving the caller's next
						// Read to move past it.
						return;
					}
				}
			}
		}

		/// <summary>
		/// Matches flags case-sensitively and returns an empty string for unknown ones. For the
		/// payment flags "c1" to "m5", a slot without a configured payment gives a blank
		/// PaymentDef, so "c3" then returns "".
		/// </summary>
		internal string ResolvePlaceholder(string flag)
		{
			string fn = "";
			switch (flag)
			{
				case "op":
					fn = spocetCislo;
					break;
				case "pp":
					fn = spocetPrijme;
					break;
				case "vp":
					fn = spocetVydaju;
					break;
				case "inf":
					fn = informacni;
					break;
				case "ch":
					fn = stornoTicket;
					break;
				case "kod":
					fn = kopieTicket;
					break;
				case "c1":
					// The payment lookup happens only when a flag is resolved, so it uses whatever
					// payments the XML has loaded.
					fn = Payments.GetPayment(1).Payment;
					break;
				case "m1":
					fn = Payments.GetPayment(1).Currency;
					break;
				case "c2":
					fn = Payments.GetPayment(2).Payment;
					break;
				case "m2":
					fn = Payments.GetPayment(2).Currency;
					break;
				case "c3":
					fn = Payments.GetPayment(3).Payment;
					break;
				case "m3":
					fn = Payments.GetPayment(3).Currency;
					break;
				case "c4":
					fn = Payments.GetPayment(4).Payment;
					break;
				case "m4":
					fn = Payments.GetPayment(4).Currency;
					break;
				case "c5":
					fn = Payments.GetPayment(5).Payment;
					break;
				case "m5":
					fn = Payments.GetPayment(5).Currency;
					break;
				default:
					break;
			}
			return fn;
		}

		internal string ResolveNumericCode(string flag)
		{
			// Parses with the fixed culture: "20" or "20.0" returns the expenses text, "10" the
			// payments text and "0" the count text. Any other number returns the literal "ch",
			// text that is not a number throws FormatException, and a null flag converts to 0.
			double s = Convert.ToDouble(flag, usCulture);
			if (s == VAT20)
				return spocetVydaju;
			if (s == VAT10)
				return spocetPrijme;
			if (s == VAT0)
				return spocetCislo;
			return "ch";
		}
		#region Override
		/// <summary>
		/// Reads its three attributes from the current element; any missing one is null, and a null
		/// Document makes AddMail throw ArgumentNullException.
		/// </summary>
		public class MailDef
		{
			public string Document { get; set; }

			public string MailTo { get; set; }

			public string Subject { get; set; }

			internal MailDef(XmlReader xmlReader)
			{
				Document = xmlReader.GetAttribute(PrintDefinitions.MailingDocumentAttributeName);
				MailTo = xmlReader.GetAttribute(PrintDefinitions.MailingAddress);
				Subject = xmlReader.GetAttribute(PrintDefinitions.MailingSubject);
			}
		}

		public class MailingDefs
		{
			private Dictionary<string, MailDef> emails;

			public MailingDefs()
			{
				emails = new Dictionary<string, MailDef>();
			}

			internal void AddMail(MailDef value)
			{
				// Checked explicitly so that the error names the repeated document instead of
				// giving the dictionary's generic duplicate-key message.
				if (emails.ContainsKey(value.Document))
				{
					throw new Exception(string.Format(PrintDefinitions.MailingDefinitionExsits, value.Document));
				}

				emails.Add(value.Document, value);
			}

			/// <summary>
			/// Returns null when no mailing is configured; lookup uses the default case-sensitive
			/// string comparison.
			/// </summary>
			public MailDef GetMailDefForDocument(string document)
			{
				if (emails.ContainsKey(document))
				{
					return emails[document];
				}
				return null;
			}

			public bool ExistsMailForDocument(string document)
			{
				return emails.ContainsKey(document);
			}
		}

		public class NodeDef
		{
			/// <summary>
			/// Name of the node as html tag - p, div, b etc. Not case sensitive.
			/// When css is define as cat="cat1" means class name. OnStart() is <p class="cat">. 
			/// OnEnd() is <p/>
			/// When node name is define as p it means every <p>, <p class="text"> etc.
			/// </summary>
			public string Name { get; set; }

			/// <summary>
			/// Simple css definition.
			/// Print as is when printing. Only in doc elements.
			/// 
			/// When the element has a class parameter define as cat="a:display:block; word-wrap: break-word;width: 18em",
			/// HtmlStyle is "display:block; word-wrap: break-word;width: 18em;"
			/// </summary>
			public string HtmlStyle { get; set; }
			/// <summary>
			/// Element will not be shown in HTML.
			/// </summary>
			public bool NoHtml { get; set; }
			/// <summary>
			/// Element will not be printed on printer
			/// </summary>
			public bool NoPrint { get; set; }
			/// <summary>
			/// When html tag start what should print in printer? Ex.: for CD:qr: '%QR%'
			/// or CD:hd: escape sequence which means double height on. This attribute then will 
			/// be '%%DH%%'
			/// </summary>
			public byte[] PrintOn { get; set; }
			/// <summary>
			/// When html tag end what should print in printer? Ex.: cd:hd: escape sequence which means 
			/// double height off if it was on before. This attribute then will be '[27][104]'
			/// </summary>
			public byte[] PrintOff { get; set; }

			public string PrintOnString(Encoding enc)
			{
				// PrintOn is null when the attribute was absent, and GetString then throws
				// ArgumentNullException.
				return enc.GetString(PrintOn);
			}

			public string PrintOffString(Encoding enc)
			{
				return enc.GetString(PrintOff);
			}

			public NodeDef(XmlReader xr)
			{
				string val = xr.GetAttribute(PrintDefinitions.NameAttributeName);
				Name = val;
				val = xr.GetAttribute(PrintDefinitions.PrintOnAttributeName);

				// The hex flag is an exact, case-sensitive string match and governs how both
				// PrintOn and PrintOff are decoded.
				bool isHex = (xr.GetAttribute(PrintDefinitions.ValueIsHexaAttributeName) == PrintDefinitions.HexaValueOfBoolAttributeName);

				if (!string.IsNullOrEmpty(val))
				{
					if (isHex)
					{
						// In hex mode, the first character of the attribute is dropped and the
						// rest is read as hex digits, two a byte. For example, "x1B" gives the
						// single byte 0x1B.
						PrintOn = SoapHexBinary.Parse(val.Substring(1)).Value;
					}
					else
					{
						PrintOn = Html2Printer.Decode(val);
					}
				}

				val = xr.GetAttribute(PrintDefinitions.PrintOffAttributeName);

				if (!string.IsNullOrEmpty(val))
				{
					if (isHex)
					{
						// Uses the same one-character drop as PrintOn; non-hex digits make Parse
						// throw, which becomes a settings parse error.
						PrintOff = SoapHexBinary.Parse(val.Substring(1)).Value;
					}
					else
					{
						PrintOff = Html2Printer.Decode(val);
					}
				}

				// Stays null when the element has no style attribute.
				HtmlStyle = xr.GetAttribute(PrintDefinitions.HtmlStyleAttributeName);

				val = xr.GetAttribute(PrintDefinitions.NoHtmlAttributeName);

				if (!string.IsNullOrEmpty(val))
				{
					// NoHtml and NoPrint stay false unless their attribute is present, and text
					// other than true or false throws.
					NoHtml = Convert.ToBoolean(val);
				}

				val = xr.GetAttribute(PrintDefinitions.NoPrintAttributeName);

				if (!string.IsNullOrEmpty(val))
				{
					NoPrint = Convert.ToBoolean(val);
				}
			}

			/// <summary>
			/// Tag name for start
			/// </summary>
			public string StartTagName
			{
				get
				{
					// Whether PrintOff exists decides the tag shape: with none, Name "br" gives
					// "<br/>" and EndTagName is null; otherwise "<b>" pairs with "</b>".
					if (PrintOff == null)
					{
						return $"<{Name}/>";
					}
					return $"<{Name}>";
				}
			}


			/// <summary>
			/// Tag name for close
			/// </summary>
			public string EndTagName
			{
				get
				{
					if (PrintOff == null)
					{
						return null;
					}
					return $"</{Name}>";
				}
			}

			/// <summary>
			/// Send print on sequence to print
			/// </summary>
			/// <param name="ms">Output stream</param>
			/// <returns>True if sequence was send</returns>
			public bool PrintStart(MemoryStream ms)
			{
				// Writes the raw bytes at the stream's current position; with no sequence defined,
				// nothing is written and false is returned.
				if (PrintOn != null)
				{
					ms.Write(PrintOn, 0, PrintOn.Length);
					return true;
				}

				return false;
			}

			/// <summary>
			/// Send print off sequence to print
			/// </summary>
			/// <param name="ms">Output stream</param>
			/// <returns>True if sequence was send</returns>
			public bool PrintEnd(MemoryStream ms)
			{
				if (PrintOff != null)
				{
					ms.Write(PrintOff, 0, PrintOff.Length);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// A payment slot numbered 1 to 5. The public constructor makes a blank slot with empty
		/// strings and 2 decimal places, and the internal one reads a slot from the XML.
		/// </summary>
		public class PaymentDef
		{
			private int _index;
			private string _payment;
			private string _currency;
			private int _decimalPlaces;
			private bool _changeMoney;

			public PaymentDef(int index)
			{
				Index = index;
				// Indexes outside 1 to 5 throw, which is what makes GetPayment(0) or GetPayment(6)
				// fail instead of returning a blank slot.
				if (index < 1 || index > 5)
				{
					throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.InvalidPaymentIndex, string.Format(PrintDefinitions.PaymentIndexWrong, index));
				}
				Payment = string.Empty;
				Currency = string.Empty;
				DecimalPlaces = 2;
			}

			internal PaymentDef(XmlReader xmlReader)
			{
				// The index must be present and in the range 1–5. Otherwise PrireTiaException 2011
				// is thrown, which the PrintSettings constructor rewraps as 2008.
				if (int.TryParse(xmlReader.GetAttribute(PrintDefinitions.PaymentIndex), out int index))
				{
					if (index < 1 || index > 5)
					{
						throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.InvalidPaymentIndex, string.Format(PrintDefinitions.PaymentIndexIncorrect, index));
					}
					Index = index;
				}
				else
				{
					throw new PrireTiaException((int)PrireTiaErrorCode.PrintEngine.InvalidPaymentIndex, PrintDefinitions.PaymentIndexEmpty);
				}

				// Unlike the blank constructor, missing attributes here leave Payment and Currency
				// null, and ResolvePlaceholder then returns null.
				Payment = xmlReader.GetAttribute(PrintDefinitions.Payment);
				Currency = xmlReader.GetAttribute(PrintDefinitions.Currency);

				// Missing or non-integer text gives 2 decimal places; integers are not
				// range-checked, so "-1" is kept.
				if (int.TryParse(xmlReader.GetAttribute(PrintDefinitions.DecimalPlaces), out int dp))
				{
					DecimalPlaces = dp;
				}
				else
				{
					DecimalPlaces = 2;
				}

				// Slot 1 always allows change money and ignores its attribute.
				if (Index == 1)
				{
					ChangeMoney = true;
				}
				else
				{
					// For the other slots, "true"/"False" is parsed as a boolean first, then an
					// integer ("0" gives false, "2" gives true); absent or other text gives true.
					if (bool.TryParse(xmlReader.GetAttribute(PrintDefinitions.ChangeMoney), out bool chm))
					{
						ChangeMoney = chm;
					}
					else
					{
						if (int.TryParse(xmlReader.GetAttribute(PrintDefinitions.ChangeMoney), out int chi))
						{
							ChangeMoney = chi == 0 ? false : true;
						}
						else
						{
							ChangeMoney = true;
						}
					}
				}
			}

			public int Index
			{
				get { return _index; }
				// Private setters mean that only the constructors set these values.
				private set { _index = value; }
			}

			public string Payment
			{
				get { return _payment; }
				private set { _payment = value; }
			}
			public string Currency
			{
				get { return _currency; }
				private set { _currency = value; }
			}
			public int DecimalPlaces
			{
				get { return _decimalPlaces; }
				private set { _decimalPlaces = value; }
			}

			public bool ChangeMoney
			{
				get { return _changeMoney; }
				private set { _changeMoney = value; }
			}
		}

		public class PaymentDefs
		{
			private Dictionary<int, PaymentDef> paymentDef;

			public PaymentDefs()
			{
				paymentDef = new Dictionary<int, PaymentDef>();
			}

			internal void AddPayment(PaymentDef value)
			{
				// A repeated index throws ArgumentException, which the settings constructor
				// reports as a parse error.
				paymentDef.Add(value.Index, value);
			}

			public PaymentDef GetPayment(int index)
			{
				if (paymentDef.ContainsKey(index))
				{
					return paymentDef[index];
				}
				// The fallback is built anew on each call and not stored, so use ExistsPayment to
				// tell configured slots from blank ones.
				return new PaymentDef(index);
			}

			public bool ExistsPayment(int index)
			{
				return paymentDef.ContainsKey(index);
			}
		}

		/// <summary>
		/// Each list comes from a comma-separated attribute without trimming, so "a, b" gives "a"
		/// and " b". Missing header, footer and item attributes leave those arrays null, while
		/// ItemTypes is always created.
		/// </summary>
		public class ValidationDef
		{
			public string Type { get; set; }

			public string[] Header { get; set; }

			public string[] Footer { get; set; }

			public string[] Item { get; set; }
			public Dictionary<string, string[]> ItemTypes { get; set; }

			public ValidationDef(XmlReader xr)
			{
				ItemTypes = new Dictionary<string, string[]>();

				string val = xr.GetAttribute(PrintDefinitions.TypeAttributeName);
				Type = val;

				val = xr.GetAttribute(PrintDefinitions.HeaderAttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					Header = val.Split(',');
				}

				val = xr.GetAttribute(PrintDefinitions.FooterAttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					Footer = val.Split(',');
				}

				val = xr.GetAttribute(PrintDefinitions.ItemAttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					Item = val.Split(',');
				}

				val = xr.GetAttribute(PrintDefinitions.ItemA1AttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					ItemTypes.Add(CodeDefinitions.A1, val.Split(','));
				}

				// The ItemAR attribute is stored under the CodeDefinitions.A0 key.
				val = xr.GetAttribute(PrintDefinitions.ItemARAttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					ItemTypes.Add(CodeDefinitions.A0, val.Split(','));
				}

				val = xr.GetAttribute(PrintDefinitions.ItemA10AttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					ItemTypes.Add(CodeDefinitions.A10, val.Split(','));
				}

				val = xr.GetAttribute(PrintDefinitions.ItemA20AttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					ItemTypes.Add(CodeDefinitions.A20, val.Split(','));
				}

				val = xr.GetAttribute(PrintDefinitions.ItemA15AttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					ItemTypes.Add(CodeDefinitions.A15, val.Split(','));
				}

				val = xr.GetAttribute(PrintDefinitions.ItemHSAttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					ItemTypes.Add(CodeDefinitions.HS, val.Split(','));
				}

				val = xr.GetAttribute(PrintDefinitions.ItemSLAttributeName);
				if (!string.IsNullOrEmpty(val))
				{
					ItemTypes.Add(CodeDefinitions.SL, val.Split(','));
				}
			}

		}
		#endregion Override

		/// <summary>
		/// Printer stays at Epson, value 0, when the settings give no printer type.
		/// </summary>
		public enum PrinterType
		{

			Epson = 0,
			Bixolon = 1,
			E802 = 2,
			Zebra = 3,
			Nippon = 4,
		}

		/// <summary>
		/// Printer, value 0, is the mode used when the XML has no mode attribute.
		/// </summary>
		public enum QRCodePrintModeVariants
		{

			Printer = 0,
			Image = 1,
		}

	}
}
