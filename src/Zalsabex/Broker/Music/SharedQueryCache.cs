using System.Collections.Generic;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The library's queries registered under their share keys, so that clients asking the same
    /// query share one (LibraryApi's _SharedQuery). Entries are held weakly: a query nobody holds
    /// any more goes, and Lookup's check refuses a disposed one.
    /// </summary>
    internal sealed class SharedQueryCache
    {
        private readonly Dictionary<string, System.WeakReference<object>> _queries = new Dictionary<string, System.WeakReference<object>>();

        /// <summary>Read on each lookup, so a change of the bit applies to the next request.</summary>
        public bool Enabled => Bits.Get("zalsabex.broker.core.rrd1719_share_queries").GetBool(true);

        public object Lookup(byte[] sharekey, System.Func<object, bool> usable)
        {
            if (sharekey == null)
                return null;
            lock (_queries)
            {
                var key = System.Convert.ToBase64String(sharekey);
                if (_queries.TryGetValue(key, out var weak) && weak.TryGetTarget(out var query) && usable(query))
                    return query;
                _queries.Remove(key);
                return null;
            }
        }

        public void Register(byte[] sharekey, object query)
        {
            if (sharekey == null)
                return;
            lock (_queries)
                _queries[System.Convert.ToBase64String(sharekey)] = new System.WeakReference<object>(query);
        }
    }
}
