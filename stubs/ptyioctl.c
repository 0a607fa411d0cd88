/*
 * Stand-in for a cash drawer's serial line, for runs on machines without the device.
 * The drawer port is a pseudo-terminal (socat pty,link=/dev/ttyUSB<n>), but Mono's
 * SerialPort.Open sets DTR and RTS with ioctl TIOCMGET/TIOCMSET, which Linux ptys
 * refuse with ENOTTY ("Inappropriate ioctl for device"). Loaded with LD_PRELOAD, this
 * answers just those two requests with success when the pty refuses them, and hands
 * every other call to the real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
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
    if (rc == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return rc;
}
