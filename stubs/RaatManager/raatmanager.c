/* Stand-in for the maker's native audio device manager (the library the RAATServer imports as
 * "raatmanager"), which is not here and drives audio devices this machine lacks. A manager is
 * created with its machine's description, logs through the caller's callback, runs until it is
 * stopped and finds no device: it serves no device protocol, so it reports no discovery data
 * (no port to advertise). Only the entry points RAATServer calls. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <stdbool.h>
#include <stdarg.h>
#include <pthread.h>
#include <time.h>

typedef enum {
    RC__STATUS_SUCCESS = 0,
    RC__STATUS_UNEXPECTED_ERROR = 1,
    RC__STATUS_OUT_OF_MEMORY = 2,
    RC__STATUS_NOT_IMPLEMENTED = 3,
    RC__STATUS_NOT_SUPPORTED = 4,
    RC__STATUS_INVALID_ARGUMENT = 5,
    RC__STATUS_CANCELED = 6,
} RC__Status;

enum { LOG_CRITICAL = 0, LOG_ERROR, LOG_WARNING, LOG_INFO, LOG_TRACE, LOG_DEBUG };

typedef struct {
    int32_t seq;
    int32_t level;
    int64_t time;
    const char *message;
} RC__LogEntry;

typedef void (*RC__LogEntryCallback)(RC__LogEntry *entry, void *userdata);
typedef void (*RAAT__DiscoveryDataCallback)(const char *key, const char *value);

typedef struct {
    pthread_mutex_t lock;
    pthread_cond_t cond;
    bool running;
    bool stopped;
    int32_t logseq;
    RC__LogEntryCallback cb_log;
    void *cb_log_userdata;
    char *appdata_dir;
    char *unique_id;
    char *machine_name;
    char *bits;
} RAAT__Manager;

const char *RC__status_to_string(RC__Status status)
{
    switch (status) {
    case RC__STATUS_SUCCESS:          return "Success";
    case RC__STATUS_UNEXPECTED_ERROR: return "UnexpectedError";
    case RC__STATUS_OUT_OF_MEMORY:    return "OutOfMemory";
    case RC__STATUS_NOT_IMPLEMENTED:  return "NotImplemented";
    case RC__STATUS_NOT_SUPPORTED:    return "NotSupported";
    case RC__STATUS_INVALID_ARGUMENT: return "InvalidArgument";
    case RC__STATUS_CANCELED:         return "Canceled";
    }
    return "Unknown";
}

/* No crash dialogs exist here. */
void RC__suppress_crash_dialogs(void)
{
}

