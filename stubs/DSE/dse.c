/*
 * Stand-in for the device engine DSE.dll, which the stimulator comes with; this one drives no
 * device. Built by build.sh into an ELF shared object named DSE.dll, it speaks "Engine protocol" of
 * shared/DESIGN.md: one stimulator of 8 channels (output switches on) whose protocol, channel
 * statuses, digital input triggers and session it keeps in memory; periodic updates and replies
 * are Zstandard-compressed CBOR. It writes and reads protocol files itself and refuses every
 * licence. Times are in milliseconds, as in the protocol.
 * The exports carry the engine's entry-point names, which hold '?' and '@': in C the leading '?'
 * is spelt Q and each '@' W, and fixsyms.py puts them back into the built file.
 */
#include <cbor.h>
#include <zstd.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define NCH 8
#define MAXG 50
#define STIMULATOR "32ee040e-2b0f-4bc8-a200-fb4debe6b939"

/* PeriodicUpdateEventTypes, StimulatorStatus and StimulatorPulseType values */
enum { DeviceConnected = 3, DeviceDisconnected, Initialized = 7, ChannelInfo, SessionData, Busy, NotBusy };
enum { ST_NOPULSE, ST_PAUSE, ST_SINGLE, ST_CONTINUE, ST_TRAIN, ST_NONE };
enum { PT_SINGLE = 1, PT_TRAIN = 3, PT_LAST = 4 };

typedef struct { uint64_t type, size; void *data; } SerializedValue;
typedef void (*Subscriber)(uint64_t id, SerializedValue *data);
typedef struct { const char *name; char kind; } Field; /* kind: i integer, f float, b bool */

/* The maps CBORToMessage reads for a pulse group, a train, a channel's info and a channel. */
#define GROUP(X) X(DigitalInputSelect, 'i') X(DigitalOutputSelect, 'i') \
    X(IncrementDecrementBetweenTrainOrGroup, 'i') X(IncrementDecrementNumberOfPulsesInTrain, 'i') \
    X(IncrementDecrementPauseBetweenGroups, 'i') X(IncrementDecrementPauseBetweenTrains, 'i') \
    X(NumberOfPulsesInTrain, 'i') X(NumberOfTrains, 'i') X(PulseTrainPause, 'i') X(RepeatGroupOfTrains, 'i') \
    X(PauseBeforeStartOfNextGroup, 'i') X(PauseBetweenTrainGroups, 'i') X(PulsesIncrementDecrementTrainOrGroup, 'i') \
    X(SimpleHighPulseTime, 'f') X(SimpleLowPulseTime, 'f') X(SimplePulseShape, 'i') X(SimplePulseVoltage, 'f') \
    X(TimerDelayDigitalInput, 'i') X(TimerDelayDigitalOutput, 'i')
#define TRAIN(X) X(IncrementDecrementBetweenTrainOrGroup, 'i') X(IncrementDecrementNumberOfPulsesInTrain, 'i') \
    X(IncrementDecrementPauseBetweenTrains, 'i') X(NumberOfPulsesInTrain, 'i') X(PulseTrainPause, 'i') \
    X(PulsesIncrementDecrementTrainOrGroup, 'i')
#define INFO(X) X(DigitalIn, 'b') X(DigitalOut, 'b') X(HighVoltStatus, 'b') X(OutputOverload, 'b') \
    X(OutputSwitch, 'b') X(Status, 'i') X(PulseType, 'i')
#define CHAN(X) X(Channel, 'i') X(CurrentPulseGroup, 'i') X(Enabled, 'b') X(PulseGroupCount, 'i') \
    X(IncrementDecrementPauseBetweenGroups, 'i') X(IncrementDecrementTimerHigh, 'f') \
    X(IncrementDecrementTimerHighTrainOrGroup, 'i') X(IncrementDecrementTimerLow, 'f') \
    X(IncrementDecrementTimerLowTrainOrGroup, 'i') X(IncrementDecrementVoltage, 'f') \
    X(IncrementDecrementVoltageTrainOrGroup, 'i') X(MasterTrigger, 'i')
#define FIELD(n, k) {#n, k},
#define G_(n, k) G_##n,
#define T_(n, k) T_##n,
#define I_(n, k) I_##n,
#define C_(n, k) C_##n,
enum { GROUP(G_) NG };
enum { TRAIN(T_) NT };
enum { INFO(I_) NI };
enum { CHAN(C_) NC };
static const Field GF[] = {GROUP(FIELD)}, TF[] = {TRAIN(FIELD)}, IF[] = {INFO(FIELD)}, CF[] = {CHAN(FIELD)};

