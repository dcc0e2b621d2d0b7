/* Stand-in for FisProDrv.dll, the FiskalPRO printer's native library, as the driver
 * FiskalPrinter (FiscalBatchProcessing/src/FiscalPrinter/FiskalPrinter.cs) calls it. It plays the
 * device in the process: the open port, the open sale receipt, refund receipt or invoice with its
 * lines, their discounts and its payments, the day's totals, the cash in the drawer, the document
 * and closure counters and a journal of what was printed. Each call returns 0 or one of the error
 * codes the driver has texts for: 4 no open port, 12 a call out of order, 15 a payment that does
 * not cover the total or a withdrawal beyond the drawer. fa_getJournal writes the journal, one
 * document a line (a receipt with its total, lines, discounts, payments and change), into the
 * file it is given. The device lives in FisProDrv.state in the working folder, read when the
 * port is opened and written after each change; without the file the device is new. Built to
 * FisProDrv.dll by the BuildNativeStubs target.
 */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>

#define OK 0
#define ERR_COMM 4
#define ERR_NOT_ALLOWED 12
#define ERR_PAYMENT 15

enum document { NONE, SALE, REFUND, INVOICE };

#define LINES 32
#define PAYMENTS 8

static char port[64];
static int is_open;
static enum document doc;
/* The open document: its lines, each with the discount given on it, its payments and whether its
 * total was printed. */
static struct { char name[32]; double price; char discount_name[32]; double discount; } line[LINES];
static struct { char name[32]; double amount; } payment[PAYMENTS];
static int lines, payments, total_set;
static double day_sales, day_cash_in, day_cash_out, drawer;
static int documents, closures;
static char journal[256][256];
static int journal_count;

/* The device's state as the file holds it: these variables in this order, as they are in memory. */
#define KEPT(variable) { &variable, sizeof variable }
static const struct { void *at; size_t size; } kept[] = {
	KEPT(doc), KEPT(line), KEPT(lines), KEPT(payment), KEPT(payments), KEPT(total_set), KEPT(day_sales),
	KEPT(day_cash_in), KEPT(day_cash_out), KEPT(drawer), KEPT(documents), KEPT(closures), KEPT(journal),
	KEPT(journal_count),
};

static void load(void)
{
	FILE *file = fopen("FisProDrv.state", "rb");
	size_t i;
	for (i = 0; i < sizeof kept / sizeof kept[0]; i++)
		if (file == NULL || fread(kept[i].at, kept[i].size, 1, file) != 1)
			memset(kept[i].at, 0, kept[i].size);
	if (file != NULL)
		fclose(file);
}

/* Writes the state after a change; gives OK back. */
static int saved(void)
{
	FILE *file = fopen("FisProDrv.state", "wb");
	size_t i;
	if (file != NULL)
	{
		for (i = 0; i < sizeof kept / sizeof kept[0]; i++)
			fwrite(kept[i].at, kept[i].size, 1, file);
		fclose(file);
	}
	return OK;
}

static void note(const char *format, ...)
{
	va_list args;
	if (journal_count == 256)
		return;
	va_start(args, format);
	vsnprintf(journal[journal_count++], sizeof journal[0], format, args);
	va_end(args);
}

/* 0 when a document may start: the port is open and no document is. */
static int idle(void)
{
	return !is_open ? ERR_COMM : doc != NONE ? ERR_NOT_ALLOWED : OK;
}

static int invoice_open(void)
{
	return !is_open ? ERR_COMM : doc != INVOICE ? ERR_NOT_ALLOWED : OK;
}

/* The open document's total: its lines less their discounts. */
static double document_total(void)
{
	double total = 0;
	int i;
	for (i = 0; i < lines; i++)
		total += line[i].price - line[i].discount;
	return total;
}

static double document_paid(void)
{
	double paid = 0;
	int i;
	for (i = 0; i < payments; i++)
		paid += payment[i].amount;
	return paid;
}

/* Starts a document of that kind with no lines and no payments. */
static void begin(enum document kind)
{
	doc = kind;
	lines = payments = total_set = 0;
}

