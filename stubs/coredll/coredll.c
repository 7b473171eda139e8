/*
 * Stand-in for the Windows CE device's system library coredll.dll, so the client runs under Mono.
 * Mono loads it as libcoredll.so for [DllImport("coredll.dll")]. Only the functions the project
 * reaches are here. Errors are Win32 codes left in errno, which Marshal.GetLastWin32Error reads.
 * Text through an HDC goes to libgdiplus: the HDC is its GpGraphics and the HFONT its GpFont.
 */
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <time.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_DATA 13
#define ERROR_ALREADY_EXISTS 183
#define WAIT_TIMEOUT 0x102
#define DT_WORDBREAK 0x10

/* ---- named mutex: a file in the temp folder, locked for the life of the process ---- */

int CreateMutex(void *attributes, int initialOwner, const char *name)
{
    const char *dir = getenv("TMPDIR");
    char path[PATH_MAX];
    int n = snprintf(path, sizeof path, "%s/coredll-mutex-", dir ? dir : "/tmp");
    snprintf(path + n, sizeof path - n, "%s", name);
    for (char *p = path + n; *p; p++)
        if (*p == '/')
            *p = '_';
    int fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0600);
    if (fd < 0)
        return 0;
    errno = flock(fd, LOCK_EX | LOCK_NB) == 0 ? 0 : ERROR_ALREADY_EXISTS;
    return fd;
}

/* ---- data protection bound to /etc/machine-id and the entropy ---- */

typedef struct { int cbData; unsigned char *pbData; } DATA_BLOB;

static const unsigned char MAGIC[4] = { 'T', 'C', 'E', '1' };
#define HEADER 12 /* MAGIC, then a 64-bit keyed checksum of the plain text */

static uint64_t fnv(uint64_t h, const unsigned char *p, int n)
{
    while (n-- > 0)
        h = (h ^ *p++) * 0x100000001b3ULL;
    return h;
}

/* The key: a hash of the machine id and the entropy. Returns 0 when the id cannot be read. */
static int machine_key(const DATA_BLOB *entropy, uint64_t *key)
{
    unsigned char id[64];
    FILE *f = fopen("/etc/machine-id", "r");
    if (!f) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    int n = (int) fread(id, 1, sizeof id, f);
    fclose(f);
    *key = fnv(0xcbf29ce484222325ULL, id, n);
    *key = fnv(*key ^ 0xff, entropy ? entropy->pbData : NULL, entropy ? entropy->cbData : 0);
    return 1;
}

/* XORs a keystream (splitmix64 from the key) over the data; applying it twice restores it. */
static void transform(uint64_t key, unsigned char *p, int n)
{
    for (int i = 0; i < n; i += 8) {
        uint64_t z = (key += 0x9e3779b97f4a7c15ULL);
        z = (z ^ (z >> 30)) * 0xbf58476d1ce4e5b9ULL;
        z = (z ^ (z >> 27)) * 0x94d049bb133111ebULL;
        z ^= z >> 31;
        for (int k = 0; k < 8 && i + k < n; k++)
            p[i + k] ^= (unsigned char) (z >> (8 * k));
    }
}

int CryptProtectData(DATA_BLOB *in, const void *description, DATA_BLOB *entropy, void *reserved,
                     void *prompt, int flags, DATA_BLOB *out)
{
    uint64_t key;
    if (!machine_key(entropy, &key))
        return 0;
    unsigned char *p = malloc(HEADER + in->cbData);
    if (!p) {
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return 0;
    }
    uint64_t check = fnv(key, in->pbData, in->cbData);
    memcpy(p, MAGIC, 4);
    memcpy(p + 4, &check, 8);
    memcpy(p + HEADER, in->pbData, in->cbData);
    transform(key, p + HEADER, in->cbData);
    out->cbData = HEADER + in->cbData;
    out->pbData = p;
    errno = 0;
    return 1;
}

