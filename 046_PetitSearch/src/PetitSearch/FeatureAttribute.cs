using System;

namespace PetitSearch
{
    /// <summary>
    /// Marks a double property as a scoring feature. DefaultValue stands in for documents without
    /// a value and is the floor of the values unless AcceptNegative is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FeatureAttribute : Attribute
    {
        public FeatureAttribute(double defaultValue = 1.0, bool isNormalized = false, bool acceptNegative = false)
        {
            DefaultValue = defaultValue;
            IsNormalized = isNormalized;
            AcceptNegative = acceptNegative;
        }

        public double DefaultValue { get; }

        public bool IsNormalized { get; }

        public bool AcceptNegative { get; }
    }
}
