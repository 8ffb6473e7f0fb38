/*
 * Collects indexed integer rates in a list that the constructor creates empty, so Items is
 * non-null unless a caller replaces it.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Logging;

namespace Zalsabex.Audio.HQPlayer
{
    public class HQPlayerRates
    {
        public List<HQPlayerRatesItem> Items { get; set; }

        public HQPlayerRates()
        {
            Items = new List<HQPlayerRatesItem>();
        }
        
    }

    public class HQPlayerRatesItem
    {
        public int Index { get; set; }
        public int Rate { get; set; }
    
    }
}
