/*
 * Wraps a native search index reached through P/Invoke, keyed by UTF-8 strings and mapping them to
 * long ids. Each call encodes its key to UTF-8 and passes the byte count explicitly. Searches get
 * back a native result array, copy it into managed values, and free it in a finally block with
 * searchindex_delete_results, so no native pointer outlives the call. Dispose deletes the native
 * index once, guarded by a lock and a flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music {
    /// <summary>
    ///     Native search index
    /// </summary>
    public class SearchIndex : IDisposable {
        /// <summary>
        /// Handle from searchindex_create; it is released only by searchindex_delete in Dispose.
        /// </summary>
        private readonly IntPtr _imp;

        private bool _isdisposed;

        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }
        }

        readonly object _lock = new object();

        public SearchIndex(string name = "unknown")
        {
            _imp = SearchIndexNative.searchindex_create();
            _name = name;
        }

        /// <summary>
        /// The key is passed as UTF-8 bytes with an explicit length, so no terminator is added.
        /// </summary>
        public void Insert(string key, long id) {
            byte[] keybuf = Encoding.UTF8.GetBytes(key);
            SearchIndexNative.searchindex_insert(_imp, keybuf, keybuf.Length, id);
        }

        public void Remove(string key, long id) {
            byte[] keybuf = Encoding.UTF8.GetBytes(key);
            SearchIndexNative.searchindex_remove(_imp, keybuf, keybuf.Length, id);
        }

        /// <summary>
        /// Builds a set of ids; with prefix_match_only it keeps only results whose match_index is
        /// 0. An id returned several times, say at match indexes 0 and 3, appears once, and it is
        /// kept under prefix_match_only because of the index-0 entry.
        /// </summary>
        public unsafe HashSet<long> GetResultIds(string key, bool prefix_match_only=false) {
            byte[] keybuf = Encoding.UTF8.GetBytes(key);
            SearchIndexNative.SearchResult* results = null;
            int count = 0;
            SearchIndexNative.searchindex_search(_imp, keybuf, keybuf.Length, out results, out count);
            HashSet<long> ret = new HashSet<long>();
            try {
                for (int i = 0; i < count; ++i) {
                    if (!prefix_match_only || results[i].match_index == 0) {
                        ret.Add(results[i].id);
                    }
                }
            } finally {
                // Runs even if the copy loop throws, so the native array is always handed back
                // with the same count that was received.
                SearchIndexNative.searchindex_delete_results(_imp, results, count);
            }
            return ret;
        }

        public class Result
        {
            public long Id { get; set; }
            public string Key { get; set; }
            public int MatchIndex { get; set; }

            /// <summary>
            /// Key is copied into a managed string here; the native key pointer is freed with the
            /// results, so it cannot be kept.
            /// </summary>
            internal unsafe Result(SearchIndexNative.SearchResult sr)
            {
                Id = sr.id;
                MatchIndex = sr.match_index;
                // Decodes exactly key_size bytes as UTF-8.
                Key = new string((sbyte*)sr.key, 0, sr.key_size, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Unlike GetResultIds it keeps every native result, duplicates included, along with its
        /// key and match index.
        /// </summary>
        public unsafe IList<Result> GetResults(string key)
        {
            byte[] keybuf = Encoding.UTF8.GetBytes(key);
            SearchIndexNative.SearchResult* results = null;
            int count = 0;
            SearchIndexNative.searchindex_search(_imp, keybuf, keybuf.Length, out results, out count);
            List<Result> ret = new List<Result>();
            try
            {
                for (int i = 0; i < count; ++i)
                {
                    ret.Add(new Result(results[i]));
                }
            }
            finally
            {
                SearchIndexNative.searchindex_delete_results(_imp, results, count);
            }
            return ret;
        }

        public void Dispose() {
            // The lock and flag make a second Dispose a no-op, so searchindex_delete runs at most
            // once.
            lock (_lock) {
                if (_isdisposed) return;
                _isdisposed = true;
                SearchIndexNative.searchindex_delete(_imp);
            }
        }
    }

    /// <summary>
    /// Simple native imports into the search index
    /// </summary>
    public static class SearchIndexNative {
        // ReSharper disable InconsistentNaming
        // ReSharper disable MemberCanBePrivate.Global
        // ReSharper disable UnusedMember.Global

        private const string DLL = "roonsearch";

        //
        // index manipulation
        //

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr searchindex_create();

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void searchindex_insert(IntPtr self, byte[] key, int key_size, long id);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void searchindex_remove(IntPtr self, byte[] key, int key_size, long id);

        /// <summary>
        /// Field order and types must match the native result struct, because results are read by
        /// pointer indexing; key points into memory freed with the results.
        /// </summary>
        public struct SearchResult {
            public unsafe byte* key;
            public int key_size;
            public int match_index;
            public long id;
        }

        // free with searchindex_delete_results
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void searchindex_search(IntPtr self, byte[] key, int key_size, out SearchResult* out_results, out int out_result_count);

        /// <summary>
        /// Must receive the exact pointer and count returned by searchindex_search.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void searchindex_delete_results(IntPtr self, SearchResult* results, int result_count);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void searchindex_delete(IntPtr self);
    }
}
