using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Zalsabex.Client.Models;

/// <summary>
/// One Essentials performer's strip cards and For You tile, held so a
/// repeat visit shows them before the reads and fetches behind them land.
/// Identity lives only in the key: key = "zalsabex-drops-strip:" + sha256(
/// coreId '\n' profileId '\n' performerId).
/// </summary>
public static class DropsStripCache
{
    public const string KeyPrefix = "zalsabex-drops-strip:";

    /// <summary>The lead cards' artwork resolves before the cards enter the window.</summary>
    public const int PreloadThumbs = 12;

    /// <summary>The longest edge Essentials asks Qobuz to crop a card image to.</summary>
    public const int CardImageSize = 1024;

    /// <summary>The longest edge the shell draws a card's artwork at.</summary>
    public const int ThumbTextureSize = 256;

    public const string Qobuz = "qobuz";
    public const string Tidal = "tidal";

    /// <summary>
    /// A kept strip answers a visit this long; a visit after the mark fetches
    /// fresh.
    /// </summary>
    public static readonly TimeSpan RefreshAfter = TimeSpan.FromMinutes(20);

    public static readonly TimeSpan RetryAfterFailure = TimeSpan.FromMinutes(2);

    private const int Version = 1;

    /// <summary>A strip snapshot decodes far below this; the cap bounds decode memory.</summary>
    private const int MaxDecodedBytes = 1024 * 1024;

    /// <summary>
    /// A performer with no essentials counts as landed at once; otherwise landing needs at least
    /// one kept card.
    /// </summary>
    public static bool Landed(int essentials, int keptCards) => essentials == 0 || keptCards > 0;

    public static bool KeepsCard(DropsCardArt art) => art != DropsCardArt.Failed;

    /// <summary>
    /// The leading stretch of cards whose artwork gets cropped up front — every
    /// card with an image, up to thumbs.
    /// </summary>
    public static List<int> ThumbWindow(IReadOnlyList<DropsCardArt> art, int thumbs)
    {
        // Capacity is floored at 0 so a negative thumbs still builds a list, which stays empty.
        var indices = new List<int>(Math.Max(0, thumbs));
        for (var i = 0; i < art.Count && indices.Count < thumbs; i++)
        {
            if (art[i] != DropsCardArt.Failed)
                indices.Add(i);
        }

        return indices;
    }

    /// <summary>Whether no card in the thumb window is still loading its artwork.</summary>
    public static bool ThumbsReady(IReadOnlyList<DropsCardArt> art, int thumbs) =>
        ThumbWindow(art, thumbs).TrueForAll(i => art[i] != DropsCardArt.Loading);

