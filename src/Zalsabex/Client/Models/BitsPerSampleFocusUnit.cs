/*
 * A set of integer sample widths; subscript_get returns false for null and otherwise checks
 * whether the list contains it.
 */
using System;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class BitsPerSampleFocusUnit : SetFocusUnit<int>
    {
        public BitsPerSampleFocusUnit()
        {
        }

        public bool subscript_get(int? t)
        {
            return t.HasValue && _list.Contains(t.Value);
        }

    }
}
