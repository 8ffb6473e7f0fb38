/* Part of the replacement for the image codec library Meltelio imports as "jpegdds" (see
 * jpegdds.csproj): TIFF decoding (Meltelio.TiffDecoder) by libtiff, read from memory.
 * tiff_decode_header gives the first image's size and answers 0, or 1 when libtiff rejects the
 * data; tiff_decode gives it as packed RGBA rows (4 channels, top row first), a buffer that goes
 * back through tiff_free_buf. */
#include <stdlib.h>
#include <string.h>
#include <tiffio.h>

struct src { const unsigned char *p; toff_t len, pos; };

static tmsize_t mem_read(thandle_t h, void *buf, tmsize_t n)
{
    struct src *s = (struct src *)h;
    if ((toff_t)n > s->len - s->pos)
        n = (tmsize_t)(s->len - s->pos);
    memcpy(buf, s->p + s->pos, (size_t)n);
    s->pos += (toff_t)n;
    return n;
}

static tmsize_t mem_write(thandle_t h, void *buf, tmsize_t n)
{
    (void)h; (void)buf; (void)n;
    return -1;
}

static toff_t mem_seek(thandle_t h, toff_t off, int whence)
{
    struct src *s = (struct src *)h;
    toff_t base = whence == SEEK_CUR ? s->pos : whence == SEEK_END ? s->len : 0;
    if (base + off > s->len)
        return (toff_t)-1;
    s->pos = base + off;
    return s->pos;
}

static int mem_close(thandle_t h)
{
    (void)h;
    return 0;
}

static toff_t mem_size(thandle_t h)
{
    return ((struct src *)h)->len;
}

static TIFF *open_mem(struct src *s)
{
    TIFFSetErrorHandler(NULL);
    TIFFSetWarningHandler(NULL);
    return TIFFClientOpen("memory", "rm", (thandle_t)s, mem_read, mem_write, mem_seek, mem_close, mem_size, NULL, NULL);
}

int tiff_decode_header(const unsigned char *buf, int len, int *w, int *h)
{
    struct src s = { buf, (toff_t)(len > 0 ? len : 0), 0 };
    uint32_t tw = 0, th = 0;
    TIFF *tif;
    *w = *h = 0;
    if (!buf || len <= 0 || !(tif = open_mem(&s)))
        return 1;
    TIFFGetField(tif, TIFFTAG_IMAGEWIDTH, &tw);
    TIFFGetField(tif, TIFFTAG_IMAGELENGTH, &th);
    TIFFClose(tif);
    if (tw == 0 || th == 0)
        return 1;
    *w = (int)tw;
    *h = (int)th;
    return 0;
}

unsigned char *tiff_decode(const unsigned char *buf, int len, int *w, int *h)
{
    struct src s = { buf, (toff_t)(len > 0 ? len : 0), 0 };
    uint32_t tw = 0, th = 0, *raster = NULL;
    TIFF *tif;
    *w = *h = 0;
    if (!buf || len <= 0 || !(tif = open_mem(&s)))
        return NULL;
    TIFFGetField(tif, TIFFTAG_IMAGEWIDTH, &tw);
    TIFFGetField(tif, TIFFTAG_IMAGELENGTH, &th);
    if (tw > 0 && th > 0 && (uint64_t)tw * th < (1u << 28) && (raster = _TIFFmalloc((tmsize_t)tw * th * 4))
        && !TIFFReadRGBAImageOriented(tif, tw, th, raster, ORIENTATION_TOPLEFT, 0)) {
        _TIFFfree(raster);
        raster = NULL;
    }
    TIFFClose(tif);
    if (!raster)
        return NULL;
    /* libtiff packs each pixel as A<<24 | B<<16 | G<<8 | R: in bytes R, G, B, A on this machine */
    *w = (int)tw;
    *h = (int)th;
    return (unsigned char *)raster;
}

int tiff_free_buf(unsigned char *buf)
{
    _TIFFfree(buf);
    return 0;
}
