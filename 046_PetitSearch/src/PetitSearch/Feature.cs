namespace PetitSearch
{
    /// <summary>
    /// A numeric document property used in scoring, named as its FeatureAttribute names it.
    /// </summary>
    public class Feature
    {
        public string FeatureName { get; set; }
    }
}
