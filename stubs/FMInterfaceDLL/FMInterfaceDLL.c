/*
 * Stand-in for FMInterfaceDLL.dll, the interface library of the Pegas fiscal module, as the driver
 * FiscalPrinterDriver3 (model Pegas) calls it (cdecl). Only the functions the driver calls, with
 * the signatures of its DllImport lines; the first argument of each device call is the port index.
 * It plays one module on the opened port: its state as the driver reads it from F11 (S0 no selling
 * day, S1 day open, S2 sale body, S3 payment, S4 receipt end, S10 internal document, S20 deposit
 * or withdrawal), the open document with its lines, discounts and payments (its total, the sum
 * paid and the sum paid by each payment), the selling day (its start, document count, turnover,
 * deposits and withdrawals by payment), the cash in the drawer, the journal use, the clock offset
 * and the number of daily closures, and answers getVariable from that state (';'-separated
 * records: F11, F31-F36, F51, E11, E21, E51, E81, 1C1-1CG). It starts in S1, a selling day open
 * since the port was first opened.
 * A receipt (a sale, a return or an invoice) takes its lines with the values in the places the
 * driver fills: the line's price, its VAT letter, quantity and unit price; a sale line adds its
 * price to the total, a return line takes it off, a discount takes its value off and follows a
 * line. A payment gives the receipt's total as the driver has it and the amount paid; the receipt
 * is paid (S4) once its payments reach its total, whatever its sign. Its end adds the total to the
 * day's turnover and the cash kept (the cash paid less the change, or paid back) to the drawer.
 * Every function gives 0 or the module's error code: 52 for a command its state does not allow, 34
 * for an unknown payment, 66 for a wrong date, 96 for a wrong parameter, and 64 (no answer in
 * time) while no port is open.
 * The module lives in FMInterfaceDLL.state in the working folder, read when the port is opened and
 * written after each change; without the file the module is new.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <math.h>

#define PAYMENTS 17

enum { S0 = 0, S1 = 1, S2 = 2, S3 = 3, S4 = 4, S10 = 10, S20 = 20 };

static int opened, state = S1, document_payment, drawer_open;
static double document_total, document_paid, document_cash;
static int document_cash_type;
static int documents, closures;
static time_t day_start, last_closure;
static long clock_offset;
static double turnover, cash, journal_bytes;
static int cash_in_count[PAYMENTS], cash_out_count[PAYMENTS];
static double cash_in_sum[PAYMENTS], cash_out_sum[PAYMENTS], paid[PAYMENTS];

/* The module's state as the file holds it: these variables in this order, as they are in memory. */
#define KEPT(variable) { &variable, sizeof variable }
static const struct { void *at; size_t size; } kept[] = {
	KEPT(state), KEPT(document_payment), KEPT(drawer_open), KEPT(document_total), KEPT(document_paid), KEPT(document_cash),
	KEPT(document_cash_type), KEPT(documents), KEPT(closures), KEPT(day_start), KEPT(last_closure), KEPT(clock_offset),
	KEPT(turnover), KEPT(cash), KEPT(journal_bytes), KEPT(cash_in_count), KEPT(cash_out_count), KEPT(cash_in_sum),
	KEPT(cash_out_sum), KEPT(paid),
};

static void load(void)
{
	FILE *file = fopen("FMInterfaceDLL.state", "rb");
	for (size_t i = 0; i < sizeof kept / sizeof kept[0]; i++)
		if (file == NULL || fread(kept[i].at, kept[i].size, 1, file) != 1)
			memset(kept[i].at, 0, kept[i].size);
	if (file == NULL)
		state = S1;
	else
		fclose(file);
}

/* Writes the state after a change; gives 0 back. */
static int saved(void)
{
	FILE *file = fopen("FMInterfaceDLL.state", "wb");
	if (file != NULL)
	{
		for (size_t i = 0; i < sizeof kept / sizeof kept[0]; i++)
			fwrite(kept[i].at, kept[i].size, 1, file);
		fclose(file);
	}
	return 0;
}

static time_t now(void)
{
	return time(NULL) + clock_offset;
}