typedef struct { double c[NC], info[NI], train[NT], g[MAXG][NG]; int ng; } Chan;
typedef struct Upd { struct Upd *next; SerializedValue v; } Upd;
typedef struct {
    pthread_mutex_t mu;
    int stimulator, connected, queue, nsubs;
    Subscriber subs[16];
    Upd *head, *tail;
    uint64_t seq, last_session;
    Chan ch[NCH];                  /* the protocol; ch[i].info is channel i's live StimulatorInfo */
    double acc[NCH], run_len[NCH]; /* timer before the last (re)start; run length, 0 = endless */
    uint64_t since[NCH];
    int counting[NCH];
    char file[NCH][512], saved[512];
} Engine;

typedef struct Reply { struct Reply *next; uint64_t id; void *data; } Reply;
static pthread_mutex_t replies_mu = PTHREAD_MUTEX_INITIALIZER;
static Reply *replies;
static uint64_t last_id;

static uint64_t ms(clockid_t clock) {
    struct timespec t;
    clock_gettime(clock, &t);
    return (uint64_t)t.tv_sec * 1000 + (uint64_t)t.tv_nsec / 1000000;
}
static uint64_t u64(double x) { return x > 0 ? (uint64_t)llround(x) : 0; }

/* CBOR helpers: integers in the fewest bytes; maps keyed by text. */
static cbor_item_t *I(int64_t v) {
    uint64_t m = v < 0 ? (uint64_t)(-(v + 1)) : (uint64_t)v;
    cbor_item_t *it = m <= UINT8_MAX ? cbor_build_uint8((uint8_t)m) : m <= UINT16_MAX ? cbor_build_uint16((uint16_t)m)
        : m <= UINT32_MAX ? cbor_build_uint32((uint32_t)m) : cbor_build_uint64(m);
    if (v < 0) cbor_mark_negint(it);
    return it;
}
static cbor_item_t *U(double v) { return I((int64_t)u64(v)); }
static void put(cbor_item_t *m, const char *k, cbor_item_t *v) {
    cbor_map_add(m, (struct cbor_pair){.key = cbor_move(cbor_build_string(k)), .value = cbor_move(v)});
}
static void push(cbor_item_t *a, cbor_item_t *v) { cbor_array_push(a, cbor_move(v)); }
static cbor_item_t *get(cbor_item_t *m, const char *k) {
    if (!m || !cbor_isa_map(m)) return NULL;
    struct cbor_pair *p = cbor_map_handle(m);
    for (size_t i = 0; i < cbor_map_size(m); i++)
        if (cbor_isa_string(p[i].key) && cbor_string_is_definite(p[i].key) && cbor_string_length(p[i].key) == strlen(k)
            && !memcmp(cbor_string_handle(p[i].key), k, strlen(k)))
            return p[i].value;
    return NULL;
}
static int num(cbor_item_t *it, double *v) {
    if (!it) return 0;
    if (cbor_isa_uint(it)) *v = (double)cbor_get_int(it);
    else if (cbor_isa_negint(it)) *v = -1.0 - (double)cbor_get_int(it);
    else if (cbor_is_float(it)) *v = cbor_float_get_float(it);
    else if (cbor_is_bool(it)) *v = cbor_get_bool(it);
    else return 0;
    return 1;
}
static int flag(cbor_item_t *it) { double v; return num(it, &v) && v != 0; }
static int text(cbor_item_t *it, char *buf, size_t n) {
    if (!it || !cbor_isa_string(it) || !cbor_string_is_definite(it) || cbor_string_length(it) >= n) return 0;
    memcpy(buf, cbor_string_handle(it), cbor_string_length(it));
    buf[cbor_string_length(it)] = 0;
    return 1;
}
static cbor_item_t *array_of(cbor_item_t *a) { return a && cbor_isa_array(a) ? a : NULL; }

/* Serialises and compresses (Type 1); Zstandard.Net reads any frame. */
static SerializedValue pack(cbor_item_t *it) {
    unsigned char *raw = NULL;
    size_t cap = 0, n = cbor_serialize_alloc(it, &raw, &cap), bound = ZSTD_compressBound(n), z;
    SerializedValue v = {1, 0, malloc(bound)};
    z = ZSTD_compress(v.data, bound, raw, n, 3);
    if (ZSTD_isError(z)) { free(v.data); v.data = NULL; } else v.size = z;
    free(raw);
    return v;
}
/* Decompresses as a stream (frames without a content size) and reads one CBOR item. */
static cbor_item_t *unpack(const void *src, size_t n) {
    ZSTD_DStream *ds = ZSTD_createDStream();
    ZSTD_inBuffer in = {src, n, 0};
    size_t cap = 4096, len = 0;
    unsigned char *buf = malloc(cap);
    struct cbor_load_result res;
    cbor_item_t *it = NULL;
    ZSTD_initDStream(ds);
    for (;;) {
        if (len == cap) buf = realloc(buf, cap *= 2);
        ZSTD_outBuffer out = {buf + len, cap - len, 0};
        size_t r = ZSTD_decompressStream(ds, &out, &in);
        if (ZSTD_isError(r)) { len = 0; break; }
        len += out.pos;
        if (in.pos == in.size && out.pos < out.size) break;
    }
    if (len) it = cbor_load(buf, len, &res);
    free(buf);
    ZSTD_freeDStream(ds);
    return it;
}

