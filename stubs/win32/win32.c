/*
 * Stand-in for the Windows DLLs that ObdaNor calls (kernel32, user32, hid, setupapi) and for the
 * light-pen device behind them. Built once and linked under the four names libkernel32.so,
 * libuser32.so, libhid.so and libsetupapi.so, which Mono's P/Invoke finds on LD_LIBRARY_PATH.
 *
 * Settings (environment variables):
 *   PEN_FRAMES    text file of frames, one report a line: pens as "x,y" pairs in sensor
 *                 coordinates split by spaces; an empty line is a report with no pen; a line
 *                 "unplug" pulls the device out. Lines are read as they are appended; after the
 *                 last one the device sends nothing until another line comes.
 *   PEN_LOG       log file: output reports, flash writes, SendInput, SendMessage, FindWindow.
 *   PEN_FLASH     file that keeps the device's flash (the calibration) across starts.
 *   PEN_WINDOWS   window titles listed as open, split by ';' (FindWindow finds only these).
 *   PEN_UNPLUGGED "1": no device is attached.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

#define DEVICE_IDS "vid_04b4&pid_1004"
#define DEVICE_PATH "\\\\?\\hid#" DEVICE_IDS "#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}"
#define PRODUCT "IR Light Pen"
#define REPORT_LEN 64
#define SENSOR_W 2593
#define SENSOR_H 1953
#define MODE_NORMAL 0xA0
#define MODE_PAUSE 0xA1
#define MODE_TEST 0xA2
#define DEVICE_HANDLE_BASE 0x10000
#define MAX_HANDLES 4096
#define EVENT_MAGIC 0x45564E54

typedef int BOOL;

typedef struct { void *Internal, *InternalHigh; int Offset, OffsetHigh; void *hEvent; } OVERLAPPED;
typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;
typedef struct { uint32_t type; MOUSEINPUT mi; } INPUT;
typedef struct { void *dwData; int cbData; void *lpData; } COPYDATASTRUCT;
typedef struct { int cbSize; unsigned char guid[16]; int Flags; void *Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { int magic, manual, signaled; pthread_mutex_t lock; pthread_cond_t cond; } EVENT;

static pthread_mutex_t device_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;
static char open_handles[MAX_HANDLES];
static int next_handle = 1;
static int unplugged = -1;
static int mode = MODE_NORMAL, exposure = 0, image_row = 0;
static long frames_offset = 0;
static int pens[5][2], pen_count = 0;

static void log_line(const char *format, ...)
{
    const char *path = getenv("PEN_LOG");
    if (!path || !*path)
        return;
    pthread_mutex_lock(&log_lock);
    FILE *f = fopen(path, "a");
    if (f) {
        va_list args;
        va_start(args, format);
        vfprintf(f, format, args);
        va_end(args);
        fputc('\n', f);
        fclose(f);
    }
    pthread_mutex_unlock(&log_lock);
}

static void sleep_ms(int ms)
{
    struct timespec t = { ms / 1000, (ms % 1000) * 1000000L };
    nanosleep(&t, NULL);
}

/* A new frames file is a new session: the device starts again in normal mode, plugged in unless
 * PEN_UNPLUGGED says otherwise. */
static int is_unplugged(void)
{
    static char frames_path[1024];
    const char *path = getenv("PEN_FRAMES"), *setting = getenv("PEN_UNPLUGGED");
    if (unplugged < 0 || strncmp(frames_path, path ? path : "", sizeof frames_path - 1) != 0) {
        snprintf(frames_path, sizeof frames_path, "%s", path ? path : "");
        frames_offset = 0;
        pen_count = 0;
        mode = MODE_NORMAL;
        unplugged = 0;
    }
    return unplugged || (setting && strcmp(setting, "1") == 0);
}

static int is_device(void *h)
{
    intptr_t n = (intptr_t)h - DEVICE_HANDLE_BASE;
    return n > 0 && n < MAX_HANDLES && open_handles[n] && !is_unplugged();
}

