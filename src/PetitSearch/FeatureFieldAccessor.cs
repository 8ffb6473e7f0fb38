/*
 * Describes one numeric feature: its name, the getter that reads it from a document, and the value
 * returned when a document has nothing stored. It also carries flags, including IsNormalized,
 * which DocumentFeatureContainer checks to decide on log-range rescaling.
 */
using System;
using PetitSearch.Analysis;

namespace PetitSearch
{
    internal class FeatureFieldAccessor<TDocument>
    {
        public FeatureFieldAccessor(string featureName, Func<TDocument, double> getFeatureValue, double defaultValue = 1.0, bool isNormalized = false, bool acceptNegative = false)
        {
            FeatureName = featureName;
            GetFeatureValue = getFeatureValue;
            DefaultValue = defaultValue;
            IsNormalized = isNormalized;
            AcceptNegative = acceptNegative;
        }

        public Func<TDocument, double> GetFeatureValue { get; }

        public double DefaultValue { get; }

        public string FeatureName { get; }

        public bool IsNormalized { get; set; }

        public bool AcceptNegative { get; set; }
    }
}
