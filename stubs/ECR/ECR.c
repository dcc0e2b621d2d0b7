/* Stand-in for ECR.dll, the Euro cash registers' native library, as the driver EcrDriver
 * (FiscalBatchProcessing/src/FiscalPrinter/EcrDriver*.cs) calls it. It plays one register in the
 * process. A message is a list of header names (ECR_HeadAdd, ';' separated) and a list of values
 * (ECR_DataAdd); ECR_Send carries out the record the values make, ECR_Action an action, and
 * ECR_Receive fills the values for the current headers from the next row of the last action's
 * answer. It keeps the configuration (ECR_ConfigSet), the open receipt (its lines and payments
 * counted, its total of lines less discounts and what is paid), the day's sales, cash-ins and
 * cash-outs, the cash in the drawer, the receipt and closure counters and the last error. Calls
 * that report success return 1 (ECR_Action, ECR_Send, ECR_Receive, ECR_ActionCorrect,
 * ECR_TypeGet) or 0 (ECR_Open, ECR_OpenCorrect, ECR_Close); a refused call returns 0 and leaves a
 * positive code in ECR_ErrorCode and its text in ECR_ErrorText (index -1: the last error). The
 * register lives in ECR.state in the working folder, read by ECR_Open and written after each
 * change; without the file the register is new. Built to ECR.dll by the BuildNativeStubs target.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum error { E_OK, E_CONFIG, E_TYPE, E_ACTION, E_NODATA, E_OPEN, E_NORECEIPT, E_RECORD, E_CASH, E_ORDER };

static const char *texts[] = {
	"OK", "The port or the register type is not configured.", "Unknown register type.",
	"The register does not support the action.", "No data to receive.", "A receipt is open.",
	"No receipt is open.", "Unknown record.", "Not enough cash in the drawer.", "The record is out of order."
};

/* The one register type the stand-in plays, and the actions it supports. */
static const char *types[] = { "ECR stand-in" };
static const char *actions[] = { "INFO", "FISCAL_INFO", "FM_HEADER", "DAILY", "Online" };

#define MAX 32
static char config[MAX][2][64];
static char heads[MAX][64], data[MAX][256];
static int head_count, data_count, config_count;
static int last_error;
static int receipt_open, lines, payments;
static double total, paid, day_sales, day_cash_in, day_cash_out, drawer;
static double report_sales, report_cash_in, report_cash_out;
static int receipts, closures;
static char answer[32];
static int rows;

/* The register's state as the file holds it: these variables in this order, as they are in memory. */
#define KEPT(variable) { &variable, sizeof variable }
static const struct { void *at; size_t size; } kept[] = {
	KEPT(receipt_open), KEPT(lines), KEPT(payments), KEPT(total), KEPT(paid), KEPT(day_sales), KEPT(day_cash_in),
	KEPT(day_cash_out), KEPT(drawer), KEPT(report_sales), KEPT(report_cash_in), KEPT(report_cash_out), KEPT(receipts),
	KEPT(closures),
};

static void load(void)
{
	FILE *file = fopen("ECR.state", "rb");
	size_t i;
	for (i = 0; i < sizeof kept / sizeof kept[0]; i++)
		if (file == NULL || fread(kept[i].at, kept[i].size, 1, file) != 1)
			memset(kept[i].at, 0, kept[i].size);
	if (file != NULL)
		fclose(file);
}

static int fail(int error)
{
	last_error = error;
	return 0;
}

static int done(int result)
{
	last_error = E_OK;
	return result;
}

/* Writes the state after a change; reports success. */
static int saved(void)
{
	FILE *file = fopen("ECR.state", "wb");
	size_t i;
	if (file != NULL)
	{
		for (i = 0; i < sizeof kept / sizeof kept[0]; i++)
			fwrite(kept[i].at, kept[i].size, 1, file);
		fclose(file);
	}
	return done(1);
}

static const char *config_get(const char *name)
{
	int i;
	for (i = 0; i < config_count; i++)
		if (strcmp(config[i][0], name) == 0)
			return config[i][1];
	return "";
}

int ECR_ConfigSet(const char *sName, const char *sValue)
{
	int i;
	for (i = 0; i < config_count && strcmp(config[i][0], sName) != 0; i++)
		;
	if (i == MAX)
		return fail(E_CONFIG);
	if (i == config_count)
		config_count++;
	snprintf(config[i][0], sizeof config[i][0], "%s", sName);
	snprintf(config[i][1], sizeof config[i][1], "%s", sValue);
	return done(1);
}

