/*
 * Stand-in for a real serial port's modem lines (not part of the library): an LD_PRELOAD shim
 * that lets the TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC ioctl calls, which Mono's SerialPort makes,
 * succeed on a pty, which has no modem lines. Every other call goes to the real ioctl.
 * Build: gcc -shared -fPIC -o modem_lines_shim.so modem_lines_shim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result != 0 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
