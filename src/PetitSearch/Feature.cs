namespace PetitSearch
{
    /// <summary>
    /// A numeric document property used in scoring, named as its FeatureAttribute names it.
    /// </summary>
    public class Feature
    {
        public string FeatureName { get; set; }

        /// <summary>Weight of the feature in a search's score.</summary>
        public double Factor { get; set; } = 1.0;
    }
}
