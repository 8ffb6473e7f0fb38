using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Channel referred to by both name and number.
    /// </summary>
    [ByVal]
    public sealed class DspChannel
    {
        public string Name { get; set; }
        public int Channel { get; set; }

        public DspChannel()
        {
        }
    }

    /// <summary>
    /// One remix route from an input channel to an output channel, with gain and optional phase
    /// inversion.
    /// </summary>
    [ByVal]
    public sealed class PEQRemixRuleCreate
    {

        /// <summary>
        /// The input channel
        /// </summary>
        public DspChannel InputChannel { get; set; }

        /// <summary>
        /// The output channel
        /// </summary>
        public DspChannel OutputChannel { get; set; }

        /// <summary>
        /// Gains applied on the output
        /// </summary>
        public double GainDb { get; set; }

        /// <summary>
        /// Invert the phase of the signal
        /// </summary>
        public bool InvertPhase { get; set; }

        public PEQRemixRuleCreate()
        {
        }
    }
}
