/*
 * Volume-leveling data is a list of struct regions, each a span of samples with gain and peak
 * values; reading a region from the list yields a copy.
 */
using System.Collections.Generic;

namespace Zalsabex.Audio {
    public struct VolumeLevelingRegion {
        public int OffsetSamples;
        public int CountSamples;
        public double GainDb;
        public double PeakDb;

        public override string ToString() {
            return $"region[off={OffsetSamples} count={CountSamples} gain={GainDb} peak={PeakDb}]";
        }
    }

    public class VolumeLeveling {
        public List<VolumeLevelingRegion> Regions = new List<VolumeLevelingRegion>();
    }
}
