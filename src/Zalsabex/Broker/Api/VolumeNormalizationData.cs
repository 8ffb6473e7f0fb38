using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Holds volume normalization data for a given track
    /// </summary>
    [ByVal]
    public sealed class VolumeNormalizationData
    {
        /// <summary>
        /// The source of the following volume normalization data (ReplayGain, Zalsabex's or Zalsabex's default settings).
        /// </summary>
        public VolumeNormalizationDataSource Source { get; set; }

        /// <summary>
        /// ReplayGain track gain. This data is provided for information purposes. In Zalsabex, this value will be ignored if ReplayGain tag is found in the file format, and Zalsabex volume normalization stats will be calculated and applied for you.
        /// </summary>
        public Double? TrackGainDb { get; set; }

        /// <summary>
        /// ReplayGain album gain. This data is provided for information purposes. This value will be ignored if ReplayGain tag is found in the file format, and Zalsabex volume normalization stats will be calculated and applied for you.
        /// </summary>
        public Double? AlbumGainDb { get; set; }

        /// <summary>
        /// ReplayGain track peak. This data is provided for information purposes. This value will be ignored if ReplayGain tag is found in the file format, and Zalsabex volume normalization stats will be calculated and applied for you.
        /// </summary>
        public Double? TrackPeakDb { get; set; }

        /// <summary>
        /// ReplayGain album peak. This data is provided for information purposes. This value will be ignored if ReplayGain tag is found in the file format, and Zalsabex volume normalization stats will be calculated and applied for you.
        /// </summary>
        public Double? AlbumPeakDb { get; set; }
    }
}
