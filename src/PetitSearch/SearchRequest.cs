namespace PetitSearch
{
    public enum SearchOperator
    {
        /// <summary>Every query token must match.</summary>
        And,
        /// <summary>Any query token may match.</summary>
        Or,
        /// <summary>At least MinimumShouldMatch query tokens must match.</summary>
        Msm,
        /// <summary>And when some document holds every query token, else Or.</summary>
        AndIfAllTermsArePresent
    }

    /// <summary>
    /// How a document's scores are joined: Add and Multiply sum the field scores, Max keeps the
    /// best field's; the features then multiply the text score (Multiply) or add to it.
    /// </summary>
    public enum ScoringOperator
    {
        Add,
        Multiply,
        Max
    }

    /// <summary>BM25 parameters: K saturates repeated terms, B weighs field length.</summary>
    public record ScoreConfiguration(double K, double B);

    public enum MultiSearchMergeScoreStrategy
    {
        /// <summary>A document found by several queries keeps its best hit.</summary>
        TopScore
    }

    public record MultiSearchOptions(int Size, MultiSearchMergeScoreStrategy MultiSearchMergeScoreStrategy, bool ForceSingleThreaded);

    /// <summary>
    /// A field to search, by its public (property) name. ConstScore, when set, replaces the BM25
    /// score of a match in this field.
    /// </summary>
    public class RequestedField
    {
        public string FieldName { get; set; }

        public double Boost { get; set; } = 1;

        public bool UsePartialMatching { get; set; } = true;

        public double? ConstScore { get; set; }

        public RequestedField CloneWith(bool usePartialMatching)
        {
            return new RequestedField { FieldName = FieldName, Boost = Boost, UsePartialMatching = usePartialMatching, ConstScore = ConstScore };
        }
    }

    /// <summary>
    /// One search. Fields null searches every text field; Features null uses no feature.
    /// PhraseMatchCompoundRate multiplies the score once for each pair of query tokens found side
    /// by side in a field; AllMatchBonusFactor multiplies it when every query token matched.
    /// </summary>
    public record SearchRequest(
        QueryScore Query,
        RequestedField[] Fields = null,
        int Size = 10,
        SearchOperator SearchOperator = SearchOperator.And,
        bool UsePartialMatching = true,
        bool IsPhraseMatchingActive = true,
        double PhraseMatchCompoundRate = 1.0,
        bool IsBestFieldsActive = false,
        ScoreConfiguration ScoreConfiguration = null,
        bool ShuffleSameScores = false,
        ScoringOperator ScoringOperator = ScoringOperator.Multiply,
        Feature[] Features = null,
        string MinimumShouldMatch = null,
        bool UseSpellingCorrection = false,
        double AllMatchBonusFactor = 1.0)
    {
        public SearchRequest CloneWith(QueryScore query, RequestedField[] fields)
        {
            return this with { Query = query, Fields = fields };
        }
    }
}
