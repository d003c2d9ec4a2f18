/* Stands in for the MAX II ultrasonic bolt gauge on its serial line (a pseudo-terminal).
 *
 * Prints the pty's slave path as its first stdout line, then answers the gauge commands that
 * Max2Serial and Max2Thread send: replies are the payload followed by "OK\r\n", or "NG\r\n".
 * The gauge looks at a simulated bolt: its length is set by APPROXLEN (or by a loaded
 * reference), its elongation by the "stretch <mm>" line on stdin. The echo, the waveform, the
 * length, the delta and the correlations are computed from that bolt and the kept settings.
 * Lines on stdin (each answered with one line on stdout):
 *   corrupt        the next RFWAVE or GETREF reply carries a wrong checksum
 *   stretch <mm>   the bolt's elongation under load
 * When stdin is a pipe and reaches its end, the program exits.
 */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <math.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define SAMPLES 250              /* one trace; RFWAVE sends two, 500 bytes, then Checksum8 */
#define TRUE_VELOCITY 5892.8     /* m/s, the simulated bolt's steel */
#define TRUE_STRESS 0.274        /* its acoustoelastic stress factor */
#define REF_SIZE (4 + 4 + 1 + SAMPLES + 2)

typedef struct { const char *name; double value, min, max; int decimals; } Param;

static Param params[] = {
    { "GAIN", 40, 0, 110, 1 },
    { "DELAY", 0, -12, 29000, 3 },
    { "RANGE", 99.723, 7.671, 31000, 3 },
    { "GATE1", 1, 0, 10, 2 },
    { "THRESH1", 10, 2, 20, 2 },
    { "POLARITY", 1, -1, 1, 0 },
    { "VELOCITY", 5892.8, 1000, 10000, 1 },
    { "STRESS", 0.274, 0, 10, 3 },
    { "TEMPCOEF", 102.6, 0, 1000, 1 },
    { "PWIDTH", 1, 0, 10, 0 },
    { "PVOLT", 0, 0, 2, 0 },
    { "DAMPING", 0, 0, 5, 0 },
    { "DIGITIZER", 3, 0, 3, 0 },
    { "TEMPMODE", 2, 0, 2, 0 },
    { "UNITS", 2, 0, 3, 0 },
    { "APPROXLEN", 100, 0, 10000, 3 },
    { "CALZERO", 0, -1000, 1000, 3 },
    { "TEMP", 20, -50, 150, 1 },
};

static int master_fd;
static double elongation;        /* mm, set from stdin */
static int mode;                 /* 0 none, 1 bolt, 2 delta */
static unsigned char reference[65536];
static int reference_length;
static int corrupt_next;
static unsigned int noise_state;

static Param *param(const char *name)
{
    for (size_t i = 0; i < sizeof params / sizeof params[0]; i++)
        if (strcasecmp(params[i].name, name) == 0) return &params[i];
    return NULL;
}

static double value(const char *name) { return param(name)->value; }

static void write_all(const void *data, size_t length)
{
    const unsigned char *p = data;
    while (length > 0) {
        ssize_t n = write(master_fd, p, length);
        if (n < 0) { if (errno == EINTR || errno == EAGAIN) continue; return; }
        p += n;
        length -= (size_t)n;
    }
}

static void reply_ok(const void *payload, size_t length)
{
    unsigned char out[70000];
    memcpy(out, payload, length);
    memcpy(out + length, "OK\r\n", 4);
    write_all(out, length + 4);
}

static void reply_text(const char *text) { reply_ok(text, strlen(text)); }
static void reply_ng(void) { write_all("NG\r\n", 4); }

static void reply_number(double v, int decimals)
{
    char text[64];
    snprintf(text, sizeof text, "%.*f", decimals, v);
    reply_text(text);
}

/* Time of flight (s) through the simulated bolt; the load lengthens the path and, through the
 * acoustoelastic effect, slows the sound by the stress factor. */
