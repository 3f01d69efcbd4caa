/* Stand-in for the camera's native driver library (LorvedorTofApi): frames. The camera looks at
 * a wall 2 m away with a ball swinging in front of it; distance, amplitude and the other channels
 * are computed from the integration time, modulation frequency, global offset, the averaging
 * window and the frame counter. Also here: the stand-in's own frame serialisation, grabbing into
 * a bltstream file (the layout Frame.saveToBltstream writes) and reading such a file back. */
#include "bta.h"

#include <math.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define PI 3.14159265358979
#define WALL_MM 2000.0
#define BALL_R_MM 250.0
#define BALL_Z_MM 1200.0
#define AMP_MAX 4095.0
#define AMP_MIN 8.0
#define K_FLAGS 100  /* internal channel kind beside the ChannelSelection values */

#ifdef _WIN32
#define NL "\r\n"
#else
#define NL "\n"
#endif
#define COUNT_KEY "Total frame count: "

int channels_for_mode(int32_t mode, const CamSettings *s, int32_t *sel) {
    static const int32_t tab[][6] = {
        /* mode, channels..., 0 */
        { 1, CS_DISTANCE, CS_AMPLITUDE, 0 },
        { 2, CS_Z, CS_AMPLITUDE, 0 },
        { 3, CS_DISTANCE, CS_AMPLITUDE, K_FLAGS, 0 },
        { 4, CS_X, CS_Y, CS_Z, 0 },
        { 5, CS_X, CS_Y, CS_Z, CS_AMPLITUDE, 0 },
        { 7, CS_X, CS_Y, CS_Z, CS_AMPLITUDE, K_FLAGS },
        { 13, CS_DISTANCE, 0 },
        { 14, CS_DISTANCE, CS_CONFIDENCE, CS_AMPLITUDE, 0 },
        { 15, CS_AMPLITUDE, 0 },
        { 21, CS_DISTANCE, CS_AMPLITUDE, CS_CONFIDENCE, 0 },
    };
    int i, n = 0;
    if (mode == FM_CHANNEL_SELECTION) {
        for (i = 0; i < s->nSel; i++) {
            if (s->sel[i] == CS_INACTIVE) continue;
            if (s->sel[i] == CS_HEIGHTMAP || (s->sel[i] >= CS_COLOR0 && s->sel[i] <= CS_OVERLAY1)
                || s->sel[i] > CS_AMPLITUDE8 || s->sel[i] < 0) return -1;
            sel[n++] = s->sel[i];
        }
        return n;
    }
    for (i = 0; i < (int)(sizeof tab / sizeof tab[0]); i++) {
        if (tab[i][0] != mode) continue;
        for (n = 0; n < 5 && tab[i][n + 1]; n++) sel[n] = tab[i][n + 1];
        return n;
    }
    return -1;
}

void lens_intrinsics(BTA_IntrinsicData *d) {
    memset(d, 0, sizeof *d);   /* no distortion */
    d->xRes = XRES; d->yRes = YRES;
    d->fx = d->fy = (float)(XRES / 2.0);  /* 90 degrees horizontal field of view */
    d->cx = (float)((XRES - 1) / 2.0); d->cy = (float)((YRES - 1) / 2.0);
    d->lensIndex = d->lensId = 1;
}

static double gauss(uint32_t a, uint32_t b) {
    /* sum of four uniform hashes, scaled to unit variance */
    double sum = 0;
    uint32_t k;
    for (k = 0; k < 4; k++) {
        uint32_t x = a * 0x9E3779B9u ^ (b + k * 0x85EBCA6Bu);
        x ^= x >> 16; x *= 0x7FEB352Du; x ^= x >> 15; x *= 0x846CA68Bu; x ^= x >> 16;
        sum += x / 4294967296.0;
    }
    return (sum - 2.0) * 1.7320508;
}

