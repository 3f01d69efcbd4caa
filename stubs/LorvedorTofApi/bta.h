/* Stand-in for the camera's native driver library (LorvedorTofApi). It is not the camera's
 * library: it pretends to be one plain time-of-flight camera on this machine's loopback address
 * and computes everything it returns. Types, layouts and calls follow what the program's managed
 * side declares (001_Lorvedor/src/JalveTia/C/LorvedorTofApiC.cs, JalveTia_CAPI.cs, CBridge.cs). */
#ifndef BTA_STANDIN_H
#define BTA_STANDIN_H

#ifndef _WIN32
#  define _FILE_OFFSET_BITS 64
#  define _POSIX_C_SOURCE 200809L
#endif

#include <stddef.h>
#include <stdint.h>
#include <stdio.h>

#ifdef _WIN32
#  ifndef _WIN32_WINNT
#    define _WIN32_WINNT 0x0600   /* SRW locks and condition variables */
#  endif
#  ifndef WIN32_LEAN_AND_MEAN
#    define WIN32_LEAN_AND_MEAN
#  endif
#  include <windows.h>
#  define BTA_CALL __stdcall
#  define BTA_API
#else
#  include <pthread.h>
#  define BTA_CALL
#  define BTA_API __attribute__((visibility("default")))
#endif

/* the managed side's enums: Status, InterfaceType, ChannelId, DataFormat, Unit, FrameMode,
 * ChannelSelection, QueueMode, and the LibParams addresses */
enum { ST_OK = 0, ST_INVALID_PARAMETER = -32768, ST_ILLEGAL_OPERATION = -32767, ST_TIMEOUT = -32766,
       ST_DEVICE_UNREACHABLE = -32765, ST_RUNTIME_ERROR = -32762, ST_OUT_OF_MEMORY = -32761,
       ST_NOT_SUPPORTED = -32760, ST_INVALID_DATA = -32757, ST_INFORMATION = 1, ST_WARNING = 2, ST_ALIVE = 3 };
enum { IF_ETHERNET = 1, IF_USB = 2, IF_UART = 3, IF_BLTSTREAM = 15 };
enum { CH_DISTANCE = 0x01, CH_AMPLITUDE = 0x02, CH_X = 0x04, CH_Y = 0x08, CH_Z = 0x10, CH_CONFIDENCE = 0x20,
       CH_FLAGS = 0x40, CH_STDDEV = 0x20000 };
enum { DF_UINT8 = 0x11, DF_UINT16 = 0x12, DF_UINT32 = 0x14, DF_SINT16 = 0x22, UNIT_LESS = 0, UNIT_MM = 3 };
enum { FM_CURRENT_CONFIG = 0, FM_CHANNEL_SELECTION = 255 };
enum { CS_INACTIVE, CS_DISTANCE, CS_AMPLITUDE, CS_X, CS_Y, CS_Z, CS_CONFIDENCE, CS_HEIGHTMAP,
       CS_STDEV, CS_COLOR0, CS_OVERLAY0, CS_COLOR1, CS_OVERLAY1, CS_AMPLITUDE8 };
enum { QM_DO_NOT_QUEUE, QM_DROP_OLDEST, QM_DROP_CURRENT };
enum { LP_STREAM_TOTAL_FRAME_COUNT = 2, LP_STREAM_AUTO_PLAYBACK_SPEED = 3, LP_STREAM_POS = 4,
       LP_STREAM_POS_INCREMENT = 5, LP_TEST_PATTERN_ENABLED = 6, LP_PAUSE_CAPTURE_THREAD = 7,
       LP_FRAMES_PARSED_COUNT = 19 };

typedef struct { uint32_t id; uint8_t *data; uint32_t dataLen; } BTA_Metadata;

typedef struct {   /* ChannelC in CBridge.cs */
    int32_t id;
    uint16_t xRes, yRes;
    int32_t dataFormat, unit;
    uint32_t integrationTime, modulationFrequency;
    uint8_t *data;
    uint32_t dataLen;
    BTA_Metadata **metadata;
    uint32_t metadataLen;
    uint8_t lensIndex;
    uint32_t flags;
    uint8_t sequenceCounter;
    uint32_t gain;
} BTA_Channel;

typedef struct {
    uint8_t firmwareVersionMajor, firmwareVersionMinor, firmwareVersionNonFunc;
    float mainTemp, ledTemp, genericTemp;
    uint32_t frameCounter, timeStamp;
    BTA_Channel **channels;
    uint8_t channelsLen, sequenceCounter;
    BTA_Metadata **metadata;
    uint32_t metadataLen;
} BTA_Frame;

typedef struct {
    int32_t deviceType;
    uint8_t *productOrderNumber;
    uint32_t serialNumber;
    uint32_t firmwareVersionMajor, firmwareVersionMinor, firmwareVersionNonFunc;
    uint32_t mode0, status, upTime;
    uint8_t *deviceMacAddr;   uint32_t deviceMacAddrLen;
    uint8_t *deviceIpAddr;    uint32_t deviceIpAddrLen;
    uint8_t *subnetMask;      uint32_t subnetMaskLen;
    uint8_t *gatewayIpAddr;   uint32_t gatewayIpAddrLen;
    uint16_t tcpControlPort, tcpDataPort;
    uint8_t *udpDataIpAddr;   uint32_t udpDataIpAddrLen;
    uint16_t udpDataPort, udpControlPort;
    uint8_t *bltstreamFilename;
} BTA_DeviceInfo;

typedef struct { uint8_t userFreesFrame; } BTA_FrameArrivedReturnOptions;

