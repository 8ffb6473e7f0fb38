/*
 * Draws an equalizer preset's frequency-response chart onto a drawing surface. The constructor
 * wraps the preset's parametric equalizer config in a ParametricEqualizerDesign, or leaves it null
 * when there is no preset. method_plot works in layers: it clips to a rounded rectangle, fills a
 * gradient, strokes gain and frequency gridlines, then has the design trace its response curve
 * twice, a wide border-colored stroke under a narrow white one. Frequencies map logarithmically to
 * x and gains linearly to y, with padding above and below.
 */
using QuameRio;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Client.Models
{
    /// <exposedmethod id="method_plot" quickname="Plot Frequency Response">
    ///   <parameter name="s" type="DrooSurface" />
    ///   <parameter name="dg" type="DrooGradient" />
    ///   <parameter name="fmin" type="float64" />
    ///   <parameter name="fmax" type="float64" />
    ///   <parameter name="dbmin" type="float64" />
    ///   <parameter name="dbmax" type="float64" />
    ///   <parameter name="FREQUENCY_LINES" type="float64|optional" flags="list" />
    ///   <parameter name="DB_MARKS" type="float64|optional" flags="list" />
    /// </exposedmethod>
    public class OHDPresetDesign
    {
        private Zalsabex.Broker.Api.OHDPreset _preset;
        private ParametricEqualizerDesign? _peqdesign;
        public OHDPresetDesign(Broker.Api.OHDPreset preset)
        {
            _preset = preset;
            // With a null preset, method_plot still draws the background and gridlines but no
            // response curve.
            _peqdesign = (_preset != null) ? new ParametricEqualizerDesign(_preset.ParametricEqualizer) : null;
        }

        private const String COLOR_GRIDLINES = "#E4E4E4";
        private const double THICKNESS_GRIDLINES = 0.1;
        private const String COLOR_BACKGROUND = "#22262A";
        private const String GRADIENT_TOP = "#22262A";
        private const String GRADIENT_BOTTOM = "#44467A";
        private const String COLOR_FILTER = "#FFFFFF";
        private const double THICKNESS_FILTER = 3;
        private const String COLOR_BORDER = "#333653";
        private const double VERTICAL_PADDING = 5;
        private const double RADIUS = 16;
        private const double degrees = Math.PI / 180;

        public void method_plot(DrooSurface s, DrooGradient dg,
            double fmin, double fmax, double dbmin, double dbmax,
            IList<int> FREQUENCY_LINES, IList<int> DB_MARKS)
        {
            double db_range = dbmax - dbmin;
            // The scale leaves out the padding at both edges. For example, height 200 with dbmin
            // -24 and dbmax 12 gives 190 / 36 ≈ 5.28 pixels per dB. dbmax must differ from dbmin.
            double pixels_per_db = (s.Height - 2 * VERTICAL_PADDING) / db_range;
            // This is the y of the 0 dB line. With the numbers above, 190 × 12/36 + 5 ≈ 68.3, so
            // gain_to_y(12) = 5 and gain_to_y(-24) = 195, the padded top and bottom.
            double zero_db_y = (s.Height - 2 * VERTICAL_PADDING) * (dbmax / db_range) + VERTICAL_PADDING;

            // fmin maps to x = 0 and fmax to the full width. For example, fmin 20, fmax 20000 and
            // width 300 put 1000 Hz at round(ln 50 / ln 1000 × 300) = 170.
            double freq_to_x(double freq) => Math.Round(Math.Log (freq / fmin) / Math.Log(fmax / fmin)*s.Width);
            double gain_to_y(double db) => Math.Round (-db * pixels_per_db + zero_db_y);

            s.SetSource("#00%000000");
            s.Clear();

            // Four quarter arcs, centred RADIUS in from each corner and traced clockwise from the
            // top right, outline a rounded rectangle. Clip then confines every later paint and
            // stroke to that shape.
            s.Arc(s.Width - RADIUS, RADIUS, RADIUS, -Math.PI / 2, 0); // top right
            s.Arc(s.Width - RADIUS, s.Height - RADIUS, RADIUS, 0, Math.PI / 2); // bottom right
            s.Arc(RADIUS, s.Height - RADIUS, RADIUS, Math.PI / 2, Math.PI); // bottom left 
            s.Arc(RADIUS, RADIUS, RADIUS, Math.PI, 3 * Math.PI / 2); // top left
            s.ClosePath();
            s.Clip();

            dg.AddStop (0, GRADIENT_TOP);
            dg.AddStop (1, GRADIENT_BOTTOM);
            
            s.SetSource(dg);
            s.Paint();
            
            s.SetSource (COLOR_GRIDLINES);
            s.LineThickness = THICKNESS_GRIDLINES;

            // All gain gridlines go into one path and are drawn by the single Stroke after the
            // loop.
            foreach (int i in DB_MARKS)
            {
                double y = gain_to_y(i);
                Log.WriteDebug($"db: {i}, y: {y}, broo y: {Math.Round(zero_db_y - pixels_per_db * i)}, zero_db_y: {zero_db_y}, pixels_per_db: {pixels_per_db}");
                Log.WriteDebug($"horizontal line from ({0},{y}) to ({s.Width},{y})");
                s.MoveTo (0, y);
                s.LineTo (s.Width, y);
                
                Log.WriteDebug($"horizontal line from ({0},{-y}) to ({s.Width},{-y})");
                s.MoveTo (0, -y);
                s.LineTo (s.Width, -y);
            } 
            s.Stroke();
            
            s.SetSource (COLOR_GRIDLINES);
            s.LineThickness = THICKNESS_GRIDLINES;

            foreach (int i in FREQUENCY_LINES)
            {
                double x = freq_to_x(i);
                s.MoveTo(x, 0);
                s.LineTo(x, s.Height);
            } 
            s.Stroke();

            s.SetSource(COLOR_BORDER);
            // The curve is stroked twice along the same path: first 3 × 2 + 2 = 8 units wide in
            // the border color, then 3 units wide in white on top. This leaves a dark outline 2.5
            // units wide on each side.
            s.LineThickness = THICKNESS_FILTER * 2 + 2;
            if (_peqdesign != null)
            {
                // The design plots only its enabled bands and adds its overall gain to the curve.
                _peqdesign.method_plot_fr(s, fmin, fmax, dbmin, dbmax);
            }
            s.Stroke();

            s.SetSource (COLOR_FILTER);
            s.LineThickness = THICKNESS_FILTER;
            if (_peqdesign != null) _peqdesign.method_plot_fr(s, fmin, fmax, dbmin, dbmax);
            s.Stroke();
        }

        /// <summary>
        /// Builds a gain label rounded to whole dB and padded to two digits, so 6 gives "+06" and
        /// -3 gives "-03". Zero returns a styled markup string instead.
        /// </summary>
        static internal string aye(double db)
        {
          if (db == 0)
            return "[s:text_small]00[/]";
          if (db > 0)
            return string.Format("+{0:00}", db);

          return string.Format("{0:00}", db);
        }
    }
}
