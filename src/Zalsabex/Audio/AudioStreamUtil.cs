/*
 * Collects static helpers shared by the audio streams. They unpack interleaved integer or DSD
 * samples into doubles through a native routine, size byte and double buffers for a sample count,
 * and convert between decibel and linear gain. They also validate a StreamFormat, wrap a stream so
 * it yields 64-bit float samples, label and convert sample rates, and read filter coefficients
 * from a text file. Counts named nsamples are per channel. DSD is recognized by BitsPerSample == 1
 * and is handled in blocks of 8 samples, one byte per channel.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

namespace Zalsabex.Audio {
    public static class AudioStreamUtil
    {
        /// <summary>
        /// Pins both arrays for the native unpacker; in_off counts bytes and out_off counts
        /// doubles, because each is added to a pointer of that type. For DSD the count must be a
        /// multiple of 8: 4096 passes, while 4100 throws before any native call.
        /// </summary>
        public static unsafe void UnpackToDouble(StreamFormat format, byte[] in_buf, int in_off, double[] out_buf, int out_off, int nsamples)
        {
            fixed (double* out_bufp = out_buf) {
                fixed(byte* in_bufp = in_buf) {
                    double* p = out_bufp + out_off;
                    byte* inp = in_bufp + in_off;
                    if (format.BitsPerSample == 1 && nsamples % 8 != 0) {
                        throw new InvalidOperationException("DSD must be processed in multiples of 8 samples");
                    }
                    AudioStreamNative.zalsabex_dsp_unpack_to_double(inp, p, format.BitsPerSample, format.Channels, nsamples);
                }
            }
        }
        
        /// <summary>
        /// Interleaved doubles needed, e.g. 1024 samples of stereo need 2048.
        /// </summary>
        public static int ComputeFloatBufferSize(this StreamFormat format, int nsamples)
        {
            return nsamples * format.Channels;
        }

        /// <summary>
        /// Computes 10^(dB/20): -6 dB gives about 0.501, and 0 dB gives exactly 1.
        /// </summary>
        public static double DbGainToLinearGain(double gain)
        {
            return Math.Pow(10, gain / 20.0);
        }
        
        /// <summary>
        /// Inverse of DbGainToLinearGain: 0.5 gives about -6.02 dB. Following Math.Log10, a gain of
        /// 0 yields negative infinity and a negative gain yields NaN.
        /// </summary>
        public static double LinearGainToDbGain(double gain)
        {
            return Math.Log10(gain) * 20.0;
        }
        
        /// <summary>
        /// DSD packs 8 samples per byte per channel, so 2 channels × 4096 samples take 1024 bytes,
        /// and counts not divisible by 8 throw. PCM multiplies BytesPerFrame by the count.
        /// </summary>
        public static int ComputeByteBufferSize(this StreamFormat format, int nsamples)
        {
            if (format.BitsPerSample == 1) {
                if (nsamples % 8 != 0) {
                    throw new InvalidOperationException("DSD must be processed in multiples of 8 samples");
                }
                return format.Channels * nsamples / 8;
            } else {
                return format.BytesPerFrame*nsamples;
            }
        }
        
        /// <summary>
        /// Returns the format unchanged so the call can be chained. Float formats must be 64-bit,
        /// DSD rates must lie between 2822400 and 22579200 inclusive, and channels must be 1 to 32.
        /// </summary>
        public static StreamFormat Check(this StreamFormat format)
        {
            if (format.IsFloat && format.BitsPerSample != 64) {
                throw new System.ArgumentException("Invalid StreamFormat: float streams must be 64bit");
            }
            if (format.BitsPerSample == 1) {
                if (format.SampleRate < 2822400) {
                    throw new System.InvalidOperationException($"DSD formats must have at least a DSD64 samplerate");
                }
                if (format.SampleRate > 22579200) {
                    throw new System.InvalidOperationException($"DSD formats must have at most a DSD256 samplerate");
                }
            }
            if (format.Channels < 1 || format.Channels > 32) {
                throw new System.InvalidOperationException("Channel count must be 1 <= Channels <= 32)");
            }
            return format;
        }

        /// <summary>
        /// Validates first. A float stream is returned as the same instance; anything else is
        /// wrapped in the DSD or PCM converter, so callers can apply this unconditionally.
        /// </summary>
        public static AudioStream ToFloatStream(this AudioStream stream)
        {
            Check(stream.Format);
            if (stream.Format.IsFloat) {
                return stream;
            } else if (stream.Format.BitsPerSample == 1) {
                return new DSDToFloatStream(stream.Env, stream);
            } else {
                return new PCMToFloatStream(stream.Env, stream);
            }
        }

        /// <summary>
        /// Rates not listed are printed in kHz with one decimal, e.g. 64000 becomes "64.0kHz",
        /// using the current culture's decimal separator.
        /// </summary>
        public static string SampleRateToString(int samplerate)
        {
            string nsamplerate;
            switch (samplerate) {
                case 8000:
                    nsamplerate = "8kHz";
                    break;
                case 11025:
                    nsamplerate = "11kHz";
                    break;
                case 12000:
                    nsamplerate = "12kHz";
                    break;
                case 16000:
                    nsamplerate = "16kHz";
                    break;
                case 22050:
                    nsamplerate = "22kHz";
                    break;
                case 24000:
                    nsamplerate = "24kHz";
                    break;
                case 32000:
                    nsamplerate = "32kHz";
                    break;
                case 44100:
                    nsamplerate = "44.1kHz";
                    break;
                case 48000:
                    nsamplerate = "48kHz";
                    break;
                case 88200:
                    nsamplerate = "88.2kHz";
                    break;
                case 96000:
                    nsamplerate = "96kHz";
                    break;
                case 176400:
                    nsamplerate = "176.4kHz";
                    break;
                case 192000:
                    nsamplerate = "192kHz";
                    break;
                case 352800:
                    nsamplerate = "352.8kHz";
                    break;
                case 384000:
                    nsamplerate = "384kHz";
                    break;
                case 705600:
                    nsamplerate = "705.6kHz";
                    break;
                case 768000:
                    nsamplerate = "768kHz";
                    break;
                case 2822400:
                    nsamplerate = "DSD64";
                    break;
                case 5644800:
                    nsamplerate = "DSD128";
                    break;
                case 11289600:
                    nsamplerate = "DSD256";
                    break;
                case 3072000:
                    nsamplerate = "DSD64x48";
                    break;
                case 6144000:
                    nsamplerate = "DSD128x48";
                    break;
                case 12288000:
                    nsamplerate = "DSD256x48";
                    break;
                default:
                    nsamplerate = string.Format("{0:0.0}kHz", samplerate / 1000.0);
                    break;
            }
            return nsamplerate;
        }

        /// <summary>
        /// Tries 44100 first, so a rate divisible by both, such as 7056000, counts as 44.1k; rates
        /// in neither family throw.
        /// </summary>
        public static int SampleRateFamily(int r)
        {
            if ((r % 44100) == 0) {
                return 44100;
            }
            if ((r % 48000) == 0) {
                return 48000;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Scales by 480/441 or 441/480, e.g. 88200 → 96000 and 96000 → 88200. The multiply is done
        /// in long so large rates cannot overflow before the divide.
        /// </summary>
        public static int ToOtherSampleRateFamily(int r)
        {
            if ((r % 44100) == 0) {
                return (int)(r * 480L / 441L);
            }
            if ((r % 48000) == 0) {
                return (int)(r * 441L / 480L);
            }
            throw new InvalidOperationException();
        }
        /// <summary>
        /// Lines are trimmed, and blank lines or lines starting with '%' are skipped. A line with
        /// ':' starts a section named by the text before the colon. Only lines in the "Numerator"
        /// section are parsed, as invariant-culture numbers with exponents allowed.
        /// </summary>
        public static double[] LoadCoefs(string file)
        {
            // Stays null until the first header, so values before it are ignored.
            string section = null;

            var coefs = new List<double>();
            using (var sr = new StreamReader(file)) {
                while (true) {
                    var line = sr.ReadLine();
                    if (line == null) {
                        break;
                    }
                    line = line.Trim();
                    if (line.StartsWith('%')) {
                        continue;
                    }
                    if (line == "") {
                        continue;
                    }
                    var p = line.IndexOf(':');
                    if (p != -1) {
                        section = line.Substring(0, p);
                    } else if (section == "Numerator") {
                        // Unparsable lines are dropped without failing the load.
                        if (double.TryParse(line, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out double d)) {
                            coefs.Add(d);
                        }
                    }
                }
            }

            // A file with no usable values throws instead of returning an empty array.
            if (coefs.Count == 0) {
                throw new InvalidOperationException("coefs cant be empty");
            }

            Base.Log.WriteInfo("Loaded {0} coefs from {1}", coefs.Count, file);
            
            return coefs.ToArray();
        }
    }
}