static BTA_Channel *new_channel(int32_t id, int32_t fmt, int32_t unit, int bytes, const CamSettings *s) {
    BTA_Channel *c = (BTA_Channel *)calloc(1, sizeof *c);
    if (!c) return NULL;
    c->id = id; c->xRes = XRES; c->yRes = YRES; c->dataFormat = fmt; c->unit = unit;
    c->integrationTime = s->integrationTime; c->modulationFrequency = s->modFreq; c->lensIndex = 1;
    c->dataLen = (uint32_t)(XRES * YRES * bytes);
    c->data = (uint8_t *)calloc(1, c->dataLen);
    if (!c->data) { free(c); return NULL; }
    return c;
}

BTA_Frame *frame_compute(const CamSettings *s, uint16_t avgWindow, int pattern, uint32_t counter, uint32_t timeStamp) {
    int32_t kinds[MAX_SEL];
    int n = channels_for_mode(s->frameMode, s, kinds), i, u, v;
    double duty = 4.0 * s->integrationTime * s->frameRate / 1e6;
    double range = 149896229000.0 / s->modFreq; /* unambiguous range c / 2f in mm */
    double ballX = 400.0 * sin(2 * PI * counter / 150.0);
    double avg = avgWindow > 1 ? avgWindow : 1;
    BTA_Frame *f = (BTA_Frame *)calloc(1, sizeof *f);
    if (!f || n < 0) { free(f); return NULL; }
    f->firmwareVersionMajor = FW_MAJ; f->firmwareVersionMinor = FW_MIN; f->firmwareVersionNonFunc = FW_NF;
    f->ledTemp = (float)(30 + 45 * duty); f->mainTemp = (float)(32 + 12 * duty); f->genericTemp = (float)(28 + 6 * duty);
    f->frameCounter = counter; f->timeStamp = timeStamp;
    f->channels = (BTA_Channel **)calloc(n ? n : 1, sizeof(BTA_Channel *));
    if (!f->channels) { frame_free(f); return NULL; }
    for (i = 0; i < n; i++) {
        BTA_Channel *c;
        switch (kinds[i]) {
        case CS_DISTANCE: c = new_channel(CH_DISTANCE, DF_UINT16, UNIT_MM, 2, s); break;
        case CS_AMPLITUDE: c = new_channel(CH_AMPLITUDE, DF_UINT16, UNIT_LESS, 2, s); break;
        case CS_AMPLITUDE8: c = new_channel(CH_AMPLITUDE, DF_UINT8, UNIT_LESS, 1, s); break;
        case CS_X: c = new_channel(CH_X, DF_SINT16, UNIT_MM, 2, s); break;
        case CS_Y: c = new_channel(CH_Y, DF_SINT16, UNIT_MM, 2, s); break;
        case CS_Z: c = new_channel(CH_Z, DF_SINT16, UNIT_MM, 2, s); break;
        case CS_CONFIDENCE: c = new_channel(CH_CONFIDENCE, DF_UINT8, UNIT_LESS, 1, s); break;
        case CS_STDEV: c = new_channel(CH_STDDEV, DF_UINT16, UNIT_MM, 2, s); break;
        default: c = new_channel(CH_FLAGS, DF_UINT32, UNIT_LESS, 4, s); break;
        }
        if (!c) { frame_free(f); return NULL; }
        f->channels[f->channelsLen++] = c;
    }
    for (v = 0; v < YRES; v++) {
        for (u = 0; u < XRES; u++) {
            int idx = v * XRES + u;
            double dx = (u - (XRES - 1) / 2.0) / (XRES / 2.0), dy = (v - (YRES - 1) / 2.0) / (XRES / 2.0), dz = 1;
            double len = sqrt(dx * dx + dy * dy + 1), t, refl, amp, sigma, d, b, disc;
            uint32_t flags = 0;
            dx /= len; dy /= len; dz /= len;
            /* ray against the ball, else the wall */
            b = dx * ballX + dz * BALL_Z_MM;
            disc = b * b - (ballX * ballX + BALL_Z_MM * BALL_Z_MM - BALL_R_MM * BALL_R_MM);
            if (disc >= 0 && b - sqrt(disc) > 0) { t = b - sqrt(disc); refl = 0.9; }
            else { t = WALL_MM / dz; refl = (((u / 16) + (v / 16)) & 1) ? 0.7 : 0.45; }   /* a checkered wall */
            amp = refl * s->integrationTime * 2.0 * (1000.0 / t) * (1000.0 / t);
            if (amp >= AMP_MAX) { amp = AMP_MAX; flags |= 2; }
            if (amp < AMP_MIN) flags |= 1;
            sigma = 300.0 / sqrt(amp > 1 ? amp : 1) / sqrt(avg);
            d = t + sigma * gauss(counter, (uint32_t)idx) + s->globalOffset;
            d = fmod(d, range);
            if (d < 0) d += range;
            for (i = 0; i < n; i++) {
                BTA_Channel *c = f->channels[i];
                int ok = flags == 0;
                switch (kinds[i]) {
                case CS_DISTANCE: ((uint16_t *)c->data)[idx] = ok ? (uint16_t)(d < 65535 ? d + 0.5 : 65535) : 0; break;
                case CS_AMPLITUDE: ((uint16_t *)c->data)[idx] = (uint16_t)(amp + 0.5); break;
                case CS_AMPLITUDE8: c->data[idx] = (uint8_t)(amp / 16); break;
                case CS_X: ((int16_t *)c->data)[idx] = ok ? (int16_t)lrint(d * dx) : 0; break;
                case CS_Y: ((int16_t *)c->data)[idx] = ok ? (int16_t)lrint(d * dy) : 0; break;
                case CS_Z: ((int16_t *)c->data)[idx] = ok ? (int16_t)lrint(d * dz > 32767 ? 32767 : d * dz) : 0; break;
                case CS_CONFIDENCE: c->data[idx] = ok ? (uint8_t)(amp / 20 < 100 ? amp / 20 : 100) : 0; break;
                case CS_STDEV: ((uint16_t *)c->data)[idx] = (uint16_t)(sigma < 65535 ? sigma + 0.5 : 65535); break;
                default: ((uint32_t *)c->data)[idx] = flags; break;
                }
            }
        }
    }
    if (pattern) { /* every byte of every channel gets a known ramp */
        for (i = 0; i < n; i++) {
            uint32_t k;
            for (k = 0; k < f->channels[i]->dataLen; k++) f->channels[i]->data[k] = (uint8_t)(k + counter);
        }
    }
    return f;
}

