using System;
using System.Collections.Generic;

namespace Base
{
    /// <summary>
    /// In-place shuffles of the lists the queue and the mobile browse reorder. (The LINQ Shuffle
    /// returns a new sequence and leaves the list as it was.)
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Puts the list in a random order (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Shared.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// Inserts each item at a random position of the list, so new items are mixed into the
        /// order already there rather than appended after it.
        /// </summary>
        public static void AddShuffled<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
                list.Insert(Random.Shared.Next(list.Count + 1), item);
        }
    }
}
