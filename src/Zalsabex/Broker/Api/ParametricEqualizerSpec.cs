using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Parametric EQ setup. The Y-axis limits only bound the display and may be null.
    /// </summary>
    [ByVal]
    public sealed class ParametricEqualizerSpec
    {
        /// <summary>
        /// The minimum value that could be displayed on the Y-axis (in dB)
        /// </summary>
        public double? YAxisMinDb { get; set; }

        /// <summary>
        /// The maximum value that could be displayed on the Y-axis (in dB)
        /// </summary>
        public double? YAxisMaxDb { get; set; }

        /// <summary>
        /// The gain applied to the filter, in dB.
        /// </summary>
        public double GainDb { get; set; }

        /// <summary>
        /// Band configs
        /// </summary>
        public IList<ParametricEqualizerBand> Bands { get; set; }

        public ParametricEqualizerSpec()
        {
            // Starts empty, so a new spec has no bands.
            this.Bands = new List<ParametricEqualizerBand>();
        }
    }

    /// <summary>
    /// represents an EQ filter configuration to control "bands" within the EQ's response
    /// </summary>
    [ByVal]
    public sealed class ParametricEqualizerBand
    {
        /// <summary>
        /// The filter type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Adjusts the width of the band
        /// </summary>
        public double? Q { get; set; }

        /// <summary>
        /// The gain applied to the signal at a given frequency, in dB (when the filter is enabled).  
        /// </summary>
        public double? GainDb { get; set; }

        /// <summary>
        /// Adjusts the frequency to which the filter applies, in Hz
        /// </summary>
        public double? Frequency { get; set; }

        /// <summary>
        /// The order of the filter
        /// </summary>
        public int? Order { get; set; }

        /// <summary>
        /// True if the filter is enabled
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Every numeric setting is nullable, so a band can leave settings unset that its type does
        /// not use.
        /// </summary>
        public ParametricEqualizerBand()
        {
        }
    }
}