static void metadata_free(BTA_Metadata **m, uint32_t n) {
    uint32_t i;
    if (!m) return;
    for (i = 0; i < n; i++) { if (m[i]) free(m[i]->data); free(m[i]); }
    free(m);
}

void frame_free(BTA_Frame *f) {
    int i;
    if (!f) return;
    for (i = 0; f->channels && i < f->channelsLen; i++) {
        BTA_Channel *c = f->channels[i];
        if (c) { free(c->data); metadata_free(c->metadata, c->metadataLen); free(c); }
    }
    free(f->channels);
    metadata_free(f->metadata, f->metadataLen);
    free(f);
}

/* ---- serialisation: the stand-in's own little-endian layout. One walk over the frame counts
 * its bytes, writes them or reads them back. ---- */
#define SER_MAGIC "BTAF"
#define SER_VERSION 1
enum { S_COUNT, S_WRITE, S_READ };
typedef struct { uint8_t *p, *end; uint32_t n; int mode, bad; } Ser;

static void put_le(uint8_t *p, uint32_t v, int bytes) {
    int i;
    for (i = 0; i < bytes; i++) p[i] = (uint8_t)(v >> (8 * i));
}

static uint32_t le32(const uint8_t *b) { return b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24; }

static void xf(Ser *s, void *v, int bytes) {   /* an integer or float of 1, 2 or 4 bytes */
    uint32_t x = 0;
    int i;
    if (s->bad) return;
    if (s->mode == S_READ && s->end - s->p < bytes) { s->bad = 1; return; }
    if (s->mode == S_WRITE) {
        if (bytes == 1) x = *(uint8_t *)v; else if (bytes == 2) x = *(uint16_t *)v; else memcpy(&x, v, 4);
        put_le(s->p, x, bytes);
    } else if (s->mode == S_READ) {
        for (i = 0; i < bytes; i++) x |= (uint32_t)s->p[i] << (8 * i);
        if (bytes == 1) *(uint8_t *)v = (uint8_t)x; else if (bytes == 2) *(uint16_t *)v = (uint16_t)x; else memcpy(v, &x, 4);
    }
    if (s->mode != S_COUNT) s->p += bytes;
    s->n += (uint32_t)bytes;
}

