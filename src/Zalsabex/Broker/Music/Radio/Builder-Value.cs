/*
 * Three parallel builders collect one item's countries, places or labels as weighted terms. Each
 * Add looks up the term's idf in BuilderEnv, using 1.0 when there is none, multiplies it by the
 * largest idf of that kind, and adds the result both to the term's entry and to a running total.
 * Flush then writes each term's share of a weight the caller passes into an Accumulator, under a
 * key built from a tag and the term's name. Flush leaves the state in place, so Clear must run
 * before the builder is reused for another item.
 */
namespace Zalsabex.Broker.Music.Radio
{
    /// <summary>
    /// Collects the countries for one item, weighted by idf, and emits them as shares of a single
    /// weight under keys of the form tag:name.
    /// </summary>
    class CountryBuilder
    {
        private readonly BuilderEnv _env;
        /// <summary>
        /// Repeated Adds of the same country sum into one entry rather than creating duplicates.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<LibraryCountry, double> _values = new System.Collections.Generic.Dictionary<LibraryCountry, double>();
        private double _totalweight;
        private string _tag;
        public CountryBuilder(BuilderEnv env, string tag)
        {
            _env = env;
            this._tag = tag;
        }
        public void Add(LibraryCountry gen)
        {
            double val;
            // When the key is absent, TryGetValue leaves val at 0, so the first Add starts from
            // zero.
            _values.TryGetValue(gen, out val);

            double weight;
            if (!_env.CountryIdf.TryGetValue(gen, out weight))
            {
                weight = 1.0;
            }
            // For example, an idf of 2.0 with a norm of 3.0 adds 6.0 to both the entry and the
            // total.
            weight *= _env.CountryIdfNorm;

            _values[gen] = val + weight;

            _totalweight += weight;
        }

        public void Flush(Accumulator acc, double weight, bool scoreonly = false)
        {
            foreach(var value in _values)
            {
                var key = value.Key.Name;
                // Values are normalised by the total, so the flushed entries sum to the passed
                // weight. For example, weights 3 and 1 with weight 0.2 give 0.15 and 0.05. If
                // nothing was added, the loop does not run.
                var ratio = weight * value.Value / _totalweight;
                // KEY compares its parts by value, so the same tag and name from separate calls
                // reach the same term.
                acc.Acc(_env.KEY(this._tag, key), ratio, scoreonly);
            }
        }

        /// <summary>
        /// Without this, the next item's values would be added to the previous item's entries and
        /// total.
        /// </summary>
        public void Clear()
        {
            _values.Clear();
            _totalweight = 0;
        }
    }

    /// <summary>
    /// Same scheme as CountryBuilder, applied to places.
    /// </summary>
    class PlaceBuilder
    {
        private readonly BuilderEnv _env;
        private readonly System.Collections.Generic.Dictionary<LibraryPlace, double> _values = new System.Collections.Generic.Dictionary<LibraryPlace, double>();
        private double _totalweight;
        private string _tag;
        /// <summary>
        /// The same class serves performer and composer places, which only the tag tells apart.
        /// </summary>
        public PlaceBuilder(BuilderEnv env, string tag)
        {
            _env = env;
            this._tag = tag;
        }
        public void Add(LibraryPlace gen)
        {
            double val;
            _values.TryGetValue(gen, out val);

            double weight;
            if (!_env.PlaceIdf.TryGetValue(gen, out weight))
            {
                weight = 1.0;
            }
            weight *= _env.PlaceIdfNorm;

            _values[gen] = val + weight;

            _totalweight += weight;
        }

        public void Flush(Accumulator acc, double weight, bool scoreonly = false)
        {
            foreach(var value in _values)
            {
	            var key = value.Key.Name;
                var ratio = weight * value.Value / _totalweight;
                acc.Acc(_env.KEY(this._tag, key), ratio, scoreonly);
            }
        }

        public void Clear()
        {
            _values.Clear();
            _totalweight = 0;
        }
    }

    /// <summary>
    /// Same scheme again, for labels, under the fixed tag "label".
    /// </summary>
    class LabelBuilder
    {
        private readonly BuilderEnv _env;
        private readonly System.Collections.Generic.Dictionary<LibraryLabel, double> _values = new System.Collections.Generic.Dictionary<LibraryLabel, double>();
        private double _totalweight;
        public LabelBuilder(BuilderEnv env)
        {
            _env = env;
        }
        public void Add(LibraryLabel gen)
        {
            double val;
            _values.TryGetValue(gen, out val);

            double weight;
            if(!_env.LabelIdf.TryGetValue(gen, out weight))
            {
                weight = 1.0;
            }
            weight *= _env.LabelIdfNorm;

            _values[gen] = val + weight;

            _totalweight += weight;
        }

        public void Flush(Accumulator acc, double weight, bool scoreonly = false)
        {
            foreach (var value in _values)
            {
                var key = value.Key.Name;
                var ratio = weight * value.Value / _totalweight;
                // With the fixed tag, the key's text form is label:name.
                acc.Acc(_env.KEY("label", key), ratio, scoreonly);
            }
        }

        public void Clear()
        {
            _values.Clear();
            _totalweight = 0;
        }
    }
}
