/*
 * Describes the JSON body of a search request as serializable classes, with the snake_case key of
 * each property fixed by an attribute. The request nests arrays of per-field and per-feature
 * settings, and a source-generated serializer context is registered for the top-level request
 * type. Optional members marked to skip null are left out of the JSON entirely.
 */
using System.Text.Json.Serialization;

namespace Zalsabex.Search.Tantivy.Bindings;

public sealed class TantivySearchRequest
{
    [JsonPropertyName("query")] public required string Query { get; init; }
    [JsonPropertyName("max_results")] public int MaxResults { get; init; }
    [JsonPropertyName("best_fields")] public bool BestFields { get; init; }
    [JsonPropertyName("scoring_operator")] public string ScoringOperator { get; init; }
    /// <summary>
    /// Because of required, an object initializer must set Query, AllMatchBonus and
    /// PhraseCompoundRate, while omitted members such as MaxResults or Bm25K are still written, as
    /// 0 or false.
    /// </summary>
    [JsonPropertyName("all_match_bonus")] public required double AllMatchBonus { get; init; }
    [JsonPropertyName("phrase_matching")] public bool PhraseMatching { get; init; }
    [JsonPropertyName("phrase_compound_rate")] public required double PhraseCompoundRate { get; init; }
    [JsonPropertyName("bm25_k")] public double Bm25K { get; init; }
    [JsonPropertyName("bm25_b")] public double Bm25B { get; init; }
    [JsonPropertyName("search_operator")] public string SearchOperator { get; init; }
    [JsonPropertyName("query_score")] public double QueryScore { get; init; }
    /// <summary>
    /// When null, the minimum_should_match key is absent from the output rather than written as
    /// null; Fields and Features behave the same way.
    /// </summary>
    [JsonPropertyName("minimum_should_match"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? MinimumShouldMatch { get; init; }
    [JsonPropertyName("fields"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public TantivyFieldConfig[]? Fields { get; init; }
    [JsonPropertyName("features"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public TantivyFeatureConfig[]? Features { get; init; }
}

public sealed class TantivyFeatureConfig
{
    [JsonPropertyName("name")] public required string Name { get; init; }
    [JsonPropertyName("factor")] public double Factor { get; init; }
}

public sealed class TantivyFieldConfig
{
    [JsonPropertyName("name")] public required string Name { get; init; }
    [JsonPropertyName("boost")] public double Boost { get; init; }
    [JsonPropertyName("use_partial_matching")] public bool UsePartialMatching { get; init; }
    /// <summary>
    /// Unlike Boost, which is written as 0 when unset, a null ConstScore drops the const_score key.
    /// </summary>
    [JsonPropertyName("const_score"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public double? ConstScore { get; init; }
}

[JsonSerializable(typeof(TantivySearchRequest))]
internal sealed partial class ContractJsonContext : JsonSerializerContext
{
}
