/*
 * Extension helpers for broker API objects: wrapping a query in a projected view, recognising
 * streaming-service playlist types, and turning an image id into a short letter key.
 */
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using System;
using System.Text;

namespace Eldelin
{
    public static class BrokerApiExtensions
    {
        /// <summary>
        /// Each element of the query is converted by new_element_cb. The third constructor argument
        /// is always passed as null.
        /// </summary>
        public static QueryView<FROM_TYPE, TO_TYPE> CreateView<FROM_TYPE, TO_TYPE>(this Query<FROM_TYPE> query, Func<FROM_TYPE, TO_TYPE> new_element_cb)
        {
            return new QueryView<FROM_TYPE, TO_TYPE>(query, new_element_cb, null);
        }

        /// <summary>
        /// Only these three playlist types count as service playlists. Every other PlaylistType
        /// returns false.
        /// </summary>
        public static bool IsServicePlaylist(this PlaylistType type)
        {
            return type == PlaylistType.Tidal || type == PlaylistType.KKBox || type == PlaylistType.Qobuz;
        }

        /// <summary>
        /// The id is written as exactly eight base-26 letters, least significant digit first. For
        /// example, ImageId 27 becomes 'b' (27 % 26 = 1), then 'b' (27 / 26 = 1), then six 'a's,
        /// giving "bbaaaaaa". An id of 26^8 (208827064576) or more leaves a remainder after eight
        /// digits and throws. An image with no id returns null.
        /// </summary>
        public static string GetKey(this Image image)
        {
            if (image.ImageId.HasValue)
            {
                long rawBad = image.ImageId.Value;
                StringBuilder sb = new StringBuilder();
                while (sb.Length < 8)
                {
                    sb.Append((char)('a' + (rawBad % 26)));
                    rawBad = rawBad / 26;
                }
                if (rawBad > 0)
                {
                    throw new System.InvalidOperationException();
                }
                return sb.ToString();
            }
            return null;
        }
    }
}
