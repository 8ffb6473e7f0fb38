/*
 * Walks a feed document's rows and their modules and collects the playlists of each module whose
 * type is PLAYLIST_LIST, compared case-insensitively, and that carries a pagedList with items. Any
 * exception during the walk is logged as a warning, and the playlists gathered before it are still
 * returned.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Tidal;

public class HiResFeed
{
    public List<Playlist> HeadphoneClassicsPlaylists = new();

    public static HiResFeed Parse(object root)
    {
        var result = new HiResFeed();

        try
        {
            var rows = root.GetList("rows", o => (object)o);
            // The typed foreach casts each row to JDictionary, so a row of another type throws
            // InvalidCastException, which the catch below handles.
            foreach (JDictionary row in rows)
            {
                var modules = row.GetList("modules", o => (object)o);
                foreach (JDictionary module in modules)
                {
                    var type = module.GetOptString("type");
                    var pagedList = module.GetOptObject("pagedList") as JDictionary;
                    if (pagedList is not null)
                    {
                        var items = pagedList.GetOptList("items");
                        // A module with no type, pagedList or items is skipped. Playlists from
                        // several matching modules are appended in feed order.
                        if (items is not null && string.Equals(type, "PLAYLIST_LIST", StringComparison.OrdinalIgnoreCase))
                        {
                            result.HeadphoneClassicsPlaylists.AddRange(items.GetList(Playlist.Parse));
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Log.WriteWarning($"[tidal]: Error parsing Hi-Res feed: {e}");
        }

        return result;
    }
}