static double time_of_flight(double rest_length)
{
    return 2.0 * (rest_length + elongation * (1.0 + TRUE_STRESS)) / 1000.0 / TRUE_VELOCITY;
}

/* Length (mm) the gauge reads from a time of flight with its velocity and zero offset. */
static double apparent_length(double tof)
{
    return tof * value("VELOCITY") / 2.0 * 1000.0 - value("CALZERO");
}

static double unit_factor(void) { return value("UNITS") < 2 ? 1.0 / 25.4 : 1.0; }

/* Echo amplitude as a fraction of full scale: half scale at 40 dB, clipped at full scale. */
static double amplitude(void)
{
    double a = 0.5 * pow(10.0, (value("GAIN") - 40.0) / 20.0);
    return a > 1.0 ? 1.0 : a;
}

static double echo_position(void)
{
    double length = apparent_length(time_of_flight(value("APPROXLEN")));
    return (length - value("DELAY")) / value("RANGE") * SAMPLES;
}

static int echo_found(void)
{
    double position = echo_position();
    return value("APPROXLEN") > 0 && position >= 0 && position < SAMPLES
        && amplitude() * 100.0 >= value("THRESH1");
}

static double noise(void)
{
    noise_state = noise_state * 1103515245u + 12345u;
    return ((noise_state >> 16) % 5) - 2.0;
}

static void trace(unsigned char *out)
{
    double position = echo_position(), a = amplitude() * 127.0, polarity = value("POLARITY");
    for (int j = 0; j < SAMPLES; j++) {
        double d = j - position;
        double v = 128.0 + noise();
        if (value("APPROXLEN") > 0) v += polarity * a * exp(-(d / 6.0) * (d / 6.0)) * cos(2.0 * M_PI * d / 5.0);
        out[j] = (unsigned char)(v < 0 ? 0 : v > 255 ? 255 : v);
    }
}

static void put_be(unsigned char *p, unsigned int v, int bytes)
{
    for (int i = bytes - 1; i >= 0; i--) { p[i] = v & 0xff; v >>= 8; }
}

static unsigned int get_be(const unsigned char *p, int bytes)
{
    unsigned int v = 0;
    for (int i = 0; i < bytes; i++) v = (v << 8) | p[i];
    return v;
}

static unsigned int sum(const unsigned char *p, int length)
{
    unsigned int s = 0;
    for (int i = 0; i < length; i++) s += p[i];
    return s;
}

static int reference_valid(const unsigned char *p, int length)
{
    return length >= 6 && p[0] == 223 && p[1] == 200 && (int)get_be(p + 2, 2) == length
        && (sum(p, length - 2) & 0xffff) == get_be(p + length - 2, 2);
}

/* Reference block: 223, 200, total length, time of flight in ps, gain, the trace, Checksum16. */
static void take_reference(void)
{
    unsigned char *p = reference;
    p[0] = 223;
    p[1] = 200;
    put_be(p + 2, REF_SIZE, 2);
    put_be(p + 4, (unsigned int)llround(time_of_flight(value("APPROXLEN")) * 1e12), 4);
    p[8] = (unsigned char)llround(value("GAIN"));
    trace(p + 9);
    put_be(p + REF_SIZE - 2, sum(p, REF_SIZE - 2) & 0xffff, 2);
    reference_length = REF_SIZE;
}

static int has_own_reference(void) { return reference_length == REF_SIZE; }

static double reference_tof(void) { return get_be(reference + 4, 4) / 1e12; }

/* Elongation (mm) since the reference, the stress factor taken out. */
static double delta(void)
{
    double dt = time_of_flight(value("APPROXLEN")) - reference_tof();
    return dt * value("VELOCITY") / 2.0 * 1000.0 / (1.0 + value("STRESS"));
}

