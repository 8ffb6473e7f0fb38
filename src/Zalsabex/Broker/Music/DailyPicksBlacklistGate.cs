namespace Zalsabex.Broker.Music {
    // WHAT: Per-profile record of failed blacklist loads, deciding when to load
    //       and when saving is allowed.
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds no lock, so all calls for one gate must come from a single thread or be serialized by
    /// the caller.
    /// </summary>
    internal sealed class DailyPicksBlacklistGate
    {
        // WHAT: Profiles whose blacklist could not be read.
        private readonly HashSet<Guid> _loadFailed = new HashSet<Guid>();

        public bool LoadFailed(Guid profileGuid)
        {
            return _loadFailed.Contains(profileGuid);
        }

        // WHAT: No save while the profile's last load failed.
        public bool ShouldSave(Guid profileGuid)
        {
            return _loadFailed.Contains(profileGuid) == false;
        }

        // WHAT: Load when not loaded yet, or again after a failed load.
        public bool ShouldLoad(Guid profileGuid, bool alreadyLoaded)
        {
            return alreadyLoaded == false || _loadFailed.Contains(profileGuid);
        }

        // WHAT: Returns false when the profile was already marked.
        public bool MarkLoadFailed(Guid profileGuid)
        {
            return _loadFailed.Add(profileGuid);
        }

        public void MarkLoadSucceeded(Guid profileGuid)
        {
            _loadFailed.Remove(profileGuid);
        }

        /// <summary>
        /// After an explicit clear the stored list is meant to be replaced, so an earlier load
        /// failure no longer blocks saving.
        /// </summary>
        public void MarkExplicitClear(Guid profileGuid)
        {
            _loadFailed.Remove(profileGuid);
        }
    }
}
