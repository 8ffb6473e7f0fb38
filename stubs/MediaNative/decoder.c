/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the
 * decoder of Zalsabex.Media's Decoder and AudioExtractionService (raltadex_decoder_*). It reads
 * from a media file handle and hands the work on to Debian's libraries: libFLAC for FLAC (and FLAC
 * in Ogg), libmpg123 for MPEG audio, libsndfile for WAV, AIFF and Ogg Vorbis. Samples come out
 * interleaved, as 32-bit integers justified to the top bit (what DspHelper.RepackFrom32 takes)
 * or as doubles in [-1, 1]. A format none of them decodes (AAC, ALAC, WMA, DSD, ...) still gets a
 * handle, whose calls answer DecoderStatus.ErrorUnsupported. The decoder does not own the file. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <FLAC/stream_decoder.h>
#include <mpg123.h>
#include <sndfile.h>
#include "media.h"

struct decoder {
    mediafile *mf;             /* first, for the shared I/O callbacks */
    int error;                 /* DecoderStatus of a failure, else 0 */
    enum fileformat format;
    int rate, bits, channels, is_float;
    int64_t frames;            /* 0 when unknown */
    /* libFLAC: decoded samples wait in pcm[pcmpos..pcmlen) (interleaved, top-justified) */
    FLAC__StreamDecoder *flac;
    int32_t *pcm; size_t pcmlen, pcmpos, pcmcap;
    int flac_error;
    /* libmpg123 */
    mpg123_handle *mh;
    /* libsndfile */
    SNDFILE *sf;
};

/* ---- libFLAC ---- */

FLAC__StreamDecoderReadStatus flacio_read(const FLAC__StreamDecoder *fd, FLAC__byte buffer[], size_t *bytes, void *client)
{
    mediafile *mf = *(mediafile **)client;
    intptr_t got = 0;
    int st = raltadex_mediafile_read(mf, buffer, (intptr_t)*bytes, &got);
    (void)fd;
    *bytes = got > 0 ? (size_t)got : 0;
    if (got > 0)
        return FLAC__STREAM_DECODER_READ_STATUS_CONTINUE;
    return st == IO_EOF || st == IO_OK ? FLAC__STREAM_DECODER_READ_STATUS_END_OF_STREAM : FLAC__STREAM_DECODER_READ_STATUS_ABORT;
}

FLAC__StreamDecoderSeekStatus flacio_seek(const FLAC__StreamDecoder *fd, FLAC__uint64 off, void *client)
{
    mediafile *mf = *(mediafile **)client;
    (void)fd;
    if (!raltadex_mediafile_is_seekable(mf))
        return FLAC__STREAM_DECODER_SEEK_STATUS_UNSUPPORTED;
    return raltadex_mediafile_seek(mf, (int64_t)off) == IO_OK ? FLAC__STREAM_DECODER_SEEK_STATUS_OK : FLAC__STREAM_DECODER_SEEK_STATUS_ERROR;
}

FLAC__StreamDecoderTellStatus flacio_tell(const FLAC__StreamDecoder *fd, FLAC__uint64 *off, void *client)
{
    mediafile *mf = *(mediafile **)client;
    int64_t pos;
    (void)fd;
    if (raltadex_mediafile_tell(mf, &pos) != IO_OK)
        return FLAC__STREAM_DECODER_TELL_STATUS_ERROR;
    *off = (FLAC__uint64)pos;
    return FLAC__STREAM_DECODER_TELL_STATUS_OK;
}

FLAC__StreamDecoderLengthStatus flacio_length(const FLAC__StreamDecoder *fd, FLAC__uint64 *len, void *client)
{
    mediafile *mf = *(mediafile **)client;
    int64_t n;
    (void)fd;
    if (!raltadex_mediafile_is_seekable(mf))
        return FLAC__STREAM_DECODER_LENGTH_STATUS_UNSUPPORTED;
    if (raltadex_mediafile_length(mf, &n) != IO_OK)
        return FLAC__STREAM_DECODER_LENGTH_STATUS_ERROR;
    *len = (FLAC__uint64)n;
    return FLAC__STREAM_DECODER_LENGTH_STATUS_OK;
}

