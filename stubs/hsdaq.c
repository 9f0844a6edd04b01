/*
 * STAND-IN, not part of the product: a plain stand-in for the native driver libhsdaq and for the
 * ET-7H24 module it talks to, neither of which can be had here. It exports the entry points that
 * HSDAQNet binds and keeps a simulated module in memory; it makes no network traffic at all.
 * A module answers at every loopback address (text starting "127."). Built by stubs/hsdaq.targets.
 */
#include <math.h>
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define VERSION "1.0.0 stand-in"
#define MODEL "ET-7H24"
#define BUFFER_VALUES 1048576ULL
#define STATUS_OVERRUN 0x20
#define STATUS_BLOCK_READY 0x80
#define TRIGGER_ANALOG 6
#define MAX_AI 8
#define MAX_SYNC 64
#define MAX_CONFIG 64
#define PULSES_PER_SECOND 1000.0

enum { ERR_NONE, ERR_NO_MODULE, ERR_HANDLE, ERR_PARAM, ERR_OVERRUN, ERR_FULL };
static const char *messages[] = { "no error", "no module at that address", "invalid device handle",
    "invalid parameter", "buffer overrun", "no room left for another setting" };

/* HSIO.SYNC_IN_TYPE */
enum { SYNC_AI, SYNC_AI_HEX, SYNC_WORD_DI_CNT, SYNC_WORD_CNT, SYNC_DWORD_DI_CNT, SYNC_DWORD_CNT,
       SYNC_DI, SYNC_DO };

typedef void (*callback)(intptr_t);

typedef struct { int type, param, value, len; char text[256]; } setting;

typedef struct device {
    struct device *next;
    char ip[64];
    /* analog input: values are counted from the scan's first value; made and read run on */
    short chCnt, gain, trigMode, transMethod, autoRun;
    int rate;
    uint32_t targetCnt;
    bool scanning, overrun;
    double start, stop;
    uint64_t made, read;
    /* analog trigger */
    int analogMode, trigChannels;
    uint8_t falls[MAX_AI];
    float high[MAX_AI], low[MAX_AI];
    uint32_t left, right, trigReserved, delay, delayReserved;
    bool armed[MAX_AI];
    int64_t checked, trigFrame;
    /* event callback */
    callback fn;
    intptr_t arg;
    uint16_t eventParam;
    /* synchronized input */
    uint32_t syncHeader, syncOptions, syncReserved;
    uint16_t syncCh[MAX_SYNC], syncType[MAX_SYNC], syncCnt;
    bool syncOn;
    uint64_t syncRead;
    setting settings[MAX_CONFIG];
    int settingCnt;
    /* kept between connections in the state file */
    uint32_t dout;
    float ao[2];
    int encMode, encLpf, encXor;
    double encClear;
} device;

static uint32_t last_error;
static device *devices;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static bool fail(uint32_t code)
{
    last_error = code;
    return false;
}

static device *find(device *h)
{
    pthread_mutex_lock(&lock);
    device *d = devices;
    while (d && d != h)
        d = d->next;
    pthread_mutex_unlock(&lock);
    if (!d)
        last_error = ERR_HANDLE;
    return d;
}

/* ---- the state a powered module keeps: one small file per address ---- */

static void state_path(const device *d, char *path, size_t size)
{
    const char *tmp = getenv("TMPDIR");
    int n = snprintf(path, size, "%s/hsdaq-", tmp && *tmp ? tmp : "/tmp");
    for (const char *c = d->ip; *c && n < (int)size - 7; c++)
        path[n++] = (*c == '.' || (*c >= '0' && *c <= '9')) ? *c : '_';
    strcpy(path + n, ".state");
}

static void load(device *d)
{
    char path[512];
    state_path(d, path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f || fscanf(f, "%u %f %f %d %d %d %lf", &d->dout, &d->ao[0], &d->ao[1], &d->encMode,
                     &d->encLpf, &d->encXor, &d->encClear) != 7)
        d->encClear = now();
    if (f)
        fclose(f);
}

