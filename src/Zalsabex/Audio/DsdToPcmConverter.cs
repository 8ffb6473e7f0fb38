/*
 * Converts DSD audio to PCM through a native converter that is created with a sample rate, channel
 * count, filter choice and gain. Each DSD frame is one byte per channel, and the DSD-to-PCM rate
 * ratio divided by 8 gives the number of DSD frames per PCM frame. Convert fills a reused double
 * scratch buffer and turns each value into an integer with TruncateAndDither24, while
 * ConvertFloat64 writes doubles straight into the caller's array. Both check frame counts and
 * array lengths, then call native code under a lock that Dispose also takes.
 */
using System;
using System.Runtime.InteropServices;
using Base;
using Zalsabex.Audio;

namespace Zalsabex.Audio {
    public class DsdToPcmConverter : IDisposable
    {
        // DSD to PCM filter configuration options
        public static string FilterSetting = "lowpass_30khz";
        /// <summary>
        /// These static defaults apply when the constructor gets null for filter or gain, so
        /// changing them affects converters created afterwards.
        /// </summary>
        public static DsdToPcmAlgorithm AlgorithmSetting = DsdToPcmAlgorithm.MultistageInteger;
        public static double GainSetting = 6.0;

        const string DLL = "roonmedia";
        const int ZALSABEX_DSD2PCM_FILTER_NONE = 0;
        const int ZALSABEX_DSD2PCM_FILTER_24k = 1;
        const int ZALSABEX_DSD2PCM_FILTER_30k = 2;
        const int ZALSABEX_DSD2PCM_FILTER_50k = 3;