static cbor_item_t *rec(const Field *f, int n, const double *v) {
    cbor_item_t *m = cbor_new_definite_map(n + 3);
    for (int i = 0; i < n; i++)
        put(m, f[i].name, f[i].kind == 'f' ? cbor_build_float4((float)v[i])
                          : f[i].kind == 'b' ? cbor_build_bool(v[i] != 0) : I(llround(v[i])));
    return m;
}
static int unrec(cbor_item_t *m, const Field *f, int n, double *v) {
    for (int i = 0; i < n; i++)
        if (!num(get(m, f[i].name), &v[i])) return 0;
    return 1;
}

/* A complete protocol as CompleteModelToCbor writes it and ParseCompleteModel reads it. */
static cbor_item_t *proto_item(const Chan *c, int n, int channels) {
    cbor_item_t *m = cbor_new_definite_map(2), *a = cbor_new_definite_array(n);
    for (int i = 0; i < n; i++) {
        cbor_item_t *cd = rec(CF, NC, c[i].c), *g = cbor_new_definite_array(c[i].ng);
        put(cd, "Info", rec(IF, NI, c[i].info));
        put(cd, "Train", rec(TF, NT, c[i].train));
        for (int k = 0; k < c[i].ng; k++) push(g, rec(GF, NG, c[i].g[k]));
        put(cd, "PulseGroup2", g);
        push(a, cd);
    }
    put(m, "Channels", I(channels));
    put(m, "Protocols", a);
    return m;
}
/* Reads up to 8 channels into c; gives their count, 0 when the protocol is unusable. */
static int proto_read(cbor_item_t *m, Chan *c, int *channels) {
    cbor_item_t *a = array_of(get(m, "Protocols"));
    double v;
    size_t n = a ? cbor_array_size(a) : 0;
    if (!num(get(m, "Channels"), &v)) return 0;
    if (n > NCH) n = NCH;
    for (size_t i = 0; i < n; i++) {
        cbor_item_t *cd = cbor_array_handle(a)[i], *g = array_of(get(cd, "PulseGroup2"));
        if (!g || !unrec(cd, CF, NC, c[i].c) || !unrec(get(cd, "Info"), IF, NI, c[i].info)
            || !unrec(get(cd, "Train"), TF, NT, c[i].train))
            return 0;
        for (c[i].ng = 0; c[i].ng < (int)cbor_array_size(g) && c[i].ng < MAXG; c[i].ng++)
            if (!unrec(cbor_array_handle(g)[c[i].ng], GF, NG, c[i].g[c[i].ng])) return 0;
    }
    *channels = (int)v;
    return (int)n;
}

static void default_chan(Chan *c, int i) {
    double *g = c->g[0];
    memset(c, 0, sizeof *c);
    c->c[C_Channel] = i;
    c->c[C_Enabled] = 1;
    c->c[C_PulseGroupCount] = c->ng = 1;
    c->info[I_OutputSwitch] = 1;
    c->info[I_PulseType] = PT_TRAIN;
    c->train[T_NumberOfPulsesInTrain] = g[G_NumberOfPulsesInTrain] = 10;
    c->train[T_PulseTrainPause] = g[G_PulseTrainPause] = 1000;
    g[G_SimplePulseVoltage] = 10;
    g[G_SimpleHighPulseTime] = 1;
    g[G_SimpleLowPulseTime] = 19;
    g[G_NumberOfTrains] = 5;
    g[G_RepeatGroupOfTrains] = 1;
}

