/*
 * Keeps a running per-endpoint snapshot of playback facts, such as log tag, zone status,
 * processing speed, prebuffer, formats and signal path quality, and writes it out as one trace
 * line. Each public static update takes a shared lock, finds or creates the endpoint's LogEndpoint
 * and stores one value. Every store then calls _MaybeFlush, which uses the zone state and a
 * five-second throttle to decide whether to emit the combined line. Nothing is logged for an
 * endpoint until both its log tag and a zone status have arrived.
 */
using Zalsabex.Audio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
    public static class TransportLogger
    {
        /// <summary>
        /// Holds the latest value of each piece for one endpoint; a field not yet set prints as
        /// empty, zero or its enum default. It does no locking of its own, so callers hold the
        /// outer lock.
        /// </summary>
        class LogEndpoint
        {
            /// <summary>
            /// Starts at MinValue so the first eligible flush is never held back by the throttle.
            /// </summary>
            private DateTime _last_update = DateTime.MinValue;
            private ZoneState _last_state;
            private ZoneStatus? _status;
            private double? _processing_speed;
            private string? _sourceformat;
            private string? _playbackformat;
            private SignalPathQuality _quality;
            private int _prebuffer;
            private string? _logtag;

            public void UpdateLogTag(string? logtag)
            {
                _logtag = logtag;
                _MaybeFlush();
            }

            public void UpdateZoneStatus(ZoneStatus status)
            {
                _status = status;
                _MaybeFlush();
            }

            public void UpdateProcessingSpeed(double? processing_speed)
            {
                _processing_speed = processing_speed;
                _MaybeFlush();
            }

            public void UpdatePrebuffer(int percent)
            {
                _prebuffer = percent;
                _MaybeFlush();
            }

            public void UpdatePlaybackFormat(StreamFormat format)
            {
                // Builds a short label: a DSD rate as a multiple of 44.1 kHz, and PCM as bits over
                // kHz using integer division. For example, 1 bit at 2822400 Hz gives DSD64, 24
                // bits at 96000 Hz gives 24/96, and 16 bits at 44100 Hz gives 16/44; six PCM
                // channels add 6ch.
                _playbackformat = "";

                if (format.BitsPerSample == 1)
                {
                    _playbackformat += "DSD" + (format.SampleRate / 44100).ToString();
                }
                else
                {
                    _playbackformat += format.BitsPerSample.ToString() + "/" + (format.SampleRate / 1000).ToString();
                    if (format.Channels != 2) { _playbackformat += " " + format.Channels.ToString() + "ch"; }
                }
                if (format.MQASampleRate.HasValue) { _playbackformat += " MQA"; }
                if (format.IsDts) { _playbackformat += " DTS"; };
                _MaybeFlush();
            }

            public void UpdateSignalPath(IEnumerable<SignalPathElement> elements, SignalPathQuality quality)
            {
                // Reset first, so a path that does not start with a source element leaves the
                // source label null, which drops the whole format part from the log line.
                _sourceformat = null;

                // Only the first element is examined: the loop breaks either when that element is
                // not a source or right after formatting it.
                foreach (SignalPathElement element in elements)
                {
                    if (element is not SourceSignalPathElement s)
                    {
                        break;
                    }

                    _sourceformat = "";
                    if (s.BitsPerSample == 1)
                    {
                        _sourceformat += "DSD" + (s.SampleRate / 44100).ToString();
                    }
                    else
                    {
                        _sourceformat += s.BitsPerSample.ToString() + "/" + (s.SampleRate / 1000).ToString();
                    }
                    // Unlike the playback label, the channel count is appended here for DSD as
                    // well as PCM.
                    if (s.Channels != 2) { _sourceformat += " " + s.Channels.ToString() + "ch"; }
                    if (s.MQASampleRate.HasValue) { _sourceformat += " MQA"; }
                    if (s.IsDts) { _sourceformat += " DTS"; };
                    // A content source of None adds nothing; the upper-cased format enum name
                    // always closes the label.
                    if (s.ContentSource.HasValue)
                    {
                        if (s.ContentSource.Value != MediaSource.None)
                        {
                            _sourceformat += " " + s.ContentSource.ToString()!.ToUpper();
                        }
                    }
                    _sourceformat += " " + s.Format.ToString()!.ToUpper();
                    break;
                }

                _quality = quality;
                _MaybeFlush();
            }

            private void _MaybeFlush(bool force = false)
            {
                // Both a status and a log tag must be present before anything is written.
                if (_status == null || _logtag == null)
                {
                    return;
                }

                // While the state stays Playing or Loading nothing more is written, so steady
                // playback yields a single line at the transition; a state change forces an
                // immediate write by clearing the throttle.
                if (_last_state == _status.State)
                {
                    if (_last_state == ZoneState.Playing) { return; }
                    if (_last_state == ZoneState.Loading) { return; }
                }
                else
                {
                    force = true;
                }

                var now = DateTime.UtcNow;
                if (force) { _last_update = DateTime.MinValue; }
                // Any other unchanged state is repeated at most once every five seconds.
                if (now - _last_update < TimeSpan.FromSeconds(5)) { return; }

                // Turns seconds into minutes and zero-padded seconds; for example, 125 gives 2:05.
                Func<int, string> make_seek_string = t => string.Format("{0}:{1:00}", t / 60, t % 60);

                string oneline = "";
                string seek = "0:00";

                // Seek stays 0:00 and the title stays empty unless something is playing with a
                // non-blank one-line title; with a known length the seek reads like 2:05/4:30.
                if (_status.NowPlaying != null && !string.IsNullOrWhiteSpace(_status.NowPlaying.OneLine))
                {

                    if (_status.Seek.HasValue && _status.NowPlaying.Length.HasValue)
                    {
                        seek = string.Format("{0}/{1}", make_seek_string(_status.Seek.Value), make_seek_string(_status.NowPlaying.Length.Value));
                    }
                    else if (_status.Seek.HasValue)
                    {
                        seek = string.Format("{0}", make_seek_string(_status.Seek.Value));
                    }
                    oneline = _status.NowPlaying.OneLine;
                }

                string processing_speed;
                string format = (_sourceformat != null && _playbackformat != null) ? ", " + _sourceformat + " => " + _playbackformat : "";
                // Speed is shown only below 100x, with one decimal, giving a bracket like [quality
                // 3.2x, source => playback].
                if (_processing_speed.HasValue && _processing_speed.Value < 100.0)
                {
                    processing_speed = " [" + _quality.ToString() + " " + _processing_speed.Value.ToString("0.0") + "x" + format + "]"; ;
                }
                else
                {
                    processing_speed = " [" + _quality.ToString() + format + "]";
                }

                // A prebuffer of 0 leaves out its bracket entirely.
                Base.Log.WriteTrace("[{0}]{1}{2}{3}{4}",
					_logtag,
					processing_speed,
					_prebuffer == 0 ? "" : " [" + _prebuffer.ToString() + "% buf]",
					" [" + _status.State.ToString().ToUpper() + " @ " + seek + "]",
					" " + oneline
				);

				// Recorded only after a write, so a suppressed call leaves both the throttle time
				// and the last-seen state untouched.
				_last_update = now;
				_last_state = _status.State;

			}
		}

		private static object _lock = new object();
        /// <summary>
        /// An endpoint is created on its first update by GetEndPoint, and nothing here removes
        /// entries; the dictionary is only touched while _lock is held.
        /// </summary>
        private static Dictionary<System.Sooid, LogEndpoint> _eps = new Dictionary<System.Sooid, LogEndpoint>();

        /// <summary>
        /// Must be called with _lock held, as every public method here does.
        /// </summary>
        private static LogEndpoint GetEndPoint(System.Sooid id)
        {
            if (!_eps.TryGetValue(id, out LogEndpoint? ep))
            {
                ep = _eps[id] = new LogEndpoint();
            }
            return ep;
        }

        public static void UpdateLogTag(System.Sooid endpointid, string? tag)
        {
            lock (_lock)
            {
                GetEndPoint(endpointid).UpdateLogTag(tag);
            }
        }

        public static void UpdateZoneStatus(System.Sooid endpointid, ZoneStatus status)
        {
            lock (_lock)
            {
                GetEndPoint(endpointid).UpdateZoneStatus(status);
            }
        }

        public static void UpdateProcessingSpeed(System.Sooid endpointid, double? processing_speed)
        {
            lock (_lock)
            {
                GetEndPoint(endpointid).UpdateProcessingSpeed(processing_speed);
            }
        }

        public static void UpdatePrebuffer(System.Sooid endpointid, int percent)
        {
            lock (_lock)
            {
                GetEndPoint(endpointid).UpdatePrebuffer(percent);
            }
        }

        public static void UpdatePlaybackFormat(System.Sooid endpointid, StreamFormat format)
        {
            lock (_lock)
            {
                GetEndPoint(endpointid).UpdatePlaybackFormat(format);
            }
        }

        public static void UpdateSignalPath(System.Sooid endpointid, IEnumerable<SignalPathElement> elements, SignalPathQuality quality)
        {
            lock (_lock)
            {
                GetEndPoint(endpointid).UpdateSignalPath(elements, quality);
            }
        }
    }
}
