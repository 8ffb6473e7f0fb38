using System;
using Zalsabex.Platform;

namespace Zalsabex
{
    /// <summary>
    /// Static facade over the platform's local audio: the decoder, the output and the reader of the
    /// system output's level. The resolver base class supplies the shared Instance.
    /// </summary>
    public class LocalAudioAccess : PlatformAccessResolver<LocalAudioAccess>, IPlatformAccess<LocalAudioAccess>
    {
        private readonly ILocalAudioDecoder _localAudioDecoder;
        private readonly ILocalAudioOutput _localAudioOutput;
        private readonly ISystemOutputReader _systemOutput;

        public LocalAudioAccess(ILocalAudioDecoder localAudioDecoder, ILocalAudioOutput localAudioOutput, ISystemOutputReader systemOutput)
        {
            _localAudioDecoder = localAudioDecoder;
            _localAudioOutput = localAudioOutput;
            _systemOutput = systemOutput;
        }

        static LocalAudioAccess IPlatformAccess<LocalAudioAccess>.Create(IContainer container)
            => new LocalAudioAccess(
                container.Resolve<ILocalAudioDecoder>(),
                container.Resolve<ILocalAudioOutput>(),
                container.Resolve<ISystemOutputReader>());

        public static ILocalAudioDecoder LocalAudioDecoder => Instance._localAudioDecoder;
        public static ILocalAudioOutput LocalAudioOutput => Instance._localAudioOutput;
        public static ISystemOutputReader SystemOutput => Instance._systemOutput;
    }

    /// <summary>
    /// Decodes audio files into interleaved float samples.
    /// </summary>
    public interface ILocalAudioDecoder
    {
        bool IsSupported { get; }

        /// <summary>
        /// Decodes a whole audio file held in memory; the format tells the rate and channel count.
        /// </summary>
        float[] Decode(byte[] data, out LocalAudioFormat format);
    }

    /// <summary>
    /// Plays interleaved float samples on the machine's own sound output.
    /// </summary>
    public interface ILocalAudioOutput
    {
        bool IsSupported { get; }
        float Volume { get; set; }
        long PlayedFrames { get; }

        event Action<string> Failed;
        event Action FirstAudio;
        event Action<LocalAudioSuspension> Suspended;
        /// <summary>
        /// The argument tells whether playback resumed by itself.
        /// </summary>
        event Action<bool> SuspensionEnded;

        /// <summary>
        /// Plays the intro once, when there is one, then repeats the loop until Stop.
        /// </summary>
        void Play(LocalAudioFormat format, float[] introSamples, float[] loopSamples);
        void Pause();
        void Resume();
        void Stop();
    }

    /// <summary>
    /// Reads the level of the system's sound output; Changed fires when it may have changed.
    /// </summary>
    public interface ISystemOutputReader
    {
        event Action Changed;

        SystemOutputReading Read();
    }

    public readonly record struct SystemOutputReading(float Volume, bool Muted);

    public sealed record LocalAudioFormat(int SampleRate, int Channels);

    /// <summary>
    /// Why the output stopped, and whether it resumes by itself when the cause ends.
    /// </summary>
    public sealed record LocalAudioSuspension(LocalAudioSuspensionReason Reason, bool AutoResume);

    public enum LocalAudioSuspensionReason
    {
        Interruption,
        Background,
        Route,
        ServicesReset,
        Terminated,
        SilentOutput,
        OutputRequested,
        ZalsabexPlaybackBegan,
    }
}
