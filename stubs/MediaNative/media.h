/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the
 * declarations its C files share. The enum values are those of Zalsabex.Media (IoStatus,
 * TagStatus, DecoderStatus, EncoderStatus, FileFormat) and the structs are laid out as the C#
 * side marshals them (a C# bool field in a marshalled struct is a 4-byte int). */
#ifndef MEDIA_H
#define MEDIA_H

#include <stdint.h>
#include <stddef.h>

enum iostatus {
    IO_INVALID = 0, IO_NET_READ, IO_NET_WRITE, IO_NET_CONNECT, IO_NET_PROTOCOL, IO_NET_INTERNAL,
    IO_NET_UNSUPPORTED, IO_NET_GETADDRINFO, IO_INVALID_URL, IO_FILE_READ_FAILURE,
    IO_INVALID_MEDIA_FILE, IO_FILE_NOT_FOUND, IO_INVALID_SEEK, IO_UNKNOWN_FAILURE, IO_OK, IO_EOF
};

enum tagstatus {
    TAG_OK = 0, TAG_INTERNAL = -1, TAG_IO = -2, TAG_UNSUPPORTED = -3, TAG_SEEK_REQUIRED = -4,
    TAG_ALLOC = -5, TAG_INVALID_FILE = -6
};

enum decstatus {
    DEC_OK = 0, DEC_INTERNAL = -1, DEC_CORRUPT = -2, DEC_IO = -3, DEC_UNSUPPORTED = -4,
    DEC_SEEK_REQUIRED = -5, DEC_ALLOC = -6, DEC_EXTPROC_FAILED = -7, DEC_EXTPROC_MISSING = -8,
    DEC_CANCELED = -100
};

enum encstatus { ENC_OK = 0, ENC_IO = -1, ENC_UNSUPPORTED = -2 };

enum fileformat {
    FMT_UNKNOWN, FMT_MP3, FMT_AAC, FMT_ALAC, FMT_FLAC, FMT_WAV, FMT_OGG, FMT_AIFF, FMT_ADTSAAC,
    FMT_WMA, FMT_DSF, FMT_DFF, FMT_OGGFLAC, FMT_SMVL, FMT_MKV
};

/* Zalsabex.Media's RaltadexTag, RaltadexTagList, RaltadexCover. */
struct media_tag { const char *name; size_t name_len; const char *value; size_t value_len; int32_t has_value; };
struct media_taglist { size_t count; struct media_tag *tags; int32_t has_value; };
struct media_cover { void *data; size_t length; int32_t has_value; };

/* mediafile.c */
typedef struct mediafile mediafile;
int raltadex_mediafile_read(mediafile *mf, void *buf, intptr_t len, intptr_t *out_read);
int raltadex_mediafile_seek(mediafile *mf, int64_t pos);
int raltadex_mediafile_tell(mediafile *mf, int64_t *pos);
int raltadex_mediafile_length(mediafile *mf, int64_t *len);
int raltadex_mediafile_is_seekable(mediafile *mf);
/* Reads up to len bytes, looping over short reads; returns the count, or -1 on a read failure. */
int64_t mf_read_full(mediafile *mf, void *buf, int64_t len);

/* signature.c: the SHA-1 signature of Base.IO.FileSignature (three 32 KB samples and the length),
 * over a mediafile region or a memory buffer, written as lowercase hex (41 bytes with the NUL). */
int sig_region_hex(mediafile *mf, int64_t start, int64_t size, char *hex);
void sig_buffer_hex(const void *data, size_t size, char *hex);

/* decoder.c: the I/O callbacks of libFLAC, libmpg123 and libsndfile over a media file; their client
 * data is a struct whose first member is the mediafile pointer. */
#include <sys/types.h>
#include <FLAC/stream_decoder.h>
#include <mpg123.h>
#include <sndfile.h>
FLAC__StreamDecoderReadStatus flacio_read(const FLAC__StreamDecoder *fd, FLAC__byte buffer[], size_t *bytes, void *client);
FLAC__StreamDecoderSeekStatus flacio_seek(const FLAC__StreamDecoder *fd, FLAC__uint64 off, void *client);
FLAC__StreamDecoderTellStatus flacio_tell(const FLAC__StreamDecoder *fd, FLAC__uint64 *off, void *client);
FLAC__StreamDecoderLengthStatus flacio_length(const FLAC__StreamDecoder *fd, FLAC__uint64 *len, void *client);
FLAC__bool flacio_eof(const FLAC__StreamDecoder *fd, void *client);
mpg123_ssize_t mpgio_read(void *client, void *buf, size_t count);
off_t mpgio_seek(void *client, off_t off, int whence);
extern SF_VIRTUAL_IO snd_io;
typedef struct decoder decoder;
int decoder_read_int(decoder *d, int32_t *buf, int nframes);
int decoder_params(decoder *d, int *rate, int *bits, int *channels, int64_t *frames);

#endif
