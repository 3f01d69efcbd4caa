/* Stand-in for the camera's native driver library (LorvedorTofApi): the exported entry points.
 * It pretends to be one Ethernet time-of-flight camera at 127.0.0.1 (it sends no network
 * traffic) and keeps the camera's settings, registers, non-volatile memory and flash in memory
 * for the life of the process. Only the calls that the program's managed side declares in
 * 001_Lorvedor/src/JalveTia/C/LorvedorTofApiC.cs and uses are here. */
#include "bta.h"

#include <math.h>
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>

#ifndef _WIN32
#include <time.h>
#endif

#define DEVICE_TYPE 0xB320     /* DeviceType.Argos3dP32x, an Ethernet camera */
#define DEVICE_PON "150-2032-1"
#define DEVICE_SERIAL 1
#define REG_COUNT 0x10000
#define FLASH_TARGETS 0x1D   /* every FlashTarget up to Rbt4 */
#define PORT_TCP_CONTROL 10001
#define PORT_UDP_DATA 10002
#define PORT_UDP_CONTROL 10003
/* registers with a meaning here, at the addresses the stand-in register description
 * (stubs/CameraRegisters) names them; the others are plain memory. An IPv4 address a.b.c.d is
 * two registers, c.d in the first and a.b in the next, the first byte in the high byte. */
enum { REG_MODE0 = 0x0001, REG_SOFTWARE_TRIGGER = 0x0003, REG_ETH0_IP0 = 0x0030, REG_ETH0_SNM0 = 0x0032,
       REG_ETH0_GATEWAY0 = 0x0034, REG_ETH0_UDP_STREAM_IP0 = 0x0036, REG_ETH0_UDP_STREAM_PORT = 0x0038 };
#define MODE0_VIDEO_MODE 0x1   /* off: a frame for each software trigger only */

/* ---- threads ---- */
#ifdef _WIN32
#define MUTEX_INITIALIZER SRWLOCK_INIT
#define THREAD_FUNC(name) DWORD WINAPI name(LPVOID arg)
#define THREAD_RETURN return 0
static void mutex_init(mutex_t *m) { InitializeSRWLock(m); }
static void mutex_destroy(mutex_t *m) { (void)m; }
void mutex_lock(mutex_t *m) { AcquireSRWLockExclusive(m); }
void mutex_unlock(mutex_t *m) { ReleaseSRWLockExclusive(m); }
static void cond_init(cond_t *c) { InitializeConditionVariable(c); }
static void cond_destroy(cond_t *c) { (void)c; }
static void cond_wait_ms(cond_t *c, mutex_t *m, double ms) { SleepConditionVariableSRW(c, m, ms > 0 ? (DWORD)ceil(ms) : 0, 0); }
static void cond_broadcast(cond_t *c) { WakeAllConditionVariable(c); }
static int thread_start(thread_t *t, LPTHREAD_START_ROUTINE fn, void *arg) { return (*t = CreateThread(NULL, 0, fn, arg, 0, NULL)) ? 0 : -1; }
static void thread_join(thread_t t) { WaitForSingleObject(t, INFINITE); CloseHandle(t); }
static double now_ms(void) {
    LARGE_INTEGER f, c;
    QueryPerformanceFrequency(&f); QueryPerformanceCounter(&c);
    return 1000.0 * (double)c.QuadPart / (double)f.QuadPart;
}
#else
#define MUTEX_INITIALIZER PTHREAD_MUTEX_INITIALIZER
#define THREAD_FUNC(name) void *name(void *arg)
#define THREAD_RETURN return NULL
static void mutex_init(mutex_t *m) { pthread_mutex_init(m, NULL); }
static void mutex_destroy(mutex_t *m) { pthread_mutex_destroy(m); }
void mutex_lock(mutex_t *m) { pthread_mutex_lock(m); }
void mutex_unlock(mutex_t *m) { pthread_mutex_unlock(m); }
static void cond_init(cond_t *c) {   /* waits measured on the monotonic clock, as now_ms */
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(c, &a);
    pthread_condattr_destroy(&a);
}
static void cond_destroy(cond_t *c) { pthread_cond_destroy(c); }
static void cond_wait_ms(cond_t *c, mutex_t *m, double ms) {
    struct timespec ts;
    double t;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    t = ts.tv_nsec / 1e6 + (ms > 0 ? ms : 0);
    ts.tv_sec += (time_t)(t / 1000);
    ts.tv_nsec = (long)(fmod(t, 1000) * 1e6);
    pthread_cond_timedwait(c, m, &ts);
}
static void cond_broadcast(cond_t *c) { pthread_cond_broadcast(c); }
static int thread_start(thread_t *t, void *(*fn)(void *), void *arg) { return pthread_create(t, NULL, fn, arg); }
static void thread_join(thread_t t) { pthread_join(t, NULL); }
static double now_ms(void) {
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}
#endif

/* ---- the camera ---- */
static const CamSettings factory = { 1 /* DistAmp */, { CS_DISTANCE, CS_AMPLITUDE }, 2, 1000, 10.0f, 20000000, 0.0f };
static const uint32_t modFreqs[] = { 5000000, 7500000, 10000000, 15000000, 20000000, 30000000 };
static mutex_t g_devLock = MUTEX_INITIALIZER;
static CamSettings g_cam = { 1, { CS_DISTANCE, CS_AMPLITUDE }, 2, 1000, 10.0f, 20000000, 0.0f };
static CamSettings nvm = { 1, { CS_DISTANCE, CS_AMPLITUDE }, 2, 1000, 10.0f, 20000000, 0.0f };
static uint32_t regs[REG_COUNT], nvmRegs[REG_COUNT];
static struct { uint8_t *data; uint32_t len; } flash[FLASH_TARGETS];
static double bootTime;

uint32_t device_serial(void) { return DEVICE_SERIAL; }
const char *device_pon(void) { return DEVICE_PON; }
int32_t device_type(void) { return DEVICE_TYPE; }

