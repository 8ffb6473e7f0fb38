using System.Collections.Generic;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Equality of the value lists that focus units hold.
    /// </summary>
    public static class EqualUtils
    {
        /// <summary>
        /// The same values in the same order, compared with the type's default equality.
        /// </summary>
        public static bool IsEqualTo<T>(IList<T> a, IList<T> b)
        {
            if (a.Count != b.Count)
                return false;
            var cmp = EqualityComparer<T>.Default;
            for (int i = 0; i < a.Count; i++)
                if (!cmp.Equals(a[i], b[i]))
                    return false;
            return true;
        }
    }
}
