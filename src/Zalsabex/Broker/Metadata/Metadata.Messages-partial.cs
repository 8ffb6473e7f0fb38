/*
 * Defines the keys and comparison results used when checking cached translate answers against
 * fresh ones. TranslateScope is a value key built from a mode, content preferences and
 * collections, with its hash computed once at construction. TranslateMismatch.Compare classifies
 * how a cached and a fresh answer differ, comparing either raw strings or tracks reduced to their
 * scoped fields, and returns null when they agree.
 */
using System;
using System.Collections.Generic;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.Broker.Metadata;

internal sealed record TranslateScope(
    TranslateMode Mode,
    string ContentPreferences,
    string Collections)
{
    /// <summary>
    /// Hashed once at construction from the three positional values; the record's generated Equals
    /// still compares all three.
    /// </summary>
    private readonly int _hash = HashCode.Combine(Mode, ContentPreferences, Collections);

    public override int GetHashCode() => _hash;

    /// <summary>
    /// A null list becomes an empty string, and ["a","b"] becomes "a\nb", so equal lists in the
    /// same order give equal scopes.
    /// </summary>
    public static TranslateScope Create(TranslateMode mode, string contentPreferences, IList<string> collections) =>
        new(mode, contentPreferences, string.Join("\n", collections ?? []));

    public static bool IsCacheable(TranslateMode mode) =>
        mode == TranslateMode.Core_metadata || mode == TranslateMode.Extended_metadata ||
        mode == TranslateMode.Name || mode == TranslateMode.Name_and_art;
}

/// <summary>
/// How a cached translate answer differs from a fresh one: missing on one side, or present on
/// both with a different body.
/// </summary>
internal enum TranslateMismatchKind
{
    MissingInCache,
    MissingInFresh,
    Body,
}

internal sealed record TranslateMismatch(
    TranslateMismatchKind Kind,
    string RequestId,
    string Cached,
    string Fresh,
    bool IndexChanged)
{
    /// <summary>
    /// Equal strings, including both null, mean no mismatch; otherwise a null cached side gives
    /// MissingInCache, e.g. (null, "x"), and only with both present is it Body.
    /// </summary>
    public static TranslateMismatch Compare(string requestId, string cached, string fresh, bool indexChanged) =>
        cached == fresh
            ? null
            : new TranslateMismatch(
                cached == null ? TranslateMismatchKind.MissingInCache :
                fresh == null  ? TranslateMismatchKind.MissingInFresh : TranslateMismatchKind.Body,
                requestId, cached, fresh, indexChanged);

    public static TranslateMismatch Compare(string requestId, Track cached, Track fresh, bool indexChanged)
    {
        if (Compare(requestId, cached?.trackId, fresh?.trackId, indexChanged) is { } mismatch)
            return mismatch;
        if (cached == null)
            return null;
        // Scoped fields only (rights, format, collection membership).
        var cachedScope = ScopedFields(cached);
        var freshScope = ScopedFields(fresh);
        return cachedScope != freshScope
            ? new TranslateMismatch(TranslateMismatchKind.Body, requestId, cachedScope, freshScope, indexChanged)
            : null;
    }

    /// <summary>
    /// Absent nested parts render as empty text, e.g. a track without streaming rights yields
    /// "streaming=//".
    /// </summary>
    private static string ScopedFields(Track track) =>
        $"collection={track.collection} streaming={track.streamingRights?.allowStreaming}/{track.streamingRights?.streamingStartDate}/{track.streamingRights?.streamingEndDate} " +
        $"format={track.trackFormat?.format}/{track.trackFormat?.sampleRate}/{track.trackFormat?.bitsPerSample}/{track.trackFormat?.channels}/{track.trackFormat?.mqaOriginalSampleRate}";
}
