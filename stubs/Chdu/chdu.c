/* Stand-in for the CHDU, the eKasa fiscal memory on its serial line (PrireTia.CHDU.ChduDriver).
   Usage: chdu <link> <data file>. Opens a pseudo-terminal pair and links its slave under <link>
   (the driver's PortName). The data file holds the device: lines "serial <s>", "fiscal <id>",
   "version <firmware version>" (1.0 when not given), "baud <rate>", "printer <rate> <check 0|1>",
   "record <hex>" (the last stamp it took) and one "block <type> <number> <flags> <hex>" per
   block; it is read at the start and rewritten after each change. Commands and answers are text
   lines ending with a space and the sum of their bytes modulo 256 in two hex digits:
     INFO                          -> OK <serial> <fiscal id> <used blocks> <version>
     READ <id>                     -> OK <type> <number> <flags> <hex>
     WRITE <type> <number> <flags> <hex> -> OK <id>   (flag 1: the message's stamp, kept as record)
     RECORD                        -> OK <hex>
     BAUD <rate>, PBAUD <rate>, PCHECK <0|1> -> OK
   "-" is no data. Refusals: ERR 4033 bad checksum, 4005 unknown or malformed command, 4018 block
   that does not exist, 4007 bad data, 4006 data over a block, 4011 a block that does not continue
   its message. After each command it prints its state to stdout: "used=<n> baud=<rate>
   printer=<rate>/<check> <OK or ERR code>". */
#define _DEFAULT_SOURCE
#define _XOPEN_SOURCE 600
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

#define BLOCK_SIZE 512
#define LINE_SIZE 4096

typedef struct { int type, number, flags; char *hex; } Block;

static char serial[64] = "", fiscal[64] = "", version[64] = "1.0", *record;
static Block *blocks;
static long used, capacity;
static long baud = 115200, printerBaud = 0;
static int printerCheck = 0;
static const char *dataFile;

static char *copy(const char *text) { char *result = malloc(strlen(text) + 1); strcpy(result, text); return result; }

static void addBlock(int type, int number, int flags, const char *hex)
{
	if (used == capacity) blocks = realloc(blocks, (capacity = capacity ? capacity * 2 : 64) * sizeof(Block));
	blocks[used].type = type; blocks[used].number = number; blocks[used].flags = flags;
	blocks[used++].hex = copy(hex);
}

static int load(void)
{
	static char line[LINE_SIZE];
	int type, number, flags;
	char hex[LINE_SIZE];
	FILE *file = fopen(dataFile, "r");
	if (!file) return -1;
	while (fgets(line, sizeof line, file))
	{
		if (sscanf(line, "block %d %d %d %4095s", &type, &number, &flags, hex) == 4) addBlock(type, number, flags, hex);
		else if (sscanf(line, "record %4095s", hex) == 1) record = copy(hex);
		else if (sscanf(line, "printer %ld %d", &printerBaud, &printerCheck) == 2) continue;
		else if (sscanf(line, "serial %63s", serial) == 1 || sscanf(line, "fiscal %63s", fiscal) == 1 || sscanf(line, "version %63s", version) == 1 || sscanf(line, "baud %ld", &baud) == 1) continue;
	}
	fclose(file);
	if (!record) record = copy("-");
	return serial[0] && fiscal[0] ? 0 : -1;
}

static void save(void)
{
	char temp[4096];
	long i;
	FILE *file;
	snprintf(temp, sizeof temp, "%s.new", dataFile);
	if (!(file = fopen(temp, "w"))) { perror(temp); return; }
	fprintf(file, "serial %s\nfiscal %s\nversion %s\nbaud %ld\nprinter %ld %d\nrecord %s\n", serial, fiscal, version, baud, printerBaud, printerCheck, record);
	for (i = 0; i < used; i++) fprintf(file, "block %d %d %d %s\n", blocks[i].type, blocks[i].number, blocks[i].flags, blocks[i].hex);
	fclose(file);
	rename(temp, dataFile);
}

static int sum(const char *text, size_t length)
{
	int result = 0;
	while (length--) result += (unsigned char)*text++;
	return result & 0xFF;
}

/* Data in hex, or "-": its length in bytes, or -1 when it is not hex. */
static long dataLength(const char *hex)
{
	if (!strcmp(hex, "-")) return 0;
	if (strlen(hex) % 2 || strspn(hex, "0123456789abcdefABCDEF") != strlen(hex)) return -1;
	return (long)strlen(hex) / 2;
}

