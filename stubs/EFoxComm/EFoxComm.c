/*
 * Stand-in for EFoxComm.dll, the communication library of the EFox fiscal printer, as the driver
 * EFoxFiscalPrinter2 (model EFox) calls it, and, built with EKASA defined (eKasaEFoxComm.c), for
 * eKasaEFoxComm.dll, that of the EFox eKasa fiscal printer, as the driver EFoxFiscalPrinter (model
 * EFox_eKasa) calls it. Only the functions each driver calls, with the signatures of its DllImport
 * lines. It plays one printer on one line: it keeps the open document (a sale receipt, an invoice,
 * a deposit or a withdrawal, or a non-fiscal document), its lines, discounts and payments (as its
 * line count, total and sum paid), the business day (its start, receipt count, turnover, deposits
 * and withdrawals by payment) and the number of daily closures, and answers the text commands
 * (SendCommand / GetLastCommandResponse) from that state.
 * A receipt's lines come as the drivers pass them: kind, text, price (the line's amount), quantity,
 * VAT and unit price; kind 1 is a sale line, kind 3 a negative line (a return's). A discount
 * (ItemAdjustNum kind 1) lowers the total by its amount and follows a line; a payment (PaymentNum:
 * the receipt's total as the driver has it, the amount and the payment's description) comes after
 * the lines, and none once the receipt is paid. A receipt ends once its payments reach its total,
 * whatever its sign; the total is added to the day's turnover.
 * eKasa only (#ifdef EKASA): the last registered document (its number, time, amount, UID and OKP)
 * and the getLastRegisteredReceiptInfo command, the protocol version (property 8), ports by name
 * ("COM3") in ConnectUSB and ConnectRS232, BeginReceipt(h, operation, kind, text) in place of
 * BeginSaleReceipt and BeginSimpleInvoice, and the extra parameters of SaleItemNum and ItemAdjustNum
 * (the VAT adjustment, texts).
 * Results as the driver reads them: Connect* give a handle, 0 when no line was opened
 * (GetLastComError tells why); the other functions and SendCommand give 0 or an error code,
 * negative for the library (-202 no such connection, -406 no reply to read), positive for the
 * printer (207 the printer's state does not allow the command, 109 no such object, 106 a wrong
 * parameter, 406 an unknown command). Replies are fields split by TAB; getProperty answers
 * "id<TAB>value", getData and getDate as the driver reads them. Amounts are kept in thousandths.
 * The printer lives in EFoxComm.state (eKasaEFoxComm.state) in the working folder, read when a line
 * is opened and written after each change; without the file the printer is new.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define PAYMENTS 21

enum { READY = 1, SALE = 2, NON_FISCAL = 5 };
enum { DOC_SALE = 1, DOC_INVOICE = 2, DOC_DEPOSIT = 3, DOC_WITHDRAWAL = 4 };

static int handle, next_handle = 1, last_com_error;
static char response[2048];
static int has_response;
static int status = READY, document, document_lines, document_payment;
static long long document_total, document_paid;
static int day_open, receipts, closures;
static time_t day_start;
static long long turnover;
static int deposit_count[PAYMENTS], withdrawal_count[PAYMENTS];
static long long deposit_sum[PAYMENTS], withdrawal_sum[PAYMENTS];
#ifdef EKASA
static int registered;
static time_t registered_time;
static long long registered_amount;
#endif
static int header_bitmap, trailer_bitmap, copy_count;
static char config_name[16][64], config_value[16][256];
static int config_count;

#ifdef EKASA
#define STATE_FILE "eKasaEFoxComm.state"
#else
#define STATE_FILE "EFoxComm.state"
#endif
/* The printer's state as the file holds it: these variables in this order, as they are in memory. */
#define KEPT(variable) { &variable, sizeof variable }
static const struct { void *at; size_t size; } kept[] = {
	KEPT(status), KEPT(document), KEPT(document_lines), KEPT(document_payment), KEPT(document_total), KEPT(document_paid),
	KEPT(day_open), KEPT(receipts), KEPT(closures), KEPT(day_start), KEPT(turnover), KEPT(deposit_count), KEPT(withdrawal_count),
	KEPT(deposit_sum), KEPT(withdrawal_sum),
#ifdef EKASA
	KEPT(registered), KEPT(registered_time), KEPT(registered_amount),
#endif
	KEPT(header_bitmap), KEPT(trailer_bitmap), KEPT(copy_count),
};

