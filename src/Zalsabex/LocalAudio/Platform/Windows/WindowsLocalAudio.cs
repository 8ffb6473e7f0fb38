// Stand-ins for the Windows audio devices (Media Foundation decoder, WASAPI output, the system
// output's level): this host has none of them. They report themselves unsupported, and the
// output answers a Play with Failed, so the code runs without local sound.
using System;

namespace Zalsabex.LocalAudio.Platform.Windows
{
    public sealed class MediaFoundationLocalAudioDecoder : ILocalAudioDecoder
    {
        public bool IsSupported => false;

        public float[] Decode(byte[] data, out LocalAudioFormat format)
        {
            throw new NotSupportedException("no Media Foundation decoder on this host");
        }
    }

    public sealed class WasapiLocalAudioOutput : ILocalAudioOutput
    {
        public bool IsSupported => false;

        public float Volume { get; set; } = 1f;

        public long PlayedFrames => 0;

        public event Action<string> Failed;
        public event Action FirstAudio;
        public event Action<LocalAudioSuspension> Suspended;
        public event Action<bool> SuspensionEnded;

        public void Play(LocalAudioFormat format, float[] introSamples, float[] loopSamples)
        {
            Failed?.Invoke("no local audio output on this host");
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public void Stop()
        {
        }
    }

    /// <summary>
    /// Reads full volume, not muted, and never changes.
    /// </summary>
    public sealed class WindowsSystemOutputReader : ISystemOutputReader
    {
        public event Action Changed;

        public SystemOutputReading Read() => new SystemOutputReading(1f, false);
    }
}
