/* Stand-in for the FiskalPRO eKasa device that the driver FiscalPrinterDriver (FiskalPRO_eKasa)
   reaches over TCP. Listens on 127.0.0.1 (port given as the argument, 0 = any free one) and prints
   "ready <port>". Frames are the driver's: 01 01 lenHi lenLo, the command text, and a checksum
   byte (the sum of the text's bytes); replies are lenHi lenLo, the data and the checksum of the
   data. A one-byte reply is a status: 6 OK, 4 a broken frame, 12 a command out of order or
   unknown, 14 a second Z report on the same day, 15 a receipt's total that is not its lines less
   its discounts or that its payments don't cover, 36 a receipt closed without its total. It keeps
   the open document (type, UID, lines, discounts, total, payments), the documents, the day's sales
   and returns, the cash in and out of the drawer and the closures, answers the queries from them
   and prints its state after each command. A receipt (type 0 a sale, 2 a return) takes lines
   (FITEMZ: price, unit price, name, ..., item type in the 7th field), each booked with its price,
   negative for the returned kinds V and VO; discounts on them (FIDISA amount, FIDIST text, FIDISV
   VAT), subtracted; then its total (FTOTA) and the payments (FPAYR name, FPAYI index, FPAYA
   amount). */
#include <arpa/inet.h>
#include <math.h>
#include <netinet/in.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

static int openType = -1, lines, totalled, documents, dayDocuments, closures, xReports, inCount, outCount, sales, returns;
static double total, paid, inTotal, outTotal, salesTotal, returnsTotal;
static char uid[64], lastUid[64], lastZ[9] = "", started[9];

static unsigned char checksum(const unsigned char *data, int length)
{
	unsigned char sum = 0;
	while (length-- > 0) sum += *data++;
	return sum;
}

static int readAll(int socket, unsigned char *data, int length)
{
	int got;
	for (; length > 0; data += got, length -= got)
		if ((got = read(socket, data, length)) <= 0) return 0;
	return 1;
}

static void reply(int socket, const char *data, int length)
{
	unsigned char frame[4096];
	frame[0] = length / 256;
	frame[1] = length % 256;
	memcpy(frame + 2, data, length);
	frame[2 + length] = checksum(frame + 2, length);
	write(socket, frame, length + 3);
}

static void today(char *date)
{
	time_t now = time(NULL);
	strftime(date, 9, "%Y%m%d", localtime(&now));
}