int ECR_TypeCount(void)
{
	return (int)(sizeof types / sizeof types[0]);
}

int ECR_TypeGet(int iWhat, char *vVariable, int iLen)
{
	if (iWhat < 0 || iWhat >= ECR_TypeCount())
	{
		snprintf(vVariable, (size_t)iLen, "%s", "");
		return fail(E_TYPE);
	}
	snprintf(vVariable, (size_t)iLen, "%s", types[iWhat]);
	return done(1);
}

/* A type code is the index of a type, as text. */
static int known_type(const char *sEcrType)
{
	char *end;
	long index = strtol(sEcrType, &end, 10);
	return *sEcrType != '\0' && *end == '\0' && index >= 0 && index < ECR_TypeCount();
}

static int supported(const char *sAction)
{
	size_t i;
	for (i = 0; i < sizeof actions / sizeof actions[0]; i++)
		if (strcmp(actions[i], sAction) == 0)
			return 1;
	return 0;
}

int ECR_ActionCorrect(const char *sEcrType, const char *sAction)
{
	return known_type(sEcrType) && supported(sAction);
}

/* Opening needs a port and the register's own type in the configuration. */
int ECR_Open(void)
{
	if (strncmp(config_get("COM_Port"), "COM", 3) != 0 || strcmp(config_get("ECR_Type"), types[0]) != 0)
		return fail(E_CONFIG);
	load();
	return done(0);
}

int ECR_OpenCorrect(const char *sEcrType, const char *sMode)
{
	if (!known_type(sEcrType) || strcmp(config_get("ECR_Type"), types[atoi(sEcrType)]) != 0)
		return fail(E_TYPE);
	return ECR_Open();
}

int ECR_Close(void)
{
	return done(0);
}

void ECR_HeadRemoveAll(void)
{
	head_count = data_count = 0;
}

void ECR_HeadAdd(const char *sHeadName)
{
	char list[1024], *name, *rest;
	snprintf(list, sizeof list, "%s", sHeadName);
	for (name = strtok_r(list, ";", &rest); name != NULL && head_count < MAX; name = strtok_r(NULL, ";", &rest))
		snprintf(heads[head_count++], sizeof heads[0], "%s", name);
	data_count = 0;
}

void ECR_DataAdd(const char *sData)
{
	if (data_count < MAX)
		snprintf(data[data_count++], sizeof data[0], "%s", sData);
}

void ECR_DataGet(int iDataIndex, char *sData, int iLenData)
{
	snprintf(sData, (size_t)iLenData, "%s", iDataIndex >= 0 && iDataIndex < data_count ? data[iDataIndex] : "");
}

int ECR_DataCount(void)
{
	return data_count;
}

/* The value of a sent field, by its header name; 0 when it is absent. */
static double field(const char *name)
{
	int i;
	for (i = 0; i < head_count && i < data_count; i++)
		if (strcmp(heads[i], name) == 0)
			return atof(data[i]);
	return 0;
}

/* Records: 1/2 sale/return item (Price x Number), 14 invoice line (PLU_id 1 returns), 7
 * adjustment (PLU_id 1 takes Number off, 0 adds it), 5 payment, which closes the receipt once
 * the payments cover its total; Cash_In / Cash_Out move cash into or out of the drawer. A receipt
 * takes its lines and adjustments before its payments, and an adjustment or a payment after a
 * line. */
