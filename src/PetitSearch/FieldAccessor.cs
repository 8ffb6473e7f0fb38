/*
 * Pairs one internal field name, such as "Title.Default", with the property getter and the
 * analyzer for that field. Analyzer defaults to null when not given.
 */
using PetitSearch.Analysis;

using System;

namespace PetitSearch
{
    internal class FieldAccessor<TDocument, TReturnType>
    {
        public FieldAccessor(string fieldName, Func<TDocument, TReturnType> getValue, IAnalyzer analyzer = null)
        {
            FieldName = fieldName;
            GetValue = getValue;
            Analyzer = analyzer;
        }

        public Func<TDocument, TReturnType> GetValue { get; }

        public IAnalyzer Analyzer { get; }

        public string FieldName { get; }
    }
}
