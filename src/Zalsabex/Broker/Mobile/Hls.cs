/*
 * Describes HLS segments that become ready asynchronously and builds a fixed VOD playlist over a
 * segmentizer's segment list. HlsEncoder renders the playlist text once, in its constructor, from
 * the segments listed at that moment, while Segments stays a live view. Encode and Dispose are
 * passed straight to the segmentizer. EnsureReady lets callers wait until a segment has been
 * signalled ready or failed.
 */
using Eldelin.Broker.Mobile;
namespace Zalsabex.Broker.Mobile
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using Zalsabex.Logging;

    internal class HlsSegment
    {
        private readonly Logger Log;
        public int SegmentIndex {get;}
        public string Path { get; }
        public string Filename { get; }
        public double Duration { get; }
        /// <summary>
        /// Completes once, with either success or an exception; the Try calls below make any later
        /// notification a no-op, so the first outcome wins.
        /// </summary>
        private readonly TaskCompletionSource<bool> _tcsReady = new TaskCompletionSource<bool>();

        public HlsSegment(Logger log, int segmentIndex, string path, string filename, double duration)
        {
            this.Log = log;
            this.SegmentIndex = segmentIndex;
            this.Filename = filename;
            this.Path = path;
            this.Duration = duration;
        }

        public void NotifyFailed(Exception e)
        {
            this._tcsReady.TrySetException(e);
        }

        public void NotifyReady()
        {
            this._tcsReady.TrySetResult(true);
        }

        /// <summary>
        /// Awaiting a failed segment rethrows the exception that was passed to NotifyFailed.
        /// </summary>
        public async Task EnsureReady()
        {
            // wait for segment to be encoded
            await this._tcsReady.Task;
        }
    }

    internal class HlsEncoder : IDisposable
    {
        private readonly Logger Log;
        private readonly HlsSegmentizer _segmentizer;
        public IList<HlsSegment> Segments => this._segmentizer.Segments;
        public string Playlist { get; }

        public HlsEncoder(Logger log, string segmentUriPrefix, HlsSegmentizer segmentizer)
        {
            this.Log = log;
            this._segmentizer = segmentizer;

            // The target duration is a whole number of seconds, rounded up; the invariant culture
            // keeps its format whatever the server's locale is.
            string d = ((long)Math.Ceiling(segmentizer.TargetDuration)).ToString(System.Globalization.CultureInfo.InvariantCulture);
            StringBuilder sb = new StringBuilder();
            sb.Append("#EXTM3U\n");
            sb.Append("#EXT-X-PLAYLIST-TYPE:VOD\n");
            sb.Append($"#EXT-X-TARGETDURATION:{d}\n");
            sb.Append("#EXT-X-VERSION:4\n");
            sb.Append("#EXT-X-MEDIA-SEQUENCE:0\n");
            // Cache lifetime header of one hour, written as 3600 seconds.
            sb.Append($"#EXT-X-ROONLABS-CACHE-MAX-AGE:{(int)TimeSpan.FromHours(1).TotalSeconds}\n");
            // The null-conditional check skips the extra lines when the list is null or empty.
            if (segmentizer.ExtraHeaderLines?.Count > 0)
            {
                sb.Append(string.Join("\n", segmentizer.ExtraHeaderLines) + "\n");
            }
            // Each segment adds an EXTINF duration with three decimals (5.5 becomes 5.500),
            // followed by its URI: the prefix joined directly to the file name.
            foreach (var s in this._segmentizer.Segments)
            {
                d = s.Duration.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                sb.Append($"#EXTINF:{d},\n");
                sb.Append($"{segmentUriPrefix}{s.Filename}\n");
            }

            // ENDLIST marks the playlist as complete, matching the VOD type.
            sb.Append("#EXT-X-ENDLIST\n");
            this.Playlist = sb.ToString();
        }

        public void Encode()
        {
            this._segmentizer.Encode();
        }

        public void Dispose()
        {
            this._segmentizer.Dispose();
        }
    }
}
