/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the media
 * file handles of Zalsabex.Media's MediaFile classes. A handle reads through the managed callbacks
 * of CustomMediaFile (open_custom), a local file (open, open_local, open_local_wide, open_stdio),
 * or a block of memory (open_ptr); open_buffered wraps another handle in a read buffer and owns it.
 * Every call answers with an IoStatus. Closing a handle calls the close callback it was given. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <uchar.h>
#include "media.h"

typedef int (*seek_cb)(void *ud, int64_t off);
typedef int (*read_cb)(void *ud, void *buf, intptr_t count, intptr_t *out_read);
typedef int (*tell_cb)(void *ud, int64_t *pos);
typedef int (*length_cb)(void *ud, int64_t *len);
typedef int (*eof_cb)(void *ud, int32_t *iseof);
typedef int (*close_cb)(void *ud);

enum kind { MF_CUSTOM, MF_STDIO, MF_PTR, MF_BUFFERED };

struct mediafile {
    enum kind kind;
    int seekable;
    int64_t total_read;
    /* custom */
    seek_cb seek; read_cb read; tell_cb tell; length_cb length; eof_cb eof; close_cb close;
    void *ud;
    /* stdio */
    FILE *fp; int own_fp;
    /* ptr */
    const unsigned char *ptr; int64_t ptrlen; int64_t ptrpos;
    /* buffered: buf holds the inner bytes [bufstart, bufstart + buflen); pos is the logical position */
    mediafile *inner; unsigned char *buf; int bufsize; int64_t bufstart; int buflen; int64_t pos;
};

static mediafile *mf_new(enum kind kind, int seekable)
{
    mediafile *mf = calloc(1, sizeof *mf);
    if (mf) {
        mf->kind = kind;
        mf->seekable = seekable;
    }
    return mf;
}

int raltadex_mediafile_open_custom(int32_t is_seekable, seek_cb seek, read_cb read, tell_cb tell,
                                   length_cb length, eof_cb eof, close_cb close, void *ud,
                                   mediafile **out)
{
    mediafile *mf;
    *out = NULL;
    if (!read || !(mf = mf_new(MF_CUSTOM, is_seekable != 0)))
        return IO_UNKNOWN_FAILURE;
    mf->seek = seek; mf->read = read; mf->tell = tell; mf->length = length; mf->eof = eof;
    mf->close = close; mf->ud = ud;
    *out = mf;
    return IO_OK;
}

static int open_fp(FILE *fp, int own, mediafile **out)
{
    mediafile *mf = mf_new(MF_STDIO, 1);
    if (!mf) {
        if (own)
            fclose(fp);
        return IO_UNKNOWN_FAILURE;
    }
    mf->fp = fp;
    mf->own_fp = own;
    *out = mf;
    return IO_OK;
}

int raltadex_mediafile_open_local(const char *path, mediafile **out)
{
    FILE *fp;
    *out = NULL;
    if (!path)
        return IO_INVALID_URL;
    if (!(fp = fopen(path, "rb")))
        return errno == ENOENT ? IO_FILE_NOT_FOUND : IO_FILE_READ_FAILURE;
    return open_fp(fp, 1, out);
}

int raltadex_mediafile_open(const char *path, mediafile **out)
{
    return raltadex_mediafile_open_local(path, out);
}