    /// <summary>
    /// A card image URL with its size parameter set to size, ahead of the
    /// other query parameters.
    /// </summary>
    public static string SizedImageUrl(string url, int size)
    {
        // A url that is not absolute is handed back unchanged.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return url;

        var parts = new List<string>();
        // Every existing size parameter is dropped, so a url that already had one ends up with
        // exactly one, placed first.
        foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!pair.StartsWith("size=", StringComparison.Ordinal))
                parts.Add(pair);
        }

        parts.Insert(0, $"size={size}");
        return new UriBuilder(uri) { Query = string.Join("&", parts) }.Uri.AbsoluteUri;
    }

    /// <summary>
    /// The disk entry's name: sha256 of coreId '\n' profileId '\n' performerId,
    /// lowercase hex behind the namespaced prefix.
    /// </summary>
    public static string Key(string coreId, string? profileId, long performerId)
    {
        // The newline separators keep adjacent ids from running together; a null profileId
        // contributes an empty segment.
        var identity = Encoding.UTF8.GetBytes($"{coreId}\n{profileId}\n{performerId}");
        return KeyPrefix + Convert.ToHexString(SHA256.HashData(identity)).ToLowerInvariant();
    }

    /// <summary>
    /// The rails this client can feed, in the caller's preference order; the
    /// snapshot records the order it rendered so a different one reads stale.
    /// </summary>
    public static IReadOnlyList<string> Services(bool qobuzLoggedIn, bool tidalLoggedIn, string? preferred)
    {
        var services = new List<string>(2);
        if (qobuzLoggedIn)
            services.Add(Qobuz);
        if (tidalLoggedIn)
            services.Add(Tidal);

        var at = preferred == null ? -1 : services.IndexOf(preferred);
        // Only a logged-in preferred rail already past the front moves; an unknown or logged-out
        // preference leaves the order as added.
        if (at > 0)
        {
            services.RemoveAt(at);
            services.Insert(0, preferred!);
        }

        return services;
    }

    /// <summary>
    /// A kept snapshot fetched more than RefreshAfter ago (or in the future)
    /// reads stale, and a service change does too because it changes the shape.
    /// </summary>
    public static bool IsStale(DropsStripSnapshot snapshot, DateTime nowUtc, IReadOnlyList<string> services)
    {
        var age = nowUtc - snapshot.FetchedUtc;
        // A FetchedUtc ahead of now counts as stale, so clock skew cannot keep a strip alive past
        // its mark.
        if (age < TimeSpan.Zero || age > RefreshAfter)
            return true;

        if (snapshot.Services.Count != services.Count)
            return true;

        for (var i = 0; i < services.Count; i++)
        {
            if (!string.Equals(snapshot.Services[i], services[i], StringComparison.Ordinal))
                return true;
        }

        return false;
    }

    /// <summary>
    /// The time left before the snapshot reads stale, clamped to RefreshAfter.
    /// </summary>
    public static int RefreshInMs(DropsStripSnapshot snapshot, DateTime nowUtc) =>
        (int)Math.Clamp((snapshot.FetchedUtc + RefreshAfter - nowUtc).TotalMilliseconds, 0, RefreshAfter.TotalMilliseconds);

    public static byte[] Encode(DropsStripSnapshot snapshot)
    {
        var buffer = new ArrayBufferWriter<byte>(1024);
        using (var w = new Utf8JsonWriter(buffer))
        {
            w.WriteStartObject();
            w.WriteNumber("v", Version);
            // Time goes out as Unix milliseconds; the kind is forced to Utc so an Unspecified
            // FetchedUtc is not shifted by local offset.
            w.WriteNumber("t", new DateTimeOffset(DateTime.SpecifyKind(snapshot.FetchedUtc, DateTimeKind.Utc)).ToUnixTimeMilliseconds());
            if (snapshot.HadForYou)
                w.WriteBoolean("f", true);
            w.WriteStartArray("s");
            foreach (var s in snapshot.Services)
                w.WriteStringValue(s);
            w.WriteEndArray();
            w.WriteStartArray("e");
            foreach (var c in snapshot.Cards)
            {
                w.WriteStartObject();
                WriteString(w, "d", c.DropId);
                WriteString(w, "r", c.ZalsabexTrackId);
                WriteString(w, "m", c.DropTrackId);
                WriteString(w, "k", c.Collection);
                if (c.CollectionStated)
                    w.WriteBoolean("ks", true);
                WriteString(w, "i", c.ImageUrl);
                WriteInt(w, "cl", c.ClipLengthMs);
                w.WriteEndObject();
            }

            w.WriteEndArray();
            w.WriteEndObject();
        }

        // The compressed copy is trimmed to its written length so the disk holds only the real
        // bytes.
        var max = BrotliEncoder.GetMaxCompressedLength(buffer.WrittenCount);
        var dest = new byte[max];
        if (!BrotliEncoder.TryCompress(buffer.WrittenSpan, dest, out var written, quality: 9, window: 16))
            throw new InvalidOperationException("brotli could not compress the strip snapshot");

        return dest.AsSpan(0, written).ToArray();
    }

    public static DropsStripSnapshot? Decode(ReadOnlySpan<byte> bytes)
    {
        var bytesJson = Decompress(bytes);
        if (bytesJson == null)
            return null;

        try
        {
            using var doc = JsonDocument.Parse(bytesJson);
            var root = doc.RootElement;
            // Any other version, a missing time, or a non-object root decodes to null, which Find
            // treats as nothing kept.
            if (root.ValueKind != JsonValueKind.Object ||
                !root.TryGetProperty("v", out var version) ||
                !version.TryGetInt32(out var v) ||
                v != Version ||
                !root.TryGetProperty("t", out var at) ||
                !at.TryGetInt64(out var millis))
            {
                return null;
            }

            var services = new List<string>();
            if (root.TryGetProperty("s", out var svc) && svc.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in svc.EnumerateArray())
                {
                    // Non-string items in the service array are skipped rather than failing the
                    // whole snapshot.
                    if (item.ValueKind == JsonValueKind.String)
                        services.Add(item.GetString()!);
                }
            }

            var cards = new List<DropsStripCard>();
            if (root.TryGetProperty("e", out var edges) && edges.ValueKind == JsonValueKind.Array)
            {
                foreach (var edge in edges.EnumerateArray())
                {
                    // A non-object card entry is skipped; the rest of the strip still decodes.
                    if (edge.ValueKind != JsonValueKind.Object)
                        continue;

                    cards.Add(new DropsStripCard
                    {
                        DropId = ReadString(edge, "d"),
                        ZalsabexTrackId = ReadString(edge, "r"),
                        DropTrackId = ReadString(edge, "m"),
                        Collection = ReadString(edge, "k"),
                        CollectionStated = ReadBool(edge, "ks"),
                        ImageUrl = ReadString(edge, "i"),
                        ClipLengthMs = ReadInt(edge, "cl"),
                    });
                }
            }

            return new DropsStripSnapshot
            {
                Cards = cards,
                Services = services,
                FetchedUtc = DateTimeOffset.FromUnixTimeMilliseconds(millis).UtcDateTime,
                HadForYou = ReadBool(root, "f"),
            };
        }
        catch (Exception ex) when (ex is JsonException or ArgumentOutOfRangeException or InvalidOperationException)
        {
            return null;
        }
    }

    private static byte[]? Decompress(ReadOnlySpan<byte> bytes)
    {
        if (bytes.IsEmpty)
            return null;

        // Buffer tries 4 KiB, 16 KiB, 64 KiB, 256 KiB, then 1 MiB; input that needs more than
        // MaxDecodedBytes decodes to null rather than growing further.
        for (var size = 4 * 1024; size <= MaxDecodedBytes; size *= 4)
        {
            var destination = new byte[size];
            if (BrotliDecoder.TryDecompress(bytes, destination, out var written))
                return destination.AsSpan(0, written).ToArray();
        }

        return null;
    }

    private static void WriteString(Utf8JsonWriter w, string name, string? value)
    {
        if (value != null)
            w.WriteString(name, value);
    }

    private static void WriteInt(Utf8JsonWriter w, string name, int? value)
    {
        if (value.HasValue)
            w.WriteNumber(name, value.Value);
    }

    private static string? ReadString(JsonElement o, string name) =>
        o.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private static int? ReadInt(JsonElement o, string name) =>
        o.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var n) ? n : null;

    private static bool ReadBool(JsonElement o, string name) =>
        o.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;
}
