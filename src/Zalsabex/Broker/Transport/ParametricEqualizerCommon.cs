/*
 * Converts parametric equalizer settings between a JSON dictionary and a ParametricEqualizerSpec,
 * and turns single bands into IIR second-order sections. Init reads the dictionary into a new
 * spec, falling back to a seven-band default list when "bands" is absent. BuildData writes a spec
 * back into the dictionary, so the two methods form a round trip over the same keys.
 * GenerateFilter maps a band's type string to filter sections for a given sample rate.
 * SnapshotForPreset returns a detached copy of the settings with the "type" and "enabled" keys
 * removed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using PribeNia;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
    internal static class ParametricEqualizerCommon
    {
        public static void Init( JDictionary data, ref ParametricEqualizerSpec spec, bool reset = false )
        {
            // With reset set, the stored bands, master gain and axis limits are removed first, so
            // the default band list and the null fallbacks below apply exactly as they would for
            // fresh data.
            if( reset )
            {
                data.Remove("bands");
                data.Remove("gain_db");
                data.Remove("y_axis_min_db");
                data.Remove("y_axis_max_db");
            }

            var bands = data.GetOptList("bands");
            if( bands == null )
            {
                // The default list only feeds the spec built below and is not stored into data, so
                // it is persisted only when BuildData later writes the spec back.
                bands = new JList
                {
                    new JDictionary{ { "type","low_shelf"           }, { "frequency", 100 },    { "gain_db", 0 },  { "q", 1 },  { "is_enabled",true} },
                    new JDictionary{ { "type","equalize_frequency"  }, { "frequency", 200 },    { "gain_db", 0 },  { "q", 1 },  { "is_enabled",true} },
                    new JDictionary{ { "type","equalize_frequency"  }, { "frequency", 1000 },   { "gain_db", 0 },  { "q", 1 },  { "is_enabled",true} },
                    new JDictionary{ { "type","equalize_frequency"  }, { "frequency", 2000 },   { "gain_db", 0 },  { "q", 1 },  { "is_enabled",true} },
                    new JDictionary{ { "type","high_shelf"          }, { "frequency", 6000 },   { "gain_db", 0 },  { "q", 1 },  { "is_enabled",true} },
                    new JDictionary{ { "type","high_pass"           }, { "frequency", 20 },     { "order", 1 }, { "is_enabled",false} },
                    new JDictionary{ { "type","low_pass"            }, { "frequency", 20000 },  { "order", 1 }, { "is_enabled",false} },
                };
            }

            // Absent band fields stay null; for example, shelf and peak bands carry no "order" and
            // the pass filters carry no "q". The one exception is is_enabled, which defaults to
            // true. Master gain defaults to 0, while the axis limits stay null when missing.
            spec = new ParametricEqualizerSpec
            {
                Bands = bands.Select( jband => new ParametricEqualizerBand
                {
                    Type = jband.GetString("type"),
                    Q = jband.GetOptDouble("q"),
                    Order = jband.GetOptInt("order"),
                    GainDb = jband.GetOptDouble("gain_db"),
                    Frequency = jband.GetOptDouble("frequency"),
                    IsEnabled = jband.GetOptBool("is_enabled") ?? true,
                }).ToList(),
                GainDb = data.GetOptDouble("gain_db") ?? 0,
                YAxisMinDb = data.GetOptDouble("y_axis_min_db"),
                YAxisMaxDb = data.GetOptDouble("y_axis_max_db"),
            };
        }

        public static void BuildData( JDictionary data, ParametricEqualizerSpec spec )
        {
            // The whole bands list is replaced and every field is written, including nulls. Keys
            // in data that BuildData does not set are left as they are.
            data["bands"] = new JList( spec.Bands.Select( band => new JDictionary {
                {"type", band.Type},
                {"frequency", band.Frequency},
                {"gain_db", band.GainDb},
                {"q", band.Q},
                {"order", band.Order},
                {"is_enabled", band.IsEnabled} } ) );
            data["gain_db"] = spec.GainDb;
            data["y_axis_min_db"] = spec.YAxisMinDb;
            data["y_axis_max_db"] = spec.YAxisMaxDb;
        }

        /// <summary>
        /// Fs is passed straight to the IIR designs as the sample rate. IsEnabled is not checked
        /// here. Frequency must be set, because Nullable.Value throws InvalidOperationException on
        /// null. Shelf and peak bands default q to 1 and gain to 0. Butterworth pass filters
        /// default to order 1 and return all of that filter's sections. Band pass and band stop
        /// ignore gain.
        /// </summary>
        public static IList<IIR_SOS> GenerateFilter( double Fs, ParametricEqualizerBand band )
        {
            switch( band.Type )
            {
                case "equalize_frequency":  return new[] { IIRFilter.EqualizeFrequency( band.Frequency!.Value, Fs, band.Q ?? 1, band.GainDb ?? 0 ) };
                case "high_shelf":          return new[] { IIRFilter.HighShelf( band.Frequency!.Value, Fs, band.Q ?? 1, band.GainDb ?? 0 ) };
                case "low_shelf":           return new[] { IIRFilter.LowShelf( band.Frequency!.Value, Fs, band.Q ?? 1, band.GainDb ?? 0 ) };
                case "low_pass":            return IIRFilter.ButterworthLowPass( band.Frequency!.Value, Fs, band.Order ?? 1 ).SecondOrderSections;
                case "high_pass":           return IIRFilter.ButterworthHighPass( band.Frequency!.Value, Fs, band.Order ?? 1 ).SecondOrderSections;
                case "band_pass":           return new[] { IIRFilter.BandPass( band.Frequency!.Value, Fs, band.Q ?? 1) };
                case "band_stop":           return new[] { IIRFilter.BandStop( band.Frequency!.Value, Fs, band.Q ?? 1) };

                // An unrecognised type string yields an empty section list, so that band adds no
                // filtering.
                default:
                    return (Array.Empty<IIR_SOS>());
            }
        }

        // SnapshotForPreset
        public static JDictionary SnapshotForPreset( JDictionary data )
        {
            // Detach the JSON from its original
            var ret                 = (JDictionary) JSON.JsonDecode(JSON.JsonEncode(data));
            // Presets keep only the equalizer settings, so the item's type and its enabled state
            // are stripped from the copy and the source dictionary is untouched.
            ret.Remove( "type" );
            ret.Remove( "enabled" );

            return(ret);
        }
    }
}
