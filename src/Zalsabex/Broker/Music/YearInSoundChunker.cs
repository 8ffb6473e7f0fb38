/*
 * Turns a stream of Year In Sound rows into numbered gzip chunks, each with a SHA-256 hex digest
 * and per-kind row counts. Write serializes each row once and gathers lines until an uncompressed
 * byte budget is reached. It then hands the batch to _Pack, which compresses it and recursively
 * halves any batch whose gzip output is over the limit. Chunks are indexed in the order they are
 * added, which follows row order.
 */
namespace Zalsabex.Broker.Music {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    internal sealed class YearInSoundChunk {
        public Int32 Index { get; }

        public Byte[] Gzip { get; }

        public String Sha256Hex { get; }

        /// <summary>Rows in this chunk per payload kind, for diagnostics only.</summary>
        public IReadOnlyDictionary<String, Int32> RowsByKind { get; }

        internal YearInSoundChunk(Int32 index, Byte[] gzip, String sha256_hex, IReadOnlyDictionary<String, Int32> rows_by_kind) {
            Index = index;
            Gzip = gzip;
            Sha256Hex = sha256_hex;
            RowsByKind = rows_by_kind;
        }
    }

    internal static class YearInSoundChunkWriter {
        public const Int32 DefaultMaxChunkBytes = 4 * 1024 * 1024;
        /// <summary>
        /// With the default limit, the gathering budget is 4 MiB × 4 = 16,777,216 bytes of
        /// serialized lines.
        /// </summary>
        const Int32 UncompressedBudgetMultiplier = 4;

        /// <summary>
        /// Splits the payload into gzip chunks in row order: rows are gathered until an uncompressed budget is
        /// reached, and any chunk that still exceeds the limit once compressed is bisected.
        /// </summary>
        public static IEnumerable<YearInSoundChunk> Write(IEnumerable<IYearInSoundRow> rows, Int32 maxChunkBytes = DefaultMaxChunkBytes) {
            if (rows == null) {
                throw new ArgumentNullException(nameof(rows));
            }

            if (maxChunkBytes <= 0) {
                throw new ArgumentOutOfRangeException(nameof(maxChunkBytes));
            }

            var chunks = new List<YearInSoundChunk>();
            var pending = new List<EncodedRow>();
            Int64 pending_bytes = 0;
            var saw_row = false;
            // Records whether the first row was a core row. It only picks the error message when a
            // later core row appears, and a stream with no core row at all is accepted.
            var core_first = false;

            // Bounds the serialized bytes gathered per chunk; gzip compresses the lines well, so a multiple of
            // the compressed limit is gathered before packing.
            var max_uncompressed_chars = (Int64)maxChunkBytes * UncompressedBudgetMultiplier;

            foreach (var row in rows) {
                var line = YearInSoundPayloadSerializer.ToJsonLine(row);
                if (!saw_row) {
                    saw_row = true;
                    core_first = row.Kind == "core";
                }
                else {
                    if (row.Kind == "core" && !core_first) {
                        throw new ArgumentException("the core row must be first", nameof(rows));
                    }

                    if (row.Kind == "core") {
                        throw new ArgumentException("the stream may contain only one core row", nameof(rows));
                    }
                }

                pending.Add(new EncodedRow(row, line));
                // Adds the line's UTF-8 size plus one byte for a separator before every line after
                // the first in the batch.
                pending_bytes += Encoding.UTF8.GetByteCount(line) + (pending.Count > 1 ? 1 : 0);
                // The row that reaches the budget stays in the batch, so a batch can pass the
                // budget by up to one line before it is packed.
                if (pending_bytes >= max_uncompressed_chars) {
                    _Pack(pending, 0, pending.Count, maxChunkBytes, chunks);
                    pending.Clear();
                    pending_bytes = 0;
                }
            }

            if (pending.Count > 0) {
                _Pack(pending, 0, pending.Count, maxChunkBytes, chunks);
            }

            // Chunks are built into a list before returning, so argument and row-order errors
            // surface on the call itself, and empty input yields an empty sequence.
            return chunks;
        }

        /// <summary>Compresses <paramref name="count"/> consecutive rows; bisects when the gzip member exceeds the limit.</summary>
        static void _Pack(List<EncodedRow> rows, Int32 start, Int32 count, Int32 max_chunk_bytes, List<YearInSoundChunk> chunks) {
            var gzip = Phase2CensusPayload.GzipUtf8(rows.Skip(start).Take(count).Select(x => x.Line).ToList());
            // Example: five rows that compress past the limit split into two and three rows; each
            // half is packed on its own and split again if still too large.
            if (gzip.Length > max_chunk_bytes) {
                // A single row cannot be split further, so the whole Write call fails, and chunks
                // already added are lost with the list.
                if (count == 1) {
                    throw new InvalidOperationException("a Year In Sound row exceeds maxChunkBytes when compressed");
                }

                var half = count / 2;
                _Pack(rows, start, half, max_chunk_bytes, chunks);
                _Pack(rows, start + half, count - half, max_chunk_bytes, chunks);
                return;
            }

            var counts = new Dictionary<String, Int32>(StringComparer.Ordinal);
            for (var i = start; i < start + count; i++) {
                var kind = rows[i].Row.Kind;
                counts.TryGetValue(kind, out var found);
                counts[kind] = found + 1;
            }

            // The index is taken from the list's length, and the left half is always packed before
            // the right, so indexes run 0, 1, 2 in row order.
            chunks.Add(
                new YearInSoundChunk(
                    chunks.Count,
                    gzip,
                    Phase2CensusPayload.Sha256Hex(gzip),
                    counts));
        }

        /// <summary>
        /// Keeps each row next to its serialized line, so bisection and kind counting reuse the
        /// line instead of serializing again.
        /// </summary>
        sealed class EncodedRow {
            public IYearInSoundRow Row { get; }

            public String Line { get; }

            public EncodedRow(IYearInSoundRow row, String line) {
                Row = row;
                Line = line;
            }
        }
    }
}