/* Answers one command into answer; returns its length. */
static int answer(const char *command, char *answer)
{
	char date[9];
	int status = 12, receipt = openType == 0 || openType == 2;
	today(date);
#define IS(name) (strncmp(command, name, strlen(name)) == 0)
	if (IS("FRMODEINFO")) return sprintf(answer, "FP");
	if (IS("FRSTAT")) return sprintf(answer, "0\n%d\n1\n0", openType >= 0);
	if (IS("FTEKASASTATE")) return sprintf(answer, "0\\0\\0\\0\\0\\0");
	if (IS("FRDEVINFO"))
		return sprintf(answer, "FP;SK0000000000;%d;%d;0;0;0;0;0;%s;%s;0;%d", closures, documents, started, lastZ[0] ? lastZ : started, dayDocuments == 0);
	if (IS("FRINFO")) return sprintf(answer, "FiskalPRO\n\n\n\n\n\n20.00\n10.00\n0.00\n0.00\n0.00\n\nSK0000000000");
	if (IS("FRPAYINFO") && atoi(command + 9) >= 1 && atoi(command + 9) <= 10)
		return atoi(command + 9) == 1 ? sprintf(answer, "Hotovost\n") : sprintf(answer, "Platidlo %d\n", atoi(command + 9));
	if (IS("FRMONEYIO")) return sprintf(answer, "%d;%.2f;%d;%.2f", inCount, inTotal, outCount, outTotal);
	if (IS("FRRTC"))
	{
		time_t now = time(NULL);
		return (int)strftime(answer, 16, "%Y%m%d%H%M%S\006", localtime(&now));
	}
	if (IS("FTDOCINFO") && documents > 0)
		return sprintf(answer, "0\n0\n0\n%d\nOKP-%08d\n%s", documents, documents, lastUid);
	if (IS("FTUID") && openType < 0) { sprintf(uid, "%.63s", command + 5); status = 6; }
	else if (IS("FTOPEN") && openType < 0) { openType = atoi(command + 6); lines = 0; totalled = 0; total = 0; paid = 0; status = 6; }
	else if (IS("FTEXT") && openType >= 0) status = 6;
	else if (IS("FITEMZ") && receipt && !totalled)
	{
		const char *type = command;
		for (int field = 0; field < 6 && type; field++) if ((type = strchr(type, '\\'))) type++;
		double price = atof(command + 6);
		total += type && (strncmp(type, "V\\", 2) == 0 || strncmp(type, "VO\\", 3) == 0) ? -fabs(price) : price;
		lines++;
		status = 6;
	}
	else if (IS("FIDIS") && receipt && lines > 0 && !totalled) { if (IS("FIDISA")) total -= atof(command + 6); status = 6; }
	else if (IS("FTOTA") && openType >= 0)
	{
		status = receipt && fabs(atof(command + 5) - total) > 0.005 ? 15 : 6;
		if (status == 6) { total = atof(command + 5); totalled = 1; }
	}
	else if (IS("FPAY") && receipt && totalled) { if (IS("FPAYA")) paid += atof(command + 5); status = 6; }
	else if (IS("FTCLOSE") && receipt && !totalled) status = 36;
	else if (IS("FTCLOSE") && receipt && paid < fabs(total) - 0.005) status = 15;
	else if (IS("FTCLOSE") && openType >= 0)
	{
		if (openType == 20) { inCount++; inTotal += total; }
		if (openType == 21) { outCount++; outTotal += total; }
		if (openType == 0) { sales++; salesTotal += total; }
		if (openType == 2) { returns++; returnsTotal += total; }
		documents++;
		dayDocuments++;
		strcpy(lastUid, uid);
		openType = -1;
		status = 6;
	}
	else if (IS("FZREP") && openType < 0)
	{
		status = strcmp(lastZ, date) == 0 ? 14 : 6;
		if (status == 6) { closures++; dayDocuments = 0; sales = returns = 0; salesTotal = returnsTotal = 0; strcpy(lastZ, date); }
	}
	else if ((IS("FXREPF") || IS("FXREPT")) && openType < 0) { if (strlen(command) == 6) xReports++; status = 6; }
	answer[0] = (char)status;
	return 1;
}

int main(int argc, char **argv)
{
	struct sockaddr_in address = { 0 };
	socklen_t size = sizeof address;
	int server = socket(AF_INET, SOCK_STREAM, 0), client, one = 1;
	address.sin_family = AF_INET;
	address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	address.sin_port = htons(argc > 1 ? atoi(argv[1]) : 0);
	setsockopt(server, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
	if (bind(server, (struct sockaddr *)&address, sizeof address) || listen(server, 1)) { perror("listen"); return 1; }
	getsockname(server, (struct sockaddr *)&address, &size);
	today(started);
	printf("ready %d\n", ntohs(address.sin_port));
	fflush(stdout);
	while ((client = accept(server, NULL, NULL)) >= 0)
	{
		unsigned char header[4], sum;
		char command[4096], data[4096];
		int length;
		while (readAll(client, header, 4))
		{
			length = header[2] * 256 + header[3];
			if (length >= (int)sizeof command || !readAll(client, (unsigned char *)command, length) || !readAll(client, &sum, 1)) break;
			command[length] = 0;
			if (header[0] != 1 || header[1] != 1 || sum != checksum((unsigned char *)command, length)) { data[0] = 4; length = 1; }
			else length = answer(command, data);
			printf("%s -> %d; lines=%d total=%.2f paid=%.2f sales=%d/%.2f returns=%d/%.2f open=%d documents=%d closures=%d x=%d in=%d/%.2f out=%d/%.2f\n",
				command, length == 1 ? data[0] : 0, lines, total, paid, sales, salesTotal, returns, returnsTotal,
				openType, documents, closures, xReports, inCount, inTotal, outCount, outTotal);
			fflush(stdout);
			reply(client, data, length);
		}
		close(client);
	}
	return 0;
}
