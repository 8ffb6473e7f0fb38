/*
 * Turns the genres seen on items into weighted genre terms on an Accumulator. Both builders weight
 * a genre by its idf from BuilderEnv (1.0 when it is unknown), times the idf norm, times a factor
 * for its level, and by a quarter again for broad genres. GenreBuilder sums these weights per
 * genre and on Flush writes each genre's share of the total, after pulling in missing parent
 * genres. TimeStratifiedGenreBuilder keeps one TimeBuilder per genre instead, so each genre is
 * written as a smoothed spread of years. Callers add values, Flush, then Clear before the next
 * item.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex;

namespace Zalsabex.Broker.Music.Radio
{
    class TimeStratifiedGenreBuilder
    {
        private readonly BuilderEnv _env;

        public string Tag { get; set; }

        /// <summary>
        /// One year histogram per genre, created on first use; its TimeBuilder keys combine this
        /// builder's Tag, the genre's SortKey and the year.
        /// </summary>
        private Dictionary<LibraryGenre, TimeBuilder> _values = new Dictionary<LibraryGenre, TimeBuilder>();

        public TimeStratifiedGenreBuilder(BuilderEnv env, string tag)
        {
            _env = env;
            this.Tag = tag;
        }

        public void Clear()
        {
            _values.Clear();
        }

        public void Add(LibraryGenre gen, NullDateValue d)
        {
            // A missing date adds nothing and creates no entry, so a genre seen only without dates
            // is not flushed.
            if (!d.HasValue) { return; }
            TimeBuilder tb;
            if (!_values.TryGetValue(gen, out tb))
            {
                _values[gen] = tb = AllocTimeBuilder(this.Tag, gen.SortKey);
            }
            tb.Add(d);
        }

        public void Add(LibraryGenre gen, NullDateValue min, NullDateValue max)
        {
            // Only one end needs a value; TimeBuilder fills the missing end from the other.
            if (!min.HasValue && !max.HasValue) { return; }
            TimeBuilder tb;
            if (!_values.TryGetValue(gen, out tb))
            {
                _values[gen] = tb = AllocTimeBuilder(this.Tag, gen.SortKey);
            }
            tb.Add(min, max);
        }

        private TimeBuilder AllocTimeBuilder(string tag, string tag2) {
            return new TimeBuilder(_env, tag, tag2);
        }

        public void Flush(Accumulator acc, double weight_per, bool scoreonly = false)
        {
            foreach(var value in _values)
            {
                var g = value.Key;
                double weight;

                if (!_env.GenreIdf.TryGetValue(g, out weight))
                {
                    weight = 1.0;
                }
                weight *= _env.GenreIdfNorm;

                // Levels above 2 all use the level-3 factor.
                if (g.Level == 0)
                {
                    weight *= _env.GenreWeightLevel0;
                }
                else if (g.Level == 1)
                {
                    weight *= _env.GenreWeightLevel1;
                }
                else if (g.Level == 2)
                {
                    weight *= _env.GenreWeightLevel2;
                }
                else
                {
                    weight *= _env.GenreWeightLevel3;
                }

                if (_env.GenreRules.IsBroad(g))
                {
                    weight *= 0.25;
                }


                // The genre weight scales the whole histogram, because TimeBuilder normalizes each
                // histogram's outputs to sum to one before applying this factor.
                value.Value.Flush(acc, weight*weight_per, scoreonly);
            }
        }
    }

    class GenreBuilder
    {
        private readonly BuilderEnv _env;
        private readonly System.Collections.Generic.Dictionary<LibraryGenre, double> _values = new System.Collections.Generic.Dictionary<LibraryGenre, double>();
        /// <summary>
        /// Sum of every weight added, including parents pulled in on Flush; Flush divides by it so
        /// the written genre values sum to the flush weight.
        /// </summary>
        private double _total_weight;
        public GenreBuilder(BuilderEnv env)
        {
            _env = env;
        }
        public void Add(LibraryGenre gen)
        {
            double val;
            // A genre not yet present leaves val at 0, so repeated adds of the same genre
            // accumulate.
            _values.TryGetValue(gen, out val);

            double weight;
            if (!_env.GenreIdf.TryGetValue(gen, out weight))
            {
                weight = 1.0;
            }
            weight *= _env.GenreIdfNorm;

            if (gen.Level == 0)
            {
                weight *= _env.GenreWeightLevel0;
            }
            else if (gen.Level == 1)
            {
                weight *= _env.GenreWeightLevel1;
            }
            else if (gen.Level == 2)
            {
                weight *= _env.GenreWeightLevel2;
            }
            else
            {
                weight *= _env.GenreWeightLevel3;
            }

            if(_env.GenreRules.IsBroad(gen))
            {
                weight *= 0.25;
            }

            _values[gen] = val + weight;

            _total_weight += weight;
        }

        public void Flush(Accumulator acc, double weight, bool scoreonly = false, bool requireinseed = false)
        {
            // Pull in parent genres if they don't already exist as children. Even if we don't ask for an item,
            // it should count against this one, so do that by adding them as children if we actually care
            foreach(var g in _values.Keys.ToList())
            {
                // Keys are copied with ToList because Add changes the dictionary. The walk goes on
                // past ancestors that are already present, so every ancestor up the chain ends up
                // added, and only once.
                for (var p = g.Parent; p != null; p = p.Parent) {
                    if(!_values.ContainsKey(p))
                    {
                        this.Add(p);
                    }
                }
            }

            foreach(var value in _values)
            {
                var key = value.Key.Name;
                // Example: flush weight 2.0 and a genre holding 0.3 of a total of 1.2 write 0.5.
                // An empty builder runs no iteration, so the division by a zero total is never
                // reached.
                var ratio = weight * value.Value / _total_weight;
                acc.Acc(_env.KEY("genre", key), ratio, scoreonly, requireinseed);
            }
        }

        public void Clear()
        {
            _values.Clear();
            _total_weight = 0;
        }
    }
}
