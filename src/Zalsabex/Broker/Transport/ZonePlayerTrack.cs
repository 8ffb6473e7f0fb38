/*
 * Wraps one decoded audio source as a reference-counted track that a zone player reads through its
 * nested _Stream. When crossfading applies, the track trims the source to start and end frame
 * bounds taken from noise analysis, and it attaches volume-leveling gain and peak to each buffer.
 * It passes play feedback to a callback until a stopped-type feedback ends it. IncRef and DecRef
 * must balance: the last DecRef disposes the track, sends StoppedUser feedback and closes the
 * source and stream on a worker thread. SeekMs replaces the stream and resets the signal path when
 * the track was prepared.
 */
using System;
using Base;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Eldelin;
using Eldelin.Broker;
using PlayFeedback = Zalsabex.Audio.PlayFeedback;

namespace Zalsabex.Broker.Transport;

/// <summary>
/// A reference counted track, the _Stream inside can be Disposed without Disposing this instance.
/// When the reference count drops to zero, the track will automatically be disposed.
/// </summary>
public class ZonePlayerTrack
{
    #region events and properties

    /// <summary>
    /// Raised with the prebuffer fill percentage, only when the source can seek and is wrapped in a
    /// buffered signal.
    /// </summary>
    public event Action<int> PrebufferFillPercent;

    public IPlayable Media { get; private set; }

    public string FileFormat { get; private set; }

    #endregion

    #region private data

    private readonly object _refcountlock = new object();

    private readonly Zalsabex.Audio.AudioEnv _env;

    private System.Action<Zalsabex.Audio.PlayFeedback> _cb_playfeedback;

    private int _refcount;
    private bool _isdisposed;

    private IAudioSignal _backing;

    private string _usertrackid;

    // stream boundaries (we scan partial audio files to do xfades with local files, obviously)
    private long _startframes;
    /// <summary>
    /// A value of -1 means no end bound, so reads run to the end of the source.
    /// </summary>
    private long _endframes = -1;

    // track delay bounds
    private int _basems;
    /// <summary>
    /// Start of playable audio in ms after crossfade trimming; FeedbackOffsetMs subtracts _basems
    /// from it.
    /// </summary>
    private int _startms;

    // noisebounds
    private int _noisestartms = -1;
    /// <summary>
    /// A value of -1 means no analysis value; the start must be above zero to move the start bound,
    /// and the end only needs to be non-negative.
    /// </summary>
    private int _noiseendms = -1;

    // dts mode
    private bool _is_dts;

    // if we've done crossfading
    bool _didsetcrossfadebounds;

    /// <summary>
    /// Gain carried in the leveling region that _Stream attaches to each buffer.
    /// </summary>
    private double? _gain_db;

    // average peak value
    private double? _peak_db;

    // track info for our signal path display
    private List<SignalPathElement> _signalpathelements = new List<SignalPathElement>();
    /// <summary>
    /// Kept apart from the list so SeekMs can reset the signal path to just this element, and so
    /// ev_info can update its bit rate.
    /// </summary>
    private SourceSignalPathElement _sourceelement;

    #endregion

    #region public interface

    /// <summary>
    /// Only 1-bit, 16-, 24- and 32-bit sources are accepted; any other depth makes the constructor
    /// throw ArgumentException.
    /// </summary>
    static readonly int[] ValidBitsPerSample = new int[] { 1, 16, 24, 32 };

