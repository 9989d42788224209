/*
 * Stand-in for the foot scanner's SDK (libEverImg.so): the scanner is a device no machine here
 * has, so this plain library lets the project's code run. It exports every entry point that
 * 001_CameraLib/src/CameraSdk.cs imports. Frames are made-up patterns that move from frame to
 * frame; captures keep the current frames; settings live in memory. Build:
 *   gcc -shared -fPIC -o stubs/EverImg/libEverImg.so stubs/EverImg/EverImg.c
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

#define SOLE_W 640
#define SOLE_H 480
#define CAP_W 640
#define CAP_H 480
#define SIDE_W 320
#define SIDE_H 240
#define HEAD 54
#define PALETTE 1024
#define SOLE_SIZE (HEAD + PALETTE + SOLE_W * SOLE_H)
#define CAP_SIZE (HEAD + CAP_W * CAP_H * 3)
#define SIDE_SIZE (HEAD + SIDE_W * SIDE_H * 3)
#define B64(n) (((n) + 2) / 3 * 4 + 1)

typedef struct { int min, max, def, value, pending; } Setting;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int ready, inverse, frame;
static uint8_t sole[SOLE_SIZE], cap[CAP_SIZE], side[SIDE_SIZE];
static char sole_b64[B64(SOLE_SIZE)], cap_b64[B64(CAP_SIZE)], side_b64[B64(SIDE_SIZE)];
static int foot_code, cap_code, foot_score, cap_score;
static const char *foot_msg = "", *cap_msg = "";
static float foot_len, front_width, arch_width, back_width;
static Setting exposure = {1, 10000, 100, 100, 100};
static Setting brightness = {-64, 64, 0, 0, 0};
static Setting contrast = {0, 100, 50, 50, 50};

static void put32(uint8_t *p, uint32_t v)
{
    p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24;
}

/* BMP file and info headers: width at bytes 18-21, height at 22-25, pixels at the end. */
static void bmp_header(uint8_t *b, int size, int w, int h, int bits, int offset)
{
    memset(b, 0, HEAD);
    b[0] = 'B'; b[1] = 'M';
    put32(b + 2, size);
    put32(b + 10, offset);
    put32(b + 14, 40);
    put32(b + 18, w);
    put32(b + 22, h);
    b[26] = 1;
    b[28] = bits;
    put32(b + 34, size - offset);
    if (bits == 8) {
        put32(b + 46, 256);
        for (int i = 0; i < 256; i++)
            put32(b + HEAD + i * 4, i * 0x010101);
    }
}

static uint8_t pixel(int x, int y, int shift)
{
    uint8_t v = (uint8_t)((x + y + frame * 8 + shift) & 0xFF);
    return inverse ? 255 - v : v;
}

static void draw_colour(uint8_t *b, int size, int w, int h)
{
    bmp_header(b, size, w, h, 24, HEAD);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            for (int c = 0; c < 3; c++)
                b[HEAD + (y * w + x) * 3 + c] = pixel(x, y, c * 85);
}

static void draw_sole(void)
{
    bmp_header(sole, SOLE_SIZE, SOLE_W, SOLE_H, 8, HEAD + PALETTE);
    for (int y = 0; y < SOLE_H; y++)
        for (int x = 0; x < SOLE_W; x++)
            sole[HEAD + PALETTE + y * SOLE_W + x] = pixel(x, y, 0);
}

static void draw_cap(void) { draw_colour(cap, CAP_SIZE, CAP_W, CAP_H); }
static void draw_side(void) { draw_colour(side, SIDE_SIZE, SIDE_W, SIDE_H); }

