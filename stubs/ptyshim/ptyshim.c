/*
 * Stand-in for a real serial line, used on machines that have only pseudo-terminals.
 * Loaded with LD_PRELOAD, it lets the modem-control ioctls (TIOCMGET/SET/BIS/BIC) that
 * Mono's SerialPort issues succeed on a pseudo-terminal, where the kernel rejects them.
 * TIOCMGET then reports carrier, DSR and CTS raised, as on a connected line.
 * Every other call, and these calls on real serial ports, go to libc unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <unistd.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }

    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL) && isatty(fd) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
        {
            *(int *)arg = TIOCM_CAR | TIOCM_DSR | TIOCM_CTS | TIOCM_DTR | TIOCM_RTS;
        }
        errno = 0;
        return 0;
    }

    return rc;
}