    public ZonePlayerTrack(String tag, Zalsabex.Audio.AudioEnv env, Zalsabex.Broker.State state, Zalsabex.Audio.IAudioSignal backing,
        string format, int? bitrate, Zalsabex.Broker.PlayParameters playparams, Eldelin.Broker.IPlayable p, string usertrackid,
        System.Action<Zalsabex.Audio.PlayFeedback> cb_playfeedback, string subtitle, bool startbuffering = false)
    {
        _cb_playfeedback = cb_playfeedback;

        FileFormat = format;

        // Always first in the signal path; SeekMs restores the list to only this element.
        _signalpathelements.Add(_sourceelement = new SourceSignalPathElement(format, backing.Format.SampleRate, backing.Format.BitsPerSample, backing.Format.Channels, backing.Format.IsDts, bitrate, playparams.ContentSource, backing.Format.MQASampleRate, p as Zalsabex.Broker.Api.AudioInputMedia)); // fills in more info as analysis info comes in below

        if (!ValidBitsPerSample.Contains(backing.Format.BitsPerSample))
        {
            throw new ArgumentException();
        }

        // Only seekable sources get the buffered wrapper, so PrebufferFillPercent never fires for
        // other sources.
        if (backing.CanSeek)
        {
            // source file formats like MP4 will always buffer enough audio track for us,
            // so if we know we don't need more than a few packets, just UseBufferSizesMs
            // something like 10ms will never increase our buffer size at all, since we'll
            // always have a full track buffered
            var buffered = new SeekableBufferedAudioSignal(tag, backing,
                10000,
                0.33,
                startbuffering);
            backing = buffered;
            buffered.FillPercent += (percent) =>
            {
                // Copies the event to a local before the null check, so a handler removed on
                // another thread between the check and the call cannot cause a null invocation.
                var prebufferfillper = PrebufferFillPercent;
                if (prebufferfillper != null) {
                    prebufferfillper(percent);
                }
            };
        }

        Media = p;
        _backing = backing;
        _usertrackid = usertrackid;
        _basems = playparams.BaseMs;
        _noisestartms = playparams.NoiseStartMs;
        _noiseendms = playparams.NoiseEndMs;

        _is_dts = playparams.IsDts;

        // A null peak_db is stored as 0.0 by SetGain.
        SetGain(playparams.GainDb, playparams.PeakDb);

        _backing.Info += ev_info;

        // notify people of the title and resolution of the media 
        if (subtitle != null)
            _cb_playfeedback(new PlayFeedback(Zalsabex.Audio.PlayFeedbackType.Info, "subtitle", subtitle));
        // Length feedback uses the full source length in ms, before any crossfade trimming, or
        // null when the frame count is unknown.
        _cb_playfeedback(new PlayFeedback(Zalsabex.Audio.PlayFeedbackType.Length, null, null, null, 0, _backing.FrameCount.HasValue ? _backing.Format.SamplesToMs(_backing.FrameCount.Value) : (int?)null));

        _env = env;
        // Created last because the _Stream constructor reads _backing and _startframes from this
        // track.
        Stream = new _Stream(_env, this);
    }

    public event Action<ZonePlayerTrack> SignalPathChanged;
    internal void OnSignalPathChanged() {
        if (SignalPathChanged != null)
        {
            SignalPathChanged(this);
        }
    }

    public IList<SignalPathElement> SignalPathElements { get { return _signalpathelements; } }

    /// <summary>
    /// Handles Info from the source: "abr" updates the bit rate shown in the source element, and
    /// every other name goes to the play feedback callback as Info.
    /// </summary>
    void ev_info(IAudioSignal sig, string name, string value)
    {
        if (name == "abr")
        {
            _sourceelement.SetBitRate(Base.Utils.ParseInt(value));
        }
        else
        {
            _cb_playfeedback(new PlayFeedback(Zalsabex.Audio.PlayFeedbackType.Info, name, value));
        }
    }

