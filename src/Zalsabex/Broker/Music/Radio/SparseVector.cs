/*
 * Stores a sparse weighted vector keyed by arbitrary objects and scores two such vectors by cosine
 * similarity. Acc adds to a term and Set replaces it. Both keep the count of non-zero terms and
 * the sum of squared values up to date, so a vector's length costs one square root at scoring
 * time. Each term carries flags, fixed when it is created, that mark it score-only or required in
 * the seed, and ScoreAgainstSeed uses them to shape the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music.Radio
{
    class SparseVector
    {
        private readonly Dictionary<object, Term> _vec = new Dictionary<object, Term>();

        /// <summary>
        /// The flags come from whichever call creates the term; later calls with other flags leave
        /// them unchanged.
        /// </summary>
        public class Term
        {
            public double Value;
            public bool IsScoreOnly;
            public bool RequireInSeed;
        }

        /// <summary>
        /// Counts terms whose value is non-zero; a term that returns to zero stays in the
        /// dictionary but is not counted.
        /// </summary>
        public int NonZeroTermCount { get; private set; }
        public int RequireInSeedTermCount { get; private set; }

        double _sum_of_squares;

        public IDictionary<object,Term> Terms
        {
            get
            {
                return _vec;
            }
        }

        public void Acc(object k, double value, bool scoreonly = false, bool requireinseed = false)
        {
            
            Term term;
            if(!_vec.TryGetValue(k, out term))
            {
                _vec[k] = term = new Term() { IsScoreOnly = scoreonly, RequireInSeed = requireinseed };
                if(requireinseed) { RequireInSeedTermCount++; }
            }
            var value_old = term.Value;
            value =term.Value + value;

            if (value_old == value) { return; } // nop

            term.Value = value;

            // Example: adding 1 and then -1 to a new key returns it to 0, which drops the count
            // back and removes its 1.0 from the sum of squares.
            if(value_old != 0 && value == 0) { NonZeroTermCount--; }
            if (value_old == 0 && value != 0) { NonZeroTermCount++; } 


            if (value_old != 0) { _sum_of_squares -= value_old * value_old; }
            if (value != 0) { _sum_of_squares += value * value; }
        }

        public void Set(object k, double value, bool scoreonly = false, bool requireinseed = false)
        {
            Term term;
            if(!_vec.TryGetValue(k, out term))
            {
                _vec[k] = term = new Term() { IsScoreOnly = scoreonly, RequireInSeed = requireinseed };
                if(requireinseed) { RequireInSeedTermCount++; }
            }


            var value_old = term.Value;
            if (value_old == value) { return; } // nop

            term.Value = value;

            if(value_old != 0 && value == 0) { NonZeroTermCount--; }
            if (value_old == 0 && value != 0) { NonZeroTermCount++; } 

            if (value_old != 0) { _sum_of_squares -= value_old * value_old; }
            if (value != 0) { _sum_of_squares += value * value; }
        }

        public void Clear()
        {
            _vec.Clear();
            NonZeroTermCount = 0;
            _sum_of_squares = 0;
        }

        private double SqrtSumSquares()
        {
            return Math.Sqrt(_sum_of_squares);
        }

        /// <summary>
        ///  This does a cosine similarity computation, and should be reasonabley fast.
        /// </summary>
        /// <param name="seed"></param>
        public double ScoreAgainstSeed(SparseVector seed)
        {
            // This order is done on purpose, so that "Add a component" does the right
            // thing about magnitudes.
            SparseVector largest = seed.NonZeroTermCount < this.NonZeroTermCount ? seed : this;
            SparseVector smallest = seed.NonZeroTermCount < this.NonZeroTermCount ? this : seed;

            double SUM_score_part = 0;
            double SUM_normal_part = 0;
            // The loop walks the vector with fewer non-zero terms (this one on a tie) and looks
            // each key up in the other, so its cost follows the smaller vector.
            foreach(var term in largest._vec) 
            {
                var l = term.Value;
                Term s;
                // NaN values on either side are skipped, so a single such term cannot turn the
                // whole score into NaN.
                if(smallest._vec.TryGetValue(term.Key, out s) && !double.IsNaN(l.Value) && !double.IsNaN(s.Value))
                {
                    // A match counts as score-only if either side marks it so.
                    if(s.IsScoreOnly || l.IsScoreOnly)
                    {
                        SUM_score_part += s.Value * l.Value;
                    }
                    else
                    {
                        SUM_normal_part += s.Value * l.Value;
                    }
                }
            }

            // If this vector has a require-in-seed term that is missing from the seed, the score
            // is zero; only presence is checked, not the value.
            if(this.RequireInSeedTermCount > 0) {
                foreach(var term in _vec)
                {
                    Term s;
                    if(term.Value.RequireInSeed)
                    {
                        if(!seed._vec.TryGetValue(term.Key, out s))
                        {
                            return 0.0;
                        }
                    }
                }
            }

            // If the "normal part" is zero, then the vectors can only intersect in
            // the score part, which means that all items with a match would have a
            // score of zero. We can exit early here.
            if(SUM_normal_part == 0)
            {
                return 0.0;
            }

            // Example: this {a:1, b:1} and seed {a:2} give 2 / (1.414 x 2), about 0.71. Score-only
            // matches add to the numerator here, while every term, matched or not, counts in the
            // lengths.
            var result = (SUM_score_part + SUM_normal_part) / (largest.SqrtSumSquares() * smallest.SqrtSumSquares());

            return result;

        }
    }
}
