/*
 * Wraps one SparseVector so that builders can add or set weighted terms on it, and so that the
 * result can be scored against a criteria vector by cosine similarity. Clear empties it for reuse.
 */
namespace Zalsabex.Broker.Music.Radio
{
    class Accumulator
    {
        private readonly BuilderEnv _env;
        private readonly SparseVector _vec = new SparseVector();

        public Accumulator(BuilderEnv env)
        {
            _env = env;
        }

        /// <summary>
        /// Passes the criteria vector to ScoreAgainstSeed as the seed, so any require-in-seed term
        /// held here must also appear in it.
        /// </summary>
        public double Score(SparseVector criteria_vec)
        {
            // NOTE: This is called many many times, this method is super sensitive to performance changes
            return _vec.ScoreAgainstSeed(criteria_vec);
        }

        public void Acc(object k, double weight, bool scoreonly = false, bool requireinseed = false)
        {
            _vec.Acc(k, weight, scoreonly, requireinseed);
        }

        public void Set(object k, double weight, bool scoreonly = false, bool requireinseed = false)
        {
            _vec.Set(k, weight, scoreonly, requireinseed);
        }

        public SparseVector SparseVector { get { return _vec; } }


        public void Clear()
        {
            _vec.Clear();
        }

    }
}
