/*
 * Stand-in for what a real serial port has and a pseudo-terminal (a socat pty pair used as a
 * serial port) lacks, so that Mono's System.IO.Ports can open a pty at 115200 8E1:
 * - modem-control lines (DTR, RTS, ...): a pty answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC with an
 *   error, and Mono 6.8 then fails SerialPort.Open ("Inappropriate ioctl for device"). The lines
 *   are kept here instead, one set for the process.
 * - the parity bit: a pty keeps no PARENB, and glibc's tcsetattr then fails with EINVAL. The
 *   settings are applied again without PARENB (bytes on a pty carry no parity anyway).
 * Load it with LD_PRELOAD:
 *   gcc -shared -fPIC -o /tmp/ptylines.so stubs/DeviceStandIn/ptylines.c -ldl
 *   LD_PRELOAD=/tmp/ptylines.so mono ...
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, void *);
	va_list list;
	void *argument;
	int result;

	va_start(list, request);
	argument = va_arg(list, void *);
	va_end(list);
	if (real == 0)
	{
		real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	}
	result = real(fd, request, argument);
	if (result == -1 && (errno == ENOTTY || errno == EINVAL) &&
		(request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
	{
		switch (request)
		{
			case TIOCMGET: *(int *)argument = lines; break;
			case TIOCMSET: lines = *(int *)argument; break;
			case TIOCMBIS: lines |= *(int *)argument; break;
			default: lines &= ~*(int *)argument; break;
		}
		result = 0;
	}
	return result;
}

int tcsetattr(int fd, int actions, const struct termios *settings)
{
	static int (*real)(int, int, const struct termios *);
	struct termios withoutParity;
	int result;

	if (real == 0)
	{
		real = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
	}
	result = real(fd, actions, settings);
	if (result == -1 && errno == EINVAL && (settings->c_cflag & PARENB) != 0)
	{
		withoutParity = *settings;
		withoutParity.c_cflag &= ~PARENB;
		result = real(fd, actions, &withoutParity);
	}
	return result;
}