static void base64(const uint8_t *in, int n, char *out)
{
    static const char abc[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    int i = 0;
    for (; i + 2 < n; i += 3) {
        uint32_t v = in[i] << 16 | in[i + 1] << 8 | in[i + 2];
        *out++ = abc[v >> 18]; *out++ = abc[v >> 12 & 63]; *out++ = abc[v >> 6 & 63]; *out++ = abc[v & 63];
    }
    if (i < n) {
        uint32_t v = in[i] << 16 | (i + 1 < n ? in[i + 1] << 8 : 0);
        *out++ = abc[v >> 18]; *out++ = abc[v >> 12 & 63];
        *out++ = i + 1 < n ? abc[v >> 6 & 63] : '=';
        *out++ = '=';
    }
    *out = 0;
}

/* Draws the next frame of the one view asked for. */
static int frame_out(void (*draw)(void), const uint8_t *buf, int size, int64_t *address, int32_t *length)
{
    pthread_mutex_lock(&lock);
    if (ready) {
        frame++;
        draw();
    }
    *address = ready ? (int64_t)(intptr_t)buf : 0;
    *length = ready ? size : 0;
    pthread_mutex_unlock(&lock);
    return ready;
}

int EverFootInit(void) { pthread_mutex_lock(&lock); ready = 1; draw_sole(); draw_cap(); draw_side(); pthread_mutex_unlock(&lock); return 1; }
int EverFootUninit(void) { ready = 0; return 1; }
int EverFootInverse(void) { inverse = !inverse; return ready; }

int EverFootClear(void)
{
    pthread_mutex_lock(&lock);
    sole_b64[0] = cap_b64[0] = side_b64[0] = 0;
    foot_score = cap_score = 0;
    foot_len = front_width = arch_width = back_width = 0;
    pthread_mutex_unlock(&lock);
    return ready;
}

/* Captures the current sole and upper frames; the readings come from the sole frame's mean. */
int EverFootPickImage(void)
{
    pthread_mutex_lock(&lock);
    if (!ready) {
        foot_code = cap_code = 1;
        foot_msg = cap_msg = "device not initialised";
    } else {
        long sum = 0;
        for (int i = HEAD + PALETTE; i < SOLE_SIZE; i++)
            sum += sole[i];
        int mean = (int)(sum / (SOLE_W * SOLE_H));
        base64(sole, SOLE_SIZE, sole_b64);
        base64(cap, CAP_SIZE, cap_b64);
        foot_code = cap_code = 0;
        foot_msg = cap_msg = "ok";
        foot_score = mean * 100 / 255;
        cap_score = 100 - foot_score;
        foot_len = 200.0f + mean / 2.55f;
        front_width = foot_len * 0.40f;
        arch_width = foot_len * 0.30f;
        back_width = foot_len * 0.25f;
    }
    pthread_mutex_unlock(&lock);
    return ready;
}

int EverFootPickImageCamera(void)
{
    pthread_mutex_lock(&lock);
    if (ready)
        base64(side, SIDE_SIZE, side_b64);
    pthread_mutex_unlock(&lock);
    return ready;
}

const char *EverFootGetFootImage(void) { return sole_b64; }
const char *EverFootGetCapImage(void) { return cap_b64; }
const char *EverFootGetCameraImage(void) { return side_b64; }
int EverFootGetFootCode(void) { return foot_code; }
int EverFootGetCapCode(void) { return cap_code; }
const char *EverFootGetFootCodeStr(void) { return foot_msg; }
const char *EverFootGetCapCodeStr(void) { return cap_msg; }
int EverFootGetFootScore(void) { return foot_score; }
int EverFootGetCapScore(void) { return cap_score; }
float EverFootGetFootLen(void) { return foot_len; }
float EverFootGetFootFrontWidth(void) { return front_width; }
float EverFootGetFootArchWidth(void) { return arch_width; }
float EverFootGetFootBackWidth(void) { return back_width; }

int EverFootGetFrameFoot(int64_t *address, int32_t *size) { return frame_out(draw_sole, sole, SOLE_SIZE, address, size); }
int EverFootGetFrameCap(int64_t *address, int32_t *size) { return frame_out(draw_cap, cap, CAP_SIZE, address, size); }
int EverFootGetFrameCamera(int64_t *address, int32_t *size) { return frame_out(draw_side, side, SIDE_SIZE, address, size); }

/* -1000 only reads the range and the current value; a value in range waits for ConfigCapture. */
static int set(Setting *s, int *min, int *max, int *value)
{
    pthread_mutex_lock(&lock);
    int ok = 1;
    *min = s->min;
    *max = s->max;
    if (*value == -1000)
        *value = s->value;
    else if (*value >= s->min && *value <= s->max)
        s->pending = *value;
    else
        ok = 0;
    pthread_mutex_unlock(&lock);
    return ok;
}

int EverFootSetExposure(int *min, int *max, int *value) { return set(&exposure, min, max, value); }
int EverFootSetBrightness(int *min, int *max, int *value) { return set(&brightness, min, max, value); }
int EverFootSetContrast(int *min, int *max, int *value) { return set(&contrast, min, max, value); }

int EverFootConfigCapture(void)
{
    pthread_mutex_lock(&lock);
    exposure.value = exposure.pending;
    brightness.value = brightness.pending;
    contrast.value = contrast.pending;
    pthread_mutex_unlock(&lock);
    return 1;
}

int EverFootConfigReset(int *b, int *c, int *e)
{
    pthread_mutex_lock(&lock);
    *b = brightness.value = brightness.pending = brightness.def;
    *c = contrast.value = contrast.pending = contrast.def;
    *e = exposure.value = exposure.pending = exposure.def;
    pthread_mutex_unlock(&lock);
    return 1;
}
