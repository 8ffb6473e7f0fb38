/*
 * Define the JSON shape of a search request and its per-field settings for System.Text.Json,
 * mapping each property to a snake_case key. Members marked required must be set in the object
 * initializer. The others fall back to the defaults shown and are always written, while nullable
 * members marked WhenWritingNull are left out of the JSON when null.
 */
using System.Text.Json.Serialization;

namespace Zalsabex.Search.Tantivy.Bindings;

public sealed record TantivySearchRequest
{
	[JsonPropertyName("query")]
	public required string Query { get; init; }

	[JsonPropertyName("max_results")]
	public int MaxResults { get; init; } = 10;

	[JsonPropertyName("best_fields")]
	public bool BestFields { get; init; } = true;

	[JsonPropertyName("scoring_operator")]
	public string ScoringOperator { get; init; } = "multiply";

	[JsonPropertyName("all_match_bonus")]
	public required double AllMatchBonus { get; init; }

	[JsonPropertyName("phrase_matching")]
	public bool PhraseMatching { get; init; } = true;

	[JsonPropertyName("phrase_compound_rate")]
	public required double PhraseCompoundRate { get; init; }

	[JsonPropertyName("bm25_k")]
	public double Bm25K { get; init; } = 1.2;

	[JsonPropertyName("bm25_b")]
	public double Bm25B { get; init; } = 0.2;

	[JsonPropertyName("search_operator")]
	public string SearchOperator { get; init; } = "and";

	[JsonPropertyName("query_score")]
	public double QueryScore { get; init; } = 1.0;

	/// <summary>
	/// For example, a request that sets only Query, AllMatchBonus and PhraseCompoundRate serializes
	/// with max_results 10 and search_operator "and", and has no minimum_should_match, fields or
	/// features keys.
	/// </summary>
	[JsonPropertyName("minimum_should_match")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? MinimumShouldMatch { get; init; }

	[JsonPropertyName("fields")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public TantivyFieldConfig[]? Fields { get; init; }

	[JsonPropertyName("features")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public TantivyFeatureConfig[]? Features { get; init; }
}

public sealed record TantivyFieldConfig
{
	[JsonPropertyName("name")]
	public required string Name { get; init; }

	[JsonPropertyName("boost")]
	public double Boost { get; init; } = 1.0;

	[JsonPropertyName("use_partial_matching")]
	public bool UsePartialMatching { get; init; } = true;

	/// <summary>
	/// When this is null, no const_score key is written, unlike boost and use_partial_matching,
	/// which are always emitted.
	/// </summary>
	[JsonPropertyName("const_score")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public double? ConstScore { get; init; }
}