/* the registers as they leave the factory: video mode on, at 127.0.0.1/8, streaming to 127.0.0.1 */
static void factory_regs(uint32_t *r) {
    memset(r, 0, REG_COUNT * sizeof *r);
    r[REG_MODE0] = MODE0_VIDEO_MODE;
    r[REG_ETH0_IP0 + 1] = r[REG_ETH0_UDP_STREAM_IP0 + 1] = 0x7F00;
    r[REG_ETH0_IP0] = r[REG_ETH0_UDP_STREAM_IP0] = 0x0001;
    r[REG_ETH0_SNM0 + 1] = 0xFF00;
    r[REG_ETH0_UDP_STREAM_PORT] = PORT_UDP_DATA;
}

static void power_on(void) {   /* the camera's first start, with g_devLock */
    if (bootTime != 0) return;
    bootTime = now_ms();
    factory_regs(regs); factory_regs(nvmRegs);
}

static int valid(Handle *h) { return h != NULL; }
static int camera(Handle *h) { return h && h->iface != IF_BLTSTREAM; }
static int32_t not_camera(Handle *h) { return h ? ST_NOT_SUPPORTED : ST_INVALID_PARAMETER; }

void info_event(Handle *h, int32_t id, const char *fmt, ...) {
    char msg[512];
    va_list ap;
    int level = id < 0 ? 1 : id == ST_WARNING ? 3 : 5;
    if (h->verbosity < level) return;
    va_start(ap, fmt);
    vsnprintf(msg, sizeof msg, fmt, ap);
    va_end(ap);
    if (h->infoEvent) h->infoEvent(h, id, (int8_t *)msg, NULL);
    if (h->infoEventFilename) {
        FILE *fp = fopen(h->infoEventFilename, "a");
        if (fp) { fprintf(fp, "%d: %s\n", (int)id, msg); fclose(fp); }
    }
}

/* ---- configuration: every field is pointer-sized and found by its name ---- */
enum { C_DEVICE_TYPE, C_PON, C_SERIAL_NUMBER, C_UDP_DATA_IP, C_UDP_DATA_IP_LEN, C_UDP_DATA_PORT,
       C_UDP_DATA_AUTO, C_UDP_CTRL_OUT_IP, C_UDP_CTRL_OUT_IP_LEN, C_UDP_CTRL_OUT_PORT, C_UDP_CTRL_IN_IP,
       C_UDP_CTRL_IN_IP_LEN, C_UDP_CTRL_IN_PORT, C_TCP_IP, C_TCP_IP_LEN, C_TCP_PORT, C_UART_PORT,
       C_UART_BAUD, C_UART_DATA_BITS, C_UART_STOP_BITS, C_UART_PARITY, C_UART_TX, C_UART_RX,
       C_CALIB_FILE, C_ZFACTORS_FILE, C_BLTSTREAM_FILE, C_INFO_EVENT_FILE, C_FRAME_MODE, C_VERBOSITY,
       C_INFO_EVENT, C_FRAME_ARRIVED, C_QUEUE_LENGTH, C_QUEUE_MODE, C_AVG_WINDOW, C_COUNT };
/* pointer = 1: the caller puts memory of its own there and frees it after BTAopen */
static const BTA_ConfigStructOrg configOrg[C_COUNT] = {
    { "deviceType", 0 }, { "pon", 1 }, { "serialNumber", 0 }, { "udpDataIpAddr", 1 },
    { "udpDataIpAddrLen", 0 }, { "udpDataPort", 0 }, { "udpDataAutoConfig", 0 },
    { "udpControlOutIpAddr", 1 }, { "udpControlOutIpAddrLen", 0 }, { "udpControlOutPort", 0 },
    { "udpControlInIpAddr", 1 }, { "udpControlInIpAddrLen", 0 }, { "udpControlInPort", 0 },
    { "tcpDeviceIpAddr", 1 }, { "tcpDeviceIpAddrLen", 0 }, { "tcpControlPort", 0 },
    { "uartPortName", 1 }, { "uartBaudRate", 0 }, { "uartDataBits", 0 }, { "uartStopBits", 0 },
    { "uartParity", 0 }, { "uartTransmitterAddress", 0 }, { "uartReceiverAddress", 0 },
    { "calibFileName", 1 }, { "zFactorsFileName", 1 }, { "bltstreamFilename", 1 },
    { "infoEventFilename", 1 }, { "frameMode", 0 }, { "verbosity", 0 }, { "infoEventEx2", 0 },
    { "frameArrivedEx2", 0 }, { "frameQueueLength", 0 }, { "frameQueueMode", 0 },
    { "averageWindowLength", 0 },
};

BTA_API const BTA_ConfigStructOrg *BTA_CALL BTAgetConfigStructOrg(uint32_t *fieldCount, uint8_t *bytesPerField) {
    if (fieldCount) *fieldCount = C_COUNT;
    if (bytesPerField) *bytesPerField = (uint8_t)sizeof(uintptr_t);
    return configOrg;
}

BTA_API int32_t BTA_CALL BTAinitConfig(uintptr_t *config) {
    if (!config) return ST_INVALID_PARAMETER;
    memset(config, 0, C_COUNT * sizeof(uintptr_t));
    config[C_FRAME_MODE] = FM_CURRENT_CONFIG;
    config[C_VERBOSITY] = 5;
    config[C_QUEUE_LENGTH] = 1;
    config[C_QUEUE_MODE] = QM_DROP_OLDEST;
    return ST_OK;
}

static char *dup_str(const char *s) {
    char *d;
    if (!s || !*s) return NULL;
    d = (char *)malloc(strlen(s) + 1);
    if (d) strcpy(d, s);
    return d;
}

