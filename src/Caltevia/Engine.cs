/*
 * Holds display and font scale settings plus a default language tag, raising ScaleChanged or
 * LanguageChanged when a setter receives a different value. Its grid-fit helpers snap lengths to
 * whole device pixels at the current display scale. Draw walks a layout result line by line, run
 * by run and glyph by glyph, keeping the horizontal pen in 64ths of a pixel. For each glyph it
 * sets the sub-pixel offset, renders the glyph into its internal buffer, passes it to the Renderer
 * and then clears that buffer, in that order.
 */
using System;

using System;

using static Fribidi.FBD;

namespace Caltevia
{
    /***********************************************************************************/
    /***********************************************************************************/
    public enum HorizontalTextAlignment
    {
        Left    = 0,
        Middle  = (1 << 0),
        Right   = (1 << 1),
        /// <summary>
        /// Justify sets both bits, value 3, so a test for the Middle bit or the Right bit alone
        /// also matches Justify.
        /// </summary>
        Justify = (Middle | Right),
    }

    /***********************************************************************************/
    /***********************************************************************************/
    public enum VerticalTextAlignment
    {
        Top     = 0,
        Middle  = 1,
        Bottom  = 2,
    }

    /***********************************************************************************/
    /***********************************************************************************/
    public class Engine
    {
        /*******************************************************************************/
        /*******************************************************************************/
        /*******************************************************************************/
        public bool ForBitmapDisplay { get; set; } = false;

        private string _defaultLanguageTag = null; 
        public string DefaultLanguageTag 
        { 
            get => _defaultLanguageTag; 
            set 
            {
                // Strings compare by value, so assigning an equal tag raises no LanguageChanged.
                if(value != _defaultLanguageTag)
                {
                    _defaultLanguageTag = value;
                    LanguageChanged?.Invoke();
                }
            } 
        }

        private float _displayScale = 1.0f;
        public float DisplayScale  
        { 
            get => _displayScale; 
            set 
            {
                // The comparison is exact, so only a changed value raises ScaleChanged.
                if(value == _displayScale) return;
                _displayScale = value;
                ScaleChanged?.Invoke();
            } 
        }

        private float _fontScale = 1.0f;
        public float FontScale
        {
            get => _fontScale;
            set
            {
                if (value == _fontScale) return;
                _fontScale = value;
                ScaleChanged?.Invoke();
            }
        }

        private string _fontScaleUserPreference;
        public float FontScaleUserPreferenceFactor
        {
            get
            {
                // Null and any unrecognised string fall to the default factor of 1.0.
                switch (_fontScaleUserPreference)
                {
                    case "verylarge": return 1.133f;
                    case "large":     return 1.067f;
                    case "default":
                    default:          return 1.0f;
                }
            }
        }
        public float FontScaleEffective
        {
            // For example, FontScale 1.5 with preference "large" gives 1.5 * 1.067 = 1.6005.
            get => FontScale * FontScaleUserPreferenceFactor;
        }
        public string FontScaleUserPreference
        {
            get => _fontScaleUserPreference;
            set
            {
                if (value == _fontScaleUserPreference) return;
                _fontScaleUserPreference = value;
                // The preference feeds FontScaleEffective, so changing it raises ScaleChanged like
                // the numeric scales do.
                ScaleChanged?.Invoke();
            }
        }

        /*******************************************************************************/
        /*******************************************************************************/
        public event Action ScaleChanged;

        /*******************************************************************************/
        /*******************************************************************************/
        public event Action LanguageChanged;


        /*******************************************************************************/
        /*******************************************************************************/
        public Engine(float displayScale = 1.0f, float fontScale = 1.0f,
                      bool for_bitmap_display = false, string fontScaleUserPreference = null,
                      string defaultLanguageTag = null)
        {
            // These fields are written directly, so no ScaleChanged is raised during construction.
            _displayScale = displayScale;
            _fontScale    = fontScale;

            _fontScaleUserPreference = fontScaleUserPreference;

            ForBitmapDisplay = for_bitmap_display;
            // This goes through the property, but no handler can be subscribed yet, so the event
            // raises nothing here.
            DefaultLanguageTag = defaultLanguageTag;
        }

