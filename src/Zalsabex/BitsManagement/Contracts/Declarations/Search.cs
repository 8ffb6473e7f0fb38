/*
 * Declares two groups of search settings: SearchBits for the main search keys and
 * SearchTantivyBits for the keys under the child path ending in ".tantivy". Each property reads
 * BitsRuntime on every get, and each group's Subscribe covers only its own listed keys. So a
 * change to the tantivy ratio does not notify SearchBits subscribers, even though its key starts
 * with SearchBits.Path.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    internal sealed class SearchBits : ISearchBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.search";

        public bool Requestlog
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.search.requestlog", false); }
        }

        public object Abtest
        {
            get { return BitsRuntime.GetObject("zalsabex.broker.search.abtest", BitsRuntime.JsonDefault("null")); }
        }

        /// <summary>
        /// The key carries an extra ".prod" segment beyond the property name. Subscribe uses the
        /// same key, so reads and notifications stay aligned.
        /// </summary>
        public string Engine
        {
            get { return BitsRuntime.GetString("zalsabex.broker.search.engine.prod", "tantivy-mmap"); }
        }

        public bool SpellingRebuildReclaim
        {
            get { return BitsRuntime.GetBool("zalsabex.broker.search.spelling_rebuild_reclaim", true); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.search.requestlog", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.search.abtest", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.search.engine.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.search.spelling_rebuild_reclaim", context, onAnyChanged),
            });
        }
    }

    internal sealed class SearchTantivyBits : ISearchTantivyBits, ITypedBitGroup
    {
        public string Path => "zalsabex.broker.search.tantivy";

        public double CompactDeadRatio
        {
            // Passes a fallback of 0.15 with 0.01 and 1 as bounds and a null optional last
            // argument.
            get { return BitsRuntime.GetDoubleClamped("zalsabex.broker.search.tantivy.compact_dead_ratio", 0.15, 0.01, 1, default(double?)); }
        }

        public IDisposable Subscribe(SynchronizationContext context, Action onAnyChanged)
        {
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.search.tantivy.compact_dead_ratio", context, onAnyChanged),
            });
        }
    }
}
