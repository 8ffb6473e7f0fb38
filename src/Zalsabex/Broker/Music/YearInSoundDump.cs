/*
 * Writes rows to a directory as gzip-compressed NDJSON chunk files plus a manifest.json.
 * YearInSoundChunkWriter splits the rows into chunks of at most max_chunk_bytes (default 4194304,
 * which is 4 × 1024 × 1024). Per-kind row counts are summed across chunks. The manifest records
 * the chunk count, those totals and each chunk's index with its SHA-256 hex.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Base;

namespace Zalsabex.Broker.Music;

internal static class YearInSoundDump
{
    public static void Write(string directory, System.Collections.Generic.IEnumerable<IYearInSoundRow> rows, int max_chunk_bytes = 4194304)
    {
        if (string.IsNullOrEmpty(directory)) throw new ArgumentException("A dump directory is required", nameof(directory));
        // Materialised once because the chunks are walked three times: for the totals, for the
        // files and for the manifest.
        var chunks = YearInSoundChunkWriter.Write(rows, max_chunk_bytes).ToArray();
        var totals = new System.Collections.Generic.Dictionary<string, int>(StringComparer.Ordinal);
        foreach (YearInSoundChunk chunk in chunks) foreach (var pair in chunk.RowsByKind) { totals.TryGetValue(pair.Key, out int old); totals[pair.Key] = old + pair.Value; }
        Directory.CreateDirectory(directory);
        foreach (YearInSoundChunk chunk in chunks) File.WriteAllBytes(Path.Combine(directory, "chunk-" + chunk.Index.ToString(CultureInfo.InvariantCulture) + ".ndjson.gz"), chunk.Gzip);
        // Kinds are sorted ordinally so the manifest text does not depend on dictionary order.
        string kinds = string.Join(",", totals.OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => JSON.JsonEncode(pair.Key, false, false) + ":" + pair.Value.ToString(CultureInfo.InvariantCulture)));
        string indexes = string.Join(",", chunks.Select(chunk => "{\"index\":" + chunk.Index.ToString(CultureInfo.InvariantCulture) + ",\"sha256\":" + JSON.JsonEncode(chunk.Sha256Hex, false, false) + "}"));
        string manifest = "{\"chunk_count\":" + chunks.Length.ToString(CultureInfo.InvariantCulture) + ",\"rows_by_kind\":{" + kinds + "},\"chunks\":[" + indexes + "]}";
        // Written after every chunk file, so a failed chunk write leaves no manifest. The encoding
        // writes UTF-8 without a byte-order mark.
        File.WriteAllText(Path.Combine(directory, "manifest.json"), manifest, new UTF8Encoding(false));
    }
}
