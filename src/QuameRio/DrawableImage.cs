/*
 * Two markup-loadable image drawables that only supply colors to BaseImageDrawable, which loads
 * the image, places it by gravity and colors its four vertices. Each string property parses markup
 * text with LoadContext.ParseColor and forwards the result through a write-only Color property
 * into Color1 or Color2. The gradient variant sets the two ends separately, while the plain
 * variant writes one color into both.
 */
using System.Drawing;
using Zendazo;

namespace QuameRio
{
    [ZendazoObject("gradientimagedrawable", Toplevel = true)]
    public class GradientImageDrawable : BaseImageDrawable
    {
        [ZendazoConstructor]
        public GradientImageDrawable(LoadContext loadcontext)
            : base(loadcontext)
        {
        }

        [ZendazoProperty("color1", Required = true)]
        public string __brooonly_MyColor1
        {
            set
            {
                this.MyColor1 = LoadContext.ParseColor(value, true);
            }
        }

        public Color MyColor1
        {
            set
            {
                this.Color1 = value;
            }
        }

        [ZendazoProperty("color2", Required = true)]
        public string __brooonly_MyColor2
        {
            set
            {
                this.MyColor2 = LoadContext.ParseColor(value, true);
            }
        }

        public Color MyColor2
        {
            set
            {
                this.Color2 = value;
            }
        }
    }

    [ZendazoObject("imagedrawable", Toplevel = true)]
    public class ImageDrawable : BaseImageDrawable
    {
        [ZendazoConstructor]
        public ImageDrawable(LoadContext loadcontext)
            : base(loadcontext)
        {
        }

        [ZendazoProperty("color", Required = true)]
        public string __brooonly_MyColor
        {
            set
            {
                this.MyColor = LoadContext.ParseColor(value, true);
            }
        }

        public Color MyColor
        {
            set
            {
                // With Color1 equal to Color2, the base node reuses the first packed color as the
                // midpoint, so every vertex gets one tint whatever the direction.
                this.Color1 = value;
                this.Color2 = value;
            }
        }
    }
}