/* Best normalised correlation (0..100) of the current trace with the reference's, over shifts. */
static int correlation_with_reference(void)
{
    unsigned char now[SAMPLES];
    const unsigned char *ref = reference + 9;
    trace(now);
    double best = 0;
    for (int shift = -20; shift <= 20; shift++) {
        double sxy = 0, sxx = 0, syy = 0;
        for (int j = 0; j < SAMPLES; j++) {
            int k = j + shift;
            if (k < 0 || k >= SAMPLES) continue;
            double x = now[k] - 128.0, y = ref[j] - 128.0;
            sxy += x * y; sxx += x * x; syy += y * y;
        }
        if (sxx > 0 && syy > 0 && sxy / sqrt(sxx * syy) > best) best = sxy / sqrt(sxx * syy);
    }
    return (int)lround(best * 100.0);
}

/* Echo stability (0..100): how far the echo stands above the trace's noise. */
static int stability(void)
{
    if (!echo_found()) return 0;
    unsigned char a[SAMPLES], b[SAMPLES];
    trace(a);
    trace(b);
    double jitter = 0;
    for (int j = 0; j < SAMPLES; j++) jitter += fabs((double)a[j] - b[j]);
    jitter /= SAMPLES;
    double s = 100.0 * (1.0 - jitter / (amplitude() * 127.0));
    return s < 0 ? 0 : (int)lround(s);
}

static void send_wave(void)
{
    unsigned char out[2 * SAMPLES + 1];
    trace(out);
    trace(out + SAMPLES);
    out[2 * SAMPLES] = (unsigned char)(sum(out, 2 * SAMPLES) + (corrupt_next ? 1 : 0));
    corrupt_next = 0;
    reply_ok(out, sizeof out);
}

static void send_reference(void)
{
    if (reference_length == 0) { reply_ng(); return; }
    unsigned char out[65536];
    memcpy(out, reference, reference_length);
    if (corrupt_next) out[reference_length - 1] ^= 0x5a;
    corrupt_next = 0;
    reply_ok(out, reference_length);
}

static void send_overlay(void)
{
    char text[128];
    double threshold = value("THRESH1") / 100.0 * 127.0 * value("POLARITY");
    int n = snprintf(text, sizeof text, "THRESH1,%.1f\r\n", 127.0 - threshold);
    if (echo_found()) {
        unsigned char t[SAMPLES];
        trace(t);
        for (int j = 0; j < SAMPLES; j++) {
            if (fabs(t[j] - 128.0) >= fabs(threshold)) {
                snprintf(text + n, sizeof text - n, "FLANK1,%d\r\n", j);
                break;
            }
        }
    }
    reply_text(text);
}

/* Centres the echo in the window. */
static void place_window(void)
{
    double delay = apparent_length(time_of_flight(value("APPROXLEN"))) - value("RANGE") / 2.0;
    param("DELAY")->value = delay < -12 ? -12 : delay;
}

static void autoset(void)
{
    if (value("APPROXLEN") <= 0) { reply_ng(); return; }
    place_window();
    param("GAIN")->value = 40.0 + 20.0 * log10(0.8 / 0.5);
    reply_ok("", 0);
}

static int parse_number(const char *arg, double *out)
{
    char *end;
    if (*arg == 0) return 0;
    *out = strtod(arg, &end);
    while (isspace((unsigned char)*end)) end++;
    return *end == 0;
}

static void measurement(int new_mode, const char *arg, double (*read)(void))
{
    double n;
    if (strcmp(arg, "?") != 0) {
        if (!parse_number(arg, &n)) { reply_ng(); return; }
        if (n == 0) { if (mode == new_mode) mode = 0; reply_ok("", 0); return; }
        mode = new_mode;
    }
    if (!echo_found() || (new_mode == 2 && !has_own_reference())) { reply_ng(); return; }
    reply_number(read() * unit_factor(), 4);
}

static double bolt_length(void) { return apparent_length(time_of_flight(value("APPROXLEN"))); }