/* Takes the next complete line of the frames file into the current pens. 0 when none is there. */
static int next_frame(void)
{
    const char *path = getenv("PEN_FRAMES");
    char line[1024];
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f)
        return 0;
    fseek(f, frames_offset, SEEK_SET);
    int got = fgets(line, sizeof line, f) != NULL && strchr(line, '\n') != NULL;
    if (got)
        frames_offset = ftell(f);
    fclose(f);
    if (!got)
        return 0;
    if (strncmp(line, "unplug", 6) == 0) {
        unplugged = 1;
        log_line("device unplugged");
        return 1;
    }
    pen_count = 0;
    for (char *p = line; pen_count < 5;) {
        int px, py, used;
        if (sscanf(p, " %d,%d%n", &px, &py, &used) != 2)
            break;
        pens[pen_count][0] = px;
        pens[pen_count][1] = py;
        pen_count++;
        p += used;
    }
    return 1;
}

/* Grey level of one cell of the camera's 80x60 picture: dim, with a bright spot at each pen. */
static unsigned char image_cell(int col, int row)
{
    for (int i = 0; i < pen_count; i++) {
        int dx = col - pens[i][0] * 80 / SENSOR_W, dy = row - pens[i][1] * 60 / SENSOR_H;
        if (dx * dx + dy * dy <= 2)
            return 255;
    }
    return 30;
}

/* ---- kernel32 ---- */

void *CreateFile(const char *path, uint32_t access, uint32_t share, void *security, uint32_t creation, uint32_t flags, void *template_file)
{
    if (is_unplugged() || !path || !strcasestr(path, DEVICE_IDS))
        return (void *)(intptr_t)-1;
    pthread_mutex_lock(&device_lock);
    int n = next_handle < MAX_HANDLES - 1 ? next_handle++ : MAX_HANDLES - 1;
    open_handles[n] = 1;
    pthread_mutex_unlock(&device_lock);
    return (void *)(intptr_t)(DEVICE_HANDLE_BASE + n);
}

BOOL CloseHandle(void *h)
{
    intptr_t n = (intptr_t)h - DEVICE_HANDLE_BASE;
    if (n > 0 && n < MAX_HANDLES)
        open_handles[n] = 0;
    return 1;
}

void *CreateEvent(void *attributes, BOOL manual, BOOL initial, const char *name)
{
    EVENT *e = calloc(1, sizeof *e);
    e->magic = EVENT_MAGIC;
    e->manual = manual;
    e->signaled = initial;
    pthread_mutex_init(&e->lock, NULL);
    pthread_cond_init(&e->cond, NULL);
    return e;
}

static void set_event(EVENT *e)
{
    pthread_mutex_lock(&e->lock);
    e->signaled = 1;
    pthread_cond_broadcast(&e->cond);
    pthread_mutex_unlock(&e->lock);
}

BOOL ResetEvent(void *h)
{
    EVENT *e = h;
    pthread_mutex_lock(&e->lock);
    e->signaled = 0;
    pthread_mutex_unlock(&e->lock);
    return 1;
}

int WaitForSingleObject(void *h, int ms)
{
    EVENT *e = h;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += ms / 1000;
    until.tv_nsec += (ms % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L) {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }
    pthread_mutex_lock(&e->lock);
    while (!e->signaled && pthread_cond_timedwait(&e->cond, &e->lock, &until) == 0)
        ;
    int result = e->signaled ? 0 : 0x102; /* WAIT_OBJECT_0 or WAIT_TIMEOUT */
    if (e->signaled && !e->manual)
        e->signaled = 0;
    pthread_mutex_unlock(&e->lock);
    return result;
}

/* One input report: pen data in normal mode (report 1), a row of the picture in the test mode
 * (report 4), nothing while paused or once unplugged. Waits up to half a second for a frame line;
 * without one the read fails (not pending), and the driver issues it again. */
