/* Stand-in for the Posnet fiscal printer on its serial line (PosnetPrinter). Opens a
   pseudo-terminal pair and links its slave under the name given as the argument (COM<n> in the
   driver's working folder), as stubs/FT4000 does; a program opening it needs the modem lines of
   stubs/FT4000/modemlines.c. It takes frames of the Posnet protocol: STX, the command's name,
   each parameter ending in TAB, '#', the CRC16-CCITT (polynomial 0x1021, from 0) of what lies
   between STX and '#' in four hex digits, ETX. It keeps the drawer's cash, the documents of the
   day (since the last daily report), the day's sales (count and total), the daily reports
   (closures), the shift and period reports, and the open transaction (a sale) with its lines,
   their value less the discounts and the payments; amounts are in hundredths:
     cashin kw<amount>        cash into the drawer, a document of the day
     cashout kw<amount>       cash out of the drawer, a document of the day
     dailyrep                 daily report, closes the day; error 382 on a day without documents
     shiftrep                 shift report
     periodicrepdate ...      period report
     sdev                     device status: ds1 while the day holds documents, ds0 after dailyrep
     trinit                   opens a transaction
     trline wa<value> ...     a line of its value (name na, rate vt, unit price pr, quantity il)
     trdiscntbill rd<0|1> rw<amount> ...
                              a discount (rd0) or surcharge (rd1) on the value so far
     trpayment ty<type> wa<amount> ...
                              a payment; type 0 is cash, which goes to the drawer less the change
     trend to<total>          ends the transaction, a document and a sale of the day; the total
                              must be the lines' value and the payments must cover it (else 352)
   While a transaction is open the other commands (but sdev) are refused, as are its commands
   out of order (a line or discount after a payment, a payment before a line, any of them
   without a transaction): error 351. The transaction's codes 351 and 352 are the stand-in's own.
   It answers each frame with one of the same form: the command's name (and ds for sdev), or ERR
   with cm<command> and cd<error>: 1 for an unknown command, 5 for a wrong CRC, 382, 351 and 352
   as above. Before answering it writes its state to stdout: "drawer=<cash> documents=<of the day>
   closures=<n> shift=<n> period=<n> sales=<n>/<total> open=<0|1> lines=<n> value=<lines less
   discounts> paid=<payments>", the last four of the open or last transaction. */
#define _XOPEN_SOURCE 600
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* The value of a parameter: each one starts with its two-letter name and ends in TAB. */
static long parameter(const char *parameters, const char *name)
{
	for (; *parameters; parameters += strcspn(parameters, "\t"), parameters += *parameters == '\t')
		if (!strncmp(parameters, name, 2)) return atol(parameters + 2);
	return 0;
}

static unsigned crc16(const char *text, size_t length)
{
	unsigned crc = 0;
	while (length--)
	{
		crc ^= (unsigned char)*text++ << 8;
		for (int bit = 0; bit < 8; bit++) crc = (crc & 0x8000 ? crc << 1 ^ 0x1021 : crc << 1) & 0xFFFF;
	}
	return crc;
}

int main(int argc, char **argv)
{
	int master, slave, length = 0, documents = 0, closures = 0, shifts = 0, periods = 0, sales = 0, error;
	int transaction = 0, lines = 0, payments = 0, ofTransaction;
	long drawer = 0, sum, salesTotal = 0, value = 0, paid = 0, cash = 0;
	char body[256], reply[300], frame[320], *hash, *parameters, *amount;
	const char *data;
	unsigned char byte;
	if (argc != 2) { fprintf(stderr, "usage: posnet <link>\n"); return 2; }
	master = posix_openpt(O_RDWR | O_NOCTTY);
	if (master < 0 || grantpt(master) || unlockpt(master)) { perror("pty"); return 1; }
	/* The stand-in holds the slave open too, so the line stays up between the driver's opens. */
	slave = open(ptsname(master), O_RDWR | O_NOCTTY);
	unlink(argv[1]);
	if (slave < 0 || symlink(ptsname(master), argv[1])) { perror("link"); return 1; }
	printf("ready %s\n", ptsname(master));
	fflush(stdout);
	while (read(master, &byte, 1) == 1)
	{
		if (byte == 2) { length = 0; continue; }
		if (byte != 3) { if (length < (int)sizeof body - 1) body[length++] = byte; continue; }
		body[length] = 0;
		hash = strrchr(body, '#');
		error = !hash || strtoul(hash + 1, NULL, 16) != crc16(body, hash - body) ? 5 : 0;
		if (hash) *hash = 0;
		parameters = body + strcspn(body, "\t");
		if (*parameters) *parameters++ = 0;
		amount = strstr(parameters, "kw");
		sum = amount ? atol(amount + 2) : 0;
		data = "";
		ofTransaction = !strncmp(body, "tr", 2) && strcmp(body, "trinit");
		if (error) ;
		else if (transaction ? !ofTransaction && strcmp(body, "sdev") : ofTransaction) error = 351;
		else if (!strcmp(body, "trinit")) { transaction = 1; lines = payments = 0; value = paid = cash = 0; }
		else if (!strcmp(body, "trline")) { if (payments) error = 351; else { lines++; value += parameter(parameters, "wa"); } }
		else if (!strcmp(body, "trdiscntbill"))
		{
			if (!lines || payments) error = 351;
			else value += parameter(parameters, "rd") ? parameter(parameters, "rw") : -parameter(parameters, "rw");
		}
		else if (!strcmp(body, "trpayment"))
		{
			if (!lines) error = 351;
			else { payments++; paid += parameter(parameters, "wa"); if (!parameter(parameters, "ty")) cash += parameter(parameters, "wa"); }
		}
		else if (!strcmp(body, "trend"))
		{
			if (parameter(parameters, "to") != value || paid < value) error = 352;
			else { transaction = 0; documents++; sales++; salesTotal += value; drawer += cash - (paid - value); }
		}
		else if (!strcmp(body, "cashin")) { drawer += sum; documents++; }
		else if (!strcmp(body, "cashout")) { drawer -= sum; documents++; }
		else if (!strcmp(body, "dailyrep")) { if (documents) { documents = 0; sales = 0; salesTotal = 0; closures++; } else error = 382; }
		else if (!strcmp(body, "shiftrep")) shifts++;
		else if (!strcmp(body, "periodicrepdate")) periods++;
		else if (!strcmp(body, "sdev")) data = documents ? "ds1\t" : "ds0\t";
		else error = 1;
		printf("drawer=%.2f documents=%d closures=%d shift=%d period=%d sales=%d/%.2f open=%d lines=%d value=%.2f paid=%.2f\n", drawer / 100.0,
			documents, closures, shifts, periods, sales, salesTotal / 100.0, transaction, lines, value / 100.0, paid / 100.0);
		fflush(stdout);
		if (error) snprintf(reply, sizeof reply, "ERR\tcm%s\tcd%d\t", body, error);
		else snprintf(reply, sizeof reply, "%s\t%s", body, data);
		length = snprintf(frame, sizeof frame, "\2%s#%04x\3", reply, crc16(reply, strlen(reply)));
		if (write(master, frame, length) != length) break;
		length = 0;
	}
	unlink(argv[1]);
	return 0;
}
