/*
 * Reads a file's two playlist tags. An absent key looks up as null, so missingtags names that tag
 * and the result is null.
 */
namespace Zalsabex.Broker.Music
{
    internal static class PlaylistTagUtils
    {
        public static FileKeyListPlaylistTags ReadFileKeyListTags(
            Zalsabex.Storage.MediaFile file,
            out string missingtags)
        {
            return FileKeyListPlaylistTags.TryRead(
                key => file.Tags.TryGetValue(key, out var value) ? value : null,
                out missingtags);
        }
    }
}
