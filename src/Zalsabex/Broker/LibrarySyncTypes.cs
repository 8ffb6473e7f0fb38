namespace Zalsabex.Broker {

    /// <summary>
    /// The sync_type tags stamped on a LIBRARY_SYNC event, distinguishing a full refresh, a
    /// change-driven incremental sync and a playlist-only refresh.
    ///
    /// Pure mapping, no Broker globals, so unit-testable.
    /// </summary>
    public static class LibrarySyncTypes {

        /// <summary>
        /// These strings are sent as event tag values. Renaming one changes what the receiving side
        /// sees.
        /// </summary>
        public const string FullRefresh = "full_refresh";
        public const string Incremental = "incremental";
        public const string PlaylistRefresh = "playlist_refresh";

        /// <summary>
        /// Picks the sync_type for a Tidal scan outcome: a playlist-only scan is
        /// <see cref="PlaylistRefresh"/>, a forced full scan is <see cref="FullRefresh"/>, everything
        /// else is <see cref="Incremental"/>.
        /// </summary>
        public static string ForTidalScan(bool playlistOnly, bool forceFullScan) {
            // Playlist-only takes precedence. A scan that is both playlist-only and forced full
            // still reports PlaylistRefresh.
            if (playlistOnly) {
                return PlaylistRefresh;
            }

            // Both flags false gives Incremental.
            return forceFullScan ? FullRefresh : Incremental;
        }
    }
}
