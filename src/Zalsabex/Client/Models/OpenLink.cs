using System;

namespace Zalsabex.Client.Models
{
    public static class OpenLink
    {
        // Everything before '?' is the path; everything after is the query.
        // Without a '?', the whole link is the path, the query is empty and
        // the result is false.
        public static bool TrySplit(string link, out string path, out string query)
        {
            // Only the first '?' splits; later ones stay in the query, so "a?b?c" gives path "a"
            // and query "b?c".
            int at = link.IndexOf('?');
            if (at < 0)
            {
                path = link;
                query = "";
                return false;
            }
            path = link[..at];
            // A trailing '?' gives an empty query but still returns true.
            query = link[(at + 1)..];
            return true;
        }
    }
}
