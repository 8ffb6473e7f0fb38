/*
 * Keeps numeric feature values per document, keyed by document id and feature name, and hands back
 * the ones a caller selects. StoreFeature writes a value and folds its natural log into that
 * feature's running minimum and maximum. The two Get methods walk the feature accessors in their
 * declared order. For each selected feature they return the stored value, the accessor's default
 * when nothing is stored, or, for accessors flagged as normalized, the value rescaled by the log
 * range seen so far. RemoveDocumentFeatures drops a document's values but leaves the statistics
 * untouched.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace PetitSearch
{
    internal class DocumentFeatureContainer<TDocument>
    {
        /// <summary>
        /// Keyed by (document id, feature name), so each document has at most one value per
        /// feature.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<int, string>, double> featureValueByFeatureName;
        private readonly ConcurrentDictionary<string, FeatureStatistics> featureStatisticsByFeature;

        private readonly DocumentPropertyContainer<TDocument> propertyContainer;

        public DocumentFeatureContainer(DocumentPropertyContainer<TDocument> propertyContainer)
        {
            this.propertyContainer = propertyContainer;

            featureValueByFeatureName = new ConcurrentDictionary<Tuple<int, string>, double>();

            // One statistics entry per declared feature is created up front, and no keys are added
            // later. StoreFeature reads this dictionary with the indexer, so a feature name
            // outside AllFeatureFields throws KeyNotFoundException.
            var kvp = propertyContainer.AllFeatureFields.Select (ff => new KeyValuePair<string, FeatureStatistics>(ff.FeatureName, new FeatureStatistics()));
            this.featureStatisticsByFeature = new ConcurrentDictionary<string, FeatureStatistics> (kvp);
        }

        public List<Tuple<string, double>> GetDocumentFeatureValueTuples(int documentId, Dictionary<string, Feature> selectedScoringFeatures)
        {
            // The capacity is the count of all accessors, an upper bound, since only the selected
            // ones are added.
            var tuples = new List<Tuple<string, double>>(this.propertyContainer.FeaturePropertiesAccessors.Count);

            // Output order follows FeaturePropertiesAccessors, not the caller's dictionary. Only
            // the dictionary's keys are consulted, and its Feature values are ignored.
            foreach (var fieldAccessor in this.propertyContainer.FeaturePropertiesAccessors.Where (x => selectedScoringFeatures.ContainsKey (x.FeatureName)))
            {
                var key = Tuple.Create(documentId, fieldAccessor.FeatureName);
                if (!this.featureValueByFeatureName.TryGetValue(key, out double featureValue))
                {
                    // A missing value yields the accessor's DefaultValue as-is, with no
                    // normalization applied even when IsNormalized is set.
                    tuples.Add(Tuple.Create(fieldAccessor.FeatureName, fieldAccessor.DefaultValue));
                    continue;
                }

                if (fieldAccessor.IsNormalized)
                {
                    var stats = this.featureStatisticsByFeature[fieldAccessor.FeatureName];
                    // The statistics cover every value ever stored for this feature, including
                    // values of documents removed since.
                    double z = GetLogRangePopularity (featureValue, stats.MinLog, stats.RangeLog);
                    tuples.Add(Tuple.Create(fieldAccessor.FeatureName, z));
                }
                else
                {
                    tuples.Add(Tuple.Create(fieldAccessor.FeatureName, featureValue));
                }
            }
            return tuples;
        }

        /// <summary>
        /// Same walk as GetDocumentFeatureValueTuples, but it returns bare values. Position i
        /// matches the i-th accessor whose name is in the set.
        /// </summary>
        public List<double> GetDocumentFeatureValues(int documentId, HashSet<string> selectedScoringFeatures)
        {
            var tuples = new List<double>(this.propertyContainer.FeaturePropertiesAccessors.Count);

            foreach (var fieldAccessor in this.propertyContainer.FeaturePropertiesAccessors.Where (x => selectedScoringFeatures.Contains (x.FeatureName)))
            {
                var key = Tuple.Create(documentId, fieldAccessor.FeatureName);
                if (!this.featureValueByFeatureName.TryGetValue(key, out double fj))
                {
                    tuples.Add(fieldAccessor.DefaultValue);
                    continue;
                }

                if (fieldAccessor.IsNormalized)
                {
                    var stats = this.featureStatisticsByFeature[fieldAccessor.FeatureName];
                    double z = GetLogRangePopularity(fj, stats.MinLog, stats.RangeLog);
                    tuples.Add(z);
                }
                else
                {
                    tuples.Add(fj);
                }
            }

            return tuples;
        }

        // For stability reasons, we only normalize to log range [0.0001, 1].
        private static double GetLogRangePopularity(double input, double minLog, double rangeLog, double minval = 0.0001)
        {
            // Example: stored values 1 and 100 give MinLog 0 and RangeLog ln 100 ≈ 4.605. Input 10
            // gives ln 10 ≈ 2.303, so 2.303 / 4.605 = 0.5. Input 1 gives 0, which is raised to
            // minval 0.0001.
            return Math.Max((Math.Log(input) - minLog) / rangeLog, minval);
        }

        public void StoreFeature(int documentHashId, string fieldName, double featureValue)
        {
            // Interning makes every key tuple for the same feature share one string instance.
            fieldName = string.Intern (fieldName);

            this.featureValueByFeatureName[Tuple.Create (documentHashId, fieldName)] = featureValue;
            // The statistics only widen. A later smaller value lowers MinLog, but nothing ever
            // shrinks the range.
            this.featureStatisticsByFeature[fieldName].SetValue (featureValue);
        }

        public void RemoveDocumentFeatures(int hashId)
        {
            // Tries every declared feature for the id. TryRemove ignores keys that were never
            // stored.
            foreach (var fieldName in this.propertyContainer.AllFeatureFields)
                this.featureValueByFeatureName.TryRemove (Tuple.Create (hashId, fieldName.FeatureName), out _);
        }

        /// <summary>
        /// Tracks the log-scale extremes of one feature. MinLog starts at double.MaxValue and
        /// MaxLog at double.MinValue, so the first value sets both and RangeLog stays 0 until a
        /// second, different value arrives. Example: after values 1 and 100, MinLog is 0, MaxLog is
        /// about 4.605, and RangeLog is about 4.605.
        /// </summary>
        class FeatureStatistics
        {
            public FeatureStatistics()
            {
                MinLog = double.MaxValue;
                MaxLog = double.MinValue;
            }

            public double MinLog { get; private set; }
            public double MaxLog { get; private set; }
            public double RangeLog { get; private set; }

            public void SetValue(double value)
            {
                double logValue = Math.Log (value);
                if (logValue < MinLog)
                    MinLog = logValue;

                if (logValue > MaxLog)
                    MaxLog = logValue;

                RangeLog = MaxLog - MinLog;
            }
        }
    }
}
