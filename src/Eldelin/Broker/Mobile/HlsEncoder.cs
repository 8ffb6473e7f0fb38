/*
 * Builds a complete HLS video-on-demand playlist up front from an HlsSegmentizer's segment list,
 * then leaves encoding and cleanup to that segmentizer. Because the playlist is fixed at
 * construction, the segment names and durations must be known before Encode runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Eldelin.Broker.Mobile
{
    internal class HlsEncoder : IDisposable
    {
        private readonly Logger Log;
        private readonly HlsSegmentizer _segmentizer;

        public IList<HlsSegment> Segments => _segmentizer.Segments;
        public string Playlist { get; }

        public HlsEncoder(Logger log, string segmentUriPrefix, HlsSegmentizer segmentizer)
        {
            Log = log;
            _segmentizer = segmentizer;
            
            // The target duration is a whole number of seconds, rounded up, and invariant culture
            // keeps its format independent of the server locale, as the playlist syntax requires.
            var targetDuration = ((long)Math.Ceiling(segmentizer.TargetDuration)).ToString(CultureInfo.InvariantCulture);
            
            var sb = new StringBuilder();
            sb.Append("#EXTM3U\n");
            sb.Append("#EXT-X-PLAYLIST-TYPE:VOD\n");
            sb.Append($"#EXT-X-TARGETDURATION:{targetDuration}\n");
            sb.Append($"#EXT-X-VERSION:4\n");
            sb.Append($"#EXT-X-MEDIA-SEQUENCE:0\n");
            // Custom tag giving a cache lifetime of one hour, written as 3600 seconds.
            sb.Append($"#EXT-X-ROONLABS-CACHE-MAX-AGE:{(int)TimeSpan.FromHours(1).TotalSeconds}\n");
            if (segmentizer.ExtraHeaderLines?.Count > 0)
            {
                // The trailing newline keeps the next tag on its own line.
                sb.Append(string.Join("\n", segmentizer.ExtraHeaderLines) + "\n");
            }

            foreach (var segment in _segmentizer.Segments)
            {
                // Each duration is written with three decimals, so 9.98 becomes "9.980", and the
                // segment's URI is the prefix plus its file name.
                var duration = segment.Duration.ToString("F3", CultureInfo.InvariantCulture);
                sb.Append($"#EXTINF:{duration},\n");
                sb.Append($"{segmentUriPrefix}{segment.Filename}\n");
            }
            sb.Append("#EXT-X-ENDLIST\n");
            Playlist = sb.ToString();
        }

        public void Encode()
        {
            _segmentizer.Encode();
        }

        public void Dispose()
        {
            _segmentizer.Dispose();
        }
    }
}
