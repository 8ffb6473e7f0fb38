/*
 * Records one hit of a query token in a document field: the document hash id, field, analyzer,
 * matched field token length, whether the match is full or partial, the term frequency, positions
 * and the query position. The field, query token and analyzer strings are interned, so repeated
 * matches share one string instance per distinct value.
 */
using System.Diagnostics;

namespace PetitSearch
{
    [DebuggerDisplay("{FieldToken} {QueryToken} {DocumentHashId} {Field} {Analyzer}")]
    class SearchMatch
    {
        public SearchMatch(int documentHashId, string field, string queryToken, int fieldTokenLength, bool isFullMatch, byte termFrequency, IEnumerable<byte> allPositions, short queryPosition, string analyzer)
        {
            DocumentHashId = documentHashId;
            Field = string.Intern(field);
            QueryToken = string.Intern(queryToken);
            FieldTokenLength = fieldTokenLength;
            IsFullMatch = isFullMatch;
            TermFrequency = termFrequency;
            AllPositions = allPositions;
            QueryPosition = queryPosition;
            Analyzer = string.Intern(analyzer);

        }

        public int FieldTokenLength { get; }
        public bool IsFullMatch { get; }
        public byte TermFrequency { get; }
        public IEnumerable<byte> AllPositions { get; }
        public string QueryToken { get; }
        public int DocumentHashId { get; }
        public string Field { get; }
        public string Analyzer { get; }
        public short QueryPosition { get; }
    }
}
