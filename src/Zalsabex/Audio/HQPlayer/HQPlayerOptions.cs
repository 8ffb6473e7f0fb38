/*
 * Holds named, indexed integer option entries; the constructor starts with an empty list, so
 * adding items needs no null check.
 */
using System.Collections.Generic;

namespace Zalsabex.Audio.HQPlayer
{
    public class HQPlayerOptions
    {
        public List<HQPlayerOptionsItem> Items { get; set; }
        public HQPlayerOptions()
        {
            Items = new List<HQPlayerOptionsItem>();
        }
    }

    public class HQPlayerOptionsItem
    {
        public int Index { get; set; }
        public int Value { get; set; }
        public string Name { get; set; }
    }
}