    /// <summary>
    /// Sets the frame bounds that _ReadBacking and FrameCount use. When a crossfade is possible, a
    /// positive noise start moves the start bound and seeks the source there, adding initial_seek
    /// when given, so the seek counts from the trimmed start. A non-negative noise end sets the end
    /// bound, clamped to the source length. When the noise start is not positive, _startframes
    /// keeps its previous value. Otherwise the bounds reset to the whole track.
    /// </summary>
    public void SetBounds(int crossfade_ms, int initial_seek = -1)
    {
        if (CanCrossFade(crossfade_ms) && !_is_dts)
        {
            if (_noisestartms > 0)
            {
                _startframes = _backing.Format.MsToSamples(_noisestartms);
                _startms = _noisestartms;
                if (initial_seek != -1)
                {
                    _backing.Seek(_startframes + _backing.Format.MsToSamples(initial_seek));
                }
                else
                {
                    _backing.Seek(_startframes);
                }
            }


            if (_noiseendms >= 0)
            {
                _endframes = _backing.Format.MsToSamples(_noiseendms);
                if (_backing.FrameCount != null)
                {
                    if (_endframes > _backing.FrameCount)
                    {
                        _endframes = (long)_backing.FrameCount;
                    }
                }
            }
            _didsetcrossfadebounds = true;
            Debug.WriteInfo("[zoneplayer/signal] set crossfade bounds to startframes={0} endframes={1} framecount={2}", _startframes, _endframes, FrameCount);
            Debug.WriteInfo("[zoneplayer/signal] set crossfade bounds to backinglen={0} noisestart={1} noiseend={2} total={3}", _backing.FrameCount, _noisestartms, _noiseendms, _backing.Format.SamplesToMs((long)_backing.FrameCount));
        }
        else
        {
            _startframes = 0;
            _endframes = -1;
            _didsetcrossfadebounds = false;
        }
    }

    /// <summary>
    /// Takes analysis values that may arrive after SetBounds. Only the end bound is recomputed
    /// then, because the start bound was already applied by a seek.
    /// </summary>
    public void UpdatePlayParams(double gain_db, double? peak_db, int basems, int noisestartms, int noiseendms, int lengthms)
    {
        Debug.WriteInfo("[zoneplayer/signal] update playparams to gain={0}dB peak={1}dB basems={2} noisestartms={3} noiseendms={4}",
            gain_db, peak_db, basems, noisestartms, noiseendms);
        SetGain(gain_db, peak_db);
        _basems = basems;
        _noisestartms = noisestartms;
        _noiseendms = noiseendms;
        if (_didsetcrossfadebounds) // these values arrived too late for the initial crossfade calcs, yay
        {
            if (_noiseendms >= 0)
            {
                _endframes = _backing.Format.MsToSamples(_noiseendms);
                Debug.WriteInfo("[zoneplayer/signal] update crossfade bounds to endframes={0} (just-in-time analysis data)", _endframes);
            }
        }
    }

    void SetGain(double gain_db, double? peak_db)
    {
        _gain_db = gain_db;
        _peak_db = peak_db.GetValueOrDefault(); // default to 0.0 instead of null
    }

    /// <summary>
    /// Each IncRef must be matched by one DecRef; the count starts at zero.
    /// </summary>
    public void IncRef()
    {
        lock (_refcountlock)
        {
            ++_refcount;
        }
    }

    /// <summary>
    /// Throws when the count is already zero. Dispose runs outside the lock, on the thread whose
    /// call brought the count to zero.
    /// </summary>
    public void DecRef()
    {
        bool dispose = false;
        lock (_refcountlock)
        {
            if (_refcount == 0)
            {
                throw new InvalidOperationException();
            }
            if (--_refcount == 0)
            {
                dispose = true;
            }
        }

        if (dispose)
        {
            Dispose();
        }
    }

    /// <summary>
    /// Length in frames after trimming: end minus start when an end bound exists, otherwise source
    /// length minus start, or null if the source length is unknown. Example: start 22050 and end
    /// 441000 give 418950.
    /// </summary>
    public long? FrameCount
    {
        get
        {
            if (_endframes != -1)
            {
                return _endframes - _startframes;
            }
            else
            {
                return _backing.FrameCount == null ? null : _backing.FrameCount - _startframes;
            }
        }
    }


    /// <summary>
    /// Clamps a read so it stops at _endframes. Example: with end 1000 and position 990, a request
    /// for 64 reads 10. At position 1010 the remainder is -10, so it returns 0 without reading.
    /// </summary>
    int _ReadBacking(byte[] buffer, int offset, int frames)
    {
        if (_endframes >= 0)
        {
            if ((_backing.FramePosition + frames) >= _endframes)
            {
                Int32 left = (Int32)(_endframes - _backing.FramePosition);
                if (left < frames)
                {
                    frames = left;
                }
            }
            if (frames < 0)
            {
                return 0;
            }
        }
        return _backing.Read(buffer, offset, frames);
    }

