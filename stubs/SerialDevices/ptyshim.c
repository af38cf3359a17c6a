/*
 * Stands in for the modem-control lines of a real serial port (RS-232 DTR/RTS/CTS...).
 * Loaded with LD_PRELOAD so that Mono's SerialPort can open a pseudo-terminal:
 * a pty answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC with ENOTTY, which Mono's
 * SerialPort.Open turns into "Inappropriate ioctl for device". Only when the real
 * call fails that way, this returns 0 (TIOCMGET reports no line set); every other
 * ioctl and every other result is passed through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

int ioctl(int fd, unsigned long request, ...)
{
    static ioctl_fn real_ioctl;
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return rc;
}
