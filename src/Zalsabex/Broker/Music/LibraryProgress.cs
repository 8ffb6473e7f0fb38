/*
 * Carries a library progress snapshot made of progress groups, elapsed time and an ongoing flag;
 * Clear empties only the groups and leaves Elapsed and Ongoing unchanged.
 */
using System.Collections.Generic;
using System;
using Eldelin.Msg.Common;

namespace Zalsabex.Broker.Music
{
    public class LibraryProgress
    {

        public LibraryProgress()
        {
        }
        public List<ProgressGroup> Data = new List<ProgressGroup>();
        public TimeSpan Elapsed;
        public bool Ongoing;

        public void Clear()
        {
            Data.Clear();
        }
    }
}
