/*
 * Holds a list of style roots and a hit-test flag that starts false.
 */
using Base;
using System.Collections.Generic;
using Zendazo;

namespace QuameRio
{
    public class StyleLookup
    {
        public List<StyleRoot> Items;
        public bool NeedsHitTest = false;
    }
}