/* The path comes as UTF-16 with the Windows extended-length prefix "\\?\", which is dropped. */
int raltadex_mediafile_open_local_wide(const char16_t *wpath, mediafile **out)
{
    size_t n = 0, i, o = 0;
    char *path;
    int status;
    *out = NULL;
    if (!wpath)
        return IO_INVALID_URL;
    while (wpath[n])
        n++;
    i = (n >= 4 && wpath[0] == '\\' && wpath[1] == '\\' && wpath[2] == '?' && wpath[3] == '\\') ? 4 : 0;
    if (!(path = malloc(n * 3 + 1)))
        return IO_UNKNOWN_FAILURE;
    for (; i < n; i++) {
        uint32_t c = wpath[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && wpath[i + 1] >= 0xDC00 && wpath[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (wpath[++i] - 0xDC00);
        if (c < 0x80) path[o++] = (char)c;
        else if (c < 0x800) { path[o++] = 0xC0 | (c >> 6); path[o++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { path[o++] = 0xE0 | (c >> 12); path[o++] = 0x80 | ((c >> 6) & 63); path[o++] = 0x80 | (c & 63); }
        else { path[o++] = 0xF0 | (c >> 18); path[o++] = 0x80 | ((c >> 12) & 63); path[o++] = 0x80 | ((c >> 6) & 63); path[o++] = 0x80 | (c & 63); }
    }
    path[o] = 0;
    status = raltadex_mediafile_open_local(path, out);
    free(path);
    return status;
}

/* The FILE stays the caller's: closing the handle does not close it. */
int raltadex_mediafile_open_stdio(FILE *fp, mediafile **out)
{
    *out = NULL;
    if (!fp)
        return IO_INVALID_MEDIA_FILE;
    return open_fp(fp, 0, out);
}

int raltadex_mediafile_open_ptr(const void *ptr, int64_t length, close_cb close, void *ud, mediafile **out)
{
    mediafile *mf;
    *out = NULL;
    if ((!ptr && length > 0) || length < 0 || !(mf = mf_new(MF_PTR, 1)))
        return IO_UNKNOWN_FAILURE;
    mf->ptr = ptr; mf->ptrlen = length; mf->close = close; mf->ud = ud;
    *out = mf;
    return IO_OK;
}

int raltadex_mediafile_open_buffered(mediafile *inner, mediafile **out, int buffersize)
{
    mediafile *mf;
    *out = NULL;
    if (!inner || buffersize <= 0 || !(mf = mf_new(MF_BUFFERED, inner->seekable)))
        return IO_UNKNOWN_FAILURE;
    if (!(mf->buf = malloc(buffersize))) {
        free(mf);
        return IO_UNKNOWN_FAILURE;
    }
    mf->inner = inner;
    mf->bufsize = buffersize;
    if (raltadex_mediafile_tell(inner, &mf->pos) != IO_OK)
        mf->pos = 0;
    mf->bufstart = mf->pos;
    *out = mf;
    return IO_OK;
}

int raltadex_mediafile_is_seekable(mediafile *mf)
{
    return mf && mf->seekable;
}

int raltadex_mediafile_get_total_bytes_read(mediafile *mf)
{
    if (!mf)
        return 0;
    if (mf->kind == MF_BUFFERED)
        return raltadex_mediafile_get_total_bytes_read(mf->inner);
    return (int)mf->total_read;
}

/* One read from the source under a handle, as many bytes as it gives. */
static int raw_read(mediafile *mf, void *buf, intptr_t len, intptr_t *out_read)
{
    size_t n;
    int st;
    *out_read = 0;
    switch (mf->kind) {
    case MF_CUSTOM:
        st = mf->read(mf->ud, buf, len, out_read);
        if (*out_read < 0)
            *out_read = 0;
        break;
    case MF_STDIO:
        n = fread(buf, 1, (size_t)len, mf->fp);
        *out_read = (intptr_t)n;
        st = n > 0 ? IO_OK : ferror(mf->fp) ? IO_FILE_READ_FAILURE : IO_EOF;
        break;
    case MF_PTR:
        n = mf->ptrpos >= mf->ptrlen ? 0 : (size_t)(mf->ptrlen - mf->ptrpos < len ? mf->ptrlen - mf->ptrpos : len);
        memcpy(buf, mf->ptr + mf->ptrpos, n);
        mf->ptrpos += n;
        *out_read = (intptr_t)n;
        st = n > 0 ? IO_OK : IO_EOF;
        break;
    default:
        return IO_INVALID;
    }
    mf->total_read += *out_read;
    return st;
}

int raltadex_mediafile_read(mediafile *mf, void *buf, intptr_t len, intptr_t *out_read)
{
    intptr_t done = 0, got;
    int st = IO_OK;
    if (out_read)
        *out_read = 0;
    if (!mf || !out_read || len < 0 || (!buf && len > 0))
        return IO_INVALID;
    if (mf->kind != MF_BUFFERED)
        return len == 0 ? IO_OK : raw_read(mf, buf, len, out_read);

    while (done < len) {
        int64_t off = mf->pos - mf->bufstart;
        if (off >= 0 && off < mf->buflen) {
            intptr_t n = mf->buflen - off;
            if (n > len - done)
                n = len - done;
            memcpy((unsigned char *)buf + done, mf->buf + off, n);
            done += n;
            mf->pos += n;
            continue;
        }
        /* Refill at the logical position; the inner handle is moved there first when needed. */
        {
            int64_t ipos;
            if (raltadex_mediafile_tell(mf->inner, &ipos) != IO_OK || ipos != mf->pos) {
                st = raltadex_mediafile_seek(mf->inner, mf->pos);
                if (st != IO_OK)
                    break;
            }
        }
        mf->bufstart = mf->pos;
        mf->buflen = 0;
        got = 0;
        if (mf->inner->kind == MF_BUFFERED)
            st = raltadex_mediafile_read(mf->inner, mf->buf, mf->bufsize, &got);
        else
            st = raw_read(mf->inner, mf->buf, mf->bufsize, &got);
        if (got <= 0) {
            if (st == IO_OK)
                st = IO_EOF;
            break;
        }
        mf->buflen = (int)got;
        st = IO_OK;
    }
    *out_read = done;
    if (done > 0)
        return IO_OK;
    return st == IO_OK ? IO_EOF : st;
}

int raltadex_mediafile_seek(mediafile *mf, int64_t pos)
{
    if (!mf)
        return IO_INVALID;
    if (pos < 0)
        return IO_INVALID_SEEK;
    switch (mf->kind) {
    case MF_BUFFERED:
        /* Within the bytes in the buffer a seek needs nothing from the source, so even a source
         * that can't seek can go back over what was just read (as format detection does). */
        if (pos >= mf->bufstart && pos <= mf->bufstart + mf->buflen) {
            mf->pos = pos;
            return IO_OK;
        }
        if (!mf->seekable)
            return IO_INVALID_SEEK;
        mf->pos = pos;
        mf->buflen = 0;
        mf->bufstart = pos;
        return raltadex_mediafile_seek(mf->inner, pos);
    case MF_CUSTOM:
        if (!mf->seekable || !mf->seek)
            return IO_INVALID_SEEK;
        return mf->seek(mf->ud, pos);
    case MF_STDIO:
        return fseeko(mf->fp, pos, SEEK_SET) == 0 ? IO_OK : IO_INVALID_SEEK;
    case MF_PTR:
        if (pos > mf->ptrlen)
            return IO_INVALID_SEEK;
        mf->ptrpos = pos;
        return IO_OK;
    }
    return IO_INVALID;
}

int raltadex_mediafile_tell(mediafile *mf, int64_t *pos)
{
    off_t p;
    if (!mf || !pos)
        return IO_INVALID;
    *pos = 0;
    switch (mf->kind) {
    case MF_BUFFERED:
        *pos = mf->pos;
        return IO_OK;
    case MF_CUSTOM:
        if (!mf->tell)
            return IO_UNKNOWN_FAILURE;
        return mf->tell(mf->ud, pos);
    case MF_STDIO:
        if ((p = ftello(mf->fp)) < 0)
            return IO_FILE_READ_FAILURE;
        *pos = p;
        return IO_OK;
    case MF_PTR:
        *pos = mf->ptrpos;
        return IO_OK;
    }
    return IO_INVALID;
}

int raltadex_mediafile_length(mediafile *mf, int64_t *len)
{
    off_t cur, end;
    if (!mf || !len)
        return IO_INVALID;
    *len = 0;
    switch (mf->kind) {
    case MF_BUFFERED:
        return raltadex_mediafile_length(mf->inner, len);
    case MF_CUSTOM:
        if (!mf->length)
            return IO_UNKNOWN_FAILURE;
        return mf->length(mf->ud, len);
    case MF_STDIO:
        cur = ftello(mf->fp);
        if (cur < 0 || fseeko(mf->fp, 0, SEEK_END) != 0 || (end = ftello(mf->fp)) < 0 || fseeko(mf->fp, cur, SEEK_SET) != 0)
            return IO_FILE_READ_FAILURE;
        *len = end;
        return IO_OK;
    case MF_PTR:
        *len = mf->ptrlen;
        return IO_OK;
    }
    return IO_INVALID;
}

int raltadex_mediafile_close(mediafile *mf)
{
    int st = IO_OK;
    if (!mf)
        return IO_INVALID;
    switch (mf->kind) {
    case MF_BUFFERED:
        st = raltadex_mediafile_close(mf->inner);
        free(mf->buf);
        break;
    case MF_CUSTOM:
    case MF_PTR:
        if (mf->close)
            st = mf->close(mf->ud);
        break;
    case MF_STDIO:
        if (mf->own_fp && fclose(mf->fp) != 0)
            st = IO_FILE_READ_FAILURE;
        break;
    }
    free(mf);
    return st;
}

int64_t mf_read_full(mediafile *mf, void *buf, int64_t len)
{
    int64_t done = 0;
    while (done < len) {
        intptr_t got = 0;
        int st = raltadex_mediafile_read(mf, (unsigned char *)buf + done, (intptr_t)(len - done), &got);
        if (got > 0)
            done += got;
        if (st == IO_EOF || (st == IO_OK && got == 0))
            break;
        if (st != IO_OK)
            return done > 0 ? done : -1;
    }
    return done;
}
