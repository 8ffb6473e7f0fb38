/* Part of the replacement for the image codec library Meltelio imports as "jpegdds" (see
 * jpegdds.csproj): BMP decoding (Meltelio.BmpDecoder) by stb_image (Debian's libstb), as packed
 * RGBA rows (4 channels, what the caller copies). The buffer goes back through bmp_free_buf. */
#include <stb/stb_image.h>

unsigned char *bmp_decode(const unsigned char *buf, int len, int *w, int *h)
{
    int n;
    unsigned char *out;
    *w = *h = 0;
    if (!buf || len <= 0)
        return NULL;
    out = stbi_load_from_memory(buf, len, w, h, &n, 4);
    if (!out)
        *w = *h = 0;
    return out;
}

int bmp_free_buf(unsigned char *buf)
{
    stbi_image_free(buf);
    return 0;
}