static void load(void)
{
	FILE *file = fopen(STATE_FILE, "rb");
	for (size_t i = 0; i < sizeof kept / sizeof kept[0]; i++)
		if (file == NULL || fread(kept[i].at, kept[i].size, 1, file) != 1)
			memset(kept[i].at, 0, kept[i].size);
	if (file == NULL)
		status = READY;
	else
		fclose(file);
}

/* Writes the state once a call has changed it (result 0); gives the result back. */
static int saved(int result)
{
	FILE *file = result == 0 ? fopen(STATE_FILE, "wb") : NULL;
	if (file != NULL)
	{
		for (size_t i = 0; i < sizeof kept / sizeof kept[0]; i++)
			fwrite(kept[i].at, kept[i].size, 1, file);
		fclose(file);
	}
	return result;
}

static int open_line(void)
{
	handle = next_handle++;
	last_com_error = 0;
	load();
	return handle;
}

static long long thousandths(const char *text)
{
	double value = atof(text);
	return (long long)(value * 1000.0 + (value < 0 ? -0.5 : 0.5));
}

static void amount(char *out, size_t size, long long value)
{
	snprintf(out, size, "%s%lld.%03lld", value < 0 ? "-" : "", llabs(value) / 1000, llabs(value) % 1000);
}

static void date_text(char *out, size_t size, time_t when)
{
	strftime(out, size, "%d%m%Y%H%M", localtime(&when));
}

static int begin(int kind)
{
	if (status != READY)
		return 207;
	if (!day_open)
	{
		day_open = 1;
		day_start = time(NULL);
	}
	status = SALE;
	document = kind;
	document_lines = 0;
	document_total = 0;
	document_paid = 0;
	return saved(0);
}

static int end_document(void)
{
	/* a document ends once it holds a line, a sale or an invoice once it is paid */
	if (status != SALE || document_lines == 0 || ((document == DOC_SALE || document == DOC_INVOICE) && document_paid < llabs(document_total)))
		return 207;
	int payment = document_payment;
	if (document == DOC_DEPOSIT || document == DOC_WITHDRAWAL)
	{
		if (document == DOC_DEPOSIT)
		{
			deposit_count[payment]++;
			deposit_count[0]++;
			deposit_sum[payment] += document_total;
			deposit_sum[0] += document_total;
		}
		else
		{
			withdrawal_count[payment]++;
			withdrawal_count[0]++;
			withdrawal_sum[payment] += document_total;
			withdrawal_sum[0] += document_total;
		}
	}
	else
		turnover += document_total;
	receipts++;
#ifdef EKASA
	registered++;
	registered_time = time(NULL);
	registered_amount = document_total;
#endif
	status = READY;
	document = 0;
	return saved(0);
}

static int property(int id, char *value, size_t size)
{
	switch (id)
	{
		case 1: snprintf(value, size, "%d", status); break;
		case 3: snprintf(value, size, "%d", day_open); break;
#ifdef EKASA
		case 8: snprintf(value, size, "2.0"); break; /* protocol version */
#endif
		case 18: case 19: snprintf(value, size, "0"); break; /* no header or trailer lines stored */
		case 28: snprintf(value, size, "%d", header_bitmap); break;
		case 29: snprintf(value, size, "%d", trailer_bitmap); break;
		case 35: snprintf(value, size, "0"); break; /* payments are not looked up by name */
		case 37: snprintf(value, size, "%d", copy_count); break;
		default: return 109;
	}
	return 0;
}