/* ---- capture ---- */
static void deliver(Handle *h, BTA_Frame *f) {
    BTA_FrameArrivedEx2 cb;
    grab_frame(h, f);
    mutex_lock(&h->m);
    h->delivered++;
    cb = h->frameArrived;
    if (!cb) {
        if (h->qLen == h->qCap) {
            if (h->qMode == QM_DROP_CURRENT) { frame_free(f); f = NULL; }
            else { frame_free(h->queue[0]); memmove(h->queue, h->queue + 1, (size_t)--h->qLen * sizeof f); }
        }
        if (f) h->queue[h->qLen++] = f;
        cond_broadcast(&h->c);
    }
    mutex_unlock(&h->m);
    if (cb) {
        BTA_FrameArrivedReturnOptions opts = { 0 };
        cb(h, f, NULL, &opts);
        if (!opts.userFreesFrame) frame_free(f);
    }
}

static float param(Handle *h, int32_t addr) {
    int i;
    for (i = 0; i < h->nParams; i++)
        if (h->params[i].addr == addr) return h->params[i].val;
    return 0;
}

static void camera_loop(Handle *h) {
    double next = h->t0, alive = h->t0 + 1000;
    mutex_lock(&h->m);
    while (!h->stop) {
        double now = now_ms(), period;
        CamSettings s;
        uint32_t counter;
        int video;
        BTA_Frame *f;
        if (now >= alive) {   /* the camera tells it is there about once a second */
            alive = now + 1000;
            mutex_unlock(&h->m);
            info_event(h, ST_ALIVE, "Alive");
            mutex_lock(&h->m);
            continue;
        }
        mutex_lock(&g_devLock); s = g_cam; video = (regs[REG_MODE0] & MODE0_VIDEO_MODE) != 0; mutex_unlock(&g_devLock);
        if (!video && !h->triggered) { cond_wait_ms(&h->c, &h->m, 100); next = now_ms(); continue; }
        if (video && now < next) { cond_wait_ms(&h->c, &h->m, (next < alive ? next : alive) - now); continue; }
        h->triggered = 0;
        period = 1000.0 / s.frameRate;
        counter = h->frameCounter++;
        if (param(h, LP_PAUSE_CAPTURE_THREAD) == 0) {
            uint32_t ts = (uint32_t)(uint64_t)((now - h->t0) * 1000.0);
            int pattern = param(h, LP_TEST_PATTERN_ENABLED) != 0;
            mutex_unlock(&h->m);
            f = frame_compute(&s, h->avgWindow, pattern, counter, ts);
            if (f) deliver(h, f);
            mutex_lock(&h->m);
        }
        next += period;
        now = now_ms();
        if (now > next + period) {   /* frames the camera made while nobody collected them */
            uint32_t missed = (uint32_t)((now - next) / period);
            h->frameCounter += missed;
            next += missed * period;
        }
    }
    mutex_unlock(&h->m);
}

static void stream_loop(Handle *h) {
    double due = now_ms();
    uint32_t lastTs = 0;
    mutex_lock(&h->m);
    while (!h->stop) {
        uint32_t idx;
        BTA_Frame *f;
        if (param(h, LP_PAUSE_CAPTURE_THREAD) != 0) { cond_wait_ms(&h->c, &h->m, 50); continue; }
        if (h->seekTo) {
            idx = h->seekTo;
            h->seekTo = 0;
        } else if (h->speed != 0 && !h->ended && h->nRec > 0) {   /* one frame at a time; a negative speed plays backwards */
            int64_t n = (int64_t)h->pos + (h->speed < 0 ? -1 : 1);
            if (now_ms() < due) { cond_wait_ms(&h->c, &h->m, due - now_ms()); continue; }
            if (n > (int64_t)h->nRec || n == (int64_t)h->pos || (n < 1 && h->pos == 1)) {
                h->pos = 0;
                h->ended = 1;
                mutex_unlock(&h->m);
                info_event(h, ST_INFORMATION, "End of bltstream reached");
                mutex_lock(&h->m);
                continue;
            }
            idx = n < 1 ? 1 : (uint32_t)n;
        } else {
            cond_wait_ms(&h->c, &h->m, 100);
            due = now_ms();
            continue;
        }
        mutex_unlock(&h->m);
        f = stream_read(h, idx);
        mutex_lock(&h->m);
        if (!f) {
            h->ended = 1;
            mutex_unlock(&h->m);
            info_event(h, ST_INVALID_DATA, "Cannot read frame %u of the bltstream", idx);
            mutex_lock(&h->m);
            continue;
        }
        h->pos = idx;
        {   /* the next frame is due one frame period of the recording later, at the set speed */
            double dt = 1000.0 / h->playRate;
            if (lastTs && f->timeStamp - lastTs > 0 && f->timeStamp - lastTs < 5000000)
                dt = (f->timeStamp - lastTs) / 1000.0;
            lastTs = f->timeStamp;
            due = now_ms() + (h->speed != 0 ? dt / fabs(h->speed) : 0);
        }
        mutex_unlock(&h->m);
        deliver(h, f);
        mutex_lock(&h->m);
    }
    mutex_unlock(&h->m);
}

static THREAD_FUNC(capture_thread) {
    Handle *h = (Handle *)arg;
    if (h->iface == IF_BLTSTREAM) stream_loop(h);
    else camera_loop(h);
    THREAD_RETURN;
}

static int loopback(const uint8_t *ip, uintptr_t len) {
    static const uint8_t v6[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1 };
    return (len == 4 && ip[0] == 127) || (len == 16 && memcmp(ip, v6, 16) == 0);
}

