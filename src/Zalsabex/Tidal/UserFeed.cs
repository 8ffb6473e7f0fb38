/*
 * Builds a UserFeed from a home-feed page by scanning its modules and routing each one into one of
 * six lists. Routing tries moduleId patterns first, then fixed fallback ids, then title keywords.
 * Module order matters: fallback ids and titles fill a list only while it is still empty, whereas
 * a primary id match replaces the list every time. ParseFeedList never throws, so a bad module
 * yields an empty or partial list and a logged warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Tidal;

public class UserFeed
{
    public string FeedId { get; set; }
    public object OriginalJson { get; set; }
    /// <summary>
    /// Paging cursor taken from the root's page object. It is null when page or its cursor is
    /// missing.
    /// </summary>
    public string Cursor { get; set; }

    /// <summary>
    /// These lists start empty and Parse replaces them rather than appending. ParseFeedList always
    /// returns a list, so the Count == 0 checks in Parse never see null.
    /// </summary>
    public List<Mix> DailyMixes = new();
    public List<Mix> HistoryMixes = new();
    public List<Playlist> PopularPlaylists = new();
    public List<Playlist> EssentialPlaylists = new();
    public List<Playlist> RecentlyUpdatedPlaylists = new();
    public List<Playlist> ForgottenFavoritePlaylists = new();

    public UserFeed()
    {
    }

    /// <summary>
    /// Adds parse_json(item.data) for each entry in module.items whose type equals type exactly,
    /// and skips the others. Any exception while reading items or parsing an entry is logged and
    /// stops the scan, returning what was collected so far. Example: items typed MIX, PLAYLIST and
    /// MIX with type "MIX" give two entries and log "Parsed 2 of 3".
    /// </summary>
    static private List<T> ParseFeedList<T>(object module, string type, Func<object, T> parse_json)
    {
        List<T> result = new();

        try
        {
            var items = module.GetList("items");
            foreach (var item in items)
            {
                if (item.GetOptString("type") != type)
                    continue;

                var data = item.GetObject("data");
                result.Add(parse_json(data));
            }

            Log.WriteDebug($"[tidal]: Parsed {result.Count} of {items.Count} from feed list of type {type}");
        }
        catch (Exception e)
        {
            Log.WriteWarning($"[tidal]: Error parsing feed list of type {type}: {e}");
        }

        return result;
    }

    public static UserFeed Parse(object root)
    {
        // FeedId is read with GetString, while a missing page object or cursor leaves Cursor null.
        var result = new UserFeed
        {
            OriginalJson = root,
            FeedId = root.GetString("uuid"),
            Cursor = root.GetOptObject("page")?.GetOptString("cursor"),
        };

        var modules = root.GetOptList("items");
        foreach (var module in modules)
        {
            // A module without a moduleId gets an empty id, which matches none of the id rules and
            // falls through to the title rules.
            var id = module.GetOptString("moduleId") ?? string.Empty;
            var id_upper = id.ToUpperInvariant();

            // The title is the first non-null of title, header.title, header.text and
            // header.subtitle. It is used only for logging and for the final title fallbacks.
            var title = module.GetOptString("title")
                        ?? module.GetOptObject("header")?.GetOptString("title")
                        ?? module.GetOptObject("header")?.GetOptString("text")
                        ?? module.GetOptObject("header")?.GetOptString("subtitle")
                        ?? string.Empty;
            var title_upper = title.ToUpperInvariant();

            var items = module.GetOptList("items");
            // Distinct non-empty item types, joined only for the debug log. A module without items
            // logs an empty list.
            var item_types = items != null
                ? string.Join(", ", items.Select(i => i.GetOptString("type") ?? "")
                                             .Where(t => !string.IsNullOrEmpty(t))
                                             .Distinct())
                : string.Empty;

            Log.WriteDebug($"[tidal]: Processing module: {id} title=\"{title}\" itemTypes=[{item_types}]");

            // Matching uses the upper-cased id, so it is case-insensitive: "Daily_Mixes_2" lands
            // here.
            if (id_upper == "DAILY_MIXES" || id_upper.StartsWith("DAILY_MIXES"))
            {
                Log.WriteDebug("[tidal]: Found DAILY_MIXES...");
                
                result.DailyMixes = ParseFeedList(module, "MIX", Mix.ParseFromFeed);

                // DISCOVERY_MIX gets key 0, NEW_RELEASE_MIX key 2 and every other type key 1.
                // OrderBy is stable, so equal keys keep feed order. Example: NEW_RELEASE_MIX,
                // DAILY_MIX, DISCOVERY_MIX becomes DISCOVERY_MIX, DAILY_MIX, NEW_RELEASE_MIX.
                result.DailyMixes = result.DailyMixes
                    .OrderBy(x => x.MixType == "DISCOVERY_MIX" ? 0 : x.MixType == "NEW_RELEASE_MIX" ? 2 : 1)
                    .ToList();
            }
            else if (id_upper.Contains("HISTORY_MIX"))
            {
                Log.WriteDebug("[tidal]: Found HISTORY_MIXES...");
                result.HistoryMixes = ParseFeedList(module, "MIX", Mix.ParseFromFeed);
            }
            else if (id_upper.Contains("POPULAR_PLAYLIST"))
            {
                // The id rules are tried in order, so an id matching several patterns goes to the
                // first rule that fits.
                Log.WriteDebug("[tidal]: Found POPULAR_PLAYLISTS...");
                result.PopularPlaylists = ParseFeedList(module, "PLAYLIST", Playlist.Parse);
            }
            else if (id_upper.Contains("ESSENTIAL") && id_upper.Contains("PLAYLIST"))
            {
                // ESSENTIAL and PLAYLIST may appear anywhere in the id and in either order.
                Log.WriteDebug("[tidal]: Found ESSENTIAL_PLAYLISTS...");
                result.EssentialPlaylists = ParseFeedList(module, "PLAYLIST", Playlist.Parse);
            }
            else if (id_upper.Contains("RECENTLY_UPDATED") && id_upper.Contains("PLAYLIST"))
            {
                Log.WriteDebug("[tidal]: Found RECENTLY_UPDATED_PLAYLISTS...");
                result.RecentlyUpdatedPlaylists = ParseFeedList(module, "PLAYLIST", Playlist.Parse);
            }
            else if (id_upper.Contains("FORGOTTEN_FAVORITE"))
            {
                Log.WriteDebug("[tidal]: Found FORGOTTEN_FAVORITES...");
                result.ForgottenFavoritePlaylists = ParseFeedList(module, "PLAYLIST", Playlist.Parse);
            }
            else if (id_upper == "POPULAR_MIXES" && result.HistoryMixes.Count == 0)
            {
                // Requires an exact id and still-empty history mixes. A HISTORY_MIX module
                // appearing later replaces whatever this fallback filled.
                Log.WriteDebug("[tidal]: Fallback HISTORY_MIXES from POPULAR_MIXES...");
                result.HistoryMixes = ParseFeedList(module, "MIX", Mix.ParseFromFeed);
            }
            else if (id_upper == "FROM_OUR_EDITORS" && result.EssentialPlaylists.Count == 0)
            {
                // Requires an exact id, and applies only while no essential playlists have been
                // found.
                Log.WriteDebug("[tidal]: Fallback ESSENTIAL_PLAYLISTS from FROM_OUR_EDITORS...");
                result.EssentialPlaylists = ParseFeedList(module, "PLAYLIST", Playlist.Parse);
            }
            else if (id_upper == "THE_HITS" && result.RecentlyUpdatedPlaylists.Count == 0)
            {
                // Requires an exact id, and applies only while no recently updated playlists have
                // been found.
                Log.WriteDebug("[tidal]: Fallback RECENTLY_UPDATED_PLAYLISTS from THE_HITS...");
                result.RecentlyUpdatedPlaylists = ParseFeedList(module, "PLAYLIST", Playlist.Parse);
            }
            else
            {
                // Title-based fallbacks for modules whose ids vary
                if (result.EssentialPlaylists.Count == 0 && title_upper.Contains("ESSENTIAL") && title_upper.Contains("PLAYLIST"))
                {
                    // The three title checks are separate ifs, so one module can fill several
                    // empty lists. Example: the title "Essential and recently updated playlists"
                    // fills both EssentialPlaylists and RecentlyUpdatedPlaylists.
                    Log.WriteDebug($"[tidal]: Fallback ESSENTIAL_PLAYLISTS from title\"{title}\"...");
                    result.EssentialPlaylists = ParseFeedList(module, "PLAYLIST", Playlist.Parse);
                }

                if (result.RecentlyUpdatedPlaylists.Count == 0 && (title_upper.Contains("RECENT") || title_upper.Contains("UPDATED") || title_upper.Contains("JUST UPDATED")) && title_upper.Contains("PLAYLIST"))
                {
                    // Any title containing RECENT or UPDATED together with PLAYLIST qualifies, for
                    // example "Updated Playlists for You".
                    Log.WriteDebug($"[tidal]: Fallback RECENTLY_UPDATED_PLAYLISTS from title\"{title}\"...");
                    result.RecentlyUpdatedPlaylists = ParseFeedList(module, "PLAYLIST", Playlist.Parse);
                }

                if (result.HistoryMixes.Count == 0 && (title_upper.Contains("HISTORY") || title_upper.Contains("LISTENING")) && title_upper.Contains("MIX"))
                {
                    // The title needs HISTORY or LISTENING together with MIX. Items are parsed
                    // with Mix.ParseFromFeed, as in the id-based mix rules.
                    Log.WriteDebug($"[tidal]: Fallback HISTORY_MIXES from title\"{title}\"...");
                    result.HistoryMixes = ParseFeedList(module, "MIX", Mix.ParseFromFeed);
                }
            }
        }

        return result;
    }
}
