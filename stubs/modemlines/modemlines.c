/*
 * Stands in for the modem lines (RTS, DTR, ...) of the tool's USB-serial adapter, which a pseudo-terminal
 * lacks: loaded with LD_PRELOAD, it answers ioctl TIOCMBIS/TIOCMBIC/TIOCMSET/TIOCMGET for a terminal whose
 * driver refuses them (a pty answers ENOTTY), keeping the bits per file descriptor, so
 * System.IO.Ports.SerialPort with RtsEnable = true opens the simulated tool's pty. Every other call goes to
 * the real ioctl. Build: gcc -shared -fPIC -o libmodemlines.so modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

#define MAX_FDS 4096

static int modem_bits[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result == 0 || errno != ENOTTY || fd < 0 || fd >= MAX_FDS || !isatty(fd))
        return result;

    int *bits = arg;
    switch (request)
    {
    case TIOCMGET: *bits = modem_bits[fd]; return 0;
    case TIOCMSET: modem_bits[fd] = *bits; return 0;
    case TIOCMBIS: modem_bits[fd] |= *bits; return 0;
    case TIOCMBIC: modem_bits[fd] &= ~*bits; return 0;
    }
    errno = ENOTTY;
    return result;
}
