/*
 * Ternary search tree that maps tokens to per-document postings. Each node holds one character;
 * Left and Right lead to smaller and larger characters at the same position, and Center leads to
 * the next character. Add walks or creates nodes one character at a time and stores the posting,
 * keyed by document hash id, on the node of the token's last character. Search follows the same
 * path, yields the exact match first and, when partial matching applies, every longer stored token
 * below it. CompactTree trims each node's posting dictionary.
 */
namespace PetitSearch
{

    class TernaryTree : ISearchTree, IPostingTarget
    {
        private readonly string name;
        /// <summary>
        /// Null until the first non-blank token is added, and Search yields nothing while it is
        /// null.
        /// </summary>
        private Node root;

        public TernaryTree(string name = "")
        {
            this.name = name;
        }

        /// <summary>
        /// Passing child slots by ref lets a null child be replaced with a new node in place.
        /// Example: adding "ab" to an empty tree creates root 'a' with Center 'b' and stores the
        /// posting on 'b'.
        /// </summary>
        private static void Add(string token, int pos, int documentHashId, ref Posting posting, ref Node node)
        {
            if (node is null)
            {
                node = new Node(token[pos]);
            }

            if (token[pos] < node.Value)
            {
                Add(token, pos, documentHashId, ref posting, ref node.Left);
            }
            else if (token[pos] > node.Value)
            {
                Add(token, pos, documentHashId, ref posting, ref node.Right);
            }
            else
            {
                if (pos + 1 == token.Length)
                {
                    node.AddPosting(documentHashId, ref posting);
                }
                else
                {
                    Add(token, pos + 1, documentHashId, ref posting, ref node.Center);
                }
            }
        }

        public void Add(string token, int documentHashId, ref Posting posting)
        {
            // Blank tokens are dropped, so token[pos] is never read on an empty string.
            if (string.IsNullOrWhiteSpace(token))
            {
                return;
            }

            Add(token, 0, documentHashId, ref posting, ref root);
        }

        void IPostingTarget.Add(string token, int documentHashId, byte[] positions)
        {
            var posting = new Posting(documentHashId, positions);
            Add(token, documentHashId, ref posting);
        }

        void IPostingTarget.Add(string token, int documentHashId, byte pos0, byte pos1, byte pos2, byte termFrequency)
        {
            var posting = new Posting(documentHashId, pos0, pos1, pos2, termFrequency);
            Add(token, documentHashId, ref posting);
        }

        /// <summary>
        /// prefixlen counts the characters matched before this node, so a node with postings
        /// reports prefixlen + 1. Only Center raises it, because Left and Right are alternatives at
        /// the same position. Example: query "ab" reaching stored "abcd" reports 4.
        /// </summary>
        private static IEnumerable<TrieResultItem> FindChildrenItems(int prefixlen, Node node)
        {
            if (node is null)
            {
                yield break;
            }

            if (node.PostingsByDocumentId is not null && node.PostingsByDocumentId.Count > 0)
            {
                yield return new TrieResultItem(prefixlen + 1, node.YieldPostings());
            }

            foreach (var result in FindChildrenItems(prefixlen, node.Left))
            {
                yield return result;
            }

            foreach (var result in FindChildrenItems(prefixlen + 1, node.Center))
            {
                yield return result;
            }

            foreach (var result in FindChildrenItems(prefixlen, node.Right))
            {
                yield return result;
            }
        }

        public IEnumerable<TrieResultItem> Search(string token, bool usePartialMatching = true)
        {
            // Unlike Add, empty input throws here, while whitespace-only tokens are searched as
            // given.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("Token should not be empty/null", nameof(token));
            }

            if (root is null)
            {
                yield break;
            }

            var pos = 0;
            var node = root;
            // Stays true only while every matched character is a digit; it decides whether prefix
            // expansion runs.
            bool isCompletelyNumeric = true;

            while (node is not null)
            {
                if (token[pos] < node.Value)
                {
                    node = node.Left;
                }
                else if (token[pos] > node.Value)
                {
                    node = node.Right;
                }
                else
                {
                    isCompletelyNumeric = isCompletelyNumeric && char.IsDigit(node.Value);

                    // The node of the query's last character holds the exact-match postings, which
                    // are flagged full and yielded before any prefix match.
                    if (++pos == token.Length)
                    {
                        if (node.PostingsByDocumentId is not null && node.PostingsByDocumentId.Count > 0)
                        {
                            yield return new TrieResultItem(pos, node.YieldPostings(), true);
                        }

                        // Expansion starts at Center, so only tokens longer than the query come
                        // back as prefix matches.
                        if (usePartialMatching && node.Center is not null)
                        {
                            // All-digit queries skip expansion unless the first character is CJK,
                            // so "12" returns only its exact hit. Fullwidth digits count as digits
                            // and fall in the 0xFF00–0xFFEF range, so they still expand.
                            if (!isCompletelyNumeric || CjkUtils.IsCjkChar(token[0]))
                            {
                                foreach (var result in FindChildrenItems(pos, node.Center))
                                {
                                    yield return result;
                                }
                            }
                        }

                        yield break;
                    }
                    else
                    {
                        node = node.Center;
                    }
                }

            }
        }

        public void CompactTree()
        {
            root?.CompactTree();
        }

        private class Node
        {
            internal static volatile int NodeCount = 0;
            internal Node Left;
            internal Node Center;
            internal Node Right;
            /// <summary>
            /// Null on nodes that end no stored token, which is why callers check it before reading
            /// postings.
            /// </summary>
            internal Dictionary<int, Posting> PostingsByDocumentId { get; set; }
            internal char Value { get; }

            internal Node(char ch)
            {
                Value = ch;
            }

            internal void AddPosting(int documentHashId, ref Posting posting)
            {
                if (PostingsByDocumentId is null)
                {
                    PostingsByDocumentId = [];
                }
                // Adding again for the same document replaces its posting rather than keeping
                // both.
                PostingsByDocumentId[documentHashId] = posting;
            }

            internal void CompactTree()
            {
                // Trims only when the dictionary is under 90% full, the same rule as
                // DictionaryUtils.TrimExcessIfNeeded.
                const double LOADFACTOR = 0.9;

                // trimming postings by docid
                if (PostingsByDocumentId is not null)
                {
                    if ((double)PostingsByDocumentId.Count / (double)PostingsByDocumentId.Capacity < LOADFACTOR)
                    {
                        PostingsByDocumentId.TrimExcess();
                    }
                }

                Left?.CompactTree();
                Center?.CompactTree();
                Right?.CompactTree();
            }

            /// <summary>
            /// Returns the dictionary's live value view, so changing the dictionary while a result
            /// is being enumerated throws.
            /// </summary>
            internal Dictionary<int, Posting>.ValueCollection YieldPostings()
            {
                return PostingsByDocumentId.Values;
            }
        }
    }

    /// <summary>
    /// One search result: the postings of a single tree node, that node's token length, and whether
    /// it equals the query.
    /// </summary>
    class TrieResultItem
    {
        public TrieResultItem(int fieldTokenLength, IEnumerable<Posting> postings, bool isFullMatch = false)
        {
            FieldTokenLength = fieldTokenLength;
            Postings = postings;
            IsFullMatch = isFullMatch;
        }
        public int FieldTokenLength { get; }
        public IEnumerable<Posting> Postings { get; }
        public bool IsFullMatch { get; }
    }
}
