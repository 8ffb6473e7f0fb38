/* Part of the replacement for the image codec library Meltelio imports as "jpegdds" (see
 * jpegdds.csproj): PNG decoding and encoding (Meltelio.PNG) by libpng. DecodeHeader returns a
 * handle with the size and the channels the pixels come out in: 1 (grey), 3 (RGB) or 4 (RGBA,
 * for any image with alpha or transparency); DecodeData writes packed rows into the caller's
 * buffer; Free releases the handle. EncodeData writes 3- or 4-channel rows as a PNG into a buffer
 * that sls_png_free_encode_data frees; it answers 0 on success. */
#include <stdlib.h>
#include <string.h>
#include <png.h>

struct pnghandle {
    png_image image;
};

void *sls_png_decode_header(const unsigned char *data, int length, int *w, int *h, int *channels)
{
    struct pnghandle *p;
    *w = *h = *channels = 0;
    if (!data || length <= 0 || !(p = calloc(1, sizeof *p)))
        return NULL;
    p->image.version = PNG_IMAGE_VERSION;
    if (!png_image_begin_read_from_memory(&p->image, data, (size_t)length)) {
        png_image_free(&p->image);
        free(p);
        return NULL;
    }
    if (p->image.format & PNG_FORMAT_FLAG_ALPHA)
        p->image.format = PNG_FORMAT_RGBA;
    else if (p->image.format & PNG_FORMAT_FLAG_COLOR)
        p->image.format = PNG_FORMAT_RGB;
    else
        p->image.format = PNG_FORMAT_GRAY;
    *w = (int)p->image.width;
    *h = (int)p->image.height;
    *channels = (int)PNG_IMAGE_PIXEL_CHANNELS(p->image.format);
    return p;
}

void sls_png_decode_data(struct pnghandle *p, void *dest)
{
    if (p && dest)
        png_image_finish_read(&p->image, NULL, dest, 0, NULL);
}

void sls_png_free_buffer(struct pnghandle *p)
{
    if (p) {
        png_image_free(&p->image);
        free(p);
    }
}

struct membuf { unsigned char *data; size_t len, cap; int failed; };

static void write_mem(png_structp png, png_bytep bytes, png_size_t n)
{
    struct membuf *m = png_get_io_ptr(png);
    if (m->len + n > m->cap) {
        size_t cap = (m->cap ? m->cap * 2 : 65536);
        unsigned char *p;
        while (cap < m->len + n)
            cap *= 2;
        if (!(p = realloc(m->data, cap))) {
            m->failed = 1;
            png_error(png, "out of memory");
        }
        m->data = p;
        m->cap = cap;
    }
    memcpy(m->data + m->len, bytes, n);
    m->len += n;
}

static void flush_mem(png_structp png)
{
    (void)png;
}

int sls_png_encode_data(const unsigned char *raw, int stride, int w, int h, int channels, int level,
                        unsigned char **outbuf, int *outlen)
{
    png_structp png;
    png_infop info;
    struct membuf m = { 0 };
    *outbuf = NULL;
    *outlen = 0;
    if (!raw || w <= 0 || h <= 0 || (channels != 3 && channels != 4) || stride < w * channels)
        return -1;
    if (!(png = png_create_write_struct(PNG_LIBPNG_VER_STRING, NULL, NULL, NULL)))
        return -1;
    if (!(info = png_create_info_struct(png))) {
        png_destroy_write_struct(&png, NULL);
        return -1;
    }
    if (setjmp(png_jmpbuf(png))) {
        png_destroy_write_struct(&png, &info);
        free(m.data);
        return -1;
    }
    png_set_write_fn(png, &m, write_mem, flush_mem);
    png_set_compression_level(png, level < 0 ? 0 : level > 9 ? 9 : level);
    png_set_IHDR(png, info, (png_uint_32)w, (png_uint_32)h, 8, channels == 4 ? PNG_COLOR_TYPE_RGBA : PNG_COLOR_TYPE_RGB,
                 PNG_INTERLACE_NONE, PNG_COMPRESSION_TYPE_DEFAULT, PNG_FILTER_TYPE_DEFAULT);
    png_write_info(png, info);
    for (int y = 0; y < h; y++)
        png_write_row(png, (png_const_bytep)(raw + (size_t)y * stride));
    png_write_end(png, info);
    png_destroy_write_struct(&png, &info);
    *outbuf = m.data;
    *outlen = (int)m.len;
    return 0;
}

int sls_png_free_encode_data(unsigned char *data)
{
    free(data);
    return 0;
}