static int data(int id, int payment, char *value, size_t size)
{
	if (payment < 0 || payment >= PAYMENTS)
		return 106;
	switch (id)
	{
		case 3: amount(value, size, turnover); break;
		case 8: amount(value, size, deposit_sum[payment]); break;
		case 9: amount(value, size, withdrawal_sum[payment]); break;
		case 41: snprintf(value, size, "%d", deposit_count[payment]); break;
		case 42: snprintf(value, size, "%d", withdrawal_count[payment]); break;
		case 46: snprintf(value, size, "%d", receipts); break;
		case 75: snprintf(value, size, "%d", closures); break;
		default: return 109;
	}
	return 0;
}

static int command(const char *name, char **field, int count)
{
	char value[256];
	int id = count > 0 ? atoi(field[0]) : -1;
	if (strcmp(name, "getProperty") == 0)
	{
		int result = property(id, value, sizeof value);
		if (result == 0)
			snprintf(response, sizeof response, "%d\t%s", id, value);
		return result;
	}
	if (strcmp(name, "setProperty") == 0)
	{
		if (count < 2)
			return 106;
		switch (id)
		{
			case 28: header_bitmap = atoi(field[1]); return 0;
			case 29: trailer_bitmap = atoi(field[1]); return 0;
			case 37: copy_count = atoi(field[1]); return 0;
			default: return 109;
		}
	}
	if (strcmp(name, "getData") == 0)
	{
		int result = data(id, count > 1 ? atoi(field[1]) : 0, value, sizeof value);
		if (result == 0)
			snprintf(response, sizeof response, "%s", value);
		return result;
	}
	if (strcmp(name, "getDate") == 0)
	{
		if (id != 4 && id != 6)
			return 109;
		if (id == 6 && !day_open)
			return 109;
		date_text(value, sizeof value, id == 4 ? time(NULL) : day_start);
		snprintf(response, sizeof response, "%d\t%s", id, value);
		return 0;
	}
	if (strcmp(name, "setFontAttribute") == 0)
		return count < 3 ? 106 : 0;
	if (strcmp(name, "setPOSID") == 0)
		return count < 2 ? 106 : 0;
	if (strcmp(name, "resetPrinter") == 0)
	{
		/* an open document is dropped */
		status = READY;
		document = 0;
		return 0;
	}
#ifdef EKASA
	if (strcmp(name, "getLastRegisteredReceiptInfo") == 0)
	{
		if (registered == 0)
			return 109;
		/* its number, time, amount, UID and OKP; UID and OKP are made from the first three */
		char total[32];
		amount(total, sizeof total, registered_amount);
		date_text(value, sizeof value, registered_time);
		snprintf(response, sizeof response, "%d\t%s\t%s\tO-%024X%08X\t%08X-%08X-%08X-%08X-%08X", registered, value, total,
			(unsigned)registered, (unsigned)registered_time, (unsigned)registered, (unsigned)registered_time,
			(unsigned)(registered_amount >> 32), (unsigned)registered_amount, (unsigned)closures);
		return 0;
	}
#endif
	if (strcmp(name, "beginFiscalReceipt") == 0)
	{
		if (id != DOC_DEPOSIT && id != DOC_WITHDRAWAL)
			return 106;
		return begin(id);
	}
	if (strcmp(name, "printRecCash") == 0)
	{
		int payment = count > 1 ? atoi(field[1]) : 1;
		if (status != SALE || (document != DOC_DEPOSIT && document != DOC_WITHDRAWAL))
			return 207;
		if (count < 1 || payment < 1 || payment >= PAYMENTS || (document_lines > 0 && payment != document_payment))
			return 106;
		long long sum = thousandths(field[0]);
		if (sum <= 0)
			return 214;
		document_total += sum;
		document_payment = payment;
		document_lines++;
		return 0;
	}
	if (strcmp(name, "endFiscalReceipt") == 0)
		return end_document();
	if (strcmp(name, "printXReport") == 0 || strcmp(name, "printZReport") == 0)
	{
		if (status != READY)
			return 207;
		if (name[5] == 'Z')
		{
			closures++;
			day_open = 0;
			receipts = 0;
			turnover = 0;
			memset(deposit_count, 0, sizeof deposit_count);
			memset(withdrawal_count, 0, sizeof withdrawal_count);
			memset(deposit_sum, 0, sizeof deposit_sum);
			memset(withdrawal_sum, 0, sizeof withdrawal_sum);
		}
		return 0;
	}
	if (strcmp(name, "printReport") == 0)
	{
		/* the report over a period: its kinds, then from and to as ddMMyyyyHHmm */
		if (status != READY)
			return 207;
		if (count < 4 || strlen(field[2]) != 12 || strlen(field[3]) != 12)
			return 219;
		char to[16];
		snprintf(value, sizeof value, "%.4s%.2s%.2s%.4s", field[2] + 4, field[2] + 2, field[2], field[2] + 8);
		snprintf(to, sizeof to, "%.4s%.2s%.2s%.4s", field[3] + 4, field[3] + 2, field[3], field[3] + 8);
		return strcmp(value, to) > 0 ? 219 : 0;
	}
	if (strcmp(name, "exportJournal") == 0 || strcmp(name, "clearJournal") == 0)
	{
		if (id != 1 && id != 2)
			return 106;
		return status == READY ? 0 : 207;
	}
	return 406;
}