FLAC__bool flacio_eof(const FLAC__StreamDecoder *fd, void *client)
{
    mediafile *mf = *(mediafile **)client;
    int64_t pos, len;
    (void)fd;
    return raltadex_mediafile_is_seekable(mf) && raltadex_mediafile_tell(mf, &pos) == IO_OK
        && raltadex_mediafile_length(mf, &len) == IO_OK && pos >= len;
}

static FLAC__StreamDecoderWriteStatus flac_write(const FLAC__StreamDecoder *fd, const FLAC__Frame *frame, const FLAC__int32 *const buffer[], void *client)
{
    decoder *d = client;
    unsigned n = frame->header.blocksize, ch = frame->header.channels, bps = frame->header.bits_per_sample;
    size_t need = (d->pcmlen - d->pcmpos) + (size_t)n * ch;
    (void)fd;
    if (ch != (unsigned)d->channels || bps == 0 || bps > 32)
        return FLAC__STREAM_DECODER_WRITE_STATUS_ABORT;
    /* what is still unread moves to the front before the new frame goes in */
    if (d->pcmpos > 0) {
        memmove(d->pcm, d->pcm + d->pcmpos, (d->pcmlen - d->pcmpos) * sizeof *d->pcm);
        d->pcmlen -= d->pcmpos;
        d->pcmpos = 0;
    }
    if (need > d->pcmcap) {
        int32_t *p = realloc(d->pcm, need * sizeof *p);
        if (!p)
            return FLAC__STREAM_DECODER_WRITE_STATUS_ABORT;
        d->pcm = p;
        d->pcmcap = need;
    }
    for (unsigned i = 0; i < n; i++)
        for (unsigned c = 0; c < ch; c++)
            d->pcm[d->pcmlen++] = (int32_t)((uint32_t)buffer[c][i] << (32 - bps));
    return FLAC__STREAM_DECODER_WRITE_STATUS_CONTINUE;
}

static void flac_metadata(const FLAC__StreamDecoder *fd, const FLAC__StreamMetadata *m, void *client)
{
    decoder *d = client;
    (void)fd;
    if (m->type == FLAC__METADATA_TYPE_STREAMINFO) {
        d->rate = (int)m->data.stream_info.sample_rate;
        d->channels = (int)m->data.stream_info.channels;
        d->bits = (int)m->data.stream_info.bits_per_sample;
        d->frames = (int64_t)m->data.stream_info.total_samples;
    }
}

static void flac_errorcb(const FLAC__StreamDecoder *fd, FLAC__StreamDecoderErrorStatus status, void *client)
{
    decoder *d = client;
    (void)fd;
    (void)status;
    d->flac_error = 1;
}

static int flac_open(decoder *d, int seek_ms)
{
    FLAC__StreamDecoderInitStatus init;
    if (!(d->flac = FLAC__stream_decoder_new()))
        return DEC_ALLOC;
    FLAC__stream_decoder_set_md5_checking(d->flac, false);
    if (d->format == FMT_OGGFLAC)
        init = FLAC__stream_decoder_init_ogg_stream(d->flac, flacio_read, flacio_seek, flacio_tell, flacio_length, flacio_eof, flac_write, flac_metadata, flac_errorcb, d);
    else
        init = FLAC__stream_decoder_init_stream(d->flac, flacio_read, flacio_seek, flacio_tell, flacio_length, flacio_eof, flac_write, flac_metadata, flac_errorcb, d);
    if (init != FLAC__STREAM_DECODER_INIT_STATUS_OK)
        return DEC_INTERNAL;
    if (!FLAC__stream_decoder_process_until_end_of_metadata(d->flac) || d->rate == 0 || d->channels == 0)
        return d->flac_error || FLAC__stream_decoder_get_state(d->flac) != FLAC__STREAM_DECODER_ABORTED ? DEC_CORRUPT : DEC_IO;
    /* FLAC's 8-, 12- and 20-bit (and other) depths are carried in the next depth the player takes */
    d->bits = d->bits <= 16 ? 16 : d->bits <= 24 ? 24 : 32;
    if (seek_ms > 0) {
        FLAC__uint64 target = (FLAC__uint64)seek_ms * (FLAC__uint64)d->rate / 1000;
        if (d->frames > 0 && target >= (FLAC__uint64)d->frames)
            target = (FLAC__uint64)d->frames;
        if (target < (FLAC__uint64)d->frames && !FLAC__stream_decoder_seek_absolute(d->flac, target)) {
            if (FLAC__stream_decoder_get_state(d->flac) == FLAC__STREAM_DECODER_SEEK_ERROR)
                FLAC__stream_decoder_flush(d->flac);
            return DEC_SEEK_REQUIRED;
        }
    }
    return DEC_OK;
}