static bool save(const device *d)
{
    char path[512];
    state_path(d, path, sizeof path);
    FILE *f = fopen(path, "w");
    if (f) {
        fprintf(f, "%u %.9g %.9g %d %d %d %.6f\n", d->dout, d->ao[0], d->ao[1], d->encMode,
                d->encLpf, d->encXor, d->encClear);
        fclose(f);
    }
    return true;
}

/* ---- the signal and the scan ---- */

static double signal_at(int64_t frame, int ch)
{
    return 2.5 + 2.0 * sin(2 * M_PI * frame / 100.0 + ch * M_PI / 2);
}

static uint32_t code_of(double volts)
{
    double c = volts / 5.0 * 65535.0 + 0.5;
    return c < 0 ? 0 : c > 65535 ? 65535 : (uint32_t)c;
}

static uint32_t encoder_at(const device *d, double t)
{
    return t > d->encClear ? (uint32_t)((t - d->encClear) * PULSES_PER_SECOND) : 0;
}

/* frames made since the scan started, at sampleRate a second, frozen when it stops */
static int64_t frames(const device *d)
{
    double t = (d->scanning ? now() : d->stop) - d->start;
    return t > 0 ? (int64_t)(t * d->rate) : 0;
}

static int64_t block_start(const device *d)
{
    return d->trigFrame > (int64_t)d->left ? d->trigFrame - d->left : 0;
}

static void check_trigger(device *d, int64_t n)
{
    for (int c = 0; c < d->trigChannels && d->trigFrame < 0; c++) {
        double v = signal_at(n, c);
        if (d->armed[c] && (d->falls[c] ? v < d->low[c] : v > d->high[c]))
            d->trigFrame = n;
        else if (d->falls[c] ? v >= d->high[c] : v <= d->low[c])
            d->armed[c] = true;
    }
}

static void update(device *d)
{
    int64_t f = frames(d);
    uint64_t made = (uint64_t)f * d->chCnt;
    if (d->trigMode == TRIGGER_ANALOG) {
        for (; d->trigFrame < 0 && d->checked < f; d->checked++)
            check_trigger(d, d->checked);
        made = d->trigFrame < 0 ? 0 : (uint64_t)(f - block_start(d)) * d->chCnt;
    }
    if ((d->targetCnt || d->trigMode == TRIGGER_ANALOG) && made > d->targetCnt)
        made = d->targetCnt;
    d->made = made;
    if (d->made - d->read > BUFFER_VALUES) {
        d->overrun = true;
        last_error = ERR_OVERRUN;
        d->read = d->made - BUFFER_VALUES;
    }
}

static double value_at(const device *d, uint64_t i)
{
    if (d->trigMode == TRIGGER_ANALOG)
        i += (uint64_t)block_start(d) * d->chCnt;
    return signal_at(i / d->chCnt, i % d->chCnt);
}

/* copies up to size waiting values, as volts into volts or as codes into codes */
static uint32_t read_ai(device *h, float *volts, uint32_t *codes, uint32_t size)
{
    device *d = find(h);
    if (!d)
        return 0;
    update(d);
    uint64_t n = d->made - d->read;
    if (n > size)
        n = size;
    for (uint32_t i = 0; i < n; i++) {
        double v = value_at(d, d->read + i);
        if (volts)
            volts[i] = (float)v;
        else
            codes[i] = code_of(v);
    }
    d->read += n;
    return (uint32_t)n;
}

/* ---- connection and identity ---- */

device *HS_Device_Create(const char *ip)
{
    if (!ip || strncmp(ip, "127.", 4) != 0) {
        last_error = ERR_NO_MODULE;
        return NULL;
    }
    device *d = calloc(1, sizeof *d);
    snprintf(d->ip, sizeof d->ip, "%s", ip);
    d->trigFrame = -1;
    load(d);
    pthread_mutex_lock(&lock);
    d->next = devices;
    devices = d;
    pthread_mutex_unlock(&lock);
    return d;
}

bool HS_Device_Release(device *h)
{
    pthread_mutex_lock(&lock);
    for (device **p = &devices; *p; p = &(*p)->next)
        if (*p == h) {
            *p = h->next;
            pthread_mutex_unlock(&lock);
            free(h);
            return true;
        }
    pthread_mutex_unlock(&lock);
    return fail(ERR_HANDLE);
}

