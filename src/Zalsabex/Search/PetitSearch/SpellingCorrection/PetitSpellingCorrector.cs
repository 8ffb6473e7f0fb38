using System.Diagnostics;
using System.Threading.Channels;
using PetitSearch;

namespace Zalsabex.Search.PetitSearch.SpellingCorrection
{
    [DebuggerDisplay("PetitSpellingCorrector: {debuggerType}")]
    public class PetitSpellingCorrector
    {
        private const int MaxSuggestions = 5;
        private const int MaxEditsBesideCloseMatch = 1;
        /// <summary>
        /// Damping applied to candidates more than one edit away, and only when the unchanged query
        /// or a candidate within one edit is available.
        /// </summary>
        private const double DistantCorrectionFactor = 0.1;
        /// <summary>
        /// Dictionary-side edit limit. GetMaxErrorTolerance never asks a lookup for more than this.
        /// </summary>
        private const int MaxEditDistancePerWord = 2;
        private readonly string debuggerType;
        const int PrefixLen = 7;
        private readonly object symSpellWriteLock = new object();
        private readonly int countThreshold;
        private SymSpell symSpell;
        /// <summary>
        /// Sentence-start marker. Feeding pairs each batch's first word with it, and scoring
        /// conditions each first word on it, so both sides must use this same string.
        /// </summary>
        private readonly string startToken = string.Intern("<s>");
        /// <summary>
        /// These tokens skip lookup and always keep their own spelling at distance 0.
        /// </summary>
        private readonly HashSet<string> fixedTokens = new() { "the", "i" };

        internal int SuggestSentencesCaughtCount;

        // v2.73: counts how many bulk seeds actually rebuilt the tree.
        // Test-only.
        private int _bulkSeedRebuildCount;

        /// <summary>While true, <see cref="SuggestSentences"/> returns the
        /// original query unchanged. Starts false — a fresh corrector is
        /// treated as idle.</summary>
        internal bool IsFeeding { get; private set; }

        /// <summary>Test-only. Increments each time <see cref="BulkSeedSnapshot"/>
        /// (or its <see cref="BulkSeedUnigrams"/> alias) committed a NEW
        /// SymSpell object — i.e. the seed state differed from the live state.
        /// Skipped seeds (matching state) don't bump this counter and don't
        /// allocate.</summary>
        internal int BulkSeedRebuildCount => Volatile.Read(ref _bulkSeedRebuildCount);

        public PetitSpellingCorrector(string debuggerType)
            : this(debuggerType, countThreshold: 0)
        {
        }

        internal PetitSpellingCorrector(string debuggerType, int countThreshold)
        {
            this.debuggerType = debuggerType;
            this.countThreshold = countThreshold;
            this.symSpell = MakeFreshSymSpell();
        }

        private SymSpell MakeFreshSymSpell()
        {
            var s = new SymSpell(initialCapacity: 10000,
                maxDictionaryEditDistance: MaxEditDistancePerWord,
                prefixLength: PrefixLen,
                countThreshold: countThreshold,
                compactLevel: 5);
            // SymSpell throws on bigram dictionary entries when the unigram
            // dictionary is completely empty, so plant a throwaway entry.
            s.CreateDictionaryEntry("dummy", 1L);
            s.CreateBigramDictionaryEntry("dummy", "foo");
            return s;
        }

        /// <summary>v2.73: wholesale snapshot — caller materializes a unigram
        /// snapshot (count &gt; 0 only) and we publish a new SymSpell tree
        /// from it. Delegates to <see cref="BulkSeedSnapshot"/> with no
        /// bigrams.</summary>
        public bool BulkSeedUnigrams(IEnumerable<KeyValuePair<string, long>> termsWithCounts)
            => BulkSeedSnapshot(termsWithCounts, bigramsWithCounts: null);