static void xbytes(Ser *s, uint8_t **data, uint32_t len) {
    if (s->bad) return;
    if (s->mode == S_READ) {
        if ((uint32_t)(s->end - s->p) < len || !(*data = (uint8_t *)malloc(len ? len : 1))) { s->bad = 1; return; }
        memcpy(*data, s->p, len);
    } else if (s->mode == S_WRITE && len) memcpy(s->p, *data, len);
    if (s->mode != S_COUNT) s->p += len;
    s->n += len;
}

static void xmetadata(Ser *s, BTA_Metadata ***m, uint32_t *n) {
    uint32_t i;
    xf(s, n, 4);
    if (s->mode == S_READ && !s->bad && *n) {
        if (*n > (uint32_t)(s->end - s->p) / 8 || !(*m = (BTA_Metadata **)calloc(*n, sizeof **m))) { s->bad = 1; *n = 0; }
    }
    for (i = 0; i < *n && !s->bad; i++) {
        if (s->mode == S_READ && !((*m)[i] = (BTA_Metadata *)calloc(1, sizeof ***m))) { s->bad = 1; break; }
        xf(s, &(*m)[i]->id, 4);
        xf(s, &(*m)[i]->dataLen, 4);
        xbytes(s, &(*m)[i]->data, (*m)[i]->dataLen);
    }
}

static void xframe(Ser *s, BTA_Frame *f) {
    uint16_t version = SER_VERSION;
    int i;
    xf(s, &version, 2);
    if (version != SER_VERSION) s->bad = 1;
    xf(s, &f->firmwareVersionMajor, 1); xf(s, &f->firmwareVersionMinor, 1); xf(s, &f->firmwareVersionNonFunc, 1);
    xf(s, &f->mainTemp, 4); xf(s, &f->ledTemp, 4); xf(s, &f->genericTemp, 4);
    xf(s, &f->frameCounter, 4); xf(s, &f->timeStamp, 4);
    xf(s, &f->channelsLen, 1); xf(s, &f->sequenceCounter, 1);
    if (s->mode == S_READ && !s->bad && !(f->channels = (BTA_Channel **)calloc(f->channelsLen + 1u, sizeof(BTA_Channel *))))
        s->bad = 1;
    for (i = 0; i < f->channelsLen && !s->bad; i++) {
        BTA_Channel *c = s->mode == S_READ ? (f->channels[i] = (BTA_Channel *)calloc(1, sizeof *c)) : f->channels[i];
        if (!c) { s->bad = 1; break; }
        xf(s, &c->id, 4); xf(s, &c->xRes, 2); xf(s, &c->yRes, 2); xf(s, &c->dataFormat, 4); xf(s, &c->unit, 4);
        xf(s, &c->integrationTime, 4); xf(s, &c->modulationFrequency, 4); xf(s, &c->lensIndex, 1);
        xf(s, &c->flags, 4); xf(s, &c->sequenceCounter, 1); xf(s, &c->gain, 4);
        xf(s, &c->dataLen, 4);
        xbytes(s, &c->data, c->dataLen);
        xmetadata(s, &c->metadata, &c->metadataLen);
    }
    xmetadata(s, &f->metadata, &f->metadataLen);
}

uint32_t frame_serialized_len(const BTA_Frame *f) {
    Ser s = { NULL, NULL, 4, S_COUNT, 0 };
    xframe(&s, (BTA_Frame *)f);
    return s.n;
}

void frame_serialize(const BTA_Frame *f, uint8_t *buf) {
    Ser s = { NULL, NULL, 4, S_WRITE, 0 };
    memcpy(buf, SER_MAGIC, 4);
    s.p = buf + 4;
    xframe(&s, (BTA_Frame *)f);
}