void HS_GetSDKVersion(char *text)
{
    strcpy(text, VERSION);
}

bool HS_GetFirmwareVersion(device *h, char *text)
{
    if (!find(h))
        return false;
    strcpy(text, VERSION);
    return true;
}

bool HS_GetModelName(device *h, char *text)
{
    if (!find(h))
        return false;
    strcpy(text, MODEL);
    return true;
}

/* ---- errors ---- */

void HS_GetErrorMessage(uint32_t id, char *text)
{
    strcpy(text, id < sizeof messages / sizeof *messages ? messages[id] : "unknown error code");
}

uint32_t HS_GetLastError(void)
{
    return last_error;
}

void HS_SetLastError(uint32_t code)
{
    last_error = code;
}

void HS_ClearLastError(void)
{
    last_error = ERR_NONE;
}

/* ---- configuration and calibration ---- */

static setting *find_setting(device *d, int type, int param, bool add)
{
    for (int i = 0; i < d->settingCnt; i++)
        if (d->settings[i].type == type && d->settings[i].param == param)
            return &d->settings[i];
    if (!add || d->settingCnt == MAX_CONFIG)
        return NULL;
    d->settings[d->settingCnt] = (setting){ .type = type, .param = param };
    return &d->settings[d->settingCnt++];
}

bool HS_SetConfig(device *h, int type, int param, int value)
{
    device *d = find(h);
    if (!d)
        return false;
    setting *s = find_setting(d, type, param, true);
    if (!s)
        return fail(ERR_FULL);
    s->value = value;
    return true;
}

bool HS_GetConfig(device *h, int type, int param, int *value)
{
    device *d = find(h);
    if (!d)
        return false;
    setting *s = find_setting(d, type, param, false);
    *value = s ? s->value : 0;
    return true;
}

bool HS_SetConfigString(device *h, int type, int param, const char *text, int *maxstr)
{
    device *d = find(h);
    if (!d)
        return false;
    if (!text || *maxstr < 0 || *maxstr >= (int)sizeof d->settings[0].text)
        return fail(ERR_PARAM);
    setting *s = find_setting(d, type, param, true);
    if (!s)
        return fail(ERR_FULL);
    s->len = (int)strnlen(text, *maxstr);
    memcpy(s->text, text, s->len);
    return true;
}

bool HS_GetConfigString(device *h, int type, int param, char *text, int *maxstr)
{
    device *d = find(h);
    if (!d)
        return false;
    setting *s = find_setting(d, type, param, false);
    int len = s ? s->len : 0;
    if (len > *maxstr)
        len = *maxstr;
    if (len)
        memcpy(text, s->text, len);
    if (len < *maxstr)
        text[len] = 0;
    *maxstr = len;
    return true;
}

bool HS_ReadGainOffset(device *h, int ch, int gain, uint16_t *gainVal, int16_t *offsetVal)
{
    if (!find(h))
        return false;
    if (ch < 0 || ch >= MAX_AI || gain < 0)
        return fail(ERR_PARAM);
    *gainVal = (uint16_t)(32768 + 97 * ch + 13 * gain);
    *offsetVal = (int16_t)(5 * ch - 17 - 3 * gain);
    return true;
}

/* ---- analog input ---- */

bool HS_SetAIScanParam(device *h, short chCnt, short gain, short trigMode, int rate,
                       uint32_t targetCnt, short transMethod, short autoRun)
{
    device *d = find(h);
    if (!d)
        return false;
    if (chCnt < 1 || chCnt > MAX_AI || rate <= 0)
        return fail(ERR_PARAM);
    d->chCnt = chCnt;
    d->gain = gain;
    d->trigMode = trigMode;
    d->rate = rate;
    d->targetCnt = targetCnt;
    d->transMethod = transMethod;
    d->autoRun = autoRun;
    return true;
}