BTA_API int32_t BTA_CALL BTAopen(const uintptr_t *config, void **handle) {
    Handle *h;
    int32_t st = ST_OK;
    if (!config || !handle) return ST_INVALID_PARAMETER;
    *handle = NULL;
    if (config[C_DEVICE_TYPE] == IF_ETHERNET) {
        const uint8_t *ip = (const uint8_t *)config[C_TCP_IP];
        uintptr_t len = config[C_TCP_IP_LEN];
        if (!ip) { ip = (const uint8_t *)config[C_UDP_CTRL_OUT_IP]; len = config[C_UDP_CTRL_OUT_IP_LEN]; }
        if (!ip || !loopback(ip, len)) return ST_DEVICE_UNREACHABLE;
    } else if (config[C_DEVICE_TYPE] == IF_BLTSTREAM) {
        if (!config[C_BLTSTREAM_FILE]) return ST_INVALID_PARAMETER;
    } else {
        return ST_DEVICE_UNREACHABLE;   /* the camera has no USB or UART port */
    }
    h = (Handle *)calloc(1, sizeof *h);
    if (!h) return ST_OUT_OF_MEMORY;
    mutex_init(&h->m);
    cond_init(&h->c);
    h->iface = (int)config[C_DEVICE_TYPE];
    h->infoEvent = (BTA_InfoEventEx2)config[C_INFO_EVENT];   /* function pointers from the caller */
    h->frameArrived = (BTA_FrameArrivedEx2)config[C_FRAME_ARRIVED];
    h->verbosity = (uint8_t)config[C_VERBOSITY];
    h->infoEventFilename = dup_str((const char *)config[C_INFO_EVENT_FILE]);
    h->avgWindow = (uint16_t)config[C_AVG_WINDOW];
    h->qCap = config[C_QUEUE_LENGTH] < 1 ? 1 : config[C_QUEUE_LENGTH] > MAX_QUEUE ? MAX_QUEUE : (int)config[C_QUEUE_LENGTH];
    h->qMode = (int)config[C_QUEUE_MODE];
    h->posIncrement = 1; h->speed = 1; h->t0 = now_ms();
    if (h->iface == IF_BLTSTREAM) {
        h->streamName = dup_str((const char *)config[C_BLTSTREAM_FILE]);
        st = h->streamName ? stream_open(h, h->streamName) : ST_INVALID_PARAMETER;
    } else if (config[C_FRAME_MODE] != FM_CURRENT_CONFIG) {
        int32_t sel[MAX_SEL];
        mutex_lock(&g_devLock);
        if (channels_for_mode((int32_t)config[C_FRAME_MODE], &g_cam, sel) < 0) st = ST_NOT_SUPPORTED;
        else g_cam.frameMode = (int32_t)config[C_FRAME_MODE];
        mutex_unlock(&g_devLock);
    }
    mutex_lock(&g_devLock); power_on(); mutex_unlock(&g_devLock);
    if (st == ST_OK && thread_start(&h->th, capture_thread, h) != 0) st = ST_RUNTIME_ERROR;
    if (st != ST_OK) {
        stream_close(h); cond_destroy(&h->c); mutex_destroy(&h->m);
        free(h->streamName); free(h->infoEventFilename); free(h);
        return st;
    }
    if (h->iface == IF_BLTSTREAM) info_event(h, ST_INFORMATION, "Opened bltstream %s with %u frames", h->streamName, h->nRec);
    else info_event(h, ST_INFORMATION, "Connected to the camera at 127.0.0.1");
    *handle = h;
    return ST_OK;
}

static void close_handle(Handle *h) {
    int i;
    mutex_lock(&h->m); h->stop = 1; cond_broadcast(&h->c); mutex_unlock(&h->m);
    thread_join(h->th);
    grab_stop(h);
    stream_close(h);
    for (i = 0; i < h->qLen; i++) frame_free(h->queue[i]);
    free(h->streamName); free(h->infoEventFilename); cond_destroy(&h->c); mutex_destroy(&h->m); free(h);
}

BTA_API int32_t BTA_CALL BTAclose(void **handle) {
    if (!handle || !valid((Handle *)*handle)) return ST_INVALID_PARAMETER;
    close_handle((Handle *)*handle);
    *handle = NULL;
    return ST_OK;
}

BTA_API uint8_t BTA_CALL BTAisConnected(void *handle) { return valid((Handle *)handle) ? 1 : 0; }

BTA_API uint8_t BTA_CALL BTAisRunning(void *handle) {
    Handle *h = (Handle *)handle;
    uint8_t r;
    if (!valid(h)) return 0;
    mutex_lock(&h->m);
    r = param(h, LP_PAUSE_CAPTURE_THREAD) == 0 && (h->iface != IF_BLTSTREAM || (h->speed != 0 && !h->ended));
    mutex_unlock(&h->m);
    return r;
}

/* ---- device info, version, discovery ---- */
static uint8_t *dup_bytes(const void *src, uint32_t len) {
    uint8_t *d = (uint8_t *)malloc(len);
    if (d) memcpy(d, src, len);
    return d;
}

static uint8_t *reg_ip(uint32_t address) {   /* with g_devLock */
    uint8_t ip[4];
    ip[0] = (uint8_t)(regs[address + 1] >> 8); ip[1] = (uint8_t)regs[address + 1];
    ip[2] = (uint8_t)(regs[address] >> 8); ip[3] = (uint8_t)regs[address];
    return dup_bytes(ip, 4);
}

static BTA_DeviceInfo *camera_info(void) {
    static const uint8_t mac[6] = { 0x02, 0x00, 0x00, (DEVICE_TYPE >> 8) & 0xFF, DEVICE_TYPE & 0xFF, DEVICE_SERIAL };
    BTA_DeviceInfo *d = (BTA_DeviceInfo *)calloc(1, sizeof *d);
    if (!d) return NULL;
    d->deviceType = DEVICE_TYPE; d->productOrderNumber = dup_bytes(DEVICE_PON, sizeof DEVICE_PON); d->serialNumber = DEVICE_SERIAL;
    d->firmwareVersionMajor = FW_MAJ; d->firmwareVersionMinor = FW_MIN; d->firmwareVersionNonFunc = FW_NF;
    mutex_lock(&g_devLock);
    power_on();
    d->mode0 = (uint32_t)g_cam.frameMode;
    d->upTime = (uint32_t)((now_ms() - bootTime) / 1000);
    d->deviceIpAddr = reg_ip(REG_ETH0_IP0); d->deviceIpAddrLen = 4;   /* the network settings its registers hold */
    d->subnetMask = reg_ip(REG_ETH0_SNM0); d->subnetMaskLen = 4;
    d->gatewayIpAddr = reg_ip(REG_ETH0_GATEWAY0); d->gatewayIpAddrLen = 4;
    d->udpDataIpAddr = reg_ip(REG_ETH0_UDP_STREAM_IP0); d->udpDataIpAddrLen = 4;
    d->udpDataPort = (uint16_t)regs[REG_ETH0_UDP_STREAM_PORT];
    mutex_unlock(&g_devLock);
    d->deviceMacAddr = dup_bytes(mac, 6); d->deviceMacAddrLen = 6;
    d->tcpControlPort = PORT_TCP_CONTROL; d->udpControlPort = PORT_UDP_CONTROL;
    return d;
}

