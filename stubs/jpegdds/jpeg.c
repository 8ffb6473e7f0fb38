/* Part of the replacement for the image codec library Meltelio imports as "jpegdds" (see
 * jpegdds.csproj): JPEG decoding and encoding (Meltelio.JpegDecoder, Meltelio.JpegEncoder) by
 * libjpeg. read_jpeg reads the header and picks the output size: the smallest of libjpeg's 1/8
 * steps that still covers the wanted size (the full size when none is wanted), in 3 (RGB) or 4
 * (RGBA) channels as asked; decode_jpeg writes packed rows into the caller's buffer, reports the
 * stride and releases the handle; both answer failure (0 or no handle) instead of exiting.
 * write_jpeg compresses RGB rows through the caller's destination callbacks, which reach the
 * buffer and their own data through the helper_compress_* calls. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <setjmp.h>
#include <jpeglib.h>

struct err {
    struct jpeg_error_mgr mgr;
    jmp_buf jump;
};

static void on_error(j_common_ptr cinfo)
{
    longjmp(((struct err *)cinfo->err)->jump, 1);
}

static void no_message(j_common_ptr cinfo)
{
    (void)cinfo;
}

struct jpeghandle {
    struct jpeg_decompress_struct cinfo;
    struct err err;
    int cmyk;
};

typedef void (*progress_cb)(double pct);

static void drop(struct jpeghandle *j)
{
    jpeg_destroy_decompress(&j->cinfo);
    free(j);
}

struct jpeghandle *read_jpeg(const unsigned char *data, unsigned int length, int desired_w, int desired_h, int desired_channels,
                             int *orig_w, int *orig_h, int *w, int *h, int *channels, int fast_mode)
{
    struct jpeghandle *j;
    *orig_w = *orig_h = *w = *h = *channels = 0;
    if (!data || length == 0 || !(j = calloc(1, sizeof *j)))
        return NULL;
    j->cinfo.err = jpeg_std_error(&j->err.mgr);
    j->err.mgr.error_exit = on_error;
    j->err.mgr.output_message = no_message;
    if (setjmp(j->err.jump)) {
        drop(j);
        return NULL;
    }
    jpeg_create_decompress(&j->cinfo);
    jpeg_mem_src(&j->cinfo, data, length);
    if (jpeg_read_header(&j->cinfo, TRUE) != JPEG_HEADER_OK) {
        drop(j);
        return NULL;
    }
    *channels = desired_channels == 4 ? 4 : 3;
    j->cmyk = j->cinfo.jpeg_color_space == JCS_CMYK || j->cinfo.jpeg_color_space == JCS_YCCK;
    j->cinfo.out_color_space = j->cmyk ? JCS_CMYK : *channels == 4 ? JCS_EXT_RGBA : JCS_RGB;
    if (fast_mode) {
        j->cinfo.dct_method = JDCT_IFAST;
        j->cinfo.do_fancy_upsampling = FALSE;
    }
    if (desired_w > 0 && desired_h > 0) {
        for (int denom = 8; denom > 1; denom /= 2)
            if (((int)j->cinfo.image_width + denom - 1) / denom >= desired_w && ((int)j->cinfo.image_height + denom - 1) / denom >= desired_h) {
                j->cinfo.scale_num = 1;
                j->cinfo.scale_denom = (unsigned)denom;
                break;
            }
    }
    jpeg_calc_output_dimensions(&j->cinfo);
    *orig_w = (int)j->cinfo.image_width;
    *orig_h = (int)j->cinfo.image_height;
    *w = (int)j->cinfo.output_width;
    *h = (int)j->cinfo.output_height;
    return j;
}

int decode_jpeg(struct jpeghandle *j, int channels, int *stride, unsigned char *buffer, progress_cb cb)
{
    unsigned char *cmykrow = NULL;
    int w;
    if (!j)
        return 0;
    if (!buffer || (channels != 3 && channels != 4)) {
        drop(j);
        return 0;
    }
    if (setjmp(j->err.jump)) {
        free(cmykrow);
        drop(j);
        return 0;
    }
    if (!j->cmyk)
        j->cinfo.out_color_space = channels == 4 ? JCS_EXT_RGBA : JCS_RGB;
    jpeg_start_decompress(&j->cinfo);
    w = (int)j->cinfo.output_width;
    *stride = w * channels;
    if (j->cmyk && !(cmykrow = malloc((size_t)w * 4)))
        longjmp(j->err.jump, 1);
    while (j->cinfo.output_scanline < j->cinfo.output_height) {
        unsigned char *row = buffer + (size_t)j->cinfo.output_scanline * *stride;
        JSAMPROW rows[1] = { j->cmyk ? cmykrow : row };
        if (jpeg_read_scanlines(&j->cinfo, rows, 1) != 1)
            longjmp(j->err.jump, 1);
        if (j->cmyk) {
            /* Adobe's CMYK JPEGs are stored inverted: each channel times K is the colour */
            for (int x = 0; x < w; x++) {
                unsigned char *s = cmykrow + x * 4, *d = row + x * channels;
                int k = s[3];
                d[0] = (unsigned char)(s[0] * k / 255);
                d[1] = (unsigned char)(s[1] * k / 255);
                d[2] = (unsigned char)(s[2] * k / 255);
                if (channels == 4)
                    d[3] = 255;
            }
        }
        if (cb && (j->cinfo.output_scanline % 64) == 0)
            cb(100.0 * j->cinfo.output_scanline / j->cinfo.output_height);
    }
    jpeg_finish_decompress(&j->cinfo);
    free(cmykrow);
    drop(j);
    if (cb)
        cb(100.0);
    return 1;
}

