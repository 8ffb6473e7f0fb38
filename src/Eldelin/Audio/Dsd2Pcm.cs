/*
 * Converts DSD byte streams to PCM through a native converter reached by P/Invoke. The constructor
 * turns a filter name and a gain, falling back to the static settings, into a native handle.
 * Convert and ConvertFloat64 check frame counts and buffer sizes, then run the native conversion
 * under a lock. Dispose takes the same lock, so the handle cannot be destroyed during a
 * conversion. Convert goes through a reused double buffer and dithers to 24-bit ints, while
 * ConvertFloat64 writes doubles straight into the caller's array. A small abstract message base
 * carrying a nanosecond position sits alongside.
 */
using System;
using System.Runtime.InteropServices;

// This class assumes the default ordering of samples within a DSD packet:
// For a stereo signal, the first byte in the DSD ByteStream contains LFT data:
//     bit 7 = sample[0] (first in time)... bit 0 = sample[7] (last in time)
// The 2nd byte in the DSD ByteStream contains RGHT data:
//     bit 7 = sample[0] (first in time) ... bit 0 = sample[7] (last in time)
// Followed by 1st byte of left, 2nd byte of left. 1st byte of right, 2nd byte of right, etc.
//
// The byte layout in the returned block of pcm data groups left and right together.
namespace Eldelin.Audio
{
    public class DsdToPcmConverter : IDisposable
    {
        private readonly object _lock;
        private readonly int    _channels;
        private readonly int    _decimation; // DSD rate / PCM rate

        /// <summary>
        /// Native handle. It is IntPtr.Zero once disposed, which the conversion methods check under
        /// _lock.
        /// </summary>
        private IntPtr _imp;
        /// <summary>
        /// Scratch output for Convert. EnsureDspBuf grows it, it is reused across calls, and it is
        /// only touched under _lock.
        /// </summary>
        private double[] _dbuf;

        private const string DLL = "roonmedia";

        /// <summary>
        /// FilterSetting and GainSetting are process-wide defaults, read only when the constructor
        /// gets null for the matching argument. Changing them affects converters built afterwards.
        /// </summary>
        public static string FilterSetting = "lowpass_30khz";
        public static DsdToPcmAlgorithm AlgorithmSetting = DsdToPcmAlgorithm.MultistageInteger;
        public static double GainSetting = +6.0;

        private const int ZALSABEX_DSD2PCM_FILTER_NONE = 0;
        private const int ZALSABEX_DSD2PCM_FILTER_24k = 1;
        private const int ZALSABEX_DSD2PCM_FILTER_30k = 2;
        private const int ZALSABEX_DSD2PCM_FILTER_50k = 3;

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void zalsabex_dsd2pcm_convert(IntPtr self, byte* dsd_data, double* pcm_data, int dsd_samples);
        
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zalsabex_dsd2pcm_create(int sample_rate, int channels, int filter, double gain);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        private static extern void zalsabex_dsd2pcm_destroy(IntPtr self);

        /// <summary>
        /// Accepts four DSD rates and returns an eighth of each, e.g. 2822400 gives 352800. Any
        /// other rate throws ArgumentException.
        /// </summary>
        public static int GetPcmSampleRate(int dsd_rate)
        {
            switch(dsd_rate)
            {
            case 2822400:
            case 5644800:
            case 11289600:
            case 22579200:
                return dsd_rate / 8;
            default:
                throw new ArgumentException();
            }
        }

        public DsdToPcmConverter(int channels, int dsd_rate, int pcm_rate, string filter_setting = null, double? gain_setting = null)
        {
            _lock = new object();

            var gain = gain_setting ?? GainSetting;
            filter_setting = filter_setting ?? FilterSetting;

            Debug.WriteTrace("[audio/dsd2pcm] converting DSD{0} to {1}hz PCM", (dsd_rate / 44100), pcm_rate);

            _channels = channels;
            // Integer ratio of DSD rate to PCM rate, e.g. 2822400 / 176400 = 16. The frame-count
            // helpers divide it by 8 again.
            _decimation = dsd_rate / pcm_rate;

            int filter;
            // An unrecognised name falls back to the 30 kHz filter, the same as the default
            // setting.
            switch(filter_setting)
            {
            case "lowpass_30khz":
                filter = ZALSABEX_DSD2PCM_FILTER_30k;
                Debug.WriteDebug("[audio/dsd2pcm] using 30khz lowpass filter and {0}db gain", gain);
                break;
            case "lowpass_24khz":
                filter = ZALSABEX_DSD2PCM_FILTER_24k;
                Debug.WriteDebug("[audio/dsd2pcm] using 24khz lowpass filter and {0}db gain", gain);
                break;
            case "lowpass_50khz":
                filter = ZALSABEX_DSD2PCM_FILTER_50k;
                Debug.WriteDebug("[audio/dsd2pcm] using 50khz lowpass filter and {0}db gain", gain);
                break;
            case "none":
                filter = ZALSABEX_DSD2PCM_FILTER_NONE;
                Debug.WriteDebug("[audio/dsd2pcm] using no lowpass filter and {0}db gain", gain);
                break;
            default:
                filter = ZALSABEX_DSD2PCM_FILTER_30k;
                Debug.WriteDebug("[audio/dsd2pcm] using 30khz lowpass filter and {0}db gain", gain);
                break;
            }

            _imp = zalsabex_dsd2pcm_create(dsd_rate, channels, filter, gain);
            // A zero handle means native creation failed. Throwing here means no object exists to
            // dispose.
            if (_imp == IntPtr.Zero)
            {
                throw new Exception("zalsabex_dsd2pcm_create failed!");
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Repeat calls return here, so Dispose may be called more than once.
                if (_imp == IntPtr.Zero)
                {
                    return;
                }
                try
                {
                    zalsabex_dsd2pcm_destroy(_imp);
                }
                finally
                {
                    // The handle is cleared in finally so it is marked gone even if the native
                    // destroy throws, and it is never destroyed twice.
                    _imp = IntPtr.Zero;
                }
            }
        }