BTA_API int32_t BTA_CALL BTAfreeDeviceInfo(BTA_DeviceInfo *d) {
    if (!d) return ST_INVALID_PARAMETER;
    free(d->productOrderNumber); free(d->deviceMacAddr); free(d->deviceIpAddr); free(d->subnetMask);
    free(d->gatewayIpAddr); free(d->udpDataIpAddr); free(d->bltstreamFilename);
    free(d);
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAgetDeviceInfo(void *handle, BTA_DeviceInfo **deviceInfo) {
    Handle *h = (Handle *)handle;
    BTA_DeviceInfo *d;
    if (!valid(h) || !deviceInfo) return ST_INVALID_PARAMETER;
    if (h->iface != IF_BLTSTREAM) d = camera_info();
    else if ((d = (BTA_DeviceInfo *)calloc(1, sizeof *d)) != NULL) {
        d->deviceType = h->streamDeviceType;
        if (h->streamPon[0]) d->productOrderNumber = (uint8_t *)dup_str(h->streamPon);
        d->serialNumber = h->streamSerial;
        d->bltstreamFilename = (uint8_t *)dup_str(h->streamName);
    }
    if (!d) return ST_OUT_OF_MEMORY;
    *deviceInfo = d;
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAgetVersion(uint32_t *verMaj, uint32_t *verMin, uint32_t *verNonFun, char *buildDateTime,
                                       uint32_t buildDateTimeLen, uint16_t *supportedDeviceTypes, uint32_t *supportedDeviceTypesLen) {
    if (verMaj) *verMaj = LIB_MAJ;
    if (verMin) *verMin = LIB_MIN;
    if (verNonFun) *verNonFun = LIB_NF;
    if (buildDateTime && buildDateTimeLen) snprintf(buildDateTime, buildDateTimeLen, "%s %s", __DATE__, __TIME__);
    if (supportedDeviceTypesLen) {
        *supportedDeviceTypesLen = supportedDeviceTypes && *supportedDeviceTypesLen >= 1;
        if (*supportedDeviceTypesLen) supportedDeviceTypes[0] = DEVICE_TYPE;
    }
    return ST_OK;
}

typedef struct { mutex_t m; cond_t c; thread_t th; int stop; uint32_t deviceType; BTA_DeviceFoundEx deviceFound; void *userArg; } Discovery;

static THREAD_FUNC(discovery_thread) {
    static const uint8_t lo[4] = { 127, 0, 0, 1 };
    Discovery *d = (Discovery *)arg;
    mutex_lock(&d->m);
    while (!d->stop) {   /* the camera answers every discovery round; only Ethernet finds it */
        if (d->deviceFound && (d->deviceType == 0 || d->deviceType == IF_ETHERNET)) {
            BTA_DeviceInfo *di = camera_info();
            if (di && di->deviceIpAddr) memcpy(di->deviceIpAddr, lo, 4);   /* found where it answers, whatever its registers hold */
            mutex_unlock(&d->m);
            if (di) { d->deviceFound(d, di, d->userArg); BTAfreeDeviceInfo(di); }
            mutex_lock(&d->m);
        }
        if (!d->stop) cond_wait_ms(&d->c, &d->m, 1000);
    }
    mutex_unlock(&d->m);
    THREAD_RETURN;
}

BTA_API int32_t BTA_CALL BTAinitDiscoveryConfig(BTA_DiscoveryConfig *config) {   /* no pointers of ours */
    if (config) memset(config, 0, sizeof *config);
    return config ? ST_OK : ST_INVALID_PARAMETER;
}

BTA_API int32_t BTA_CALL BTAstartDiscoveryEx(const BTA_DiscoveryConfig *config, void **handle) {
    Discovery *d;
    if (!config || !handle) return ST_INVALID_PARAMETER;
    d = (Discovery *)calloc(1, sizeof *d);
    if (!d) return ST_OUT_OF_MEMORY;
    mutex_init(&d->m);
    cond_init(&d->c);
    d->deviceType = config->deviceType; d->deviceFound = config->deviceFoundEx; d->userArg = config->userArg;
    if (thread_start(&d->th, discovery_thread, d) != 0) { free(d); return ST_RUNTIME_ERROR; }
    *handle = d;
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAstopDiscovery(void **handle) {
    Discovery *d;
    if (!handle || !*handle) return ST_INVALID_PARAMETER;
    d = (Discovery *)*handle;
    mutex_lock(&d->m); d->stop = 1; cond_broadcast(&d->c); mutex_unlock(&d->m);
    thread_join(d->th);
    cond_destroy(&d->c);
    mutex_destroy(&d->m);
    free(d);
    *handle = NULL;
    return ST_OK;
}

/* ---- frames ---- */
BTA_API int32_t BTA_CALL BTAgetFrame(void *handle, BTA_Frame **frame, uint32_t millisecondsTimeout) {
    Handle *h = (Handle *)handle;
    double end = now_ms() + millisecondsTimeout;
    if (!valid(h) || !frame) return ST_INVALID_PARAMETER;
    if (h->frameArrived) return ST_ILLEGAL_OPERATION;   /* frames go to the callback */
    mutex_lock(&h->m);
    while (h->qLen == 0 && now_ms() < end) cond_wait_ms(&h->c, &h->m, end - now_ms());
    if (h->qLen == 0) { mutex_unlock(&h->m); return ST_TIMEOUT; }
    *frame = h->queue[0];
    memmove(h->queue, h->queue + 1, (size_t)--h->qLen * sizeof *frame);
    mutex_unlock(&h->m);
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAfreeFrame(BTA_Frame **frame) {
    if (!frame) return ST_INVALID_PARAMETER;
    frame_free(*frame); *frame = NULL;
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAgetSerializedLength(const BTA_Frame *frame, uint32_t *len) {
    if (!frame || !len) return ST_INVALID_PARAMETER;
    *len = frame_serialized_len(frame);
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAserializeFrame(const BTA_Frame *frame, uint8_t *buf, uint32_t *len) {
    uint32_t need;
    if (!frame || !buf || !len) return ST_INVALID_PARAMETER;
    need = frame_serialized_len(frame);
    if (*len < need) { *len = need; return ST_INVALID_PARAMETER; }
    frame_serialize(frame, buf);
    *len = need;
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAdeserializeFrame(BTA_Frame **frame, const uint8_t *buf, uint32_t *len) {
    if (!frame || !buf || !len) return ST_INVALID_PARAMETER;
    return frame_deserialize(frame, buf, len);
}

/* ---- camera settings ---- */
static int32_t set_setting(CamSettings *next) {
    int32_t sel[MAX_SEL];
    if (channels_for_mode(next->frameMode, next, sel) < 0) return ST_NOT_SUPPORTED;
    if (next->integrationTime < 1 || next->integrationTime > 20000 || !(next->frameRate >= 0.5f && next->frameRate <= 60.0f)
        || 4.0 * next->integrationTime + 500.0 > 1e6 / next->frameRate || !isfinite(next->globalOffset))
        return ST_INVALID_PARAMETER;   /* four exposures and readout must fit into one frame */
    g_cam = *next;
    return ST_OK;
}

#define SETTER(call) do { int32_t st; CamSettings s; if (!camera((Handle *)handle)) return not_camera((Handle *)handle); \
                          mutex_lock(&g_devLock); s = g_cam; call; st = set_setting(&s); mutex_unlock(&g_devLock); return st; } while (0)
#define GETTER(out, expr) do { if (!camera((Handle *)handle)) return not_camera((Handle *)handle); \
                               if (!(out)) return ST_INVALID_PARAMETER; \
                               mutex_lock(&g_devLock); *(out) = expr; mutex_unlock(&g_devLock); return ST_OK; } while (0)

BTA_API int32_t BTA_CALL BTAsetFrameMode(void *handle, int32_t frameMode) {
    if (frameMode == FM_CURRENT_CONFIG) return camera((Handle *)handle) ? ST_OK : not_camera((Handle *)handle);
    SETTER(s.frameMode = frameMode);
}
BTA_API int32_t BTA_CALL BTAgetFrameMode(void *handle, int32_t *frameMode) { GETTER(frameMode, g_cam.frameMode); }

BTA_API int32_t BTA_CALL BTAsetChannelSelection(void *handle, const int32_t *sel, int32_t count) {
    if (count < 0 || count > MAX_SEL || (count && !sel)) return ST_INVALID_PARAMETER;
    SETTER(memcpy(s.sel, sel, (size_t)count * sizeof *sel); s.nSel = count; s.frameMode = FM_CHANNEL_SELECTION);
}

BTA_API int32_t BTA_CALL BTAgetChannelSelection(void *handle, int32_t *sel, int32_t *count) {
    int n;
    if (!camera((Handle *)handle)) return not_camera((Handle *)handle);
    if (!sel || !count) return ST_INVALID_PARAMETER;
    mutex_lock(&g_devLock);
    n = g_cam.nSel < *count ? g_cam.nSel : *count;
    memcpy(sel, g_cam.sel, (size_t)(n > 0 ? n : 0) * sizeof *sel);
    mutex_unlock(&g_devLock);
    *count = n;
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAgetIntegrationTime(void *handle, uint32_t *t) { GETTER(t, g_cam.integrationTime); }
BTA_API int32_t BTA_CALL BTAsetIntegrationTime(void *handle, uint32_t t) { SETTER(s.integrationTime = t); }
BTA_API int32_t BTA_CALL BTAgetModulationFrequency(void *handle, uint32_t *f) { GETTER(f, g_cam.modFreq); }
BTA_API int32_t BTA_CALL BTAgetGlobalOffset(void *handle, float *o) { GETTER(o, g_cam.globalOffset); }
BTA_API int32_t BTA_CALL BTAsetGlobalOffset(void *handle, float o) { SETTER(s.globalOffset = o); }

BTA_API int32_t BTA_CALL BTAgetFrameRate(void *handle, float *rate) {
    Handle *h = (Handle *)handle;
    if (valid(h) && rate && h->iface == IF_BLTSTREAM) {
        mutex_lock(&h->m); *rate = h->playRate; mutex_unlock(&h->m);
        return ST_OK;
    }
    GETTER(rate, g_cam.frameRate);
}

BTA_API int32_t BTA_CALL BTAsetFrameRate(void *handle, float rate) {
    Handle *h = (Handle *)handle;
    if (valid(h) && h->iface == IF_BLTSTREAM) {   /* the playback's frame rate */
        if (!(rate > 0 && rate <= 1000)) return ST_INVALID_PARAMETER;
        mutex_lock(&h->m); h->playRate = rate; cond_broadcast(&h->c); mutex_unlock(&h->m);
        return ST_OK;
    }
    SETTER(s.frameRate = rate);
}

BTA_API int32_t BTA_CALL BTAgetValidModulationFrequencies(void *handle, const uint32_t **freqs, int32_t *count) {
    if (!camera((Handle *)handle)) return not_camera((Handle *)handle);
    if (!freqs || !count) return ST_INVALID_PARAMETER;
    *freqs = modFreqs;
    *count = (int32_t)(sizeof modFreqs / sizeof modFreqs[0]);
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAsetModulationFrequency(void *handle, uint32_t f) {
    size_t i;
    for (i = 0; i < sizeof modFreqs / sizeof modFreqs[0] && modFreqs[i] != f; i++) {}
    if (i == sizeof modFreqs / sizeof modFreqs[0]) return ST_INVALID_PARAMETER;
    SETTER(s.modFreq = f);
}

/* ---- registers and their non-volatile copy ---- */
static int32_t reg_access(void *handle, uint32_t address, uint32_t *data, uint32_t *length, int write) {
    if (!camera((Handle *)handle)) return not_camera((Handle *)handle);
    if (!data || !length || address >= REG_COUNT || *length > REG_COUNT - address) return ST_INVALID_PARAMETER;
    mutex_lock(&g_devLock);
    if (write) memcpy(regs + address, data, *length * sizeof *data);
    else memcpy(data, regs + address, *length * sizeof *data);
    mutex_unlock(&g_devLock);
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAreadRegister(void *handle, uint32_t address, uint32_t *data, uint32_t *length) {
    return reg_access(handle, address, data, length, 0);
}

BTA_API int32_t BTA_CALL BTAwriteRegister(void *handle, uint32_t address, const uint32_t *data, uint32_t *length) {
    Handle *h = (Handle *)handle;
    int32_t st = reg_access(handle, address, (uint32_t *)data, length, 1);
    if (st == ST_OK && address <= REG_SOFTWARE_TRIGGER && REG_SOFTWARE_TRIGGER - address < *length && data[REG_SOFTWARE_TRIGGER - address]) {
        mutex_lock(&h->m); h->triggered = 1; cond_broadcast(&h->c); mutex_unlock(&h->m);   /* one frame, also with video mode off */
    }
    return st;
}

BTA_API int32_t BTA_CALL BTAwriteCurrentConfigToNvm(void *handle) {
    if (!camera((Handle *)handle)) return not_camera((Handle *)handle);
    mutex_lock(&g_devLock); nvm = g_cam; memcpy(nvmRegs, regs, sizeof regs); mutex_unlock(&g_devLock);
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTArestoreDefaultConfig(void *handle) {
    if (!camera((Handle *)handle)) return not_camera((Handle *)handle);
    mutex_lock(&g_devLock);   /* the stored copy too: a reset then starts from the defaults */
    g_cam = nvm = factory; factory_regs(regs); factory_regs(nvmRegs);
    mutex_unlock(&g_devLock);
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAsendReset(void *handle) {
    Handle *h = (Handle *)handle;
    if (!camera(h)) return not_camera(h);
    mutex_lock(&g_devLock);   /* the camera restarts from its non-volatile memory */
    g_cam = nvm;
    memcpy(regs, nvmRegs, sizeof regs);
    bootTime = now_ms();
    mutex_unlock(&g_devLock);
    mutex_lock(&h->m); h->frameCounter = 0; mutex_unlock(&h->m);
    info_event(h, ST_INFORMATION, "Camera restarted");
    return ST_OK;
}

/* ---- library parameters ---- */
BTA_API int32_t BTA_CALL BTAgetLibParam(void *handle, intptr_t libParam, float *value) {
    Handle *h = (Handle *)handle;
    int stream;
    if (!valid(h) || !value) return ST_INVALID_PARAMETER;
    stream = h->iface == IF_BLTSTREAM;
    if (!stream && libParam >= LP_STREAM_TOTAL_FRAME_COUNT && libParam <= LP_STREAM_POS_INCREMENT) return ST_NOT_SUPPORTED;
    mutex_lock(&h->m);
    switch (libParam) {
    case LP_STREAM_TOTAL_FRAME_COUNT: *value = (float)h->nRec; break;
    case LP_STREAM_AUTO_PLAYBACK_SPEED: *value = h->speed; break;
    case LP_STREAM_POS: *value = (float)h->pos; break;
    case LP_STREAM_POS_INCREMENT: *value = (float)h->posIncrement; break;
    case LP_FRAMES_PARSED_COUNT: *value = (float)h->delivered; break;
    default: *value = param(h, (int32_t)libParam);
    }
    mutex_unlock(&h->m);
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAsetLibParam(void *handle, intptr_t libParam, float value) {
    Handle *h = (Handle *)handle;
    int32_t st = ST_OK;
    int i;
    double past = 0;
    if (!valid(h) || !isfinite(value)) return ST_INVALID_PARAMETER;
    if (h->iface != IF_BLTSTREAM && libParam >= LP_STREAM_TOTAL_FRAME_COUNT && libParam <= LP_STREAM_POS_INCREMENT) return ST_NOT_SUPPORTED;
    mutex_lock(&h->m);
    switch (libParam) {
    case LP_STREAM_TOTAL_FRAME_COUNT:
    case LP_FRAMES_PARSED_COUNT: st = ST_ILLEGAL_OPERATION; break;
    case LP_STREAM_AUTO_PLAYBACK_SPEED:
        if (value != 0 && h->ended) { h->ended = 0; h->pos = value > 0 ? 0 : h->nRec + 1; }   /* play again from the start (end) */
        h->speed = value;
        break;
    case LP_STREAM_POS: {   /* seek to this frame and read it */
        double p = floor(value + 0.5);
        if (h->nRec == 0) { st = ST_INVALID_PARAMETER; break; }
        h->seekTo = p < 1 ? 1 : p > h->nRec ? h->nRec : (uint32_t)p;
        h->ended = 0;
        break;
    }
    case LP_STREAM_POS_INCREMENT: {   /* while stepping, a step by this many frames */
        double p;
        h->posIncrement = (int32_t)floor(value + 0.5);
        if (h->speed != 0 || h->nRec == 0) break;
        p = (double)h->pos + h->posIncrement;
        if (p > h->nRec) past = p;
        h->seekTo = p < 1 ? 1 : p > h->nRec ? h->nRec : (uint32_t)p;
        h->ended = 0;
        break;
    }
    default:
        for (i = 0; i < h->nParams && h->params[i].addr != (int32_t)libParam; i++) {}
        if (i == MAX_PARAMS) { st = ST_OUT_OF_MEMORY; break; }
        if (i == h->nParams) h->nParams++;
        h->params[i].addr = (int32_t)libParam;
        h->params[i].val = value;
    }
    cond_broadcast(&h->c);
    mutex_unlock(&h->m);
    if (past > 0) info_event(h, ST_WARNING, "Position %.0f is past the last frame %u", past, h->nRec);
    return st;
}

/* ---- grabbing ---- */
BTA_API int32_t BTA_CALL BTAinitGrabbingConfig(BTA_GrabbingConfig *config) {
    if (config) config->filename = NULL;
    return config ? ST_OK : ST_INVALID_PARAMETER;
}

BTA_API int32_t BTA_CALL BTAstartGrabbing(void *handle, const BTA_GrabbingConfig *config) {
    Handle *h = (Handle *)handle;
    int32_t st;
    if (!valid(h)) return ST_INVALID_PARAMETER;
    if (!config) { grab_stop(h); return ST_OK; }   /* a null config stops grabbing */
    if (!config->filename || !config->filename[0]) return ST_INVALID_PARAMETER;
    st = grab_start(h, (const char *)config->filename);
    if (st == ST_OK) info_event(h, ST_INFORMATION, "Grabbing to %s", (const char *)config->filename);
    return st;
}

/* ---- flash ---- */
BTA_API int32_t BTA_CALL BTAinitFlashUpdateConfig(BTA_FlashUpdateConfig *config) {
    if (config) memset(config, 0, sizeof *config);
    return config ? ST_OK : ST_INVALID_PARAMETER;
}

static void copy_with_progress(uint8_t *dst, const uint8_t *src, uint32_t len, BTA_ProgressReport progress) {
    uint32_t step = len / 10 + 1, done;
    for (done = 0; done < len; done += step) {
        if (progress) progress(ST_OK, (uint8_t)(100.0 * done / len));
        memcpy(dst + done, src + done, len - done < step ? len - done : step);
    }
    if (progress) progress(ST_OK, 100);
}

BTA_API int32_t BTA_CALL BTAflashUpdate(void *handle, const BTA_FlashUpdateConfig *config, BTA_ProgressReport progress) {
    uint8_t *copy;
    if (!camera((Handle *)handle) || !config || !config->data || !config->dataLen
        || config->target < 0 || config->target >= FLASH_TARGETS) {
        if (progress) progress(ST_INVALID_PARAMETER, 0);
        return ST_INVALID_PARAMETER;
    }
    copy = (uint8_t *)malloc(config->dataLen);
    if (!copy) return ST_OUT_OF_MEMORY;
    copy_with_progress(copy, config->data, config->dataLen, progress);
    mutex_lock(&g_devLock);
    free(flash[config->target].data);
    flash[config->target].data = copy; flash[config->target].len = config->dataLen;
    mutex_unlock(&g_devLock);
    return ST_OK;
}

BTA_API int32_t BTA_CALL BTAflashRead(void *handle, BTA_FlashUpdateConfig *config, BTA_ProgressReport progress) {
    uint8_t *copy = NULL;
    uint32_t len;
    if (!camera((Handle *)handle) || !config || config->target < 0 || config->target >= FLASH_TARGETS) {
        if (progress) progress(ST_INVALID_PARAMETER, 0);
        return ST_INVALID_PARAMETER;
    }
    mutex_lock(&g_devLock);
    len = flash[config->target].len;
    if (len && (copy = (uint8_t *)malloc(len)) != NULL) memcpy(copy, flash[config->target].data, len);
    mutex_unlock(&g_devLock);
    if (len && !copy) return ST_OUT_OF_MEMORY;
    if (len > config->dataLen || (len && !config->data)) { free(copy); return ST_INVALID_PARAMETER; }
    copy_with_progress(config->data, copy, len, progress);
    config->dataLen = len;
    free(copy);
    return ST_OK;
}

/* ---- lens: one pinhole lens for the frame size ---- */
BTA_API int32_t BTA_CALL BTAgetLensParameters(void *handle, BTA_IntrinsicData *intData, uint32_t *intDataLen,
                                              BTA_ExtrinsicData *extData, uint32_t *extDataLen) {
    if (!camera((Handle *)handle)) return not_camera((Handle *)handle);
    if (!intDataLen || !extDataLen) return ST_INVALID_PARAMETER;
    if (intData && *intDataLen >= 1) { lens_intrinsics(intData); *intDataLen = 1; }
    else *intDataLen = 0;
    if (extData && *extDataLen >= 1) {   /* the lens sits at the origin, unrotated */
        memset(extData, 0, sizeof *extData);
        extData->rotMat[0] = extData->rotMat[4] = extData->rotMat[8] = 1;
        extData->lensIndex = extData->lensId = 1;
        *extDataLen = 1;
    } else *extDataLen = 0;
    return ST_OK;
}

/* ---- device type classes, read from the names of enum DeviceType ---- */
static int in_list(uint16_t t, const uint16_t *list, size_t n) {
    while (n--) if (list[n] == t) return 1;
    return 0;
}

BTA_API uint8_t BTA_CALL BTAisEthDevice(uint16_t t) {
    static const uint16_t eth[] = { 0x03FC, 0x22D3, 0x4859, 0x5032, 0x5046, 0x5110, 0x524D, 0x5A79, 0x795C,
                                    0x9BA6, 0xA9C1, 0xB250, 0xB320, 0xB321, 0xB509, 0xB510, 0xB620, 0xB650, 0xBE41 };
    return (uint8_t)in_list(t, eth, sizeof eth / sizeof eth[0]);
}

BTA_API uint8_t BTA_CALL BTAisUsbDevice(uint16_t t) {
    static const uint16_t usb[] = { 0x13AB, 0x31EE, 0x31FF, 0x32EE };
    return (uint8_t)in_list(t, usb, sizeof usb / sizeof usb[0]);
}

BTA_API uint8_t BTA_CALL BTAisP100Device(uint16_t t) { return t == 0xA3C4; }
BTA_API uint8_t BTA_CALL BTAisUartDevice(uint16_t t) { return t == 0x4C54; }