int32_t frame_deserialize(BTA_Frame **out, const uint8_t *buf, uint32_t *len) {
    Ser s = { NULL, NULL, 4, S_READ, 0 };
    BTA_Frame *f;
    if (*len < 4 || memcmp(buf, SER_MAGIC, 4) != 0) return ST_INVALID_DATA;
    if (!(f = (BTA_Frame *)calloc(1, sizeof *f))) return ST_OUT_OF_MEMORY;
    s.p = (uint8_t *)buf + 4;
    s.end = (uint8_t *)buf + *len;
    xframe(&s, f);
    if (s.bad) { frame_free(f); return ST_INVALID_DATA; }
    *len = s.n;
    *out = f;
    return ST_OK;
}

/* ---- bltstream files: a text header, then records of len, serialised frame, len ---- */
typedef struct {
    int64_t dataStart, countPos;
    uint64_t count;
    int32_t deviceType;
    char pon[32];
    uint32_t serial;
} Header;

static int read_header(FILE *fp, Header *hd) {
    char line[1024];
    memset(hd, 0, sizeof *hd);
    hd->countPos = -1;
    while (1) {
        int64_t at = FTELL(fp);
        size_t n;
        if (!fgets(line, sizeof line, fp)) return -1;
        n = strcspn(line, "\r\n");
        line[n] = 0;
        if (strncmp(line, COUNT_KEY, strlen(COUNT_KEY)) == 0) {
            hd->countPos = at + (int64_t)strlen(COUNT_KEY);
            hd->count = strtoull(line + strlen(COUNT_KEY), NULL, 10);
        } else if (strncmp(line, "PON: ", 5) == 0) {
            strncpy(hd->pon, line + 5, sizeof hd->pon - 1);
        } else if (strncmp(line, "Serial number: ", 15) == 0) {
            hd->serial = (uint32_t)strtoul(line + 15, NULL, 10);
        } else if (strncmp(line, "Device type: ", 13) == 0) {
            hd->deviceType = (int32_t)strtol(line + 13, NULL, 16);
        } else if (strncmp(line, "-----", 5) == 0) {
            hd->dataStart = FTELL(fp);
            return hd->countPos < 0 ? -1 : 0;
        }
    }
}

int32_t grab_start(Handle *h, const char *filename) {
    FILE *fp;
    Header hd;
    char date[32];
    time_t now = time(NULL);
    grab_stop(h);
    fp = fopen(filename, "rb+");   /* a bltstream is appended to; any other file is written anew */
    if (fp && read_header(fp, &hd) != 0) { fclose(fp); fp = NULL; }
    if (!fp) {
        fp = fopen(filename, "wb+");
        if (!fp) return ST_INVALID_PARAMETER;
        strftime(date, sizeof date, "%Y-%m-%d %H:%M:%S", localtime(&now));
        fprintf(fp, "%s" NL "File format: v2" NL "Grabbed with LorvedorTofApi stand-in v%d.%d.%d" NL
                "Original filename: %s" NL, date, LIB_MAJ, LIB_MIN, LIB_NF, filename);
        if (h->iface == IF_BLTSTREAM)
            fprintf(fp, "PON: %s" NL "Serial number: %u" NL "Device type: 0x%04x" NL "Firmware: unknown" NL,
                    h->streamPon, h->streamSerial, (unsigned)h->streamDeviceType);
        else
            fprintf(fp, "PON: %s" NL "Serial number: %u" NL "Device type: 0x%04x" NL "Firmware: v%d.%d.%d" NL,
                    device_pon(), device_serial(), (unsigned)device_type(), FW_MAJ, FW_MIN, FW_NF);
        fflush(fp);
        hd.countPos = FTELL(fp) + (int64_t)strlen(COUNT_KEY);
        hd.count = 0;
        fprintf(fp, COUNT_KEY "000000000000" NL
                "----------------------------------------------------------------------------------------------" NL);
    }
    FSEEK(fp, 0, SEEK_END);
    mutex_lock(&h->m); h->gf = fp; h->gCountPos = hd.countPos; h->gCount = hd.count; mutex_unlock(&h->m);
    return ST_OK;
}

