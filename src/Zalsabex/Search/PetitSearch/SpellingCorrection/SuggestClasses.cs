/*
 * Holds spelling-correction candidates: a token is a word with its edit distance, and a sentence
 * is an ordered list of tokens with a hash kept up to date as tokens are added. Equality for both
 * types looks only at the words and ignores distances. SpellingSuggestion pairs a sentence with
 * its score and distance.
 */
namespace Zalsabex.Search.PetitSearch.SpellingCorrection
{
    internal struct SuggestToken : IEquatable<SuggestToken>
    {
        public SuggestToken(string word, int distance)
        {
            this.Word = word;
            this.Distance = distance;
        }

        internal string Word { get; }
        internal int Distance { get; }
        
        /// <summary>
        /// Distance is ignored here, so a HashSet keeps one entry per word, and a probe built with
        /// distance 0 matches that word at any distance.
        /// </summary>
        public bool Equals(SuggestToken other)
        {
            return Word == other.Word;
        }

        public override bool Equals(object obj)
        {
            if (obj is SuggestToken token)
            {
                return Equals(token);
            }
            return false;
        }

        public override int GetHashCode()
        {
            if (this.Word == null)
                return 0;

            return this.Word.GetHashCode();
        }
    }

    internal class Sentence
    {
        internal List<SuggestToken> Words { get; }

        /// <summary>
        /// Must always equal ComputeHash over Words; AddToken keeps it in step, but adding to Words
        /// directly would leave it stale.
        /// </summary>
        private int hash { get; set; }

        public Sentence(SuggestToken token)
        {
            this.Words = new List<SuggestToken> { token };
            hash = ComputeHash(this.Words);
        }

        public Sentence(List<SuggestToken>? tokens)
        {
            // Copies the list, so adding tokens to this sentence leaves the caller's list
            // unchanged.
            this.Words = tokens != null ? new List<SuggestToken>(tokens) : new List<SuggestToken>();
            hash = ComputeHash(this.Words);
        }



        public Sentence(List<string> tokens) : this(tokens.Select(t => new SuggestToken(t, 0)).ToList()) { }

        public SuggestToken this[int index] => this.Words[index];

        public int Count => this.Words.Count;

        public int TotalDistance => this.Words.Sum(token => token.Distance);

        public override bool Equals(object? obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            Sentence other = (Sentence)obj;
            // Two sentences count as equal when their hashes match, so distances never affect
            // equality.
            return hash == other.hash;
        }

        public void AddToken(SuggestToken token)
        {
            this.Words.Add(token);

            this.hash = AddWordToHash(this.hash, token);
        }

        private static int ComputeHash(List<SuggestToken> list)
        {
            int hash = 17;
            foreach (SuggestToken s in list)
            {
                hash = AddWordToHash(hash, s);
            }
            return hash;
        }

        private static int AddWordToHash(int hash, SuggestToken token)
        {
            // The hash depends on word order: for words a then b it is (17*31 + hash(a))*31 +
            // hash(b).
            const int multiplier = 31;
            return hash * multiplier + (token.Word?.GetHashCode() ?? 0);
        }


        /// <summary>
        /// Hands back the live Words list, not a copy.
        /// </summary>
        public static implicit operator List<SuggestToken>(Sentence sentence) => sentence.Words;

        public static implicit operator Sentence(List<SuggestToken>? tokens) => new(tokens);

        public override int GetHashCode() => hash;

        public override string ToString() => String.Join(" ", this.Words.Select(token => token.Word));
    }

    internal struct SpellingSuggestion
    {
        public Sentence Sentence { get; set; }

        public double Score { get; set; }
        
        public int Distance { get; set; }
    }
}
