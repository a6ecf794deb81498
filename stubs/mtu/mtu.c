/*
 * Stand-in for the MTU / MTU2 camera and its driver mtu.dll, so that DalneBex runs without the camera.
 * Only the functions that DalneBex calls. It offers three cameras (MTU, MTU2, USB Camera) that give
 * moving colour bars: 10-bit Bayer samples for MTU and MTU2, YUY2 for the USB camera.
 * The brightness follows LED, gain and shutter; the colour channels follow the digital gains.
 */
#include <stdio.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
static double now_sec(void) { return GetTickCount64() / 1000.0; }
static void sleep_sec(double s) { Sleep((DWORD)(s * 1000)); }
#else
#include <time.h>
#define EXPORT
static double now_sec(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec + t.tv_nsec / 1e9; }
static void sleep_sec(double s) { struct timespec t = { (time_t)s, (long)((s - (time_t)s) * 1e9) }; nanosleep(&t, NULL); }
#endif

#define CAMERAS 3
#define FORMATS 3
#define FPS 30

static const int sizes[FORMATS][2] = { { 1280, 720 }, { 656, 408 }, { 328, 204 } };

/* Default digital gains (greenR, red, blue, greenB) of Mtu.cs give a white picture. */
static const double unity[4] = { 266, 378, 494, 270 };

typedef struct
{
    int open, width, height;
    double fps, next;               /* frame rate, time of the next frame */
    long frame;
    int led, gain, exposure, defect, shading;
    unsigned short shutter, dgain[4];
} CAMERA;

static CAMERA cams[CAMERAS] = {
    { 0, 0, 0, 0, 0, 0, 0, 150, -6, 0, 0, 1406, { 266, 378, 494, 270 } },
    { 0, 0, 0, 0, 0, 0, 0, 150, -6, 1, 0, 1406, { 266, 378, 494, 270 } },
    { 0, 0, 0, 0, 0, 0, 0, 150, -6, 0, 0, 1406, { 266, 378, 494, 270 } },
};

static FILE *rewrite_file;
static long rewrite_size, rewrite_read;
static double rewrite_start;

static CAMERA *cam(int id) { return (id >= 0 && id < CAMERAS) ? &cams[id] : NULL; }

static int put(char *buf, int size, const char *text)
{
    if (size <= 0) { return 0; }
    strncpy(buf, text, size - 1);
    buf[size - 1] = 0;
    return 1;
}

static int clip(double v, int max) { return v < 0 ? 0 : (v > max ? max : (int)v); }

EXPORT int MtuGetDevice(char *devicename, int size)
{
    put(devicename, size, "MTU,MTU2,USB Camera");
    return CAMERAS;
}

EXPORT int MtuGetFormat(int id, char *format, int size)
{
    char text[256] = "";
    int i;
    if (!cam(id)) { return 0; }
    for (i = 0; i < FORMATS; i++)
    {
        sprintf(text + strlen(text), "%s%d,%d,%d,%d,YUY2", i ? "," : "", i, sizes[i][0], sizes[i][1], FPS);
    }
    return put(format, size, text);
}

EXPORT int MtuOpen(int id, int width, int height, double fps, char *type)
{
    CAMERA *c = cam(id);
    int i;
    if (!c) { return -1; }
    for (i = 0; i < FORMATS; i++)
    {
        if (sizes[i][0] == width && sizes[i][1] == height)
        {
            c->open = 1;
            c->width = width;
            c->height = height;
            c->fps = fps;
            c->next = now_sec();
            return 0;
        }
    }
    return -1;
}

EXPORT void MtuClose(int id)
{
    if (cam(id)) { cam(id)->open = 0; }
}

EXPORT int MtuGetBufferSize(int id)
{
    CAMERA *c = cam(id);
    return (c && c->open) ? c->width * c->height * 2 : 0;
}