static int groups(const Chan *c) {
    int n = (int)c->c[C_PulseGroupCount];
    return n < 0 ? 0 : n < c->ng ? n : c->ng;
}
/* Start and length of each group, added up as GraphModel does; gives the channel's total time. */
static double timing(const Chan *c, double *start, double *len) {
    double t = 0, total = 0;
    for (int i = 0; i < groups(c); i++) {
        const double *g = c->g[i];
        len[i] = ((g[G_SimpleHighPulseTime] + g[G_SimpleLowPulseTime]) * g[G_NumberOfPulsesInTrain] * g[G_NumberOfTrains]
                  + g[G_PulseTrainPause] * g[G_NumberOfTrains] + g[G_PauseBetweenTrainGroups]) * g[G_RepeatGroupOfTrains];
        start[i] = t;
        total = t + len[i];
        t = total + g[G_PauseBeforeStartOfNextGroup];
    }
    return total;
}
static double timer(Engine *e, int i) {
    return e->acc[i] + (e->counting[i] ? (double)(ms(CLOCK_MONOTONIC) - e->since[i]) : 0);
}

/* One group of the session (ParseStimulatorSession / ParsePulseGroupData) with its trains. */
static cbor_item_t *group_item(const double *g, double start, double len) {
    double train = (g[G_SimpleHighPulseTime] + g[G_SimpleLowPulseTime]) * g[G_NumberOfPulsesInTrain];
    int nt = g[G_NumberOfTrains] > 0 ? (int)g[G_NumberOfTrains] : 0;
    cbor_item_t *m = cbor_new_definite_map(10), *a = cbor_new_definite_array(nt);
    for (int k = 0; k < nt; k++) {
        cbor_item_t *t = cbor_new_definite_map(7);
        put(t, "pulsetrainpause", U(g[G_PulseTrainPause]));
        put(t, "voltage", cbor_build_float8(g[G_SimplePulseVoltage]));
        put(t, "pulsecount", U(g[G_NumberOfPulsesInTrain]));
        put(t, "traintime", U(train));
        put(t, "starttime", U(start + k * (train + g[G_PulseTrainPause])));
        put(t, "lowpulsetime", cbor_build_float8(g[G_SimpleLowPulseTime]));
        put(t, "highpulsetime", cbor_build_float8(g[G_SimpleHighPulseTime]));
        push(a, t);
    }
    put(m, "pulsetraindata", a);
    put(m, "starttime", U(start));
    put(m, "pulsegrouppause", U(g[G_PauseBetweenTrainGroups]));
    put(m, "grouptime", U(len));
    put(m, "pausebeforestartofnextgroup", U(g[G_PauseBeforeStartOfNextGroup]));
    put(m, "shape", I(llround(g[G_SimplePulseShape])));
    put(m, "timerdelaydigitaloutput", I(llround(g[G_TimerDelayDigitalOutput])));
    put(m, "digitaloutputselect", I(llround(g[G_DigitalOutputSelect])));
    put(m, "timerdelaydigitalinput", I(llround(g[G_TimerDelayDigitalInput])));
    put(m, "digitalinputselect", I(llround(g[G_DigitalInputSelect])));
    return m;
}

static cbor_item_t *session(Engine *e) {
    cbor_item_t *s = cbor_new_definite_map(13), *values = cbor_new_definite_array(NCH),
        *pulsegroups = cbor_new_definite_array(NCH), *tg = cbor_new_definite_map(2),
        *tgv = cbor_new_definite_array(NCH), *cgv = cbor_new_definite_array(NCH),
        *lab = cbor_new_definite_array(NCH), *tv = cbor_new_definite_array(NCH),
        *trt = cbor_new_definite_array(NCH), *cur = cbor_new_definite_array(NCH);
    for (int i = 0; i < NCH; i++) {
        double start[MAXG], len[MAXG], total = timing(&e->ch[i], start, len), t = timer(e, i);
        int n = groups(&e->ch[i]), cg = 0;
        cbor_item_t *gl = cbor_new_definite_array(n), *v = cbor_new_definite_map(4);
        for (int k = 0; k < n; k++) push(gl, group_item(e->ch[i].g[k], start[k], len[k]));
        while (cg + 1 < n && t >= start[cg] + len[cg]) cg++; /* the group running at t, else the next one */
        put(v, "trainrunningtime", U(total));
        put(v, "timervalue", U(t));
        put(v, "description", cbor_build_string(""));
        put(v, "filename", cbor_build_string(e->file[i]));
        push(values, v);
        push(pulsegroups, gl);
        push(tgv, U(n ? start[cg] : 0));
        push(cgv, I(cg));
        push(lab, U(t));
        push(tv, U(t));
        push(trt, U(total));
        push(cur, n ? group_item(e->ch[i].g[cg], start[cg], len[cg]) : cbor_new_null());
    }
    put(tg, "timergroupvalues", tgv);
    put(tg, "currentgroupvalues", cgv);
    put(s, "dualmode", cbor_build_bool(false));
    put(s, "version", I(1));
    put(s, "stimulatorcount", I(1));
    put(s, "lastsavedpath", cbor_build_string(e->saved));
    put(s, "isloadingfromfile", cbor_build_bool(false));
    put(s, "values", values);
    put(s, "pulsegroups", pulsegroups);
    put(s, "timergroupdata", tg);
    put(s, "labcharttimers", lab);
    put(s, "timervalues", tv);
    put(s, "trainrunningtime", trt);
    put(s, "currentgroupwhenrunning", cur);
    return s;
}
static cbor_item_t *infos(Engine *e) {
    cbor_item_t *m = cbor_new_definite_map(1), *a = cbor_new_definite_array(NCH);
    for (int i = 0; i < NCH; i++) push(a, rec(IF, NI, e->ch[i].info));
    put(m, "channels", a);
    return m;
}

