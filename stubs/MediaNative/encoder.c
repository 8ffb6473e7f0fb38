/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the
 * encoders. raltadex_encoder_* (Zalsabex.Media's AudioCompressionService and Encoder) write a FLAC
 * file with libFLAC from interleaved 32-bit samples justified to the top bit, as the decoder gives
 * them; the AAC formats have no encoder here, so creating one gives no handle (UnsupportedFormat).
 * The broker's mobile downloads call libFLAC's FLAC__stream_encoder_* and libopusenc's ope_* under
 * this library's name: those are libFLAC's and libopusenc's own, which the library is linked
 * against (a symbol looked up in it is found in them). ope_encoder_music_setup is the one call of
 * that set that libopusenc has not: it sets the bit rate and the music signal type. */
#include <stdlib.h>
#include <uchar.h>
#include <FLAC/stream_encoder.h>
#include <opus/opusenc.h>
#include "media.h"

enum { ENCODE_FLAC = 0 };

struct encoder {
    FLAC__StreamEncoder *flac;
    int bits, channels;
    FLAC__int32 *tmp;
    size_t tmpcap;
};

static char *path_utf8(const char16_t *w)
{
    size_t n = 0, o = 0;
    char *s;
    if (!w)
        return NULL;
    while (w[n])
        n++;
    if (!(s = malloc(n * 3 + 1)))
        return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) s[o++] = (char)c;
        else if (c < 0x800) { s[o++] = 0xC0 | (c >> 6); s[o++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { s[o++] = 0xE0 | (c >> 12); s[o++] = 0x80 | ((c >> 6) & 63); s[o++] = 0x80 | (c & 63); }
        else { s[o++] = 0xF0 | (c >> 18); s[o++] = 0x80 | ((c >> 12) & 63); s[o++] = 0x80 | ((c >> 6) & 63); s[o++] = 0x80 | (c & 63); }
    }
    s[o] = 0;
    return s;
}

struct encoder *raltadex_encoder_delete(struct encoder *e);

struct encoder *raltadex_encoder_new(void *alloc, int32_t format, int32_t samplerate, int32_t bits, int32_t channels,
                                     int64_t length_estimate, const char16_t *filename)
{
    struct encoder *e;
    char *path;
    int ok;
    (void)alloc;
    if (format != ENCODE_FLAC || samplerate <= 0 || channels < 1 || channels > 8 || (bits != 16 && bits != 24))
        return NULL;
    if (!(e = calloc(1, sizeof *e)) || !(e->flac = FLAC__stream_encoder_new()))
        return raltadex_encoder_delete(e);
    e->bits = bits;
    e->channels = channels;
    FLAC__stream_encoder_set_channels(e->flac, (unsigned)channels);
    FLAC__stream_encoder_set_bits_per_sample(e->flac, (unsigned)bits);
    FLAC__stream_encoder_set_sample_rate(e->flac, (unsigned)samplerate);
    FLAC__stream_encoder_set_compression_level(e->flac, 5);
    if (length_estimate > 0)
        FLAC__stream_encoder_set_total_samples_estimate(e->flac, (FLAC__uint64)length_estimate);
    path = path_utf8(filename);
    ok = path && FLAC__stream_encoder_init_file(e->flac, path, NULL, NULL) == FLAC__STREAM_ENCODER_INIT_STATUS_OK;
    free(path);
    return ok ? e : raltadex_encoder_delete(e);
}

int raltadex_encoder_write_frames(struct encoder *e, const int32_t *buf, int32_t nframes)
{
    size_t n;
    if (!e || !buf || nframes < 0)
        return ENC_IO;
    n = (size_t)nframes * e->channels;
    if (n > e->tmpcap) {
        FLAC__int32 *p = realloc(e->tmp, n * sizeof *p);
        if (!p)
            return ENC_IO;
        e->tmp = p;
        e->tmpcap = n;
    }
    for (size_t i = 0; i < n; i++)
        e->tmp[i] = buf[i] >> (32 - e->bits);
    return FLAC__stream_encoder_process_interleaved(e->flac, e->tmp, (unsigned)nframes) ? ENC_OK : ENC_IO;
}

int raltadex_encoder_finish(struct encoder *e)
{
    if (!e || !e->flac)
        return ENC_IO;
    return FLAC__stream_encoder_finish(e->flac) ? ENC_OK : ENC_IO;
}

struct encoder *raltadex_encoder_delete(struct encoder *e)
{
    if (e) {
        if (e->flac)
            FLAC__stream_encoder_delete(e->flac);
        free(e->tmp);
        free(e);
    }
    return NULL;
}

int ope_encoder_music_setup(OggOpusEnc *enc, int32_t bitrate)
{
    int err;
    if (!enc)
        return OPE_BAD_ARG;
    if ((err = ope_encoder_ctl(enc, OPUS_SET_BITRATE(bitrate))) != OPE_OK)
        return err;
    return ope_encoder_ctl(enc, OPUS_SET_SIGNAL(OPUS_SIGNAL_MUSIC));
}
