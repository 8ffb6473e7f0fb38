/*
 * Base event holding a block flag and a hit list. It also stores a timestamp, read from the local
 * clock when the event object is constructed.
 */
using System;
using System.Runtime.CompilerServices;

namespace QuameRio
{
    public class UIEvent
    {
        public bool Block;
        public HitList Hits;
        public DateTime Time;

        public bool property_block
        {
            get { return Block; }
            set { Block = value; }
        }

        public UIEvent()
        {
            Time = DateTime.Now;
        }
    }
}