static int flac_read_int(decoder *d, int32_t *buf, int nframes)
{
    size_t want = (size_t)nframes * d->channels, done = 0;
    while (done < want) {
        size_t avail = d->pcmlen - d->pcmpos, n;
        if (avail == 0) {
            FLAC__StreamDecoderState state = FLAC__stream_decoder_get_state(d->flac);
            if (state == FLAC__STREAM_DECODER_END_OF_STREAM)
                break;
            if (!FLAC__stream_decoder_process_single(d->flac))
                return done > 0 ? (int)(done / d->channels) : (FLAC__stream_decoder_get_state(d->flac) == FLAC__STREAM_DECODER_ABORTED ? DEC_IO : DEC_CORRUPT);
            continue;
        }
        n = avail < want - done ? avail : want - done;
        memcpy(buf + done, d->pcm + d->pcmpos, n * sizeof *buf);
        d->pcmpos += n;
        done += n;
    }
    return (int)(done / d->channels);
}

/* ---- libmpg123 ---- */

mpg123_ssize_t mpgio_read(void *client, void *buf, size_t count)
{
    mediafile *mf = *(mediafile **)client;
    intptr_t got = 0;
    int st = raltadex_mediafile_read(mf, buf, (intptr_t)count, &got);
    if (got > 0)
        return got;
    return st == IO_EOF || st == IO_OK ? 0 : -1;
}

off_t mpgio_seek(void *client, off_t off, int whence)
{
    mediafile *mf = *(mediafile **)client;
    int64_t base = 0, pos;
    if (!raltadex_mediafile_is_seekable(mf) && !(whence == SEEK_CUR && off == 0))
        return -1;
    if (whence == SEEK_CUR && raltadex_mediafile_tell(mf, &base) != IO_OK)
        return -1;
    if (whence == SEEK_END && raltadex_mediafile_length(mf, &base) != IO_OK)
        return -1;
    pos = base + off;
    if (whence == SEEK_CUR && off == 0)
        return (off_t)pos;
    return raltadex_mediafile_seek(mf, pos) == IO_OK ? (off_t)pos : -1;
}

static int mpg_open(decoder *d, int seek_ms)
{
    const long *rates;
    size_t nrates;
    long rate;
    int channels, enc, err = MPG123_OK;

    mpg123_init();
    if (!(d->mh = mpg123_new(NULL, &err)))
        return DEC_ALLOC;
    mpg123_param(d->mh, MPG123_ADD_FLAGS, MPG123_QUIET | MPG123_PICTURE, 0);
    mpg123_format_none(d->mh);
    mpg123_rates(&rates, &nrates);
    for (size_t i = 0; i < nrates; i++)
        mpg123_format(d->mh, rates[i], MPG123_MONO | MPG123_STEREO, MPG123_ENC_SIGNED_32);
    if (mpg123_replace_reader_handle(d->mh, mpgio_read, mpgio_seek, NULL) != MPG123_OK || mpg123_open_handle(d->mh, d) != MPG123_OK)
        return DEC_INTERNAL;
    if (mpg123_getformat(d->mh, &rate, &channels, &enc) != MPG123_OK)
        return DEC_CORRUPT;
    d->rate = (int)rate;
    d->channels = channels;
    d->bits = 24;
    if (raltadex_mediafile_is_seekable(d->mf)) {
        off_t len;
        mpg123_scan(d->mh);
        len = mpg123_length(d->mh);
        d->frames = len > 0 ? (int64_t)len : 0;
    }
    if (seek_ms > 0 && mpg123_seek(d->mh, (off_t)((int64_t)seek_ms * d->rate / 1000), SEEK_SET) < 0)
        return DEC_SEEK_REQUIRED;
    return DEC_OK;
}