/* Hands a new update to the subscribers and, when updates are used, queues it. */
static void emit(Engine *e, int type, cbor_item_t *content) {
    cbor_item_t *m = cbor_new_definite_map(4), *d = cbor_new_definite_map(2);
    Upd *u = calloc(1, sizeof *u);
    put(d, "type", cbor_build_string(STIMULATOR));
    put(d, "id", I(1));
    put(m, "time", I((int64_t)ms(CLOCK_REALTIME)));
    put(m, "type", I(type));
    put(m, "deviceinfo", d);
    if (content) put(m, "content", content);
    u->v = pack(m);
    cbor_decref(&m);
    e->seq++;
    if (type == SessionData) e->last_session = ms(CLOCK_MONOTONIC);
    for (int i = 0; i < e->nsubs; i++) e->subs[i](e->seq, &u->v);
    if (!e->queue || !u->v.data) { free(u->v.data); free(u); return; }
    if (e->tail) e->tail->next = u; else e->head = u;
    e->tail = u;
}
static void emit_state(Engine *e) {
    emit(e, Initialized, proto_item(e->ch, NCH, NCH));
    emit(e, ChannelInfo, infos(e));
    emit(e, SessionData, session(e));
}

/* Pause freezes the timer, single/continue/train run it (from 0 when it was stopped), others stop it. */
static void set_status(Engine *e, int i, int st, double len) {
    double t = timer(e, i);
    int runs = st >= ST_SINGLE && st <= ST_TRAIN;
    e->ch[i].info[I_Status] = st;
    e->ch[i].info[I_HighVoltStatus] = runs;
    e->run_len[i] = len;
    if (!runs) { e->acc[i] = st == ST_PAUSE ? t : 0; e->counting[i] = 0; }
    else if (!e->counting[i]) { e->since[i] = ms(CLOCK_MONOTONIC); e->counting[i] = 1; }
}
/* Ends the channels whose run is over and refreshes the session of running ones now and then. */
static void tick(Engine *e) {
    int changed = 0, running = 0;
    for (int i = 0; i < NCH; i++)
        if (e->counting[i] && e->run_len[i] > 0 && timer(e, i) >= e->run_len[i]) { set_status(e, i, ST_NOPULSE, 0); changed = 1; }
        else running |= e->counting[i];
    if (changed) emit(e, ChannelInfo, infos(e));
    if (changed || (running && ms(CLOCK_MONOTONIC) - e->last_session >= 250)) emit(e, SessionData, session(e));
}

/* Channel i takes the protocol of src; its live info keeps all but the pulse type. */
static void install(Engine *e, int i, const Chan *src, const char *file) {
    double info[NI];
    memcpy(info, e->ch[i].info, sizeof info);
    info[I_PulseType] = src->info[I_PulseType];
    e->ch[i] = *src;
    e->ch[i].c[C_Channel] = i;
    memcpy(e->ch[i].info, info, sizeof info);
    snprintf(e->file[i], sizeof e->file[i], "%s", file);
}
/* 1-based channel numbers to indexes; gives their count, or -1 when one is out of 1..8. */
static int chans(cbor_item_t *a, int *idx) {
    double v;
    if (!array_of(a) || cbor_array_size(a) > NCH) return -1;
    for (size_t i = 0; i < cbor_array_size(a); i++) {
        if (!num(cbor_array_handle(a)[i], &v) || v < 1 || v > NCH) return -1;
        idx[i] = (int)v - 1;
    }
    return (int)cbor_array_size(a);
}
static cbor_item_t *read_file(const char *fn) {
    FILE *f = fopen(fn, "rb");
    size_t n = 0, cap = 4096, r;
    unsigned char *buf;
    cbor_item_t *it;
    if (!f) return NULL;
    buf = malloc(cap);
    while ((r = fread(buf + n, 1, cap - n, f)) > 0)
        if ((n += r) == cap) buf = realloc(buf, cap *= 2);
    fclose(f);
    it = unpack(buf, n);
    free(buf);
    return it;
}