void grab_stop(Handle *h) {
    mutex_lock(&h->m); if (h->gf) fclose(h->gf); h->gf = NULL; mutex_unlock(&h->m);
}

void grab_frame(Handle *h, const BTA_Frame *f) {
    uint32_t len;
    uint8_t *buf, lenBytes[4];
    mutex_lock(&h->m);
    if (h->gf) {
        len = frame_serialized_len(f);
        buf = (uint8_t *)malloc(len);
        if (buf) {
            frame_serialize(f, buf);
            put_le(lenBytes, len, 4);   /* length, frame, length again */
            fwrite(lenBytes, 1, 4, h->gf); fwrite(buf, 1, len, h->gf); fwrite(lenBytes, 1, 4, h->gf);
            free(buf);
            h->gCount++;   /* the count in the header is rewritten in place, twelve digits wide */
            FSEEK(h->gf, h->gCountPos, SEEK_SET);
            fprintf(h->gf, "%012llu", (unsigned long long)h->gCount);
            FSEEK(h->gf, 0, SEEK_END);
            fflush(h->gf);
        }
    }
    mutex_unlock(&h->m);
}

int32_t stream_open(Handle *h, const char *filename) {
    Header hd;
    uint8_t b[4];
    uint32_t cap = 0;
    int64_t at;
    FILE *fp = fopen(filename, "rb");
    if (!fp) return ST_DEVICE_UNREACHABLE;
    if (read_header(fp, &hd) != 0) { fclose(fp); return ST_INVALID_DATA; }
    h->sf = fp;
    h->streamDeviceType = hd.deviceType; h->streamSerial = hd.serial;
    memcpy(h->streamPon, hd.pon, sizeof hd.pon);
    FSEEK(fp, at = hd.dataStart, SEEK_SET);
    while (fread(b, 1, 4, fp) == 4) {   /* index the records whose two lengths agree */
        uint32_t len = le32(b);
        if (FSEEK(fp, len, SEEK_CUR) != 0 || fread(b, 1, 4, fp) != 4 || le32(b) != len) break;
        if (h->nRec == cap) {
            int64_t *n = (int64_t *)realloc(h->recOffs, (cap = cap ? 2 * cap : 256) * sizeof *n);
            if (!n) break;
            h->recOffs = n;
        }
        h->recOffs[h->nRec++] = at;
        at += 8 + (int64_t)len;
    }
    h->playRate = 10;
    if (h->nRec >= 2) {   /* the configured rate of the recording, from its first two frames */
        BTA_Frame *f1 = stream_read(h, 1), *f2 = stream_read(h, 2);
        if (f1 && f2 && f2->frameCounter != f1->frameCounter && f2->timeStamp != f1->timeStamp) {
            double dt = (double)(uint32_t)(f2->timeStamp - f1->timeStamp) / (uint32_t)(f2->frameCounter - f1->frameCounter);
            if (dt > 1000 && dt < 1e7) h->playRate = (float)(1e6 / dt);
        }
        frame_free(f1); frame_free(f2);
    }
    return ST_OK;
}

void stream_close(Handle *h) {
    if (h->sf) fclose(h->sf);
    free(h->recOffs);
    h->sf = NULL; h->recOffs = NULL; h->nRec = 0;
}

BTA_Frame *stream_read(Handle *h, uint32_t index) {
    uint8_t b[4], *buf;
    uint32_t len;
    BTA_Frame *f = NULL;
    if (index < 1 || index > h->nRec) return NULL;
    if (FSEEK(h->sf, h->recOffs[index - 1], SEEK_SET) != 0 || fread(b, 1, 4, h->sf) != 4) return NULL;
    len = le32(b);
    buf = (uint8_t *)malloc(len ? len : 1);
    if (buf && fread(buf, 1, len, h->sf) == len && frame_deserialize(&f, buf, &len) != ST_OK) f = NULL;
    free(buf);
    return f;
}