        [DllImport(DLL, EntryPoint = "zalsabex_dsd2pcm_convert", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void zalsabex_dsd2pcm_convert(IntPtr self, byte *dsd_data, double *pcm_data, int dsd_samples);

        [DllImport(DLL, EntryPoint = "zalsabex_dsd2pcm_create", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr zalsabex_dsd2pcm_create(int sample_rate, int channels, int filter, double gain);

        [DllImport(DLL, EntryPoint = "zalsabex_dsd2pcm_destroy", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalsabex_dsd2pcm_destroy(IntPtr self);

        readonly int _decimation;
        readonly int _channels;
        IntPtr _imp;
        double[] _dbuf;

        readonly object _lock = new object();

        //dsd_rate is a multiple of 44.1khz
        //allowed rates now are 2.8, 5.6, 11.2, 22.4MHz
        public DsdToPcmConverter(int channels, int dsd_rate, int pcm_rate, string filter_setting=null, double? gain_setting=null)
        {
            string filter_option = filter_setting ?? FilterSetting;
            double gain = gain_setting ?? GainSetting;
            
            Log.WriteTrace("[audio/dsd2pcm] converting DSD{0} to {1}hz PCM", dsd_rate / 44100, pcm_rate);

            _channels = channels;
            // Integer division: 2822400 Hz DSD to 352800 Hz PCM gives 8, and 5644800 to 176400
            // gives 32.
            _decimation = dsd_rate / pcm_rate;
            
            // Parse filter option
            int filter;
            // An unrecognised filter string falls back to the 30 kHz setting, the same as the
            // default.
            switch (filter_option)
            {
                case "lowpass_30khz":
                    filter = ZALSABEX_DSD2PCM_FILTER_30k;
                    Log.WriteDebug("[audio/dsd2pcm] using 30khz lowpass filter and {0}db gain", gain);
                    break;
                case "lowpass_24khz":
                    filter = ZALSABEX_DSD2PCM_FILTER_24k;
                    Log.WriteDebug("[audio/dsd2pcm] using 24khz lowpass filter and {0}db gain", gain);
                    break;
                case "lowpass_50khz":
                    filter = ZALSABEX_DSD2PCM_FILTER_50k;
                    Log.WriteDebug("[audio/dsd2pcm] using 50khz lowpass filter and {0}db gain", gain);
                    break;
                case "none":
                    filter = ZALSABEX_DSD2PCM_FILTER_NONE;
                    Log.WriteDebug("[audio/dsd2pcm] using no lowpass filter and {0}db gain", gain);
                    break;
                default:
                    filter = ZALSABEX_DSD2PCM_FILTER_30k;
                    Log.WriteDebug("[audio/dsd2pcm] using 30khz lowpass filter and {0}db gain", gain);
                    break;
            }
            
            _imp = zalsabex_dsd2pcm_create(dsd_rate, channels, filter, gain);
            
            if (_imp == IntPtr.Zero)
                throw new Exception("zalsabex_dsd2pcm_create failed!");
        }

        // Integer-based conversion
        public void Convert(byte[] dsd_samples, int dsd_framecount,
                            int[] pcm_samples, int pcm_framecount)
        {
            // Frame counts must match after integer division: with decimation 32, 4096 DSD frames
            // need 1024 PCM frames, and 4097 DSD frames also give 1024.
            if (GetPcmFrameCount(dsd_framecount) != pcm_framecount)
                throw new ArgumentException(String.Format("dsd framecount {0} doesn't match pcm framecount {1} with decimation {2}",
                                                          dsd_framecount, pcm_framecount, _decimation));
            if (dsd_samples.Length < dsd_framecount * _channels)
                throw new ArgumentException(String.Format("dsd_samples is {0} bytes long. Must be at least {1} to extract {2} frames * {3} channels",
                                                          dsd_samples.Length, dsd_framecount * _channels, dsd_framecount, _channels));
            if (pcm_samples.Length < pcm_framecount * _channels)
                throw new ArgumentException(String.Format("pcm_samples is {0} bytes long. Must be at least {1} to extract {2} frames * {3} channels",
                                                          pcm_samples.Length, pcm_framecount * _channels, pcm_framecount, _channels));

            var dsp = new DspHelper(24, _channels);

            //_lock protects _imp from being destroyed during the call itself
            lock (_lock) {
                if (_imp == IntPtr.Zero)
                    throw new ObjectDisposedException("DsdToPcmConverter");
                // _dbuf is a scratch buffer kept across calls and passed by ref to EnsureDspBuf
                // for pcm_framecount frames before native code fills it; the lock keeps concurrent
                // calls from sharing it.
                dsp.EnsureDspBuf(ref _dbuf, pcm_framecount);

                unsafe {
                    fixed (byte *dsd_ptr = dsd_samples)
                    fixed (double *pcm_ptr = _dbuf) {
                        zalsabex_dsd2pcm_convert(_imp, dsd_ptr, pcm_ptr, dsd_framecount);
                    }
                }
                
                // Convert double output to 24-bit integer
                for (int i = 0; i < pcm_framecount * _channels; i++)
                {
                    // Only the first pcm_framecount times channels values are converted and
                    // written.
                    pcm_samples[i] = dsp.TruncateAndDither24(_dbuf[i]);
                }
            }
        }

        // Native float64 conversion - no allocations, direct buffer access
        public void ConvertFloat64(byte[] dsd_samples, int dsd_framecount,
                                  double[] pcm_samples, int pcm_framecount)
        {
            if (GetPcmFrameCount(dsd_framecount) != pcm_framecount)
                throw new ArgumentException(String.Format("dsd framecount {0} doesn't match pcm framecount {1} with decimation {2}",
                                                          dsd_framecount, pcm_framecount, _decimation));
            if (dsd_samples.Length < dsd_framecount * _channels)
                throw new ArgumentException(String.Format("dsd_samples is {0} bytes long. Must be at least {1} to extract {2} frames * {3} channels",
                                                          dsd_samples.Length, dsd_framecount * _channels, dsd_framecount, _channels));
            if (pcm_samples.Length < pcm_framecount * _channels)
                throw new ArgumentException(String.Format("pcm_samples is {0} bytes long. Must be at least {1} to extract {2} frames * {3} channels",
                                                          pcm_samples.Length, pcm_framecount * _channels, pcm_framecount, _channels));

            //_lock protects _imp from being destroyed during the call itself
            lock (_lock) {
                if (_imp == IntPtr.Zero)
                    throw new ObjectDisposedException("DsdToPcmConverter");

                unsafe {
                    fixed (byte *dsd_ptr = dsd_samples)
                    fixed (double *pcm_ptr = pcm_samples) {
                        zalsabex_dsd2pcm_convert(_imp, dsd_ptr, pcm_ptr, dsd_framecount);
                    }
                }
            }
        }

        /// <summary>
        /// With decimation 32, one PCM frame corresponds to 32/8 = 4 DSD byte-frames.
        /// </summary>
        public int GetDsdFrameCount(int pcm_framecount)
        {
            return pcm_framecount * (_decimation / 8);
        }

        public int GetPcmFrameCount(int dsd_framecount)
        {
            return dsd_framecount / (_decimation / 8);
        }
        
        public int Decimation => _decimation;

        /// <summary>
        /// A second call finds _imp zero and does nothing; conversions after disposal throw
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            lock (_lock) {
                if (_imp != IntPtr.Zero)
                    zalsabex_dsd2pcm_destroy(_imp);
                _imp = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Only the four listed DSD rates are accepted, each mapped to one eighth of itself, so
        /// 2822400 gives 352800; any other rate throws ArgumentException.
        /// </summary>
        public static int GetPcmSampleRate(int dsd_rate)
        {
            switch (dsd_rate)
            {
                case 1 * 2822400: return dsd_rate / 8;
                case 2 * 2822400: return dsd_rate / 8;
                case 4 * 2822400: return dsd_rate / 8;
                case 8 * 2822400: return dsd_rate / 8;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
