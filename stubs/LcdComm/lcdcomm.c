/*
 * Stand-in for the vendor's device library LcdComm.dll (the LCD screens and fan hub on USB).
 * Built by stubs/LcdComm/LcdComm.targets as libLcdComm.so, the name Mono finds for DllWrapper's
 * [DllImport("LcdComm.dll")].
 *
 * The devices are read from the text file named by LCDCOMM_DEVICES (default devices.txt in the
 * current folder) on each GetDevices, GetDevicesDegree, GetFanSpeed, GetVersion and DeviceChange
 * call, so editing it plugs and unplugs screens. Lines ('#' starts a comment):
 *   screen <slot 0..11> <width> <height> <uuid, 8 hex digits> <degree 0..3> <version major.minor>
 *   fan <index 0..5> <rpm>
 * Bit 0 of the first UUID byte is the screen type: 0 streamed video screen, 1 button screen.
 *
 * What the calls send is written to the folder named by LCDCOMM_OUT (default lcdcomm-out), one
 * file per screen slot and kind:
 *   slot<N>-frame.jpg  last DirPlayOneFrame JPEG        slot<N>-info.bmp  last SetDisplayInfo BGRA
 *   slot<N>-theme.jpg  last SetDisplayVideo frame       slot<N>-theme.txt upload counts
 *   slot<N>-rotate.txt rotate and brightness            fans.txt, flowmode.txt
 */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define SLOTS 12
#define FANS 6

typedef struct {
    unsigned width, height, degree, major, minor;
    unsigned char uuid[4];
} Screen;

typedef struct {
    unsigned downloads, frames, over, frameQty, fileSize, frameRate;
} Upload;

static pthread_mutex_t mutex = PTHREAD_MUTEX_INITIALIZER;
static Screen screens[SLOTS];
static unsigned fanRpm[FANS];
static Upload uploads[SLOTS];

static const char *setting(const char *name, const char *def)
{
    const char *value = getenv(name);
    return value && *value ? value : def;
}

/* Reads the device file into screens and fanRpm; 0 when it cannot be opened. */
static int read_devices(void)
{
    FILE *f = fopen(setting("LCDCOMM_DEVICES", "devices.txt"), "r");
    char line[256];
    memset(screens, 0, sizeof(screens));
    memset(fanRpm, 0, sizeof(fanRpm));
    if (!f) {
        return 0;
    }
    while (fgets(line, sizeof(line), f)) {
        unsigned slot, width, height, uuid, degree, major = 0, minor = 0, rpm;
        if (sscanf(line, " screen %u %u %u %x %u %u.%u", &slot, &width, &height, &uuid, &degree, &major, &minor) >= 5 && slot < SLOTS) {
            Screen *s = &screens[slot];
            s->width = width;
            s->height = height;
            s->degree = degree & 3;
            s->major = major;
            s->minor = minor;
            s->uuid[0] = uuid >> 24;
            s->uuid[1] = uuid >> 16;
            s->uuid[2] = uuid >> 8;
            s->uuid[3] = uuid;
        } else if (sscanf(line, " fan %u %u", &slot, &rpm) == 2 && slot < FANS) {
            fanRpm[slot] = rpm;
        }
    }
    fclose(f);
    return 1;
}

/* The slot of a device number (slot + 1) that has a screen, else -1; the caller holds mutex. */
static int slot_locked(unsigned index)
{
    if (index < 1 || index > SLOTS) {
        return -1;
    }
    return screens[index - 1].width && screens[index - 1].height ? (int)index - 1 : -1;
}

static int slot_of(unsigned index)
{
    int slot;
    pthread_mutex_lock(&mutex);
    slot = slot_locked(index);
    pthread_mutex_unlock(&mutex);
    return slot;
}

/* Writes a file of the output folder whole: to a temporary name, then renamed over the old one. */
static void write_out(const char *name, const void *head, size_t headSize, const void *data, size_t size)
{
    const char *dir = setting("LCDCOMM_OUT", "lcdcomm-out");
    char path[1024], tmp[1040];
    FILE *f;
    if (mkdir(dir, 0777) != 0 && errno != EEXIST) {
        return;
    }
    snprintf(path, sizeof(path), "%s/%s", dir, name);
    snprintf(tmp, sizeof(tmp), "%s.tmp", path);
    f = fopen(tmp, "wb");
    if (!f) {
        return;
    }
    if (headSize) {
        fwrite(head, 1, headSize, f);
    }
    if (size) {
        fwrite(data, 1, size, f);
    }
    fclose(f);
    rename(tmp, path);
}

static void write_text(const char *name, const char *text)
{
    write_out(name, NULL, 0, text, strlen(text));
}

static void put32(unsigned char *p, unsigned v)
{
    p[0] = v;
    p[1] = v >> 8;
    p[2] = v >> 16;
    p[3] = v >> 24;
}

void SetUsbID(int comVID, int comPID, int boxVID, int boxPID, int JT573)
{
}

void DeviceChange(void)
{
    pthread_mutex_lock(&mutex);
    read_devices();
    pthread_mutex_unlock(&mutex);
}

/* 2-byte header (screen count, big-endian), then per slot i at 2 + 8i: width, height (u16 BE), UUID. */
void GetDevices(unsigned char *pDeviceList)
{
    int i, count = 0;
    memset(pDeviceList, 0, 100);
    pthread_mutex_lock(&mutex);
    read_devices();
    for (i = 0; i < SLOTS; i++) {
        unsigned char *p = pDeviceList + 2 + 8 * i;
        if (!screens[i].width || !screens[i].height) {
            continue;
        }
        count++;
        p[0] = screens[i].width >> 8;
        p[1] = screens[i].width;
        p[2] = screens[i].height >> 8;
        p[3] = screens[i].height;
        memcpy(p + 4, screens[i].uuid, 4);
    }
    pthread_mutex_unlock(&mutex);
    pDeviceList[0] = count >> 8;
    pDeviceList[1] = count;
}

