/* Stand-in for the modem lines (DTR, RTS, ...) of the FT4000's serial line, which the
   pseudo-terminal of stubs/FT4000/ft4000.c lacks. Mono's SerialPort.Open sets DTR and RTS with
   TIOCMGET/TIOCMSET and lets only EINVAL pass, while this kernel answers a pty with ENOTTY; so the
   tests run with this library preloaded (LD_PRELOAD, set by the tests project's run settings). For
   a line that has no modem lines it keeps them per descriptor; every other ioctl goes through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*next)(int, unsigned long, ...);
	va_list arguments;
	int *bits, result;
	if (!next) next = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	va_start(arguments, request);
	bits = va_arg(arguments, int *);
	va_end(arguments);
	result = next(fd, request, bits);
	if (result != -1 || errno != ENOTTY || fd < 0 || fd >= 1024) return result;
	switch (request)
	{
	case TIOCMGET: *bits = lines[fd]; return 0;
	case TIOCMSET: lines[fd] = *bits; return 0;
	case TIOCMBIS: lines[fd] |= *bits; return 0;
	case TIOCMBIC: lines[fd] &= ~*bits; return 0;
	}
	return result;
}
