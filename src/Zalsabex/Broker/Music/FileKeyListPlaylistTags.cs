namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The two tags a file-key string list is named by and carries: the list's
    /// <c>playlistname</c> and its <c>playlisttracks</c>.
    /// </summary>
    internal sealed record FileKeyListPlaylistTags(string Name, string Tracks)
    {
        /// <summary>
        /// Both tags, read through the given lookup. When either is absent the
        /// missing tags are reported by name and null is returned.
        /// </summary>
        public static FileKeyListPlaylistTags TryRead(
            System.Func<string, string> gettag,
            out string missing)
        {
            var playlistname = gettag("playlistname");
            var playlisttracks = gettag("playlisttracks");
            // A tag present with an empty string counts as present; only null counts as missing.
            if (playlistname != null && playlisttracks != null)
            {
                missing = "";
                return new FileKeyListPlaylistTags(playlistname, playlisttracks);
            }

            // The missing names are listed in a fixed order, and missing is empty only on success.
            missing = playlistname == null
                ? (playlisttracks == null ? "playlistname, playlisttracks" : "playlistname")
                : "playlisttracks";
            return null;
        }
    }
}