static void set_or_query(Param *p, const char *arg)
{
    double n;
    if (strcmp(arg, "?") == 0) {
        if (strcmp(p->name, "POLARITY") == 0) reply_text(p->value < 0 ? "NEGATIVE" : "POSITIVE");
        else reply_number(p->value, p->decimals);
        return;
    }
    if (strcmp(p->name, "POLARITY") == 0) {
        if (strcasecmp(arg, "POSITIVE") == 0) n = 1;
        else if (strcasecmp(arg, "NEGATIVE") == 0) n = -1;
        else if (!parse_number(arg, &n) || (n != 1 && n != -1)) { reply_ng(); return; }
    }
    else if (!parse_number(arg, &n) || n < p->min || n > p->max) { reply_ng(); return; }
    else if (p->decimals == 0 && n != floor(n)) { reply_ng(); return; }
    p->value = n;
    /* The gauge looks for the echo near the approximate length. */
    if (strcmp(p->name, "APPROXLEN") == 0 && (echo_position() < 0 || echo_position() >= SAMPLES)) place_window();
    reply_ok("", 0);
}

static void command(char *line)
{
    char *arg = line;
    while (*arg && !isspace((unsigned char)*arg)) arg++;
    if (*arg) *arg++ = 0;
    while (isspace((unsigned char)*arg)) arg++;
    char *end = arg + strlen(arg);
    while (end > arg && isspace((unsigned char)end[-1])) *--end = 0;

    if (*line == 0) return;
    Param *p = param(line);
    if (p && *arg) set_or_query(p, arg);
    else if (*arg == 0 && strcasecmp(line, "SN") == 0) {
        const char *sn = getenv("MAX2_SERIAL");
        reply_text(sn && *sn ? sn : "MX2-0001");
    }
    else if (strcasecmp(line, "BOLT") == 0) measurement(1, arg, bolt_length);
    else if (strcasecmp(line, "DELTA") == 0) measurement(2, arg, delta);
    else if (*arg) reply_ng();
    else if (strcasecmp(line, "RFWAVE") == 0) send_wave();
    else if (strcasecmp(line, "GETREF") == 0) send_reference();
    else if (strcasecmp(line, "OVERLAY") == 0) send_overlay();
    else if (strcasecmp(line, "AUTOSET") == 0) autoset();
    else if (strcasecmp(line, "STABILITY") == 0) {
        char text[16];
        snprintf(text, sizeof text, "%d", stability());
        reply_text(text);
    }
    else if (strcasecmp(line, "CORRQ") == 0) {
        char text[16];
        if (!has_own_reference()) { reply_ng(); return; }
        snprintf(text, sizeof text, "%d", echo_found() ? correlation_with_reference() : 0);
        reply_text(text);
    }
    else if (strcasecmp(line, "SAMPLE") == 0) {
        /* In bolt mode a sample becomes the reference that GETREF hands out. */
        if (mode != 2) take_reference();
        reply_ok("", 0);
    }
    else if (strcasecmp(line, "CLEAR") == 0) { reference_length = 0; reply_ok("", 0); }
    else if (strcasecmp(line, "REDRAW") == 0 || strcasecmp(line, "LIVELOG") == 0
             || strcasecmp(line, "MEASURE") == 0) reply_ok("", 0);
    else reply_ng();
}

/* A loaded reference of this gauge puts its bolt under the transducer, unloaded when the
 * reference was taken: the elongation since then is the stretch. */
static void store_reference(const unsigned char *block, int length)
{
    if (!reference_valid(block, length)) { reply_ng(); return; }
    memcpy(reference, block, length);
    reference_length = length;
    if (has_own_reference()) {
        param("APPROXLEN")->value = reference_tof() * TRUE_VELOCITY / 2.0 * 1000.0;
        if (echo_position() < 0 || echo_position() >= SAMPLES) place_window();
    }
    reply_ok("", 0);
}