#ifdef EKASA
/* the port by name, "COM3" */
typedef const char *port_t;
static int port_number(const char *port)
{
	return port != NULL && strncmp(port, "COM", 3) == 0 ? atoi(port + 3) : 0;
}
#else
typedef int port_t;
#define port_number(port) (port)
#endif

int ConnectUSB(port_t port)
{
	if (port_number(port) <= 0)
	{
		last_com_error = -624;
		return 0;
	}
	return open_line();
}

int ConnectRS232(port_t port, int speed, unsigned char address)
{
	last_com_error = port_number(port) <= 0 ? -624 : speed < 1200 ? -203 : address < 2 ? -204 : 0;
	return last_com_error != 0 ? 0 : open_line();
}

int ConnectTCP(const char *address)
{
	int a, b, c, d, port;
	char rest;
	if (address == NULL || sscanf(address, "%d.%d.%d.%d:%d%c", &a, &b, &c, &d, &port, &rest) != 5 || port <= 0)
	{
		last_com_error = -205;
		return 0;
	}
	return open_line();
}

int Disconnect(int h)
{
	if (h == 0 || h != handle)
		return -202;
	handle = 0;
	has_response = 0;
	return 0;
}

int GetLastComError(int h)
{
	return last_com_error;
}

int SetConfigValue(int h, const char *name, const char *value)
{
	if (name == NULL || *name == '\0')
		return -107;
	if (value == NULL)
		return -108;
	int i;
	for (i = 0; i < config_count && strcmp(config_name[i], name) != 0; i++)
		;
	if (i == 16)
		return -103;
	if (i == config_count)
		snprintf(config_name[config_count++], sizeof config_name[0], "%s", name);
	snprintf(config_value[i], sizeof config_value[0], "%s", value);
	return 0;
}

int GetConfigValue(int h, const char *name, char *value, int size)
{
	if (name == NULL || *name == '\0')
		return -107;
	if (value == NULL)
		return -501;
	if (size <= 0)
		return -502;
	for (int i = 0; i < config_count; i++)
	{
		if (strcmp(config_name[i], name) == 0)
		{
			snprintf(value, (size_t)size, "%s", config_value[i]);
			return (int)strlen(value);
		}
	}
	return -103;
}

int SendCommand(int h, const char *name, const char *parameters)
{
	char text[2048];
	char *field[16];
	int count = 0;
	if (h == 0 || h != handle)
		return -202;
	has_response = 0;
	response[0] = '\0';
	snprintf(text, sizeof text, "%s", parameters != NULL ? parameters : "");
	if (text[0] != '\0')
	{
		char *cursor = text;
		field[count++] = cursor;
		while (count < 16 && (cursor = strchr(cursor, '\t')) != NULL)
		{
			*cursor++ = '\0';
			field[count++] = cursor;
		}
	}
	int result = saved(command(name != NULL ? name : "", field, count));
	has_response = result == 0;
	return result;
}