static int load_from_file(Engine *e, cbor_item_t *d, cbor_item_t *reply) {
    char fn[512];
    Chan *tmp = calloc(NCH, sizeof *tmp);
    cbor_item_t *f = text(get(d, "filename"), fn, sizeof fn) ? read_file(fn) : NULL;
    int channels, n = f ? proto_read(get(f, "completeprotocol"), tmp, &channels) : 0;
    double ch;
    if (n && flag(get(d, "update_stimulator"))) {
        if (!num(get(d, "channel"), &ch) || ch < 0 || ch > NCH) n = 0;
        else if (ch == 0) for (int i = 0; i < n; i++) install(e, i, &tmp[i], fn);
        else install(e, (int)ch - 1, &tmp[0], fn);
        if (n) { emit(e, Busy, NULL); emit_state(e); emit(e, NotBusy, NULL); }
    }
    if (n && flag(get(d, "return_protocol"))) put(reply, "completeProtocol", proto_item(tmp, n, channels));
    if (f) cbor_decref(&f);
    free(tmp);
    return n > 0;
}
static int save_to_file(Engine *e, cbor_item_t *d) {
    char fn[512];
    Chan *tmp = calloc(NCH, sizeof *tmp);
    cbor_item_t *cp = get(d, "completeprotocol"), *pos = get(d, "positions"), *f = cbor_new_definite_map(2);
    int channels = NCH, n = NCH, ok = 0;
    if (cp) n = proto_read(cp, tmp, &channels);
    else memcpy(tmp, e->ch, sizeof e->ch);
    if (n && text(get(d, "filename"), fn, sizeof fn)) {
        put(f, "completeprotocol", proto_item(tmp, n, channels));
        if (pos) put(f, "positions", cbor_incref(pos));
        SerializedValue v = pack(f);
        FILE *out = fopen(fn, "wb");
        ok = out && v.data && fwrite(v.data, 1, v.size, out) == v.size;
        if (out && fclose(out)) ok = 0;
        free(v.data);
    }
    if (ok) {
        char *slash = strrchr(fn, '/');
        snprintf(e->saved, sizeof e->saved, "%.*s", slash ? (int)(slash - fn) : 0, fn);
        emit(e, SessionData, session(e));
    }
    cbor_decref(&f);
    free(tmp);
    return ok;
}
static int upload_protocol(Engine *e, cbor_item_t *d) {
    int idx[NCH], k = chans(get(d, "channels"), idx), channels;
    Chan *tmp = calloc(NCH, sizeof *tmp);
    int n = proto_read(get(d, "completeprotocol"), tmp, &channels);
    for (int i = 0; i < k; i++)
        if (n != 1 && idx[i] >= n) k = -1; /* one channel goes everywhere, several go by position */
    if (n && k > 0) {
        for (int i = 0; i < k; i++) install(e, idx[i], &tmp[n == 1 ? 0 : idx[i]], "");
        emit(e, Busy, NULL);
        emit_state(e);
        emit(e, NotBusy, NULL);
    }
    free(tmp);
    return n && k > 0;
}
static int set_channel_status(Engine *e, cbor_item_t *d) {
    double ch, st, pt, start[MAXG], len[MAXG], run = 0;
    if (!num(get(d, "channel"), &ch) || !num(get(d, "status"), &st) || !num(get(d, "pulsetype"), &pt)
        || ch < 1 || ch > NCH || st < 0 || st > ST_NONE || pt < 0 || pt > PT_LAST)
        return 0;
    Chan *c = &e->ch[(int)ch - 1];
    if (st == ST_TRAIN) run = timing(c, start, len);
    else if (st == ST_SINGLE && groups(c)) run = c->g[0][G_SimpleHighPulseTime];
    c->info[I_PulseType] = (int)pt;
    set_status(e, (int)ch - 1, (int)st, run);
    emit(e, ChannelInfo, infos(e));
    emit(e, SessionData, session(e));
    return 1;
}
static int single_pulse(Engine *e, cbor_item_t *d) {
    int idx[NCH], k = chans(get(d, "channels"), idx);
    double volt, width;
    if (k < 1 || !num(get(d, "voltage"), &volt) || !num(get(d, "pulsewidth"), &width) || width <= 0) return 0;
    for (int i = 0; i < k; i++) {
        e->ch[idx[i]].info[I_PulseType] = PT_SINGLE;
        set_status(e, idx[i], ST_NOPULSE, 0);
        set_status(e, idx[i], ST_SINGLE, width);
    }
    emit(e, ChannelInfo, infos(e));
    return 1;
}
static int get_triggers(Engine *e, cbor_item_t *d, cbor_item_t *reply) {
    cbor_item_t *in = array_of(get(d, "inputs")), *out;
    double v;
    if (!in) return 0;
    out = cbor_new_definite_array(cbor_array_size(in));
    for (size_t i = 0; i < cbor_array_size(in); i++) {
        if (!num(cbor_array_handle(in)[i], &v) || v < 0 || v >= NCH) { cbor_decref(&out); return 0; }
        push(out, cbor_build_bool(e->ch[(int)v].info[I_DigitalIn] != 0));
    }
    put(reply, "enabled", out);
    return 1;
}
static int set_triggers(Engine *e, cbor_item_t *d) {
    cbor_item_t *a = array_of(get(d, "enabled"));
    double v[NCH];
    if (!a || cbor_array_size(a) != NCH) return 0;
    for (int i = 0; i < NCH; i++)
        if (!num(cbor_array_handle(a)[i], &v[i])) return 0;
    for (int i = 0; i < NCH; i++) e->ch[i].info[I_DigitalIn] = v[i] != 0;
    emit(e, ChannelInfo, infos(e));
    return 1;
}
static int program_update_check(cbor_item_t *d, cbor_item_t *reply) {
    cbor_item_t *version = get(d, "version");
    if (!version) return 0;
    put(reply, "update_available", cbor_build_bool(false));
    put(reply, "latest_version", cbor_incref(version)); /* no newer version is known */
    return 1;
}
/* GetLicense, ValidateLicense and SetLicense fall through to rc 0: there is no licence. */
static int command(Engine *e, const char *name, cbor_item_t *d, cbor_item_t *reply) {
    if (!strcmp(name, "LoadFromFile")) return load_from_file(e, d, reply);
    if (!strcmp(name, "SaveToFile")) return save_to_file(e, d);
    if (!strcmp(name, "UploadProtocol")) return upload_protocol(e, d);
    if (!strcmp(name, "SetChannelStatus")) return set_channel_status(e, d);
    if (!strcmp(name, "SinglePulse")) return single_pulse(e, d);
    if (!strcmp(name, "GetDigitalInputTriggers")) return get_triggers(e, d, reply);
    if (!strcmp(name, "SetDigitalInputTriggers")) return set_triggers(e, d);
    if (!strcmp(name, "ProgramUpdateCheck")) return program_update_check(d, reply);
    return 0;
}

