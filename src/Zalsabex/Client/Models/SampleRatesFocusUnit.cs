/*
 * A set of integer sample rates; subscript_get is false for null and otherwise tests list
 * membership.
 */
using System;
using Zendazo;

namespace Zalsabex.Client.Models
{
    public class SampleRatesFocusUnit : SetFocusUnit<int>
    {
        public SampleRatesFocusUnit()
        {
        }

        public bool subscript_get(int? t)
        {
            return t.HasValue && _list.Contains(t.Value);
        }

    }
}
