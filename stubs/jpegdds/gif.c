/* Part of the replacement for the image codec library Meltelio imports as "jpegdds" (see
 * jpegdds.csproj): GIF decoding (Meltelio.GifDecoder) by giflib. The first frame is drawn on the
 * GIF's canvas filled with its background colour, as packed RGB rows (3 channels, what the caller
 * copies); transparent pixels show the background. The buffer goes back through gif_free_buf. */
#include <stdlib.h>
#include <string.h>
#include <gif_lib.h>

struct src { const unsigned char *p; int len, pos; };

static int read_mem(GifFileType *gif, GifByteType *buf, int n)
{
    struct src *s = gif->UserData;
    if (n > s->len - s->pos)
        n = s->len - s->pos;
    memcpy(buf, s->p + s->pos, (size_t)n);
    s->pos += n;
    return n;
}

unsigned char *gif_decode(const unsigned char *buf, int len, int *w, int *h)
{
    struct src s = { buf, len, 0 };
    GifFileType *gif;
    SavedImage *img;
    ColorMapObject *map;
    GraphicsControlBlock gcb = { 0, false, 0, NO_TRANSPARENT_COLOR };
    unsigned char *out = NULL, bg[3] = { 0, 0, 0 };
    int err, cw, ch;

    *w = *h = 0;
    if (!buf || len <= 0 || !(gif = DGifOpen(&s, read_mem, &err)))
        return NULL;
    if (DGifSlurp(gif) != GIF_OK || gif->ImageCount < 1)
        goto done;
    img = &gif->SavedImages[0];
    map = img->ImageDesc.ColorMap ? img->ImageDesc.ColorMap : gif->SColorMap;
    if (!map)
        goto done;
    cw = gif->SWidth > 0 ? gif->SWidth : img->ImageDesc.Left + img->ImageDesc.Width;
    ch = gif->SHeight > 0 ? gif->SHeight : img->ImageDesc.Top + img->ImageDesc.Height;
    if (cw <= 0 || ch <= 0 || !(out = malloc((size_t)cw * ch * 3)))
        goto done;
    if (gif->SColorMap && gif->SBackGroundColor < gif->SColorMap->ColorCount) {
        GifColorType c = gif->SColorMap->Colors[gif->SBackGroundColor];
        bg[0] = c.Red; bg[1] = c.Green; bg[2] = c.Blue;
    }
    for (size_t i = 0; i < (size_t)cw * ch; i++)
        memcpy(out + i * 3, bg, 3);
    DGifSavedExtensionToGCB(gif, 0, &gcb);
    for (int y = 0; y < img->ImageDesc.Height; y++) {
        int oy = img->ImageDesc.Top + y;
        if (oy < 0 || oy >= ch)
            continue;
        for (int x = 0; x < img->ImageDesc.Width; x++) {
            int ox = img->ImageDesc.Left + x, idx = img->RasterBits[(size_t)y * img->ImageDesc.Width + x];
            if (ox < 0 || ox >= cw || idx == gcb.TransparentColor || idx >= map->ColorCount)
                continue;
            out[((size_t)oy * cw + ox) * 3] = map->Colors[idx].Red;
            out[((size_t)oy * cw + ox) * 3 + 1] = map->Colors[idx].Green;
            out[((size_t)oy * cw + ox) * 3 + 2] = map->Colors[idx].Blue;
        }
    }
    *w = cw;
    *h = ch;
done:
    DGifCloseFile(gif, &err);
    return out;
}

int gif_free_buf(unsigned char *buf)
{
    free(buf);
    return 0;
}