/* Adds a line to the open document: 0, or 12 when its lines are full or its total was printed. */
static int add_line(const char *name, double price)
{
	if (total_set || lines == LINES)
		return ERR_NOT_ALLOWED;
	snprintf(line[lines].name, sizeof line[0].name, "%s", name);
	line[lines].price = price;
	line[lines].discount_name[0] = '\0';
	line[lines].discount = 0;
	lines++;
	return saved();
}

/* Adds a payment once the total was printed: 0, or 12 out of order or when the payments are full. */
static int add_payment(const char *name, double amount)
{
	if (!total_set || payments == PAYMENTS)
		return ERR_NOT_ALLOWED;
	snprintf(payment[payments].name, sizeof payment[0].name, "%s", name);
	payment[payments].amount = amount;
	payments++;
	return saved();
}

int fa_open(const char *communicationPort)
{
	if (communicationPort == NULL || *communicationPort == '\0')
		return ERR_COMM;
	snprintf(port, sizeof port, "%s", communicationPort);
	is_open = 1;
	load();
	return OK;
}

int fa_close(void)
{
	if (!is_open)
		return ERR_COMM;
	is_open = 0;
	return OK;
}

/* type 0 opens a sale receipt, 2 a refund receipt. */
int fa_saleBegin(int type)
{
	int result = idle();
	if (result != OK)
		return result;
	if (type != 0 && type != 2)
		return ERR_NOT_ALLOWED;
	begin(type == 0 ? SALE : REFUND);
	return saved();
}

static int sale_open(void)
{
	return !is_open ? ERR_COMM : doc == SALE || doc == REFUND ? OK : ERR_NOT_ALLOWED;
}

/* The line's amount is its price: the driver's quantity times unit price, negative on a refund.
 * The driver gives the unit price in the place this declaration names discount; nothing is taken
 * off the line for it (discounts come through fa_saleItemDiscount). */
int fa_saleItem(const char *name, double price, char vatIndex, double quantity, double discount, const char *barcode)
{
	int result = sale_open();
	return result != OK ? result : add_line(name, price);
}

/* A discount on the last line, which it lowers by its amount. */
int fa_saleItemDiscount(const char *name, int num, double discount, char sign)
{
	int result = sale_open();
	if (result != OK)
		return result;
	if (total_set || lines == 0)
		return ERR_NOT_ALLOWED;
	snprintf(line[lines - 1].discount_name, sizeof line[0].discount_name, "%s", name);
	line[lines - 1].discount += discount;
	return saved();
}

int fa_saleTotal(double price)
{
	int result = sale_open();
	if (result != OK)
		return result;
	if (total_set || lines == 0)
		return ERR_NOT_ALLOWED;
	total_set = 1;
	return saved();
}

/* A payment of valuta at rate, named by cislo. */
int fa_salePayment(int typ, double price, double valuta, double rate, const char *cislo)
{
	int result = sale_open();
	return result != OK ? result : add_payment(cislo, valuta * rate);
}

/* Closes the document once its payments cover its total (a refund's total is negative) and
 * journals it: "SALE 2.00: Rozok 0.30, Mlieko 1.80, Zlava -0.10; Karta 1.00, Hotovost 5.00;
 * CHANGE 4.00". */
static int close_document(void)
{
	double total = document_total(), paid = document_paid();
	double due = total < 0 ? -total : total;
	char row[sizeof journal[0]];
	size_t at;
	int i;
	if (!total_set || paid + 0.0005 < due)
		return ERR_PAYMENT;
	documents++;
	day_sales += total;
	drawer += total;
	at = (size_t)snprintf(row, sizeof row, "%s %.2f:", doc == INVOICE ? "INVOICE" : doc == REFUND ? "REFUND" : "SALE", total);
	for (i = 0; i < lines && at < sizeof row; i++)
	{
		at += (size_t)snprintf(row + at, sizeof row - at, "%s %s %.2f", i == 0 ? "" : ",", line[i].name, line[i].price);
		if (line[i].discount != 0 && at < sizeof row)
			at += (size_t)snprintf(row + at, sizeof row - at, ", %s %.2f", line[i].discount_name, -line[i].discount);
	}
	for (i = 0; i < payments && at < sizeof row; i++)
		at += (size_t)snprintf(row + at, sizeof row - at, "%s %s %.2f", i == 0 ? ";" : ",", payment[i].name, payment[i].amount);
	if (at < sizeof row)
		snprintf(row + at, sizeof row - at, "; CHANGE %.2f", paid > due ? paid - due : 0);
	note("%s", row);
	doc = NONE;
	return saved();
}

