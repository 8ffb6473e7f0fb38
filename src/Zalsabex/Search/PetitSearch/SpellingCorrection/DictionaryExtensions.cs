/*
 * Dictionary helpers. AddValueItem groups values into a set per key, creating the set on first
 * use, and repeated values collapse. AddOrSetValue accumulates a long count per key.
 */
using System.Collections.Generic;

namespace Zalsabex.Search.PetitSearch.SpellingCorrection
{
    internal static class DictionaryExtensions
    {
        public static void AddValueItem<TKey, TValue> (this Dictionary<TKey, HashSet<TValue>> dictionary, TKey key, TValue value)
        {
            if (!dictionary.TryGetValue (key, out var val))
            {
                val = new HashSet<TValue>();
                dictionary.Add (key, val);
            }
            val.Add (value);
        }

        public static void AddOrSetValue<TKey> (this Dictionary<TKey, long> dictionary, TKey key, long value)
        {
            if (!dictionary.TryGetValue (key, out var val))
            {
                dictionary.Add (key, value);
            }
            else
            {
                // An existing key is increased, not overwritten: a stored 3 plus a value of 2
                // becomes 5.
                dictionary[key] = val + value;
            }
        }
    }
}
