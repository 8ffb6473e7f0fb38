/*
 * A set of string channel layouts; subscript_get returns false for null instead of searching the
 * list.
 */
using System;

namespace Zalsabex.Client.Models
{
    public class ChannelLayoutFocusUnit : SetFocusUnit<string>
    {
        public ChannelLayoutFocusUnit()
        {
        }

        public bool subscript_get(string t)
        {
            return t != null && _list.Contains(t);
        }

    }
}