int fa_saleEnd(void)
{
	int result = sale_open();
	return result != OK ? result : close_document();
}

/* Each call adds one line to the invoice, opening it with the first; type 1 is a refund line. */
int fa_invoiceBegin(int type, const char *clientName, double price, const char *itemName, const char *itemParam, int itemDiscountType, int itemDiscountValue, int itemDiscountSign)
{
	if (!is_open)
		return ERR_COMM;
	if (doc == NONE)
		begin(INVOICE);
	if (doc != INVOICE)
		return ERR_NOT_ALLOWED;
	return add_line(itemName, type == 1 ? -price : price);
}

int fa_invoiceTotal(double price)
{
	int result = invoice_open();
	if (result != OK)
		return result;
	if (total_set || lines == 0)
		return ERR_NOT_ALLOWED;
	total_set = 1;
	return saved();
}

int fa_invoicePayment(const char *paymentName, double price, int rate, int sign)
{
	int result = invoice_open();
	return result != OK ? result : add_payment(paymentName, price);
}

int fa_invoiceEnd(void)
{
	int result = invoice_open();
	return result != OK ? result : close_document();
}

/* sType 0 puts cash into the drawer, 1 takes it out. */
int fa_moneyInOut(const char *name, int sType, double price, int flags)
{
	int result = idle();
	if (result != OK)
		return result;
	if ((sType != 0 && sType != 1) || price <= 0)
		return ERR_NOT_ALLOWED;
	if (sType == 1 && price > drawer + 0.0005)
		return ERR_PAYMENT;
	drawer += sType == 0 ? price : -price;
	if (sType == 0)
		day_cash_in += price;
	else
		day_cash_out += price;
	documents++;
	note("%s %.2f, DRAWER %.2f", sType == 0 ? "CASH IN" : "CASH OUT", price, drawer);
	return saved();
}

/* 'X' prints the day's totals, 'Z' prints them, closes the day and counts the closure. */
int fa_printReport(char mode, int flags)
{
	int result = idle();
	if (result != OK)
		return result;
	if (mode != 'X' && mode != 'Z')
		return ERR_NOT_ALLOWED;
	if (mode == 'Z')
		closures++;
	note("%c %d, SALES %.2f, CASH IN %.2f, CASH OUT %.2f", mode, closures, day_sales, day_cash_in, day_cash_out);
	if (mode == 'Z')
		day_sales = day_cash_in = day_cash_out = 0;
	return saved();
}

/* Interval reports over dates given as yyyyMMdd. */
static int interval(const char *start, const char *end, const char *title)
{
	int result = idle();
	if (result != OK)
		return result;
	if (start == NULL || end == NULL || strlen(start) != 8 || strlen(end) != 8 || strcmp(start, end) > 0)
		return ERR_NOT_ALLOWED;
	note("%s %s-%s", title, start, end);
	return saved();
}

int fa_printIntervalDate(const char *start, const char *end)
{
	return interval(start, end, "INTERVAL");
}

int fa_printIntervalDetailDate(const char *start, const char *end)
{
	return interval(start, end, "INTERVAL DETAIL");
}

/* Reprints the last document. */
int fa_printCopy(void)
{
	int result = idle();
	if (result != OK)
		return result;
	if (journal_count == 0)
		return ERR_NOT_ALLOWED;
	note("COPY %.240s", journal[journal_count - 1]);
	return saved();
}

/* Writes the journal into the file named by the first fileLen characters of file. */
int fa_getJournal(char mode, int number, const char *file, int fileLen)
{
	char name[512];
	FILE *out;
	int i;
	if (file == NULL || fileLen <= 0 || fileLen >= (int)sizeof name)
		return ERR_NOT_ALLOWED;
	snprintf(name, (size_t)fileLen + 1, "%s", file);
	out = fopen(name, "w");
	if (out == NULL)
		return ERR_NOT_ALLOWED;
	for (i = 0; i < journal_count; i++)
		fprintf(out, "%s\n", journal[i]);
	fclose(out);
	return OK;
}
