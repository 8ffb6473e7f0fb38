/* Replacement for the maker's image scaler that Meltelio's NativeUtils.scale imports as
 * "imagescaler" (see imagescaler.csproj): scale() resamples an 8-bit image of 1, 3 or 4 channels
 * into the caller's buffer (packed rows of dest_w * channels bytes) with pixman: each destination
 * pixel the average of the source pixels its box covers when shrinking, bilinear when growing,
 * edges padded. It answers 0, or non-zero for bad arguments or a failure. */
#include <stdlib.h>
#include <string.h>
#include <pixman.h>

static pixman_format_code_t format_for(int channels)
{
    /* pixman works on whole pixels of 8, 24 or 32 bits; the byte order within them is carried
     * through unchanged, so RGBA and BGRA alike come out as they went in */
    return channels == 4 ? PIXMAN_a8r8g8b8 : channels == 3 ? PIXMAN_r8g8b8 : PIXMAN_a8;
}

int scale(const unsigned char *src, int stride, int src_w, int src_h, unsigned char *dest, int dest_w, int dest_h, int channels)
{
    int sstride, dstride, rc = 1, nparams = 0;
    unsigned char *sbuf = NULL, *dbuf = NULL;
    pixman_image_t *si = NULL, *di = NULL;
    pixman_transform_t t;
    pixman_fixed_t *params = NULL;
    double sx, sy;

    if (!src || !dest || src_w < 1 || src_h < 1 || dest_w < 1 || dest_h < 1 || (channels != 1 && channels != 3 && channels != 4)
        || stride < src_w * channels)
        return 2;
    /* pixman wants row strides that are a multiple of 4 */
    sstride = (src_w * channels + 3) & ~3;
    dstride = (dest_w * channels + 3) & ~3;
    if (!(sbuf = malloc((size_t)sstride * src_h)) || !(dbuf = malloc((size_t)dstride * dest_h)))
        goto done;
    for (int y = 0; y < src_h; y++)
        memcpy(sbuf + (size_t)y * sstride, src + (size_t)y * stride, (size_t)src_w * channels);
    si = pixman_image_create_bits(format_for(channels), src_w, src_h, (uint32_t *)sbuf, sstride);
    di = pixman_image_create_bits(format_for(channels), dest_w, dest_h, (uint32_t *)dbuf, dstride);
    if (!si || !di)
        goto done;
    sx = (double)src_w / dest_w;
    sy = (double)src_h / dest_h;
    pixman_transform_init_scale(&t, pixman_double_to_fixed(sx), pixman_double_to_fixed(sy));
    pixman_image_set_transform(si, &t);
    pixman_image_set_repeat(si, PIXMAN_REPEAT_PAD);
    if (sx > 1 || sy > 1) {
        params = pixman_filter_create_separable_convolution(&nparams, pixman_double_to_fixed(sx > 1 ? sx : 1), pixman_double_to_fixed(sy > 1 ? sy : 1),
                                                            PIXMAN_KERNEL_IMPULSE, PIXMAN_KERNEL_IMPULSE, PIXMAN_KERNEL_BOX, PIXMAN_KERNEL_BOX, 4, 4);
        if (!params || !pixman_image_set_filter(si, PIXMAN_FILTER_SEPARABLE_CONVOLUTION, params, nparams))
            goto done;
    } else {
        pixman_image_set_filter(si, PIXMAN_FILTER_BILINEAR, NULL, 0);
    }
    pixman_image_composite32(PIXMAN_OP_SRC, si, NULL, di, 0, 0, 0, 0, 0, 0, dest_w, dest_h);
    for (int y = 0; y < dest_h; y++)
        memcpy(dest + (size_t)y * dest_w * channels, dbuf + (size_t)y * dstride, (size_t)dest_w * channels);
    rc = 0;
done:
    if (si)
        pixman_image_unref(si);
    if (di)
        pixman_image_unref(di);
    free(params);
    free(sbuf);
    free(dbuf);
    return rc;
}