typedef void (*dest_void_cb)(j_compress_ptr);
typedef int (*dest_bool_cb)(j_compress_ptr);

int write_jpeg(void *destination, dest_void_cb init_destination, dest_bool_cb empty_output_buffer, dest_void_cb term_destination,
               int w, int h, int stride, const unsigned char *buffer)
{
    struct jpeg_compress_struct cinfo;
    struct jpeg_destination_mgr dest;
    struct err err;
    if (!buffer || w <= 0 || h <= 0 || !init_destination || !empty_output_buffer || !term_destination)
        return 0;
    memset(&cinfo, 0, sizeof cinfo);
    cinfo.err = jpeg_std_error(&err.mgr);
    err.mgr.error_exit = on_error;
    err.mgr.output_message = no_message;
    if (setjmp(err.jump)) {
        jpeg_destroy_compress(&cinfo);
        return 0;
    }
    jpeg_create_compress(&cinfo);
    cinfo.client_data = destination;
    memset(&dest, 0, sizeof dest);
    dest.init_destination = init_destination;
    dest.empty_output_buffer = (boolean (*)(j_compress_ptr))empty_output_buffer;
    dest.term_destination = term_destination;
    cinfo.dest = &dest;
    cinfo.image_width = (JDIMENSION)w;
    cinfo.image_height = (JDIMENSION)h;
    cinfo.input_components = 3;
    cinfo.in_color_space = JCS_RGB;
    jpeg_set_defaults(&cinfo);
    jpeg_set_quality(&cinfo, 90, TRUE);
    jpeg_start_compress(&cinfo, TRUE);
    while (cinfo.next_scanline < cinfo.image_height) {
        JSAMPROW row[1] = { (JSAMPROW)(buffer + (size_t)cinfo.next_scanline * stride) };
        jpeg_write_scanlines(&cinfo, row, 1);
    }
    jpeg_finish_compress(&cinfo);
    jpeg_destroy_compress(&cinfo);
    return 1;
}

void *helper_get_userdata_from_j_compress_ptr(j_compress_ptr cinfo)
{
    return cinfo->client_data;
}

/* The free space left in the buffer the destination offered. */
unsigned char *helper_compress_read_next_buffer_to_read(j_compress_ptr cinfo, size_t *size)
{
    *size = cinfo->dest->free_in_buffer;
    return cinfo->dest->next_output_byte;
}

void helper_compress_write_next_buffer_to_read(j_compress_ptr cinfo, unsigned char *buf, size_t size)
{
    cinfo->dest->next_output_byte = buf;
    cinfo->dest->free_in_buffer = size;
}
