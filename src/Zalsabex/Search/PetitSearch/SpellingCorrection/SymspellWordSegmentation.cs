/*
 * Value type holding one segmentation result: the segmented text, the corrected text, the summed
 * edit distance and a decimal sum of log probabilities. Because it is a struct, copies are
 * independent, and setting a property on a copy leaves the original unchanged.
 */
namespace Zalsabex.Search.PetitSearch.SpellingCorrection
{
    public struct SymspellWordSegmentation
    {
        public SymspellWordSegmentation(string segmentedString, string correctedString, int distanceSum, decimal probabilityLogSum)
        {
            SegmentedString = segmentedString;
            CorrectedString = correctedString;
            DistanceSum = distanceSum;
            ProbabilityLogSum = probabilityLogSum;
        }

        public string SegmentedString { get; set; }

        public string CorrectedString { get; set; }

        public int DistanceSum { get; set; }

        public decimal ProbabilityLogSum { get; set; }
    }
}
