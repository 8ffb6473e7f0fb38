/*
 * Maps a MediaSource to a lowercase name, spelling Local as "local" and lowercasing every other
 * enum name.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    internal static class YearInSoundSources
    {
        public static string Name(MediaSource source)
        {
            return source == MediaSource.Local ? "local" : source.ToString().ToLowerInvariant();
        }
    }
}
