/*
 * Plays an HLS audio URL as a stream of decoded PCM frames. HLSAudioSignal builds an HLSStream,
 * hands it (wrapped in a FailureRecordingStream) to a streaming decoder from the audio extraction
 * service, and converts decoder output for callers of Read. HLSStream follows master playlists to
 * the best variant, keeps a queue of segment URIs fed by playlist reloads, and joins segment
 * bodies into one forward-only byte stream. MPEG-2 TS bodies are unwrapped by MPEG2TSStream and
 * PESStream, and fragmented MP4 bodies by MP4Stream, using boxes parsed by MP4BoxReader.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;

using Base;

using Zalsabex.Media;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Status = Zalsabex.Media.Status;

namespace Zalsabex.Audio {
    /// <summary>
    /// Non-seekable IAudioSignal over a live or VOD HLS URL. Construction blocks until the first
    /// frame decodes or 15 seconds pass, and Dispose releases the decoder before the stream.
    /// </summary>
    public class HLSAudioSignal : IAudioSignal, IDisposable {
        /// <summary>
        /// Frames handed out by Read so far, including the one consumed by the startup probe;
        /// reported as FramePosition.
        /// </summary>
        int _pos;
        /// <summary>
        /// PCM format built from the decoder's AudioFileInfo; what callers see through Format.
        /// </summary>
        StreamFormat _format;
        /// <summary>
        /// Built for the PCM bit depth and channel count; converts the decoder's int samples into
        /// caller bytes.
        /// </summary>
        DspHelper _helper;
        HLSStream _stream;
        FailureRecordingStream _decoderstream; // wraps _stream: records out-of-band failures (e.g. fetch failure) so Read() can surface them
        IDecoder _decoder;
        /// <summary>
        /// Container codec detected by HLSStream on the first segment, kept for the StreamFormat
        /// property.
        /// </summary>
        FileFormat _streamformat;
        string _url;
        /// <summary>
        /// Scratch int sample buffer shared by all Read calls and grown by EnsureDspBuf as needed.
        /// </summary>
        int[] _buf;

        private static Logger Log = new Logger(null, null, Bits.Gate("zalsabex.broker.audio.hslradiodebug"), new[] { "audiosignal", "hls" }, new[] { "internetradiodebug", "hslradiodebug" });

        /// <summary>
        /// Order matters: the HLSStream constructor already fetches the playlist and opens the
        /// first segment, so its Format is known before a decoder is chosen; only after the decoder
        /// reports AudioFileInfo can the PCM format and helper be built, and only then can a frame
        /// be probed.
        /// </summary>
        public HLSAudioSignal(string url) {
            _url = url;
            try {
                _stream = new HLSStream(new Uri(_url));
                // Format stays null if no segment could be typed; without it no decoder can be
                // picked.
                if (!_stream.Format.HasValue) {
                    throw new Exception("couldn't determine stream format; bailing out");
                }
                _streamformat = _stream.Format.Value;
                Status ok;
                // The wrapper is assigned inside the call so _decoderstream is already set when
                // the decoder first reads; Read later asks it for a recorded failure.
                ok = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateStreamingDecoder(_stream.Format.Value, _decoderstream = new FailureRecordingStream(_stream), 0, out _decoder);
                // NotSupported and CorruptFile both become CorruptMediaException; any other
                // non-Success status becomes a generic exception carrying the status name.
                if (ok == Status.NotSupported || ok == Status.CorruptFile) {
                    throw new CorruptMediaException();
                } else if (ok != Status.Success) {
                    throw new Exception("Decoder init failure: " + ok);
                }
                // initialize format, helper
                var raw = _decoder.AudioFileInfo;
                // Channels, bit depth and sample rate come straight from the decoder; the channel
                // layout is left Unknown.
                _format = new StreamFormat(raw.Channels, raw.BitsPerSample, raw.SampleRate, StreamChannelLayout.Unknown, false);
                _helper = new DspHelper(_format.BitsPerSample, _format.Channels);
                // Probing one frame here surfaces a dead or undecodable stream during
                // construction, not on the caller's first Read.
                _ReadFirstFrame();
            } catch (Exception ex) {
                Log.WriteWarning("error kicking off streaming: " + ex);
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Container codec such as Aac for a video/mp2t stream, as opposed to Format, which is the
        /// decoded PCM format.
        /// </summary>
        public FileFormat StreamFormat { get { return _streamformat; } }

        /// <summary>
        /// Raised from Read with key "abr" and the decoder's average bit rate as text, on every
        /// call where that rate is nonzero.
        /// </summary>
        public event IAudioSignal_InfoDelegate Info = null;

        /// <summary>
        /// Reads one frame on a pool thread and waits up to 15 seconds, turning a hang in the
        /// network or decoder into RemoteLoadTimeoutException. The probed frame is discarded and
        /// _pos becomes 1.
        /// </summary>
        void _ReadFirstFrame() {
            var mre = new ManualResetEvent(false);
            Exception exc = null;
            // The worker stores any exception in exc; it is rethrown on the calling thread after
            // the wait so the constructor's catch sees it.
            ThreadUtil.QueueUserWorkItem((p) => {
                try {
                    var tmp = new byte[_format.BytesPerFrame];
                    // Zero frames from a successful read counts as a startup failure here, not as
                    // an empty stream.
                    if (Read(tmp, 0, 1) != 1) throw new RemoteLoadTimeoutException("HLS: Failed to read first frame");
                } catch (Exception ex) {
                    exc = ex;
                } finally {
                    try {
                        mre.Set();
                    } catch { };
                }
            });
            // The 15000 ms cover the whole first Read: playlist reload waits, segment retries and
            // decoder work all count against it.
            if (!mre.WaitOne(15000, false)) {
                // stop the worker's reads before the caller tears down the decoder
                try { _stream.Close(); } catch { }
                // Unbounded wait: the worker must have left Read before the constructor's catch
                // disposes the decoder. After Close, HLSStream.Read sees a null inner stream and
                // returns, so this wait ends once any in-flight request returns.
                mre.WaitOne();
                throw new RemoteLoadTimeoutException("HLS: timed out while starting stream");
            }
            try { mre.Close(); } catch { }
            if (exc != null) {
                // The worker's exception object is thrown as-is, so the constructor fails with the
                // same type (for example IOException or RemoteLoadTimeoutException) that a direct
                // Read would raise.
                throw exc;
            }
        }

        /// <summary>
        /// Live HLS has no fixed length or random access: FrameCount is null and Seek always
        /// throws.
        /// </summary>
        public bool CanSeek { get { return false; } }
        public long FramePosition { get { return _pos; } }
        public long? FrameCount { get { return null; } }
        public StreamFormat Format { get { return _format; } }

        public void Seek(long whichframe) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Decodes up to frames frames into buffer at offset and returns how many were produced.
        /// Each call reports the bit rate, decodes, checks for a recorded stream failure, converts,
        /// then advances _pos.
        /// </summary>
        public int Read(byte[] buffer, int offset, int frames) {
            // A request for zero frames returns before touching the decoder or raising Info.
            if (frames == 0) return 0;
            // The grown buffer is kept in the _buf field, so concurrent Read calls would share it.
            _helper.EnsureDspBuf(ref _buf, frames);
            Status ok;
            int frames_read;
            try {
                // Bit-rate reporting is best effort: a throwing getter or subscriber is swallowed
                // and never fails the read.
                int br = _decoder.AverageBitRate;
                if (br != 0 && Info != null) Info(this, "abr", br.ToString());
            } catch { }
            // The decoder pulls compressed bytes through _decoderstream, which in turn drives
            // HLSStream's segment switching and playlist reloads.
            ok = _decoder.Read(_buf, frames, out frames_read);

            // A failed or empty decode is first checked against the failure recorded on the
            // wrapped stream; when one exists, such as an HLSFetchException after retries ran out,
            // it wins over the decoder status and becomes the inner exception of the IOException.
            if (ok != Status.Success || frames_read == 0) {
                Exception f = _decoderstream != null ? _decoderstream.Failure : null;
                if (f != null) throw new IOException("HLS stream failed: " + f.Message, f);
            }

            // Only Success copies samples out; frames_read may be fewer than requested.
            if (ok == Status.Success) {
                _helper.RepackFrom32(_buf, buffer, offset, frames_read);
            } else {
                frames_read = 0; 
                // Same mapping as the constructor: NotSupported and CorruptFile become
                // CorruptMediaException, any other status an IOException with the status name.
                if ((ok == Status.NotSupported) || (ok == Status.CorruptFile)) {
                    throw new CorruptMediaException();
                }
                throw new IOException("Read failure: " + ok);
            }

            // Reached only on Success, so _pos counts delivered frames only.
            _pos += frames_read;
            return frames_read;
        }

        /// <summary>
        /// Each field is set to null only after its Dispose returns, and exceptions are swallowed,
        /// so a second call or a call after a partial construction does nothing more.
        /// </summary>
        public void Dispose() {
            if (_decoder != null) {
                try {
                    _decoder.Dispose();
                    _decoder = null;
                } catch { }
            }
            if (_stream != null) {
                try {
                    _stream.Dispose();
                    _stream = null;
                } catch { }
            }
        }

        /// <summary>
        /// Forward-only Stream joining the bodies of HLS media segments. The constructor resolves
        /// the playlist and opens the first segment; Read drains the current body and calls
        /// _OpenMedia at each end, which reloads the playlist, waits on live streams and unwraps
        /// the next body. Reads fall short only after a VOD playlist runs out or Close.
        /// </summary>
        internal class HLSStream : Stream {

            /// <summary>
            /// Codec of the segments; null until the first segment is opened, then required to stay
            /// the same for every later segment.
            /// </summary>
            public FileFormat? Format { get; private set; }
            
            /// <summary>
            /// The public constructor waits with real Thread.Sleep delays.
            /// </summary>
            public HLSStream(Uri uri) : this(uri, Thread.Sleep) {
            }

            // The fetch loop's waits go through `_sleep` rather than Thread.Sleep directly, so tests can drive
            // the retry and reload paths without real delays.
            internal HLSStream(Uri uri, Action<TimeSpan> sleep) {
                // Each pass downloads uri; a master playlist replaces uri with its best variant
                // and loops again, while a media playlist fills the queue and breaks out.
                _sleep = sleep;
                while (true) {
                    Log.WriteDebug("Opening HLS Playlist " + LogRedaction.UrlForLog(uri?.ToString()));
                    bool is_vod_stream = false;
                    bool is_master = false;
                    // Blocks on the async request, with a 10 second timeout.
                    using (var resp = EasyHttp.GetAsync(new EasyHttp.Params { Url = uri.ToString(), TimeOut = TimeSpan.FromSeconds(10) }).Result) {
                        using (StreamReader reader = new StreamReader(resp.GetStream())) {
                        // Relative variant, segment and map URIs resolve against the final
                        // response URI, so a redirected playlist still resolves them; the
                        // requested uri is the fallback.
                        var baseUri = resp.ResponseUri ?? uri;
                            var variants = new List<Tuple<int, Uri>>();
                            var mediaSegments = new List<Uri>();
                            long mediaSequence = 0;
                            bool sawMediaSequence = false;
                            string line = reader.ReadLine();
                            while (line != null) {
                                line = line.Trim();
                                // Tag and blank lines are logged verbatim, other lines only as a
                                // redacted resolved URI.
                                Log.WriteDebug("playlist line: {0}", line.StartsWith('#') || line.Length == 0 ? line : Uri.TryCreate(baseUri, line, out Uri mediaUri) ? LogRedaction.UrlForLog(mediaUri.ToString()) : "<not a uri>");
                                // End of stream
                                if (line == "#EXT-X-ENDLIST") {
                                    // An #EXT-X-ENDLIST line sets is_master, which below marks the
                                    // playlist as not live.
                                    is_master = true;
                                }
                                // It's a VOD stream
                                if (line.StartsWith("#EXT-X-PLAYLIST-TYPE:", StringComparison.Ordinal) && line.Contains("VOD")) {
                                    is_vod_stream = true;
                                }
                                // The sequence counts only if it parses as a non-negative integer
                                // in the invariant culture; a malformed or negative value leaves
                                // sawMediaSequence false, as if the tag were absent.
                                if (line.StartsWith("#EXT-X-MEDIA-SEQUENCE:", StringComparison.Ordinal) && long.TryParse(line.Substring("#EXT-X-MEDIA-SEQUENCE:".Length).Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var parsedMediaSequence) && parsedMediaSequence >= 0) {
                                    mediaSequence = parsedMediaSequence;
                                    sawMediaSequence = true;
                                }
                                // It's a master playlist
                                if (line.StartsWith("#EXT-X-STREAM-INF:", StringComparison.Ordinal)) {
                                    // The variant URI is the very next physical line, taken
                                    // without trimming.
                                    string mediaLine = reader.ReadLine();
                                    if (mediaLine != null) {
                                        // Attributes are split on commas and then on '=', so only
                                        // a piece exactly like BANDWIDTH=128000 counts; a missing
                                        // or unparsable value leaves 0.
                                        string[] tags = line.Substring("#EXT-X-STREAM-INF:".Length).Split(',');
                                        int bandwidth = 0;
                                        foreach (string tag in tags) {
                                            string[] kv = tag.Split('=');
                                            if (kv.Length == 2 && kv[0] == "BANDWIDTH") {
                                                Utils.TryParseInt(kv[1], out bandwidth);
                                            }
                                        }
                                        Log.WriteDebug("    Got Variant Stream (Bandwidth {0}): {1}", bandwidth, LogRedaction.UrlForLog(mediaLine));
                                        variants.Add(Tuple.Create(bandwidth, new Uri(baseUri, mediaLine)));
                                    }
                                }
                                // Parse MP4 initialization segment URI
                                if (line.StartsWith("#EXT-X-MAP:", StringComparison.Ordinal)) {
                                    // Scans for URI="..." inside the map attributes; uriEnd > 0
                                    // requires a non-empty URI, and a later map line in the same
                                    // playlist overwrites an earlier one.
                                    var span = line.AsSpan("#EXT-X-MAP:".Length);
                                    int uriStart = span.IndexOf("URI=\"");
                                    if (uriStart >= 0) {
                                        uriStart += "URI=\"".Length;
                                        int uriEnd = span.Slice(uriStart).IndexOf('"');
                                        if (uriEnd > 0) {
                                            var uriStr = span.Slice(uriStart, uriEnd).ToString();
                                            _initSegmentUri = new Uri(baseUri, uriStr);
                                            Log.WriteDebug("    Got Init Segment URI: {0}", LogRedaction.UrlForLog(_initSegmentUri?.ToString()));
                                        }
                                    }
                                }
                                // It's a media segment
                                if (line.StartsWith("#EXTINF:", StringComparison.Ordinal)) {
                                    // Each #EXTINF is paired with the following line as its
                                    // segment URI; an #EXTINF on the last line is dropped.
                                    string mediaLine = reader.ReadLine();
                                    if (mediaLine != null) {
                                        Log.WriteDebug("    Got Media URI: {0}", LogRedaction.UrlForLog(mediaLine));
                                        mediaSegments.Add(new Uri(baseUri, mediaLine));
                                    }
                                }
                                line = reader.ReadLine();
                            }
                            // if we have master/variant media playlists, pick the highest and redo the loop
                            if (variants.Count > 0) {
                                // Highest BANDWIDTH wins; OrderByDescending is stable, so among
                                // equal bandwidths the first listed variant is chosen. Segments
                                // listed in a master playlist are discarded by the continue.
                                uri = variants.OrderByDescending((x) => x.Item1).First().Item2;
                                Log.WriteDebug("    Got master playlist, pick highest bitrate variant playlist and go again: " + LogRedaction.UrlForLog(uri?.ToString()));
                                continue;
                            }

                            // Live unless the playlist has #EXT-X-ENDLIST or a VOD playlist type;
                            // _UpdatePlaylist reapplies the same rule on every reload.
                            if (!is_vod_stream && !is_master) {
                                _is_live_stream = true;
                                Log.WriteDebug($"Initial stream type detected: {(_is_live_stream ? "LIVE" : "VOD")} (has_endlist={is_master}, has_vod_type={is_vod_stream})");
                            } else {
                                _is_live_stream = false;
                                Log.WriteDebug($"Initial stream type detected: {(_is_live_stream ? "LIVE" : "VOD")} (has_endlist={is_master}, has_vod_type={is_vod_stream})");
                            }

                            // A valid media sequence on the first media playlist selects tracking
                            // by sequence number; otherwise segments are deduplicated by URI.
                            // Later reloads may switch modes.
                            _track_by_sequence = sawMediaSequence;
                            if (_track_by_sequence) {
                                _EnqueueBySequence(mediaSequence, mediaSegments);
                            } else {
                                _EnsureDedupCapacity(mediaSegments.Count);
                                foreach (var segment in mediaSegments) _PushUri(segment);
                            }

                            break;
                        }
                    }
                }
                // The final variant playlist URI is the one _UpdatePlaylist reloads.
                _playlist_uri = uri;
                // false uses the segments just parsed without reloading, which requires at least
                // one queued URI; opening sets Format, which the outer constructor checks.
                _OpenMedia(false);
            }

            /// <summary>
            /// Playback queue consumed from the front by _OpenMedia; both tracking modes append to
            /// it.
            /// </summary>
            List<Uri> _media_uris = new List<Uri>();
            /// <summary>
            /// _seen_uris and _uriq together form a bounded FIFO set: _uriq keeps insertion order
            /// so the oldest URI can be forgotten once more than _dedup_cap are held.
            /// </summary>
            HashSet<Uri> _seen_uris = new HashSet<Uri>();
            Queue<Uri> _uriq = new Queue<Uri>();
            bool _first_open = true;
            // Sequence-tracked streams track playlist position (media sequence), not URI identity.
            long _next_seq = -1;
            /// <summary>
            /// Starting size of the dedup window; changed only through
            /// HLSLivePosition.DedupCacheCapacity.
            /// </summary>
            int _dedup_cap = 200;

            /// <summary>
            /// True while reloads are placed by media sequence; cleared by re-anchoring by URI and
            /// set again by LatchAndEnqueue.
            /// </summary>
            bool _track_by_sequence;
            int _tagless_reloads; // consecutive reloads with no #EXT-X-MEDIA-SEQUENCE while tracking by it
            /// <summary>
            /// Both the number of tag-less reloads passed to PlanReload as the limit and the number
            /// of segments kept at the live edge when re-anchoring.
            /// </summary>
            private const int TaglessReloadsBeforeReanchor = 3;

            // Injectable sleep (see the internal ctor): production uses Thread.Sleep.
            readonly Action<TimeSpan> _sleep;

            // One-shot URI dedup queue: make it big enough to hold a whole playlist batch, otherwise pushing it evicts a still-needed URI from the _seen_uris set and re-enqueues it (duplicate playback).
            void _EnsureDedupCapacity(int windowSize) {
                // The helper gets the batch size and current capacity, and its result replaces the
                // capacity.
                _dedup_cap = HLSLivePosition.DedupCacheCapacity(windowSize, _dedup_cap);
            }

            /// <summary>
            /// Queues a URI for playback only the first time it is seen within the dedup window.
            /// With a cap of 200, the 201st distinct URI makes _uriq hold 201 entries, so the
            /// oldest is dequeued and removed from _seen_uris and could be queued again if a later
            /// playlist still lists it.
            /// </summary>
            void _PushUri(Uri uri) {
                if (_seen_uris.Add(uri)) {
                    _media_uris.Add(uri);
                    Log.WriteDebug("_Push({0})", LogRedaction.UrlForLog(uri?.ToString()));
                    _uriq.Enqueue(uri);
                    if (_uriq.Count > _dedup_cap) {
                        _seen_uris.Remove(_uriq.Dequeue());
                    }
                }
            }

            // Media-sequence reload: enqueue only segments past the last one consumed (see HLSLivePosition.PlanEnqueue for the rule).
            void _EnqueueBySequence(long media_sequence, List<Uri> segments) {
                if (segments.Count == 0) return; // nothing to re-anchor on; keep the last position, retry next reload
                // PlanEnqueue receives the cursor, the playlist's first sequence, its length and
                // liveness, and returns the start index into segments, which log case applies and
                // the new cursor.
                var plan = HLSLivePosition.PlanEnqueue(_next_seq, media_sequence, segments.Count, _is_live_stream);
                // Sequence of the last listed segment: media_sequence 100 with 6 segments gives
                // 105, and segment i carries sequence 100 + i.
                long lastSeq = media_sequence + segments.Count - 1;
                switch (plan.Outcome) {
                    case HLSPositionOutcome.Initial:
                        Log.WriteDebug($"HLS initial position: seq {media_sequence + plan.StartIndex} (playlist {media_sequence}..{lastSeq}, {(_is_live_stream ? "LIVE" : "VOD")})");
                        break;
                    case HLSPositionOutcome.FellBehind:
                        Log.WriteWarning($"HLS fell behind live window (wanted seq {_next_seq}, playlist starts at {media_sequence}); repositioning to live edge (seq {media_sequence + plan.StartIndex})");
                        // After falling behind, URIs still queued from the old window are dropped
                        // so playback jumps ahead instead of playing stale segments first.
                        _media_uris.Clear();
                        break;
                    case HLSPositionOutcome.NothingNew:
                        Log.WriteDebug($"HLS no new segments (next seq {_next_seq}, playlist ends at {lastSeq})");
                        break;
                }
                // Only segments at or after StartIndex are queued; a StartIndex at or beyond
                // segments.Count queues nothing.
                for (int i = plan.StartIndex; i < segments.Count; i++) {
                    _media_uris.Add(segments[i]);
                    Log.WriteDebug($"HLS enqueue seq {media_sequence + i}: {LogRedaction.UrlForLog(segments[i].ToString())}");
                }
                // The cursor takes PlanEnqueue's value even when nothing new was queued.
                _next_seq = plan.NextSeq;
            }

            // Drops sequence tracking and queues only the last few segments of the playlist; the earlier ones are only marked as seen.
            void _ReanchorByUriToLiveEdge(List<Uri> segments) {
                // All queue and dedup state is reset first, so nothing from the sequence-tracked
                // period survives.
                _media_uris.Clear();
                _seen_uris.Clear();
                _uriq.Clear();
                _track_by_sequence = false;
                _next_seq = -1;
                _EnsureDedupCapacity(segments.Count);
                // For example 10 segments give threshold 7: indices 0 to 6 are only recorded as
                // seen and 7 to 9 are queued; with 3 or fewer segments the threshold is 0 and all
                // are queued.
                int threshold = Math.Max(0, segments.Count - TaglessReloadsBeforeReanchor);
                for (int i = 0; i < segments.Count; i++) {
                    if (i < threshold) {
                        // Seen, not pushed: never enqueued, dedup bookkeeping only.
                        if (_seen_uris.Add(segments[i])) {
                            _uriq.Enqueue(segments[i]);
                            if (_uriq.Count > _dedup_cap) {
                                _seen_uris.Remove(_uriq.Dequeue());
                            }
                        }
                    } else {
                        // Goes through _PushUri so the queued tail shares the dedup window and
                        // eviction used by later reloads.
                        _PushUri(segments[i]);
                    }
                }
            }

            /// <summary>
            /// Recomputed on every playlist parse; decides in _OpenMedia whether an empty queue
            /// means waiting or end of stream, and is passed to PlanEnqueue.
            /// </summary>
            private bool _is_live_stream = false;
            
            /// <summary>
            /// Reloads the media playlist once and feeds new segments into the queue by the current
            /// tracking mode. It never waits itself; _OpenMedia loops around it.
            /// </summary>
            void _UpdatePlaylist() {
                Log.WriteDebug("_UpdatePlaylist HLS Playlist: " + LogRedaction.UrlForLog(_playlist_uri?.ToString()));
                bool is_vod_stream = false;
                bool is_master = false;
                long mediaSequence = 0;
                bool sawMediaSequence = false;
                var mediaSegments = new List<Uri>();
                using (var resp = EasyHttp.GetAsync(new EasyHttp.Params { Url = _playlist_uri.ToString(), TimeOut = TimeSpan.FromSeconds(10) }).Result) {
                    using (StreamReader reader = new StreamReader(resp.GetStream())) {
                        // Replies of 503, 503, 200, 503 reset the streak at the 200, so only three
                        // failures in a row end the stream, with HLSFetchException reaching the
                        // caller through Read.
                        if (resp.StatusCode != 200) {
                            if (++_failed_reloads >= FailedReloadsBeforeEnd) {
                                Log.WriteWarning($"error reloading playlist, status code: {resp.StatusCode}, {_failed_reloads} times in a row; ending the stream");
                                throw new HLSFetchException($"HLS playlist reload failed with status code {resp.StatusCode}, {_failed_reloads} times in a row");
                            }
                            // Hold position: the enqueue cursor (_next_seq) and dedup set are untouched, so once the server recovers, the reload resumes where we left off.
                            Log.WriteWarning($"error reloading playlist, status code: {resp.StatusCode}; holding position");
                            return;
                        }
                        _failed_reloads = 0; // a success breaks the streak, consecutive means consecutive
                        var baseUri = resp.ResponseUri ?? _playlist_uri;
                        string line = reader.ReadLine();
                        while (line != null) {
                            line = line.Trim();

                            // Parse MP4 initialization segment URI
                            if (line.StartsWith("#EXT-X-MAP:", StringComparison.Ordinal)) {
                                // Unlike the constructor, a changed map URI here also drops the
                                // cached init boxes, so the next MP4 segment fetches and parses
                                // the new initialization segment.
                                var mapContent = line.Substring("#EXT-X-MAP:".Length);
                                var uriStart = mapContent.IndexOf("URI=\"");
                                if (uriStart >= 0) {
                                    uriStart += "URI=\"".Length;
                                    var uriEnd = mapContent.IndexOf('"', uriStart);
                                    if (uriEnd > uriStart) {
                                        var uriStr = mapContent.Substring(uriStart, uriEnd - uriStart);
                                        var newInitSegmentUri = new Uri(baseUri, uriStr);
                                        if (_initSegmentUri == null || !_initSegmentUri.Equals(newInitSegmentUri)) {
                                            _initSegmentUri = newInitSegmentUri;
                                            _initSegmentBoxes = null;
                                            Log.WriteDebug("    Init Segment URI changed: {0}", LogRedaction.UrlForLog(_initSegmentUri?.ToString()));
                                        }
                                    }
                                }
                            }

                            // End of stream
                            if (line == "#EXT-X-ENDLIST") {
                                is_master = true;
                            }
                            // It's a VOD stream
                            if (line.StartsWith("#EXT-X-PLAYLIST-TYPE:", StringComparison.Ordinal) && line.Contains("VOD")) {
                                is_vod_stream = true;
                            }
                            // Same validity rule for the media sequence as in the constructor.
                            if (line.StartsWith("#EXT-X-MEDIA-SEQUENCE:", StringComparison.Ordinal) && long.TryParse(line.Substring("#EXT-X-MEDIA-SEQUENCE:".Length).Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var parsedMediaSequence) && parsedMediaSequence >= 0) {
                                mediaSequence = parsedMediaSequence;
                                sawMediaSequence = true;
                            }
                            // It's a media segment
                            if (line.StartsWith("#EXTINF:", StringComparison.Ordinal)) {
                                // Only #EXTINF-paired URIs are collected on reload; variant lines
                                // are not followed here.
                                string mediaLine = reader.ReadLine();
                                if (mediaLine != null) {
                                    mediaSegments.Add(new Uri(baseUri, mediaLine));
                                }
                            }

                            line = reader.ReadLine();
                        }
                    }
                }

                if (!is_vod_stream && !is_master) {
                    _is_live_stream = true;
                    Log.WriteDebug($"Stream type detected: {(_is_live_stream ? "LIVE" : "VOD")} (has_endlist={is_master}, has_vod_type={is_vod_stream})");
                } else {
                    _is_live_stream = false;
                    Log.WriteDebug($"Stream type detected: {(_is_live_stream ? "LIVE" : "VOD")} (has_endlist={is_master}, has_vod_type={is_vod_stream})");
                }

                // A valid tag resets the tag-less streak, and a missing one counts only while
                // tracking by sequence; PlanReload then picks the action from the tag, the mode
                // and the streak.
                if (sawMediaSequence) _tagless_reloads = 0;
                else if (_track_by_sequence) _tagless_reloads++;
                switch (HLSLivePosition.PlanReload(sawMediaSequence, _track_by_sequence, _tagless_reloads, TaglessReloadsBeforeReanchor)) {
                    // URI-identity dedup, the same path the constructor takes when no sequence was
                    // seen.
                    case HLSReloadAction.LegacyPush:
                        _EnsureDedupCapacity(mediaSegments.Count);
                        foreach (var segment in mediaSegments) _PushUri(segment);
                        break;
                    // Latching into sequence mode discards the URI queue and dedup set; _next_seq
                    // is still -1 here, so PlanEnqueue sees no earlier position.
                    case HLSReloadAction.LatchAndEnqueue:
                        _media_uris.Clear();
                        _seen_uris.Clear();
                        _uriq.Clear();
                        _track_by_sequence = true;
                        _EnqueueBySequence(mediaSequence, mediaSegments);
                        break;
                    case HLSReloadAction.EnqueueBySequence:
                        _EnqueueBySequence(mediaSequence, mediaSegments);
                        break;
                    // Nothing is queued and the cursor stays put; the warning appears only on the
                    // first tag-less reload of a streak.
                    case HLSReloadAction.Hold:
                        if (_tagless_reloads == 1) Log.WriteWarning("HLS reload omitted #EXT-X-MEDIA-SEQUENCE while tracking by sequence; holding position until it returns");
                        break;
                    case HLSReloadAction.ReanchorByUri:
                        if (mediaSegments.Count > 0) {
                            Log.WriteWarning($"HLS #EXT-X-MEDIA-SEQUENCE absent for {_tagless_reloads} reloads; giving up sequence tracking and re-anchoring to live edge by URI");
                            // Re-anchor by URI: keep only a short fresh window.
                            // No-op for an empty playlist.
                            _ReanchorByUriToLiveEdge(mediaSegments);
                        }
                        break;
                }
            }

            /// <summary>
            /// Returns the parsed boxes of the #EXT-X-MAP segment, downloading them once and
            /// reusing them until a reload sees a different map URI. Throws when there is no map
            /// URI, the reply is not 200, or ftyp or moov is missing at the top level.
            /// </summary>
            List<MP4Box> _LoadInitializationSegment() {
                if (_initSegmentBoxes != null) {
                    return _initSegmentBoxes;
                }

                if (_initSegmentUri == null) {
                    throw new Exception("No initialization segment URI found (missing #EXT-X-MAP in playlist)");
                }

                Log.WriteDebug("Loading MP4 initialization segment: " + LogRedaction.UrlForLog(_initSegmentUri?.ToString()));

                try {
                    using (var resp = EasyHttp.GetAsync(new EasyHttp.Params { Url = _initSegmentUri.ToString(), TimeOut = TimeSpan.FromSeconds(10) }).Result) {
                        if (resp.StatusCode != 200) {
                            throw new Exception($"Failed to fetch initialization segment: HTTP {resp.StatusCode}");
                        }

                        using (var stream = resp.GetStream()) {
                            // ReadBoxes parses the whole body, recursing into container boxes such
                            // as moov so the stsd path can be followed later.
                            _initSegmentBoxes = MP4BoxReader.ReadBoxes(stream);
                        }
                    }
                } catch (Exception ex) {
                    // Fetch and parse errors are rethrown with a message naming the init segment
                    // and the original as inner exception.
                    throw new Exception("Error loading MP4 initialization segment: " + ex.Message, ex);
                }

                var ftyp = MP4BoxReader.FindBox(_initSegmentBoxes, "ftyp");
                var moov = MP4BoxReader.FindBox(_initSegmentBoxes, "moov");

                if (ftyp == null) {
                    throw new Exception("MP4 initialization segment missing ftyp box");
                }
                if (moov == null) {
                    throw new Exception("MP4 initialization segment missing moov box");
                }

                Log.WriteDebug("    Loaded initialization segment: ftyp={0} moov={1} bytes", ftyp.Size, moov.Size);

                return _initSegmentBoxes;
            }

            /// <summary>
            /// Returns a copy, header included, of the first child box of type childBoxType inside
            /// the first stsd sample entry, and only if that entry's type equals codecFourCC; null
            /// on any mismatch or bad box size.
            /// </summary>
            private static byte[] _ExtractCodecChildBox(List<MP4Box> initSegmentBoxes, string codecFourCC, string childBoxType) {
                if (initSegmentBoxes == null) return null;
                
                var stsdBox = MP4BoxReader.FindBoxPath(initSegmentBoxes, "moov", "trak", "mdia", "minf", "stbl", "stsd");
                // The entry type sits at offset 12, after 4 bytes of version/flags, 4 bytes of
                // entry count and 4 bytes of entry size, so at least 36 bytes are required.
                if (stsdBox?.Data == null || stsdBox.Data.Length < 36) return null;
                
                var data = stsdBox.Data;
                int entryPos = 4 + 4;  // version+flags, entry_count
                
                if (entryPos + 4 + 24 > data.Length) return null;
                
                string fourCC = System.Text.Encoding.ASCII.GetString(data, entryPos + 4, 4);
                if (fourCC != codecFourCC) return null;
                
                // Child boxes start after the 8-byte sample entry header and 28 bytes of fixed
                // audio sample entry fields: 8 + 8 + 28 = 44.
                int childPos = entryPos + 8 + 28;
                
                while (childPos + 8 <= data.Length) {
                    uint boxSize = MP4BoxReader.ReadBigEndianUInt32(data, childPos);
                    // A size below the 8-byte header or past the end of stsd stops the walk, which
                    // also keeps a zero size from looping forever.
                    if (boxSize < 8 || boxSize > (uint)(data.Length - childPos)) {
                        Log.WriteDebug($"    Invalid box size {boxSize} at offset {childPos}, stopping search");
                        break;
                    }
                    
                    string boxType = System.Text.Encoding.ASCII.GetString(data, childPos + 4, 4);
                    
                    if (boxType == childBoxType) {
                        int fullSize = (int)boxSize;
                        var result = new byte[fullSize];
                        Buffer.BlockCopy(data, childPos, result, 0, fullSize);
                        return result;
                    }
                    
                    // Siblings are reached by adding each box's full size to the offset.
                    childPos += (int)boxSize;
                }
                
                return null;
            }
            
            /// <summary>
            /// Reads one descriptor header at pos: a tag byte, then a length in 7-bit groups where
            /// a set high bit means another byte follows. Returns tag -1 past the end and length 0
            /// if the length bytes run out. Example: 0x03 0x80 0x80 0x80 0x22 gives tag 3, length
            /// 34, body at pos + 5; a length of 0x81 0x05 gives 133.
            /// </summary>
            static (int type, int length, int dataPos) _ReadEsdsDescriptor(byte[] data, int pos) {
                if (pos >= data.Length) return (-1, 0, pos);
                
                int type = data[pos++];
                int length = 0;
                
                // Read variable-length size field
                // Each byte contributes 7 bits of size information
                byte b;
                do {
                    if (pos >= data.Length) return (type, 0, pos);
                    b = data[pos++];
                    // Shift accumulated bits left by 7 and OR in the 7 bits from the current byte
                    length = (length << 7) | (b & 0x7F);
                } while ((b & 0x80) != 0);
                
                return (type, length, pos);
            }
            
            static byte[] _ExtractAudioSpecificConfig(List<MP4Box> initSegmentBoxes) {
                var esdsBox = _ExtractCodecChildBox(initSegmentBoxes, "mp4a", "esds");
                if (esdsBox == null || esdsBox.Length < 12) return null;
                
                // Offset 12 skips the esds box's 8-byte header and its 4-byte version/flags.
                var (typeTag, lengthTag, pos) = _ReadEsdsDescriptor(esdsBox, 12);
                if (typeTag != 0x03) {
                    Log.WriteWarning($"    esds: Expected ES_Descriptor (tag 0x03), got {typeTag}");
                    return null;
                }
                
                // Skips a fixed 3 bytes of the ES_Descriptor body before the next descriptor.
                int childPos = pos + 3;
                
                var (typeTag2, lengthTag2, nextPos2) = _ReadEsdsDescriptor(esdsBox, childPos);
                if (typeTag2 != 0x04) {
                    Log.WriteWarning($"    esds: Expected DecoderConfigDescriptor (tag 0x04), got {typeTag2}");
                    return null;
                }
                
                // Skips a fixed 13 bytes of the DecoderConfigDescriptor body to reach the
                // DecoderSpecificInfo descriptor.
                childPos = nextPos2 + 13;
                
                var (typeTag3, lengthTag3, nextPos3) = _ReadEsdsDescriptor(esdsBox, childPos);
                if (typeTag3 != 0x05) {
                    Log.WriteWarning($"    esds: Expected DecoderSpecificInfo (tag 0x05), got {typeTag3}");
                    return null;
                }
                
                // The config is returned only if it is 1 to 19 bytes long and lies fully inside
                // the box; otherwise null.
                if (lengthTag3 > 0 && lengthTag3 < 20 && nextPos3 + lengthTag3 <= esdsBox.Length) {
                    var result = new byte[lengthTag3];
                    Buffer.BlockCopy(esdsBox, nextPos3, result, 0, lengthTag3);
                    Log.WriteDebug($"    Extracted AudioSpecificConfig: {lengthTag3} bytes");
                    return result;
                }
                
                return null;
            }
            
            /// <summary>
            /// Unpacks the first 13 bits: 5 bits of object type, 4 bits of sampling frequency
            /// index, 4 bits of channel configuration. Bytes 0x12 0x10 give object type 2, index 4
            /// and channels 2, so Profile 1. Bytes after the second are ignored.
            /// </summary>
            static AACConfig _ParseAudioSpecificConfig(byte[] config) {
                if (config == null || config.Length < 2) return null;
                
                byte b0 = config[0];
                byte b1 = config[1];
                
                int audioObjectType = (b0 >> 3) & 0x1F;
                int samplingFreqIndex = ((b0 & 0x07) << 1) | ((b1 >> 7) & 0x01);
                int channelConfig = (b1 >> 3) & 0x0F;
                
                Log.WriteDebug($"    AAC config: profile={audioObjectType}, samplingFreqIndex={samplingFreqIndex}, channels={channelConfig}");
                
                // Profile is stored as object type minus one because _SynthesizeADTSHeader writes
                // it straight into the top two bits of the header's third byte.
                return new AACConfig {
                    Profile = audioObjectType - 1,
                    SamplingFreqIndex = samplingFreqIndex,
                    ChannelConfig = channelConfig,
                };
            }
            
            /// <summary>
            /// dfLa has an 8-byte header and 4 bytes of version/flags before the FLAC metadata
            /// blocks, so everything after byte 12 is returned; a box of exactly 12 bytes yields
            /// null.
            /// </summary>
            static byte[] _ExtractFLACMetadata(List<MP4Box> initSegmentBoxes) {
                var dfLaBox = _ExtractCodecChildBox(initSegmentBoxes, "fLaC", "dfLa");
                if (dfLaBox == null || dfLaBox.Length < 12) return null;
                
                int metadataLength = dfLaBox.Length - 12;
                if (metadataLength > 0) {
                    var result = new byte[metadataLength];
                    Buffer.BlockCopy(dfLaBox, 12, result, 0, metadataLength);
                    Log.WriteDebug($"    Extracted FLAC metadata blocks: {metadataLength} bytes");
                    return result;
                }
                
                return null;
            }

            /// <summary>
            /// Picks the codec from the first stsd sample entry's type at bytes 12 to 15. mp4a and
            /// fLaC return Aac or Flac even when their config cannot be extracted, leaving the
            /// matching out parameter null; any other type returns null.
            /// </summary>
            static FileFormat? _GetMP4CodecFormat(List<MP4Box> initSegmentBoxes, out AACConfig aacConfig, out FLACConfig flacConfig) {
                aacConfig = null;
                flacConfig = null;
                
                if (initSegmentBoxes == null) return null;
                
                var stsdBox = MP4BoxReader.FindBoxPath(initSegmentBoxes, "moov", "trak", "mdia", "minf", "stbl", "stsd");
                if (stsdBox == null || stsdBox.Data == null || stsdBox.Data.Length < 16) {
                    Log.WriteWarning("MP4 initialization segment missing or invalid stsd box");
                    return null;
                }

                var data = stsdBox.Data;
                // Check entry_count (4 bytes at offset 4..7, after version/flags)
                if (MP4BoxReader.ReadBigEndianUInt32(data, 4) == 0 || data.Length < 16) {
                    Log.WriteWarning("MP4 stsd box has no sample entries");
                    return null;
                }

                // Skip version/flags (4 bytes), then entry_count (4 bytes)
                // First entry: entry_size (4 bytes at offset 8), format (4 bytes at offset 12..15)
                var entrySize = MP4BoxReader.ReadBigEndianUInt32(data, 8);
                var fourCC = Encoding.ASCII.GetString(data, 12, 4);

                Log.WriteDebug("    MP4 codec FourCC: '{0}'", fourCC);

                switch (fourCC) {
                    case "mp4a": {
                        // AAC codec in MP4
                        var audioConfig = _ExtractAudioSpecificConfig(initSegmentBoxes);
                        if (audioConfig != null) {
                            aacConfig = _ParseAudioSpecificConfig(audioConfig);
                            if (aacConfig == null) {
                                Log.WriteWarning("Failed to parse AudioSpecificConfig");
                            }
                        } else {
                            Log.WriteWarning("Could not extract AudioSpecificConfig from esds box");
                        }
                        // With aacConfig null, MP4Stream passes mdat bytes through without ADTS
                        // framing.
                        return FileFormat.Aac;
                    }
                    
                    case "fLaC": {
                        // FLAC codec in MP4
                        var flacMeta = _ExtractFLACMetadata(initSegmentBoxes);
                        if (flacMeta != null) {
                            flacConfig = new FLACConfig { MetadataBlocks = flacMeta };
                        } else {
                            Log.WriteWarning("Could not extract FLAC metadata from dfLa box");
                        }
                        return FileFormat.Flac;
                    }
                    
                    default:
                        Log.WriteWarning("Unsupported MP4 codec FourCC: '" + fourCC + "'");
                        return null;
                }
            }
            
            /// <summary>
            /// Moves to the next segment: optionally reloads until something is queued, releases
            /// the current segment, and opens the next queued URI behind the right unwrapping
            /// stream. Returns with _stream null after a VOD playlist runs out or after Close,
            /// which ends HLSStream.Read.
            /// </summary>
            void _OpenMedia(bool update_playlist = true) {
                if (update_playlist) {
                    _UpdatePlaylist();
                    // Live playlists are polled every 3 seconds through _sleep until new segments
                    // appear; Close sets _isdisposed, which ends the wait at the next check.
                    while (_media_uris.Count == 0 && !_isdisposed) {
                        if (!_is_live_stream) {
                            // VOD playlist fully consumed: end of stream
                            _Dispose();
                            return;
                        }
                        _sleep(TimeSpan.FromSeconds(3));
                        if (_isdisposed) return;
                        _UpdatePlaylist();
                    }
                }
                if (_isdisposed) return;
                // The previous segment's response and stream are released before the next fetch.
                _Dispose();
                // With 10 queued URIs startIndex is 7 and the last 3 are kept; this trim runs
                // once, on the first open, and only in URI-tracking mode.
                if (_is_live_stream && _first_open && !_track_by_sequence) {
                    // Live playlist not tracked by sequence: start near the live edge (sequence-tracked streams are placed by _EnqueueBySequence)
                    int startIndex = Math.Max(0, _media_uris.Count - 3);
                    Log.WriteDebug($"Live stream: positioning at live edge (segment {startIndex} of {_media_uris.Count}, {_media_uris.Count - startIndex} segments from end)");
                    if (startIndex > 0) {
                        _media_uris.RemoveRange(0, startIndex);
                    }
                    _first_open = false;
                }
                var next = _media_uris[0];
                _media_uris.RemoveAt(0);
                Log.WriteDebug("Opening Media: " + LogRedaction.UrlForLog(next?.ToString()));
                // _FetchSegment retries transient failures and throws HLSFetchException when it
                // gives up; the exception escapes through Read.
                _res = _FetchSegment(next);
                _stream = _res.GetStream();
                Log.WriteDebug("    Got Content Type: '" + _res.ContentType + "'");
                
                // MP4 is tested first because GetMediaType returns null for MP4 bodies.
                if (_IsMP4ContentType(_res.ContentType, next.AbsoluteUri)) {
                    var initBoxes = _LoadInitializationSegment();
                    var detectedFormat = _GetMP4CodecFormat(initBoxes, out var aacConfig, out var flacConfig);
                    
                    if (!detectedFormat.HasValue) {
                        throw new Exception("Could not determine codec from MP4 initialization segment");
                    }
                    
                    // The codec must stay as first detected; a change throws instead of feeding
                    // the decoder a different format mid-stream.
                    if (Format != null && Format != detectedFormat) {
                        throw new Exception("Content-Type changed");
                    }
                    Format = detectedFormat;
                    Log.WriteDebug("    MP4 codec format: {0}", Format);

                    // Only the first FLAC MP4 segment gets a config, so the 'fLaC' marker and
                    // metadata are emitted once; later segments get null and MP4Stream passes
                    // their mdat through as raw frames continuing the same FLAC stream.
                    _stream = new MP4Stream(_stream, initBoxes, aacConfig, _flacHeaderEmitted ? null : flacConfig);
                    if (flacConfig != null) _flacHeaderEmitted = true;
                } else {
                    var mime_type = GetMediaType(_res.ContentType, next.AbsoluteUri);
                    if (mime_type == null) throw new Exception("missing or unsupported Content-Type: '" + _res.ContentType + "'");
                    if (Format != null && Format != mime_type) throw new Exception("Content-Type changed");
                    Format = mime_type;

                    // The wrapper lets the first bytes be inspected and pushed back if they are
                    // not an ID3 tag.
                    var pbs = new PushBackStream(_stream);
                    _stream = pbs;
                    byte[] buffer = new byte[256];
                    var ret = pbs.ReadFull(buffer, 0, 10);
                    if (10 == ret &&
                        buffer[0] == 'I' && buffer[1] == 'D' && buffer[2] == '3') {
                        // skip a leading ID3 tag; seen in the wild
                        int size = buffer[9] | (buffer[8] << 7) | (buffer[7] << 14) | (buffer[6] << 21);
                        // Skips in chunks of at most 65536 bytes; a tag cut short stops the skip
                        // at the end of data.
                        var gar = new byte[Math.Min(size, 65536)];
                        for (int skipLeft = size; skipLeft > 0; ) {
                            int n = pbs.ReadFull(gar, 0, Math.Min(skipLeft, gar.Length));
                            if (n <= 0) break;
                            skipLeft -= n;
                        }
                    } else if (ret > 0) pbs.PushBack(buffer, 0, ret);
                    // Transport stream bodies are unwrapped twice: MPEG2TSStream keeps the audio
                    // stream's TS payloads and PESStream strips PES headers.
                    if (_res.ContentType.ToLowerInvariant() == "video/mp2t") {
                        _stream = new PESStream(new MPEG2TSStream(_stream));
                    }
                }
            }

            /// <summary>
            /// MP4 when the Content-Type contains mp4 or is an iso.segment type, or else when the
            /// URI's extension is .m4s, .mp4 or .m4a.
            /// </summary>
            private static bool _IsMP4ContentType(string content_type_string, string uri) {
                // Check Content-Type header
                if (!string.IsNullOrEmpty(content_type_string)) {
                    string ctl = content_type_string.ToLowerInvariant();
                    if (ctl.Contains("mp4") || ctl == "video/iso.segment" || ctl == "application/iso.segment") {
                        return true;
                    }
                }
                
                // Check file extension
                var ext = Path.GetExtension(uri).ToLowerInvariant();
                return ext == ".m4s" || ext == ".mp4" || ext == ".m4a";
            }

            /// <summary>
            /// Maps a non-MP4 Content-Type to a codec; the whole lowercased value must match, so
            /// one carrying parameters falls through to the extension check. An empty Content-Type
            /// returns null before the extension is looked at.
            /// </summary>
            static FileFormat? GetMediaType(string content_type_string, string uri) {
                if (string.IsNullOrEmpty(content_type_string)) return null;
                
                // Check for MP4 content types first - they are returned as null here
                // as they are handled specially via _IsMP4ContentType
                if (_IsMP4ContentType(content_type_string, uri)) return null;
                
                switch (content_type_string.ToLowerInvariant()) {
                    case "audio/mpeg":      return FileFormat.Mp3;
                    case "audio/mpeg3":     return FileFormat.Mp3;
                    case "audio/x-mpeg":    return FileFormat.Mp3;
                    case "audio/mp3":       return FileFormat.Mp3;
                    case "audio/x-mp3":     return FileFormat.Mp3;
                    case "audio/x-mpeg3":   return FileFormat.Mp3;
                    case "audio/mpg":       return FileFormat.Mp3;
                    case "audio/x-mpegaudio":
                    case "audio/mpegaudio": return FileFormat.Mp3;
                    case "audio/aac":       return FileFormat.Aac;
                    case "audio/x-aac":     return FileFormat.Aac;
                    case "audio/aacp":      return FileFormat.Aac;
                    // Transport streams map to Aac; _OpenMedia also wraps such bodies in the TS
                    // and PES unwrappers.
                    case "video/mp2t":      return FileFormat.Aac;
                    case "audio/flac":      return FileFormat.Flac;
                    case "application/ogg": return FileFormat.Ogg;
                    case "audio/ogg":       return FileFormat.Ogg;
                }
                switch (Path.GetExtension(uri).ToLowerInvariant()) {
                    case ".mp3": return FileFormat.Mp3;
                    case ".aac": return FileFormat.Aac;
                    case ".flac": return FileFormat.Flac;
                }
                return null;
            }

            /// <summary>
            /// Current map URI, which a reload may replace.
            /// </summary>
            internal Uri InitSegmentUri { get { return _initSegmentUri; } }

            /// <summary>
            /// Three waits allow at most four attempts per segment.
            /// </summary>
            internal static readonly TimeSpan[] SegmentRetryDelays = { TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(400) };

            /// <summary>
            /// Retries follow 429, any 5xx, and the listed codes 998 and 999; any other status ends
            /// the stream at once.
            /// </summary>
            internal static bool IsWorthRetrying(int status) {
                return (status == 998) || (status == 999) || (status == 429) || (status >= 500 && status < 600);
            }

            /// <summary>
            /// Four replies of 503 wait 100, 200 and 400 ms and throw on the fourth attempt; a 404
            /// throws on the first. A reply that arrives after Close is disposed and turned into
            /// ObjectDisposedException.
            /// </summary>
            Base.IHttpResult _FetchSegment(Uri uri) {
                for (int attempt = 0; ; attempt++) {
                    if (_isdisposed) throw new ObjectDisposedException(nameof(HLSStream));
                    var resp = EasyHttp.GetAsync(new EasyHttp.Params { Url = uri.ToString(), TimeOut = TimeSpan.FromSeconds(10) }).Result;
                    if ((resp.StatusCode == 200) && !_isdisposed) return resp;
                    int status = resp.StatusCode;
                    resp.Dispose();
                    if (_isdisposed) throw new ObjectDisposedException(nameof(HLSStream));
                    if (attempt >= SegmentRetryDelays.Length || !IsWorthRetrying(status)) {
                        Log.WriteWarning($"error fetching segment, status code: {status}, after {attempt + 1} attempt(s); ending the stream");
                        throw new HLSFetchException($"HLS segment fetch failed with status code {status} after {attempt + 1} attempt(s)");
                    }
                    Log.WriteWarning($"error fetching segment, status code: {status}; trying again in {SegmentRetryDelays[attempt].TotalMilliseconds} ms");
                    _sleep(SegmentRetryDelays[attempt]);
                }
            }

            /// <summary>
            /// Forward-only: every write, length, position and seek member throws
            /// NotSupportedException.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count) {
                throw new NotSupportedException();
            }
            public override void SetLength(long value) {
                throw new NotSupportedException();
            }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override bool CanRead { get { return true; } }

            public override void Flush() {
            }

            public override long Length {
                get { throw new NotSupportedException(); }
            }

            public override long Position {
                get {
                    throw new NotSupportedException();
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override long Seek(long offset, SeekOrigin origin) {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Fills the whole request, crossing segment boundaries: a zero read from the current
            /// body triggers _OpenMedia, which may block waiting for a live reload. Returns fewer
            /// bytes only once _stream is null.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int left) {
                int ret = 0;
                while (left > 0 && _stream != null) {
                    int read = _stream.ReadFull(buffer, offset, left);
                    if (read == 0) {
                        _OpenMedia();
                    } else {
                        ret += read;
                        offset += read;
                        left -= read;
                    }
                }
                return ret;
            }

            /// <summary>
            /// Releases only the current segment; the object stays usable, and _OpenMedia calls
            /// this between segments.
            /// </summary>
            void _Dispose() {
                if (_res != null) {
                    try { _res.Dispose(); } catch { }
                }

                if (_stream != null) {
                    try { _stream.Dispose(); } catch { }
                }

                _res = null;
                _stream = null;
            }

            /// <summary>
            /// Marks the object disposed before releasing the segment, so the loops in _OpenMedia
            /// and _FetchSegment stop at their next check.
            /// </summary>
            public override void Close() {
                try {
                    _isdisposed = true;
                    _Dispose();
                } finally {
                    base.Close();
                }
            }

            Uri _playlist_uri;

            /// <summary>
            /// HTTP response of the current segment; _stream below is its body, possibly wrapped.
            /// </summary>
            IHttpResult _res;
            Stream _stream;
            /// <summary>
            /// Set only by Close; checked by the waiting and retry loops.
            /// </summary>
            bool _isdisposed;

            // MP4 media fragment support (buffered approach)
            Uri _initSegmentUri;          // MP4 initialization segment URL from #EXT-X-MAP
            /// <summary>
            /// Set to null when a reload sees a new map URI, forcing _LoadInitializationSegment to
            /// fetch again.
            /// </summary>
            List<MP4Box> _initSegmentBoxes;  // Cached initialization segment boxes
            bool _flacHeaderEmitted;  // FLAC stream header already emitted by an earlier segment

            /// <summary>
            /// Consecutive non-200 playlist reloads; any 200 resets it.
            /// </summary>
            internal int _failed_reloads;
            internal const int FailedReloadsBeforeEnd = 3; // consecutive reload failures before the stream ends
        }

        /// <summary>
        /// Strips PES headers from a byte stream of consecutive PES packets and returns only
        /// payloads of packets whose stream id is in 0xC0..0xEF; other packets are read and dropped
        /// whole.
        /// </summary>
        public class PESStream : Stream {
            readonly Stream _stream;

            int _packetpos = 0;
            int _packetlen = 0;
            /// <summary>
            /// Holds one packet: the 6-byte start header plus up to 65535 body bytes from a 16-bit
            /// length.
            /// </summary>
            byte[] _packet = new byte[65542];

            public PESStream(Stream stream) {
                _stream = stream;
            }

            public override int Read(byte[] buffer, int offset, int left) {
                int ret = 0;
                while (left > 0) {
                    // _packetpos equal to _packetlen means the current packet is used up.
                    if (_packetpos == _packetlen) {
                        // Bytes 0 to 5 hold the start code prefix, the stream id and a 16-bit body
                        // length; a short read ends the output.
                        if (6 != _stream.ReadFull(_packet, 0, 6)) return ret;
                        int PES_packet_length = (_packet[4] << 8) | _packet[5];
                        var stream_id = _packet[3];
                        // The whole body is read before any payload is copied, so a truncated
                        // packet yields nothing.
                        if (PES_packet_length != _stream.ReadFull(_packet, 6, PES_packet_length)) return ret;
                        if (stream_id < 0xC0 || stream_id > 0xEF) continue;
                        var PES_header_data_length = _packet[8];
                        // Payload starts after 9 fixed bytes plus PES_header_data_length from byte
                        // 8: a length of 0x0100 and header data length 5 give payload bytes 14 to
                        // 261 of a 262-byte packet.
                        _packetpos = 9 + PES_header_data_length;
                        _packetlen = PES_packet_length + 6;
                        // A header that claims more bytes than the packet holds drops the packet.
                        if (_packetpos > _packetlen) {
                            _packetpos = 0;
                            _packetlen = 0;
                            continue;
                        }
                    }
                    // One call may copy from several packets in turn.
                    var bleft = Math.Min(left, _packetlen - _packetpos);
                    Buffer.BlockCopy(_packet, _packetpos, buffer, offset, bleft);
                    left -= bleft; offset += bleft; _packetpos += bleft; ret += bleft;
                }
                return ret;
            }

            /// <summary>
            /// Closing the wrapper closes the stream underneath, so HLSStream releases the whole
            /// chain by disposing the outermost stream.
            /// </summary>
            public override void Close() {
                try {
                    _stream.Close();
                } finally {
                    base.Close();
                }
            }

            public override void Write(byte[] buffer, int offset, int count) {
                throw new NotSupportedException();
            }
            public override void SetLength(long value) {
                throw new NotSupportedException();
            }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override bool CanRead { get { return true; } }

            public override void Flush() {
            }

            public override long Length {
                get { throw new NotSupportedException(); }
            }

            public override long Position {
                get {
                    throw new NotSupportedException();
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override long Seek(long offset, SeekOrigin origin) {
                throw new NotSupportedException();
            }
        }

        // A workable, albeit lame implementation that is not numerically aware of when the
        // PAT and PMT I/O has occurred, it just checks that enough bytes are being skipped...
        // Assumes the PAT and PMT can come in any order... and only gets the first audio track
        public class MPEG2TSStream : Stream {
            readonly Stream _stream;

            /// <summary>
            /// Offset in the current 188-byte packet; 188 means exhausted, so the first Read
            /// fetches a packet.
            /// </summary>
            int _packetpos = 188;
            /// <summary>
            /// PID of the first audio stream found in a PMT; 0 means unknown, and no payload is
            /// emitted until it is set.
            /// </summary>
            uint audio_pid = 0;
            byte[] _packet = new byte[188];
            /// <summary>
            /// PIDs named in the PAT, used to recognise PMT packets.
            /// </summary>
            HashSet<uint> _pmt_pids = new HashSet<uint>();
            /// <summary>
            /// Advances by 188 per packet from -188, so the first packet sits at 0.
            /// </summary>
            int _overallpos = -188;

            public MPEG2TSStream(Stream stream) {
                _stream = stream;
            }

            // Starts with the audio PID found in an earlier segment of the same stream, if any.
            public MPEG2TSStream(Stream stream, uint? audio_pid) : this(stream) {
                // A null pid starts with none known, like the one-argument constructor.
                this.audio_pid = audio_pid ?? 0;
            }

            public uint AudioPid => audio_pid;

            public override bool CanRead { get { return true; } }

            /// <summary>
            /// Returns, in order, the payload bytes of TS packets carrying the audio PID. Each
            /// packet is 188 bytes: a 4-byte header, an optional adaptation field, then payload to
            /// the end. PAT and PMT packets are parsed for PIDs and never emitted.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int left) {
                int ret = 0;
                while (left > 0) {
                    if (_packetpos == 188) {
                        // A short packet read ends the output for this call.
                        if (188 != _stream.ReadFull(_packet, 0, 188)) return ret;
                        _overallpos += 188;
                        _packetpos = 0;
                        // Packets without the payload bit (0x10 in byte 3) are skipped whole.
                        if ((_packet[3] & 0x10) != 0x10) {
                            _packetpos = 188; continue;
                        }
                        _packetpos += 4;
                        // 13-bit PID from the low 5 bits of byte 1 and all of byte 2.
                        uint PID = _packet[2] | ((uint)(_packet[1] & 0x1F) << 8);
                        // With an adaptation field (0x20), its length byte plus the field are
                        // skipped: length 7 moves the payload start from 4 to 12.
                        if ((_packet[3] & 0x20) == 0x20) {
                            int length = _packet[4];
                            _packetpos += length + 1;
                        }

                        // PAT
                        if (PID == 0) {
                            // Skips the pointer field and 8 bytes of PAT section header, then
                            // reads 4-byte program entries, keeping the 13-bit PID of each as a
                            // PMT PID.
                            _packetpos += 9;
                            while (_packetpos < 184) {
                                uint pid = (uint)(((_packet[_packetpos + 2] << 8) | _packet[_packetpos + 3]) & 0x1FFF);
                                _pmt_pids.Add(pid);
                                _packetpos += 4;
                            }
                        }

                        // PMT
                        if (_pmt_pids.Contains(PID)) {
                            // Skips the pointer field and 10 bytes of PMT section header through
                            // the PCR PID, then the program info descriptors.
                            _packetpos += 11;
                            if (_packetpos + 2 <= 188) {
                                uint program_info_length = (uint)(((_packet[_packetpos] << 8) | _packet[_packetpos + 1]) & 0xFFF);
                                _packetpos += 2 + (int)program_info_length;
                            }
                            // Each elementary stream entry is 5 bytes plus its ES info; the first
                            // audio type found sets audio_pid and ends this packet's scan.
                            while (_packetpos < 184) {
                                uint stream_type = _packet[_packetpos];
                                uint ipid = (uint)(((_packet[_packetpos + 1] << 8) | _packet[_packetpos + 2]) & 0x1FFF);
                                uint es_info_length = (uint)(((_packet[_packetpos + 3] << 8) | _packet[_packetpos + 4]) & 0xFFF);
                                _packetpos += 5 + (int)es_info_length;

                                if (
                                    stream_type == 0x03 /* MPEG 1 audio */ ||
                                    stream_type == 0x04 /* MPEG 2 audio */ ||
                                    stream_type == 0x0F /* AAC ADTS */ ||
                                    stream_type == 0x11 /* AAC LATM */ ||
                                    stream_type == 0x1c /* AAC raw */) {
                                    audio_pid = ipid;
                                    _packetpos = 188;
                                }
                            }
                        }

                        // Clamps so an overlong adaptation field or table walk cannot point past
                        // the packet; the copy below then takes nothing.
                        if (_packetpos > 188) {
                            _packetpos = 188;
                        }

                        // not in PAT or PMT, skip it
                        if (audio_pid == 0) {
                            _packetpos = 188;
                            continue;
                        }

                        // check PID against desired PID
                        if (PID != audio_pid) {
                            _packetpos = 188;
                            continue;
                        }
                    }

                    // Copies what is left of the current packet's payload.
                    var bleft = Math.Min(left, 188 - _packetpos);
                    Buffer.BlockCopy(_packet, _packetpos, buffer, offset, bleft);
                    left -= bleft; offset += bleft; _packetpos += bleft; ret += bleft;
                }
                return ret;
            }

            public override void Close() {
                try {
                    _stream.Close();
                } finally {
                    base.Close();
                }
            }

            public override void Write(byte[] buffer, int offset, int count) {
                throw new NotSupportedException();
            }
            public override void SetLength(long value) {
                throw new NotSupportedException();
            }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }

            public override void Flush() {
            }

            public override long Length {
                get { throw new NotSupportedException(); }
            }

            public override long Position {
                get {
                    throw new NotSupportedException();
                }
                set {
                    throw new NotSupportedException();
                }
            }

            public override long Seek(long offset, SeekOrigin origin) {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// One parsed ISO BMFF box. Size is the full size including the 8- or 16-byte header; a
        /// container box has Children and null Data, any other box has Data and null Children.
        /// </summary>
        public class MP4Box {
            public string Type;
            public long Size;
            public byte[] Data;  // Raw box content (excluding 8-byte box header)
            public List<MP4Box> Children;  // For container boxes

            public MP4Box(string type, long size, byte[] data) {
                Type = type;
                Size = size;
                Data = data;
                Children = null;
            }

            public MP4Box(string type, long size, List<MP4Box> children) {
                Type = type;
                Size = size;
                Data = null;
                Children = children;
            }
        }

        /// <summary>
        /// Parses ISO BMFF boxes from a stream into MP4Box trees, recursing into the listed
        /// container types, and offers lookups and big-endian readers used by the stsd, esds and
        /// trun parsing.
        /// </summary>
        public static class MP4BoxReader {
            // ISO BMFF container box types that contain nested boxes
            private static readonly HashSet<string> ContainerBoxTypes = new HashSet<string> {
                "moov", "trak", "mdia", "minf", "stbl", "edts", "udta", "mvex", "moof", "traf", "mfra", "skip", "meta", "dinf", "ipro", "sinf"
            };

            /// <summary>
            /// Reads one MP4 box from the stream and returns it.
            /// </summary>
            public static MP4Box ReadBox(Stream stream) {
                // Read 8-byte header (4-byte size + 4-byte type)
                byte[] header = new byte[8];
                // Fewer than 8 header bytes, including a clean end of stream, returns null, which
                // callers treat as end of data.
                if (stream.ReadFull(header, 0, 8) < 8)
                    return null;

                // A raw size of 1000 gives 992 data bytes; a raw size of 1 reads a 64-bit size
                // instead, so 100000 gives 99984.
                uint rawSize32 = ReadBigEndianUInt32(header, 0);
                long size = (long)rawSize32;
                string type = System.Text.Encoding.ASCII.GetString(header, 4, 4);

                // Handle extended size (size == 1 means 64-bit size follows)
                // For size == 1, the 8-byte header is: 4-byte size flag + 4-byte type,
                // followed by 8-byte extended size. So total header is header.Length + 8 = 16 bytes.
                if (size == 1) {
                    byte[] extSize = new byte[8];
                    if (stream.ReadFull(extSize, 0, 8) < 8)
                        return null;
                    size = (long)ReadBigEndianUInt64(extSize, 0);
                    // Total box is 16-byte header + size, so data is (size - 16) bytes
                    size -= 16;
                } else {
                    // Total box is 8-byte header + size, so data is (size - 8) bytes
                    size -= 8;
                }

                // Handle size == 0: box extends to EOF
                if (size == 0) {
                    // Not supported when streaming.
                    throw new Exception("MP4 box '" + type + "' has size=0 (extends to EOF), not supported in streaming mode");
                }

                // Bodies are read into one array, so negative sizes and sizes over int.MaxValue
                // are rejected.
                if (size < 0 || size > 0x7FFFFFFF) // Safety check: max 2GB per box
                    throw new Exception($"MP4 box '{type}' has invalid size: {size}");

                // Read box data
                byte[] data = _ReadBoxData(stream, size, type);

                // If it's a container box, parse nested boxes recursively
                if (ContainerBoxTypes.Contains(type)) {
                    // ISO 'meta' is a full box: skip its version/flags before the children
                    int skip = (type == "meta" && data.Length >= 4 && ReadBigEndianUInt32(data, 0) == 0) ? 4 : 0;
                    // Children are parsed from an in-memory view of the body, after skipping 4
                    // zero version/flags bytes for meta; the seekable MemoryStream lets ReadBoxes
                    // track position exactly.
                    var dataStream = new System.IO.MemoryStream(data, skip, data.Length - skip);
                    var children = ReadBoxes(dataStream, data.Length - skip);
                    dataStream.Close();
                    // Adds the subtracted header length back so Size is the full box size.
                    return new MP4Box(type, size + (rawSize32 == 1 ? 16 : 8), children);
                }

                return new MP4Box(type, size + (rawSize32 == 1 ? 16 : 8), data);
            }

            // Reads box content in chunks so memory grows only with the bytes actually received.
            private static byte[] _ReadBoxData(Stream stream, long size, string type) {
                // A body of at most 81920 bytes is read with one exact allocation; larger ones
                // grow a MemoryStream chunk by chunk.
                const int chunk = 81920;
                if (size <= chunk) {
                    byte[] small = new byte[size];
                    int read = stream.ReadFull(small, 0, (int)size);
                    if (read < size)
                        throw new Exception($"MP4 box '{type}' truncated: expected {size} bytes, got {read}");
                    return small;
                }
                using (var ms = new System.IO.MemoryStream()) {
                    var buf = new byte[chunk];
                    long left = size;
                    while (left > 0) {
                        int want = (int)Math.Min(chunk, left);
                        int read = stream.ReadFull(buf, 0, want);
                        if (read > 0) ms.Write(buf, 0, read);
                        left -= read;
                        // A short chunk means the stream ended early; the message reports how many
                        // bytes did arrive.
                        if (read < want)
                            throw new Exception($"MP4 box '{type}' truncated: expected {size} bytes, got {size - left}");
                    }
                    return ms.ToArray();
                }
            }

            /// <summary>
            /// Reads all boxes from a stream.
            /// For container boxes, nested contents are parsed into Children.
            /// </summary>
            public static List<MP4Box> ReadBoxes(Stream stream, long maxBytes = long.MaxValue) {
                // Reads boxes until ReadBox returns null or maxBytes are consumed; progress is the
                // stream position when seekable, otherwise the sum of box sizes read.
                var boxes = new List<MP4Box>();
                long totalRead = 0;

                while (totalRead < maxBytes) {
                    var posBefore = stream.CanSeek ? stream.Position : 0;
                    var box = ReadBox(stream);
                    if (box == null) break;

                    boxes.Add(box);
                    totalRead = stream.CanSeek ? stream.Position : (totalRead + box.Size);

                    if (totalRead >= maxBytes)
                        break;
                }

                return boxes;
            }

            /// <summary>
            /// Finds the first box of a given type in a list of boxes.
            /// </summary>
            public static MP4Box FindBox(List<MP4Box> boxes, string type) {
                // Searches only this level, not children; the first match wins.
                if (boxes == null) return null;
                foreach (var box in boxes) {
                    if (box.Type == type)
                        return box;
                }
                return null;
            }

            /// <summary>
            /// Finds a nested box by traversing the path.
            /// </summary>
            public static MP4Box FindBoxPath(List<MP4Box> boxes, params string[] path) {
                // Each step searches the previous match's Children; a non-container box has null
                // Children, so a path running through it yields null.
                if (boxes == null || path == null || path.Length == 0)
                    return null;

                var current = boxes;
                MP4Box found = null;

                foreach (var typeName in path) {
                    found = FindBox(current, typeName);
                    if (found == null)
                        return null;
                    current = found.Children;
                }

                return found;
            }

            // --- Helper methods ---

            public static uint ReadBigEndianUInt32(byte[] buffer, int offset) {
                // Most significant byte first: bytes 00 00 01 00 give 256.
                return ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) |
                       ((uint)buffer[offset + 2] << 8) | (uint)buffer[offset + 3];
            }

            public static ulong ReadBigEndianUInt64(byte[] buffer, int offset) {
                return ((ulong)buffer[offset] << 56) | ((ulong)buffer[offset + 1] << 48) |
                       ((ulong)buffer[offset + 2] << 40) | ((ulong)buffer[offset + 3] << 32) |
                       ((ulong)buffer[offset + 4] << 24) | ((ulong)buffer[offset + 5] << 16) |
                       ((ulong)buffer[offset + 6] << 8) | (ulong)buffer[offset + 7];
            }

            /// <summary>
            /// Throws EndOfStreamException when fewer than 4 bytes remain.
            /// </summary>
            public static uint ReadBigEndianUInt32(Stream stream) {
                byte[] buf = new byte[4];
                if (stream.ReadFull(buf, 0, 4) < 4) throw new EndOfStreamException();
                return ReadBigEndianUInt32(buf, 0);
            }

            public static ushort ReadBigEndianUInt16(byte[] buffer, int offset) {
                return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
            }
        }

        /// <summary>
        /// Values unpacked from an AudioSpecificConfig and written into every synthesized ADTS
        /// header.
        /// </summary>
        public class AACConfig {
            public int Profile;      // Object type - 1 (0=Main, 1=LC, 2=SSR, 3=LTP)
            public int SamplingFreqIndex;  // Index into sample rate table
            public int ChannelConfig;      // Channel configuration
        }

        /// <summary>
        /// The blocks are written right after the 'fLaC' marker in the first fragment.
        /// </summary>
        public class FLACConfig {
            public byte[] MetadataBlocks;  // Raw FLAC metadata blocks from dfLa
        }

        /// <summary>
        /// Turns one fragmented MP4 segment body into a codec byte stream: it reads moof/mdat pairs
        /// one at a time, converts each mdat into a buffer (ADTS-framed AAC, FLAC with its header
        /// on the first fragment, or raw bytes), and serves Read from that buffer.
        /// </summary>
        public class MP4Stream : Stream {
            readonly Stream _stream;
            readonly List<MP4Box> _initSegment;
            readonly AACConfig _aacConfig;
            readonly FLACConfig _flacConfig;
            /// <summary>
            /// Starts empty so the first Read loads a fragment.
            /// </summary>
            byte[] _audioBuffer = System.Array.Empty<byte>();
            int _audioBufferPos = 0;
            bool _flacHeaderWritten = false;

            public MP4Stream(Stream stream, List<MP4Box> initSegment, AACConfig aacConfig = null, FLACConfig flacConfig = null) {
                _stream = stream;
                _initSegment = initSegment;
                _aacConfig = aacConfig;
                _flacConfig = flacConfig;
            }

            public override bool CanRead { get { return true; } }

            /// <summary>
            /// Serves from the buffer and loads fragments as needed; returns fewer than count bytes
            /// only when the segment has no further mdat, and a zero return makes HLSStream open
            /// the next segment.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) {
                int ret = 0;
                while (count > 0) {
                    if (_audioBufferPos < _audioBuffer.Length) {
                        // Copy from buffered audio data
                        int available = _audioBuffer.Length - _audioBufferPos;
                        int toCopy = Math.Min(count, available);
                        Buffer.BlockCopy(_audioBuffer, _audioBufferPos, buffer, offset, toCopy);
                        _audioBufferPos += toCopy;
                        offset += toCopy;
                        count -= toCopy;
                        ret += toCopy;
                    } else {
                        // Buffer exhausted, read next fragment
                        if (!_ReadNextFragment()) {
                            // No more data
                            return ret;
                        }
                        _audioBufferPos = 0;
                    }
                }
                return ret;
            }

            /// <summary>
            /// Reads top-level boxes until an mdat, keeping the last moof seen; other boxes are
            /// read in full and dropped. Returns false when the body ends first.
            /// </summary>
            bool _ReadNextFragment() {
                MP4Box moofBox = null;
                MP4Box mdatBox = null;

                // Scan for moof/mdat pairs until we find an mdat
                while (mdatBox == null) {
                    var box = MP4BoxReader.ReadBox(_stream);
                    if (box == null) {
                        return false; // EOF
                    }

                    if (box.Type == "moof") {
                        moofBox = box;
                    } else if (box.Type == "mdat") {
                        mdatBox = box;
                    } else if (MetadataBoxTypes.Contains(box.Type)) {
                        // Skip metadata boxes without warning
                        Log.WriteDebug("MP4Stream: Skipping metadata box type '" + box.Type + "'");
                    } else {
                        // Unexpected box type
                        Log.WriteDebug("MP4Stream: Skipping unexpected box type '" + box.Type + "'");
                    }
                }

                // We now have moof + mdat, extract audio frames
                if (moofBox == null) {
                    // An mdat without a moof has no sample sizes to frame, so its bytes go out
                    // unchanged.
                    Log.WriteWarning("MP4Stream: Got mdat box without preceding moof box");
                    // Try to continue anyway - just dump the mdat data
                    _audioBuffer = mdatBox.Data;
                    Log.WriteDebug($"MP4Stream: Returning {_audioBuffer.Length} bytes from mdat (no moof)");
                    return true;
                }

                // AAC config takes priority; FLAC gets its header only on this object's first
                // fragment.
                if (_aacConfig != null) {
                    return _ProcessAACFragment(moofBox, mdatBox);
                } else if (_flacConfig != null && !_flacHeaderWritten) {
                    return _ProcessFLACFragment(mdatBox, true);
                } else if (_flacConfig != null) {
                    return _ProcessFLACFragment(mdatBox, false);
                } else {
                    // fMP4 or unknown: pass through raw mdat
                    _audioBuffer = mdatBox.Data;
                    Log.WriteDebug($"MP4Stream: Returning {_audioBuffer.Length} bytes from mdat (pass-through)");
                    return true;
                }
            }

            // Parse trun box to extract per-sample sizes
            static List<uint> _ParseTrunSampleSizes(MP4Box trunBox) {
                // Returns the sample_size values of a trun box in order; empty when the box is
                // missing, under 16 bytes, or lacks the size flag. With flags 0x000301 the data
                // offset moves pos to 12, then each sample has duration then size, so the first
                // size is read at 16.
                var sampleSizes = new List<uint>();
                
                if (trunBox == null || trunBox.Data == null || trunBox.Data.Length < 16) {
                    return sampleSizes;
                }

                var data = trunBox.Data;
                // The 24-bit flags follow the 1-byte version.
                int flags = (data[1] << 16) | (data[2] << 8) | data[3];
                uint sampleCount = MP4BoxReader.ReadBigEndianUInt32(data, 4);

                int pos = 8; // Skip version/flags (4 bytes) and sample_count (4 bytes)

                // Skip optional fields
                if ((flags & 0x00000001) != 0) pos += 4; // data_offset_present
                if ((flags & 0x00000004) != 0) pos += 4; // first_sample_flags_present

                // Calculate how many 32-bit fields per sample
                bool hasDuration = (flags & 0x000100) != 0;      // SAMPLE_DURATION_PRESENT
                bool hasSize = (flags & 0x000200) != 0;          // SAMPLE_SIZE_PRESENT
                bool hasFlags = (flags & 0x000400) != 0;         // SAMPLE_FLAGS_PRESENT
                bool hasCompositionOffset = (flags & 0x000800) != 0; // SAMPLE_COMPOSITION_OFFSET_PRESENT

                int fieldsPerSample = (hasDuration ? 4 : 0) + (hasSize ? 4 : 0) + (hasFlags ? 4 : 0) + (hasCompositionOffset ? 4 : 0);

                for (uint i = 0; i < sampleCount; i++) {
                    if (pos + fieldsPerSample > data.Length) {
                        // Malformed or truncated trun. Stop parsing instead of emitting bogus
                        // sizes, which would desynchronize the synthesized ADTS headers.
                        Log.WriteDebug($"    trun truncated: need {fieldsPerSample} bytes at offset {pos}, but only {data.Length - pos} bytes remain");
                        break;
                    }

                    // Skip duration if present
                    if (hasDuration) pos += 4;

                    // Read sample size if present
                    if (hasSize) {
                        uint sampleSize = MP4BoxReader.ReadBigEndianUInt32(data, pos);
                        sampleSizes.Add(sampleSize);
                        pos += 4;
                    }

                    // Skip flags if present
                    if (hasFlags) pos += 4;

                    // Skip composition offset if present
                    if (hasCompositionOffset) pos += 4;
                }

                return sampleSizes;
            }
            
            /// <summary>
            /// isFirstFragment is true only until _flacHeaderWritten is set, so the header goes out
            /// once per MP4Stream.
            /// </summary>
            bool _ProcessFLACFragment(MP4Box mdatBox, bool isFirstFragment) {
                // FLAC in fMP4: mdat is a sequence of raw FLAC frames — no per-frame headers needed
                if (isFirstFragment) {
                    // First fragment: synthesize the 4-byte "fLaC" stream marker followed by the
                    // dfLa metadata blocks (STREAMINFO etc.), then the raw FLAC frames. The dfLa
                    // box in the MP4 init segment contains only the metadata block sequence, NOT
                    // the "fLaC" marker, so we must provide it ourselves.
                    using (var ms = new System.IO.MemoryStream()) {
                        ms.WriteByte((byte)'f');
                        ms.WriteByte((byte)'L');
                        ms.WriteByte((byte)'a');
                        ms.WriteByte((byte)'C');
                        if (_flacConfig.MetadataBlocks != null && _flacConfig.MetadataBlocks.Length > 0) {
                            ms.Write(_flacConfig.MetadataBlocks, 0, _flacConfig.MetadataBlocks.Length);
                        }
                        ms.Write(mdatBox.Data, 0, mdatBox.Data.Length);
                        _audioBuffer = ms.ToArray();
                        _flacHeaderWritten = true;
                    }
                    Log.WriteDebug($"MP4Stream: Synthesized FLAC stream header (4 bytes 'fLaC' + {_flacConfig.MetadataBlocks?.Length ?? 0} bytes metadata), total output {_audioBuffer.Length} bytes");
                } else {
                    // Subsequent fragments: raw FLAC frames only
                    _audioBuffer = mdatBox.Data;
                    Log.WriteDebug($"MP4Stream: Returning {_audioBuffer.Length} bytes of FLAC frames");
                }
                return true;
            }

            /// <summary>
            /// Splits mdat by the trun sample sizes and prefixes each AAC frame with a 7-byte ADTS
            /// header. Only the first trun of the first traf is used; without sizes the mdat is
            /// passed through raw.
            /// </summary>
            bool _ProcessAACFragment(MP4Box moofBox, MP4Box mdatBox) {
                // Extract sample sizes from trun box, searching through traf children
                var trunBox = MP4BoxReader.FindBoxPath(moofBox.Children, "traf", "trun");
                var sampleSizes = _ParseTrunSampleSizes(trunBox);

                if (sampleSizes.Count == 0) {
                    Log.WriteWarning("MP4Stream: No valid trun box or sample sizes for AAC fragment");
                    _audioBuffer = mdatBox.Data;
                    return true;
                }

                // Build buffer: ADTS headers + raw AAC frames
                using (var ms = new System.IO.MemoryStream()) {
                    int mdatPos = 0;
                    foreach (var sampleSize in sampleSizes) {
                        // A size past the mdat end stops framing there; frames already written are
                        // kept and the rest of the mdat is dropped.
                        if (mdatPos + sampleSize > mdatBox.Data.Length) {
                            Log.WriteWarning($"MP4Stream: Sample size {sampleSize} exceeds mdat bounds");
                            break;
                        }

                        // Synthesize ADTS header (7 bytes, no CRC)
                        var adtsHeader = _SynthesizeADTSHeader((int)sampleSize);
                        ms.Write(adtsHeader, 0, 7);

                        // Write raw AAC frame (without length prefix)
                        ms.Write(mdatBox.Data, mdatPos, (int)sampleSize);
                        mdatPos += (int)sampleSize;
                    }

                    _audioBuffer = ms.ToArray();
                }

                Log.WriteDebug($"MP4Stream: Synthesized ADTS headers for {sampleSizes.Count} AAC frames, output {_audioBuffer.Length} bytes");
                return true;
            }

            /// <summary>
            /// The frame length counts header plus payload in 13 bits. Profile 1, index 4, channels
            /// 2 and a 100-byte frame give a total of 107 and the bytes FF F1 50 80 0D 7F FC.
            /// </summary>
            byte[] _SynthesizeADTSHeader(int frameSize) {
                var header = new byte[7];
                int totalFrameLength = frameSize + 7; // 7 bytes header + frame data

                // Byte 0-1: Sync word (0xFFF)
                header[0] = 0xFF;
                header[1] = 0xF1; // MPEG-4, no CRC

                // Byte 2: Profile (2 bits) + SamplingFreqIndex (4 bits) + private bit + high bit of ChannelConfig
                header[2] = (byte)((_aacConfig.Profile << 6) | (_aacConfig.SamplingFreqIndex << 2) | ((_aacConfig.ChannelConfig >> 2) & 0x03));

                // Byte 3: Last 2 bits of ChannelConfig + first 2 bits of FrameLength
                header[3] = (byte)(((_aacConfig.ChannelConfig & 0x03) << 6) | ((totalFrameLength >> 11) & 0x03));

                // Byte 4: Middle 8 bits of FrameLength
                header[4] = (byte)((totalFrameLength >> 3) & 0xFF);

                // Byte 5: Last 3 bits of FrameLength + high 5 bits of buffer fullness (all ones)
                header[5] = (byte)(((totalFrameLength & 0x07) << 5) | 0x1F);

                // Byte 6: Low 6 bits of buffer fullness (all ones) + 2 bits raw data block count (0)
                header[6] = 0xFC;

                return header;
            }

            /// <summary>
            /// Closing the wrapper closes the segment body underneath.
            /// </summary>
            public override void Close() {
                try {
                    _stream.Close();
                } finally {
                    base.Close();
                }
            }

            public override void Write(byte[] buffer, int offset, int count) {
                throw new NotSupportedException();
            }
            public override void SetLength(long value) {
                throw new NotSupportedException();
            }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }

            public override void Flush() {
            }

            public override long Length {
                get { throw new NotSupportedException(); }
            }

            public override long Position {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override long Seek(long offset, SeekOrigin origin) {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Box types skipped while looking for mdat; they differ from unknown types only in the
            /// log message.
            /// </summary>
            private static readonly HashSet<string> MetadataBoxTypes = new() { "mfra", "free", "skip", "emsg", "prft", "sidx" };
        }

    }
}