static void drop_updates(Engine *e) {
    while (e->head) {
        Upd *u = e->head;
        e->head = u->next;
        free(u->v.data);
        free(u);
    }
    e->tail = NULL;
}

/* ?DSE_GE_CreateInterface@@YAPEAXXZ */
void *QDSE_GE_CreateInterfaceWWYAPEAXXZ(void) {
    Engine *e = calloc(1, sizeof *e);
    pthread_mutexattr_t a;
    pthread_mutexattr_init(&a);
    pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE); /* a subscriber may call back in */
    pthread_mutex_init(&e->mu, &a);
    for (int i = 0; i < NCH; i++) default_chan(&e->ch[i], i);
    return e;
}
/* ?DSE_GE_DestroyInterface@@YAXPEAX@Z */
void QDSE_GE_DestroyInterfaceWWYAXPEAXWZ(void *h) {
    Engine *e = h;
    drop_updates(e);
    pthread_mutex_destroy(&e->mu);
    free(e);
}
/* ?DSE_GE_AddInterface@@YA_NPEAXPEBD@Z */
_Bool QDSE_GE_AddInterfaceWWYA_NPEAXPEBDWZ(void *h, const char *uuid) {
    Engine *e = h;
    int known = uuid && !strcmp(uuid, STIMULATOR);
    pthread_mutex_lock(&e->mu);
    e->stimulator |= known;
    pthread_mutex_unlock(&e->mu);
    return known;
}
/* ?DSE_GE_AddPeriodicUpdateFlatBufferEventSubscriber@@YA_KPEAXP6AX_KPEAUSerializedValue@@@Z@Z */
uint64_t QDSE_GE_AddPeriodicUpdateFlatBufferEventSubscriberWWYA_KPEAXP6AX_KPEAUSerializedValueWWWZWZ(void *h, Subscriber f) {
    Engine *e = h;
    uint64_t id = 0;
    pthread_mutex_lock(&e->mu);
    if (f && e->nsubs < 16) { e->subs[e->nsubs++] = f; id = (uint64_t)e->nsubs; }
    pthread_mutex_unlock(&e->mu);
    return id;
}
/* ?DSE_GE_Start@@YAXPEAX@Z */
void QDSE_GE_StartWWYAXPEAXWZ(void *h) {
    Engine *e = h;
    pthread_mutex_lock(&e->mu);
    if (e->stimulator && !e->connected) {
        e->connected = 1;
        emit(e, DeviceConnected, NULL);
        emit_state(e);
    }
    pthread_mutex_unlock(&e->mu);
}
/* ?DSE_GE_Stop@@YAXPEAX@Z */
void QDSE_GE_StopWWYAXPEAXWZ(void *h) {
    Engine *e = h;
    pthread_mutex_lock(&e->mu);
    if (e->connected) {
        for (int i = 0; i < NCH; i++) set_status(e, i, ST_NOPULSE, 0);
        e->connected = 0;
        emit(e, DeviceDisconnected, NULL);
    }
    pthread_mutex_unlock(&e->mu);
}
/* ?DSE_GE_UsePeriodicUpdates@@YAXPEAX_N@Z (a managed bool arrives as a 4-byte int) */
void QDSE_GE_UsePeriodicUpdatesWWYAXPEAX_NWZ(void *h, int enable) {
    Engine *e = h;
    pthread_mutex_lock(&e->mu);
    e->queue = enable != 0;
    pthread_mutex_unlock(&e->mu);
}
/* ?DSE_GE_ClearPeriodicUpdates@@YAXPEAX@Z */
void QDSE_GE_ClearPeriodicUpdatesWWYAXPEAXWZ(void *h) {
    Engine *e = h;
    pthread_mutex_lock(&e->mu);
    drop_updates(e);
    pthread_mutex_unlock(&e->mu);
}
/* ?DSE_GE_GetPeriodicUpdates@@YA_NPEAXPEAUSerializedValue@@@Z (returns a 4-byte bool) */
int QDSE_GE_GetPeriodicUpdatesWWYA_NPEAXPEAUSerializedValueWWWZ(void *h, SerializedValue *d) {
    Engine *e = h;
    int found;
    pthread_mutex_lock(&e->mu);
    if (e->connected) tick(e);
    found = e->head != NULL;
    if (found && d) *d = e->head->v;
    pthread_mutex_unlock(&e->mu);
    return found;
}
/* ?DSE_GE_PopPeriodicUpdates@@YAXPEAX@Z */
void QDSE_GE_PopPeriodicUpdatesWWYAXPEAXWZ(void *h) {
    Engine *e = h;
    pthread_mutex_lock(&e->mu);
    Upd *u = e->head;
    if (u) {
        if (!(e->head = u->next)) e->tail = NULL;
        free(u->v.data);
        free(u);
    }
    pthread_mutex_unlock(&e->mu);
}
/* ?DSE_GE_SendCommmand@@YA_KPEAXPEBUSerializedValue@@PEAU1@@Z: {command, data} in, {rc, ...} out */
uint64_t QDSE_GE_SendCommmandWWYA_KPEAXPEBUSerializedValueWWPEAU1WWZ(void *h, SerializedValue cmd, SerializedValue *response) {
    Engine *e = h;
    char name[64];
    int rc = 0;
    cbor_item_t *c = unpack(cmd.data, cmd.size), *reply = cbor_new_definite_map(4);
    Reply *r = malloc(sizeof *r);
    pthread_mutex_lock(&e->mu);
    if (e->connected && text(get(c, "command"), name, sizeof name)) rc = command(e, name, get(c, "data"), reply);
    pthread_mutex_unlock(&e->mu);
    put(reply, "rc", I(rc));
    SerializedValue v = pack(reply);
    cbor_decref(&reply);
    if (c) cbor_decref(&c);
    pthread_mutex_lock(&replies_mu);
    r->id = ++last_id;
    r->data = v.data;
    r->next = replies;
    replies = r;
    pthread_mutex_unlock(&replies_mu);
    if (response) *response = v;
    return r->id;
}
/* ?DSE_GE_FreeCommandResponse@@YAX_K@Z: the reply's bytes stay valid until this */
void QDSE_GE_FreeCommandResponseWWYAX_KWZ(uint64_t id) {
    pthread_mutex_lock(&replies_mu);
    for (Reply **p = &replies; *p; p = &(*p)->next)
        if ((*p)->id == id) {
            Reply *r = *p;
            *p = r->next;
            free(r->data);
            free(r);
            break;
        }
    pthread_mutex_unlock(&replies_mu);
}
