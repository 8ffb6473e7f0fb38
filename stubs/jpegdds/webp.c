/* Part of the replacement for the image codec library Meltelio imports as "jpegdds" (see
 * jpegdds.csproj): WebP decoding (Meltelio.WebpDecoder) by libwebp. webp_getinfo gives the size
 * and answers non-zero when the data is WebP; webp_decode writes RGBA rows of the given stride
 * into the caller's buffer and returns it, or no pointer on failure. */
#include <stdint.h>
#include <webp/decode.h>

int webp_getinfo(const uint8_t *buf, int len, int *w, int *h)
{
    *w = *h = 0;
    if (!buf || len <= 0)
        return 0;
    return WebPGetInfo(buf, (size_t)len, w, h);
}

uint8_t *webp_decode(const uint8_t *buf, int len, uint8_t *output, int outputlen, int stride)
{
    if (!buf || len <= 0 || !output || outputlen <= 0 || stride <= 0)
        return NULL;
    return WebPDecodeRGBAInto(buf, (size_t)len, output, (size_t)outputlen, stride);
}