void GetDevicesDegree(unsigned char *pDeviceDegree)
{
    int i;
    memset(pDeviceDegree, 0, 100);
    pthread_mutex_lock(&mutex);
    read_devices();
    for (i = 0; i < SLOTS; i++) {
        pDeviceDegree[i] = screens[i].degree;
    }
    pthread_mutex_unlock(&mutex);
}

unsigned GetVersion(unsigned index)
{
    unsigned version = 0;
    int slot;
    pthread_mutex_lock(&mutex);
    read_devices();
    slot = slot_locked(index);
    if (slot >= 0) {
        version = (screens[slot].major << 16) | (screens[slot].minor & 0xffff);
    }
    pthread_mutex_unlock(&mutex);
    return version;
}

/* 6 x u16 BE rpm; 1 when the device file was read. */
unsigned GetFanSpeed(unsigned char *pSpeedList)
{
    int i, ok;
    pthread_mutex_lock(&mutex);
    ok = read_devices();
    for (i = 0; i < FANS; i++) {
        pSpeedList[2 * i] = fanRpm[i] >> 8;
        pSpeedList[2 * i + 1] = fanRpm[i];
    }
    pthread_mutex_unlock(&mutex);
    return ok;
}

unsigned SetFanSpeed(unsigned char *pSpeedList)
{
    char text[128];
    snprintf(text, sizeof(text), "percent %u %u %u %u %u %u\n", pSpeedList[0], pSpeedList[1], pSpeedList[2],
             pSpeedList[3], pSpeedList[4], pSpeedList[5]);
    write_text("fans.txt", text);
    return 1;
}

unsigned SetFlowMode(unsigned mode)
{
    char text[64];
    snprintf(text, sizeof(text), "mode %u fan %u light %u\n", mode, mode & 1, (mode >> 1) & 1);
    write_text("flowmode.txt", text);
    return 1;
}

unsigned SetRotate(unsigned index, unsigned rotate, unsigned brightness)
{
    char name[64], text[64];
    int slot = slot_of(index);
    if (slot < 0) {
        return 0;
    }
    snprintf(name, sizeof(name), "slot%d-rotate.txt", slot);
    snprintf(text, sizeof(text), "rotate %u\nbrightness %u\n", rotate, brightness);
    write_text(name, text);
    return 1;
}

void BreatheSignel(void)
{
}

unsigned DirPlayOneFrame(unsigned index, unsigned char *pJpeg, unsigned size, unsigned zoom)
{
    char name[64];
    int slot = slot_of(index);
    if (slot < 0) {
        return 0;
    }
    snprintf(name, sizeof(name), "slot%d-frame.jpg", slot);
    write_out(name, NULL, 0, pJpeg, size);
    return 1;
}

/* 32-bit BMP, rows top-down (negative height), from the BGRA bytes as they are sent. */
unsigned SetDisplayInfo(unsigned index, unsigned char *pARGB, unsigned byteSize, unsigned xPos, unsigned yPos)
{
    unsigned char head[54] = {'B', 'M'};
    char name[64];
    unsigned width = 320, height = byteSize / 4 / 320;
    int slot = slot_of(index);
    if (slot < 0 || height == 0) {
        return 0;
    }
    put32(head + 2, 54 + width * height * 4);
    put32(head + 10, 54);
    put32(head + 14, 40);
    put32(head + 18, width);
    put32(head + 22, -(int)height);
    head[26] = 1;
    head[28] = 32;
    put32(head + 34, width * height * 4);
    snprintf(name, sizeof(name), "slot%d-info.bmp", slot);
    write_out(name, head, sizeof(head), pARGB, width * height * 4);
    return 1;
}

static void write_upload(int slot)
{
    char name[64], text[256];
    Upload *u = &uploads[slot];
    snprintf(name, sizeof(name), "slot%d-theme.txt", slot);
    snprintf(text, sizeof(text), "download %u\nframeQty %u\nfileSize %u\nframeRate %u\nframes %u\nover %u\n",
             u->downloads, u->frameQty, u->fileSize, u->frameRate, u->frames, u->over);
    write_text(name, text);
}

/* Starts a theme upload: frames counts the SetDisplayVideo calls since. */
unsigned SetVideoDownload(unsigned index, unsigned frameQty, unsigned fileSize, unsigned frameRate)
{
    int slot = slot_of(index);
    if (slot < 0) {
        return 0;
    }
    uploads[slot].downloads++;
    uploads[slot].frameQty = frameQty;
    uploads[slot].fileSize = fileSize;
    uploads[slot].frameRate = frameRate;
    uploads[slot].frames = 0;
    write_upload(slot);
    return 1;
}

unsigned SetDisplayVideo(unsigned index, unsigned char *pJpeg, unsigned byteSize)
{
    char name[64];
    int slot = slot_of(index);
    if (slot < 0) {
        return 0;
    }
    uploads[slot].frames++;
    snprintf(name, sizeof(name), "slot%d-theme.jpg", slot);
    write_out(name, NULL, 0, pJpeg, byteSize);
    write_upload(slot);
    return 1;
}

unsigned SetVideoOver(unsigned index)
{
    int slot = slot_of(index);
    if (slot < 0) {
        return 0;
    }
    uploads[slot].over++;
    write_upload(slot);
    return 1;
}
