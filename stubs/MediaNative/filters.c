/* Part of the replacement for the maker's native media library (see MediaNative.csproj): the IIR
 * filter of Zalsabex.Audio's IIRStream (the parametric equalisers): per channel a cascade of
 * second-order sections with a0 = 1, run in transposed direct form II over interleaved doubles, in
 * place or not. A section added for channel -1 goes on every channel. The crossfeed calls of the
 * same class (bs2b_*) are libbs2b's own, which the library is linked against. */
#include <stdlib.h>

struct section { double a1, a2, b0, b1, b2, z1, z2; };

struct chain { struct section *s; int n, cap; };

struct iir { int channels; struct chain *ch; };

struct iir *zalsabex_iir_create(int channels)
{
    struct iir *f;
    if (channels < 1 || !(f = calloc(1, sizeof *f)))
        return NULL;
    if (!(f->ch = calloc((size_t)channels, sizeof *f->ch))) {
        free(f);
        return NULL;
    }
    f->channels = channels;
    return f;
}

static void add(struct chain *c, double a1, double a2, double b0, double b1, double b2)
{
    if (c->n == c->cap) {
        int cap = c->cap ? c->cap * 2 : 4;
        struct section *p = realloc(c->s, (size_t)cap * sizeof *p);
        if (!p)
            return;
        c->s = p;
        c->cap = cap;
    }
    c->s[c->n++] = (struct section){ a1, a2, b0, b1, b2, 0, 0 };
}

void zalsabex_iir_add_filter(struct iir *f, int channel, double a1, double a2, double b0, double b1, double b2)
{
    if (!f || channel >= f->channels)
        return;
    for (int c = 0; c < f->channels; c++)
        if (channel < 0 || channel == c)
            add(&f->ch[c], a1, a2, b0, b1, b2);
}

void zalsabex_iir_process(struct iir *f, const double *in, double *out, int nsamples)
{
    if (!f)
        return;
    for (long i = 0; i < nsamples; i++)
        for (int c = 0; c < f->channels; c++) {
            struct chain *ch = &f->ch[c];
            double x = in[i * f->channels + c];
            for (int k = 0; k < ch->n; k++) {
                struct section *s = &ch->s[k];
                double y = s->b0 * x + s->z1;
                s->z1 = s->b1 * x - s->a1 * y + s->z2;
                s->z2 = s->b2 * x - s->a2 * y;
                x = y;
            }
            out[i * f->channels + c] = x;
        }
}

void zalsabex_iir_destroy(struct iir *f)
{
    if (!f)
        return;
    for (int c = 0; c < f->channels; c++)
        free(f->ch[c].s);
    free(f->ch);
    free(f);
}
