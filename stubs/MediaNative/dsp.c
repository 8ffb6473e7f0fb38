/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the
 * sample arithmetic of the playback path (Zalsabex.Audio's AudioStreamNative as the zone players,
 * bit depth, gain, channel map and phase streams call it): integer samples are interleaved
 * little-endian 16-, 24- or 32-bit, floating-point samples interleaved doubles with full scale at
 * 1.0. A count of samples (nsamples) is per channel. Narrowing to fewer bits rounds and clips,
 * with TPDF dither of one step of the output unless the dither type is None; the clipped samples
 * are counted. Fades and crossfades are linear. The resampler, DSD, noise-shaping and convolution
 * calls of the same class are not here (the IIR filter is in filters.c). Also the playback path's
 * MQA check (zalsabex_dsp_flags), which finds none. */
#include <stdint.h>
#include <string.h>
#include <math.h>

#define DITHER_TPDF 0

static double get_sample(const uint8_t *p, int bits)
{
    switch (bits) {
    case 16: return (int16_t)(p[0] | p[1] << 8) / 32768.0;
    case 24: return ((int32_t)((uint32_t)p[0] << 8 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 24) >> 8) / 8388608.0;
    case 32: return (int32_t)((uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24) / 2147483648.0;
    }
    return 0;
}

static void put_int(uint8_t *p, int bits, int64_t v)
{
    for (int i = 0; i < bits / 8; i++)
        p[i] = (uint8_t)((uint64_t)v >> (8 * i));
}

static int64_t get_int(const uint8_t *p, int bits)
{
    switch (bits) {
    case 16: return (int16_t)(p[0] | p[1] << 8);
    case 24: return (int32_t)((uint32_t)p[0] << 8 | (uint32_t)p[1] << 16 | (uint32_t)p[2] << 24) >> 8;
    case 32: return (int32_t)((uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24);
    }
    return 0;
}

/* xorshift: the dither's noise, kept per thread */
static _Thread_local uint32_t rng = 2463534242u;

static double uniform(void)
{
    rng ^= rng << 13;
    rng ^= rng >> 17;
    rng ^= rng << 5;
    return rng / 4294967296.0 - 0.5;
}

static int64_t quantize(double x, int bits, int dither, int *clipped)
{
    double scale = (double)((int64_t)1 << (bits - 1)), v = x * scale;
    int64_t max = ((int64_t)1 << (bits - 1)) - 1, min = -((int64_t)1 << (bits - 1)), q;
    if (dither == DITHER_TPDF)
        v += uniform() + uniform();
    q = (int64_t)llrint(v);
    if (q > max) { q = max; (*clipped)++; }
    if (q < min) { q = min; (*clipped)++; }
    return q;
}

void zalsabex_dsp_unpack_to_double(const uint8_t *in, double *out, int bits, int channels, int nsamples)
{
    int step = bits / 8;
    for (long i = 0; i < (long)nsamples * channels; i++)
        out[i] = get_sample(in + i * step, bits);
}

void zalsabex_dsp_truncate_dither_double(const double *in, uint8_t *out, int nsamples, int channels, int bits, int dither, int *clip_count)
{
    int clipped = 0, step = bits / 8;
    for (long i = 0; i < (long)nsamples * channels; i++)
        put_int(out + i * step, bits, quantize(in[i], bits, dither, &clipped));
    if (clip_count)
        *clip_count = clipped;
}

void zalsabex_dsp_truncate_dither(const uint8_t *in, uint8_t *out, int nsamples, int channels, int in_bits, int out_bits, int dither)
{
    int clipped = 0, istep = in_bits / 8, ostep = out_bits / 8;
    for (long i = 0; i < (long)nsamples * channels; i++) {
        if (in_bits == out_bits)
            memmove(out + i * ostep, in + i * istep, (size_t)ostep);
        else
            put_int(out + i * ostep, out_bits, quantize(get_sample(in + i * istep, in_bits), out_bits, dither, &clipped));
    }
}

/* Widening: each sample moves up to the top of the wider word. */
void zalsabex_dsp_repack(const uint8_t *in, uint8_t *out, int nsamples, int channels, int in_bits, int out_bits)
{
    int istep = in_bits / 8, ostep = out_bits / 8;
    /* from the end backwards, so that in and out may be the same buffer */
    for (long i = (long)nsamples * channels - 1; i >= 0; i--) {
        int64_t v = get_int(in + i * istep, in_bits);
        put_int(out + i * ostep, out_bits, out_bits >= in_bits ? v * ((int64_t)1 << (out_bits - in_bits)) : v >> (in_bits - out_bits));
    }
}

/* mapping[o] is the input channel of output channel o, or -1 for silence. */
void zalsabex_dsp_chmap(const uint8_t *in, uint8_t *out, int nsamples, int bits, int in_ch, int out_ch, const int *mapping)
{
    int step = bits / 8;
    for (long s = 0; s < nsamples; s++)
        for (int o = 0; o < out_ch; o++) {
            uint8_t *d = out + (s * out_ch + o) * step;
            if (mapping[o] >= 0 && mapping[o] < in_ch)
                memcpy(d, in + (s * in_ch + mapping[o]) * step, (size_t)step);
            else
                memset(d, 0, (size_t)step);
        }
}

void zalsabex_dsp_chmap_double(const double *in, double *out, int nsamples, int in_ch, int out_ch, const int *mapping)
{
    for (long s = 0; s < nsamples; s++)
        for (int o = 0; o < out_ch; o++)
            out[s * out_ch + o] = mapping[o] >= 0 && mapping[o] < in_ch ? in[s * in_ch + mapping[o]] : 0.0;
}

void zalsabex_dsp_gain64(const double *in, double *out, int nsamples, int channels, double gain)
{
    for (long i = 0; i < (long)nsamples * channels; i++)
        out[i] = in[i] * gain;
}

void zalsabex_dsp_channel_gain64(const double *in, double *out, int nsamples, int channels, const double *gain)
{
    for (long s = 0; s < nsamples; s++)
        for (int c = 0; c < channels; c++)
            out[s * channels + c] = in[s * channels + c] * gain[c];
}

void zalsabex_invert_phase_double(const double *in, double *out, int channels, int nsamples, const uint8_t *invert)
{
    for (long s = 0; s < nsamples; s++)
        for (int c = 0; c < channels; c++)
            out[s * channels + c] = invert[c] ? -in[s * channels + c] : in[s * channels + c];
}

void zalsabex_invert_phase(const uint8_t *in, uint8_t *out, int channels, int bits, int nsamples, const uint8_t *invert)
{
    int step = bits / 8;
    int64_t max = ((int64_t)1 << (bits - 1)) - 1;
    for (long s = 0; s < nsamples; s++)
        for (int c = 0; c < channels; c++) {
            long i = s * channels + c;
            int64_t v = get_int(in + i * step, bits);
            /* the most negative value has no positive twin: it becomes the largest */
            put_int(out + i * step, bits, invert[c] ? (-v > max ? max : -v) : v);
        }
}

/* The fade-out has run `howmuch` of its length at the first sample and goes on by
 * howmuch_per_sample each sample: the gain is what remains, from 1 down to 0. */
void zalsabex_dsp_fadeout(const double *in, double *out, int channels, int nsamples, double howmuch, double howmuch_per_sample)
{
    for (long s = 0; s < nsamples; s++) {
        double g = 1.0 - (howmuch + s * howmuch_per_sample);
        g = g < 0 ? 0 : g > 1 ? 1 : g;
        for (int c = 0; c < channels; c++)
            out[s * channels + c] = in[s * channels + c] * g;
    }
}

/* `howmuch` of the crossfade has run at the first sample: the incoming track has that weight and
 * the outgoing one the rest. */
void zalsabex_dsp_crossfade(const double *fadein, const double *fadeout, double *out, int channels, int nsamples, double howmuch, double howmuch_per_sample)
{
    for (long s = 0; s < nsamples; s++) {
        double g = howmuch + s * howmuch_per_sample;
        g = g < 0 ? 0 : g > 1 ? 1 : g;
        for (int c = 0; c < channels; c++)
            out[s * channels + c] = fadein[s * channels + c] * g + fadeout[s * channels + c] * (1 - g);
    }
}

/* The playback path's check for an MQA stream (the broker's FormatDetectAudioSignal). No MQA
 * decoder or detector is here, so no stream is recognised as one: 0, with no original rate. */
int zalsabex_dsp_flags(const int32_t *samples, int channels, int nsamples, int *out_orfs)
{
    (void)samples; (void)channels; (void)nsamples;
    if (out_orfs)
        *out_orfs = 0;
    return 0;
}
