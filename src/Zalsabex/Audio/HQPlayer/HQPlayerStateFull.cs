/*
 * Groups the mode, filter and shaper option lists, the rates, the current state and a volume range
 * into one object.
 */
using Zalsabex.Logging;

namespace Zalsabex.Audio.HQPlayer
{
    public class HQPlayerStateFull
    {
        public HQPlayerOptions Modes { get; set; }

                public HQPlayerOptions Filters { get; set; }

        public HQPlayerOptions Shapers { get; set; }

        public HQPlayerRates Rates { get; set; }

        public HQPlayerState State { get; set; }

        public HQPlayerVolumeRange VolumeRange { get; set; }

        /// <summary>
        /// Assigns nothing, so each property stays null until a caller sets it.
        /// </summary>
        public HQPlayerStateFull()
        {
        }
    }

    public class HQPlayerVolumeRange
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public bool IsEnabled { get; set; }
    }
}
