/*
 * Orders library plays by play time and breaks ties by HistoryPlayId, so plays with equal times
 * still sort deterministically, ascending or descending.
 */
using System.Collections.Generic;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Music
{
    internal class LibraryHistoryPlayOrdering : IComparer<LibraryPlay>
    {
        public LibraryHistoryPlayOrdering( bool asc )
        {
            _asc = asc;
        }

        public int _Compare( LibraryPlay x, LibraryPlay y )
        {
            int comp = 0;
            if( comp == 0 ) comp = x.Time.CompareTo( y.Time );
            if( comp == 0 ) comp = x.HistoryPlayId.CompareTo( y.HistoryPlayId );
            return comp;
        }

        public int Compare( LibraryPlay x, LibraryPlay y )
        {
            // Descending swaps the arguments, which reverses both keys at once: time 5 sorts
            // before 3, and among equal times the higher id comes first.
            return _asc ? _Compare( x,y ) : _Compare( y,x );
        }

        private bool _asc;
    }
}
