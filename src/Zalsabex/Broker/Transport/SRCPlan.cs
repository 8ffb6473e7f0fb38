/*
 * Describes one planned conversion route for an audio stream: the original format, an optional
 * initial SRC format and filter type, an optional SDM stage, and DSD and MQA flags. OutputFormat
 * picks the last stage present and ToString gives a multi-line dump. Equality and hashing look
 * only at the initial SRC format and the filter type.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using Zalsabex.Audio;
using Eldelin;

namespace Zalsabex.Broker.Transport
{
    public class SRCPlan
    {
        public StreamFormat OriginalFormat { get; set; }
        public StreamFormat InitialSRCFormat { get; set; }
        public string SRCFilterType { get; set; }
        public bool IsCompatibilitySRC { get; set; }
        public bool AllowDSDProcessing { get; set; }
        public bool MQACoreDecode { get; set; }
        public bool MQAOutputMQB { get; set; }
        public bool MQAEmbedMQB { get; set; }

        public StreamFormat SDMFormat { get; set; }

        public string DSDModulator { get; set; }

        public double DSDOutputGainAdjustment { get; set; }

        public bool ParallelDSDModulator { get; set; }

        /// <summary>
        /// Example: with no SDM format but an initial SRC format, that format is the output; with
        /// neither, the original format passes through.
        /// </summary>
        public StreamFormat OutputFormat => SDMFormat ?? InitialSRCFormat ?? OriginalFormat;

        public override string ToString()
        {
            StringBuilder sb = new();
            sb.Append("SRCPlan[\n");
            sb.Append($"    original format:    {OriginalFormat}\n");
            sb.Append($"    initial src format: {InitialSRCFormat}\n");
            sb.Append($"    src filter type:    {SRCFilterType}\n");
            sb.Append($"    is compatibility:   {IsCompatibilitySRC}\n");
            sb.Append($"    dsd processing ok:  {AllowDSDProcessing}\n");
            // The SDM lines appear only when an SDM format is set; ParallelDSDModulator is not
            // printed.
            if (SDMFormat != null)
            {
            sb.Append($"    sdm format:         {SDMFormat}\n");
            sb.Append($"    dsd modulator:      {DSDModulator}\n");
            sb.Append($"    dsd gain adj:       {DSDOutputGainAdjustment}\n");
            }
            sb.Append($"    mqa core decode:    {MQACoreDecode}\n");
            sb.Append($"    mqa outputs mqb:    {MQAOutputMQB}\n");
            sb.Append($"    re-embed mqab:      {MQAEmbedMQB}\n");
            sb.Append($"]");
            return sb.ToString();
        }

        /// <summary>
        /// Hash and equality use the same fields, so equal plans hash alike and can serve as
        /// dictionary or set keys.
        /// </summary>
        public override int GetHashCode()
        {
            // Plans that differ only in original format, SDM settings, or DSD or MQA flags
            // therefore compare equal and share a hash.
            return HashCode.Combine(InitialSRCFormat,
                   SRCFilterType);
        }

        public override bool Equals(object o)
        {
            // The cast throws for a non-SRCPlan argument.
            var other = (SRCPlan)o;
            // object.Equals handles a null format on either side; the filter types compare as
            // strings.
            return Equals(other.InitialSRCFormat, InitialSRCFormat) &&
                   other.SRCFilterType == SRCFilterType;
        }
    }
}