/* One frame each 1/fps seconds: colour bars sliding sideways. */
EXPORT int MtuReceiveImage(int id, unsigned char *data)
{
    static const double bars[8][3] = { { 1, 1, 1 }, { 1, 1, 0 }, { 0, 1, 1 }, { 0, 1, 0 }, { 1, 0, 1 }, { 1, 0, 0 }, { 0, 0, 1 }, { 0, 0, 0 } };
    CAMERA *c = cam(id);
    double wait, level, rgb[8][4];
    int x, y, b;
    if (!c || !c->open) { return 0; }
    wait = c->next - now_sec();
    if (wait > 0) { sleep_sec(wait); }
    c->next = (wait > -1.0 ? c->next : now_sec()) + 1.0 / c->fps;
    c->frame++;

    /* 0..255 of each bar: r, g (greenR), b, g (greenB) */
    level = 128.0 * (1.0 + c->led / 16.0) * (c->gain / 150.0) * (c->shutter / 1406.0);
    for (b = 0; b < 8; b++)
    {
        rgb[b][0] = level * bars[b][0] * c->dgain[1] / unity[1];
        rgb[b][1] = level * bars[b][1] * c->dgain[0] / unity[0];
        rgb[b][2] = level * bars[b][2] * c->dgain[2] / unity[2];
        rgb[b][3] = level * bars[b][1] * c->dgain[3] / unity[3];
    }
    for (y = 0; y < c->height; y++)
    {
        for (x = 0; x < c->width; x++)
        {
            double *p = rgb[((x + c->frame * 4) % c->width) * 8 / c->width];
            unsigned char *d = data + (y * c->width + x) * 2;
            if (id < 2)     /* Bayer: R at even row and column, B at odd row and column */
            {
                int v = clip(((y & 1) == 0 ? ((x & 1) == 0 ? p[0] : p[1]) : ((x & 1) == 1 ? p[2] : p[3])) * 4, 1023);
                d[0] = v & 0xff;
                d[1] = v >> 8;
            }
            else            /* YUY2: Y0 U Y1 V */
            {
                double r = clip(p[0], 255), g = clip(p[1], 255), bl = clip(p[2], 255);
                d[0] = clip(16 + 0.257 * r + 0.504 * g + 0.098 * bl, 255);
                d[1] = (x & 1) == 0 ? clip(128 - 0.148 * r - 0.291 * g + 0.439 * bl, 255) : clip(128 + 0.439 * r - 0.368 * g - 0.071 * bl, 255);
            }
        }
    }
    return 1;
}

EXPORT int MtuSetLed(int id, int level) { return cam(id) ? (cam(id)->led = level, 1) : 0; }
EXPORT int MtuSetGain(int id, int level) { return cam(id) ? (cam(id)->gain = level, 1) : 0; }
EXPORT int MtuSetExposure(int id, int level) { return cam(id) ? (cam(id)->exposure = level, 1) : 0; }
EXPORT int MtuSetShutter(int id, unsigned short data) { return cam(id) ? (cam(id)->shutter = data, 1) : 0; }
EXPORT int MtuSetPixelDefectOnOff(int id, int onoff) { return cam(id) ? (cam(id)->defect = onoff, 1) : 0; }
EXPORT int MtuSetShadingCorrectionOnOff(int id, int onoff) { return cam(id) ? (cam(id)->shading = onoff, 1) : 0; }

EXPORT int MtuSetDigitalGain(int id, unsigned short greenR, unsigned short red, unsigned short blue, unsigned short greenB)
{
    CAMERA *c = cam(id);
    if (!c) { return 0; }
    c->dgain[0] = greenR;
    c->dgain[1] = red;
    c->dgain[2] = blue;
    c->dgain[3] = greenB;
    return 1;
}

EXPORT int MtuGetSerialNo(int id, unsigned int *serial)
{
    if (!cam(id)) { return 0; }
    *serial = 0x5700 + id;
    return 1;
}

EXPORT int MtuVersion(int id, char *version, int size) { return cam(id) ? put(version, size, "stand-in camera 1.0") : 0; }
EXPORT int MtuDLLVersion(char *version, int size) { return put(version, size, "mtu.dll stand-in 1.0"); }
EXPORT int MtuUSBMode(int id, unsigned char *usb) { return cam(id) ? (*usb = 3, 1) : 0; }
EXPORT int MtuTemperature(int id, int no, int *temp) { return cam(id) ? (*temp = 35, 1) : 0; }

/* Firmware update: the file is read on by one step each MtuSoftRewriteState call. */
EXPORT int MtuSoftRewrite(int id, const char *filename)
{
    if (!cam(id)) { return 0; }
    if (rewrite_file) { fclose(rewrite_file); }
    rewrite_file = fopen(filename, "rb");
    if (!rewrite_file) { return 0; }
    fseek(rewrite_file, 0, SEEK_END);
    rewrite_size = ftell(rewrite_file);
    rewrite_read = 0;
    fseek(rewrite_file, 0, SEEK_SET);
    rewrite_start = now_sec();
    return 1;
}

EXPORT int MtuSoftRewriteState(int id, int *time, float *percent)
{
    char step[4096];
    size_t n;
    int ret;
    if (!rewrite_file) { return -1; }
    n = fread(step, 1, sizeof(step), rewrite_file);
    rewrite_read += (long)n;
    *time = (int)(now_sec() - rewrite_start);
    *percent = rewrite_size ? 100.0f * rewrite_read / rewrite_size : 100.0f;
    if (n == sizeof(step)) { return 1; }
    ret = ferror(rewrite_file) ? -1 : 0;
    fclose(rewrite_file);
    rewrite_file = NULL;
    return ret;
}