bool HS_GetAIScanParam(device *h, short *chCnt, short *gain, short *trigMode, int *rate,
                       uint32_t *targetCnt, short *transMethod, short *autoRun)
{
    device *d = find(h);
    if (!d)
        return false;
    *chCnt = d->chCnt;
    *gain = d->gain;
    *trigMode = d->trigMode;
    *rate = d->rate;
    *targetCnt = d->targetCnt;
    *transMethod = d->transMethod;
    *autoRun = d->autoRun;
    return true;
}

bool HS_StartAIScan(device *h)
{
    device *d = find(h);
    if (!d)
        return false;
    if (!d->chCnt)
        return fail(ERR_PARAM);
    d->made = d->read = d->syncRead = 0;
    d->overrun = false;
    d->checked = 0;
    d->trigFrame = -1;
    memset(d->armed, 0, sizeof d->armed);
    d->syncOn = d->syncHeader == 1;
    d->start = now();
    d->scanning = true;
    return true;
}

bool HS_StopAIScan(device *h)
{
    device *d = find(h);
    if (!d)
        return false;
    if (d->scanning) {
        d->stop = now();
        d->scanning = false;
    }
    return true;
}

bool HS_GetAIBufferStatus(device *h, uint16_t *status, uint32_t *count)
{
    device *d = find(h);
    if (!d)
        return false;
    update(d);
    uint64_t waiting = d->made - d->read;
    bool blockDone = d->trigMode == TRIGGER_ANALOG && d->trigFrame >= 0 && d->made >= d->targetCnt;
    *status = (d->overrun ? STATUS_OVERRUN : 0) | (blockDone ? STATUS_BLOCK_READY : 0);
    *count = (uint32_t)waiting;
    if (d->fn && waiting >= d->eventParam) {
        callback fn = d->fn;
        d->fn = NULL;
        fn(d->arg);
    }
    return true;
}

uint32_t HS_GetAIBuffer(device *h, float *buffer, uint32_t size)
{
    return read_ai(h, buffer, NULL, size);
}

uint32_t HS_GetAIBufferHex(device *h, uint32_t *buffer, uint32_t size)
{
    return read_ai(h, NULL, buffer, size);
}

bool HS_ClearAIBuffer(device *h)
{
    device *d = find(h);
    if (!d)
        return false;
    update(d);
    d->read = d->made;
    return true;
}

bool HS_GetTotalSamplingStatus(device *h, uint32_t *total, uint32_t *running)
{
    device *d = find(h);
    if (!d)
        return false;
    update(d);
    *total = (uint32_t)d->made;
    *running = d->scanning;
    return true;
}

bool HS_TransmitDataCmd(device *h)
{
    return find(h) != NULL;
}

bool HS_SetAIAnalogTriggerParam(device *h, int mode, const uint8_t *falls, const float *high,
                                const float *low, int count, uint32_t left, uint32_t right,
                                uint32_t reserved)
{
    device *d = find(h);
    if (!d)
        return false;
    if (count < 0 || count > MAX_AI)
        return fail(ERR_PARAM);
    d->analogMode = mode;
    d->trigChannels = count;
    memcpy(d->falls, falls, count);
    memcpy(d->high, high, count * sizeof *high);
    memcpy(d->low, low, count * sizeof *low);
    d->left = left;
    d->right = right;
    d->trigReserved = reserved;
    return true;
}

bool HS_GetAIAnalogTriggerParam(device *h, int *mode, uint8_t *falls, float *high, float *low,
                                int count, uint32_t *left, uint32_t *right, uint32_t *reserved)
{
    device *d = find(h);
    if (!d)
        return false;
    if (count > d->trigChannels)
        count = d->trigChannels;
    *mode = d->analogMode;
    for (int c = 0; c < count; c++) {
        falls[c] = d->falls[c];
        high[c] = d->high[c];
        low[c] = d->low[c];
    }
    *left = d->left;
    *right = d->right;
    *reserved = d->trigReserved;
    return true;
}

bool HS_SetAIDelayTriggerParam(device *h, uint32_t delay, uint32_t reserved)
{
    device *d = find(h);
    if (!d)
        return false;
    d->delay = delay;
    d->delayReserved = reserved;
    return true;
}