static void stdin_line(char *line)
{
    double n;
    if (strncmp(line, "corrupt", 7) == 0) { corrupt_next = 1; puts("ok corrupt"); }
    else if (strncmp(line, "stretch", 7) == 0 && parse_number(line + 7, &n)) { elongation = n; puts("ok stretch"); }
    else puts("unknown");
    fflush(stdout);
}

int main(void)
{
    noise_state = (unsigned int)time(NULL);
    master_fd = posix_openpt(O_RDWR | O_NOCTTY);
    if (master_fd < 0 || grantpt(master_fd) < 0 || unlockpt(master_fd) < 0) { perror("posix_openpt"); return 1; }
    const char *slave = ptsname(master_fd);
    /* Held open so the line stays up while the program under test opens and closes it. */
    int slave_fd = open(slave, O_RDWR | O_NOCTTY);
    struct termios tio;
    if (slave_fd < 0 || tcgetattr(slave_fd, &tio) < 0) { perror(slave); return 1; }
    cfmakeraw(&tio);
    cfsetspeed(&tio, B115200);
    tcsetattr(slave_fd, TCSANOW, &tio);
    printf("%s\n", slave);
    fflush(stdout);

    struct stat st;
    int stdin_is_pipe = fstat(0, &st) == 0 && S_ISFIFO(st.st_mode);
    int watch_stdin = 1;
    char line[512], in_line[256];
    int line_length = 0, in_length = 0, skip_lf = 0;
    unsigned char block[65536];
    int block_length = -1;      /* >= 0 while a SETREF block is being received */
    struct timespec block_start;

    for (;;) {
        struct pollfd fds[2] = { { master_fd, POLLIN, 0 }, { 0, POLLIN, 0 } };
        int ready = poll(fds, watch_stdin ? 2 : 1, block_length >= 0 ? 100 : -1);
        if (ready < 0 && errno != EINTR) return 1;

        if (watch_stdin && (fds[1].revents & (POLLIN | POLLHUP))) {
            char c;
            ssize_t n = read(0, &c, 1);
            if (n <= 0) {
                if (stdin_is_pipe) return 0;
                watch_stdin = 0;
            }
            else if (c == '\n') { in_line[in_length] = 0; stdin_line(in_line); in_length = 0; }
            else if (in_length < (int)sizeof in_line - 1) in_line[in_length++] = c;
            continue;
        }

        if (block_length >= 0) {
            struct timespec now;
            clock_gettime(CLOCK_MONOTONIC, &now);
            if (now.tv_sec - block_start.tv_sec > 1) { block_length = -1; reply_ng(); }
        }
        if (!(fds[0].revents & POLLIN)) continue;

        unsigned char buffer[4096];
        ssize_t n = read(master_fd, buffer, sizeof buffer);
        if (n <= 0) continue;
        for (ssize_t i = 0; i < n; i++) {
            unsigned char c = buffer[i];
            if (block_length >= 0) {
                /* The block follows the command's line end. */
                if (block_length == 0 && skip_lf && c == '\n') { skip_lf = 0; continue; }
                skip_lf = 0;
                block[block_length++] = c;
                int expected = block_length >= 4 ? (int)get_be(block + 2, 2) : 0;
                if (block_length >= 4 && (expected < 6 || block_length >= expected)) {
                    store_reference(block, block_length);
                    block_length = -1;
                }
                continue;
            }
            if (skip_lf && c == '\n') { skip_lf = 0; continue; }
            skip_lf = 0;
            if (c == '\r' || c == '\n') {
                line[line_length] = 0;
                line_length = 0;
                skip_lf = c == '\r';
                if (strcasecmp(line, "SETREF") == 0) {
                    block_length = 0;
                    clock_gettime(CLOCK_MONOTONIC, &block_start);
                    continue;
                }
                command(line);
            }
            else if (line_length < (int)sizeof line - 1) line[line_length++] = (char)c;
        }
    }
}
