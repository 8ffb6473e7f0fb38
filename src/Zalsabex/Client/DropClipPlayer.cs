using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.Client.Models;

namespace Zalsabex.Client
{
    /// <summary>
    /// Plays one drop's clip on the machine's own output: fetches the file, decodes it, shapes it
    /// into a faded-in intro and a seamless loop (DropsClipWindow) and hands both to the output.
    /// Every callback carries the generation of the Load it belongs to and is raised on the
    /// context the player was created on.
    /// </summary>
    public sealed class DropClipPlayer : IDisposable
    {
        static readonly HttpClient _http = new HttpClient();

        readonly ILocalAudioOutput _output;
        readonly ILocalAudioDecoder _decoder;
        readonly SynchronizationContext _cx;
        int _generation;
        DropsClipPlan? _plan;
        int _sampleRate;
        long _heardFrames;
        bool _disposed;

        public event Action<int> Loaded;
        public event Action<int> FirstAudio;
        public event Action<int, string> Failed;
        public event Action<LocalAudioSuspension> Suspended;
        public event Action<bool> SuspensionEnded;

        public DropClipPlayer(ILocalAudioOutput output, ILocalAudioDecoder decoder)
        {
            _output = output;
            _decoder = decoder;
            _cx = SynchronizationContext.Current;
            _output.FirstAudio += OnOutputFirstAudio;
            _output.Failed += OnOutputFailed;
            _output.Suspended += OnOutputSuspended;
            _output.SuspensionEnded += OnOutputSuspensionEnded;
        }

        /// <summary>Whether this machine can decode and play a clip at all.</summary>
        public bool CanPlay { get { return _decoder.IsSupported && _output.IsSupported; } }

        public long ClipLengthMs
        {
            get { return _plan is { } plan ? DropsClipWindow.FramesToMs(plan.ClipFrames, _sampleRate) : 0; }
        }

        public long ClipPositionMs
        {
            get { return _plan is { } plan ? DropsClipWindow.FramesToMs(DropsClipWindow.ClipPosition(plan, _output.PlayedFrames), _sampleRate) : 0; }
        }

        /// <summary>
        /// The milliseconds played since the last call; each played frame is counted once.
        /// </summary>
        public long TakeHeardMs()
        {
            if (_plan == null)
                return 0;
            var played = _output.PlayedFrames;
            var heard = played - _heardFrames;
            _heardFrames = played;
            return heard > 0 ? DropsClipWindow.FramesToMs(heard, _sampleRate) : 0;
        }

        /// <summary>
        /// Stops what plays and loads the clip at url; Loaded follows once it plays, Failed if it
        /// can't. A later Load makes this one's outcome moot.
        /// </summary>
        public void Load(int generation, string url)
        {
            _output.Stop();
            _generation = generation;
            _plan = null;
            _heardFrames = 0;
            Task.Run(async () =>
            {
                try
                {
                    var data = await _http.GetByteArrayAsync(url).ConfigureAwait(false);
                    var samples = _decoder.Decode(data, out var format);
                    var plan = DropsClipWindow.Plan(samples.Length / format.Channels, format.SampleRate);
                    if (plan == null)
                        throw new InvalidOperationException("the clip is too short to loop");
                    var intro = new float[plan.Value.FadeFrames * format.Channels];
                    var loop = new float[plan.Value.LoopFrames * format.Channels];
                    DropsClipWindow.Render(plan.Value, format.Channels, samples, intro, loop);
                    Raise(() =>
                    {
                        if (_disposed || generation != _generation)
                            return;
                        _plan = plan;
                        _sampleRate = format.SampleRate;
                        _output.Play(format, intro, loop);
                        Loaded?.Invoke(generation);
                    });
                }
                catch (Exception e)
                {
                    Log.WriteInfo("[Drops][player] the clip could not be loaded: {0}", e.Message);
                    Raise(() =>
                    {
                        if (!_disposed && generation == _generation)
                            Failed?.Invoke(generation, e.Message);
                    });
                }
            });
        }

        public void Pause() { _output.Pause(); }
        public void Resume() { _output.Resume(); }

        public void Stop()
        {
            _output.Stop();
            _plan = null;
            _heardFrames = 0;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _output.FirstAudio -= OnOutputFirstAudio;
            _output.Failed -= OnOutputFailed;
            _output.Suspended -= OnOutputSuspended;
            _output.SuspensionEnded -= OnOutputSuspensionEnded;
            _output.Stop();
        }

        void OnOutputFirstAudio()
        {
            var generation = _generation;
            Raise(() => { if (!_disposed && generation == _generation) FirstAudio?.Invoke(generation); });
        }

        void OnOutputFailed(string why)
        {
            var generation = _generation;
            Raise(() => { if (!_disposed && generation == _generation) Failed?.Invoke(generation, why); });
        }

        void OnOutputSuspended(LocalAudioSuspension s)
        {
            Raise(() => { if (!_disposed) Suspended?.Invoke(s); });
        }

        void OnOutputSuspensionEnded(bool resumed)
        {
            Raise(() => { if (!_disposed) SuspensionEnded?.Invoke(resumed); });
        }

        void Raise(Action a)
        {
            if (_cx != null)
                _cx.Post(_ => a(), null);
            else
                a();
        }
    }
}
