/*
 * Describes a stream's sample format and converts between channel masks, sample counts and times.
 * A channel layout is a bit mask, and channel order is ascending bit position. GetChannelsInOrder,
 * IndexToChannel and ChannelToIndex all follow that order, so interleaved channel i is the i-th
 * set bit. StreamFormat holds channel count, bit depth, rate, float and DTS flags plus an optional
 * MQA subtype and rate, and its clone methods differ in which of these they carry over. A bit
 * depth of 1 counts eight samples per legacy frame and one byte per sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Audio
{
    /// <summary>
    /// Helpers for the layout mask, treating each set bit as one channel.
    /// </summary>
    public static class StreamChannelLayoutUtils
    {
        public static IEnumerable<StreamChannelLayout> GetChannelsInOrder(StreamChannelLayout layout)
        {
            for (int i = 0; i < 32; i++)
            {
                // Tests each of the 32 bits from lowest upward and yields each set bit as its own
                // single-channel value.
                uint ch = (uint)1 << i;
                if (((uint)layout & ch) == ch)
                {
                    yield return (StreamChannelLayout)ch;
                }
            }
        }

        public static StreamChannelLayout GuessChannelLayout(int? channels)
        {
            // Null, or a count outside 1 to 8, gives Unknown.
            if (channels == null)
                return StreamChannelLayout.Unknown;
            switch (channels)
            {
            case 1:
                return StreamChannelLayout.C;
            case 2:
                return StreamChannelLayout.Stereo;
            case 3:
                return StreamChannelLayout.CH_3_0;
            case 4:
                return StreamChannelLayout.CH_4_0;
            case 5:
                return StreamChannelLayout.CH_5_0;
            case 6:
                return StreamChannelLayout.CH_5_1;
            case 7:
                return StreamChannelLayout.CH_6_1;
            case 8:
                return StreamChannelLayout.CH_7_1;
            default:
                return StreamChannelLayout.Unknown;
            }
        }

        public static string ToDisplayString(this StreamChannelLayout layout)
        {
            // Only these exact layout values match; any other combination shows as "Other".
            switch (layout)
            {
            case StreamChannelLayout.C:
                return "1.0";
            case StreamChannelLayout.Stereo:
                return "2.0";
            case StreamChannelLayout.CH_2_1:
                return "2.1";
            case StreamChannelLayout.CH_3_0:
                return "3.0";
            case StreamChannelLayout.CH_3_1:
                return "3.1";
            case StreamChannelLayout.CH_4_0:
                return "4.0";
            case StreamChannelLayout.CH_QUAD:
                return "Quad";
            case StreamChannelLayout.CH_4_1:
                return "4.1";
            case StreamChannelLayout.CH_5_0:
                return "5.0";
            case StreamChannelLayout.CH_5_1:
                return "5.1";
            case StreamChannelLayout.CH_6_0:
                return "6.0";
            case StreamChannelLayout.CH_6_1:
                return "6.1";
            case StreamChannelLayout.CH_7_0:
                return "7.0";
            case StreamChannelLayout.CH_7_1:
                return "7.1";
            default:
                return "Other";
            }
        }

        public static StreamChannelLayout Parse(string s)
        {
            var ret = StreamChannelLayout.Unknown;
            if (s == null)
                return ret;
            // Tokens are space-separated and ORed together, so "L R" gives L | R and repeats
            // change nothing. A single unrecognised token logs a warning and discards everything
            // parsed so far.
            foreach (var x in s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                switch (x)
                {
                case "L": ret |= StreamChannelLayout.L; break;
                case "R": ret |= StreamChannelLayout.R; break;
                case "C": ret |= StreamChannelLayout.C; break;
                case "LFE": ret |= StreamChannelLayout.LFE; break;
                case "RL": ret |= StreamChannelLayout.RL; break;
                case "RR": ret |= StreamChannelLayout.RR; break;
                case "SL": ret |= StreamChannelLayout.SL; break;
                case "SR": ret |= StreamChannelLayout.SR; break;
                case "SC": ret |= StreamChannelLayout.SC; break;
                default:
                    Base.Log.WriteWarning("[audio/streamformat] invalid channel layout string: '{0}'", s);
                    return StreamChannelLayout.Unknown;
                }
            }
            return ret;
        }

        /// <summary>
        /// Enum has its own instance ToString, so a call written as layout.ToString() binds to
        /// that; this method has to be called through the class name. A zero layout gives null.
        /// Otherwise names come out in the fixed order L R C LFE RL RR SL SR SC, which Parse reads
        /// back to the same mask.
        /// </summary>
        public static string ToString(this StreamChannelLayout layout)
        {
            if ((uint)layout == (uint)0)
                return null;
            var sb = new List<string>();
            if ((layout & StreamChannelLayout.L) == StreamChannelLayout.L)
                sb.Add("L");
            if ((layout & StreamChannelLayout.R) == StreamChannelLayout.R)
                sb.Add("R");
            if ((layout & StreamChannelLayout.C) == StreamChannelLayout.C)
                sb.Add("C");
            if ((layout & StreamChannelLayout.LFE) == StreamChannelLayout.LFE)
                sb.Add("LFE");
            if ((layout & StreamChannelLayout.RL) == StreamChannelLayout.RL)
                sb.Add("RL");
            if ((layout & StreamChannelLayout.RR) == StreamChannelLayout.RR)
                sb.Add("RR");
            if ((layout & StreamChannelLayout.SL) == StreamChannelLayout.SL)
                sb.Add("SL");
            if ((layout & StreamChannelLayout.SR) == StreamChannelLayout.SR)
                sb.Add("SR");
            if ((layout & StreamChannelLayout.SC) == StreamChannelLayout.SC)
                sb.Add("SC");
            return string.Join(" ", sb);
        }
    }

    /// <summary>
    /// Mutable description of a stream. Equality and hashing read its settable fields, so changing
    /// one alters its hash.
    /// </summary>
    public class StreamFormat
    {
        int _samplerate;
        int _channels;
        int _bitspersample;
        bool _isdts;
        bool _isfloat;
        StreamChannelLayout _channel_layout;

        public override string ToString()
        {
            string s = "";
            // Subtype MQA or MQA_Core requires MQASampleRate to be set, because .Value on a null
            // rate throws InvalidOperationException.
            if (Subtype == StreamSubtype.MQA)
                s = ", mqa=" + MQASampleRate.Value.ToString();
            else if (Subtype == StreamSubtype.MQA_Core)
                s = ", mqa_core=" + MQASampleRate.Value.ToString();
            return string.Format("StreamFormat(channels={0}, bitspersample={1}, samplerate={2}, isdts={3}{4})", _channels, _bitspersample, _samplerate, _isdts, s);
        }

        public bool IsCompatibleWith(StreamFormat format)
        {
            // Looser than Equals: it ignores layout, DTS and MQA fields, but unlike Equals it does
            // compare IsFloat.
            return (Channels == format.Channels &&
                    BitsPerSample == format.BitsPerSample &&
                    SampleRate == format.SampleRate &&
                    IsFloat == format.IsFloat);
        }

        public StreamChannelLayout IndexToChannel(int chidx)
        {
            // Counts set bits from the lowest. In a mask with bits 0, 1 and 3 set, index 2 returns
            // bit 3; an index at or past the set-bit count throws.
            int chofs = 0;
            for (int i = 0; i < 32; i++)
            {
                uint ch = (uint)1 << i;
                if (((uint)_channel_layout & ch) == ch)
                {
                    if (chofs == chidx)
                        return (StreamChannelLayout)ch;
                    chofs++;
                }
            }
            throw new ArgumentException("invalid channel index or invalid format");
        }

        public int? ChannelToIndex(StreamChannelLayout ch)
        {
            int chofs = 0;
            for (int i = 0; i < 32; i++)
            {
                uint cl = (uint)1 << i;
                if (((uint)_channel_layout & cl) == cl)
                {
                    // Only a single-flag ch can match, so a combined mask, or a flag absent from
                    // the layout, gives null.
                    if ((uint)ch == cl)
                        return chofs;
                    chofs++;
                }
            }
            return null;
        }

        public StreamChannelLayout[] ChannelsInOrder
        {
            get
            {
                return StreamChannelLayoutUtils.GetChannelsInOrder(_channel_layout).ToArray();
            }
        }

        public StreamFormat(int channels, int bitspersample, int samplerate, StreamChannelLayout layout = StreamChannelLayout.Unknown, bool is_float = false)
        {
            _channels = channels;
            _bitspersample = bitspersample;
            _samplerate = samplerate;
            // A zero layout is replaced by the usual layout for the channel count, so 2 channels
            // with no layout become Stereo.
            if ((uint)layout == (uint)0)
                _channel_layout = StreamChannelLayoutUtils.GuessChannelLayout(channels);
            else
                _channel_layout = layout;
            _isfloat = is_float;
        }

        public StreamSubtype? Subtype { get; set; }
        public int? MQASampleRate { get; set; }

        public StreamChannelLayout ChannelLayout { get { return _channel_layout; } set { _channel_layout = value; } }
        public int Channels { get { return _channels; } set { _channels = value; } }
        public int BitsPerSample { get { return _bitspersample; } set { _bitspersample = value; } }
        public int SampleRate { get { return _samplerate; } set { _samplerate = value; } }
        public bool IsDts { get { return _isdts; } set { _isdts = value; } }
        public bool IsFloat { get { return _isfloat; } set { _isfloat = value; } }

        public override int GetHashCode()
        {
            // Packs the rate in hundreds of Hz (44100 contributes 441), channels from bit 20, bit
            // depth from bit 24 and DTS in bit 0, then XORs in the layout. Every field hashed is
            // also compared in Equals, so equal formats hash alike.
            int hc = (_samplerate/100 | (_channels << 4 << 16) | (_bitspersample << 24) | (_isdts ? 0x00000001 : 0x00000000)) ^ ((int)(uint)_channel_layout);
            hc ^= (Subtype == null) ? 12345 : (int)Subtype;
            hc ^= (MQASampleRate == null) ? 23456 : (int)MQASampleRate;
            return hc;
        }

        public int BitRate
        {
            get
            {   
                // Raw bits per second, e.g. 48000 × 16 × 2 = 1536000.
                return SampleRate * BitsPerSample * Channels;
            }
        }
        public override bool Equals(object obj)
        {
            // IsFloat is not compared, so a float format and an integer format that otherwise
            // match are equal.
            if (obj is StreamFormat)
            {
                StreamFormat o = (StreamFormat)obj;
                return (
                    o._channels == _channels &&
                    o._bitspersample == _bitspersample &&
                    o._samplerate == _samplerate &&
                    o._isdts == _isdts &&
                    o._channel_layout == _channel_layout &&
                    o.Subtype == Subtype &&
                    o.MQASampleRate == MQASampleRate
                );
            }
            return false;
        }

        public static bool operator ==(StreamFormat a, StreamFormat b)
        {
            // Casting to object avoids re-entering this operator. Two nulls are equal, and null
            // never equals a format.
            if (((object)a == null))
                return ((object)b == null);
            return a.Equals(b);
        }
        public static bool operator !=(StreamFormat a, StreamFormat b)
        {
            return !(a == b);
        }


        /// <summary>
        /// Whole bytes per sample, so 24 bits gives 3. A 1-bit depth still counts as one byte.
        /// </summary>
        public int BytesPerSample { get { return (_bitspersample != 1) ? (_bitspersample / 8) : 1; } }
        public string PrettyFrameTime(long frametime)
        {
            // At 1 bit the argument is in legacy frames of eight samples, matching
            // LegacyFramesToSamples: 44100 frames at 352800 Hz shows 1.00s.
            if (_bitspersample == 1)
                frametime *= 8;
            double secs = ((double)frametime / (double)_samplerate);
            return string.Format("{0:0.00}s ({1} frames @ {2}hz)", secs, frametime, _samplerate);
        }
        public int BytesPerFrame { get { return BytesPerSample * _channels; } }
        public double SamplesToSecondsForDisplay(long p)
        {
            // Truncates to whole seconds despite the double return type, so 90000 samples at 48000
            // Hz gives 1.
            return (int)((double)p / this.SampleRate);
        }
        public int SamplesToMs(long p)
        {
            // Truncates toward zero: 24000 samples at 48000 Hz gives 500.
            return (int)(p * 1000.0 / this.SampleRate);
        }

        public long MsToSamples(double p)
        {
            return (long)(p / 1000.0 * this.SampleRate);
        }

        public long NsToSamples(long ns)
        {
            // Rounds to the nearest sample: 1000000 ns at 44100 Hz is 44.1, which gives 44.
            return (long)Math.Round(ns / 1000000000.0 * this.SampleRate);
        }

        public long SamplesToNs(long samples)
        {
            // Rounds to the nearest nanosecond: 1 sample at 48000 Hz gives 20833.
            return (long)Math.Round((double)samples / this.SampleRate * 1000000000.0);
        }

        public virtual StreamFormat CloneForProcessing()
        {
            // Keeps channels, depth, rate, layout and the float flag but drops DTS. MQA fields
            // carry over only for MQA_Core.
            var rv = new StreamFormat(_channels, _bitspersample, _samplerate, _channel_layout) { IsFloat = IsFloat };
            if (Subtype == StreamSubtype.MQA_Core) {
                rv.MQASampleRate = MQASampleRate;
                rv.Subtype = Subtype;
            }
            return rv;
        }

        public virtual StreamFormat Clone()
        {
            return new StreamFormat(_channels, _bitspersample, _samplerate, _channel_layout) { IsDts = IsDts, IsFloat = IsFloat, MQASampleRate = MQASampleRate, Subtype = Subtype };
        }

        public virtual StreamFormat GetFloatFormat()
        {
            // Same channels, rate and layout as 64-bit float, with DTS cleared and MQA fields
            // kept.
            return new StreamFormat(_channels, 64, _samplerate, _channel_layout) { IsDts = false, IsFloat = true, MQASampleRate = MQASampleRate, Subtype = Subtype };
        }

        // legacy AudioStream API compatibility
        public virtual long LegacyFramesToSamples(long frames)
        {
            // At 1 bit each legacy frame holds eight samples; every other depth maps one to one.
            return (_bitspersample == 1) ? (frames * 8) : frames;
        }
        public virtual int SamplesToLegacyFrames(int samples)
        {
            // Integer division truncates, so at 1 bit 15 samples give 1 frame.
            return (_bitspersample == 1) ? (samples / 8) : samples;
        }
    }
}