        /// <summary>v2.74: full-fidelity snapshot seed — caller materializes a
        /// unigram AND a bigram snapshot (both count &gt; 0 only) and we
        /// publish a new SymSpell tree built fresh from them.
        ///
        /// Returns true if a new tree was committed. Returns false if both
        /// seed dictionaries match the live state exactly.
        ///
        /// Either/both seed args may be empty. `bigramsWithCounts` may be
        /// null; it is then treated as an empty bigram seed.
        /// </summary>
        public bool BulkSeedSnapshot(IEnumerable<KeyValuePair<string, long>> termsWithCounts,
                                     IEnumerable<KeyValuePair<(string, string), long>>? bigramsWithCounts)
        {
            var unigrams = MaterializeUnigrams(termsWithCounts);
            var bigrams = MaterializeBigrams(bigramsWithCounts);

            // Matching-state skip: short-circuit BEFORE allocating the
            // replacement. The comparisons iterate Dictionary vs Dictionary
            // with a per-entry value compare.
            SymSpell currentSymSpell = Volatile.Read(ref symSpell);
            if (currentSymSpell.MatchesUnigrams(unigrams)
                && currentSymSpell.MatchesBigrams(bigrams))
            {
                return false; // nothing to do; keep the live tree
            }

            // Build a fresh tree from the snapshot without touching the
            // live one (same constructor guard as MakeFreshSymSpell).
            var seed = MakeFreshSymSpell();

            // Unigrams FIRST via the staged-batch path: root-char buckets
            // are built once across the whole snapshot, not once per row.
            var stage = new SymSpell.SuggestionStage(Math.Max(1, unigrams.Count));
            foreach (var kvp in unigrams)
                seed.CreateDictionaryEntry(string.Intern(kvp.Key), kvp.Value, stage);
            // Commit before adding any bigram, so bigram entries find the unigram dictionary
            // already filled.
            seed.CommitStaged(stage);

            // Bigrams AFTER the unigrams.
            foreach (var kvp in bigrams)
                seed.CreateBigramDictionaryEntry(
                    string.Intern(kvp.Key.Item1),
                    string.Intern(kvp.Key.Item2),
                    kvp.Value);

            // Release over-allocated dictionary bucket capacity.
            seed.TrimExcessIfNeeded();

            // Atomic publish under the same lock every word-write path
            // holds. A concurrent ConsumeWords writer either finished
            // its write batch before we grabbed the lock, or will write
            // into the new tree after we release — no torn read.
            lock (symSpellWriteLock)
            {
                // Pairs with the lock-free Volatile.Read calls, so a reader sees either the old
                // tree or the fully built new one.
                Volatile.Write(ref symSpell, seed);
            }
            Interlocked.Increment(ref _bulkSeedRebuildCount);
            return true;
        }

        /// <summary>Materialise the seed-args (IEnumerable&lt;KVP&gt;) into a
        /// dedicated dict, dropping entries with count &lt;= 0 or empty
        /// terms. Centralised so the matching-state compare and the fresh-
        /// tree population both see the same filtered view.</summary>
        private static Dictionary<string, long> MaterializeUnigrams(
            IEnumerable<KeyValuePair<string, long>>? source)
        {
            var d = new Dictionary<string, long>();
            if (source == null) return d;
            foreach (var kvp in source)
            {
                // A key that appears twice keeps its last count.
                if (string.IsNullOrEmpty(kvp.Key)) continue;
                if (kvp.Value <= 0L) continue;
                d[kvp.Key] = kvp.Value;
            }
            return d;
        }

        /// <summary>Materialise the bigram seed args. Drops entries with
        /// either tuple element null/empty or count &lt;= 0; null source →
        /// empty dict.</summary>
        private static Dictionary<(string, string), long> MaterializeBigrams(
            IEnumerable<KeyValuePair<(string, string), long>>? source)
        {
            var d = new Dictionary<(string, string), long>();
            if (source == null) return d;
            foreach (var kvp in source)
            {
                if (string.IsNullOrEmpty(kvp.Key.Item1)) continue;
                if (string.IsNullOrEmpty(kvp.Key.Item2)) continue;
                if (kvp.Value <= 0L) continue;
                // Word order inside a pair matters: (a, b) and (b, a) are separate keys. A
                // repeated pair keeps its last count.
                d[kvp.Key] = kvp.Value;
            }
            return d;
        }