static int mpg_read_int(decoder *d, int32_t *buf, int nframes)
{
    size_t want = (size_t)nframes * d->channels * sizeof(int32_t), done = 0;
    while (done < want) {
        size_t got = 0;
        int rc = mpg123_read(d->mh, (unsigned char *)buf + done, want - done, &got);
        done += got;
        if (rc == MPG123_DONE)
            break;
        if (rc == MPG123_NEW_FORMAT || rc == MPG123_OK)
            continue;
        if (done > 0)
            break;
        return rc == MPG123_ERR_READER ? DEC_IO : DEC_CORRUPT;
    }
    return (int)(done / (sizeof(int32_t) * d->channels));
}

/* ---- libsndfile ---- */

sf_count_t snd_len(void *client)
{
    mediafile *mf = *(mediafile **)client;
    int64_t n;
    return raltadex_mediafile_length(mf, &n) == IO_OK ? n : -1;
}

sf_count_t snd_seek(sf_count_t off, int whence, void *client)
{
    mediafile *mf = *(mediafile **)client;
    int64_t base = 0;
    if (whence == SEEK_CUR && raltadex_mediafile_tell(mf, &base) != IO_OK)
        return -1;
    if (whence == SEEK_END && raltadex_mediafile_length(mf, &base) != IO_OK)
        return -1;
    if (raltadex_mediafile_seek(mf, base + off) != IO_OK)
        return -1;
    return base + off;
}

sf_count_t snd_read(void *ptr, sf_count_t count, void *client)
{
    mediafile *mf = *(mediafile **)client;
    int64_t n = mf_read_full(mf, ptr, count);
    return n < 0 ? 0 : n;
}

sf_count_t snd_write(const void *ptr, sf_count_t count, void *client)
{
    (void)ptr; (void)count; (void)client;
    return 0;
}

sf_count_t snd_tell(void *client)
{
    mediafile *mf = *(mediafile **)client;
    int64_t pos;
    return raltadex_mediafile_tell(mf, &pos) == IO_OK ? pos : -1;
}

SF_VIRTUAL_IO snd_io = { snd_len, snd_seek, snd_read, snd_write, snd_tell };

static int snd_open(decoder *d, int seek_ms)
{
    SF_INFO info;
    memset(&info, 0, sizeof info);
    if (!raltadex_mediafile_is_seekable(d->mf))
        return DEC_SEEK_REQUIRED;
    if (!(d->sf = sf_open_virtual(&snd_io, SFM_READ, &info, d)))
        return sf_error(NULL) == SF_ERR_UNRECOGNISED_FORMAT ? DEC_UNSUPPORTED : DEC_CORRUPT;
    d->rate = info.samplerate;
    d->channels = info.channels;
    d->frames = info.frames > 0 ? (int64_t)info.frames : 0;
    switch (info.format & SF_FORMAT_SUBMASK) {
    case SF_FORMAT_PCM_S8: case SF_FORMAT_PCM_U8: case SF_FORMAT_PCM_16: d->bits = 16; break;
    case SF_FORMAT_PCM_24: d->bits = 24; break;
    case SF_FORMAT_PCM_32: d->bits = 32; break;
    case SF_FORMAT_FLOAT: d->bits = 32; d->is_float = 1; break;
    case SF_FORMAT_DOUBLE: d->bits = 64; d->is_float = 1; break;
    default: d->bits = (info.format & SF_FORMAT_TYPEMASK) == SF_FORMAT_OGG ? 24 : 16; break;
    }
    /* floating-point data read as integers is scaled to the integer range, not clipped at 1.0 */
    sf_command(d->sf, SFC_SET_SCALE_FLOAT_INT_READ, NULL, SF_TRUE);
    if (seek_ms > 0 && sf_seek(d->sf, (sf_count_t)seek_ms * d->rate / 1000, SEEK_SET) < 0)
        return DEC_SEEK_REQUIRED;
    return DEC_OK;
}

/* ---- the entry points ---- */

