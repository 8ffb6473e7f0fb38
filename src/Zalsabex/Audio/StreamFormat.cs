/*
 * Describes an audio stream format: channels, bits per sample, sample rate, a channel-layout
 * bitmask, DTS and float flags, and optional MQA subtype and rate. It maps between positional
 * channel indices and layout bits, defines value equality and a matching hash, and converts
 * between samples, milliseconds and nanoseconds. Its clone variants differ in which flags survive.
 * Several conversions treat 1-bit formats specially, counting eight samples per legacy frame.
 */
using System;
using System.Linq;

namespace Zalsabex.Audio
{
    public class StreamFormat
    {
        int                 _samplerate;
        int                 _channels;
        int                 _bitspersample;
        bool                _isdts;
        bool                _isfloat;
        StreamChannelLayout _channel_layout;

        public override string ToString()
        {
            string mqa = "";

            // The MQA suffix appears only for the MQA and MQA_Core subtypes, and it reads
            // MQASampleRate.Value, so that rate must be set for those subtypes.
            if (Subtype == StreamSubtype.MQA)
                mqa = ", mqa=" + MQASampleRate.Value;
            else if (Subtype == StreamSubtype.MQA_Core)
                mqa = ", mqa_core=" + MQASampleRate.Value;

            return $"StreamFormat(channels={_channels}, bitspersample={_bitspersample}, samplerate={_samplerate}, isdts={_isdts}{mqa})";
        }

        /// <summary>
        /// A looser check than Equals: it compares channels, bit depth, rate and float flag, and
        /// ignores layout, DTS and MQA fields.
        /// </summary>
        public bool IsCompatibleWith(StreamFormat format)
        {
            return (Channels == format.Channels) && (BitsPerSample == format.BitsPerSample) && (SampleRate == format.SampleRate) && (IsFloat == format.IsFloat);
        }
        /// <summary>
        /// Returns the layout bit of the chidx-th set bit, counting from the lowest. With bits 0, 1
        /// and 3 set, index 2 gives the bit worth 8. An index with no matching set bit throws.
        /// </summary>
        public StreamChannelLayout IndexToChannel(int chidx)
        {
            int i = 0;
            for (int b = 0; b < 32; b++)
            {
                var bit = 1U << b;
                if (((uint)_channel_layout & bit) == bit)
                {
                    if (i == chidx)
                    {
                        return (StreamChannelLayout)bit;
                    }
                    ++i;
                }
            }

            throw new ArgumentException("invalid channel index or invalid format");
        }

        /// <summary>
        /// The reverse of IndexToChannel: it counts the set layout bits below ch. It returns null
        /// when ch is not a single bit present in the layout.
        /// </summary>
        public int? ChannelToIndex(StreamChannelLayout ch)
        {
            int i = 0;
            for (int b = 0; b < 32; b++)
            {
                var bit = 1U << b;
                if (((uint)_channel_layout & bit) == bit)
                {
                    if (((uint)ch) == bit)
                    {
                        return i;
                    }
                    ++i;
                }
            }

            return null;
        }

        public StreamChannelLayout[] ChannelsInOrder => StreamChannelLayoutUtils.GetChannelsInOrder(_channel_layout).ToArray();

        public StreamFormat(int channels, int bitspersample, int samplerate, StreamChannelLayout layout = StreamChannelLayout.Unknown, bool is_float = false)
        {
            _channels = channels;
            _bitspersample = bitspersample;
            _samplerate = samplerate;
            // An Unknown layout is replaced by one guessed from the channel count.
            if (layout == StreamChannelLayout.Unknown)
            {
                _channel_layout = StreamChannelLayoutUtils.GuessChannelLayout(channels);
            }
            else
            {
                _channel_layout = layout;
            }
            _isfloat = is_float;
        }

        public StreamSubtype? Subtype { get; set; }
        public int? MQASampleRate { get; set; }

        public StreamChannelLayout ChannelLayout { get { return _channel_layout; } set { _channel_layout = value; } }
        public int                 Channels              { get { return _channels; }                       set { _channels = value; } }
        public int                 BitsPerSample         { get { return _bitspersample; }                  set { _bitspersample = value; } }
        public int                 SampleRate            { get { return _samplerate; }                     set { _samplerate = value; } }
        public bool                IsDts                 { get { return _isdts; }                          set { _isdts = value; } }
        public bool                IsFloat               { get { return _isfloat; }                        set { _isfloat = value; } }