BOOL ReadFile(void *h, unsigned char *buffer, int length, int *read, OVERLAPPED *overlapped)
{
    int got = 0;
    for (int waited = 0; !got && waited < 500; waited += 20) {
        sleep_ms(mode == MODE_TEST ? 1 : 20);
        pthread_mutex_lock(&device_lock);
        if (!is_device(h)) {
            pthread_mutex_unlock(&device_lock);
            return 0;
        }
        memset(buffer, 0, length);
        if (mode == MODE_TEST && !(image_row == 0 && next_frame() && is_unplugged())) {
            buffer[0] = 4;
            for (int j = 0; j < 60 && j + 1 < length; j++) {
                int sample = image_row * 60 + j;
                buffer[j + 1] = image_cell(sample % 80, sample / 80);
            }
            image_row = (image_row + 1) % 80;
            got = 1;
        } else if (mode == MODE_NORMAL && next_frame() && !is_unplugged()) {
            buffer[0] = 1;
            buffer[2] = pen_count;
            for (int i = 0; i < pen_count; i++) {
                unsigned char *p = buffer + 3 + i * 6;
                p[0] = pens[i][0] & 0xFF;
                p[1] = pens[i][0] >> 8;
                p[2] = pens[i][1] & 0xFF;
                p[3] = pens[i][1] >> 8;
            }
            got = 1;
        }
        pthread_mutex_unlock(&device_lock);
        if (is_unplugged())
            return 0;
    }
    if (!got)
        return 0; /* failed: the event stays unsignalled */
    if (read)
        *read = length;
    if (overlapped && overlapped->hEvent && ((EVENT *)overlapped->hEvent)->magic == EVENT_MAGIC)
        set_event(overlapped->hEvent);
    return 1;
}

/* Output reports: 2 switches the mode (byte 1) with the exposure (byte 2); 1 is a touch report. */
BOOL WriteFile(void *h, unsigned char *buffer, int length, uint32_t *written, void *overlapped)
{
    pthread_mutex_lock(&device_lock);
    int ok = is_device(h);
    if (ok && buffer[0] == 2) {
        mode = buffer[1];
        exposure = buffer[2];
        image_row = 0;
        log_line("mode %s exposure=%d", mode == MODE_NORMAL ? "normal" : mode == MODE_PAUSE ? "pause" : mode == MODE_TEST ? "test" : "unknown", exposure);
    } else if (ok && buffer[0] == 1 && length > 16) {
        char text[256] = "touch";
        for (int i = 0; i < buffer[16] && i < 2; i++) {
            unsigned char *c = buffer + 4 + i * 6;
            snprintf(text + strlen(text), sizeof text - strlen(text), " [state=%d id=%d x=%d y=%d]", c[0], c[1], c[2] | c[3] << 8, c[4] | c[5] << 8);
        }
        log_line("%s", text);
    }
    pthread_mutex_unlock(&device_lock);
    if (ok && written)
        *written = length;
    return ok;
}

/* ---- hid ---- */

static const unsigned char HID_GUID[16] = { 0xb2, 0x55, 0x1e, 0x4d, 0x6f, 0xf1, 0xcf, 0x11, 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };

void HidD_GetHidGuid(unsigned char *guid)
{
    memcpy(guid, HID_GUID, 16);
}

BOOL HidD_GetPreparsedData(void *h, void **data)
{
    *data = (void *)1;
    return is_device(h);
}

BOOL HidD_FreePreparsedData(void *data)
{
    return 1;
}

int HidP_GetCaps(void *data, uint16_t *caps)
{
    memset(caps, 0, 32 * sizeof *caps); /* HIDP_CAPS: 32 USHORTs */
    caps[2] = caps[3] = caps[4] = REPORT_LEN; /* input, output and feature report lengths */
    return 0x110000; /* HIDP_STATUS_SUCCESS */
}

BOOL HidD_GetProductString(void *h, unsigned char *buffer, int length)
{
    memset(buffer, 0, length);
    for (int i = 0; PRODUCT[i] && 2 * i + 1 < length - 2; i++)
        buffer[2 * i] = PRODUCT[i];
    return is_device(h);
}

/* Feature report 3 is the flash: 4 points, X and Y little-endian, 0xFF where it was never written. */
BOOL HidD_GetFeature(void *h, unsigned char *buffer, int length)
{
    if (!is_device(h) || buffer[0] != 3)
        return 0;
    memset(buffer + 1, 0xFF, length - 1);
    const char *path = getenv("PEN_FLASH");
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (f) {
        fread(buffer + 1, 1, length - 1, f);
        fclose(f);
    }
    return 1;
}