    public Zalsabex.Audio.StreamFormat BackingFormat { get { return _backing.Format; } }

    /// <summary>
    /// Reads the trimmed source for the audio pipeline; its position and duration count from
    /// _startframes.
    /// </summary>
    public class _Stream : Zalsabex.Audio.AudioStream
    {
        private readonly ZonePlayerTrack _track;

        public _Stream(Zalsabex.Audio.AudioEnv env, ZonePlayerTrack track)
            : base(env)
        {
            _track = track;
            // Starts at the source's current position relative to the start bound, so a seek done
            // before creation, such as in SetBounds or SeekMs, is reflected.
            SetPositionSamples(_track._backing.FramePosition - _track._startframes);
        }

        protected override int ReadImp(Zalsabex.Audio.AudioBuffer buf, int nsamples)
        {
            buf.Init(_track._backing.Format, nsamples);

            // For 1-bit sources the backing count is one eighth of the sample count. It is divided
            // here and multiplied back after reading, so a request for 4096 reads 512 and reports
            // 4096.
            if (_track._backing.Format.BitsPerSample == 1)
            {
                nsamples /= 8;
            }

            nsamples = _track._ReadBacking(buf.ByteBuffer, 0, nsamples);
            if (nsamples < 0)  // these shouldn't get returned but like, whatever
            {
                throw new InvalidOperationException();
            }

            if (_track._backing.Format.BitsPerSample == 1)
            {
                nsamples *= 8;
            }

            // One region spans the whole buffer and carries the track's gain and peak for a later
            // leveling stage.
            if (_track._gain_db != null && _track._peak_db != null)
            {
                buf.VolumeLeveling = new Zalsabex.Audio.VolumeLeveling();

                Zalsabex.Audio.VolumeLevelingRegion bounds = default(Zalsabex.Audio.VolumeLevelingRegion);
                bounds.OffsetSamples = 0;
                bounds.CountSamples = nsamples;
                bounds.GainDb = _track._gain_db.Value;
                bounds.PeakDb = _track._peak_db.Value;

                buf.VolumeLeveling.Regions.Add(bounds);
            }

            return buf.SampleCount = nsamples;
        }

        public override bool CanRead { get { return true; } }

        public override Zalsabex.Audio.StreamFormat Format { get { return _track._backing.Format; } }

        public override long? DurationSamples { get { return _track.FrameCount; } }

        public override string Description { get { return _track.ToString(); } }

    }

    public override string ToString()
    {
        return "ZonePlayerTrack(UserTrackId=" + UserTrackId + ", BackingFormat=" + _backing.Format + ")";
    }

    /// <summary>
    /// Drops feedback once the track is done, and forwards Playing only the first time. Any stopped
    /// type, or OnToNext, is forwarded and then marks the track done.
    /// </summary>
    public void NotifyPlayFeedback(PlayFeedback fb)
    {
        if (_isdone)
        {
            return;
        }

        if (fb.FeedbackType == Zalsabex.Audio.PlayFeedbackType.Playing)
        {
            if (_isplaying)
            {
                return;
            }
            _isplaying = true;
        }

        switch (fb.FeedbackType)
        {
            case Zalsabex.Audio.PlayFeedbackType.StoppedUser:
            case Zalsabex.Audio.PlayFeedbackType.StoppedNaturally:
            case Zalsabex.Audio.PlayFeedbackType.StoppedUnderrun:
            case Zalsabex.Audio.PlayFeedbackType.OnToNext:
            case Zalsabex.Audio.PlayFeedbackType.StoppedCorruptMedia:
            case Zalsabex.Audio.PlayFeedbackType.StoppedMissingCodec:
            case Zalsabex.Audio.PlayFeedbackType.StoppedMediaTooSlow:
            case Zalsabex.Audio.PlayFeedbackType.StoppedError:
            case Zalsabex.Audio.PlayFeedbackType.StoppedOpenFailed:
            case Zalsabex.Audio.PlayFeedbackType.StoppedLoggedOut:
            case Zalsabex.Audio.PlayFeedbackType.StoppedLostEndpoint:
            case Zalsabex.Audio.PlayFeedbackType.StoppedEndpointReleased:
            case Zalsabex.Audio.PlayFeedbackType.StoppedDeviceOpenFailed:
            case Zalsabex.Audio.PlayFeedbackType.StoppedDeviceInUse:
            // Every type listed here ends the track's feedback.
            case Zalsabex.Audio.PlayFeedbackType.StoppedDeviceInitFailed:
                _isdone = true;
                break; // means the track has finished
        }

        _cb_playfeedback(fb);
    }

