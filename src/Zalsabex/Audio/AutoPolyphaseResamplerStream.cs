/*
 * Builds a chain of PolyphaseResamplerStream stages that converts a stream from its sample rate to
 * a requested rate, and exposes the last stage through ProxyStream. Each stage uses a fixed-ratio
 * filter, looked up by name in the Zalsabex.Audio.resource file and cached in memory.
 * BuildResampler first raises rates below 44100, handles a few direct cross-family ratios, and
 * otherwise breaks the job into power-of-two steps within one rate family plus a closing 160_147x
 * stage. It throws if the stages do not land exactly on the target. The filter type picks minimum
 * or linear phase and the filter variant.
 */
using Base;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalsabex.Audio
{
    public class AutoPolyphaseResamplerStream : ProxyStream
    {
        /// <summary>
        /// Normalizes the filter type and returns the name used both for the stage and for the
        /// cache key. "linear_phase" and "minimum_phase" become their "_precise" variants, so
        /// GetName("2x", "minimum_phase") gives "2x_minimum_phase_precise". Any type outside the
        /// six accepted variants throws ArgumentException.
        /// </summary>
        static string GetName(string mult, string filter_type) {
            switch(filter_type) {
                case "linear_phase":
                    filter_type = "linear_phase_precise";
                    break;

                case "minimum_phase":
                    filter_type = "minimum_phase_precise";
                    break;
            }

            switch (filter_type) {
                case "linear_phase_precise":
                case "minimum_phase_smooth":
                case "minimum_phase_precise":
                case "linear_phase_smooth":
                case "linear_phase_2s":
                case "minimum_phase_2s":
                    return mult + "_" + filter_type;
            }
            throw new ArgumentException("invalid filter");
        }

        /// <summary>
        /// Filters keyed by full resource name, shared by all instances; every access locks the
        /// dictionary itself.
        /// </summary>
        static Dictionary<string, double[]> _cached_filters = new Dictionary<string, double[]>();

        /// <summary>
        /// Returns the coefficients for the named stage, either from the cache or from the first
        /// resource file found on the search paths. The file starts with an integer entry count
        /// followed by name and offset pairs. The matching entry's offset points at an integer
        /// length followed by that many doubles. Throws InvalidOperationException when the file or
        /// the entry is missing.
        /// </summary>
        static double[] GetFilter(string mult, string filter_type) {
            string key = "polyphase_" + GetName(mult, filter_type);

            // The lock covers only cache access, not the file read, so two threads may load the
            // same filter and the later store replaces the earlier one.
            lock(_cached_filters) {
                if (_cached_filters.TryGetValue(key, out var rv)) {
                    return rv;
                }
            }

            string? filepath = null;
            foreach (string path in AppEnvironment.ResourceSearchPaths) {
                filepath = Path.Combine(path, "Zalsabex.Audio.resource");
                if (File.Exists(filepath))
                    break;
                // Reset so that filepath ends up null when no search path contains the file.
                filepath = null;
            }

            if (filepath == null) {
                throw new InvalidOperationException("Zalsabex.Audio.resource not found");
            }

            using (var str = new BufferedStream(new ResourceStream(
                File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
            ))) {
                int num = BinaryHelper.ReadInteger(str);
                for (int i=0; i<num; i++) {
                    string name = BinaryHelper.ReadString(str);
                    int ofs = BinaryHelper.ReadInteger(str);
                    if (key == name) {
                        // The offset is applied as an absolute stream position, so the index scan
                        // ends here and the method returns after reading the coefficients.
                        str.Position = ofs;

                        int n = BinaryHelper.ReadInteger(str);
                        double[] f = new double[n];
                        for (int j=0; j<n; j++) {
                            f[j] = BinaryHelper.ReadDouble(str);
                        }
                        lock(_cached_filters) {
                            _cached_filters[key] = f;
                        }
                        return f;
                    }
                }
            }

            throw new InvalidOperationException("filter not found: " + filter_type);
        }

        /// <summary>
        /// True for any "minimum_phase_" variant and for the bare "minimum_phase"; every other type
        /// is treated as linear phase.
        /// </summary>
        static bool IsMinimumPhase(string filter_type) {
            return filter_type.StartsWith("minimum_phase_", StringComparison.Ordinal) || filter_type == "minimum_phase";
        }

        /// <summary>
        /// Wraps backing in successive resampler stages until its rate equals target_rate, and
        /// returns backing itself when the rates already match. Each stage's output rate is the
        /// input to the next check, so the order of the blocks below matters.
        /// </summary>
        static AudioStream BuildResampler(AudioEnv env, AudioStream backing, int target_rate, string filter_type = "minimum_phase")
        {
            if (backing.Format.SampleRate == target_rate) {
                return backing;
            }
            int origrate = backing.Format.SampleRate;
            bool minimum_phase = IsMinimumPhase(filter_type);
            // The "_2s" variant in the chosen phase is used for the later high-rate stages; for
            // example, "minimum_phase_smooth" gives "minimum_phase_2s".
            string uscale_filter_type = (minimum_phase ? "minimum_phase_" : "linear_phase_") + "2s";
            // make fs1 one of the supported rational upsample factors
            if (backing.Format.SampleRate < 44100) {
                // 8000 and 16000 go straight to 48000 (6x and 3x), and 32000 goes to 48000 via
                // 3/2. 11025 and 12000 are multiplied by 4, and 22050 and 24000 by 2, so 11025
                // becomes 44100. Any other rate below 44100 throws.
                if (backing.Format.SampleRate == 8000) {
                    backing = new PolyphaseResamplerStream(env, backing, 48000, GetFilter("6x", filter_type), GetName("6x", filter_type), minimum_phase);
                } else if (backing.Format.SampleRate == 11025 || backing.Format.SampleRate == 12000) {
                    backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*4, GetFilter("4x", filter_type), GetName("4x", filter_type), minimum_phase);
                  
                } else if (backing.Format.SampleRate == 22050 || backing.Format.SampleRate == 24000) {
                    backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*2, GetFilter("2x", filter_type), GetName("2x", filter_type), minimum_phase);
                  
                } else if (backing.Format.SampleRate == 16000) {
                    backing = new PolyphaseResamplerStream(env, backing, 48000, GetFilter("3x", filter_type), GetName("3x", filter_type), minimum_phase);
                } else if (backing.Format.SampleRate == 32000) {
                    backing = new PolyphaseResamplerStream(env, backing, 48000, GetFilter("3_2x", filter_type), GetName("3_2x", filter_type), minimum_phase);
                } else {
                    throw new ArgumentException("Can't resample from " + AudioStreamUtil.SampleRateToString(origrate), AudioStreamUtil.SampleRateToString(target_rate));
                }
            }

            // 44.1 -> 147 path
            if (backing.Format.SampleRate == 44100 && target_rate == 96000) {
                // Direct fractional stages from 44100: since 44100 / 147 = 300, 320/147 gives
                // 96000, 640/147 gives 192000 and 1280/147 gives 384000.
                backing = new PolyphaseResamplerStream(env, backing, 96000, GetFilter("320_147x", filter_type), GetName("320_147x", filter_type), minimum_phase);
            } else if (backing.Format.SampleRate == 44100 && target_rate == 384000) {
                backing = new PolyphaseResamplerStream(env, backing, 384000, GetFilter("1280_147x", filter_type), GetName("1280_147x", filter_type), minimum_phase);
            } else if (backing.Format.SampleRate == 44100 && target_rate == 192000) {
                backing = new PolyphaseResamplerStream(env, backing, 192000, GetFilter("640_147x", filter_type), GetName("640_147x", filter_type), minimum_phase);
            }

            // 48 -> 147 path
            if (backing.Format.SampleRate == 48000 && target_rate == 352800) {
                // Direct stages into the 44100 family by 147/n: 48000 × 147 / 20 = 352800, / 40 =
                // 176400 and / 80 = 88200. The 96000 and 192000 cases reuse the same ratios to
                // reach 352800 or 176400.
                backing = new PolyphaseResamplerStream(env, backing, 352800, GetFilter("147_20x", filter_type), GetName("147_20x", filter_type), minimum_phase);
            } else if (backing.Format.SampleRate == 48000 && target_rate == 176400) {
                backing = new PolyphaseResamplerStream(env, backing, 176400, GetFilter("147_40x", filter_type), GetName("147_40x", filter_type), minimum_phase);
            } else if (backing.Format.SampleRate == 48000 && target_rate == 88200) {
                backing = new PolyphaseResamplerStream(env, backing, 88200, GetFilter("147_80x", filter_type), GetName("147_80x", filter_type), minimum_phase);
            } else if (backing.Format.SampleRate == 96000 && target_rate == 352800) {
                backing = new PolyphaseResamplerStream(env, backing, 352800, GetFilter("147_40x", filter_type), GetName("147_40x", filter_type), minimum_phase);
            } else if (backing.Format.SampleRate == 96000 && target_rate == 176400) {
                backing = new PolyphaseResamplerStream(env, backing, 176400, GetFilter("147_80x", filter_type), GetName("147_80x", filter_type), minimum_phase);
            } else if (backing.Format.SampleRate == 192000 && target_rate == 352800) {
                backing = new PolyphaseResamplerStream(env, backing, 352800, GetFilter("147_80x", filter_type), GetName("147_80x", filter_type), minimum_phase);
            }

            // When SampleRateFamily puts target_rate in a different family from the current rate,
            // the integer stages aim at target_rate2, which is what ToOtherSampleRateFamily
            // returns for target_rate. do160 then adds a final 160_147x stage that applies
            // ToOtherSampleRateFamily to the rate reached, and the last check requires that result
            // to equal target_rate.
            int target_rate2 = target_rate;
            bool do160 = false;
            if (AudioStreamUtil.SampleRateFamily(target_rate) != AudioStreamUtil.SampleRateFamily(backing.Format.SampleRate)) {
                target_rate2 = AudioStreamUtil.ToOtherSampleRateFamily(target_rate);
                do160 = true;
            }

            // combine 352.8k with 705.6k and 1411.2k
            if (backing.Format.SampleRate == 1411200 && target_rate2 == 352800) {
                // Only for a 352800 aim: 1411200 is divided by 4 and 705600 by 2, using the base
                // filter type, before the general steps.
                backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/4, GetFilter("4x", filter_type), GetName("4x", filter_type), minimum_phase);
            }

            if (backing.Format.SampleRate == 705600 && target_rate2 == 352800) {
                backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/2, GetFilter("2x", filter_type), GetName("2x", filter_type), minimum_phase);
            }

            // downsample as much as possible prior to upsampling
            
            // huge step
            if (backing.Format.SampleRate/8 >= target_rate2*4) {
                // Pre-reduction that keeps at least a factor of 4 above the aim. For example,
                // 768000 toward 48000 skips /8 (96000 is below 192000) but takes /4 to 192000, and
                // the downsampling block then finishes the job.
                backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/8, GetFilter("8x", filter_type), GetName("8x", filter_type), minimum_phase);
            }

            if (backing.Format.SampleRate/4 >= target_rate2*4) {
                backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/4, GetFilter("4x", filter_type), GetName("4x", filter_type), minimum_phase);
            }
          
            // Upsampling: a single first stage with the requested filter type takes exactly 16x if
            // that fits, otherwise the first of 8x, 4x or 2x that fits. used_smooth then blocks
            // the other first-stage loops, and the rest of the factor is covered greedily with
            // "_2s" stages. For 44100 to 1411200 with no family change, 8x gives 352800, and then
            // a 4x "_2s" stage reaches 1411200.
            if (target_rate2 > backing.Format.SampleRate) {
                // if the path includes 352.8k, then speed it up by using smoother transition bands
                bool used_smooth = backing.Format.SampleRate >= 352800; 

                // top,  upsample to 16x
                while (target_rate2 == backing.Format.SampleRate*16 && !used_smooth) {
                    backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*16, GetFilter("16x", filter_type), GetName("16x", filter_type), minimum_phase);
                    used_smooth = true;
                    if (target_rate2 == backing.Format.SampleRate) break;
                }

                // upsample to 8x
                while (target_rate2 >= backing.Format.SampleRate*8 && !used_smooth) {
                    backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*8, GetFilter("8x", filter_type), GetName("8x", filter_type), minimum_phase);
                    used_smooth = true;
                    if (target_rate2 == backing.Format.SampleRate) break;
                }

                // upsample to 4x
                while (target_rate2 >= backing.Format.SampleRate*4 && !used_smooth) {
                    backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*4, GetFilter("4x", filter_type), GetName("4x", filter_type), minimum_phase);
                    used_smooth = true;
                    if (target_rate2 == backing.Format.SampleRate) break;
                }

                // upsample to 2x
                while (target_rate2 >= backing.Format.SampleRate*2 && !used_smooth) {
                    backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*2, GetFilter("2x", filter_type), GetName("2x", filter_type), minimum_phase);
                    used_smooth = true;
                    if (target_rate2 == backing.Format.SampleRate) break;
                }

                // tweak transition bands
                if (used_smooth) {
                    // Larger remaining factors are tried first. For example, 352800 toward 705600
                    // starts with used_smooth already true, skips the first-stage loops and takes
                    // one 2x stage here.
                    while (target_rate2 >= backing.Format.SampleRate*64) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*64, GetFilter("64x", uscale_filter_type), GetName("64x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    while (target_rate2 >= backing.Format.SampleRate*32) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*32, GetFilter("32x", uscale_filter_type), GetName("32x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    while (target_rate2 >= backing.Format.SampleRate*16) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*16, GetFilter("16x", uscale_filter_type), GetName("16x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    while (target_rate2 >= backing.Format.SampleRate*8) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*8, GetFilter("8x", uscale_filter_type), GetName("8x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    while (target_rate2 >= backing.Format.SampleRate*4) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*4, GetFilter("4x", uscale_filter_type), GetName("4x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    while (target_rate2 >= backing.Format.SampleRate*2) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate*2, GetFilter("2x", uscale_filter_type), GetName("2x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }
                }

                // The family change comes last, after the integer stages have reached
                // target_rate2.
                if (do160) {
                    backing = new PolyphaseResamplerStream(env, backing, AudioStreamUtil.ToOtherSampleRateFamily(backing.Format.SampleRate),
                        GetFilter("160_147x", filter_type), GetName("160_147x", filter_type), minimum_phase);
                }
            } else if (target_rate2 < backing.Format.SampleRate) {
                // Smooth variants are not used for downsampling; they fall back to the base names,
                // which GetName maps to "_precise".
                if (filter_type == "linear_phase_smooth") filter_type = "linear_phase";
                if (filter_type == "minimum_phase_smooth") filter_type = "minimum_phase";

                // downsample to 64x
                if (target_rate2 >= 352800) {
                    while (target_rate2 <= backing.Format.SampleRate/64) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/64, GetFilter("64x", uscale_filter_type), GetName("64x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 32x
                    while (target_rate2 <= backing.Format.SampleRate/32) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/32, GetFilter("32x", uscale_filter_type), GetName("32x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 16x
                    while (target_rate2 <= backing.Format.SampleRate/16) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/16, GetFilter("16x", uscale_filter_type), GetName("16x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 8x
                    while (target_rate2 <= backing.Format.SampleRate/8) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/8, GetFilter("8x", uscale_filter_type), GetName("8x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 4x
                    while (target_rate2 <= backing.Format.SampleRate/4) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/4, GetFilter("4x", uscale_filter_type), GetName("4x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 2x
                    while (target_rate2 <= backing.Format.SampleRate/2) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/2, GetFilter("2x", uscale_filter_type), GetName("2x", uscale_filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }
                } else {
                    // down 64x
                    while (target_rate2 <= backing.Format.SampleRate/64) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/64, GetFilter("64x", filter_type), GetName("64x", filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 32x
                    while (target_rate2 <= backing.Format.SampleRate/32) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/32, GetFilter("32x", filter_type), GetName("32x", filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 16x
                    while (target_rate2 <= backing.Format.SampleRate/16) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/16, GetFilter("16x", filter_type), GetName("16x", filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 8x
                    while (target_rate2 <= backing.Format.SampleRate/8) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/8, GetFilter("8x", filter_type), GetName("8x", filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 4x
                    while (target_rate2 <= backing.Format.SampleRate/4) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/4, GetFilter("4x", filter_type), GetName("4x", filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }

                    // down 2x
                    while (target_rate2 <= backing.Format.SampleRate/2) {
                        backing = new PolyphaseResamplerStream(env, backing, backing.Format.SampleRate/2, GetFilter("2x", filter_type), GetName("2x", filter_type), minimum_phase);
                        if (target_rate2 == backing.Format.SampleRate) break;
                    }
                }

                // Here the family change is applied after downsampling, at the lowest rate of the
                // chain.
                if (do160) {
                    backing = new PolyphaseResamplerStream(env, backing, AudioStreamUtil.ToOtherSampleRateFamily(backing.Format.SampleRate),
                        GetFilter("160_147x", filter_type), GetName("160_147x", filter_type), minimum_phase);
                }
            } else if (do160) {
                // The current rate already equals target_rate2, so only the family change remains.
                backing = new PolyphaseResamplerStream(env, backing, AudioStreamUtil.ToOtherSampleRateFamily(backing.Format.SampleRate),
                    GetFilter("160_147x", filter_type), GetName("160_147x", filter_type), minimum_phase);
            }

            // Any combination the steps above cannot reach exactly ends here with
            // InvalidOperationException; within one family this includes a remaining ratio that is
            // not a power of two.
            if (backing.Format.SampleRate != target_rate) {
                throw new InvalidOperationException("failed to compute SRC path from " + origrate + " to " + target_rate);
            }

            return backing;
        }

        /// <summary>
        /// The stage chain is built while the base constructor is called, so bad rates or filter
        /// types throw before the proxy exists. When the rates already match, the proxy wraps
        /// backing directly.
        /// </summary>
        public AutoPolyphaseResamplerStream(AudioEnv env, AudioStream backing, int output_rate, string filter_type = "minimum_phase") : base(env, BuildResampler(env, backing, output_rate, filter_type))
        {
        }
    }
}
