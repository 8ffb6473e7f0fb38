using System.Collections.Generic;

namespace PetitSearch
{
    /// <summary>
    /// Token index of one field: postings are added per token and document hash id, and a search
    /// walks the tree for a token (or, with partial matching, every token it prefixes).
    /// </summary>
    internal interface ISearchTree
    {
        void Add(string token, int documentHashId, ref Posting posting);

        IEnumerable<TrieResultItem> Search(string token, bool usePartialMatching = true);

        void CompactTree();
    }
}