        /// <summary>
        /// Consume words from a channel and update the SymSpell dictionary
        /// </summary>
        public async Task ConsumeWords(ChannelReader<string[]> feedingQueueReader, CancellationToken cancellationToken)
        {
            await Task.Run(async () =>
            {
                // The loop ends normally once the writer completes and the queue is drained.
                // Cancellation throws out of the loop instead and skips the trim below.
                while (await feedingQueueReader.WaitToReadAsync(cancellationToken))
                {
                    // One lock span covers every batch queued right now. A seed publish can swap
                    // the tree only between bursts, never in the middle of a batch.
                    lock (this.symSpellWriteLock)
                    {
                        while (feedingQueueReader.TryRead(out var tokens))
                        {
                            // The first token pairs with the start marker; each later token pairs
                            // with the one before it.
                            int index = 0;
                            foreach (var token in tokens)
                            {
                                // Intern canonical terms — shared with the corpus analyser (Intern is idempotent).
                                string t = string.Intern(token);
                                symSpell.CreateDictionaryEntry(t, 1);
                                if (index == 0)
                                    symSpell.CreateBigramDictionaryEntry(this.startToken, tokens[0]);
                                else
                                    symSpell.CreateBigramDictionaryEntry(tokens[index - 1], tokens[index]);
                                index++;
                            }
                        }
                    }
                }
                // Drain one-time capacity over-allocation once this writer
                // finishes its live-word burst.
                lock (this.symSpellWriteLock)
                {
                    // The field is read under the lock, so the trim hits whichever tree is live
                    // after any seed publish.
                    this.symSpell.TrimExcessIfNeeded();
                }
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Feed words to the SymSpell dictionary
        /// </summary>
        public void FeedWords(ChannelWriter<string[]> feedingQueueWriter, params string[] tokens)
        {
            // Null and empty batches are never queued, so the consumer never sees a zero-length
            // array.
            if (tokens == null || tokens.Length == 0)
                return;

            // If the channel refuses the write (a full bounded channel or a completed writer),
            // TryWrite returns false and this batch is not learned.
            feedingQueueWriter.TryWrite(tokens);
        }

        /// <summary>
        /// Get sentence suggestions - corrections to the input query
        /// </summary>
        public List<QueryScore> SuggestSentences(string sentence)
        {
            try
            {
                // Handled by the catch below: the caller gets the original query and the caught
                // counter goes up.
                if (this.IsFeeding)
                    throw new Exception("Cannot suggest sentences while feeding words.");

                PerformanceTrace trace = PerformanceTrace.Start();
                trace.Start("FindingSentences");

                if (sentence.Length < 3 || CjkUtils.HasCjkChars(sentence))
                    return new List<QueryScore> { new QueryScore { Query = sentence, Score = 1 } };

                // Read the tree once, so a single query is looked up and scored against one tree
                // even if a seed publish happens meanwhile.
                var symSpell = Volatile.Read(ref this.symSpell);
                var analyser = new global::PetitSearch.Analysis.DefaultAnalyser();
                var tokens = analyser.Analyze(sentence).Select(x => x.TransformedToken).ToList();

                var sentenceChoice = this.GetSimpleLookupSentences(symSpell, tokens.ToArray(), out bool hasOriginalSentence);
                // True when every token came back as itself, or when some candidate is at most one
                // edit away. Only then are candidates further away damped.
                var hasCorrectedAnything = hasOriginalSentence || sentenceChoice.Any(x => x.TotalDistance > 0 && x.TotalDistance <= 1);

                trace.Finish("FindingSentences");
                trace.Start("ScoreSentences");
                var spellingSuggestions = this.ScoreSpellingSuggestions(symSpell, sentenceChoice);
                // The sum includes the distance-0 candidates, so a correction's score is its share
                // of the whole candidate mass.
                var sumSpellingSuggestionsScore = spellingSuggestions.Sum(x => x.Score);
                ICollection<QueryScore> queryScores = new List<QueryScore>();

                foreach (var spellingSuggestion in spellingSuggestions)
                {
                    int distance = spellingSuggestion.Sentence.TotalDistance;
                    var queryScore = new QueryScore
                    {
                        Query = spellingSuggestion.Sentence.ToString(),
                        Score = distance == 0 ? 1 : spellingSuggestion.Score / sumSpellingSuggestionsScore * (hasCorrectedAnything && distance > 1 ? DistantCorrectionFactor : 1),
                        Distance = distance
                    };
                    queryScores.Add(queryScore);
                }
                trace.Finish("ScoreSentences");

                // Distance sorts first, so a distance-0 candidate leads whatever its score.
                return queryScores.OrderBy(x => x.Distance).ThenByDescending(x => x.Score).Take(MaxSuggestions).ToList();
            }
            catch (Exception)
            {
                // Any failure, a null sentence included, falls back to the query as given with
                // score 1.
                Interlocked.Increment(ref SuggestSentencesCaughtCount);
                return new List<QueryScore>() { new QueryScore { Query = sentence, Score = 1 } };
            }
        }

        /// <summary>
        /// Get sentence choices using simple lookup
        /// </summary>
        private List<Sentence> GetSimpleLookupSentences(SymSpell symSpell, string[] tokens, out bool hasOriginalSentence)
        {
            var sentenceChoices = new List<Sentence>();
            // Caps each token's candidates so the cross product stays near 2000 sentences. For 1
            // token the cap is 2000; for 2 it is 44 (44² = 1936); for 3 it is 12 (12³ = 1728).
            var maxSuggestionsPerWord = (int)Math.Pow(2_000, 1.0 / tokens.Length);
            var numFixedTokens = 0;
            hasOriginalSentence = true;

            foreach (var token in tokens)
            {
                bool isFixedToken = this.fixedTokens.Contains(token);
                numFixedTokens = isFixedToken ? numFixedTokens + 1 : numFixedTokens;

                var maxErrorTolerance = GetMaxErrorTolerance(token);
                var suggestToken = isFixedToken
                    ? new HashSet<SuggestToken>() { new(token, distance: 0) }
                    : symSpell.Lookup(token, SymSpell.Verbosity.All, maxErrorTolerance)
                        .Take(maxSuggestionsPerWord)
                        .Select(x => new SuggestToken(x.term, x.distance)).ToHashSet();

                // SuggestToken equality ignores distance, so this only checks that the token's own
                // spelling came back. Fixed tokens always pass.
                hasOriginalSentence = hasOriginalSentence && suggestToken.Contains(new SuggestToken(token, 0));

                // A token with no candidates is kept as typed, so the cross product never
                // collapses to zero sentences.
                if (suggestToken.Count == 0)
                    suggestToken.Add(new SuggestToken(token, distance: 0));

                if (sentenceChoices.Count == 0)
                {
                    foreach (var guess in suggestToken)
                    {
                        var list = new List<Sentence> { new Sentence(guess) };
                        sentenceChoices.AddRange(list);
                    }
                }
                else
                {
                    var newSentenceChoices = new List<Sentence>();
                    foreach (var guess in suggestToken)
                    {
                        foreach (var original in sentenceChoices)
                        {
                            // The word list is copied here, so extending this child leaves the
                            // parent intact for the next guess.
                            var newSentenceChoice = new Sentence(original);
                            newSentenceChoice.AddToken(guess);
                            newSentenceChoices.Add(newSentenceChoice);
                        }
                    }
                    sentenceChoices = newSentenceChoices;
                }
            }

            // Keeps the query as typed, at distance 0, when some token lacked an exact match.
            if (!hasOriginalSentence)
                sentenceChoices.Add(new Sentence(tokens.ToList()));

            // Distinct compares word-sequence hashes. This drops the appended original when a
            // token kept as typed already produced it.
            return sentenceChoices.Distinct().ToList();
        }

        /// <summary>
        /// Per-token SymSpell lookup tolerance, by query-token length (word length, not the
        /// user's whole query). Short tokens are the ones where a single-char edit is a large
        /// share of the word and real words routinely sit within a small edit distance of one another.
        /// 1-2 chars → 0: never spell-correct very short tokens.
        /// 3-5      → 1.
        /// 6-7      → 2.
        /// 8+       → length / 4, capped at the maximum per-word edit distance.
        /// <para>
        /// internal (v2.73) for tests; no external caller.
        /// </para>
        /// </summary>
        internal static int GetMaxErrorTolerance(string userQuery)
        {
            // Length 0 falls to the default arm: min(2, 0) = 0. Every length of 8 or more gives 2,
            // e.g. 9 → min(2, 2) = 2 and 20 → min(2, 5) = 2.
            return userQuery.Length switch
            {
                1 => 0,
                2 => 0,
                3 => 1,
                4 => 1,
                5 => 1,
                6 => 2,
                7 => 2,
                _ => Math.Min(MaxEditDistancePerWord, userQuery.Length / 4),
            };
        }

        /// <summary>
        /// Score spelling suggestions based on probability
        /// </summary>
        private List<SpellingSuggestion> ScoreSpellingSuggestions(SymSpell symSpell, List<Sentence> sentences)
        {
            var suggestions = new List<SpellingSuggestion>();

            foreach (var words in sentences)
            {
                var prob = this.CalculateSentenceProbability(symSpell, words);
                suggestions.Add(new SpellingSuggestion { Sentence = words, Score = prob, Distance = words.TotalDistance });
            }

            return suggestions.ToList();
        }

        /// <summary>
        /// Calculate the probability of a sentence using bigram probability
        /// </summary>
        private double CalculateSentenceProbability(SymSpell symSpell, Sentence words)
        {
            double logProb = 0.0;
            for (int i = 0; i < words.Count; i++)
            {
                double bigramProb = i == 0
                        ? BigramProbabilityKSmoothing(symSpell, this.startToken, words[i].Word)
                        : BigramProbabilityKSmoothing(symSpell, words[i - 1].Word, words[i].Word);
                logProb += Math.Log(bigramProb);
            }
            // This equals the product of the pair probabilities. Each factor is above zero, so Log
            // never sees 0.
            return Math.Exp(logProb);
        }

        /// <summary>
        /// Calculate the bigram probability of a pair of words using Laplace smoothing
        /// </summary>
        private static double BigramProbabilityKSmoothing(SymSpell symSpell, string word1, string word2)
        {
            var countW1 = symSpell.words.GetValueOrDefault(word1, 0);
            var countW1W2 = symSpell.GetBigramCount(word1, word2);
            var vocabularyCount = symSpell.words.Count;

            // Laplace smoothing
            var k = 1;

            // Add-one smoothing: an unseen pair still gets 1 / (count(w1) + V). Example: count(w1)
            // = 3, pair count 1, V = 100 gives 2 / 103 ≈ 0.0194.
            var probWord2GivenWord1Smoothed = (countW1W2 + k) / (double)(countW1 + vocabularyCount * k);
            return probWord2GivenWord1Smoothed;
        }
    }
}