int ECR_Send(void)
{
	int type;
	double amount;
	if (head_count > 0 && data_count > 0 && (strcmp(heads[0], "Cash_In") == 0 || strcmp(heads[0], "Cash_Out") == 0))
	{
		amount = atof(data[0]);
		if (receipt_open)
			return fail(E_OPEN);
		if (strcmp(heads[0], "Cash_Out") == 0)
		{
			if (amount > drawer + 0.0005)
				return fail(E_CASH);
			day_cash_out += amount;
			drawer -= amount;
		}
		else
		{
			day_cash_in += amount;
			drawer += amount;
		}
		receipts++;
		return saved();
	}
	if (head_count == 0 || strcmp(heads[0], "Type") != 0 || data_count != head_count)
		return fail(E_RECORD);
	if (!receipt_open)
		return fail(E_NORECEIPT);
	type = atoi(data[0]);
	if ((type == 5 || type == 7) && lines == 0)
		return fail(E_ORDER);
	if (type != 5 && payments > 0)
		return fail(E_ORDER);
	switch (type)
	{
	case 1:
	case 2:
		amount = field("Price") * field("Number");
		total += type == 1 ? amount : -amount;
		lines++;
		break;
	case 14:
		total += field("PLU_id") == 1 ? -field("Price") : field("Price");
		lines++;
		break;
	case 7:
		total += field("PLU_id") == 1 ? -field("Number") : field("Number");
		break;
	case 5:
		paid += field("Price");
		payments++;
		if (paid + 0.0005 >= (total < 0 ? -total : total))
		{
			day_sales += total;
			drawer += total;
			receipts++;
			receipt_open = 0;
		}
		break;
	default:
		return fail(E_RECORD);
	}
	return saved();
}

/* INFO, FISCAL_INFO and FM_HEADER answer one row; DAILY prints the day's report (iMode 1 is the
 * Z report: it counts the closure and starts a new day) and answers it in two rows, as the
 * driver reads it; Online opens a receipt. */
int ECR_Action(const char *sAction, int iMode)
{
	if (!supported(sAction))
		return fail(E_ACTION);
	if (receipt_open && (strcmp(sAction, "DAILY") == 0 || strcmp(sAction, "Online") == 0))
		return fail(E_OPEN);
	snprintf(answer, sizeof answer, "%s", sAction);
	rows = 1;
	if (strcmp(sAction, "Online") == 0)
	{
		receipt_open = 1;
		lines = payments = 0;
		total = paid = 0;
		rows = 0;
	}
	if (strcmp(sAction, "DAILY") == 0)
	{
		report_sales = day_sales, report_cash_in = day_cash_in, report_cash_out = day_cash_out;
		if (iMode == 1)
		{
			closures++;
			day_sales = day_cash_in = day_cash_out = 0;
		}
		rows = 2;
	}
	return saved();
}

/* The register's answer for one field: its own identity (firmware, serial number, highest tax
 * id), the configured protocol, its counters, the day's totals (the report's, after DAILY) and
 * the cash in the drawer. */
static void answer_field(const char *name, char *value, size_t size)
{
	int report = strcmp(answer, "DAILY") == 0;
	if (strcmp(name, "ECR_Firmware") == 0)
		snprintf(value, size, "1.0");
	else if (strcmp(name, "Communication_Protocol") == 0)
		snprintf(value, size, "%s", config_get("Protocol"));
	else if (strcmp(name, "TAX_Max") == 0)
		snprintf(value, size, "4");
	else if (strcmp(name, "SERNUM") == 0)
		snprintf(value, size, "ECR-0001");
	else if (strcmp(name, "last_z_rep_num") == 0)
		snprintf(value, size, "%d", closures);
	else if (strcmp(name, "current_rcp_num") == 0)
		snprintf(value, size, "%d", receipts);
	else if (strcmp(name, "Sales") == 0)
		snprintf(value, size, "%.2f", report ? report_sales : day_sales);
	else if (strcmp(name, "Cash_In") == 0)
		snprintf(value, size, "%.2f", report ? report_cash_in : day_cash_in);
	else if (strcmp(name, "Cash_Out") == 0)
		snprintf(value, size, "%.2f", report ? report_cash_out : day_cash_out);
	else if (strcmp(name, "Cash") == 0)
		snprintf(value, size, "%.2f", drawer);
	else
		snprintf(value, size, "%s", "");
}

int ECR_Receive(void)
{
	int i;
	if (rows == 0)
		return fail(E_NODATA);
	rows--;
	for (i = 0; i < head_count; i++)
		answer_field(heads[i], data[i], sizeof data[0]);
	data_count = head_count;
	return done(1);
}

int ECR_ErrorCode(void)
{
	return last_error;
}

void ECR_ErrorText(char *vVariable, int iLenVariable, int iErrIndex)
{
	int code = iErrIndex == -1 ? last_error : iErrIndex;
	snprintf(vVariable, (size_t)iLenVariable, "%s", code >= 0 && code <= E_ORDER ? texts[code] : "Unknown error.");
}
