using System;

namespace PetitSearch
{
    /// <summary>
    /// Marks a double property as a scoring feature. DefaultValue stands in for documents without
    /// a value and is the floor of the values unless AcceptNegative is set. Importance is the
    /// weight the document class gives the feature; a search weighs it by its own Feature.Factor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FeatureAttribute : Attribute
    {
        public FeatureAttribute(double defaultValue = 1.0, bool isNormalized = false, bool acceptNegative = false, double importance = 1.0)
        {
            DefaultValue = defaultValue;
            IsNormalized = isNormalized;
            AcceptNegative = acceptNegative;
            Importance = importance;
        }

        public double DefaultValue { get; }

        public bool IsNormalized { get; }

        public bool AcceptNegative { get; }

        public double Importance { get; }
    }
}
