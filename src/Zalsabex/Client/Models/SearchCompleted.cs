using System;

namespace Zalsabex.Client.Models;

// One of these per search, reported once the search ends.
internal sealed record SearchCompleted(
    string SearchId,
    string? QueryText,
    int QueryLength,
    string SearchSurface,
    string Scope,
    int? ResultCount,
    string? ResultsByTypeJson,
    long? LatencyMs,
    string Outcome,
    string? OpenedType,
    int? OpenedRank,
    object? OpenedId,
    string? RefinedFrom);

// What was opened from a finished search's results.
internal sealed record Opened(string Type, int Rank, object Id);