typedef void (BTA_CALL *BTA_FrameArrivedEx2)(void *handle, BTA_Frame *frame, void *userArg, BTA_FrameArrivedReturnOptions *opts);
typedef void (BTA_CALL *BTA_InfoEventEx2)(void *handle, int32_t eventId, int8_t *msg, void *userArg);
typedef void (BTA_CALL *BTA_DeviceFoundEx)(void *handle, BTA_DeviceInfo *deviceInfo, void *userArg);
typedef void (BTA_CALL *BTA_ProgressReport)(int32_t status, uint8_t percentage);

typedef struct {
    uint32_t deviceType;
    uint8_t *broadcastIpAddr;  uint8_t broadcastIpAddrLen;  uint16_t broadcastPort;
    uint8_t *callbackIpAddr;   uint8_t callbackIpAddrLen;   uint16_t callbackPort;
    uint8_t *uartPortName;
    int32_t uartBaudRate;
    uint8_t uartDataBits, uartStopBits, uartParity, uartTransmitterAddress;
    void *deviceFound;
    BTA_DeviceFoundEx deviceFoundEx;
    BTA_InfoEventEx2 infoEventEx2;
    void *userArg;
} BTA_DiscoveryConfig;

typedef struct { uint8_t *filename; } BTA_GrabbingConfig;

typedef struct { int32_t target, flashId; uint32_t address; uint8_t *data; uint32_t dataLen; } BTA_FlashUpdateConfig;

typedef struct {
    uint16_t xRes, yRes;
    float fx, fy, cx, cy, k1, k2, k3, k4, k5, k6, p1, p2;
    uint16_t lensIndex, lensId;
} BTA_IntrinsicData;

typedef struct { float rotMat[9], trlVec[3]; uint16_t lensIndex, lensId; } BTA_ExtrinsicData;

typedef struct { const char *variableName; uint8_t pointer; } BTA_ConfigStructOrg;

/* ---- threads: Win32 on Windows, pthreads elsewhere ---- */
#ifdef _WIN32
typedef SRWLOCK mutex_t;
typedef CONDITION_VARIABLE cond_t;
typedef HANDLE thread_t;
#  define FSEEK _fseeki64
#  define FTELL _ftelli64
#else
typedef pthread_mutex_t mutex_t;
typedef pthread_cond_t cond_t;
typedef pthread_t thread_t;
#  define FSEEK fseeko
#  define FTELL ftello
#endif
void mutex_lock(mutex_t *m);
void mutex_unlock(mutex_t *m);

/* ---- internal, shared between the files ---- */
enum { FW_MAJ = 2, FW_MIN = 1, FW_NF = 0 };     /* the camera's firmware version */
enum { LIB_MAJ = 1, LIB_MIN = 0, LIB_NF = 0 };  /* this library's version */
enum { XRES = 160, YRES = 120, MAX_SEL = 8, MAX_QUEUE = 64, MAX_PARAMS = 64 };

typedef struct {   /* what the camera keeps besides its registers, also in non-volatile memory */
    int32_t frameMode, sel[MAX_SEL], nSel;
    uint32_t integrationTime;  /* us */
    float frameRate;           /* fps */
    uint32_t modFreq;          /* Hz */
    float globalOffset;        /* mm */
} CamSettings;

typedef struct Handle {
    int iface, stop;
    mutex_t m;
    cond_t c;
    thread_t th;
    BTA_InfoEventEx2 infoEvent;
    BTA_FrameArrivedEx2 frameArrived;
    uint8_t verbosity;
    uint16_t avgWindow;
    char *infoEventFilename;
    /* queue for BTAgetFrame */
    BTA_Frame *queue[MAX_QUEUE];
    int qCap, qLen, qMode;
    /* capture */
    uint32_t frameCounter, delivered;
    double t0;
    int triggered;             /* a software trigger not yet answered with a frame */
    struct { int32_t addr; float val; } params[MAX_PARAMS];
    int nParams;
    /* playback of a bltstream file */
    char *streamName, streamPon[32];
    int32_t streamDeviceType;
    uint32_t streamSerial;
    FILE *sf;
    int64_t *recOffs;          /* where each record starts */
    uint32_t nRec;
    uint32_t pos;              /* 1-based index of the last frame read, 0: none / end */
    uint32_t seekTo;           /* 1-based frame requested by a seek, 0: none */
    int ended;
    int32_t posIncrement;
    float speed, playRate;     /* playback speed (negative: backwards); the playback's frame rate at speed 1 */
    /* grabbing */
    FILE *gf;
    int64_t gCountPos;
    uint64_t gCount;
} Handle;

/* api.c */
void info_event(Handle *h, int32_t id, const char *fmt, ...);
uint32_t device_serial(void);
const char *device_pon(void);
int32_t device_type(void);

/* frames.c */
BTA_Frame *frame_compute(const CamSettings *s, uint16_t avgWindow, int pattern, uint32_t counter, uint32_t timeStamp);
void frame_free(BTA_Frame *f);
uint32_t frame_serialized_len(const BTA_Frame *f);
void frame_serialize(const BTA_Frame *f, uint8_t *buf);
int32_t frame_deserialize(BTA_Frame **out, const uint8_t *buf, uint32_t *len);
int channels_for_mode(int32_t mode, const CamSettings *s, int32_t *sel);
void lens_intrinsics(BTA_IntrinsicData *d);
int32_t grab_start(Handle *h, const char *filename);
void grab_stop(Handle *h);
void grab_frame(Handle *h, const BTA_Frame *f);
int32_t stream_open(Handle *h, const char *filename);
void stream_close(Handle *h);
BTA_Frame *stream_read(Handle *h, uint32_t index);

#endif
