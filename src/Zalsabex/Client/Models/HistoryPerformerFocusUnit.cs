/*
 * A set of PerformerLite items; subscript_get only checks whether the list contains the item.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class HistoryPerformerFocusUnit : SetFocusUnit<PerformerLite>
    {
        public HistoryPerformerFocusUnit()
        {
        }

        public bool subscript_get(PerformerLite t)
        {
            return _list.Contains(t);
        }

    }
}
