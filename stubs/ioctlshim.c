/* Stand-in for the modem-control lines of a GSM modem's serial port, used to run the project without
 * hardware: a pseudo-terminal has no DTR/RTS/DSR/CTS/CD lines, so Mono's SerialPort.Open() with
 * DtrEnable=true fails with ENOTTY. Loaded with LD_PRELOAD, this wraps ioctl() and, when a
 * TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC request fails with ENOTTY, reports success (TIOCMGET: DSR|CTS|CAR).
 * Build: gcc -shared -fPIC -o stubs/ioctlshim.so stubs/ioctlshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR;
        errno = 0;
        return 0;
    }
    return rc;
}