static int in_document(void)
{
	return state == S2 || state == S3 || state == S4 || state == S10 || state == S20;
}

static void print(const char *text)
{
	journal_bytes += text != NULL ? strlen(text) + 1 : 1;
}

static int parse_date(const char *text, int with_time, time_t *when)
{
	struct tm tm;
	memset(&tm, 0, sizeof tm);
	if (text == NULL || strlen(text) != (with_time ? 14u : 8u)
		|| sscanf(text, with_time ? "%2d%2d%4d%2d%2d%2d" : "%2d%2d%4d", &tm.tm_mday, &tm.tm_mon, &tm.tm_year, &tm.tm_hour, &tm.tm_min, &tm.tm_sec) != (with_time ? 6 : 3)
		|| tm.tm_mday < 1 || tm.tm_mday > 31 || tm.tm_mon < 1 || tm.tm_mon > 12)
		return 0;
	tm.tm_mon -= 1;
	tm.tm_year -= 1900;
	tm.tm_isdst = -1;
	*when = mktime(&tm);
	return 1;
}

int openFMBaud(const char *aPortName, int aBaudRate)
{
	if (aPortName == NULL || strstr(aPortName, "COM") == NULL || aBaudRate <= 0)
		return 96;
	load();
	if (day_start == 0)
		day_start = now();
	opened = 1;
	return saved();
}

void closeFM(void)
{
	opened = 0;
}

int sellingDayBegin(int aBitmap, int aReserved)
{
	if (!opened)
		return 64;
	if (state != S0)
		return 52;
	state = S1;
	day_start = now();
	return saved();
}

/* The caller passes: port, 0, the document kind (0 sale, 3 internal, 5 deposit/withdrawal,
   9 invoice), 1, 0, 0 and the header bitmap. */
int paragonBegin(int aBitmap, int aBarcode, int aContentType, int aFeedStatus, int aReserved, int aType, int aOverprintCount)
{
	if (!opened)
		return 64;
	if (state != S1)
		return 52;
	switch (aContentType)
	{
		case 0: case 9: state = S2; break;
		case 3: state = S10; break;
		case 5: state = S20; break;
		default: return 96;
	}
	document_total = document_paid = document_cash = 0;
	document_cash_type = -1;
	memset(paid, 0, sizeof paid);
	print("");
	return saved();
}

/* The caller passes: port, 0 and the trailer bitmap. A receipt ends once paid (S4). */
int paragonEnd(int aBitmap, int aReserved, int aType)
{
	if (!opened)
		return 64;
	if (state != S4 && state != S10 && state != S20)
		return 52;
	if (state == S20 && document_cash_type >= 0)
	{
		if (document_cash_type == 0)
		{
			cash_in_count[document_payment]++;
			cash_in_sum[document_payment] += document_cash;
			cash += document_cash;
		}
		else
		{
			cash_out_count[document_payment]++;
			cash_out_sum[document_payment] += document_cash;
			cash -= document_cash;
		}
	}
	if (state == S4)
	{
		/* payment 1 is cash; the change, what is paid beyond the total, comes out of it */
		turnover += document_total;
		cash += (document_total < 0 ? -paid[1] : paid[1]) - (document_paid - fabs(document_total));
	}
	documents++;
	state = S1;
	print("");
	return saved();
}

int destroyParagon(int aPortType, int aTimeout, const char *aDisplayMessage)
{
	if (!opened)
		return 64;
	if (state != S2 && state != S3 && state != S4)
		return 52;
	state = S1;
	print(aDisplayMessage);
	return saved();
}

int repeatParagon(int aPortType)
{
	if (!opened)
		return 64;
	if (state != S1 || documents == 0)
		return 52;
	print("");
	return saved();
}

int confirmNote(int aPortType)
{
	if (!opened)
		return 64;
	return in_document() ? 52 : 0;
}

/* The caller passes: port, 0, the text, 0 for a deposit or 1 for a withdrawal, the amount and the
   payment's number. */
