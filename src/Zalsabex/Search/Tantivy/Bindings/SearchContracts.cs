using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Zalsabex.Search.Tantivy.Bindings;

/// <summary>Configures an optional rank feature applied at query time.</summary>
[SuppressMessage("Major Code Smell", "S2094:Classes should not be empty", Justification = "Positional fields are declared via init properties.")]
public sealed record TantivyFeatureConfig
{
   /// <summary>
   /// Serialized under the lowercase key "name" to match the JSON contract rather than the C#
   /// property name.
   /// </summary>
   [JsonPropertyName("name")]
   public required string Name { get; init; }

   /// <summary>
   /// Defaults to 1.0 when the JSON omits "factor", so a feature given only by name keeps its
   /// configured weight unscaled.
   /// </summary>
   [JsonPropertyName("factor")]
   public double Factor { get; init; } = 1.0;
}

/// <summary>Results returned by a full-text search.</summary>
[SuppressMessage("Major Code Smell", "S2094:Classes should not be empty", Justification = "Positional fields are declared via init properties.")]
public sealed record TantivySearchResults
{
   /// <summary>
   /// Shared instance returned when there is nothing to report; its Hits array is empty, so callers
   /// can iterate it without a null check.
   /// </summary>
   internal static readonly TantivySearchResults Empty = new() { Total = 0, Hits = [] };
   public required int Total { get; init; }

   public required TantivySearchHit[] Hits { get; init; }
}

/// <summary>An individual search hit.</summary>
/// <param name="Id">The hit identifier.</param>
/// <param name="Score">The relevance score.</param>
public readonly record struct TantivySearchHit
{
   public required string Id { get; init; }

   public required double Score { get; init; }
}
