using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Music;

/// <summary>
/// The shared Random is not synchronised, so calls from several threads at once may corrupt its
/// state.
/// </summary>
static class IListExtensions
{
    static Random _r = new Random();
        
    /// Get a random chunk of a collection.  Generally used for extracting plausible elements of a huge collection.
    /// If the collection is smaller than max_count, return that.  Otherwise return max_count consecutive items from a random start.
    /// <param name="max_count">how many items to return</param>
    /// <returns>up to max_count randomly selected items from the collection</returns>
    public static IEnumerable<T> GetRandomChunk<T>(this IList<T> thiz, int max_count)
    {
        int num_items = thiz.Count;

        if (num_items < max_count)
        {
            foreach(var it in thiz)
            {
                yield return it;
            }
        }
        else
        {
            int start = Math.Min(_r.Next(num_items), num_items-max_count);
            int end = Math.Min(num_items, max_count+start);
            for(int i = start; i < end; ++i)
            {
                yield return thiz[i];
            }
        }
    }
}