bool HS_GetAIDelayTriggerParam(device *h, uint32_t *delay, uint32_t *reserved)
{
    device *d = find(h);
    if (!d)
        return false;
    *delay = d->delay;
    *reserved = d->delayReserved;
    return true;
}

uint16_t HS_SetEventCallback(device *h, uint16_t type, uint16_t param, callback fn, intptr_t arg)
{
    device *d = find(h);
    if (!d)
        return ERR_HANDLE;
    d->fn = fn;
    d->arg = arg;
    d->eventParam = param;
    return ERR_NONE;
}

uint16_t HS_RemoveEventCallback(device *h, uint16_t type)
{
    device *d = find(h);
    if (!d)
        return ERR_HANDLE;
    d->fn = NULL;
    return ERR_NONE;
}

/* ---- synchronized input ---- */

bool HS_SetSyncInScanParam(device *h, uint32_t header, const uint16_t *chs, const uint16_t *types,
                           uint16_t count, uint32_t options, uint32_t reserved)
{
    device *d = find(h);
    if (!d)
        return false;
    if (count > MAX_SYNC)
        return fail(ERR_PARAM);
    d->syncHeader = header;
    memcpy(d->syncCh, chs, count * sizeof *chs);
    memcpy(d->syncType, types, count * sizeof *types);
    d->syncCnt = count;
    d->syncOptions = options;
    d->syncReserved = reserved;
    return true;
}

bool HS_GetSyncInScanParam(device *h, uint32_t *header, uint16_t *chs, uint16_t *types,
                           uint16_t count, uint16_t *actual, uint32_t *options, uint32_t *reserved)
{
    device *d = find(h);
    if (!d)
        return false;
    *header = d->syncHeader;
    for (int i = 0; i < count && i < d->syncCnt; i++) {
        chs[i] = d->syncCh[i];
        types[i] = d->syncType[i];
    }
    *actual = d->syncCnt;
    *options = d->syncOptions;
    *reserved = d->syncReserved;
    return true;
}

static uint64_t sync_made(const device *d)
{
    return d->syncOn ? (uint64_t)frames(d) : 0;
}

static int count_types(const device *d, int a, int b)
{
    int n = 0;
    for (int i = 0; i < d->syncCnt; i++)
        n += d->syncType[i] == a || d->syncType[i] == b;
    return n;
}

/* where value k of a kind goes for frame f: through its own pointer, or in the flat array */
static uint32_t *slot(uint32_t *flat, uint32_t **ptrs, int k, int perFrame, uint32_t f)
{
    return ptrs ? &ptrs[k][f] : &flat[(size_t)f * perFrame + k];
}

static uint32_t read_sync(device *h, uint32_t *header, uint32_t *ai, uint32_t **aiPtrs, uint16_t *di,
                          uint16_t *dout, uint32_t *diCnt, uint32_t **diCntPtrs, uint32_t *cnt,
                          uint32_t **cntPtrs, uint32_t n)
{
    device *d = find(h);
    if (!d)
        return 0;
    uint64_t waiting = sync_made(d) - d->syncRead;
    if (n > waiting)
        n = (uint32_t)waiting;
    int nAI = count_types(d, SYNC_AI, SYNC_AI_HEX);
    int nDICnt = count_types(d, SYNC_WORD_DI_CNT, SYNC_DWORD_DI_CNT);
    int nCnt = count_types(d, SYNC_WORD_CNT, SYNC_DWORD_CNT);
    for (uint32_t f = 0; f < n; f++) {
        uint64_t frame = d->syncRead + f;
        int kAI = 0, kDICnt = 0, kCnt = 0;
        header[f] = (uint32_t)frame;
        for (int i = 0; i < d->syncCnt; i++) {
            double v = signal_at(frame, d->syncCh[i]);
            float volts = (float)v;
            switch (d->syncType[i]) {
            case SYNC_AI:
                memcpy(slot(ai, aiPtrs, kAI++, nAI, f), &volts, sizeof volts);
                break;
            case SYNC_AI_HEX:
                *slot(ai, aiPtrs, kAI++, nAI, f) = code_of(v);
                break;
            case SYNC_WORD_DI_CNT:
            case SYNC_DWORD_DI_CNT:
                *slot(diCnt, diCntPtrs, kDICnt++, nDICnt, f) = 0;
                break;
            case SYNC_WORD_CNT:
            case SYNC_DWORD_CNT:
                *slot(cnt, cntPtrs, kCnt++, nCnt, f) = encoder_at(d, d->start + (double)frame / d->rate);
                break;
            case SYNC_DI:
                di[f] = d->dout & 7;
                break;
            case SYNC_DO:
                dout[f] = d->dout;
                break;
            }
        }
    }
    d->syncRead += n;
    return n;
}