int CryptUnprotectData(DATA_BLOB *in, void *description, DATA_BLOB *entropy, void *reserved,
                       void *prompt, int flags, DATA_BLOB *out)
{
    uint64_t key, check;
    if (!machine_key(entropy, &key))
        return 0;
    if (in->cbData < HEADER || memcmp(in->pbData, MAGIC, 4) != 0) {
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    int n = in->cbData - HEADER;
    unsigned char *p = malloc(n ? n : 1);
    if (!p) {
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return 0;
    }
    memcpy(p, in->pbData + HEADER, n);
    transform(key, p, n);
    memcpy(&check, in->pbData + 4, 8);
    if (fnv(key, p, n) != check) {
        free(p);
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    out->cbData = n;
    out->pbData = p;
    errno = 0;
    return 1;
}

/* ---- FormatMessage with FORMAT_MESSAGE_ALLOCATE_BUFFER: *buffer receives a malloc'd text ---- */

int FormatMessage(int flags, void **source, int messageId, int languageId, char **buffer, int size,
                  void **arguments)
{
    const char *text;
    switch (messageId) {
    case ERROR_FILE_NOT_FOUND: text = "The system cannot find the file specified."; break;
    case ERROR_NOT_ENOUGH_MEMORY: text = "Not enough storage is available to process this command."; break;
    case ERROR_INVALID_DATA: text = "The data is invalid."; break;
    case ERROR_ALREADY_EXISTS: text = "Cannot create a file when that file already exists."; break;
    default: text = strerror(messageId);
    }
    *buffer = strdup(text);
    return (int) strlen(text);
}

/* ---- text drawing: font and colours kept per DC, drawn through libgdiplus ---- */

typedef struct { float X, Y, Width, Height; } RectF;
typedef struct { int left, top, right, bottom; } RECT;
extern int GdipGetDC(void *graphics, void **hdc);
extern int GdipReleaseDC(void *graphics, void *hdc);
extern int GdipCreateSolidFill(unsigned int argb, void **brush);
extern int GdipDeleteBrush(void *brush);
extern int GdipCreateStringFormat(int flags, unsigned short language, void **format);
extern int GdipDeleteStringFormat(void *format);
extern int GdipDrawString(void *graphics, const unsigned short *text, int length, void *font,
                          const RectF *layout, void *format, void *brush);
extern int GdipMeasureString(void *graphics, const unsigned short *text, int length, void *font,
                             const RectF *layout, void *format, RectF *box, int *fitted, int *lines);

/* The last few DCs seen; a new one takes the oldest slot with black text on white. */
static struct { void *hdc, *font; int text, back; } dcs[16];
static int nextDc;

static int dc(void *hdc)
{
    for (int i = 0; i < 16; i++)
        if (dcs[i].hdc == hdc)
            return i;
    int i = nextDc++ % 16;
    dcs[i].hdc = hdc, dcs[i].font = NULL, dcs[i].text = 0, dcs[i].back = 0xffffff;
    return i;
}

void *SelectObject(void *hdc, void *font)
{
    int i = dc(hdc);
    void *old = dcs[i].font;
    dcs[i].font = font;
    return old;
}

/* Under Mono a font handle from Font.ToHfont is the Font's own GpFont, which the Font frees, so
 * there is nothing to delete here. */
int DeleteObject(void *object)
{
    return 1;
}

int SetTextColor(void *hdc, int color)
{
    int i = dc(hdc), old = dcs[i].text;
    dcs[i].text = color;
    return old;
}

int SetBkColor(void *hdc, int color)
{
    int i = dc(hdc), old = dcs[i].back;
    dcs[i].back = color;
    return old;
}

/* UTF-8 (as Mono passes the string) to UTF-16; returns the number of units written. */
static int utf16(const unsigned char *s, unsigned short *w)
{
    int n = 0;
    while (*s) {
        unsigned int c = *s++, more = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
        c &= more ? 0x3f >> more : 0x7f;
        while (more-- && (*s & 0xc0) == 0x80)
            c = c << 6 | (*s++ & 0x3f);
        if (c > 0xffff)
            c -= 0x10000, w[n++] = 0xd800 | c >> 10, c = 0xdc00 | (c & 0x3ff);
        w[n++] = c;
    }
    return n;
}

/* Draws the text in the rectangle in the DC's font and text colour, wrapping words only with
 * DT_WORDBREAK; returns the height of the text. */
int DrawText(void *hdc, const char *text, int count, RECT *rect, int format)
{
    int i = dc(hdc), height = 0;
    unsigned short *w = malloc(2 * strlen(text) + 2);
    int n = utf16((const unsigned char *) text, w);
    RectF layout = { rect->left, rect->top, rect->right - rect->left, rect->bottom - rect->top }, box;
    unsigned int c = dcs[i].text, argb = 0xff000000 | (c & 0xff) << 16 | (c & 0xff00) | (c >> 16 & 0xff);
    void *brush, *sf, *again;
    GdipReleaseDC(hdc, hdc);
    GdipCreateStringFormat(format & DT_WORDBREAK ? 0 : 0x1000 /* NoWrap */, 0, &sf);
    GdipCreateSolidFill(argb, &brush);
    if (GdipDrawString(hdc, w, n, dcs[i].font, &layout, sf, brush) == 0
        && GdipMeasureString(hdc, w, n, dcs[i].font, &layout, sf, &box, NULL, NULL) == 0)
        height = (int) (box.Height + 0.5f);
    GdipDeleteBrush(brush);
    GdipDeleteStringFormat(sf);
    GdipGetDC(hdc, &again);
    free(w);
    return height;
}

/* ---- keys and windows ---- */

int GetAsyncKeyState(int key)
{
    return 0; /* no key is held */
}

void *GetActiveWindow(void)
{
    return NULL;
}

/* ---- events: a mutex and condition variable; named events are shared within the process ---- */

typedef struct event {
    pthread_mutex_t lock;
    pthread_cond_t cond;
    int manual, signaled;
    char *name;
    struct event *next;
} event;

static event *named;
static pthread_mutex_t namedLock = PTHREAD_MUTEX_INITIALIZER;

void *CreateEvent(void *attributes, int manualReset, int initialState, const char *name)
{
    pthread_mutex_lock(&namedLock);
    event *e = named;
    while (e && !(name && strcmp(e->name, name) == 0))
        e = e->next;
    if (e) {
        pthread_mutex_unlock(&namedLock);
        errno = ERROR_ALREADY_EXISTS;
        return e;
    }
    e = calloc(1, sizeof *e);
    pthread_mutex_init(&e->lock, NULL);
    pthread_cond_init(&e->cond, NULL);
    e->manual = manualReset, e->signaled = initialState;
    if (name)
        e->name = strdup(name), e->next = named, named = e;
    pthread_mutex_unlock(&namedLock);
    errno = 0;
    return e;
}

/* Waits up to the time in milliseconds (-1 is INFINITE); returns 0 when signalled. */
int WaitForSingleObject(event *e, int milliseconds)
{
    struct timespec end;
    clock_gettime(CLOCK_REALTIME, &end);
    end.tv_sec += milliseconds / 1000;
    end.tv_nsec += milliseconds % 1000 * 1000000L;
    if (end.tv_nsec >= 1000000000L)
        end.tv_sec++, end.tv_nsec -= 1000000000L;
    pthread_mutex_lock(&e->lock);
    int timedOut = 0;
    while (!e->signaled && !timedOut)
        timedOut = milliseconds == -1 ? pthread_cond_wait(&e->cond, &e->lock)
                                      : pthread_cond_timedwait(&e->cond, &e->lock, &end) != 0;
    if (!timedOut && !e->manual)
        e->signaled = 0;
    pthread_mutex_unlock(&e->lock);
    return timedOut ? WAIT_TIMEOUT : 0;
}
