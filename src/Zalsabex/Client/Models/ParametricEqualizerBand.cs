/*
 * Holds one editable equalizer band and turns it into IIR filter sections. A band is built either
 * from a broker band record or from a type name with default settings, and ToBROKER copies the
 * fields back into a new record. Each property setter checks or clamps its value, then OnChanged
 * raises this band's Changed event and marks the owning design dirty, which advances the design's
 * sequence number. Filters rebuilds the sections from the current fields on every read, and
 * method_plot_fr passes them to the design's Plot.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <exposedproperty id="property_type" name="type" optional="false" type="string" />
    /// <exposedproperty id="property_is_enabled" name="is_enabled" optional="false" type="bool" />
    /// <exposedproperty id="property_q" name="q" optional="true" type="float64" />
    /// <exposedproperty id="property_gain_db" name="gain_db" optional="true" type="float64" />
    /// <exposedproperty id="property_frequency" name="frequency" optional="true" type="float64" />
    /// <exposedproperty id="property_order" name="order" optional="true" type="int32" />
    /// <exposedlist id="property_supported_types" name="supported_types" />
    public class ParametricEqualizerBand
    {
        /// <summary>
        /// This is the owning design; edits notify it through Dirty, and plotting goes through its
        /// Plot.
        /// </summary>
        private ParametricEqualizerDesign _design;

        public ParametricEqualizerBand(ParametricEqualizerDesign design, Broker.Api.ParametricEqualizerBand band)
        {
            _design = design;
            // The fields are copied as given, without the clamping the property setters apply.
            _type = band.Type;
            _q = band.Q;
            _frequency = band.Frequency;
            _order = band.Order;
            _gain_db = band.GainDb;
            _is_enabled = band.IsEnabled;
        }

        public Broker.Api.ParametricEqualizerBand ToBROKER()
          => new Broker.Api.ParametricEqualizerBand()
            {
                Type = _type,
                Q = _q,
                Frequency = _frequency,
                Order = _order,
                GainDb = _gain_db,
                IsEnabled = _is_enabled,
            };

        public ParametricEqualizerBand(ParametricEqualizerDesign design, string type)
        {
            _design = design;
            _is_enabled = true;
            _type = type;
            // Every supported type starts enabled with Q 1, gain 0 dB and 1000 Hz. _order stays
            // null, so pass filters later build with order 1. A name outside the seven cases
            // throws InvalidOperationException.
            switch (type)
            {
                case "equalize_frequency":
                    _q = 1.0;
                    _gain_db = 0.0;
                    _frequency = 1000.0;
                    break;
                case "high_shelf":
                    _q = 1.0;
                    _gain_db = 0.0;
                    _frequency = 1000.0;
                    break;
                case "low_shelf":
                    _q = 1.0;
                    _gain_db = 0.0;
                    _frequency = 1000.0;
                    break;
                case "low_pass":
                    _q = 1.0;
                    _gain_db = 0.0;
                    _frequency = 1000.0;
                    break;
                case "high_pass":
                    _q = 1.0;
                    _gain_db = 0.0;
                    _frequency = 1000.0;
                    break;
                case "band_pass":
                    _q = 1.0;
                    _gain_db = 0.0;
                    _frequency = 1000.0;
                    break;
                case "band_stop":
                    _q = 1.0;
                    _gain_db = 0.0;
                    _frequency = 1000.0;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        private static readonly String[] _supported_types = new[]
        {
            "equalize_frequency", "high_shelf", "low_shelf", "low_pass", "high_pass", "band_pass", "band_stop"
        };

        /// <summary>
        /// Each read wraps the shared static array in a new ListDataSource.
        /// </summary>
        public QuameRio.ListDataSource<String> property_supported_types
          => new QuameRio.ListDataSource<String>(_supported_types);

        public IList<IIR_SOS> Filters
        {
            get
            {
                // Sections are designed at 44.1 kHz, the same rate Plot uses to evaluate them.
                const double Fs = ParametricEqualizerDesign.Fs;

                // A null frequency makes .Value throw InvalidOperationException for every type. A
                // null Q falls back to 1.0 and a null gain to 0 dB.
                switch (_type)
                {
                    case "equalize_frequency":
                        return new[]
                        {
                            IIRFilter.EqualizeFrequency(_frequency!.Value,
                            Fs, _q ?? 1.0, _gain_db ?? 0.0),
                        };
                    case "high_shelf":
                        return new[]
                        {
                            IIRFilter.HighShelf(_frequency!.Value, Fs,
                                _q ?? 1.0,
                                _gain_db ?? 0.0)
                        };
                    case "low_shelf":
                        return new[]
                        {
                            IIRFilter.LowShelf(_frequency!.Value, Fs,
                                _q ?? 1.0,
                                _gain_db ?? 0.0)
                        };
                    // The Butterworth designs supply their own list of second-order sections, and
                    // a null order means order 1.
                    case "low_pass":
                        return IIRFilter.ButterworthLowPass(_frequency!.Value, Fs, _order ?? 1).SecondOrderSections;
                    case "high_pass":
                        return IIRFilter.ButterworthHighPass(_frequency!.Value, Fs, _order ?? 1).SecondOrderSections;
                    case "band_pass":
                        return new[]
                        {
                            IIRFilter.BandPass(_frequency!.Value, Fs, _q ?? 1.0)
                        };
                    case "band_stop":
                        return new[]
                        {
                            IIRFilter.BandStop(_frequency!.Value, Fs, _q ?? 1.0)
                        };
                }

                // An unrecognised type yields no sections, so the band adds nothing to a plotted
                // curve.
                return Array.Empty<IIR_SOS>();
            }
        }

        /// <exposedmethod id="method_plot_fr" quickname="Plot" UIMethod="true">
        ///    <parameter name="surface" type="DrooSurface" />
        ///    <parameter name="fmin" type="float64" />
        ///    <parameter name="fmax" type="float64" />
        ///    <parameter name="db_min" type="float64" />
        ///    <parameter name="db_max" type="float64" />
        /// </exposedmethod>
        public void method_plot_fr(QuameRio.DrooSurface surface, double fmin, double fmax, double db_min, double db_max)
        {
            // Plots this band alone, whether it is enabled or not. Plot also adds the design's
            // overall gain.
            _design.Plot(surface, fmin, fmax, db_min, db_max, Filters);
        }

        private string _type;

        public string property_type
        {
            get => _type;
            set
            {
                // The new type is stored unchecked, and Q, gain, frequency and order keep their
                // values. A name outside the supported list makes Filters return no sections.
                _type = value;
                OnChanged();
            }
        }

        private bool _is_enabled;

        public bool property_is_enabled
        {
            get => _is_enabled;
            set
            {
                _is_enabled = value;
                OnChanged();
            }
        }

        /// <summary>
        /// These flags match what Filters reads. Q applies to peaking, shelf and band filters, gain
        /// only to peaking and shelves, order only to low and high pass, and frequency to every
        /// type.
        /// </summary>
        public bool property_supports_q
          => _type == "equalize_frequency" || _type == "band_pass" || _type == "band_stop" || _type == "low_shelf" ||
             _type == "high_shelf";

        private double? _q;

        public double? property_q
        {
            get => _q;
            set
            {
                // Null is stored as is. NaN is dropped with no store and no notification. Other
                // values clamp to the range 0.01 to 100, so 250 becomes 100.
                if (value.HasValue)
                {
                    if (Double.IsNaN(value.Value))
                        return;

                    if (value.Value < 0.01) value = 0.01;
                    if (value.Value > 100) value = 100;
                }

                _q = value;
                OnChanged();
            }
        }

        public bool property_supports_gain_db => _type == "equalize_frequency" || _type == "high_shelf" || _type == "low_shelf";
        private double? _gain_db = null;

        public double? property_gain_db
        {
            get => _gain_db;
            set
            {
                if (value.HasValue)
                {
                    if (Double.IsNaN(value.Value))
                        return;

                    // The gain clamps to ±24 dB, so 30 is stored as 24.
                    if (value.Value < -24) value = -24;
                    if (value.Value > 24) value = 24;
                }
                _gain_db = value;
                OnChanged();
            }
        }

        public bool property_supports_frequency => true;

        private double? _frequency;

        public double? property_frequency
        {
            get => _frequency;
            set
            {
                if (value.HasValue)
                {
                    if (Double.IsNaN(value.Value))
                        return;

                    // The frequency clamps to the range 20 Hz to 22 kHz, so 10 is stored as 20.
                    if (value.Value < 20) value = 20;
                    if (value.Value > 22000) value = 22000;
                }
                _frequency = value;
                OnChanged();
            }
        }

        public bool property_supports_order => _type == "low_pass" || _type == "high_pass";

        private int? _order;

        public int? property_order
        {
            get => _order;
            set
            {
                // Lifted comparisons are false for null, so null passes through unchanged. Other
                // orders clamp to the range 1 to 6, so 9 becomes 6.
                if (value < 1) value = 1;
                if (value > 6) value = 6;
                _order = value;
                OnChanged();
            }
        }

        public event Action<ParametricEqualizerBand> Changed;

        private void OnChanged()
        {
            // This band's listeners are told first. The design then increments its sequence and
            // raises its own Changed. Nothing here saves the change to the broker.
            this.Changed?.Invoke(this);
            _design.Dirty();
        }

    }
}