uint32_t HS_GetSyncInBufferLV(device *h, uint32_t *header, uint32_t *ai, uint16_t *di, uint16_t *dout,
                              uint32_t *diCnt, uint32_t *cnt, uint32_t *ud1, uint32_t *ud2, uint32_t n)
{
    return read_sync(h, header, ai, NULL, di, dout, diCnt, NULL, cnt, NULL, n);
}

uint32_t HS_GetSyncInBuffer(device *h, uint32_t *header, uint32_t **ai, uint16_t *di, uint16_t *dout,
                            uint32_t **diCnt, uint32_t **cnt, uint32_t **ud1, uint32_t **ud2, uint32_t n)
{
    return read_sync(h, header, NULL, ai, di, dout, NULL, diCnt, NULL, cnt, n);
}

bool HS_GetSyncInBufferStatus(device *h, uint16_t *status, uint32_t *count)
{
    device *d = find(h);
    if (!d)
        return false;
    *status = 0;
    *count = (uint32_t)(sync_made(d) - d->syncRead);
    return true;
}

bool HS_ClearSyncInBuffer(device *h)
{
    device *d = find(h);
    if (!d)
        return false;
    d->syncRead = sync_made(d);
    return true;
}

bool HS_GetSyncInTotalSamplingStatus(device *h, uint32_t *total, uint32_t *running)
{
    device *d = find(h);
    if (!d)
        return false;
    *total = (uint32_t)sync_made(d);
    *running = d->scanning;
    return true;
}

/* ---- digital and analog output, encoder: 3 DI wired to DO0-DO2, 4 DO, 2 AO, 1 encoder ---- */

bool HS_ReadDIO(device *h, uint64_t *di, uint64_t *dout)
{
    device *d = find(h);
    if (!d)
        return false;
    *dout = d->dout;
    *di = d->dout & 7;
    return true;
}

bool HS_WriteDO(device *h, uint32_t value)
{
    device *d = find(h);
    if (!d)
        return false;
    d->dout = value & 0xF;
    return save(d);
}

bool HS_WriteDOBit(device *h, int ch, bool on)
{
    device *d = find(h);
    if (!d)
        return false;
    if (ch < 0 || ch > 3)
        return fail(ERR_PARAM);
    d->dout = on ? d->dout | 1u << ch : d->dout & ~(1u << ch);
    return save(d);
}

bool HS_WriteAO(device *h, int ch, int range, float volts)
{
    device *d = find(h);
    if (!d)
        return false;
    if (ch < 0 || ch > 1)
        return fail(ERR_PARAM);
    d->ao[ch] = volts;
    return save(d);
}

bool HS_SetEncoderMode(device *h, int ch, int mode, int lpf, int xorMode)
{
    device *d = find(h);
    if (!d)
        return false;
    if (ch != 0)
        return fail(ERR_PARAM);
    d->encMode = mode;
    d->encLpf = lpf;
    d->encXor = xorMode;
    return save(d);
}

bool HS_ClearEncoder(device *h, int ch)
{
    device *d = find(h);
    if (!d)
        return false;
    if (ch != 0)
        return fail(ERR_PARAM);
    d->encClear = now();
    return save(d);
}

bool HS_ReadEncoder(device *h, int ch, uint32_t *count)
{
    device *d = find(h);
    if (!d)
        return false;
    if (ch != 0)
        return fail(ERR_PARAM);
    *count = encoder_at(d, now());
    return true;
}
