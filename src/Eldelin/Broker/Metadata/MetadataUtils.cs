/*
 * Tests broker metadata objects (works, tracks, performers and albums) against a key text filter
 * regex made by GenerateKeyTextFilter. Each test tries a series of filter keys and returns true on
 * the first match. All matching is passed to TextFilterHelper: the work and track overloads use
 * its fast call, and the performer and album overloads use the plain one. The SortEnv is handed to
 * the objects that compute their filter keys from it.
 */
using System.Text.RegularExpressions;

using Eldelin.Broker.Api;

namespace Eldelin.Broker.Metadata
{
    public static class MetadataUtils
    {
        /// <summary>
        /// The returned Regex is the value that every MatchKeyTextFilter overload below expects.
        /// </summary>
        public static Regex GenerateKeyTextFilter(string textfilter)
        {
            return TextFilterHelper.GenerateKeyTextFilter(textfilter);
        }

        public static bool MatchKeyTextFilter(Regex keytextfilter, string any_string)
        {
            return TextFilterHelper.MatchKeyTextFilter(keytextfilter, any_string);
        }

        public static bool MatchKeyTextFilter(Regex keytextfilter, MetadataWorkLite work, Eldelin.Broker.Music.SortEnv env)
        {
            // The work's own key is tried first. Then each composer's key is tried, and last the
            // instrumentation.
            if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, work.FilterKey))
                return true;

            foreach (var composer in work.Composers)
            {
                // Each composer is cast to MetadataPerformerLite to get its env-dependent key. A
                // composer of any other type throws InvalidCastException.
                if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter,
                    ((MetadataPerformerLite) composer).GetFilterKey(env)))
                {
                    return true;
                }
            }

            // Instrumentation is optional. When it is present, its display text is turned into a
            // filter key with DefaultFilterKey before matching.
            if (work.InternalInstrumentation != null &&
                TextFilterHelper.MatchKeyTextFilterFast(keytextfilter,
                    KeyNameHelper.DefaultFilterKey(
                        work.InternalInstrumentation.ToDisplayString(null), true)))
            {
                return true;
            }

            return false;
        }

        public static bool MatchKeyTextFilter(Regex keytextfilter, MetadataTrackLite track, Eldelin.Broker.Music.SortEnv env, bool textfilterignoresmainperformer = false)
        {
            if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.FilterKey))
                return true;

            // A track also matches through its album's key, so a filter that names only the album
            // selects every track on it.
            if (TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.Album.GetFilterKey(env)))
                return true;

            // When textfilterignoresmainperformer is true, a match on the album's performer key
            // alone does not select the track. For example, a filter that fits only the performer
            // returns false.
            if (!textfilterignoresmainperformer &&
                TextFilterHelper.MatchKeyTextFilterFast(keytextfilter, track.Album.GetPerformedByFilterKey(env)))
            {
                return true;
            }

            return false;
        }

        public static bool MatchKeyTextFilter(Regex keytextfilter, MetadataPerformerLite performer,
            Eldelin.Broker.Music.SortEnv env)
        {
            return TextFilterHelper.MatchKeyTextFilter(keytextfilter, performer.GetFilterKey(env));
        }

        public static bool MatchKeyTextFilter(Regex keytextfilter, MetadataAlbumLite album, Eldelin.Broker.Music.SortEnv env)
        {
            // The || stops early, so the performer key is built only when the album key does not
            // match.
            return TextFilterHelper.MatchKeyTextFilter(keytextfilter, album.GetFilterKey(env)) ||
                   TextFilterHelper.MatchKeyTextFilter(keytextfilter, album.GetPerformedByFilterKey(env));
        }
    }
}
