using System;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Which profiles' taste summaries the library has changed since they were last used. The
    /// summary itself is kept by the metadata service, which the recommendation calls read by
    /// profile id; what it holds is that service's, which is not rebuilt here, so nothing is pushed
    /// (Slurp.UpdateTasteSummary) from this class.
    /// </summary>
    internal sealed class LibraryTasteSummary
    {
        private readonly object _lock = new object();
        private readonly HashSet<Sooid> _dirtyprofiles = new HashSet<Sooid>();
        private bool _librarymutated;

        public LibraryTasteSummary(State state, Library library)
        {
        }

        /// <summary>The library is shutting down: what was marked stale is dropped.</summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _dirtyprofiles.Clear();
                _librarymutated = false;
            }
        }

        /// <summary>A mutation of the library changes every profile's summary.</summary>
        public void NotifyMutatedLibrary()
        {
            lock (_lock)
                _librarymutated = true;
        }

        /// <summary>A favourite, ban or play of this profile changes its summary.</summary>
        public void DirtyProfile(Sooid profileid)
        {
            lock (_lock)
                _dirtyprofiles.Add(profileid);
        }

        /// <summary>
        /// The profile whose summary a recommendation call reads; a summary that changed since its
        /// last use is logged as stale.
        /// </summary>
        public Sooid UseProfile(Sooid profileid)
        {
            lock (_lock)
            {
                if (_librarymutated || _dirtyprofiles.Remove(profileid))
                    Log.WriteTrace("[tastesummary] the summary of profile {0} is older than the library", profileid);
            }
            return profileid;
        }
    }
}
