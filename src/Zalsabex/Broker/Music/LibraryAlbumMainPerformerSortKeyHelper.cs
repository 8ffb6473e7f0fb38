/*
 * Picks an album's main-performer sort key: various-artists albums use the supplied key, or their
 * localized key when it is null; others use their performed-by key.
 */
using broker = Zalsabex.Broker.Api;


namespace Zalsabex.Broker.Music
{
    internal static class LibraryAlbumMainPerformerSortKeyHelper
    {
        public static string GetSortKey(LibraryAlbum album, string variousartists_sortkey, bool lastfirst, SortEnv env )
        {
            return album.IsVariousArtists
                        ? variousartists_sortkey ?? album.GetLocalizedSortKey(env)
                        : (album as ISortableAlbum).GetPerformedBySortKey( env);
        }
    }
}
