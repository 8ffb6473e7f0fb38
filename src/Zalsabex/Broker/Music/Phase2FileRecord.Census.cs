/*
 * Serializes Phase-2 file records into newline-separated JSON objects, gzips the text and hashes
 * the result. ToJsonLine writes one object per record with a fixed key order and hex-encoded byte
 * fields. GzipUtf8 joins those lines and compresses them, and Sha256Hex gives a lowercase digest
 * of any byte array. The remaining types are small adapters over Library, the thread pool and
 * System.Random, plus skip-reason names and default tuning values.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

namespace Zalsabex.Broker.Music
{
    internal static class Phase2CensusPayload
    {
        private static string _HexOrNull(byte[] bytes)
        {
            // Two lowercase hex digits per byte: {0x0a, 0xff} gives "0aff". Null stays null.
            return bytes == null ? null : string.Concat(bytes.Select(x => x.ToString("x2")));
        }

        // Encodes a single value with the shared JSON encoder.
        private static string _Json(object value)
        {
            return Base.JSON.JsonEncode(value, false, false);
        }

        // A negative value is treated as unknown.
        private static int? _NonNegativeOrNull(int? value)
        {
            // Null passes through because null < 0 is false: -1 gives null, 0 gives 0.
            return value < 0 ? null : value;
        }

        /// <summary>
        /// The object is built by hand so keys keep this exact order. Byte arrays go through
        /// _HexOrNull, and disc, track and album-track counts go through _NonNegativeOrNull.
        /// </summary>
        public static string ToJsonLine(Phase2FileRecord record)
        {
            if (record == null) throw new ArgumentNullException("record");
            return "{" +
                "\"file_signature\":" + _Json(_HexOrNull(record.FileSignature)) + "," +
                "\"file_bytes\":" + _Json(record.FileBytes) + "," +
                "\"audio_signature\":" + _Json(_HexOrNull(record.AudioSignature)) + "," +
                "\"signature_region_bytes\":" + _Json(record.SignatureRegionBytes) + "," +
                "\"pcm_md5\":" + _Json(_HexOrNull(record.PcmMd5)) + "," +
                "\"format\":" + _Json(record.Format) + "," +
                "\"sample_rate\":" + _Json(record.SampleRate) + "," +
                "\"bits_per_sample\":" + _Json(record.BitsPerSample) + "," +
                "\"channels\":" + _Json(record.Channels) + "," +
                "\"duration_ms\":" + _Json(record.DurationMs) + "," +
                "\"signature_algorithm_version\":" + _Json(record.SignatureAlgorithmVersion) + "," +
                "\"zalsabex_album_id\":" + _Json(record.ZalsabexAlbumId) + "," +
                "\"disc_number\":" + _Json(_NonNegativeOrNull(record.DiscNumber)) + "," +
                "\"track_number\":" + _Json(_NonNegativeOrNull(record.TrackNumber)) + "," +
                "\"album_track_count\":" + _Json(_NonNegativeOrNull(record.AlbumTrackCount)) +
                "}";
        }

        public static byte[] GzipUtf8(System.Collections.Generic.IEnumerable<string> lines)
        {
            if (lines == null) throw new ArgumentNullException("lines");
            // Lines are joined with "\n", so there is no trailing newline, and an empty sequence
            // compresses to an empty payload.
            var bytes = System.Text.Encoding.UTF8.GetBytes(string.Join("\n", lines));
            using (var ms = new MemoryStream())
            {
                // leaveOpen is true so ms survives the GZipStream. Disposing gz writes the final
                // block, so ToArray must come after this inner using.
                using (var gz = new GZipStream(ms, CompressionLevel.Optimal, true))
                {
                    gz.Write(bytes, 0, bytes.Length);
                }
                return ms.ToArray();
            }
        }

        public static string Sha256Hex(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException("bytes");
            // Returns 64 lowercase hex characters.
            return Convert.ToHexStringLower(SHA256.HashData(bytes));
        }
    }

    internal sealed class LibraryPhase2CensusCatalog : IPhase2CensusCatalog
    {
        private readonly Library _library;

        public LibraryPhase2CensusCatalog(Library library)
        {
            _library = library;
        }

        /// <summary>
        /// Returns ascending ids of local tracks only.
        /// </summary>
        public long[] SortedLocalTrackIds()
        {
            var ids = new System.Collections.Generic.List<long>();
            foreach (var track in _library.Tracks)
            {
                if (track.IsLocal)
                {
                    ids.Add(track.TrackId);
                }
            }
            var sorted = ids.ToArray();
            Array.Sort(sorted);
            return sorted;
        }

        /// <summary>
        /// Uses the same IsLocal filter as SortedLocalTrackIds but counts without building a list.
        /// </summary>
        public int LiveLocalTrackCount()
        {
            var count = 0;
            foreach (var track in _library.Tracks)
            {
                if (track.IsLocal)
                {
                    count++;
                }
            }
            return count;
        }
    }

    internal sealed class ThreadPoolPhase2CensusBackground : IPhase2CensusBackground
    {
        // Runs the work on the thread pool and reports a fault or cancellation to onFault.
        public void Run(Action work, Action<Exception> onFault)
        {
            // onFault receives the flattened AggregateException, or null for a cancellation that
            // carries no exception. Successful runs never call it.
            System.Threading.Tasks.Task.Run(work).ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    onFault(t.Exception == null ? null : t.Exception.Flatten());
                }
            });
        }
    }

    internal sealed class SystemPhase2CensusRandom : IPhase2CensusRandom
    {
        private readonly Random _random = new Random();

        public double NextUnit()
        {
            // The lock serializes access because System.Random is not thread-safe.
            lock (_random)
            {
                return _random.NextDouble();
            }
        }
    }

    internal static class Phase2SkipReasonName
    {
        /// <summary>
        /// Gives snake_case names for the skip reasons. Any value outside the listed cases becomes
        /// "unknown".
        /// </summary>
        public static string Of(Phase2SkipReason reason)
        {
            switch (reason)
            {
                case Phase2SkipReason.TrackGone:
                    return "track_gone";
                case Phase2SkipReason.NoBackend:
                    return "no_backend";
                case Phase2SkipReason.NoLocalPath:
                    return "no_local_path";
                case Phase2SkipReason.OpenFailed:
                    return "open_failed";
                case Phase2SkipReason.TagReadFailed:
                    return "tag_read_failed";
                case Phase2SkipReason.NoFileSignature:
                    return "no_file_signature";
                default:
                    return "unknown";
            }
        }
    }

    /// <summary>
    /// Mutable defaults for the census: 250 per batch, up to five minutes of start jitter, and the
    /// listed attempt and snapshot limits.
    /// </summary>
    internal sealed class Phase2CensusOptions
    {
        public int BatchSize = 250;
        public TimeSpan MaxStartJitter = TimeSpan.FromMinutes(5);
        public int MaxUploadAttemptsPerWindow = 6;
        public int MaxCompleteAttempts = 8;
        public int MaxFreshSnapshotsPerEpoch = 3;
    }
}