static void mlog(RAAT__Manager *m, int level, const char *fmt, ...) __attribute__((format(printf, 3, 4)));
static void mlog(RAAT__Manager *m, int level, const char *fmt, ...)
{
    char buf[1024];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    if (!m->cb_log)
        return;
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    RC__LogEntry e;
    pthread_mutex_lock(&m->lock);
    e.seq = ++m->logseq;
    pthread_mutex_unlock(&m->lock);
    e.level = level;
    e.time = (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
    e.message = buf;
    m->cb_log(&e, m->cb_log_userdata);
}

/* The data directory comes as UTF-16 (the caller marshals it as a wide string). */
static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    if (!out)
        return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *o++ = (char)c;
        } else if (c < 0x800) {
            *o++ = (char)(0xC0 | (c >> 6));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *o++ = (char)(0xE0 | (c >> 12));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else {
            *o++ = (char)(0xF0 | (c >> 18));
            *o++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *o = 0;
    return out;
}

RC__Status RAAT__manager_new(void *alloc, const uint16_t *appdata_dir, const char *unique_id,
                             const char *machine_id, const char *machine_name, const char *os_version,
                             const char *vendor, const char *model, const char *service_id, bool is_dev,
                             RC__LogEntryCallback cb_log, void *cb_log_userdata, RAAT__Manager **self)
{
    (void)alloc; (void)vendor; (void)model; (void)is_dev;
    if (!self || !appdata_dir || !unique_id || !machine_id || !machine_name || !service_id)
        return RC__STATUS_INVALID_ARGUMENT;
    RAAT__Manager *m = calloc(1, sizeof *m);
    if (!m)
        return RC__STATUS_OUT_OF_MEMORY;
    pthread_mutex_init(&m->lock, NULL);
    pthread_cond_init(&m->cond, NULL);
    m->cb_log = cb_log;
    m->cb_log_userdata = cb_log_userdata;
    m->appdata_dir = utf16_to_utf8(appdata_dir);
    m->unique_id = strdup(unique_id);
    m->machine_name = strdup(machine_name);
    if (!m->appdata_dir || !m->unique_id || !m->machine_name) {
        free(m->appdata_dir); free(m->unique_id); free(m->machine_name); free(m);
        return RC__STATUS_OUT_OF_MEMORY;
    }
    mlog(m, LOG_INFO, "[raatmanager] manager %s for %s (%s), data in %s", m->unique_id, m->machine_name,
         os_version ? os_version : "", m->appdata_dir);
    *self = m;
    return RC__STATUS_SUCCESS;
}

void RAAT__manager_set_bits(RAAT__Manager *m, const char *json_str)
{
    if (!m)
        return;
    char *copy = json_str ? strdup(json_str) : NULL;
    pthread_mutex_lock(&m->lock);
    free(m->bits);
    m->bits = copy;
    pthread_mutex_unlock(&m->lock);
    mlog(m, LOG_DEBUG, "[raatmanager] bits: %s", copy ? copy : "");
}

/* Blocks until RAAT__manager_stop. */
RC__Status RAAT__manager_run(RAAT__Manager *m)
{
    if (!m)
        return RC__STATUS_INVALID_ARGUMENT;
    pthread_mutex_lock(&m->lock);
    if (m->running) {
        pthread_mutex_unlock(&m->lock);
        return RC__STATUS_UNEXPECTED_ERROR;
    }
    m->running = true;
    pthread_mutex_unlock(&m->lock);
    mlog(m, LOG_INFO, "[raatmanager] running; no audio devices");
    pthread_mutex_lock(&m->lock);
    while (!m->stopped)
        pthread_cond_wait(&m->cond, &m->lock);
    m->running = false;
    pthread_mutex_unlock(&m->lock);
    mlog(m, LOG_INFO, "[raatmanager] stopped");
    return RC__STATUS_SUCCESS;
}

RC__Status RAAT__manager_stop(RAAT__Manager *m)
{
    if (!m)
        return RC__STATUS_INVALID_ARGUMENT;
    pthread_mutex_lock(&m->lock);
    m->stopped = true;
    pthread_cond_broadcast(&m->cond);
    pthread_mutex_unlock(&m->lock);
    return RC__STATUS_SUCCESS;
}

/* No device driver is reachable here: the refresh finds none. */
void RAAT__manager_refresh_devices(RAAT__Manager *m)
{
    if (m)
        mlog(m, LOG_TRACE, "[raatmanager] refresh devices: 0 found");
}

void RAAT__manager_refresh_discovery(RAAT__Manager *m, bool network_change)
{
    if (m)
        mlog(m, LOG_TRACE, "[raatmanager] refresh discovery (%s): nothing to announce",
             network_change ? "network change" : "scheduled");
}

/* Nothing is served, so there is no key to report. */
void RAAT__manager_get_discovery_data(RAAT__Manager *m, RAAT__DiscoveryDataCallback cb)
{
    (void)m; (void)cb;
}

void RAAT__manager_delete(RAAT__Manager *m)
{
    if (!m)
        return;
    pthread_cond_destroy(&m->cond);
    pthread_mutex_destroy(&m->lock);
    free(m->appdata_dir);
    free(m->unique_id);
    free(m->machine_name);
    free(m->bits);
    free(m);
}
