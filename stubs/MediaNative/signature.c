/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the
 * signatures that the tag dump reports (file_signature, audio_signature, cover_signature). They
 * are made the way Base.IO.FileSignature makes a file's: SHA-1 (nettle) over the whole region
 * when it is under 96 KB, else over 32 KB from its start, middle and end, followed by the
 * region's length as 8 little-endian bytes. */
#include <stdlib.h>
#include <string.h>
#include <nettle/sha1.h>
#include "media.h"

#define BLOCK 32768

static void to_hex(const uint8_t *digest, char *hex)
{
    static const char digits[] = "0123456789abcdef";
    for (int i = 0; i < SHA1_DIGEST_SIZE; i++) {
        hex[i * 2] = digits[digest[i] >> 4];
        hex[i * 2 + 1] = digits[digest[i] & 15];
    }
    hex[SHA1_DIGEST_SIZE * 2] = 0;
}

static void put_length(struct sha1_ctx *ctx, int64_t size)
{
    uint8_t le[8];
    for (int i = 0; i < 8; i++)
        le[i] = (uint8_t)((uint64_t)size >> (8 * i));
    sha1_update(ctx, 8, le);
}

static int hash_part(struct sha1_ctx *ctx, mediafile *mf, int64_t at, int64_t n, uint8_t *buf)
{
    if (raltadex_mediafile_seek(mf, at) != IO_OK || mf_read_full(mf, buf, n) != n)
        return -1;
    sha1_update(ctx, (size_t)n, buf);
    return 0;
}

/* Returns 0 and the hex signature, or -1 when the region can't be read whole. */
int sig_region_hex(mediafile *mf, int64_t start, int64_t size, char *hex)
{
    struct sha1_ctx ctx;
    uint8_t digest[SHA1_DIGEST_SIZE];
    int64_t small = size < 3 * BLOCK;
    uint8_t *buf;
    int rc;

    if (size < 0 || !(buf = malloc(small ? (size_t)size + 1 : BLOCK)))
        return -1;
    sha1_init(&ctx);
    if (small)
        rc = hash_part(&ctx, mf, start, size, buf);
    else
        rc = hash_part(&ctx, mf, start, BLOCK, buf) || hash_part(&ctx, mf, start + size / 2, BLOCK, buf)
            || hash_part(&ctx, mf, start + size - BLOCK, BLOCK, buf);
    free(buf);
    if (rc)
        return -1;
    put_length(&ctx, size);
    sha1_digest(&ctx, SHA1_DIGEST_SIZE, digest);
    to_hex(digest, hex);
    return 0;
}

void sig_buffer_hex(const void *data, size_t size, char *hex)
{
    struct sha1_ctx ctx;
    uint8_t digest[SHA1_DIGEST_SIZE];
    const uint8_t *p = data;

    sha1_init(&ctx);
    if (size < 3 * BLOCK) {
        sha1_update(&ctx, size, p);
    } else {
        sha1_update(&ctx, BLOCK, p);
        sha1_update(&ctx, BLOCK, p + size / 2);
        sha1_update(&ctx, BLOCK, p + size - BLOCK);
    }
    put_length(&ctx, (int64_t)size);
    sha1_digest(&ctx, SHA1_DIGEST_SIZE, digest);
    to_hex(digest, hex);
}