BOOL HidD_SetFeature(void *h, unsigned char *buffer, int length)
{
    if (!is_device(h) || buffer[0] != 3)
        return 0;
    const char *path = getenv("PEN_FLASH");
    FILE *f = path ? fopen(path, "wb") : NULL;
    if (f) {
        fwrite(buffer + 1, 1, length - 1, f);
        fclose(f);
    }
    char text[256] = "flash write";
    for (int i = 0; i < 4; i++) {
        unsigned char *p = buffer + 1 + i * 4;
        snprintf(text + strlen(text), sizeof text - strlen(text), " %d,%d", p[0] | p[1] << 8, p[2] | p[3] << 8);
    }
    log_line("%s", text);
    return f != NULL;
}

/* ---- setupapi ---- */

void *SetupDiGetClassDevs(const unsigned char *guid, const char *enumerator, void *parent, int flags)
{
    return (void *)0x5E7;
}

BOOL SetupDiEnumDeviceInterfaces(void *set, void *info, const unsigned char *guid, int index, SP_DEVICE_INTERFACE_DATA *data)
{
    if (is_unplugged() || index != 0)
        return 0;
    memcpy(data->guid, HID_GUID, 16);
    data->Flags = 1;
    return 1;
}

BOOL SetupDiGetDeviceInterfaceDetail(void *set, SP_DEVICE_INTERFACE_DATA *data, unsigned char *detail, int size, int *required, void *info)
{
    int needed = 4 + (int)sizeof DEVICE_PATH;
    if (required)
        *required = needed;
    if (!detail || size < needed)
        return 0;
    memcpy(detail + 4, DEVICE_PATH, sizeof DEVICE_PATH);
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(void *set)
{
    return 1;
}

/* ---- user32 ---- */

static const char *window_title(intptr_t hwnd, char *title, size_t size)
{
    const char *list = getenv("PEN_WINDOWS");
    intptr_t n = 0x100;
    for (const char *p = list; p && *p; n++) {
        const char *end = strchr(p, ';');
        size_t len = end ? (size_t)(end - p) : strlen(p);
        if (n == hwnd && len < size) {
            memcpy(title, p, len);
            title[len] = 0;
            return title;
        }
        p = end ? end + 1 : p + len;
    }
    return NULL;
}

void *FindWindow(const char *class_name, const char *title)
{
    char listed[256];
    for (intptr_t hwnd = 0x100; title && window_title(hwnd, listed, sizeof listed); hwnd++) {
        if (strcmp(listed, title) == 0) {
            log_line("FindWindow \"%s\" found", title);
            return (void *)hwnd;
        }
    }
    log_line("FindWindow \"%s\" none", title ? title : "");
    return NULL;
}

intptr_t SendMessage(void *hwnd, uint32_t msg, uintptr_t wparam, void *lparam)
{
    char title[256];
    if (!window_title((intptr_t)hwnd, title, sizeof title))
        return 0;
    if (msg == 74 && lparam) { /* WM_COPYDATA */
        COPYDATASTRUCT *data = lparam;
        log_line("SendMessage \"%s\" WM_COPYDATA \"%.*s\"", title, data->cbData, (char *)data->lpData);
    } else
        log_line("SendMessage \"%s\" 0x%X", title, msg);
    return 1;
}

uint32_t SendInput(uint32_t count, unsigned char *inputs, int size)
{
    static const struct { uint32_t flag; const char *name; } names[] = {
        { 0x0001, "MOVE" }, { 0x0002, "LEFTDOWN" }, { 0x0004, "LEFTUP" }, { 0x0008, "RIGHTDOWN" },
        { 0x0010, "RIGHTUP" }, { 0x8000, "ABSOLUTE" } };
    for (uint32_t i = 0; i < count; i++) {
        INPUT *input = (INPUT *)(inputs + i * size);
        char text[128] = "SendInput";
        for (size_t k = 0; k < sizeof names / sizeof names[0]; k++)
            if (input->mi.dwFlags & names[k].flag)
                snprintf(text + strlen(text), sizeof text - strlen(text), " %s", names[k].name);
        if (input->mi.dwFlags & 0x0001)
            snprintf(text + strlen(text), sizeof text - strlen(text), " dx=%d dy=%d", input->mi.dx, input->mi.dy);
        log_line("%s", text);
    }
    return count;
}

BOOL UnregisterHotKey(void *hwnd, int id)
{
    return 0;
}
