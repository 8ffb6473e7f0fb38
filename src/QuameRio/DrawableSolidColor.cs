/*
 * Two markup-loadable drawables that fill an untextured quad through BaseSolidDrawable, which
 * defaults to a 1x1 size and "fill" gravity, so the quad covers the widget area minus margins. The
 * gradient variant stores color1 and color2 separately; for diagonal directions, the base averages
 * them in linear space for the two remaining corners. The solid variant writes one parsed color
 * into both ends.
 */
using System.Drawing;
using Zendazo;

namespace QuameRio
{
    [ZendazoObject("gradientcolordrawable", Toplevel = true)]
    public class GradientColorDrawable : BaseSolidDrawable
    {
        [ZendazoConstructor]
        public GradientColorDrawable(LoadContext loadcontext)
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

    [ZendazoObject("solidcolordrawable", Toplevel = true)]
    public class SolidColorDrawable : BaseSolidDrawable
    {
        [ZendazoConstructor]
        public SolidColorDrawable(LoadContext loadcontext)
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
                // Equal ends give all four vertices the same color, and the node is marked
                // color-opaque only when that color's alpha is 255.
                this.Color1 = value;
                this.Color2 = value;
            }
        }
    }
}
