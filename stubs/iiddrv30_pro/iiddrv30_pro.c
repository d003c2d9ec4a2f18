/* Stands in for iiddrv30_pro.dll, the RFID pen's native driver, with the c_* calls RdPenMini makes.
 *
 * The tag in the pen's field is the hex text (e.g. "E004015012345678") of the file named by
 * ELNERA_RFID_TAG_FILE: no variable, no file or an empty file means no tag. The pen counts as
 * plugged in while the folder of that file exists; when it does not, c_initialize fails.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define OK 0x00
#define ERR_NOT_INITIALISED 0x01
#define ERR_NO_READER 0x02
#define ERR_BAD_ARGUMENT 0x03
#define NO_TAG 0x24
#define ID_NOT_SUPPORTED 0x30
#define MAX_UID 32

static unsigned char port_type;
static int interface_type, protocol, system_mask, timeout_ms, initialised;

static const char *tag_file(void)
{
    const char *path = getenv("ELNERA_RFID_TAG_FILE");
    return path && *path ? path : NULL;
}

static int reader_present(void)
{
    const char *path = tag_file();
    if (!path) return 1;
    char folder[4096];
    snprintf(folder, sizeof folder, "%s", path);
    char *slash = strrchr(folder, '/');
    if (!slash) return 1;
    if (slash == folder) slash[1] = 0; else *slash = 0;
    struct stat st;
    return stat(folder, &st) == 0 && S_ISDIR(st.st_mode);
}

/* Returns the port type in use: 4 for a COM port, 9 for USB. */
unsigned char c_set_port_type(unsigned char type, const char *name)
{
    if ((type != 4 && type != 9) || !name) return 0xff;
    port_type = type;
    return port_type;
}

unsigned char c_set_interface_type(int frequency)
{
    if (frequency != 1356 && frequency != 125) return ERR_BAD_ARGUMENT;
    interface_type = frequency;
    return OK;
}

unsigned char c_set_protocol_type(int value)
{
    if (value <= 0) return ERR_BAD_ARGUMENT;
    protocol = value;
    return OK;
}

unsigned char c_set_system_mask(int mask)
{
    system_mask = mask;
    return OK;
}

unsigned char c_set_timeout(int value)
{
    if (value < 0) return ERR_BAD_ARGUMENT;
    timeout_ms = value;
    return OK;
}

unsigned char c_initialize(void)
{
    if (!port_type || !interface_type || !protocol) return ERR_NOT_INITIALISED;
    if (!reader_present()) return ERR_NO_READER;
    initialised = 1;
    return OK;
}

unsigned char c_terminate(void)
{
    initialised = 0;
    return OK;
}

/* The reader id, and its name and interface in the 9-byte data block. */
unsigned char c_read_reader_id(int *reader_id, unsigned char *data)
{
    if (!initialised) return ERR_NOT_INITIALISED;
    *reader_id = 0x3000 + port_type;
    memset(data, 0, 9);
    memcpy(data, "RDPEN", 5);
    data[5] = (unsigned char)(interface_type >> 8);
    data[6] = (unsigned char)interface_type;
    data[7] = (unsigned char)protocol;
    data[8] = port_type;
    return OK;
}

/* data[0] receives the UID length, the UID bytes follow. */
unsigned char c_identify(unsigned char *data)
{
    if (!initialised) return ERR_NOT_INITIALISED;
    if (!reader_present()) return ERR_NO_READER;
    const char *path = tag_file();
    FILE *file = path ? fopen(path, "r") : NULL;
    if (!file) return NO_TAG;

    unsigned char uid[MAX_UID];
    int length = 0, high = -1, c;
    while ((c = fgetc(file)) != EOF) {
        if (isspace(c) || c == ':' || c == '-') continue;
        if (!isxdigit(c) || length == MAX_UID) { fclose(file); return ID_NOT_SUPPORTED; }
        int nibble = isdigit(c) ? c - '0' : tolower(c) - 'a' + 10;
        if (high < 0) high = nibble;
        else { uid[length++] = (unsigned char)(high << 4 | nibble); high = -1; }
    }
    fclose(file);
    if (high >= 0) return ID_NOT_SUPPORTED;
    if (length == 0) return NO_TAG;

    data[0] = (unsigned char)length;
    memcpy(data + 1, uid, length);
    return OK;
}
