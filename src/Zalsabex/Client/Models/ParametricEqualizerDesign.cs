/*
 * Holds the editable parametric equalizer for one broker config: its bands, an overall gain and
 * the chart's y-axis range. Reload rebuilds the bands and settings from the config's spec. Every
 * edit, here or in a band, goes through Dirty, which increments _seq and raises Changed so views
 * can detect it. Adding or removing a band saves at once through method_save, which writes a fresh
 * spec built from the current state back to the config. Plot traces a response curve by evaluating
 * the filter sections' magnitude at one frequency per surface column.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using QuameRio;
using Base;

namespace Zalsabex.Client.Models
{
    /// <exposedproperty id="property_seq" name="seq" optional="false" type="int32" />
    /// <exposedproperty id="property_bands" name="bands" optional="false" type="Zalsabex.Audio.ParametricEqualizerBand" />
    /// <exposedproperty id="property_gain_db" name="gain_db" optional="false" type="float64" />
    /// <exposedproperty id="property_y_axis_min_db" name="y_axis_min_db" optional="false" type="float64" />
    /// <exposedproperty id="property_y_axis_max_db" name="y_axis_max_db" optional="false" type="float64" />
    /// <exposedproperty id="property_min_gain_db" name="min_gain_db" optional="false" type="float64" />
    /// <exposedproperty id="property_max_gain_db" name="max_gain_db" optional="false" type="float64" />
    public class ParametricEqualizerDesign
    {
        private readonly Broker.Api.ParametricEqualizerConfig _item;
        private readonly ListDataSource<ParametricEqualizerBand> _bands = new ListDataSource<ParametricEqualizerBand>();
        private double _gain_db;

        public ParametricEqualizerDesign(Broker.Api.ParametricEqualizerConfig item)
        {
            _item = item;
            Reload();
        }
        public void Reload()
        {
            // Each call builds new band objects from the spec.
            _bands.Replace(_item.Spec.Bands.Select(x => new ParametricEqualizerBand(this, x)));
            _gain_db = _item.Spec.GainDb;
            // Missing axis bounds default to -24 dB and 12 dB.
            _y_axis_min_db = _item.Spec.YAxisMinDb ?? -24;
            _y_axis_max_db = _item.Spec.YAxisMaxDb ?? 12;
            Dirty();
        }

        private int _seq;
        private double _y_axis_min_db;
        private double _y_axis_max_db;

        public int property_seq => _seq;

        internal void Dirty()
        {
            // _seq is only ever incremented, and property_seq has no setter, so observers can
            // compare values to detect any edit.
            _seq++;
            OnChanged();
        }

        public QuameRio.ListDataSource<ParametricEqualizerBand> property_bands => _bands;

        /// <summary>
        /// The removal is saved and applied immediately.
        /// </summary>
        public void method_remove_band(ParametricEqualizerBand band)
        {
            _bands.Remove(band);
            Dirty();
            method_save();
        }

        public double property_gain_db
        {
            get => _gain_db;
            set
            {
                // The overall gain clamps to the fixed limits of -12 dB and 12 dB below. The axis
                // setters store their values unclamped.
                if (value < property_min_gain_db)
                    value = property_min_gain_db;
                if (value > property_max_gain_db)
                    value = property_max_gain_db;
                _gain_db = value;
                Dirty();
            }
        }

        public double property_y_axis_min_db
        {
            get => _y_axis_min_db;
            set 
            {
                _y_axis_min_db = value;
                Dirty();
            }
        }
        public double property_y_axis_max_db
        {
            get => _y_axis_max_db;
            set 
            {
                _y_axis_max_db = value;
                Dirty();
            }
        }

        public double property_min_gain_db => -12;
        public double property_max_gain_db => 12;

        /// <exposedmethod id="method_plot_fr" quickname="Plot" UIMethod="true">
        ///    <parameter name="surface" type="DrooSurface" />
        ///    <parameter name="fmin" type="float64" />
        ///    <parameter name="fmax" type="float64" />
        ///    <parameter name="db_min" type="float64" />
        ///    <parameter name="db_max" type="float64" />
        /// </exposedmethod>
        public void method_plot_fr(QuameRio.DrooSurface surface, double fmin, double fmax, double db_min, double db_max)
        {
            // Only enabled bands contribute, and their sections are chained in list order.
            Plot(surface, fmin, fmax, db_min, db_max, _bands.Where(x => x.property_is_enabled).SelectMany(x => x.Filters).ToList());
        }

        public void Plot(QuameRio.DrooSurface surface, double fmin, double fmax, double db_min, double db_max,
            IList<IIR_SOS> filters)
        {
            for (int count = 0; count < surface.Width; count++)
            {
                // This inverts the logarithmic x mapping. Column 0 is fmin, and each step
                // multiplies the frequency by (fmax/fmin)^(1/width), so fmax falls one step past
                // the last column.
                double freq = fmin * Math.Exp((count) * Math.Log(fmax / fmin) / surface.Width);
                // This is the normalized angular frequency in radians per sample at Fs.
                double F = 2 * Math.PI * freq / Fs;

                double plot = 1;

                foreach (var bi in filters)
                {
                    // This is the squared magnitude of the numerator B0 + B1·z⁻¹ + B2·z⁻² on the
                    // unit circle.
                    double Hr = bi.B0 * bi.B0 + bi.B1 * bi.B1 + bi.B2 * bi.B2
                                + 2 * (bi.B0 * bi.B1 + bi.B1 * bi.B2) * Math.Cos(F)
                                + 2 * (bi.B0 * bi.B2) * Math.Cos(2 * F);
                    // This is the squared magnitude of the denominator, with the leading
                    // coefficient taken as 1. The square root of the ratio is the section's gain,
                    // and the gains multiply across the cascade, so an empty list leaves 1 (0 dB).
                    double Hi = 1 + bi.A1 * bi.A1 + bi.A2 * bi.A2 + 2 * (bi.A1 + bi.A1 * bi.A2) * Math.Cos(F)
                                + 2 * bi.A2 * Math.Cos(2 * F);

                    plot = plot * Math.Sqrt(Hr / Hi);
                }

                // For example, a cascade gain of 0.5 becomes -6.02 dB before the overall gain is
                // added.
                double z = linear_to_db(plot) + _gain_db;

                // For example, height 200, db_max 12 and db_min -24 give g ≈ 66.7 and m ≈ 5.28.
                // That puts 0 dB at y ≈ 66.7 and 12 dB at about 3.3.
                double g = surface.Height * (db_max / (db_max - db_min));
                double m = (surface.Height - 10F) / (db_max - db_min);
                double e = (-z) * m + g;

                // Protect against infinity
                if (Double.IsPositiveInfinity(e)) e = surface.Height + 100;
                if (Double.IsNegativeInfinity(e)) e = -100;
                // NaN, such as from 0/0 in the ratio, is also moved below the bottom edge.
                if (Double.IsNaN(e)) e = surface.Height + 100;

                // Only LineTo is used, so each column extends the caller's current path, and the
                // caller strokes it.
                surface.LineTo(count, e);
            }
        }
        
        private static double linear_to_db(double gain)
        {
            return Math.Log10(gain) * 20D;
        }

        /// <exposedmethod id="method_add_band" quickname="Add Band" UIMethod="true" />
        public void method_add_band()
        {
            _bands.Add(new ParametricEqualizerBand(this, "equalize_frequency"));
            Dirty();
            method_save();
        }

        public const double Fs = 44100D;

        /// <exposedmethod id="method_save" quickname="Save and Apply" UIMethod="true">
        ///    <parameter name="apply" type="bool" />
        /// </exposedmethod>
        public void method_save(bool apply)
        {
            // The callback discards the result, so a failed save is not reported here.
            _item.SetSpec(new ParametricEqualizerSpec()
            {
                GainDb = _gain_db,
                YAxisMinDb = _y_axis_min_db,
                YAxisMaxDb = _y_axis_max_db,
                Bands = _bands.Select(x => x.ToBROKER()).ToList(),
            }, apply, new ResultCallback(_ => { }));
        }

        /// <exposedmethod id="method_save" quickname="Save" UIMethod="true">
        /// </exposedmethod>
        public void method_save()
        {
            // The parameterless save always applies the spec.
            method_save(true);
        }

        public event Action<ParametricEqualizerDesign> Changed;

        private void OnChanged()
        {
            this.Changed?.Invoke(this);
        }
    }
}
