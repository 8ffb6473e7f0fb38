/*
 * Wraps a 16- or 24-bit AudioStream at 44.1, 48, 88.2 or 96 kHz and runs it through a native
 * processing handle. The stream pulls blocks from the backing stream, passes each block to the
 * handle and stores the 24-bit output, plus optional per-frame divert words, for copying into
 * caller buffers. It follows the handle's reported state, original rate and provenance and raises
 * StateChanged when any of them changes. It also carries volume-leveling regions across the
 * sample-rate change. DSPCaps wraps one native entry point whose overloads differ by argument
 * list. Each wrapper mixes its arguments with a per-call random seed and a shared token, then
 * unmixes the results. The handle comes from Init in the constructor, is passed to Check for each
 * block and is freed by Clear in DisposeImp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Zalsabex.Analytics;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
    internal class AudioFileStreamWrapper : AudioStream
    {
        /// <summary>
        /// The allowed depths and rates are also read by FormatDetectAudioSignal to decide whether
        /// to sniff a source at all.
        /// </summary>
        public static int[] AllowedBitsPerSample = new int[] { 16, 24 };
        public static int[] AllowedSampleRate = new int[] { 44100, 48000, 88200, 96000 };
        private readonly AudioStream _backing;
        private readonly StreamFormat _format;
        /// <summary>
        /// Native handle created by DSPCaps.Init in the constructor, passed to every Check in
        /// ReadImp and released by DSPCaps.Clear in DisposeImp.
        /// </summary>
        private readonly IntPtr _caps;
        /// <summary>
        /// Set only on the non-passthrough path; when true, ReadImp copies the divert words
        /// returned with each block into MQBData.
        /// </summary>
        private readonly bool _divert;

        /// <summary>
        /// Holds one of "off", "valid", "authored" or "test_stream", mapped from the native state
        /// value in ReadImp.
        /// </summary>
        string _light_state = "off";
        public string LightState { get { return _light_state; } }

        public delegate void StateChangedDelegate(string lightstate, int orfs, string provenance);
        public event StateChangedDelegate StateChanged;

        private readonly AudioBuffer _inbuffer;
        private bool _eof;

        /// <summary>
        /// Holds the most recent native output; _outbuffer_off is the next frame to hand out and
        /// _outbuffer_fill the frames left, and a new block is fetched only once fill reaches zero.
        /// </summary>
        private readonly AudioBuffer _outbuffer;
        private int _outbuffer_off;
        private int _outbuffer_fill;

        private string _provenance;
        public string Provenance { get { return _provenance; } }

        /// <summary>
        /// Starts as the backing rate and is then replaced by the rate the native handle reports
        /// for each block.
        /// </summary>
        private int _orfs;
        public int OriginalSampleRate { get { return _orfs; } }

        private void OnStateChanged(string light_state, int orfs, string provenance)
        {
            if (StateChanged != null)
            {
                StateChanged(light_state, orfs, provenance);
            }
        }

        /// <summary>
        /// Pending leveling regions in output-sample positions; entries are removed once output has
        /// moved past their end.
        /// </summary>
        private List<VolumeLevelingRegion> _leveling = new List<VolumeLevelingRegion>();

        /// <summary>
        /// Output frames per input frame: 2 when not passthrough and the input rate is at most
        /// 48000, otherwise 1.
        /// </summary>
        private int _srate_mult;
        private bool _passthrough;
        /// <summary>
        /// _leveling_in_pos counts input frames read from the backing stream, and _leveling_out_pos
        /// counts output frames handed to callers; together they place leveling regions in the
        /// output timeline.
        /// </summary>
        private int _leveling_in_pos;
        private int _leveling_out_pos;

        public AudioFileStreamWrapper(AudioEnv env, AudioStream backing, bool decode = true, bool divert = false, bool upsampleAll = true, bool passthrough = false)
            : base(env)
        {
            _backing = backing;
            // Inputs outside the allowed depth or rate sets are rejected with ArgumentException
            // before any buffer or native handle is created.
            if (!AllowedBitsPerSample.Contains(_backing.Format.BitsPerSample))
            {
                throw new ArgumentException(String.Format(
                    "MQA decoder only works on 16 or 24bit input, got {0}bit", backing.Format.BitsPerSample));
            }
            if (!AllowedSampleRate.Contains(_backing.Format.SampleRate))
            {
                throw new ArgumentException(String.Format(
                    "MQA decoder accepts input rates [{0}], got {1}", String.Join(", ", AllowedSampleRate), backing.Format.SampleRate));
            }
            _inbuffer = new AudioBuffer(env);
            _outbuffer = new AudioBuffer(env);
            _passthrough = passthrough;

            _orfs = _backing.Format.SampleRate;
            // Passthrough keeps the backing rate, subtype and original rate and changes only the
            // depth to 24 bits, so _srate_mult stays 1.
            if (passthrough)
            {
                _format = _backing.Format.Clone();
                _srate_mult = 1;
                _format.BitsPerSample = 24;
                _format.Subtype = _backing.Format.Subtype;
                _format.MQASampleRate = _backing.Format.MQASampleRate;
            }
            else
            {
                _format = _backing.Format.CloneForProcessing();
                // For example, 44100 Hz input becomes 88200 Hz output with a multiplier of 2,
                // while 96000 Hz stays 96000 Hz with a multiplier of 1.
                _srate_mult = _format.SampleRate <= 48000 ? 2 : 1;
                _format.SampleRate *= _srate_mult;
                _format.BitsPerSample = 24;
                _divert = divert;
                // The subtype and original rate are kept only when decoding is requested and the
                // source already carries an MQASampleRate; otherwise both are cleared.
                if (decode && _backing.Format.MQASampleRate != null)
                {
                    _format.Subtype = StreamSubtype.MQA;
                    _format.MQASampleRate = _backing.Format.MQASampleRate;
                }
                else
                {
                    _format.Subtype = null;
                    _format.MQASampleRate = null;
                }
            }

            AddSourceAudioStream(backing, true);
            SetPositionNs(backing.PositionNs);
            // The boolean options are passed to the native side as 0 or 1, next to the backing
            // rate, depth and channel count.
            _caps = DSPCaps.Init(2, 0,
                backing.Format.SampleRate,
                backing.Format.BitsPerSample,
                backing.Format.Channels,
                decode ? 1 : 0,
                divert ? 1 : 0,
                upsampleAll ? 1 : 0,
                passthrough ? 1 : 0);
        }

        public static bool IsAcceptedInputRate(int rate)
        {
            return AllowedSampleRate.Contains(rate);
        }

        /// <summary>
        /// Applies the same doubling rule as the constructor: 48000 gives 96000, and 88200 stays
        /// 88200.
        /// </summary>
        public static int CoreDecodeOutputRate(int rate)
        {
            return rate <= 48000 ? rate * 2 : rate;
        }

        private int BLOCK_SIZE
        {
            // One fifth of a second of input per block, for example 8820 frames at 44100 Hz.
            get
            {
                return _backing.Format.SampleRate / 5;
            }
        }

        /// <summary>
        /// Scans to the terminating zero byte, copies that many bytes and decodes them as UTF-8; a
        /// zero pointer gives null, and the native memory is left untouched.
        /// </summary>
        private static string MarshalCString(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return null;
            unsafe
            {
                byte* p = (byte*)ptr.ToPointer();
                int len = 0;
                while (*p != 0) { p++; len++; }
                byte[] buf = new byte[len];
                Marshal.Copy(ptr, buf, 0, len);
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>
        /// Fills buf with up to nsamples 24-bit output frames and returns fewer only once the
        /// backing stream reaches its end. Each pass either refills _outbuffer from one native call
        /// or copies part of it into buf. basepos records the output position at the start of the
        /// call, so that leveling regions can be placed relative to buf.
        /// </summary>
        protected override unsafe int ReadImp(AudioBuffer buf, int nsamples)
        {
            int filled = 0;
            int datum = 0;
            buf.Init(Format, nsamples);
            buf.MQBData = MQBUtils.Alloc(nsamples);
            int basepos = _leveling_out_pos;
            while (filled < nsamples)
            {
                if (_outbuffer_fill == 0)
                {
                    if (_eof)
                    {
                        break;
                    }

                    int samples_read = _backing.Read(_inbuffer, BLOCK_SIZE);

                    // hack to support volume leveling with MQA files.
                    if (_inbuffer.VolumeLeveling != null)
                    {
                        // Region offsets are relative to the block just read, so they are moved to
                        // absolute output positions. For example, with 8820 frames already read,
                        // an offset of 100 and a multiplier of 2, the region starts at output
                        // sample 17840, and a count of 500 becomes 1000.
                        foreach (var region in _inbuffer.VolumeLeveling.Regions)
                        {
                            var new_region = region;
                            new_region.OffsetSamples = _leveling_in_pos * _srate_mult + region.OffsetSamples * _srate_mult;
                            new_region.CountSamples = region.CountSamples * _srate_mult;
                            _leveling.Add(new_region);
                        }
                    }
                    _leveling_in_pos += samples_read;
                    // A zero-frame read marks the end of input, but the empty block still goes
                    // through Check, so any output the handle returns for it is still copied
                    // before the loop stops.
                    if (samples_read == 0)
                    {
                        _eof = true;
                    }

                    fixed (byte* input = _inbuffer.ByteBuffer)
                    {
                        byte* new_bitstream;
                        uint* divert;
                        int new_state;
                        if (!_passthrough)
                        {
                            // Only decoded input is counted; DisposeImp reports this total.
                            _accounting_samples += samples_read;
                        }
                        int orfs;
                        IntPtr native_provenance;
                        // Returns the number of output frames. The out pointers refer to native
                        // memory, and the code copies from them within this same block.
                        int output_count = DSPCaps.Check(4, 0, _caps, samples_read, input, out new_bitstream, out divert, out new_state, out orfs, out native_provenance);
                        string new_provenance = MarshalCString(native_provenance);
                        string new_light;
                        switch (new_state)
                        {
                            case 0: new_light = "off"; break;
                            case 1: new_light = "valid"; break;
                            case 2: new_light = "authored"; break;
                            case 3: new_light = "test_stream"; break;
                            default: new_light = "off"; break;
                        }
                        // StateChanged is raised only when the provenance, light state or original
                        // rate differs from the previous block.
                        if ((new_provenance != _provenance || _light_state != new_light || _orfs != orfs))
                        {
                            _provenance = new_provenance;
                            _light_state = new_light;
                            _orfs = orfs;
                            OnStateChanged(_light_state, _orfs, _provenance);
                        }
                        _outbuffer_fill = output_count;
                        _outbuffer_off = 0;
                        if (output_count > 0)
                        {
                            _outbuffer.Init(Format, output_count, _inbuffer);
                            if (_divert)
                            {
                                // Divert data packs 32 frames per 32-bit word, rounded up, so for
                                // example 17640 frames need (17640 + 31) / 32 = 552 words.
                                int num_mqb_dwords = (output_count + 31) / 32;
                                _outbuffer.MQBData = new uint[num_mqb_dwords];
                                for (int i = 0; i < num_mqb_dwords; i++)
                                {
                                    _outbuffer.MQBData[i] = divert[i];
                                }
                            }
                            else
                            {
                                _outbuffer.MQBData = null;
                            }
                            // Output is packed 24-bit, 3 bytes per sample per channel, copied byte
                            // by byte from the native buffer.
                            for (int i = 0; i < output_count * Format.Channels * 3; i++) _outbuffer.ByteBuffer[i] = new_bitstream[i];
                        }
                    }
                    // Goes back to the loop test so that an empty result, or the end of input, is
                    // checked before anything is copied.
                    continue;
                }

                var count = Math.Min(nsamples - filled, _outbuffer_fill);
                if (_leveling.Count != 0)
                {
                    // Regions that ended before the current output position are removed, and i is
                    // stepped back so the next entry is not skipped. A region that overlaps this
                    // chunk is clipped to it and shifted by the frames already written in this
                    // call. For example, with an output position of 1000, basepos 800 and a count
                    // of 500, a region covering 900 to 1200 becomes offset 200, count 200 in buf.
                    for (int i = 0; i < _leveling.Count; i++)
                    {
                        var region = _leveling[i];
                        if (region.OffsetSamples + region.CountSamples <= _leveling_out_pos)
                        {
                            _leveling.RemoveAt(i--);
                        }
                        else if (region.OffsetSamples < _leveling_out_pos + count)
                        {
                            var new_region = region;
                            new_region.OffsetSamples -= _leveling_out_pos;
                            if (new_region.OffsetSamples < 0)
                            {
                                new_region.CountSamples += new_region.OffsetSamples;
                                new_region.OffsetSamples = 0;
                            }
                            if (new_region.CountSamples > count - new_region.OffsetSamples)
                            {
                                new_region.CountSamples = count - new_region.OffsetSamples;
                            }
                            new_region.OffsetSamples += _leveling_out_pos - basepos;
                            if (buf.VolumeLeveling == null)
                                buf.VolumeLeveling = new VolumeLeveling();
                            buf.VolumeLeveling.Regions.Add(new_region);
                        }
                    }
                }
                _leveling_out_pos += count;
                // Byte offsets are frame indexes times channels times 3, matching the packed
                // 24-bit layout of both buffers.
                Array.Copy(_outbuffer.ByteBuffer, _outbuffer_off * Format.Channels * 3, buf.ByteBuffer, datum * Format.Channels * 3, count * Format.Channels * 3);
                // When the block had no divert data, the MQBData allocated for buf at the start of
                // the call is left as it was for these frames.
                if (_outbuffer.MQBData != null) MQBUtils.Copy(_outbuffer.MQBData, _outbuffer_off, buf.MQBData, datum, count);
                _outbuffer_off += count;
                _outbuffer_fill -= count;
                filled += count;
                datum += count;
            }

            buf.SampleCount = filled;
            return filled;
        }

        public override bool CanRead
        {
            get { return _backing.CanRead; }
        }

        public override StreamFormat Format
        {
            get { return _format; }
        }

        public override long? DurationSamples
        {
            // Scaled by the rate multiplier, so a doubled output rate reports twice as many
            // samples as the backing stream.
            get { return _backing.DurationSamples == null ? null : _backing.DurationSamples * _srate_mult; }
        }

        public override string Description
        {
            get { return _backing.Description + " -> MQADecoderStream"; }
        }

        private long _accounting_samples;

        public override void DisposeImp()
        {
            // The native handle is freed before usage reporting, so a failure in reporting cannot
            // keep the handle alive.
            DSPCaps.Clear(8, 0, _caps);
            try
            {
                if (_accounting_samples > 0)
                {
                    // Whole seconds by integer division, for example 441000 samples at 44100 Hz
                    // gives 10; less than one second reports nothing.
                    long duration_seconds = _accounting_samples / _backing.Format.SampleRate;
                    if (duration_seconds > 0)
                    {
                        EventManager.Instance.Report(new Event()
                        {
                            Type = "metering.mqa.core_decoder_usage",
                            Properties = { { "duration_seconds", (PropertyValue)(double)duration_seconds } },
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Reporting failures are only logged, so disposal always completes.
                Eldelin.Debug.WriteWarning("while logging MQA playback: " + ex);
            }
        }
    }

    /// <summary>
    /// Wrappers for the native DSP entry point. Each wrapper draws a fresh random seed and passes
    /// it unchanged as the first argument. It XORs that seed with ServiceManager.DSPCapsToken to
    /// get a working state, then XORs each argument in order with successive states. Out values are
    /// XORed with the states that follow. The native side must therefore see the arguments in the
    /// same order.
    /// </summary>
    static class DSPCaps
    {
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern void zalsabex_dsp_caps(UInt64 s, int oper, int rtype,
            int casc,
            int bfirst, int blast, int csample, int esample);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern void zalsabex_dsp_caps(UInt64 s, int oper, int rtype,
            IntPtr casc);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zalsabex_dsp_caps(UInt64 s, int oper, int rtype);
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe void zalsabex_dsp_caps(UInt64 s, int oper, int rtype,
            IntPtr casc, int bits_out, int input_count,
            double* floatinput, byte* output, uint* divert, out int clipped
            );
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe IntPtr zalsabex_dsp_caps(UInt64 s, int oper, int rtype,
            int srate_in, int bits_in, int chan_in,
            int mqa_decode, int mqa_divert, int upsample_all, int passthrough);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe int zalsabex_dsp_caps(UInt64 s, int oper, int rtype,
            IntPtr casc, int input_count, byte* input,
            out byte* new_bitstream,
            out uint* divert,
            out int out_state,
            out int out_orfs,
            out IntPtr out_provenance);

        static object _lock = new object();
        /// <summary>
        /// Builds a 64-bit seed from two random draws, one shifted into the high 32 bits and one in
        /// the low bits.
        /// </summary>
        static internal UInt64 InitHashCode()
        {
            return ((UInt64)Eldelin.Utils.Random.Next() << 32) | (UInt64)Eldelin.Utils.Random.Next();
        }

        /// <summary>
        /// XORs the value with the current state and then advances the state with a shift-xor step,
        /// (s &gt;&gt; 13) ^ (s &lt;&lt; 17), so each call uses a different mask.
        /// </summary>
        static internal IntPtr GetHashCode(ref UInt64 s, IntPtr x)
        {
            Int64 y = (Int64)x;
            y ^= (Int64)s;
            s = s >> 13 ^ s << 17;
            return new IntPtr(y);
        }

        /// <summary>
        /// For int values only the low 32 bits of the state are applied.
        /// </summary>
        static internal int GetHashCode(ref UInt64 s, int x)
        {
            x ^= (int)s;
            s = s >> 13 ^ s << 17;
            return x;
        }

        static internal unsafe byte* GetHashCode(ref UInt64 s, byte* x)
        {
            ulong y = (ulong)x;
            y ^= s;
            s = s >> 13 ^ s << 17;
            return (byte*)y;
        }

        static internal unsafe double* GetHashCode(ref UInt64 s, double* x)
        {
            ulong y = (ulong)x;
            y ^= s;
            s = s >> 13 ^ s << 17;
            return (double*)y;
        }

        static internal unsafe uint* GetHashCode(ref UInt64 s, uint* x)
        {
            ulong y = (ulong)x;
            y ^= s;
            s = s >> 13 ^ s << 17;
            return (uint*)y;
        }

        static internal unsafe int* GetHashCode(ref UInt64 s, int* x)
        {
            ulong y = (ulong)x;
            y ^= s;
            s = s >> 13 ^ s << 17;
            return (int*)y;
        }

        internal static void Push(int oper, int rtype,
            int casc,
            int bfirst, int blast, int csample, int esample)
        {
            UInt64 s_orig = InitHashCode();
            UInt64 s = s_orig;
            s ^= Zalsabex.Media.ServiceManager.DSPCapsToken;
            oper = GetHashCode(ref s, oper);
            rtype = GetHashCode(ref s, rtype);
            casc = GetHashCode(ref s, casc);
            bfirst = GetHashCode(ref s, bfirst);
            blast = GetHashCode(ref s, blast);
            csample = GetHashCode(ref s, csample);
            esample = GetHashCode(ref s, esample);
            zalsabex_dsp_caps(s_orig, oper, rtype, casc, bfirst, blast, csample, esample);
        }

        internal static void Clear(int oper, int rtype,
            IntPtr casc)
        {
            UInt64 s_orig = InitHashCode();
            UInt64 s = s_orig;
            s ^= Zalsabex.Media.ServiceManager.DSPCapsToken;
            oper = GetHashCode(ref s, oper);
            rtype = GetHashCode(ref s, rtype);
            casc = GetHashCode(ref s, casc);
            zalsabex_dsp_caps(s_orig, oper, rtype, casc);
        }

        internal static IntPtr Init(int oper, int rtype)
        {
            UInt64 s_orig = InitHashCode();
            UInt64 s = s_orig;
            s ^= Zalsabex.Media.ServiceManager.DSPCapsToken;
            oper = GetHashCode(ref s, oper);
            rtype = GetHashCode(ref s, rtype);
            return zalsabex_dsp_caps(s_orig, oper, rtype);
        }

        internal static unsafe void Check(int oper, int rtype,
            IntPtr casc, int bits_out, int input_count,
            double* floatinput, byte* output, uint* divert, out int clipped
            )
        {
            UInt64 s_orig = InitHashCode();
            UInt64 s = s_orig;
            s ^= Zalsabex.Media.ServiceManager.DSPCapsToken;
            oper = GetHashCode(ref s, oper);
            rtype = GetHashCode(ref s, rtype);
            casc = GetHashCode(ref s, casc);
            bits_out = GetHashCode(ref s, bits_out);
            input_count = GetHashCode(ref s, input_count);
            floatinput = GetHashCode(ref s, floatinput);
            output = GetHashCode(ref s, output);
            divert = GetHashCode(ref s, divert);
            zalsabex_dsp_caps(s_orig, oper, rtype, casc, bits_out, input_count, floatinput, output, divert, out clipped);
            // The clipped count returned by the native call is unmixed with the next state in the
            // sequence before the caller sees it.
            clipped = GetHashCode(ref s, clipped);
        }

        internal static IntPtr Init(int oper, int rtype,
            int srate_in, int bits_in, int chan_in,
            int mqa_decode, int mqa_divert, int upsample_all, int passthrough)
        {
            UInt64 s_orig = InitHashCode();
            UInt64 s = s_orig;
            s ^= Zalsabex.Media.ServiceManager.DSPCapsToken;
            oper = GetHashCode(ref s, oper);
            rtype = GetHashCode(ref s, rtype);
            srate_in = GetHashCode(ref s, srate_in);
            bits_in = GetHashCode(ref s, bits_in);
            chan_in = GetHashCode(ref s, chan_in);
            mqa_decode = GetHashCode(ref s, mqa_decode);
            mqa_divert = GetHashCode(ref s, mqa_divert);
            upsample_all = GetHashCode(ref s, upsample_all);
            passthrough = GetHashCode(ref s, passthrough);
            return zalsabex_dsp_caps(s_orig, oper, rtype, srate_in, bits_in, chan_in, mqa_decode, mqa_divert, upsample_all, passthrough);
        }

        internal static unsafe int Check(int oper, int rtype,
            IntPtr casc, int input_count, byte* input,
            out byte* new_bitstream,
            out uint* divert,
            out int out_state,
            out int out_orfs,
            out IntPtr out_provenance)
        {
            UInt64 s_orig = InitHashCode();
            UInt64 s = s_orig;
            s ^= Zalsabex.Media.ServiceManager.DSPCapsToken;
            oper = GetHashCode(ref s, oper);
            rtype = GetHashCode(ref s, rtype);
            casc = GetHashCode(ref s, casc);
            input_count = GetHashCode(ref s, input_count);
            input = GetHashCode(ref s, input);
            // The return value is not masked, but all five out values are unmixed in the order
            // listed, after the masks used for the inputs.
            var retVal = zalsabex_dsp_caps(s_orig, oper, rtype, casc, input_count, input, out new_bitstream, out divert, out out_state, out out_orfs, out out_provenance);
            new_bitstream = GetHashCode(ref s, new_bitstream);
            divert = GetHashCode(ref s, divert);
            out_state = GetHashCode(ref s, out_state);
            out_orfs = GetHashCode(ref s, out_orfs);
            out_provenance = GetHashCode(ref s, out_provenance);
            return retVal;
        }
    }
}