int depositeInDrawer(int aType, int aPaymentType, const char *aCurrencyShortcutName, int aAmount, double aExchangeRate, int aOrdinalNumber)
{
	if (!opened)
		return 64;
	if (state != S20 || (document_cash_type >= 0 && document_cash_type != aAmount))
		return 52;
	if (aOrdinalNumber < 1 || aOrdinalNumber >= PAYMENTS)
		return 34;
	if ((aAmount != 0 && aAmount != 1) || aExchangeRate <= 0)
		return 96;
	document_cash_type = aAmount;
	document_payment = aOrdinalNumber;
	document_cash += aExchangeRate;
	print(aCurrencyShortcutName);
	return saved();
}

static int item(const char *aCaption, double aTotalPrice)
{
	if (!opened)
		return 64;
	if (state != S2)
		return 52;
	document_total += aTotalPrice;
	print(aCaption);
	return saved();
}

/* The caller passes: port, 0, the caption, the line's price, the VAT letter, the quantity, the
   unit price and the PLU code. */
int itemSale(int aItemArea, int aItemFlags, const char *aCaption, double aPrice, char aVatRate, double aQuantity, double aPriceForUnit, const char *aPluCode)
{
	return item(aCaption, aPrice);
}

int itemReturn(int aItemArea, int aItemFlags, const char *aCaption, double aPrice, char aVatRate, double aQuantity, double aPriceForUnit, const char *aPluCode)
{
	return item(aCaption, -aPrice);
}

int itemDiscount2(int aItemArea, int aItemFlags, const char *aCaption, int aAmount, double aTotalDiscountValue, char aVatRate, double aBasePrice)
{
	if (opened && state == S2 && document_total == 0)
		return 52;
	return item(aCaption, -aTotalDiscountValue);
}

/* The caller passes: port, 0, the payment's number, the receipt's total, the amount, 0 and the
   payment's name. */
int payment(int aType, int aAmount, int aOrdinalNumber, double aTotal, double aAmountPaid, double aReserved, const char *aPaymentText)
{
	if (!opened)
		return 64;
	if ((state != S2 && state != S3) || document_total == 0)
		return 52;
	if (aOrdinalNumber < 1 || aOrdinalNumber >= PAYMENTS)
		return 34;
	paid[aOrdinalNumber] += aAmountPaid;
	document_paid += aAmountPaid;
	/* amounts are in cents: half a cent absorbs the sums' binary error */
	state = document_paid + 0.005 >= fabs(document_total) ? S4 : S3;
	print(aPaymentText);
	return saved();
}

int setPreline(int aPortType, const char *aText)
{
	if (!opened)
		return 64;
	if (state != S2)
		return 52;
	print(aText);
	return saved();
}

int setPostline(int aPortType, const char *aText)
{
	if (!opened)
		return 64;
	if (state != S2)
		return 52;
	print(aText);
	return saved();
}

int printAnnouncement(int aPortType, int aBitmap, const char *aAnnouncement)
{
	if (!opened)
		return 64;
	if (!in_document())
		return 52;
	print(aAnnouncement);
	return saved();
}

int printAnnouncementNF(int aPortType, int aFiscalPrinterdEnums, const char *aAnnouncement)
{
	return printAnnouncement(aPortType, aFiscalPrinterdEnums, aAnnouncement);
}

int clearDisplay(int aPortType, int aClearType, const char *aClearText)
{
	return opened ? 0 : 64;
}

int printDisplay(int aPortType, int aBitmap, const char *aDisplayRowFirst, const char *aDisplayRowSecond)
{
	return opened ? 0 : 64;
}

int setEscapeSequence(int aPortType, const char *aCommand)
{
	if (!opened)
		return 64;
	if (aCommand == NULL || *aCommand == '\0')
		return 96;
	drawer_open = 1;
	return saved();
}

int setDateTime(int aPortType, const char *aDateTime)
{
	time_t when;
	if (!opened)
		return 64;
	if (in_document())
		return 52;
	if (!parse_date(aDateTime, 1, &when) || (closures > 0 && when < last_closure))
		return 66;
	clock_offset = (long)(when - time(NULL));
	return saved();
}

