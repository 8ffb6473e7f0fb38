using System;

namespace Zalsabex.Audio.Valbedor
{
    /// <summary>
    /// This class represents the streaming parameters 
    /// </summary>
    public class EndpointStreamingParams
    {
        /// <summary>
        /// The format of the data to be streamed
        /// </summary>
        public readonly EndpointStreamingFormat Format;
        /// <summary>
        /// Sample rate in Hz, eg. 44100
        /// </summary>
        public readonly int SampleRate;
        /// <summary>
        /// Bits per sample, eg. 16
        /// </summary>
        public readonly int BitsPerSample;
        /// <summary>
        /// The number of channels, there are no constraints on this parameter
        /// </summary>
        public readonly int Channels;
        /// <summary>
        /// For multi rendering groups sync.
        /// </summary>
        public readonly bool IsRemoteClock;

        /// <summary>
        /// True if playing a DTS stream
        /// </summary>
        public readonly bool IsDts;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="format">streaming format</param>
        /// <param name="srate">sample rate</param>
        /// <param name="bps">bits per sample</param>
        /// <param name="channels">channels</param>
        /// <param name="remote">For multi rendering groups sync</param>
        /// <param name="dts">Playing a dts stream</param>
        public EndpointStreamingParams(EndpointStreamingFormat format, int srate, int bps, int channels, bool remote, bool dts)
        {
            // Values are stored as given with no checks. BytesPerFrame derives from Channels and
            // BitsPerSample: 2 channels at 16 bits give 4. Integer division gives 3 bytes for 24
            // bits and 2 bytes for 20 bits.
            this.Format = format;
            this.SampleRate = srate;
            this.BitsPerSample = bps;
            this.Channels = channels;
            this.IsRemoteClock = remote;
            this.IsDts = dts;
        }
        /// <summary>
        /// Returns number of bytes per frame
        /// </summary>
        public int BytesPerFrame { get { return this.Channels * (this.BitsPerSample / 8); } }
        /// <summary>
        /// Compares all streaming parameters
        /// </summary>
        public override bool Equals(object obj)
        {
            // For null or an object of another type, as returns null, so the result is false.
            // Instances of derived types still compare by these six fields.
            var obj2 = obj as EndpointStreamingParams;
            if (obj2 == null) return false;
            return
                obj2.Format == this.Format
                && obj2.SampleRate == this.SampleRate
                && obj2.BitsPerSample == this.BitsPerSample
                && obj2.Channels == this.Channels
                && obj2.IsRemoteClock == this.IsRemoteClock
                && obj2.IsDts == this.IsDts
                ;
        }
        /// <summary>
        /// Combines the hash codes of all streaming parameters
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes the same six fields that Equals compares, so equal params always hash alike;
            // keep the two lists in step when a field is added. The fields are readonly, so the
            // hash cannot change while an instance sits in a set or dictionary.
            return
                Format.GetHashCode()
                ^ SampleRate.GetHashCode()
                ^ BitsPerSample.GetHashCode()
                ^ Channels.GetHashCode()
                ^ IsRemoteClock.GetHashCode()
                ^ IsDts.GetHashCode()
                ;
        }
        /// <summary>
        /// Equality that also handles null operands
        /// </summary>
        public static bool operator ==(EndpointStreamingParams a, EndpointStreamingParams b)
        {
            // Casting to object compares references and avoids a recursive call into this
            // operator. Two nulls are equal, and null never equals an instance.
            if ((object)a == null) return (object)b == null;
            return a.Equals(b);
        }
        /// <summary>
        /// Inequality that also handles null operands
        /// </summary>
        public static bool operator !=(EndpointStreamingParams a, EndpointStreamingParams b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Simple toString method
        /// </summary>
        public override string ToString()
        {
            return "StreamingParams(" +
                "Format=" + Format.ToString() +
                ", SampleRate = " + SampleRate.ToString() +
                ", BitsPerSample=" + BitsPerSample.ToString() +
                ", Channels=" + Channels.ToString() +
                ", IsRemoteClock=" + IsRemoteClock +
                ", IsDts=" + IsDts +
                ")";
        }
    }
}
