/*
 * A set of performer types; subscript_get returns false for null and otherwise checks list
 * membership.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class PerformerTypesFocusUnit : SetFocusUnit<PerformerType>
    {
        public PerformerTypesFocusUnit()
        {
        }

        public bool subscript_get(PerformerType? t)
        {
            return t.HasValue && _list.Contains(t.Value);
        }

    }
}
