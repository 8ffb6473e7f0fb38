/*
 * A set of AlbumLite items; subscript_get is a plain membership test using List.Contains equality.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class HistoryAlbumFocusUnit : SetFocusUnit<AlbumLite>
    {
        public HistoryAlbumFocusUnit()
        {
        }

        public bool subscript_get(AlbumLite t)
        {
            return _list.Contains(t);
        }

    }
}
