/*
 * Stand-in for the laser projector's native LAPAdapter.dll (LAP projector with its network
 * gateway). There is no projector: LapStartup checks its arguments and reads the calibration
 * file as the adapter would, the LapProjectionAdd* calls collect the elements of the
 * projection, and LapProjectionShow records what would be projected - one element per line -
 * in the file named by the environment variable LAPADAPTER_RECORD (default
 * /tmp/LAPAdapter.projection.txt). Strings come as UTF-16 (LPWStr) and are recorded as ASCII.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define MAX_ELEMENTS 100000

static char *elements[MAX_ELEMENTS];
static int element_count = 0;
static int started = 0;
static char last_error[256] = "";

static void set_error(const char *msg)
{
    strncpy(last_error, msg, sizeof(last_error) - 1);
    last_error[sizeof(last_error) - 1] = 0;
}

static void to_ascii(const uint16_t *w, char *out, size_t size)
{
    size_t i = 0;
    if (w)
        for (; w[i] && i < size - 1; i++)
            out[i] = (w[i] < 128) ? (char)w[i] : '?';
    out[i] = 0;
}

static int add(const char *text)
{
    if (!started) {
        set_error("Can't ceate projection");
        return -7;
    }
    if (element_count >= MAX_ELEMENTS) {
        set_error("Projection full");
        return -7;
    }
    elements[element_count] = strdup(text);
    element_count++;
    return 1;
}

int LapStartup(const uint16_t *adapterName, int baudrate, const uint16_t *iniFileName)
{
    char adapter[256], ini[1024];
    FILE *f;
    to_ascii(adapterName, adapter, sizeof(adapter));
    to_ascii(iniFileName, ini, sizeof(ini));
    set_error("");
    started = 0;
    if (adapter[0] == 0) {
        set_error("Can't ceate adapter");
        return -1;
    }
    if (baudrate <= 0) {
        set_error("Can't ceate port");
        return -3;
    }
    f = fopen(ini, "rb");
    if (!f) {
        set_error("Can't ceate calibration");
        return -5;
    }
    fclose(f);
    started = 1;
    return 0;
}

void LapProjectionClear(void)
{
    int i;
    for (i = 0; i < element_count; i++)
        free(elements[i]);
    element_count = 0;
}

void LapCleanup(void)
{
    LapProjectionClear();
    started = 0;
}

int LapProjectionAddLine(double x0, double y0, double x1, double y1, int color)
{
    char s[256];
    snprintf(s, sizeof(s), "LINE %.4f %.4f %.4f %.4f %d", x0, y0, x1, y1, color);
    return add(s);
}

int LapProjectionAddRect(double x, double y, double w, double h, int color)
{
    char s[256];
    snprintf(s, sizeof(s), "RECT %.4f %.4f %.4f %.4f %d", x, y, w, h, color);
    return add(s);
}

int LapProjectionAddCircle(double x, double y, double r, double a0, double a1, int color)
{
    char s[256];
    snprintf(s, sizeof(s), "CIRCLE %.4f %.4f %.4f %.4f %.4f %d", x, y, r, a0, a1, color);
    return add(s);
}

int LapProjectionAddString(const uint16_t *str, double x, double y, double h, int color)
{
    char text[128], s[256];
    to_ascii(str, text, sizeof(text));
    snprintf(s, sizeof(s), "STRING %.4f %.4f %.4f %d %s", x, y, h, color, text);
    return add(s);
}

int LapProjectionSize(void)
{
    return element_count;
}

int LapProjectionShow(void)
{
    const char *path = getenv("LAPADAPTER_RECORD");
    FILE *f;
    int i;
    if (!started) {
        set_error("Can't ceate projection");
        return -7;
    }
    f = fopen(path && path[0] ? path : "/tmp/LAPAdapter.projection.txt", "w");
    if (!f) {
        set_error("Can't ceate projection");
        return -7;
    }
    for (i = 0; i < element_count; i++)
        fprintf(f, "%s\n", elements[i]);
    fclose(f);
    return 0;
}

int LapCalibrationDialog(void)
{
    /* The calibration dialog needs the projector; without one it reports no change. */
    return started ? 0 : -5;
}

int LapLastError(unsigned char *buf)
{
    int n = (int)strlen(last_error);
    if (n > 255)
        n = 255;
    memcpy(buf, last_error, n);
    return n;
}