        public int Decimation { get { return _decimation; } }

        public int GetDsdFrameCount(int pcm_framecount)
        {
            // Each DSD byte carries 8 one-bit samples per channel, so one PCM frame needs
            // decimation/8 DSD bytes per channel; decimation 16 gives 2.
            return pcm_framecount * (_decimation / 8);
        }

        public int GetPcmFrameCount(int dsd_framecount)
        {
            // Inverse of GetDsdFrameCount with integer truncation. A decimation below 8 makes the
            // divisor 0, and the call throws DivideByZeroException.
            return dsd_framecount / (_decimation / 8);
        }

        public unsafe void Convert(byte[] dsd_samples, int dsd_framecount, int[] pcm_samples, int pcm_framecount)
        {
            // The counts must match exactly after truncation. For example, decimation 16 with 1024
            // DSD frames needs exactly 512 PCM frames.
            if (GetPcmFrameCount(dsd_framecount) != pcm_framecount)
            {
                throw new ArgumentException(string.Format("dsd framecount {0} doesn't match pcm framecount {1} with decimation {2}", dsd_framecount, pcm_framecount, _decimation));
            }
            // A DSD frame is one byte per channel, interleaved as described above.
            if (dsd_samples.Length < (dsd_framecount * _channels))
            {
                throw new ArgumentException(string.Format("dsd_samples is {0} bytes long. Must be at least {1} to extract {2} frames * {3} channels", dsd_samples.Length, dsd_framecount * _channels, dsd_framecount, _channels));
            }
            if (pcm_samples.Length < (pcm_framecount * _channels))
            {
                throw new ArgumentException(string.Format("pcm_samples is {0} bytes long. Must be at least {1} to extract {2} frames * {3} channels", pcm_samples.Length, pcm_framecount * _channels, pcm_framecount, _channels));
            }

            // A new helper per call starts the dither generator from its seed each time. The 24
            // bits per sample fit the 24-bit truncation below.
            var dsp = new DspHelper(24, _channels);

            lock (_lock)
            {
                if (_imp == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("DsdToPcmConverter");
                }
                // Sized to pcm_framecount * channels doubles, the interleaved block that the
                // native call fills.
                dsp.EnsureDspBuf(ref _dbuf, pcm_framecount);

                fixed (byte* dsdPtr = dsd_samples)
                fixed (double* dbufaddr = _dbuf)
                {
                    zalsabex_dsd2pcm_convert(_imp, dsdPtr, dbufaddr, dsd_framecount);
                }

                for (int i = 0; i < (pcm_framecount * _channels); ++i)
                {
                    // Each double becomes a dithered 24-bit value held in the top three bytes of
                    // the int. Full scale is ±1.0, and larger magnitudes saturate.
                    pcm_samples[i] = dsp.TruncateAndDither24(_dbuf[i]);
                }
            }
        }

        public unsafe void ConvertFloat64(byte[] dsd_samples, int dsd_framecount, double[] pcm_samples, int pcm_framecount)
        {
            if (GetPcmFrameCount(dsd_framecount) != pcm_framecount)
            {
                throw new ArgumentException(string.Format("dsd framecount {0} doesn't match pcm framecount {1} with decimation {2}", dsd_framecount, pcm_framecount, _decimation));
            }
            if (dsd_samples.Length < (dsd_framecount * _channels))
            {
                throw new ArgumentException(string.Format("dsd_samples is {0} bytes long. Must be at least {1} to extract {2} frames * {3} channels", dsd_samples.Length, dsd_framecount * _channels, dsd_framecount, _channels));
            }
            if (pcm_samples.Length < (pcm_framecount * _channels))
            {
                throw new ArgumentException(string.Format("pcm_samples is {0} bytes long. Must be at least {1} to extract {2} frames * {3} channels", pcm_samples.Length, pcm_framecount * _channels, pcm_framecount, _channels));
            }

            lock (_lock)
            {
                if (_imp == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("DsdToPcmConverter");
                }

                fixed (byte* dsdPtr = dsd_samples)
                fixed (double* outputPtr = pcm_samples)
                {
                    // No dither or truncation here. pcm_samples receives the native doubles
                    // directly, so it must hold pcm_framecount * channels values.
                    zalsabex_dsd2pcm_convert(_imp, dsdPtr, outputPtr, dsd_framecount);
                }
            }
        }
    }


    /// <summary>
    /// Base for messages carried with an audio stream. Each carries a settable position in
    /// nanoseconds, and subclasses supply Clone.
    /// </summary>
    public abstract class AudioStreamMessage
    {
        public long PositionNs { get; set; }
        public abstract AudioStreamMessage Clone();
        protected AudioStreamMessage(long position_ns)
        {
            PositionNs = position_ns;
        }
    }
}
