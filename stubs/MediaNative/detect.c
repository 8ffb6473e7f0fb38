/* Part of the replacement for the maker's native media library (see MediaNative.csproj): format
 * detection (raltadex_mediaformat_detect). The format is read from the file's first bytes (after
 * an ID3v2 tag, when there is one); the lower-cased name the caller passes only decides between
 * MPEG audio and an unknown file when the first bytes show no frame. Content that is no audio
 * format known here gives Ok with FileFormat.Unknown; only a failed read gives another status.
 * The file is left at its start. */
#define _GNU_SOURCE
#include <string.h>
#include "media.h"

static int ends_with(const char *s, const char *suffix)
{
    size_t n = strlen(s), m = strlen(suffix);
    return n >= m && memcmp(s + n - m, suffix, m) == 0;
}

/* An MPEG audio frame header: sync, a layer, a bit rate index other than 15 and a sample rate
 * index other than 3. */
static int mpeg_frame(const unsigned char *b)
{
    return b[0] == 0xFF && (b[1] & 0xE0) == 0xE0 && ((b[1] >> 1) & 3) != 0 && (b[2] >> 4) != 15
        && ((b[2] >> 2) & 3) != 3 && ((b[1] >> 3) & 3) != 1;
}

static int adts_frame(const unsigned char *b)
{
    return b[0] == 0xFF && (b[1] & 0xF6) == 0xF0;
}

static enum fileformat from_header(const unsigned char *b, int64_t n)
{
    if (n >= 4 && !memcmp(b, "fLaC", 4))
        return FMT_FLAC;
    if (n >= 12 && (!memcmp(b, "RIFF", 4) || !memcmp(b, "RF64", 4) || !memcmp(b, "BW64", 4)) && !memcmp(b + 8, "WAVE", 4))
        return FMT_WAV;
    if (n >= 12 && !memcmp(b, "FORM", 4) && (!memcmp(b + 8, "AIFF", 4) || !memcmp(b + 8, "AIFC", 4)))
        return FMT_AIFF;
    if (n >= 4 && !memcmp(b, "OggS", 4)) {
        /* the first packet of the first page: "\x7f" "FLAC" for FLAC in Ogg */
        if (n >= 27 && n >= 27 + b[26] + 5 && !memcmp(b + 27 + b[26], "\x7f" "FLAC", 5))
            return FMT_OGGFLAC;
        return FMT_OGG;
    }
    if (n >= 4 && !memcmp(b, "DSD ", 4))
        return FMT_DSF;
    if (n >= 4 && !memcmp(b, "FRM8", 4))
        return FMT_DFF;
    if (n >= 4 && !memcmp(b, "\x30\x26\xb2\x75", 4))
        return FMT_WMA;
    if (n >= 4 && !memcmp(b, "\x1a\x45\xdf\xa3", 4))
        return FMT_MKV;
    if (n >= 8 && !memcmp(b + 4, "ftyp", 4))
        return memmem(b, (size_t)n, "alac", 4) ? FMT_ALAC : FMT_AAC;
    if (n >= 4 && adts_frame(b))
        return FMT_ADTSAAC;
    if (n >= 4 && mpeg_frame(b))
        return FMT_MP3;
    return FMT_UNKNOWN;
}

int raltadex_mediaformat_detect(const char *name, mediafile *mf, int32_t *format)
{
    unsigned char b[4096];
    int64_t n, skip = 0;
    enum fileformat f;

    if (format)
        *format = FMT_UNKNOWN;
    if (!mf || !format)
        return IO_INVALID;
    if (raltadex_mediafile_seek(mf, 0) != IO_OK)
        return IO_INVALID_SEEK;
    if ((n = mf_read_full(mf, b, sizeof b)) < 0)
        return IO_FILE_READ_FAILURE;

    /* An ID3v2 tag (before MP3, and sometimes before FLAC) is stepped over. */
    while (n >= 10 && !memcmp(b, "ID3", 3) && b[3] != 0xFF && !((b[6] | b[7] | b[8] | b[9]) & 0x80)) {
        skip += 10 + ((int64_t)b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]) + ((b[5] & 0x10) ? 10 : 0);
        if (raltadex_mediafile_seek(mf, skip) != IO_OK) {
            n = 0;
            break;
        }
        if ((n = mf_read_full(mf, b, sizeof b)) < 0)
            return IO_FILE_READ_FAILURE;
    }

    f = from_header(b, n);
    if (f == FMT_UNKNOWN && name && (ends_with(name, ".mp3") || ends_with(name, ".mp2") || skip > 0)) {
        /* MPEG audio may start after some junk: look for a frame header. */
        for (int64_t i = 0; i + 4 <= n; i++)
            if (mpeg_frame(b + i)) {
                f = FMT_MP3;
                break;
            }
        if (f == FMT_UNKNOWN && skip > 0 && n == 0)
            f = ends_with(name, ".flac") ? FMT_FLAC : FMT_MP3;
    }
    *format = f;
    return raltadex_mediafile_seek(mf, 0) == IO_OK ? IO_OK : IO_INVALID_SEEK;
}
