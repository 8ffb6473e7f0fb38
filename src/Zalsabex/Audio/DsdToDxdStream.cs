/*
 * Builds a DSD-to-PCM chain. If the PCM rate it produces is above 352.8 kHz, a minimum-phase
 * resampler down to 352.8 kHz is added. The resulting stream is handed to the proxy base, which
 * serves all reads.
 */
using Base;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio
{
    public class DsdToDxdStream : ProxyStream
    {
        public DsdToDxdStream(AudioEnv env, AudioStream stream, string? filter_setting = null, double? gain_setting = null)
            : base(env)
        {
            stream = new DsdToPcmStream(env, stream, filter_setting, gain_setting);
            if (stream.Format.SampleRate > 352800) // only SR > 352.8khz
            {
                stream = new AutoPolyphaseResamplerStream(env, stream, 352800, "minimum_phase");
            }

            SetStream(stream);
        }
    }
}