int printReport_str(int aPortType, const char *aType, int aResetCounter)
{
	if (!opened)
		return 64;
	if (aType == NULL || (strcmp(aType, "Z") != 0 && strcmp(aType, "X") != 0))
		return 96;
	if (state != S1)
		return 52;
	if (aType[0] == 'Z')
	{
		closures++;
		last_closure = now();
		state = S0;
		documents = 0;
		turnover = 0;
		memset(cash_in_count, 0, sizeof cash_in_count);
		memset(cash_out_count, 0, sizeof cash_out_count);
		memset(cash_in_sum, 0, sizeof cash_in_sum);
		memset(cash_out_sum, 0, sizeof cash_out_sum);
	}
	print(aType);
	return saved();
}

int printIntervalFPD(int aPortType, int aType, const char *aDateFrom, const char *aDateTo)
{
	time_t from, to;
	if (!opened)
		return 64;
	if (in_document())
		return 52;
	if (!parse_date(aDateFrom, 0, &from) || !parse_date(aDateTo, 0, &to) || from > to)
		return 66;
	print("");
	return saved();
}

int printJournalStructZ(int aPortType, int aStart, int aStop)
{
	if (!opened)
		return 64;
	if (in_document())
		return 52;
	if (aStart < 1 || aStart > aStop || aStop > closures)
		return 96;
	print("");
	return saved();
}

int printJournalStructU(int aPortType, const char *aNumber)
{
	if (!opened)
		return 64;
	if (in_document())
		return 52;
	if (aNumber == NULL || *aNumber == '\0')
		return 96;
	print(aNumber);
	return saved();
}

int getVariable(int aPortType, const char *aDoc, char *aData, int aBufferlenght)
{
	char date[16], time_text[8];
	time_t clock = now();
	if (!opened)
		return 64;
	if (aDoc == NULL || aData == NULL || aBufferlenght <= 0)
		return 96;
	size_t size = (size_t)aBufferlenght;
	if (strcmp(aDoc, "F11") == 0)
		/* serial number, DKP, drawer, fiscal module serial, document count, state, VAT, memory serial */
		snprintf(aData, size, "PG000001;0000000000000001;%d;FM000001;%d;%d;A;FP000001", drawer_open, documents, state);
	else if (strncmp(aDoc, "F3", 2) == 0 && aDoc[2] >= '1' && aDoc[2] <= '6' && aDoc[3] == '\0')
		snprintf(aData, size, "%s;", aDoc); /* no header lines stored */
	else if (strcmp(aDoc, "F51") == 0)
		snprintf(aData, size, "F51;%d;%.0f;%.0f", 1 << 30, journal_bytes, (1 << 30) - journal_bytes);
	else if (strcmp(aDoc, "E11") == 0)
	{
		strftime(date, sizeof date, "%d%m%Y", localtime(closures > 0 ? &last_closure : &clock));
		snprintf(aData, size, "E11;%d;%s", closures + 1, date);
	}
	else if (strcmp(aDoc, "E21") == 0)
		snprintf(aData, size, "E21;%d", documents);
	else if (strcmp(aDoc, "E51") == 0)
	{
		strftime(date, sizeof date, "%d%m%Y", localtime(&clock));
		strftime(time_text, sizeof time_text, "%H%M", localtime(&clock));
		snprintf(aData, size, "E51;%s;%s", date, time_text);
	}
	else if (strcmp(aDoc, "E81") == 0)
	{
		if (state == S0)
			return 52;
		strftime(date, sizeof date, "%d%m%Y", localtime(&day_start));
		snprintf(aData, size, "E81;%d;%.2f;%.2f;%s", documents, turnover, cash, date);
	}
	else if (strncmp(aDoc, "1C", 2) == 0 && aDoc[2] != '\0' && aDoc[3] == '\0' && strchr("123456789ABCDEFG", aDoc[2]) != NULL)
	{
		int index = (int)(strchr("123456789ABCDEFG", aDoc[2]) - "123456789ABCDEFG") + 1;
		snprintf(aData, size, "%s;%.2f;%d;%.2f;%d", aDoc, cash_in_sum[index], cash_in_count[index], cash_out_sum[index], cash_out_count[index]);
	}
	else
		return 96;
	return 0;
}
