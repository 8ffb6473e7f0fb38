/*
 * Stores tokens in a ternary search tree whose root is static, so every SharedTernaryTree instance
 * writes into the same nodes. Each instance tags its postings with its own sequence number, and a
 * search only sees that instance's documents. Add walks the token one character at a time, creates
 * missing nodes under the parent node's lock, and attaches a SharedPosting to the node of the last
 * character. Search follows the same path and returns the exact-match postings, plus, optionally,
 * every posting below that node as a prefix match. SharedPosting keeps up to three positions
 * inline instead of allocating an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PetitSearch
{
    internal class SharedTernaryTree : ISearchTree
    {
        private readonly string name;
        /// <summary>
        /// Static like the root, so one lock guards root creation for all instances.
        /// </summary>
        private static readonly object _writeLock = new object();
        private static SharedNode root; // Tree is shared, so root is shared
        private static uint _seq_gen = 0;
        private readonly uint _seq;
        /// <summary>
        /// Set by each Add that reaches the tree and cleared by CompactTree. It is per instance
        /// even though the nodes it affects are shared.
        /// </summary>
        private bool needsCompacting;
        public SharedTernaryTree(string name = "")
        {
            this.name = name;
            // Each instance takes the next value of the shared counter, so no two trees share one.
            _seq = Interlocked.Increment(ref _seq_gen); // tree needs private meaningless copear of _seq, becuase it is NOT shared in memory
        }

        private class SharedNode
        {
            internal static volatile int NodeCount = 0;
            private bool needsCompacting;
            internal SharedNode Left, Center, Right;
            internal char Value { get; }
            private List<SharedPosting> postings;

            /// <summary>
            /// Builds a fresh dictionary of this instance's postings, keyed by document, so a later
            /// posting for the same document replaces an earlier one. It returns null when the node
            /// has no postings at all, but an empty dictionary when postings exist only for other
            /// sequence numbers.
            /// </summary>
            internal Dictionary<int, Posting> GetPostingsByDocumentId(uint seq)
            {
                var dict = new Dictionary<int, Posting>();
                lock (Lock)
                {
                    if (postings == null || postings.Count == 0) return null;
                    foreach (var item in postings)
                        if (item.Seq == seq)
                            dict[item.DocumentHashId] = new Posting(item.DocumentHashId, item.AllPositions.ToArray());
                }
                return dict;
            }

            // Each node now has its own lock for fine-grained locking
            internal object Lock = new object();
            internal SharedNode(char ch)
            {
                Value = ch;
            }
            /// <summary>
            /// Appends without checking for duplicates, so adding the same document twice leaves
            /// two entries. They collapse to one only when read through GetPostingsByDocumentId.
            /// </summary>
            internal void AddPosting(int documentHashId, uint seq, ref SharedPosting posting)
            {
                lock (Lock)
                {
                    postings ??= new List<SharedPosting>();
                    postings.Add(posting);
                }
            }
            /// <summary>
            /// Trims a list only when it is less than 90% full. For example, 5 items in capacity 8
            /// gives 0.625, so it is trimmed. It then recurses into all three children, visiting
            /// the whole subtree below this node.
            /// </summary>
            internal void CompactTree()
            {
                double capacity = 0.9;
                lock (Lock)
                {
                    if (postings != null && (double)postings.Count / postings.Capacity < capacity)
                        postings.TrimExcess();
                }
                Left?.CompactTree();
                Center?.CompactTree();
                Right?.CompactTree();
            }
        }

        /// <summary>
        /// Lower characters go left and higher go right, both at the same position. An equal
        /// character either ends the token, where the posting is stored, or moves to Center with
        /// pos+1. Missing children are checked again after taking the lock, so two threads do not
        /// both create the same child.
        /// </summary>
        private static void Add(string token, int pos, int documentHashId, uint seq, SharedNode node, ref SharedPosting posting)
        {
            if (token[pos] < node.Value)
            {
                if (node.Left == null)
                    lock (node.Lock) if (node.Left == null) node.Left = new SharedNode(token[pos]);
                Add(token, pos, documentHashId, seq, node.Left, ref posting);
            }
            else if (token[pos] > node.Value)
            {
                if (node.Right == null)
                    lock (node.Lock) if (node.Right == null) node.Right = new SharedNode(token[pos]);
                Add(token, pos, documentHashId, seq, node.Right, ref posting);
            }
            else
            {
                if (pos + 1 == token.Length)
                {
                    node.AddPosting(documentHashId, seq, ref posting);
                    return;
                }
                if (node.Center == null)
                    lock (node.Lock) if (node.Center == null) node.Center = new SharedNode(token[pos]);
                Add(token, pos + 1, documentHashId, seq, node.Center, ref posting);
            }
        }
        /// <summary>
        /// Blank tokens are ignored before needsCompacting is set. This means compaction never runs
        /// while root is still null.
        /// </summary>
        public void Add(string token, int documentHashId, ref Posting posting)
        {
            if (string.IsNullOrWhiteSpace(token)) return;

            // Ensure root is initialized with lock (rare, one-time operation)
            if (root == null)
            {
                lock (_writeLock)
                {

                    if (root == null)
                        root = new SharedNode(token[0]);
                }
            }
            needsCompacting = true;
            // Fine-grained locking happens inside Add()
            var shPosting = new SharedPosting(posting.AllPositions.ToArray(), _seq, documentHashId);
            // The positions are copied into a SharedPosting stamped with this instance's _seq.
            // That stamp is what keeps instances apart inside the shared nodes.
            Add(token, 0, documentHashId, _seq, root, ref shPosting);
        }

        /// <summary>
        /// Yields postings for this node and its whole subtree. Only Center steps advance the
        /// matched length, because Left and Right siblings replace the current character rather
        /// than extend it. For example, after matching "ca", a 't' directly under it reports length
        /// 3.
        /// </summary>
        private static IEnumerable<TrieResultItem> FindChildrenItems(int prefixLen, SharedNode node, uint seq)
        {
            if (node == null) yield break;

            // The count check is needed because GetPostingsByDocumentId can return an empty
            // dictionary for nodes that only hold other instances' postings.
            if (node.GetPostingsByDocumentId(seq) != null && node.GetPostingsByDocumentId(seq).Count > 0)
                yield return new TrieResultItem(prefixLen + 1, node.GetPostingsByDocumentId(seq).Values);

            foreach (var item in FindChildrenItems(prefixLen, node.Left, seq)) yield return item;
            foreach (var item in FindChildrenItems(prefixLen + 1, node.Center, seq)) yield return item;
            foreach (var item in FindChildrenItems(prefixLen, node.Right, seq)) yield return item;
        }

        public IEnumerable<TrieResultItem> Search(string token, bool usePartialMatching = true)
        {
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Token should not be empty/null", nameof(token));
            if (root == null) yield break;

            int pos = 0;
            // isCompletelyNumeric stays true only while every matched character is a digit.
            var node = root; bool isCompletelyNumeric = true;
            while (node != null)
            {
                if (token[pos] < node.Value) node = node.Left;
                else if (token[pos] > node.Value) node = node.Right;
                else
                {
                    isCompletelyNumeric &= Char.IsDigit(node.Value);//even if it is digit we need to see If we have more of tokenCars Eg: 70 could return 70'seq, 700'seq and evan 455670'seq
                    if (++pos == token.Length)
                    {
                        // A node reached here can still carry no postings for this instance, for
                        // example when it is only an inner node of a longer token.
                        if (node.GetPostingsByDocumentId(_seq) != null && node.GetPostingsByDocumentId(_seq).Count > 0)
                            yield return new TrieResultItem(pos, node.GetPostingsByDocumentId(_seq).Values, isFullMatch: true);
                        // Partial matching: if there are children nodes, then we can return all postings found in them too.
                        if (!usePartialMatching || node.Center == null || (isCompletelyNumeric && !CjkUtils.IsCjkChar(token[0])))
                            break;

                        // Runs only when partial matching is on, a Center child exists, and the
                        // token is not all digits unless it starts with a CJK character. The
                        // children get the full token length as their base prefix length.
                        foreach (var item in FindChildrenItems(pos, node.Center, _seq))
                            yield return item;
                        break;
                    }
                    else node = node.Center;
                }
            }
        }
        /// <summary>
        /// Does nothing unless this instance has added since the last run. Because the tree is
        /// shared, one call trims posting lists written by every instance.
        /// </summary>
        public void CompactTree()
        {
            if (!needsCompacting) return;
            needsCompacting = false;
            Console.WriteLine($"SharedTernaryTree CompactTree()");
            root.CompactTree();
        }
    }

    internal struct SharedPosting
    {
        private readonly int documentHashId;
        private readonly byte pos0, pos1, pos2;
        private readonly uint seq;
        private readonly byte[] allPositions;

        /// <summary>
        /// Short lists are deduplicated into the inline slots. For example, [5,5,7] keeps pos0=5,
        /// skips the repeated 5, and stores 7 in pos2.
        /// </summary>
        public SharedPosting(byte[] allPositions, uint seq, int documentHashId)
        {
            pos0 = pos1 = pos2 = 0;
            this.seq = seq;
            this.documentHashId = documentHashId;
            if (allPositions.Length > 3 || Array.IndexOf(allPositions, (byte)0) >= 0) // we only store full array if there are more that 3 values or a 0 position
            {
                this.allPositions = allPositions;
                return;
            }
            this.allPositions = null; // Not needed, but let's be sure
            // Inline, 0 means an empty slot, so lists holding position 0 are kept in the array.
            for (int i = 0; i < allPositions.Length; i++)
            {
                if (i == 0) { pos0 = allPositions[0]; continue; }
                if (i == 1 && pos0 != allPositions[1]) { pos1 = allPositions[1]; continue; }
                if (i == 2 && pos0 != allPositions[2] && pos1 != allPositions[2]) { pos2 = allPositions[2]; }
            }
        }

        public int DocumentHashId => documentHashId;
        public uint Seq => seq;
        /// <summary>
        /// Array-backed postings return every stored position in order. Inline ones return only the
        /// nonzero slots, so skipped duplicates do not appear.
        /// </summary>
        public IEnumerable<byte> AllPositions
        {
            get
            {
                if (allPositions != null)
                {
                    // Return all positions from the array, then stop.
                    foreach (var pos in allPositions) yield return pos;
                    yield break;
                }

                if (pos0 != 0) yield return pos0;
                if (pos1 != 0) yield return pos1;
                if (pos2 != 0) yield return pos2;
            }
        }
        /// <summary>
        /// An array-backed posting counts its stored positions, capped at 255. Otherwise the
        /// highest filled slot decides the count, so [4,9] gives 2.
        /// </summary>
        public byte TermFrequency => allPositions != null && allPositions.Length > 0
        ? (byte)Math.Min(allPositions.Length, 255)
        : pos2 != 0 ? (byte)3 : pos1 != 0 ? (byte)2 : pos0 != 0 ? (byte)1 : (byte)0;

    }
}
