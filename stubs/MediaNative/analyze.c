/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the audio
 * analysis of Zalsabex.Media's AudioExtractionService.Analyze (raltadex_analyze and
 * raltadex_analyze_free_spectrogram). The decoder's samples are measured as the library's
 * analysis reads them: EBU R128 loudness (LUFS), loudness range (LU), true and sample peak per
 * channel (dB) by libebur128; length; where the sound starts and ends (above -60 dBFS); a
 * waveform of waveform_steps bytes (the peak of each step, 255 = full scale) and, when asked, its
 * treble row (the level of the signal's first difference, bytes 0..255 for -100..0 dB); and a mel
 * spectrogram in dB (slices x mels, slice after slice, FFTs by FFTW), freed by
 * raltadex_analyze_free_spectrogram. No DTS or MQA detection is here: isdts is false, mqa_orfs 0. */
#include <stdlib.h>
#include <pthread.h>
#include <string.h>
#include <math.h>
#include <ebur128.h>
#include <fftw3.h>
#include "media.h"

#define BLOCK 1024          /* frames per waveform block */
#define READ_FRAMES 4096
#define NFFT 2048
#define HOP 1024
#define NMELS 128
#define MAX_CHANNELS 32
#define FLOOR_DB (-200.0)

typedef int32_t (*cancel_cb)(void *ud);

/* FFTW's planner may be used by one thread at a time; analyses run on several */
static pthread_mutex_t planner = PTHREAD_MUTEX_INITIALIZER;

struct blocks { float *peak; float *treble; size_t n, cap; };

static int push_block(struct blocks *b, float peak, float treble)
{
    if (b->n == b->cap) {
        size_t cap = b->cap ? b->cap * 2 : 4096;
        float *p = realloc(b->peak, cap * sizeof *p), *t;
        if (!p)
            return -1;
        b->peak = p;
        if (!(t = realloc(b->treble, cap * sizeof *t)))
            return -1;
        b->treble = t;
        b->cap = cap;
    }
    b->peak[b->n] = peak;
    b->treble[b->n] = treble;
    b->n++;
    return 0;
}

static double to_db(double linear)
{
    return linear > 0 ? 20 * log10(linear) : FLOOR_DB;
}

struct mel {
    int rate;
    double *window, *in;
    fftw_complex *out;
    fftw_plan plan;
    double *fbank;          /* NMELS x (NFFT/2+1) triangular filters */
    double *ring;           /* the last NFFT mono samples */
    long filled;            /* samples since the last slice */
    long total;
    double *slices;
    size_t n, cap;
};

static double hz_to_mel(double hz) { return 2595 * log10(1 + hz / 700); }
static double mel_to_hz(double mel) { return 700 * (pow(10, mel / 2595) - 1); }

static int mel_init(struct mel *m, int rate)
{
    int nbins = NFFT / 2 + 1;
    double fmax = rate / 2.0 < 16000 ? rate / 2.0 : 16000, mmax = hz_to_mel(fmax), pts[NMELS + 2];
    memset(m, 0, sizeof *m);
    m->rate = rate;
    m->window = malloc(NFFT * sizeof(double));
    m->ring = calloc(NFFT, sizeof(double));
    m->fbank = calloc((size_t)NMELS * nbins, sizeof(double));
    m->in = fftw_malloc(NFFT * sizeof(double));
    m->out = fftw_malloc(nbins * sizeof(fftw_complex));
    if (!m->window || !m->ring || !m->fbank || !m->in || !m->out)
        return -1;
    pthread_mutex_lock(&planner);
    m->plan = fftw_plan_dft_r2c_1d(NFFT, m->in, m->out, FFTW_ESTIMATE);
    pthread_mutex_unlock(&planner);
    if (!m->plan)
        return -1;
    for (int i = 0; i < NFFT; i++)
        m->window[i] = 0.5 - 0.5 * cos(2 * M_PI * i / NFFT);
    for (int i = 0; i < NMELS + 2; i++)
        pts[i] = mel_to_hz(mmax * i / (NMELS + 1)) * NFFT / rate;
    for (int k = 0; k < NMELS; k++)
        for (int b = 0; b < nbins; b++) {
            double w = 0;
            if (b > pts[k] && b <= pts[k + 1])
                w = (b - pts[k]) / (pts[k + 1] - pts[k]);
            else if (b > pts[k + 1] && b < pts[k + 2])
                w = (pts[k + 2] - b) / (pts[k + 2] - pts[k + 1]);
            m->fbank[(size_t)k * nbins + b] = w;
        }
    return 0;
}

static int mel_slice(struct mel *m)
{
    int nbins = NFFT / 2 + 1;
    long start = m->total % NFFT;
    double *row;
    for (int i = 0; i < NFFT; i++)
        m->in[i] = m->ring[(start + i) % NFFT] * m->window[i];
    fftw_execute(m->plan);
    if (m->n == m->cap) {
        size_t cap = m->cap ? m->cap * 2 : 1024;
        double *p = realloc(m->slices, cap * NMELS * sizeof *p);
        if (!p)
            return -1;
        m->slices = p;
        m->cap = cap;
    }
    row = m->slices + m->n * NMELS;
    for (int k = 0; k < NMELS; k++) {
        double e = 0;
        for (int b = 0; b < nbins; b++) {
            double w = m->fbank[(size_t)k * nbins + b];
            if (w > 0)
                e += w * (m->out[b][0] * m->out[b][0] + m->out[b][1] * m->out[b][1]);
        }
        row[k] = 10 * log10(e + 1e-10);
    }
    m->n++;
    return 0;
}

static int mel_push(struct mel *m, double sample)
{
    m->ring[m->total % NFFT] = sample;
    m->total++;
    if (m->total >= NFFT && ++m->filled >= HOP) {
        m->filled = 0;
        return mel_slice(m);
    }
    return 0;
}

static void mel_free(struct mel *m)
{
    if (m->plan) {
        pthread_mutex_lock(&planner);
        fftw_destroy_plan(m->plan);
        pthread_mutex_unlock(&planner);
    }
    fftw_free(m->in);
    fftw_free(m->out);
    free(m->window);
    free(m->ring);
    free(m->fbank);
}

int raltadex_analyze(decoder *d, int32_t slow, int32_t waveform_steps, cancel_cb check_cancel, void *ud,
                     int32_t *lengthms, int32_t *noisestartms, int32_t *noiseendms, int32_t *isdts,
                     double *loudness, double *loudness_range, double *true_peak, double *sample_peak,
                     int32_t *out_channels, uint8_t *waveform, int32_t *mqa_orfs, int64_t *frame_count,
                     int32_t *spec_n_slices, int32_t *spec_n_mels, double **out_spectrogram, uint8_t *waveform_treble)
{
    int rate, bits, channels, st, mode;
    int64_t frames, done = 0, first = -1, last = -1;
    int32_t *buf = NULL;
    double *dbuf = NULL, *prev = NULL, threshold = pow(10, -60 / 20.0), v;
    ebur128_state *ebu = NULL;
    struct blocks blocks = { 0 };
    struct mel mel;
    int want_mel = out_spectrogram != NULL, mel_ok = 0;
    float bpeak = 0;
    double benergy = 0;
    int bfill = 0;
    (void)slow;

    *lengthms = *noisestartms = *noiseendms = *isdts = *out_channels = *mqa_orfs = 0;
    *spec_n_slices = *spec_n_mels = 0;
    *loudness = *loudness_range = 0;
    *frame_count = 0;
    if (out_spectrogram)
        *out_spectrogram = NULL;
    if ((st = decoder_params(d, &rate, &bits, &channels, &frames)) != DEC_OK)
        return st;
    if (channels < 1 || channels > MAX_CHANNELS || rate <= 0 || waveform_steps < 0)
        return DEC_UNSUPPORTED;

    mode = EBUR128_MODE_I | EBUR128_MODE_LRA | EBUR128_MODE_SAMPLE_PEAK | EBUR128_MODE_TRUE_PEAK;
    st = DEC_ALLOC;
    if (!(ebu = ebur128_init((unsigned)channels, (unsigned long)rate, mode))
        || !(buf = malloc((size_t)READ_FRAMES * channels * sizeof *buf))
        || !(dbuf = malloc((size_t)READ_FRAMES * channels * sizeof *dbuf))
        || !(prev = calloc((size_t)channels, sizeof *prev)))
        goto out;
    if (want_mel && mel_init(&mel, rate) != 0) {
        mel_free(&mel);
        goto out;
    }
    mel_ok = want_mel;

    for (;;) {
        int n;
        if (check_cancel && check_cancel(ud)) {
            st = DEC_CANCELED;
            goto out;
        }
        n = decoder_read_int(d, buf, READ_FRAMES);
        if (n < 0) {
            st = n;
            goto out;
        }
        if (n == 0)
            break;
        for (int i = 0; i < n; i++) {
            double mono = 0;
            for (int c = 0; c < channels; c++) {
                double x = buf[i * channels + c] / 2147483648.0, a = fabs(x), diff = x - prev[c];
                dbuf[i * channels + c] = x;
                prev[c] = x;
                mono += x;
                if (a > bpeak)
                    bpeak = (float)a;
                benergy += diff * diff;
                if (a > threshold) {
                    if (first < 0)
                        first = done + i;
                    last = done + i;
                }
            }
            if (mel_ok && mel_push(&mel, mono / channels) != 0)
                goto out;
            if (++bfill == BLOCK) {
                if (push_block(&blocks, bpeak, (float)(benergy / (BLOCK * channels))) != 0)
                    goto out;
                bpeak = 0;
                benergy = 0;
                bfill = 0;
            }
        }
        if (ebur128_add_frames_double(ebu, dbuf, (size_t)n) != EBUR128_SUCCESS)
            goto out;
        done += n;
    }
    if (bfill > 0 && push_block(&blocks, bpeak, (float)(benergy / (bfill * channels))) != 0)
        goto out;

    /* the waveform: each step the loudest of its blocks */
    for (int s = 0; s < waveform_steps; s++) {
        size_t a, b;
        float peak = 0;
        double energy = 0;
        if (blocks.n == 0) {
            if (waveform) waveform[s] = 0;
            if (waveform_treble) waveform_treble[s] = 0;
            continue;
        }
        a = (size_t)s * blocks.n / waveform_steps;
        b = (size_t)(s + 1) * blocks.n / waveform_steps;
        if (b <= a)
            b = a + 1;
        for (size_t k = a; k < b && k < blocks.n; k++) {
            if (blocks.peak[k] > peak)
                peak = blocks.peak[k];
            energy += blocks.treble[k];
        }
        if (waveform)
            waveform[s] = (uint8_t)lrint(fmin(peak, 1.0) * 255);
        if (waveform_treble) {
            double db = energy > 0 ? 10 * log10(energy / (double)(b - a)) : -100;
            waveform_treble[s] = (uint8_t)lrint(fmin(fmax((db + 100) / 100, 0), 1) * 255);
        }
    }

    *frame_count = done;
    *lengthms = (int32_t)(done * 1000 / rate);
    *noisestartms = first < 0 ? 0 : (int32_t)(first * 1000 / rate);
    *noiseendms = last < 0 ? 0 : (int32_t)((last + 1) * 1000 / rate);
    *out_channels = channels;
    if (ebur128_loudness_global(ebu, &v) != EBUR128_SUCCESS)
        goto out;
    *loudness = isfinite(v) ? v : FLOOR_DB;
    if (ebur128_loudness_range(ebu, &v) != EBUR128_SUCCESS)
        goto out;
    *loudness_range = isfinite(v) ? v : 0;
    for (int c = 0; c < channels; c++) {
        if (ebur128_true_peak(ebu, (unsigned)c, &v) != EBUR128_SUCCESS)
            goto out;
        true_peak[c] = to_db(v);
        if (ebur128_sample_peak(ebu, (unsigned)c, &v) != EBUR128_SUCCESS)
            goto out;
        sample_peak[c] = to_db(v);
    }

    if (mel_ok) {
        /* dB relative to the loudest value, down to -80 */
        double top = -INFINITY;
        for (size_t i = 0; i < mel.n * NMELS; i++)
            top = fmax(top, mel.slices[i]);
        for (size_t i = 0; i < mel.n * NMELS; i++)
            mel.slices[i] = fmax(mel.slices[i] - top, -80);
        *out_spectrogram = mel.slices;
        mel.slices = NULL;
        *spec_n_slices = (int32_t)mel.n;
        *spec_n_mels = NMELS;
    }
    st = DEC_OK;
out:
    if (mel_ok) {
        free(mel.slices);
        mel_free(&mel);
    }
    if (ebu)
        ebur128_destroy(&ebu);
    free(buf);
    free(dbuf);
    free(prev);
    free(blocks.peak);
    free(blocks.treble);
    return st;
}

void raltadex_analyze_free_spectrogram(double *spectrogram)
{
    free(spectrogram);
}