    public bool CanCrossFade(int crossfade_ms)
    {
        return _CanCrossFade(crossfade_ms);
    }

    /// <summary>
    /// Crossfade needs a positive duration, a non-DTS track and a known length, and three crossfade
    /// durations must fit in the playable span. Example: a 5000 ms crossfade with noise start 2000
    /// and noise end 20000 gives a span of 18000; 15000 &lt; 18000, so it is allowed. With noise
    /// end 16000 it is not.
    /// </summary>
    public bool _CanCrossFade(int crossfade_ms)
    {
        if (crossfade_ms <= 0)
        {
            return false; // no xf setting, so no
        }
        if (IsDts)
        {
            return false; // no dts, that really doesn't work
        }
        if (FrameCount == null)
        {
            return false; // no frame count, no xf
        }
        // make sure we'll have time for the fadein/fadeout

        var track_start_ms = 0;
        if (_noisestartms >= 0)
        {
            track_start_ms = _noisestartms;
        }
        var track_ms = _backing.Format.SamplesToMs((long)FrameCount);
        if (_noiseendms >= 0)
        {
            track_ms = _noiseendms;
        }
        var track_len_ms = track_ms - track_start_ms;
        return (crossfade_ms * 3) < track_len_ms;
    }

    /// <summary>
    /// Only the first call proceeds; the disposed flag is checked under the same lock as the count.
    /// NotifyPlayFeedback drops the StoppedUser feedback if a stopped type was already sent.
    /// </summary>
    public void Dispose()
    {
        lock (_refcountlock)
        {
            if (_isdisposed)
            {
                return;
            }
            _isdisposed = true;
        }

        NotifyPlayFeedback(new PlayFeedback(Zalsabex.Audio.PlayFeedbackType.StoppedUser));

        // whatever thread calls DecRef shouldn't have to wait until the backing finishes closing, so:
        ThreadUtil.QueueUserWorkItem(_ =>
        {
            // Each dispose has its own try, so a failure closing the source still lets the stream
            // be disposed.
            try
            {
                _backing.Dispose();
            }
            catch (Exception ex)
            {
                Log.WriteException("Disposing ZonePlayerTrack::_backing", ex);
            }

            try
            {
                if (Stream != null)
                {
                    Stream.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("Disposing ZonePlayerTrack::Stream", ex);
            }
        }, "ZonePlayerTrack.Dispose");
    }

    public string UserTrackId { get { return _usertrackid; } }

    public bool IsDts { get { return _is_dts; } }

    /// <summary>
    /// Offset applied to feedback positions: trimmed start minus base delay, for example 1200 - 200
    /// = 1000.
    /// </summary>
    public int FeedbackOffsetMs
    {
        get
        {
            return _startms - _basems;
        }
    }


    internal bool IsPrepared;
    internal Zalsabex.Audio.AudioStream Stream;

    private bool _isdone;
    private bool _isplaying;

    /// <summary>
    /// Seeks relative to the trimmed start. If the track is prepared, the signal path resets to the
    /// source element, Stream is replaced by a fresh one whose position reflects the seek, and
    /// IsPrepared is cleared.
    /// </summary>
    public void SeekMs(long seek_ms)
    {
        _backing.Seek(_startframes + _backing.Format.MsToSamples(seek_ms));

        if (IsPrepared) {
            _signalpathelements.Clear();
            _signalpathelements.Add(_sourceelement);

            Stream.Dispose();
            Stream = new _Stream(_env, this);

            IsPrepared = false;
        }
    }

    #endregion
}
