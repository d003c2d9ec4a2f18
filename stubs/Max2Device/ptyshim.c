/* Stands in for the modem lines of a real serial port on a pseudo-terminal (LD_PRELOAD shim).
 *
 * A pty has no DTR/RTS/DSR/CTS/CD, so TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC fail on it and
 * SerialPort's DtrEnable throws. This keeps the lines per descriptor instead (the other side is
 * always there: DSR, CTS and CD read as set) and hands every other ioctl to the real one.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FDS 4096

static int lines[MAX_FDS];

static int is_pty(int fd)
{
    struct stat st;
    /* Unix98 pty slaves use majors 136 to 143. */
    return fd >= 0 && fd < MAX_FDS && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
        && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result != -1 || (errno != ENOTTY && errno != EINVAL)) return result;
    if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC) return result;
    if (!is_pty(fd)) return result;

    int *bits = arg;
    switch (request) {
    case TIOCMGET: *bits = lines[fd] | TIOCM_DSR | TIOCM_CTS | TIOCM_CAR; break;
    case TIOCMSET: lines[fd] = *bits & (TIOCM_DTR | TIOCM_RTS); break;
    case TIOCMBIS: lines[fd] |= *bits & (TIOCM_DTR | TIOCM_RTS); break;
    case TIOCMBIC: lines[fd] &= ~*bits; break;
    }
    errno = 0;
    return 0;
}