        /// <summary>
        /// Packs the rate divided by 100, channels shifted by 20, bit depth shifted by 24 and the
        /// DTS flag, then XORs in the layout, the subtype and the MQA rate. Null subtype and null
        /// MQA rate use fixed fill-in values. Every field used here is also compared in Equals, so
        /// equal formats hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            return (
                     (_samplerate / 100) |
                    ((_channels)     << 4  <<  16) |
                    ((_bitspersample << 24))       |
                    ((_isdts ? 1 : 0))
                ) ^ (int)_channel_layout ^ (int)(Subtype ?? (StreamSubtype)12345) ^ (int)(MQASampleRate ?? 23456);
        }

		/// <summary>
		/// Bits per second across all channels; for example 44100 × 16 × 2 = 1411200.
		/// </summary>
		public int BitRate
		{
			get { return this.SampleRate * this.BitsPerSample * this.Channels; }

		}

        /// <summary>
        /// Value equality over every field except the float flag, so a float and a non-float format
        /// with otherwise equal fields compare equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (!(obj is StreamFormat))
                return false;
            var that = (StreamFormat)obj;
            return
              ((that._channels == _channels) &&
               (that._bitspersample == _bitspersample) &&
               (that._samplerate == _samplerate) &&
               (that._isdts == _isdts) &&
               (that._channel_layout == _channel_layout) &&
               (that.Subtype == Subtype) &&
               (that.MQASampleRate == MQASampleRate));
        }

        /// <summary>
        /// Null-aware: two nulls are equal, and a null never equals a non-null format.
        /// </summary>
        public static bool operator ==(StreamFormat? a, StreamFormat? b)
        {
            if (a is not null)
                return a.Equals(b);
            return b is null;
        }

        public static bool operator !=(StreamFormat? a, StreamFormat? b)
        {
            return !(a == b);
        }

        /// <summary>
        /// 1-bit formats count as one byte per sample; others divide bits by 8, so 24 bits gives 3
        /// and 64 bits gives 8.
        /// </summary>
        public int BytesPerSample                             { get { return BitsPerSample == 1 ? 1 : BitsPerSample / 8; } }

        /// <summary>
        /// Formats a frame count as seconds, with the frame count and rate shown alongside.
        /// </summary>
        public string PrettyFrameTime(long frametime)
        {
            // for 1-bit audio, samplerate == bitrate.
            // to get seconds right we must decimate time
            if (this.BitsPerSample == 1)
                frametime *= 8;

            double t = (double)frametime / (double)this.SampleRate;
            return $"{t:0.00}s ({frametime} frames @ {this.SampleRate}hz)";
        }

        public int BytesPerFrame
        {
            get
            {
                return BytesPerSample * _channels;
            }
        }


        /// <summary>
        /// The int cast truncates to whole seconds even though the return type is double; 66150
        /// samples at 44100 Hz gives 1.
        /// </summary>
        public double SamplesToSecondsForDisplay(long p) { return (int)((double)p / (double)this.SampleRate); }

        /// <summary>
        /// Truncates toward zero, while NsToSamples and SamplesToNs round to the nearest value; 1e9
        /// ns at 44100 Hz gives 44100 samples.
        /// </summary>
        public int SamplesToMs(long p)             { return (int)((p * 1000.0) / SampleRate); }
        public long MsToSamples(double p)          { return (long)((p / 1000.0) * SampleRate); }
        public long NsToSamples(long ns)           { return (long)Math.Round(ns / (double)1e9 * this.SampleRate); }
        public long SamplesToNs(long samples)      { return (long)Math.Round(samples / (double)this.SampleRate * 1e9); }


        /// <summary>
        /// Copies the shape and float flag. DTS is reset, and the MQA subtype and rate are kept
        /// only for MQA_Core; everything else clears them.
        /// </summary>
        public virtual StreamFormat CloneForProcessing()
        {
            return new StreamFormat(_channels, _bitspersample, _samplerate, _channel_layout)
            {
                IsFloat = IsFloat,
                MQASampleRate = Subtype == StreamSubtype.MQA_Core ? MQASampleRate : null,
                Subtype = Subtype == StreamSubtype.MQA_Core ? StreamSubtype.MQA_Core : null
            };
        }

        /// <summary>
        /// A full copy that keeps DTS and all MQA fields.
        /// </summary>
        public virtual StreamFormat Clone()
        {
            return new StreamFormat(_channels, _bitspersample, _samplerate, _channel_layout) { IsDts = IsDts, IsFloat = IsFloat, MQASampleRate = MQASampleRate, Subtype = Subtype };
        }

        /// <summary>
        /// Same channels, rate and layout, switched to 64-bit float with DTS cleared; the MQA
        /// fields are carried over.
        /// </summary>
        public virtual StreamFormat GetFloatFormat()
        {
            return new StreamFormat(_channels, 64, _samplerate, _channel_layout) { IsDts = false, IsFloat = true, MQASampleRate = MQASampleRate, Subtype = Subtype };
        }

        /// <summary>
        /// For 1-bit formats one legacy frame is 8 samples, so 100 frames give 800 samples.
        /// </summary>
        public virtual long LegacyFramesToSamples(long frames)
        {
            return BitsPerSample == 1 ? frames * 8 : frames;
        }

        /// <summary>
        /// Integer division for 1-bit formats, so 803 samples give 100 frames.
        /// </summary>
        public virtual int SamplesToLegacyFrames(int samples)
        {
            return BitsPerSample == 1 ? samples / 8 : samples;
        }
    }
}