int GetLastCommandResponse(int h, char *buffer, int size)
{
	if (h == 0 || h != handle)
		return -202;
	if (buffer == NULL)
		return -501;
	if (size <= 0)
		return -502;
	if (!has_response)
		return -406;
	snprintf(buffer, (size_t)size, "%s", response);
	return (int)strlen(buffer);
}

int Abort(int h)
{
	return h != 0 && h == handle ? 0 : -202;
}

#ifdef EKASA
/* Operation 1 opens a sale receipt, 5 an invoice; kind 1 is the standard receipt. */
int BeginReceipt(int h, int operation, int kind, const char *text)
{
	if (h == 0 || h != handle)
		return -202;
	if ((operation != 1 && operation != 5) || kind != 1)
		return 106;
	return begin(operation == 1 ? DOC_SALE : DOC_INVOICE);
}
#else
int BeginSaleReceipt(int h, const char *text)
{
	return h == 0 || h != handle ? -202 : begin(DOC_SALE);
}

int BeginSimpleInvoice(int h, const char *text)
{
	return h == 0 || h != handle ? -202 : begin(DOC_INVOICE);
}
#endif

int EndFiscalReceipt(int h, unsigned char print)
{
	return h == 0 || h != handle ? -202 : end_document();
}

/* The line: its price is its amount (thousandths), added for kind 1, taken off for kind 3. */
#ifdef EKASA
int SaleItemNum(int h, int kind, const char *text, int price, int quantity, int vat, int adjust, int unit_price, const char *text1, const char *text2, const char *text3, const char *text4)
#else
int SaleItemNum(int h, int kind, const char *text, int price, int quantity, int vat, int unit_price, const char *info1, const char *info2, const char *info3)
#endif
{
	if (h == 0 || h != handle)
		return -202;
	if (status != SALE || (document != DOC_SALE && document != DOC_INVOICE) || document_paid > 0)
		return 207;
	if (kind != 1 && kind != 3)
		return 106;
	document_total += kind == 1 ? price : -(long long)price;
	document_lines++;
	return saved(0);
}

/* A discount (kind 1) on the line before it, by its amount. */
#ifdef EKASA
int ItemAdjustNum(int h, int kind, const char *text, int value, int vat, int adjust, const char *text1, const char *text2)
#else
int ItemAdjustNum(int h, int kind, const char *text, int value, int vat, const char *info1, const char *info2)
#endif
{
	if (h == 0 || h != handle)
		return -202;
	if (status != SALE || (document != DOC_SALE && document != DOC_INVOICE) || document_lines == 0 || document_paid > 0)
		return 207;
	if (kind != 1)
		return 106;
	document_total -= value;
	return saved(0);
}

/* A payment of value (thousandths); total is the receipt's total as the driver passes it. */
int PaymentNum(int h, int total, int value, const char *description, const char *text1, const char *text2)
{
	if (h == 0 || h != handle)
		return -202;
	if (status != SALE || (document != DOC_SALE && document != DOC_INVOICE) || document_lines == 0 || document_paid >= llabs(document_total))
		return 207;
	if (value < 0)
		return 214;
	document_paid += value;
	return saved(0);
}

int PrintRecMessage(int h, int kind, const char *text)
{
	if (h == 0 || h != handle)
		return -202;
	return status == SALE ? 0 : 207;
}

int BeginNonFiscal(int h)
{
	if (h == 0 || h != handle)
		return -202;
	if (status != READY)
		return 207;
	status = NON_FISCAL;
	return saved(0);
}

int EndNonFiscal(int h, int print)
{
	if (h == 0 || h != handle)
		return -202;
	if (status != NON_FISCAL)
		return 207;
	status = READY;
	return saved(0);
}

int PrintNormal(int h, const char *text)
{
	if (h == 0 || h != handle)
		return -202;
	return status == NON_FISCAL ? 0 : 207;
}
