/* Stand-in for the FT4000 fiscal printer on its serial line (FiscalPrinterConnection).
   Opens a pseudo-terminal pair and links its slave under the name given as the argument (the
   name the driver opens, COM<n>, in the driver's working folder). It takes the printer's bytes:
   ESC 'x' prints an X report, ESC 'd' a Z report (daily closure). After each command it writes
   its state to stdout: "x=<X reports> z=<Z reports, the closure count>". It never answers on the
   line, as the driver reads nothing back. */
#define _XOPEN_SOURCE 600
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

int main(int argc, char **argv)
{
	int master, slave, escape = 0, xReports = 0, zReports = 0;
	unsigned char byte;
	if (argc != 2) { fprintf(stderr, "usage: ft4000 <link>\n"); return 2; }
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
		if (escape && (byte == 'x' || byte == 'd'))
		{
			if (byte == 'x') xReports++; else zReports++;
			printf("x=%d z=%d\n", xReports, zReports);
			fflush(stdout);
		}
		escape = byte == 27;
	}
	unlink(argv[1]);
	return 0;
}
