/*
 * Runs one HLS transcode of a track in the background, inside a private directory named by a fresh
 * id. The constructor creates the directory and starts Transcode on the thread pool. InitTask
 * completes once the segment list and playlist exist, before encoding starts, or faults if setup
 * throws. GetSegmentPath finds a segment by file name and waits until that segment is written, and
 * Dispose deletes the directory recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Base;
using MusicDb;

namespace Eldelin.Broker.Mobile
{
    internal class TranscodeOperation : IDisposable
    {
        private readonly Logger Log;

        readonly object _lock = new();

        private readonly State _state;

        static readonly TimeSpan ExpirationPeriod = TimeSpan.FromMinutes(30);

        private readonly string _dir;
        public long TrackId { get; }
        public string FilePath { get; }
        public Quality Quality { get; }

        /// <summary>
        /// Thirty-two hex digits with no hyphens; used in the log name, the directory name and the
        /// segment URIs.
        /// </summary>
        public string TranscodeId { get; } = Guid.NewGuid().ToString("n");
        public string? HlsPlaylist { get; private set; }
        public DateTime Expiration { get; private set; } = DateTime.UtcNow + ExpirationPeriod;
        public JList SignalPath { get; } = new JList();

        /// <summary>
        /// Empty until Transcode sets it, so a lookup before InitTask completes throws
        /// KeyNotFoundException.
        /// </summary>
        IList<HlsSegment> _segments = Array.Empty<HlsSegment>();
        public Task InitTask { get; }

        public TranscodeOperation(State state, string datadir, long trackid, Quality quality, string filePath, JDictionary sourceElement)
        {
            Log = new Logger("mobile/transcodemanager/" + TranscodeId, "roonmobiledebug");
            Log.WriteTrace($"Starting transcode for trackid={trackid} quality={quality} filePath={filePath}");
            _state = state;
            TrackId = trackid;
            Quality = quality;
            FilePath = filePath;
            _dir = Path.Combine(datadir, TranscodeId);
            Directory.CreateDirectory(_dir);
            SignalPath.Add(sourceElement);

            var tcs = new TaskCompletionSource<bool>();
            InitTask = tcs.Task;
            Task.Run(() => Transcode(tcs, sourceElement));
        }

        public async Task<string> GetSegmentPath(string filename)
        {
            var segment = _segments.Where(x => x.Filename == filename).FirstOrDefault();
            if (segment == null)
                throw new KeyNotFoundException("segment " + filename + " not found");
            // Throws if the segment was marked failed.
            await segment.EnsureReady();
            return segment.Path;
        }


        private void Transcode(TaskCompletionSource<bool> initTcs, JDictionary originalSourceElement)
        {
            HlsSegmentizer CreateSegmentizer(Zalsabex.Audio.AudioStream stream)
            {
                if (Quality == Quality.Lossy || Quality == Quality.LossyHigh)
                {
                    // Lossy uses 96000 bit/s and LossyHigh uses 256000, shown as "96kbps" or
                    // "256kbps" in the description.
                    var bitrate = Quality == Quality.Lossy ? 96000 : 256000;
                    SignalPath.Add(new JDictionary { ["type"] = "encoding", ["quality"] = "low", ["description"] = $"Opus 48kHz 2ch {bitrate/1000}kbps" });
                    return new HlsOpusSegmentizer(Log, stream, _dir, 10, bitrate);
                }

                var q = stream.Format.SampleRate == 44100 ? "44.1" : "48";
                SignalPath.Add(new JDictionary { ["type"] = "encoding", ["quality"] = "lossless", ["description"] = $"FLAC {q}kHz {stream.Format.BitsPerSample}bit 2ch"  });

                return new HlsFlacSegmentizer(Log, stream, _dir, 10);
            }

            try
            {
                using var env = new Zalsabex.Audio.AudioEnv(null, null);
                // Lossy qualities ask for 48000 Hz, 24 bits and a true final flag; lossless keeps
                // the source rate (null) at 16 bits.
                using var stream = new TranscodeStream(env, FilePath, SignalPath, Quality == Quality.Lossy || Quality == Quality.LossyHigh ? 48000 : new int?(), Quality == Quality.Lossy || Quality == Quality.LossyHigh ? 24 : 16, Quality == Quality.Lossy || Quality == Quality.LossyHigh);
                using var segmentizer = CreateSegmentizer(stream);

                using var hlsEncoder = new HlsEncoder(Log, $"__PLAYBACK_URI__/{TranscodeId}/", segmentizer);
                Log.WriteTrace("transcode signal path: " + SignalPath.ToOneLine());
                _segments = hlsEncoder.Segments;
                HlsPlaylist = hlsEncoder.Playlist;
                // Completed before Encode so the playlist can be served while the segments are
                // still being produced.
                initTcs.SetResult(true);
                hlsEncoder.Encode();
            }
            catch (Exception e)
            {
                Log.WriteWarning($"transcoding failed: {e}");
                lock (_lock)
                {
                }
                // TrySetException is used because SetResult has already run if Encode is what
                // threw; in that case InitTask stays successful and the failure is only logged.
                initTcs.TrySetException(e);
            }
        }

        public void UpdateExpiration()
        {
            lock (_lock)
            {
                // Each call pushes expiry 30 minutes past the current UTC time.
                Expiration = DateTime.UtcNow + ExpirationPeriod;
            }
        }

        public void Dispose()
        {
            Log.WriteTrace("disposed");
            Directory.Delete(_dir, true);
        }
    }
}