        /*******************************************************************************/
        /*******************************************************************************/
        /*******************************************************************************/
        public float GridFitDown(float v) 
        { 
            float c = _displayScale; 
            // Snaps down to a multiple of 1/scale: scale 2 and v 3.3 give floor(6.6) = 6, returned
            // as 3.0.
            return (float)Math.Floor(v * c) / c; 
        }

        /*******************************************************************************/
        /*******************************************************************************/
        public float GridFitUp(float v) 
        { 
            float c = _displayScale; 
            // Scale 2 and v 3.3 give ceiling(6.6) = 7, returned as 3.5.
            return (float)Math.Ceiling(v * c) / c; 
        }

        /*******************************************************************************/
        /*******************************************************************************/
        public float GridFitClosest(float v) 
        { 
            float c = _displayScale; 
            // Halves round away from zero: scale 2 and v 3.25 give 6.5, rounded to 7, returned as
            // 3.5.
            return (float)Math.Round(v * c, MidpointRounding.AwayFromZero) / c; 
        }

        /*******************************************************************************/
        /*******************************************************************************/
        public int ConvertToPixels(float v) 
        { 
            // Scale 2 and v 1.25 give 2.5, which rounds to 3 pixels.
            return (int)Math.Round(v * _displayScale, MidpointRounding.AwayFromZero); 
        }

        /*******************************************************************************/
        /*******************************************************************************/
        public float ConvertFromPixels(int v) { return v / _displayScale; }

        /*******************************************************************************/
        /*******************************************************************************/
        public void Draw(ComplexTextLayoutResult layoutResult, Renderer renderer, float originX, int originY)
        {
            // The pen works in 64ths of a pixel: originX 10.3 becomes 659.2, rounded to 659.
            int xOrigin64ths = (int)Math.Round(originX * 64, MidpointRounding.AwayFromZero);

            foreach (var line in layoutResult.Lines)
            {
                int x64th = xOrigin64ths + line.XOffset64ths;
                int y = originY + line.AlignedYOffset;

                foreach (var run in line.Runs)
                {
                    // Non-text runs draw nothing here but still advance the pen by their full
                    // width.
                    if (run.Type != ComplexTextRun.RunType.Text) 
                    { 
                        x64th += run.TotalXAdvance64ths; 
                        continue; 
                    }

                    foreach (var g in run.ShapedGlyphs)
                    {
                        // The format, which supplies the color, is chosen by the glyph's cluster
                        // index.
                        var format = run.FormatForVisualIndex((int) g.Cluster);

                        int pixel_x64th = x64th + g.OffsetX64ths;
                        // The shift floors and the mask keeps the low six bits: 659 gives pixel 10
                        // and offset 19, while -5 gives pixel -1 and offset 59, so the sub-pixel
                        // part is never negative.
                        int pixel_x     = pixel_x64th >> 6;
                        g.SubPixelOffset64ths = pixel_x64th & 0b111111;

                        // The sub-pixel offset is set first so that the rasterized bitmap includes
                        // it. The returned top and left place the bitmap relative to the pen
                        // position.
                        g.RenderToInternalBuffer(out int w, out int h, out int top, out int left);

                        // Y grows downward: the glyph's top edge lies top pixels above the
                        // baseline, moved further by the glyph's own vertical offset.
                        renderer.RenderGlyph(format.Color, g, pixel_x + left, y + line.Baseline - g.OffsetY - top);

                        // The pen advances by the glyph's advance alone, so OffsetX64ths shifts
                        // only this glyph.
                        x64th += g.Advance64ths;

                        // The renderer has already used the internal buffer, so it is cleared
                        // before the next glyph renders into it.
                        g.ClearInternalBuffer();
                    }
                }
            }
        }
    }
}
