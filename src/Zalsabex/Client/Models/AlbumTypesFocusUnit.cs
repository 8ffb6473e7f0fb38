/*
 * A set of album types; subscript_get is false for null and otherwise tests list membership.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AlbumTypesFocusUnit : SetFocusUnit<AlbumType>
    {
        public AlbumTypesFocusUnit()
        {
        }

        public bool subscript_get(AlbumType? t)
        {
            return t.HasValue && _list.Contains(t.Value);
        }

    }
}
