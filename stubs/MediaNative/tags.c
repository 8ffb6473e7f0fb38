/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the tag
 * and cover calls of Zalsabex.Media's TagExtractionService (raltadex_dump_tags, raltadex_dump_cover,
 * raltadex_free_tags, raltadex_free_cover, raltadex_update_tags). Tags are read by Debian's
 * libraries: FLAC's Vorbis comments and pictures by libFLAC, MPEG audio's ID3 tags by libmpg123,
 * the tags of WAV, AIFF and Ogg Vorbis by libsndfile. Names come out as Zalsabex.Media's Tags and
 * the library's MusicTags read them: the usual fields under lower-case names (title, artist,
 * albumartist, album, tracknumber, trackcount, medianumber, mediacount, genre, date, ...), other
 * Vorbis comments and ID3 TXXX fields by their own name in lower case, other ID3 frames by their
 * frame id. Beside them: cover ("[image/png]" or "[image/jpeg]"), cover_size and
 * cover_signature for an embedded front cover; file_signature (the whole file) and
 * audio_signature with signature_region_bytes (the audio data without the tags), made as
 * Base.IO.FileSignature makes a file's; pcm_md5 from FLAC's stream info;
 * signature_algorithm_version. The lists and covers handed out are freed by free_tags and
 * free_cover. Tags are written for FLAC files only (libFLAC's metadata chain). */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <uchar.h>
#include <FLAC/metadata.h>
#include "media.h"

#define SIGNATURE_ALGORITHM_VERSION "1"

void raltadex_free_tags(struct media_taglist *list);

struct dump {
    struct media_taglist list;  /* first: the pointer handed out is the list's */
    size_t cap;
};

struct picture { unsigned char *data; size_t size; int type; };

/* what one pass over a file finds; the mediafile pointer comes first for the shared callbacks */
struct reader {
    mediafile *mf;
    struct dump *dump;
    struct picture cover;       /* the front cover, else the first picture */
    int64_t audio_start;        /* where the audio data begins, when known */
    int has_md5;
    unsigned char md5[16];
};

/* ---- the tag list ---- */

static char *dup_n(const char *s, size_t n)
{
    char *p = malloc(n + 1);
    if (p) {
        memcpy(p, s, n);
        p[n] = 0;
    }
    return p;
}

static void add_raw(struct dump *d, const char *name, size_t nlen, const char *value, size_t vlen)
{
    struct media_tag *t;
    if (!d || !name || !value)
        return;
    if (d->list.count == d->cap) {
        size_t cap = d->cap ? d->cap * 2 : 32;
        struct media_tag *p = realloc(d->list.tags, cap * sizeof *p);
        if (!p)
            return;
        d->list.tags = p;
        d->cap = cap;
    }
    t = &d->list.tags[d->list.count];
    t->name = dup_n(name, nlen);
    t->value = dup_n(value, vlen);
    if (!t->name || !t->value) {
        free((char *)t->name);
        free((char *)t->value);
        return;
    }
    t->name_len = nlen;
    t->value_len = vlen;
    t->has_value = 1;
    d->list.count++;
}

static void add(struct dump *d, const char *name, const char *value)
{
    if (value)
        add_raw(d, name, strlen(name), value, strlen(value));
}

static int is_int(const char *s, size_t n)
{
    size_t i = 0;
    while (i < n && isspace((unsigned char)s[i])) i++;
    if (i == n)
        return 0;
    for (; i < n; i++)
        if (!isdigit((unsigned char)s[i]) && !isspace((unsigned char)s[i]))
            return 0;
    return 1;
}

/* "3/10" gives num 3 and count 10, "3" num alone; anything else stays under the raw name. */
static void add_numcount(struct dump *d, const char *num, const char *count, const char *raw, const char *value, size_t vlen)
{
    const char *slash = memchr(value, '/', vlen);
    size_t nlen = slash ? (size_t)(slash - value) : vlen;
    if (is_int(value, nlen) && (!slash || is_int(slash + 1, vlen - nlen - 1) || vlen == nlen + 1)) {
        char buf[32];
        snprintf(buf, sizeof buf, "%ld", strtol(value, NULL, 10));
        add(d, num, buf);
        if (slash && vlen > nlen + 1) {
            snprintf(buf, sizeof buf, "%ld", strtol(slash + 1, NULL, 10));
            add(d, count, buf);
        }
    } else {
        add_raw(d, raw, strlen(raw), value, vlen);
    }
}

static const char *vorbis_names[][2] = {
    { "album artist", "albumartist" }, { "album_artist", "albumartist" }, { "albumartist", "albumartist" },
    { "tracktotal", "trackcount" }, { "totaltracks", "trackcount" },
    { "disctotal", "mediacount" }, { "totaldiscs", "mediacount" },
    { "organization", "label" }, { "publisher", "label" }, { "unsyncedlyrics", "lyrics" },
    { "description", "comment" },
};

/* One Vorbis comment ("NAME=value"). */
static void add_vorbis(struct dump *d, const char *entry, size_t len)
{
    const char *eq = memchr(entry, '=', len);
    char name[128];
    size_t nlen, vlen;
    const char *value;
    if (!eq || (nlen = (size_t)(eq - entry)) == 0 || nlen >= sizeof name)
        return;
    for (size_t i = 0; i < nlen; i++)
        name[i] = (char)tolower((unsigned char)entry[i]);
    name[nlen] = 0;
    value = eq + 1;
    vlen = len - nlen - 1;
    if (!strcmp(name, "metadata_block_picture") || !strcmp(name, "coverart"))
        return;
    if (!strcmp(name, "tracknumber")) {
        add_numcount(d, "tracknumber", "trackcount", "TRACKNUMBER", value, vlen);
        return;
    }
    if (!strcmp(name, "discnumber")) {
        add_numcount(d, "medianumber", "mediacount", "DISCNUMBER", value, vlen);
        return;
    }
    for (size_t i = 0; i < sizeof vorbis_names / sizeof *vorbis_names; i++)
        if (!strcmp(name, vorbis_names[i][0])) {
            add_raw(d, vorbis_names[i][1], strlen(vorbis_names[i][1]), value, vlen);
            return;
        }
    add_raw(d, name, nlen, value, vlen);
}

static const char *id3_names[][2] = {
    { "TIT2", "title" }, { "TPE1", "artist" }, { "TPE2", "albumartist" }, { "TALB", "album" },
    { "TCON", "genre" }, { "TCOM", "composer" }, { "TPE3", "conductor" }, { "TEXT", "lyricist" },
    { "TDRC", "date" }, { "TYER", "year" }, { "TPUB", "label" }, { "TSRC", "isrc" },
    { "TCMP", "compilation" }, { "TIT1", "grouping" }, { "TIT3", "subtitle" }, { "TBPM", "bpm" },
    { "TSSE", "encoder" }, { "TENC", "encodedby" }, { "TCOP", "copyright" }, { "TPE4", "remixer" },
    { "TDOR", "originaldate" }, { "TORY", "originaldate" }, { "TOPE", "originalartist" },
};

static void add_id3_text(struct dump *d, const char *id, const mpg123_string *text)
{
    size_t vlen;
    if (!text || !text->p || text->fill == 0)
        return;
    vlen = strnlen(text->p, text->fill);
    if (!strncmp(id, "TRCK", 4)) {
        add_numcount(d, "tracknumber", "trackcount", "TRCK", text->p, vlen);
        return;
    }
    if (!strncmp(id, "TPOS", 4)) {
        add_numcount(d, "medianumber", "mediacount", "TPOS", text->p, vlen);
        return;
    }
    for (size_t i = 0; i < sizeof id3_names / sizeof *id3_names; i++)
        if (!strncmp(id, id3_names[i][0], 4)) {
            add_raw(d, id3_names[i][1], strlen(id3_names[i][1]), text->p, vlen);
            return;
        }
    add_raw(d, id, strnlen(id, 4), text->p, vlen);
}

/* ---- the cover ---- */

static const char *image_mime(const unsigned char *p, size_t n)
{
    if (n >= 8 && !memcmp(p, "\x89PNG\r\n\x1a\n", 8))
        return "[image/png]";
    if (n >= 3 && p[0] == 0xFF && p[1] == 0xD8 && p[2] == 0xFF)
        return "[image/jpeg]";
    return NULL;
}

/* The front cover (type 3) wins over any other picture; the first picture is kept otherwise. */
static void offer_picture(struct reader *r, const void *data, size_t size, int type)
{
    if (!data || size == 0 || (r->cover.data && (r->cover.type == 3 || type != 3)))
        return;
    free(r->cover.data);
    r->cover.data = malloc(size);
    r->cover.size = r->cover.data ? size : 0;
    r->cover.type = type;
    if (r->cover.data)
        memcpy(r->cover.data, data, size);
}

/* ---- FLAC ---- */

static FLAC__StreamDecoderWriteStatus flac_nowrite(const FLAC__StreamDecoder *fd, const FLAC__Frame *frame, const FLAC__int32 *const buffer[], void *client)
{
    (void)fd; (void)frame; (void)buffer; (void)client;
    return FLAC__STREAM_DECODER_WRITE_STATUS_CONTINUE;
}

static void flac_meta(const FLAC__StreamDecoder *fd, const FLAC__StreamMetadata *m, void *client)
{
    struct reader *r = client;
    (void)fd;
    if (m->type == FLAC__METADATA_TYPE_STREAMINFO) {
        static const unsigned char zero[16];
        if (memcmp(m->data.stream_info.md5sum, zero, 16)) {
            memcpy(r->md5, m->data.stream_info.md5sum, 16);
            r->has_md5 = 1;
        }
    } else if (m->type == FLAC__METADATA_TYPE_VORBIS_COMMENT) {
        for (FLAC__uint32 i = 0; i < m->data.vorbis_comment.num_comments; i++)
            add_vorbis(r->dump, (const char *)m->data.vorbis_comment.comments[i].entry, m->data.vorbis_comment.comments[i].length);
    } else if (m->type == FLAC__METADATA_TYPE_PICTURE) {
        offer_picture(r, m->data.picture.data, m->data.picture.data_length, (int)m->data.picture.type);
    }
}

static void flac_err(const FLAC__StreamDecoder *fd, FLAC__StreamDecoderErrorStatus status, void *client)
{
    (void)fd; (void)status; (void)client;
}

static int read_flac(struct reader *r, int ogg)
{
    FLAC__StreamDecoder *fd = FLAC__stream_decoder_new();
    FLAC__StreamDecoderInitStatus init;
    FLAC__uint64 pos;
    int ok;
    if (!fd)
        return TAG_ALLOC;
    FLAC__stream_decoder_set_metadata_respond(fd, FLAC__METADATA_TYPE_VORBIS_COMMENT);
    FLAC__stream_decoder_set_metadata_respond(fd, FLAC__METADATA_TYPE_PICTURE);
    if (ogg)
        init = FLAC__stream_decoder_init_ogg_stream(fd, flacio_read, flacio_seek, flacio_tell, flacio_length, flacio_eof, flac_nowrite, flac_meta, flac_err, r);
    else
        init = FLAC__stream_decoder_init_stream(fd, flacio_read, flacio_seek, flacio_tell, flacio_length, flacio_eof, flac_nowrite, flac_meta, flac_err, r);
    if (init != FLAC__STREAM_DECODER_INIT_STATUS_OK) {
        FLAC__stream_decoder_delete(fd);
        return TAG_INTERNAL;
    }
    ok = FLAC__stream_decoder_process_until_end_of_metadata(fd);
    if (ok && !ogg && FLAC__stream_decoder_get_decode_position(fd, &pos))
        r->audio_start = (int64_t)pos;
    FLAC__stream_decoder_finish(fd);
    FLAC__stream_decoder_delete(fd);
    return ok ? TAG_OK : TAG_INVALID_FILE;
}

/* ---- MPEG audio (ID3) ---- */

static void add_field(struct dump *d, const char *name, const unsigned char *p, size_t n)
{
    while (n > 0 && (p[n - 1] == 0 || p[n - 1] == ' '))
        n--;
    for (size_t i = 0; i < n; i++)
        if (!p[i]) {
            n = i;
            break;
        }
    if (n > 0)
        add_raw(d, name, strlen(name), (const char *)p, n);
}

/* An ID3v1 tag, in the last 128 bytes (libmpg123 reports it only after reading to the end).
 * Its text is Latin-1, passed on as it is when plain ASCII and converted to UTF-8 otherwise. */
static void read_id3v1(struct reader *r)
{
    unsigned char t[128], u[61];
    int64_t len;
    static const struct { const char *name; int at, n; } fields[] = {
        { "title", 3, 30 }, { "artist", 33, 30 }, { "album", 63, 30 }, { "year", 93, 4 }, { "comment", 97, 30 },
    };
    if (!raltadex_mediafile_is_seekable(r->mf) || raltadex_mediafile_length(r->mf, &len) != IO_OK || len < 128
        || raltadex_mediafile_seek(r->mf, len - 128) != IO_OK || mf_read_full(r->mf, t, 128) != 128 || memcmp(t, "TAG", 3))
        return;
    for (size_t f = 0; f < sizeof fields / sizeof *fields; f++) {
        size_t o = 0;
        int n = fields[f].n;
        if (f == 4 && t[125] == 0 && t[126] != 0)
            n = 28;
        for (int i = 0; i < n; i++) {
            unsigned char c = t[fields[f].at + i];
            if (c < 0x80) {
                u[o++] = c;
            } else {
                u[o++] = 0xC0 | (c >> 6);
                u[o++] = 0x80 | (c & 63);
            }
        }
        add_field(r->dump, fields[f].name, u, o);
    }
    if (t[125] == 0 && t[126] != 0) {
        char num[8];
        snprintf(num, sizeof num, "%d", t[126]);
        add(r->dump, "tracknumber", num);
    }
}

static int read_mpeg(struct reader *r)
{
    mpg123_handle *mh;
    mpg123_id3v1 *v1 = NULL;
    mpg123_id3v2 *v2 = NULL;
    long rate;
    int channels, enc, err;

    mpg123_init();
    if (!(mh = mpg123_new(NULL, &err)))
        return TAG_ALLOC;
    mpg123_param(mh, MPG123_ADD_FLAGS, MPG123_QUIET | MPG123_PICTURE, 0);
    if (mpg123_replace_reader_handle(mh, mpgio_read, mpgio_seek, NULL) != MPG123_OK || mpg123_open_handle(mh, r) != MPG123_OK) {
        mpg123_delete(mh);
        return TAG_INTERNAL;
    }
    /* the tag at the start is parsed on the way to the first frame */
    if (mpg123_getformat(mh, &rate, &channels, &enc) != MPG123_OK) {
        mpg123_close(mh);
        mpg123_delete(mh);
        return TAG_INVALID_FILE;
    }
    size_t before = r->dump ? r->dump->list.count : 0;
    if (mpg123_id3(mh, &v1, &v2) == MPG123_OK && v2) {
        for (size_t i = 0; i < v2->texts; i++)
            add_id3_text(r->dump, v2->text[i].id, &v2->text[i].text);
        for (size_t i = 0; i < v2->extras; i++) {
            mpg123_text *x = &v2->extra[i];
            char name[128];
            size_t n = 0;
            if (!x->description.p || !x->text.p || x->text.fill == 0)
                continue;
            for (; n < x->description.fill && x->description.p[n] && n + 1 < sizeof name; n++)
                name[n] = (char)tolower((unsigned char)x->description.p[n]);
            if (n == 0)
                continue;
            name[n] = 0;
            add_raw(r->dump, name, n, x->text.p, strnlen(x->text.p, x->text.fill));
        }
        for (size_t i = 0; i < v2->comments; i++) {
            mpg123_text *c = &v2->comment_list[i];
            if (c->text.p && c->text.fill > 1)
                add_raw(r->dump, !strncmp(c->id, "USLT", 4) ? "lyrics" : "comment", !strncmp(c->id, "USLT", 4) ? 6 : 7,
                        c->text.p, strnlen(c->text.p, c->text.fill));
        }
        for (size_t i = 0; i < v2->pictures; i++)
            offer_picture(r, v2->picture[i].data, v2->picture[i].size, v2->picture[i].type);
    }
    /* without an ID3v2 tag (or with an empty one) an ID3v1 tag at the end gives the tags */
    if (r->dump && r->dump->list.count == before)
        read_id3v1(r);
    mpg123_close(mh);
    mpg123_delete(mh);
    return TAG_OK;
}

/* ---- WAV, AIFF, Ogg Vorbis ---- */

static int read_sndfile(struct reader *r)
{
    static const struct { int id; const char *name; } strs[] = {
        { SF_STR_TITLE, "title" }, { SF_STR_ARTIST, "artist" }, { SF_STR_ALBUM, "album" },
        { SF_STR_DATE, "date" }, { SF_STR_GENRE, "genre" }, { SF_STR_COMMENT, "comment" },
        { SF_STR_COPYRIGHT, "copyright" }, { SF_STR_SOFTWARE, "encoder" },
    };
    SF_INFO info;
    SNDFILE *sf;
    const char *s;
    memset(&info, 0, sizeof info);
    if (!raltadex_mediafile_is_seekable(r->mf))
        return TAG_SEEK_REQUIRED;
    if (!(sf = sf_open_virtual(&snd_io, SFM_READ, &info, r)))
        return TAG_INVALID_FILE;
    for (size_t i = 0; i < sizeof strs / sizeof *strs; i++)
        add(r->dump, strs[i].name, sf_get_string(sf, strs[i].id));
    if ((s = sf_get_string(sf, SF_STR_TRACKNUMBER)))
        add_numcount(r->dump, "tracknumber", "trackcount", "TRACKNUMBER", s, strlen(s));
    sf_close(sf);
    return TAG_OK;
}

/* ---- where the audio data lies ---- */

static uint32_t le32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint32_t be32(const unsigned char *p) { return (uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }

/* The data chunk of a RIFF or AIFF file. */
static int chunk_region(mediafile *mf, int big_endian, const char *want, int64_t len, int64_t *start, int64_t *size)
{
    unsigned char h[8];
    int64_t pos = 12;
    while (pos + 8 <= len) {
        uint32_t n;
        if (raltadex_mediafile_seek(mf, pos) != IO_OK || mf_read_full(mf, h, 8) != 8)
            return -1;
        n = big_endian ? be32(h + 4) : le32(h + 4);
        if (!memcmp(h, want, 4)) {
            *start = pos + 8;
            *size = (int64_t)n <= len - *start ? (int64_t)n : len - *start;
            return 0;
        }
        pos += 8 + (int64_t)n + (n & 1);
    }
    return -1;
}

/* Audio region: without a leading ID3v2 tag and without a trailing ID3v1 tag (MPEG, FLAC), or the
 * data chunk (WAV, AIFF); for other formats the whole file. */
static void audio_region(struct reader *r, int format, int64_t len, int64_t *start, int64_t *size)
{
    unsigned char h[10];
    *start = 0;
    *size = len;
    if (format == FMT_WAV && chunk_region(r->mf, 0, "data", len, start, size) == 0)
        return;
    if (format == FMT_AIFF && chunk_region(r->mf, 1, "SSND", len, start, size) == 0)
        return;
    if (format != FMT_MP3 && format != FMT_FLAC)
        return;
    if (r->audio_start > 0) {
        *start = r->audio_start;
    } else if (raltadex_mediafile_seek(r->mf, 0) == IO_OK && mf_read_full(r->mf, h, 10) == 10 && !memcmp(h, "ID3", 3)) {
        *start = 10 + ((int64_t)(h[6] & 127) << 21 | (h[7] & 127) << 14 | (h[8] & 127) << 7 | (h[9] & 127)) + ((h[5] & 0x10) ? 10 : 0);
    }
    if (len >= 128 && raltadex_mediafile_seek(r->mf, len - 128) == IO_OK && mf_read_full(r->mf, h, 3) == 3 && !memcmp(h, "TAG", 3))
        len -= 128;
    *size = len > *start ? len - *start : 0;
    if (*size == 0)
        *start = 0, *size = len;
}

/* ---- the entry points ---- */

static int read_file(struct reader *r, int format)
{
    if (raltadex_mediafile_seek(r->mf, 0) != IO_OK)
        return TAG_SEEK_REQUIRED;
    switch (format) {
    case FMT_FLAC: return read_flac(r, 0);
    case FMT_OGGFLAC: return read_flac(r, 1);
    case FMT_MP3: return read_mpeg(r);
    case FMT_WAV: case FMT_AIFF: case FMT_OGG: return read_sndfile(r);
    default: return TAG_UNSUPPORTED;
    }
}

int raltadex_dump_tags(mediafile *mf, int32_t format, struct media_taglist **out)
{
    struct reader r;
    struct dump *d;
    int64_t len, start, size;
    char hex[64], num[32];
    int st;

    *out = NULL;
    if (!mf)
        return TAG_INTERNAL;
    if (!(d = calloc(1, sizeof *d)))
        return TAG_ALLOC;
    d->list.has_value = 1;
    memset(&r, 0, sizeof r);
    r.mf = mf;
    r.dump = d;
    st = read_file(&r, format);
    if (st == TAG_UNSUPPORTED || st == TAG_ALLOC || st == TAG_SEEK_REQUIRED) {
        free(r.cover.data);
        raltadex_free_tags((struct media_taglist *)d);
        return st;
    }

    if (r.cover.data && image_mime(r.cover.data, r.cover.size)) {
        add(d, "cover", image_mime(r.cover.data, r.cover.size));
        snprintf(num, sizeof num, "%zu", r.cover.size);
        add(d, "cover_size", num);
        sig_buffer_hex(r.cover.data, r.cover.size, hex);
        add(d, "cover_signature", hex);
    }
    free(r.cover.data);
    if (r.has_md5) {
        for (int i = 0; i < 16; i++)
            sprintf(hex + 2 * i, "%02x", r.md5[i]);
        add(d, "pcm_md5", hex);
    }
    if (raltadex_mediafile_is_seekable(mf) && raltadex_mediafile_length(mf, &len) == IO_OK) {
        if (sig_region_hex(mf, 0, len, hex) == 0)
            add(d, "file_signature", hex);
        audio_region(&r, format, len, &start, &size);
        if (sig_region_hex(mf, start, size, hex) == 0) {
            add(d, "audio_signature", hex);
            snprintf(num, sizeof num, "%lld", (long long)size);
            add(d, "signature_region_bytes", num);
            add(d, "signature_algorithm_version", SIGNATURE_ALGORITHM_VERSION);
        }
    }
    raltadex_mediafile_seek(mf, 0);
    *out = &d->list;
    return st;
}

void raltadex_free_tags(struct media_taglist *list)
{
    if (!list)
        return;
    for (size_t i = 0; i < list->count; i++) {
        free((char *)list->tags[i].name);
        free((char *)list->tags[i].value);
    }
    free(list->tags);
    free(list);
}

int raltadex_dump_cover(mediafile *mf, int32_t format, struct media_cover **out)
{
    struct reader r;
    struct dump d;
    struct media_cover *c;
    int st;

    *out = NULL;
    if (!mf)
        return TAG_INTERNAL;
    memset(&r, 0, sizeof r);
    memset(&d, 0, sizeof d);
    r.mf = mf;
    r.dump = &d;
    st = read_file(&r, format);
    for (size_t i = 0; i < d.list.count; i++) {
        free((char *)d.list.tags[i].name);
        free((char *)d.list.tags[i].value);
    }
    free(d.list.tags);
    raltadex_mediafile_seek(mf, 0);
    if (st != TAG_OK || !r.cover.data) {
        free(r.cover.data);
        return st != TAG_OK ? st : TAG_UNSUPPORTED;
    }
    if (!(c = calloc(1, sizeof *c))) {
        free(r.cover.data);
        return TAG_ALLOC;
    }
    c->data = r.cover.data;
    c->length = r.cover.size;
    c->has_value = 1;
    *out = c;
    return TAG_OK;
}

void raltadex_free_cover(struct media_cover *cover)
{
    if (!cover)
        return;
    free(cover->data);
    free(cover);
}

/* ---- writing (FLAC) ---- */

static char *utf16_to_utf8(const char16_t *w)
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

/* The tags replace the file's Vorbis comments (names written in upper case, the generated
 * names left out); the cover replaces its front cover. A list or cover whose HasValue is false
 * leaves that part as it is. The file is rewritten through libFLAC's metadata chain. */
int raltadex_update_tags(mediafile *mf, int32_t format, const char16_t *path16, const struct media_taglist *tags,
                         const struct media_cover *cover, int32_t atomic, const char16_t *tempdir)
{
    static const char *generated[] = { "cover", "cover_size", "cover_signature", "file_signature", "audio_signature",
        "signature_region_bytes", "pcm_md5", "signature_algorithm_version" };
    FLAC__Metadata_Chain *chain;
    FLAC__Metadata_Iterator *it;
    char *path;
    int st = TAG_OK;
    (void)mf; (void)atomic; (void)tempdir;

    if (format != FMT_FLAC)
        return TAG_UNSUPPORTED;
    if (!(path = utf16_to_utf8(path16)))
        return TAG_IO;
    if (!(chain = FLAC__metadata_chain_new()) || !(it = FLAC__metadata_iterator_new())) {
        if (chain)
            FLAC__metadata_chain_delete(chain);
        free(path);
        return TAG_ALLOC;
    }
    if (!FLAC__metadata_chain_read(chain, path)) {
        st = FLAC__metadata_chain_status(chain) == FLAC__METADATA_CHAIN_STATUS_ERROR_OPENING_FILE ? TAG_IO : TAG_INVALID_FILE;
        goto done;
    }

    /* the old comments and front covers go; the new ones are appended after the last block */
    FLAC__metadata_iterator_init(it, chain);
    do {
        FLAC__StreamMetadata *b = FLAC__metadata_iterator_get_block(it);
        if ((tags && tags->has_value && b->type == FLAC__METADATA_TYPE_VORBIS_COMMENT)
            || (cover && cover->has_value && b->type == FLAC__METADATA_TYPE_PICTURE && b->data.picture.type == FLAC__STREAM_METADATA_PICTURE_TYPE_FRONT_COVER))
            FLAC__metadata_iterator_delete_block(it, true);
    } while (FLAC__metadata_iterator_next(it));
    while (FLAC__metadata_iterator_next(it))
        ;

    if (tags && tags->has_value) {
        FLAC__StreamMetadata *vc = FLAC__metadata_object_new(FLAC__METADATA_TYPE_VORBIS_COMMENT);
        if (!vc) {
            st = TAG_ALLOC;
            goto done;
        }
        for (size_t i = 0; i < tags->count; i++) {
            const struct media_tag *t = &tags->tags[i];
            FLAC__StreamMetadata_VorbisComment_Entry e;
            char name[128];
            int skip = 0;
            if (!t->has_value || !t->name || !t->value || t->name_len == 0 || t->name_len >= sizeof name)
                continue;
            for (size_t k = 0; k < t->name_len; k++)
                name[k] = (char)toupper((unsigned char)t->name[k]);
            name[t->name_len] = 0;
            for (size_t k = 0; k < sizeof generated / sizeof *generated; k++)
                skip |= !strcasecmp(name, generated[k]);
            if (skip || strchr(name, '='))
                continue;
            {
                char *value = dup_n(t->value, t->value_len);
                if (!value || !FLAC__metadata_object_vorbiscomment_entry_from_name_value_pair(&e, name, value)
                    || !FLAC__metadata_object_vorbiscomment_append_comment(vc, e, false)) {
                    free(value);
                    st = TAG_ALLOC;
                    FLAC__metadata_object_delete(vc);
                    goto done;
                }
                free(value);
            }
        }
        if (!FLAC__metadata_iterator_insert_block_after(it, vc)) {
            FLAC__metadata_object_delete(vc);
            st = TAG_ALLOC;
            goto done;
        }
    }

    if (cover && cover->has_value && cover->data && cover->length > 0) {
        FLAC__StreamMetadata *pic = FLAC__metadata_object_new(FLAC__METADATA_TYPE_PICTURE);
        const char *mime = image_mime(cover->data, cover->length);
        if (!pic) {
            st = TAG_ALLOC;
            goto done;
        }
        pic->data.picture.type = FLAC__STREAM_METADATA_PICTURE_TYPE_FRONT_COVER;
        if (!FLAC__metadata_object_picture_set_mime_type(pic, !mime ? "image/" : mime[7] == 'p' ? "image/png" : "image/jpeg", true)
            || !FLAC__metadata_object_picture_set_data(pic, cover->data, (FLAC__uint32)cover->length, true)
            || !FLAC__metadata_iterator_insert_block_after(it, pic)) {
            FLAC__metadata_object_delete(pic);
            st = TAG_ALLOC;
            goto done;
        }
    }

    FLAC__metadata_chain_sort_padding(chain);
    if (!FLAC__metadata_chain_write(chain, true, false))
        st = TAG_IO;
done:
    FLAC__metadata_iterator_delete(it);
    FLAC__metadata_chain_delete(chain);
    free(path);
    return st;
}
