/*
 * Collects one receipt's data in memory through the Add methods and renders it as text with
 * GetReceipt. Callers add items, then each item's adjustments, then payments and taxes; the header
 * and footer texts are set directly on Details. Integer amounts arrive in thousandths and are
 * divided by 1000 into decimals. Decimal tax amounts and the decimal AddPayment overload store
 * their values as given. Each Add method catches its own exceptions and logs them under the
 * "Receipt" source, so a failed add drops that entry and the caller sees no exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace FiscalPrinter
{
    class ReceiptBuilder
    {
        /// <summary>
        /// Source tag passed with every log entry written by the Add methods.
        /// </summary>
        const string SourceClassName = "Receipt";

        /// <summary>
        /// Used only inside the catch blocks of the Add methods; the constructor stores it without
        /// checking it.
        /// </summary>
        private Logger _logger;
        private string _receiptNumber;
        /// <summary>
        /// Backing store for Details; replaced wholesale if a caller assigns Details, which
        /// discards every entry added so far.
        /// </summary>
        private ReceiptData _details;

        public ReceiptBuilder(Logger logger)
        {
            _logger = logger;
            // A fresh ReceiptData already holds empty lists and a footer, so the Add methods and
            // GetReceipt work straight after construction.
            this.Details = new ReceiptData();
        }

        ~ReceiptBuilder()
        {
        }

        /// <summary>
        /// Builds a ReceiptItem from the raw arguments (see its constructor for how they are scaled
        /// and mapped) and appends it. If Details or its Items list has been set to null, the
        /// exception is logged and the item is dropped.
        /// </summary>
        public void AddItem(int linenr, string plu, int price, int quantity, int total, int vat, string sdpt, string sbarcode, string taxcode, string taxrate, string name)
        {
            try
            {
                ReceiptItem item = new ReceiptItem(linenr, plu, price, quantity, total, vat, sdpt, sbarcode, taxcode, taxrate, name);
                this.Details.Items.Add(item);
            }
            catch (Exception ex)
            {
                _logger.Log("AddItem: " + ex.Message, TerminalMode.Custom, SourceClassName);
                return;
            }
        }

        /// <summary>
        /// Attaches the adjustment to the most recently added item, so AddItem must come first.
        /// With no items, Last() throws InvalidOperationException, which is logged; the adjustment
        /// is then lost. The plu argument becomes the adjustment's Reason, which GetReceipt prints.
        /// </summary>
        public void AddAdjustmentItem(int linenr, string plu, int adjprice, int quantity, string adjinfo, string adjcode)
        {
            try
            {
                ReceiptAdjustment item = new ReceiptAdjustment(linenr, plu, adjprice, quantity, adjinfo, adjcode);
                this.Details.Items.Last().Adjustments.Add(item);
            }
            catch (Exception ex)
            {
                _logger.Log("AddAdjustmentItem: " + ex.Message, TerminalMode.Custom, SourceClassName);
                return;
            }
        }

        /// <summary>
        /// Integer overload: total and change are in thousandths and are scaled by the
        /// ReceiptPayment constructor, so AddPayment(25000, 5000, ...) stores 25 and 5.
        /// </summary>
        public void AddPayment(int total, int change, int paymentbasetype, string paymentbase, string paymentinfo, string paymentcode)
        {
            try
            {
                ReceiptPayment pay = new ReceiptPayment(total, change, paymentbasetype, paymentbase, paymentinfo, paymentcode);
                this.Details.Payments.Add(pay);
            }
            catch (Exception ex)
            {
                _logger.Log("AddPayment: " + ex.Message, TerminalMode.Custom, SourceClassName);
                return;
            }
        }

        /// <summary>
        /// Decimal overload: values are stored unscaled. Because int converts implicitly to
        /// decimal, a call mixing an int and a decimal, such as AddPayment(25000, 5m, ...), binds
        /// here and keeps 25000 as 25000.
        /// </summary>
        public void AddPayment(decimal total, decimal change, int paymentbasetype, string paymentbase, string paymentinfo, string paymentcode)
        {
            try
            {
                ReceiptPayment pay = new ReceiptPayment(total, change, paymentbasetype, paymentbase, paymentinfo, paymentcode);
                this.Details.Payments.Add(pay);
            }
            catch (Exception ex)
            {
                _logger.Log("AddPayment: " + ex.Message, TerminalMode.Custom, SourceClassName);
                return;
            }
        }

        /// <summary>
        /// Tax values are decimals and are stored without scaling; the ReceiptTax constructor fills
        /// its properties in argument order.
        /// </summary>
        public void AddTax(int taxgroup, string sgroupname, decimal rate, decimal salesturnover, decimal taxperrate, decimal vatamt)
        {
            try
            {
                ReceiptTax tax = new ReceiptTax(taxgroup, sgroupname, rate, salesturnover, taxperrate, vatamt);
                this.Details.Taxes.Add(tax);
            }
            catch (Exception ex)
            {
                _logger.Log("AddTax: " + ex.Message, TerminalMode.Custom, SourceClassName);
                return;
            }
        }

        /// <summary>
        /// The receipt as printable text, one entry a line, in the order the Add methods were
        /// called: header lines, items with their adjustments, payments, taxes and footer texts.
        /// Empty texts are left out.
        /// </summary>
        public string GetReceipt()
        {
            // Header block in fixed order. A default IssuedAt (DateTime.MinValue, as left by the
            // ReceiptData constructor) becomes null so the filter below drops it, and any header
            // field still null is dropped the same way.
            var lines = new List<string> { this.Details.StoreName, this.Details.StoreAddress, this.Details.IssuedAt == DateTime.MinValue ? null : this.Details.IssuedAt.ToString("dd.MM.yyyy HH:mm:ss"), this.Details.TerminalId, this.Details.CashierName, this.Details.CustomerName };
            foreach (ReceiptItem item in this.Details.Items)
            {
                // Invariant culture keeps '.' as decimal separator whatever the thread culture.
                // Traced: AddItem(1, "MILK", 12500, 2000, 3, 1500, ...) gives Description "MILK",
                // ExtendedPrice 2, Discount 1.5, UnitPrice 12.5, printed as "MILK 2 x 1.50 =
                // 12.50".
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.###} x {2:0.00} = {3:0.00}", item.Description, item.ExtendedPrice, item.Discount, item.UnitPrice));
                // Adjustment lines follow directly under their item, e.g. Reason "DISC" with
                // Amount 0.5 prints "DISC 0.50".
                lines.AddRange(item.Adjustments.Select(a => string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00}", a.Reason, a.Amount)));
            }
            // Prints each payment's MethodName with TenderedAmount, which holds the change
            // argument given to AddPayment.
            lines.AddRange(this.Details.Payments.Select(p => string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00}", p.MethodName, p.TenderedAmount)));
            // Traced: AddTax(1, "A", 20, 100, 20, 120) stores TaxableAmount 20, TaxRate 100,
            // TaxAmount 20, GrossAmount 120 and prints "A 20% 100.00 20.00 120.00".
            lines.AddRange(this.Details.Taxes.Select(t => string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##}% {2:0.00} {3:0.00} {4:0.00}", t.TaxName, t.TaxableAmount, t.TaxRate, t.TaxAmount, t.GrossAmount)));
            // Memo comes first, then the footer's Message, Promotion and Disclaimer, matching the
            // order SetTexts assigns its mrc, serial and ufdinvoicenr arguments.
            lines.AddRange(new[] { this.Details.Memo, this.Details.Footer.Message, this.Details.Footer.Promotion, this.Details.Footer.Disclaimer });
            // Null and empty entries are removed before joining, while whitespace-only strings
            // stay as lines. A null Details, Items list or Footer throws here, since nothing in
            // this method catches.
            return string.Join(Environment.NewLine, lines.Where(l => !string.IsNullOrEmpty(l)));
        }

        public string ReceiptNumber
        {
            get { return _receiptNumber; }
            set { _receiptNumber = value; }
        }

        public ReceiptData Details
        {
            get { return this._details; }
            set { this._details = value; }
        }

        /// <summary>
        /// Mutable container for everything printed on one receipt; the owning builder reads and
        /// fills it through Details.
        /// </summary>
        public class ReceiptData
        {
            private string _storeName;
            private string _storeAddress;
            private DateTime _issuedAt;
            private string _terminalId;
            private string _cashierName;
            private string _customerName;
            private string _currencyCode;
            private List<ReceiptItem> _items;
            private List<ReceiptPayment> _payments;
            private List<ReceiptTax> _taxes;
            private ReceiptFooter _footer;
            private string _memo;

            public string StoreName
            {
                get { return _storeName; }
                set { _storeName = value; }
            }

            public string StoreAddress
            {
                get { return _storeAddress; }
                set { _storeAddress = value; }
            }

            public DateTime IssuedAt
            {
                get { return _issuedAt; }
                set { _issuedAt = value; }
            }

            public string TerminalId
            {
                get { return _terminalId; }
                set { _terminalId = value; }
            }

            public string CashierName
            {
                get { return _cashierName; }
                set { _cashierName = value; }
            }

            public string CustomerName
            {
                get { return _customerName; }
                set { _customerName = value; }
            }

            public string CurrencyCode
            {
                get { return _currencyCode; }
                set { _currencyCode = value; }
            }

            public List<ReceiptItem> Items
            {
                get { return _items; }
                set { _items = value; }
            }

            public List<ReceiptPayment> Payments
            {
                get { return _payments; }
                set { _payments = value; }
            }

            public List<ReceiptTax> Taxes
            {
                get { return _taxes; }
                set { _taxes = value; }
            }

            public ReceiptFooter Footer
            {
                get { return _footer; }
                set { _footer = value; }
            }

            public string Memo
            {
                get { return _memo; }
                set { _memo = value; }
            }

            /// <summary>
            /// Scalar fields stay at their defaults (null strings, DateTime.MinValue), which
            /// GetReceipt treats as absent and skips.
            /// </summary>
            public ReceiptData()
            {
                this.Items = new List<ReceiptItem>();
                this.Payments = new List<ReceiptPayment>();
                this.Taxes = new List<ReceiptTax>();
                this.Footer = new ReceiptFooter();
            }
        }

        /// <summary>
        /// One sale line; its Adjustments list is filled by AddAdjustmentItem while it is the last
        /// item in the list.
        /// </summary>
        public class ReceiptItem
        {
            private int _itemId;
            private string _description;
            private decimal _unitPrice;
            private decimal _extendedPrice;
            private int _quantity;
            private decimal _discount;
            private string _sku;
            private string _category;
            private string _unitOfMeasure;
            private string _barcode;
            private string _note;
            private List<ReceiptAdjustment> _adjustments;

            public int ItemId
            {
                get { return _itemId; }
                set { _itemId = value; }
            }

            public string Description
            {
                get { return _description; }
                set { _description = value; }
            }

            public decimal UnitPrice
            {
                get { return _unitPrice; }
                set { _unitPrice = value; }
            }

            public decimal ExtendedPrice
            {
                get { return _extendedPrice; }
                set { _extendedPrice = value; }
            }

            public int Quantity
            {
                get { return _quantity; }
                set { _quantity = value; }
            }

            public decimal Discount
            {
                get { return _discount; }
                set { _discount = value; }
            }

            public string Sku
            {
                get { return _sku; }
                set { _sku = value; }
            }

            public string Category
            {
                get { return _category; }
                set { _category = value; }
            }

            public string UnitOfMeasure
            {
                get { return _unitOfMeasure; }
                set { _unitOfMeasure = value; }
            }

            public string Barcode
            {
                get { return _barcode; }
                set { _barcode = value; }
            }

            public string Note
            {
                get { return _note; }
                set { _note = value; }
            }

            public List<ReceiptAdjustment> Adjustments
            {
                get { return _adjustments; }
                set { _adjustments = value; }
            }

            /// <summary>
            /// price, quantity and vat are cast to decimal before dividing by 1000, so no integer
            /// truncation occurs: 1 becomes 0.001 and 12500 becomes 12.5. total is stored unscaled
            /// in Quantity, and the six string arguments fill Description, Sku, Category,
            /// UnitOfMeasure, Barcode and Note in order.
            /// </summary>
            public ReceiptItem(int linenr, string plu, int price, int quantity, int total, int vat, string sdpt, string sbarcode, string taxcode, string taxrate, string name)
            {
                this.ItemId = linenr;
                this.Description = plu;
                this.UnitPrice = (decimal)price / 1000;
                this.ExtendedPrice = (decimal)quantity / 1000;
                this.Quantity = total;
                this.Discount = (decimal)vat / 1000;
                this.Sku = sdpt;
                this.Category = sbarcode;
                this.UnitOfMeasure = taxcode;
                this.Barcode = taxrate;
                this.Note = name;
                this.Adjustments = new List<ReceiptAdjustment>();
            }
        }

        /// <summary>
        /// Price change attached under one item and printed directly after that item's line.
        /// </summary>
        public class ReceiptAdjustment
        {
            private int _itemId;
            private string _reason;
            private decimal _amount;
            private int _sequence;
            private string _code;
            private string _note;

            public int ItemId
            {
                get { return _itemId; }
                set { _itemId = value; }
            }

            public string Reason
            {
                get { return _reason; }
                set { _reason = value; }
            }

            public decimal Amount
            {
                get { return _amount; }
                set { _amount = value; }
            }

            public int Sequence
            {
                get { return _sequence; }
                set { _sequence = value; }
            }

            public string Code
            {
                get { return _code; }
                set { _code = value; }
            }

            public string Note
            {
                get { return _note; }
                set { _note = value; }
            }

            /// <summary>
            /// adjprice is scaled by 1000 like item prices (500 becomes 0.5); adjquantity goes
            /// unscaled into Sequence, and adjinfo and adjcode fill Code and Note.
            /// </summary>
            public ReceiptAdjustment(int linenr, string linetype, int adjprice, int adjquantity, string adjinfo, string adjcode)
            {
                this.ItemId = linenr;
                this.Reason = linetype;
                this.Amount = (decimal)adjprice / 1000;
                this.Sequence = adjquantity;
                this.Code = adjinfo;
                this.Note = adjcode;
            }
        }

        /// <summary>
        /// One tender line of the receipt; the two constructors differ only in whether amounts are
        /// scaled.
        /// </summary>
        public class ReceiptPayment
        {
            private decimal _amount;
            private decimal _tenderedAmount;
            private int _methodCode;
            private string _methodName;
            private string _reference;
            private string _provider;

            public decimal Amount
            {
                get { return _amount; }
                set { _amount = value; }
            }

            public decimal TenderedAmount
            {
                get { return _tenderedAmount; }
                set { _tenderedAmount = value; }
            }

            public int MethodCode
            {
                get { return _methodCode; }
                set { _methodCode = value; }
            }

            public string MethodName
            {
                get { return _methodName; }
                set { _methodName = value; }
            }

            public string Reference
            {
                get { return _reference; }
                set { _reference = value; }
            }

            public string Provider
            {
                get { return _provider; }
                set { _provider = value; }
            }
            /// <summary>
            /// Stores amounts exactly as given; used by the decimal AddPayment overload.
            /// </summary>
            public ReceiptPayment(decimal total, decimal change, int paymentbasetype, string paymentbase, string paymentinfo, string paymentcode)
            {
                this.Amount = total;
                this.TenderedAmount = change;
                this.MethodCode = paymentbasetype;
                this.MethodName = paymentbase;
                this.Reference = paymentinfo;
                this.Provider = paymentcode;
            }
            /// <summary>
            /// Divides total and change by 1000 as decimals, e.g. 12345 becomes 12.345. GetReceipt
            /// then prints TenderedAmount rounded to two places, as 12.35.
            /// </summary>
            public ReceiptPayment(int total, int change, int paymentbasetype, string paymentbase, string paymentinfo, string paymentcode)
            {
                this.Amount = (decimal)total / 1000;
                this.TenderedAmount = (decimal)change / 1000;
                this.MethodCode = paymentbasetype;
                this.MethodName = paymentbase;
                this.Reference = paymentinfo;
                this.Provider = paymentcode;
            }
        }

        public class ReceiptTax
        {
            private int _taxId;
            private string _taxName;
            private decimal _taxableAmount;
            private decimal _taxRate;
            private decimal _taxAmount;
            private decimal _grossAmount;

            public int TaxId
            {
                get { return _taxId; }
                set { _taxId = value; }
            }

            public string TaxName
            {
                get { return _taxName; }
                set { _taxName = value; }
            }

            public decimal TaxableAmount
            {
                get { return _taxableAmount; }
                set { _taxableAmount = value; }
            }

            public decimal TaxRate
            {
                get { return _taxRate; }
                set { _taxRate = value; }
            }

            public decimal TaxAmount
            {
                get { return _taxAmount; }
                set { _taxAmount = value; }
            }

            public decimal GrossAmount
            {
                get { return _grossAmount; }
                set { _grossAmount = value; }
            }

            /// <summary>
            /// Each decimal argument is copied to the property in the same position with no scaling
            /// or calculation, so callers must already pass values in currency units.
            /// </summary>
            public ReceiptTax(int taxgroup, string sgroupname, decimal rate, decimal salesturnover, decimal taxperrate, decimal vatamt)
            {
                this.TaxId = taxgroup;
                this.TaxName = sgroupname;
                this.TaxableAmount = rate;
                this.TaxRate = salesturnover;
                this.TaxAmount = taxperrate;
                this.GrossAmount = vatamt;
            }
        }

        /// <summary>
        /// Text block printed at the end of the receipt; GetReceipt reads Message, Promotion and
        /// Disclaimer from it.
        /// </summary>
        public class ReceiptFooter
        {
            private string _header;
            private string _website;
            private string _phone;
            private string _disclaimer;
            private string _message;
            private string _promotion;

            public string Header
            {
                get { return _header; }
                set { _header = value; }
            }

            public string Website
            {
                get { return _website; }
                set { _website = value; }
            }

            public string Phone
            {
                get { return _phone; }
                set { _phone = value; }
            }

            public string Disclaimer
            {
                get { return _disclaimer; }
                set { _disclaimer = value; }
            }

            public string Message
            {
                get { return _message; }
                set { _message = value; }
            }

            public string Promotion
            {
                get { return _promotion; }
                set { _promotion = value; }
            }

            /// <summary>
            /// Sets three footer texts at once: mrc to Message, serial to Promotion and
            /// ufdinvoicenr to Disclaimer. Each call overwrites all three, null included.
            /// </summary>
            public void SetTexts(string mrc, string serial, string ufdinvoicenr)
            {
                this.Message = mrc;
                this.Disclaimer = ufdinvoicenr;
                this.Promotion = serial;
            }

            public ReceiptFooter()
            {
            }
        }
    }
}
