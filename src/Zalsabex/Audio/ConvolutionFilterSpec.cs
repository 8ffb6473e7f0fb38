/*
 * Holds the settings of a convolution filter: its sample rate, input and output channel counts and
 * an optional output layout. It also holds per-channel input and output delays and a list of
 * filter path specs.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Audio {
    public sealed class ConvolutionFilterSpec
    {
        /// <summary>
        /// Starts with empty lists so items can be added without null checks.
        /// </summary>
        public ConvolutionFilterSpec()
        {
            InputDelays = new List<double>();
            OutputDelays = new List<double>();
            FilterPathSpecs = new List<ConvolutionFilterPathSpec>();
        }
        
        public int FilterSampleRate { get; set; }
        public int InputChannels { get; set; }
        public int OutputChannels { get; set; }
        public StreamChannelLayout OutputChannelLayout { get; set; }
        public bool IsStandaloneFile { get; set; }

        /// <summary>
        /// Falls back to a layout guessed from OutputChannels while the layout is Unknown.
        /// </summary>
        public StreamChannelLayout EffectiveOutputChannelLayout {
            get {
                if (OutputChannelLayout != StreamChannelLayout.Unknown) {
                    return OutputChannelLayout;
                }
                return StreamChannelLayoutUtils.GuessChannelLayout(OutputChannels);
            }
        }
        public IList<double> InputDelays { get; set; }
        public IList<double> OutputDelays { get; set; }
        public IList<ConvolutionFilterPathSpec> FilterPathSpecs { get; set; }

        /// <summary>
        /// Copies the lists and clones each path spec, so changes to the clone's lists leave the
        /// original untouched.
        /// </summary>
        public ConvolutionFilterSpec Clone()
        {
            return new ConvolutionFilterSpec {
                FilterSampleRate = FilterSampleRate,
                InputChannels = InputChannels,
                OutputChannels = OutputChannels,
                OutputChannelLayout = OutputChannelLayout,
                InputDelays = InputDelays.ToList(),
                OutputDelays = OutputDelays.ToList(),
                FilterPathSpecs = FilterPathSpecs.Select(x => x.Clone()).ToList()
            };
        }
    }
}