decoder *raltadex_decoder_new(void *alloc, int32_t format, mediafile *mf, int32_t seek_ms)
{
    decoder *d = calloc(1, sizeof *d);
    (void)alloc;
    if (!d)
        return NULL;
    d->format = (enum fileformat)format;
    d->mf = mf;
    if (!mf) {
        d->error = DEC_IO;
        return d;
    }
    if (raltadex_mediafile_seek(mf, 0) != IO_OK) {
        d->error = DEC_SEEK_REQUIRED;
        return d;
    }
    switch (d->format) {
    case FMT_FLAC: case FMT_OGGFLAC: d->error = flac_open(d, seek_ms); break;
    case FMT_MP3: d->error = mpg_open(d, seek_ms); break;
    case FMT_WAV: case FMT_AIFF: case FMT_OGG: d->error = snd_open(d, seek_ms); break;
    default: d->error = DEC_UNSUPPORTED; break;
    }
    return d;
}

int raltadex_decoder_get_params(decoder *d, int32_t *rate, int32_t *bits, int32_t *channels, int32_t *is_float, uint32_t *layout, int64_t *frames)
{
    *rate = *bits = *channels = *is_float = 0;
    *layout = 0;
    *frames = 0;
    if (!d)
        return DEC_INTERNAL;
    if (d->error)
        return d->error;
    *rate = d->rate;
    *bits = d->bits;
    *channels = d->channels;
    *is_float = d->is_float;
    *frames = d->frames;
    return DEC_OK;
}

int decoder_params(decoder *d, int *rate, int *bits, int *channels, int64_t *frames)
{
    if (!d || d->error)
        return d ? d->error : DEC_INTERNAL;
    *rate = d->rate;
    *bits = d->bits;
    *channels = d->channels;
    *frames = d->frames;
    return DEC_OK;
}

int decoder_read_int(decoder *d, int32_t *buf, int nframes)
{
    sf_count_t n;
    if (!d || !buf || nframes < 0)
        return DEC_INTERNAL;
    if (d->error)
        return d->error;
    if (nframes == 0)
        return 0;
    if (d->flac)
        return flac_read_int(d, buf, nframes);
    if (d->mh)
        return mpg_read_int(d, buf, nframes);
    n = sf_readf_int(d->sf, buf, nframes);
    if (n == 0 && sf_error(d->sf) != SF_ERR_NO_ERROR)
        return DEC_CORRUPT;
    return (int)n;
}

int raltadex_decoder_read_frames(decoder *d, int32_t *buf, int32_t nframes)
{
    return decoder_read_int(d, buf, nframes);
}

int raltadex_decoder_read_double_frames(decoder *d, double *buf, int32_t nframes)
{
    int32_t *tmp;
    int n;
    if (!d || !buf || nframes < 0)
        return DEC_INTERNAL;
    if (d->error)
        return d->error;
    if (d->sf) {
        sf_count_t r = sf_readf_double(d->sf, buf, nframes);
        return r == 0 && sf_error(d->sf) != SF_ERR_NO_ERROR ? DEC_CORRUPT : (int)r;
    }
    if (!(tmp = malloc((size_t)nframes * d->channels * sizeof *tmp + 1)))
        return DEC_ALLOC;
    n = decoder_read_int(d, tmp, nframes);
    for (int i = 0; n > 0 && i < n * d->channels; i++)
        buf[i] = tmp[i] / 2147483648.0;
    free(tmp);
    return n;
}

/* No DSD decoder is here: a DSD file's decoder already answers ErrorUnsupported. */
int raltadex_decoder_read_dsd_frames(decoder *d, uint8_t *buf, int32_t nframes)
{
    (void)buf; (void)nframes;
    return d && d->error ? d->error : DEC_UNSUPPORTED;
}

void *raltadex_decoder_delete(decoder *d)
{
    if (!d)
        return NULL;
    if (d->flac) {
        FLAC__stream_decoder_finish(d->flac);
        FLAC__stream_decoder_delete(d->flac);
    }
    if (d->mh) {
        mpg123_close(d->mh);
        mpg123_delete(d->mh);
    }
    if (d->sf)
        sf_close(d->sf);
    free(d->pcm);
    free(d);
    return NULL;
}
