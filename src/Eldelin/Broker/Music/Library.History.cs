/*
 * Hands out one history object per profile. The first request builds a LibraryProfileHistory and
 * stores it in _historycache, and later requests for the same profile return that stored instance.
 */
using System;

using Base;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        public LibraryProfileHistory GetHistory(Sooid profileid)
        {
            // Converts to the Guid form so both overloads share one cache key.
            return GetHistory(profileid.GuidData);
        }

        public LibraryProfileHistory GetHistory(Guid profileid)
        {
            LibraryProfileHistory history;
            if (_historycache.TryGetValue(profileid, out history))
                return history;

            history = _historycache[profileid] = new LibraryProfileHistory(this, profileid);

            CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(10), ()=>
            {
                _historycache[profileid] = history;
            });

            return history;
        }
    }
}