static void execute(char *command, char *answer, size_t size)
{
	static char hex[LINE_SIZE];
	char extra;
	long id, rate, length;
	int type, number, flags, check;
	if (!strcmp(command, "INFO")) snprintf(answer, size, "OK %s %s %ld %s", serial, fiscal, used, version);
	else if (!strcmp(command, "RECORD")) snprintf(answer, size, "OK %s", record);
	else if (sscanf(command, "READ %ld %c", &id, &extra) == 1)
	{
		if (id < 0 || id >= used) snprintf(answer, size, "ERR 4018");
		else snprintf(answer, size, "OK %d %d %d %s", blocks[id].type, blocks[id].number, blocks[id].flags, blocks[id].hex);
	}
	else if (sscanf(command, "WRITE %d %d %d %4095s %c", &type, &number, &flags, hex, &extra) == 4)
	{
		length = dataLength(hex);
		if (length < 0 || type < 0 || flags < 0 || flags > 3) snprintf(answer, size, "ERR 4007");
		else if (length > BLOCK_SIZE) snprintf(answer, size, "ERR 4006");
		/* A block starts a message (number 1) or continues the unfinished one before it. */
		else if (number != 1 && (used == 0 || blocks[used - 1].flags & 1 || blocks[used - 1].type != type || blocks[used - 1].number != number - 1))
			snprintf(answer, size, "ERR 4011");
		else
		{
			addBlock(type, number, flags, hex);
			if (flags & 1) { free(record); record = copy(hex); }
			save();
			snprintf(answer, size, "OK %ld", used - 1);
		}
	}
	else if (sscanf(command, "BAUD %ld %c", &rate, &extra) == 1 && rate > 0) { baud = rate; save(); snprintf(answer, size, "OK"); }
	else if (sscanf(command, "PBAUD %ld %c", &rate, &extra) == 1 && rate > 0) { printerBaud = rate; save(); snprintf(answer, size, "OK"); }
	else if (sscanf(command, "PCHECK %d %c", &check, &extra) == 1 && (check == 0 || check == 1)) { printerCheck = check; save(); snprintf(answer, size, "OK"); }
	else snprintf(answer, size, "ERR 4005");
}

int main(int argc, char **argv)
{
	int master, slave;
	struct termios raw;
	static char line[LINE_SIZE + 8], answer[LINE_SIZE + 8];
	size_t length = 0;
	char byte, *space;
	if (argc != 3) { fprintf(stderr, "usage: chdu <link> <data file>\n"); return 2; }
	dataFile = argv[2];
	if (load()) { fprintf(stderr, "chdu: %s must hold a serial and a fiscal line\n", dataFile); return 2; }
	master = posix_openpt(O_RDWR | O_NOCTTY);
	if (master < 0 || grantpt(master) || unlockpt(master)) { perror("pty"); return 1; }
	/* The stand-in holds the slave open too, so the line stays up between the driver's opens. */
	slave = open(ptsname(master), O_RDWR | O_NOCTTY);
	if (slave < 0 || tcgetattr(slave, &raw)) { perror("slave"); return 1; }
	cfmakeraw(&raw);
	tcsetattr(slave, TCSANOW, &raw);
	unlink(argv[1]);
	if (symlink(ptsname(master), argv[1])) { perror("link"); return 1; }
	printf("ready %s\n", ptsname(master));
	fflush(stdout);
	while (read(master, &byte, 1) == 1)
	{
		if (byte != '\n')
		{
			if (length < LINE_SIZE) line[length++] = byte;
			continue;
		}
		line[length] = 0;
		if (length && line[length - 1] == '\r') line[--length] = 0;
		space = strrchr(line, ' ');
		if (length >= LINE_SIZE || !space) snprintf(answer, sizeof answer, "ERR 4005");
		else if (strlen(space + 1) != 2 || strtol(space + 1, NULL, 16) != sum(line, space - line)) snprintf(answer, sizeof answer, "ERR 4033");
		else
		{
			*space = 0;
			execute(line, answer, sizeof answer - 4);
		}
		printf("used=%ld baud=%ld printer=%ld/%d %.8s\n", used, baud, printerBaud, printerCheck, strncmp(answer, "ERR", 3) ? "OK" : answer);
		length = strlen(answer);
		length += snprintf(answer + length, 5, " %02x\n", sum(answer, length));
		if (write(master, answer, length) != (ssize_t)length) break;
		fflush(stdout);
		length = 0;
	}
	unlink(argv[1]);
	return 0;
}
