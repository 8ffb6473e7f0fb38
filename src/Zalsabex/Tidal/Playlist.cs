/*
 * Maps a playlist JSON object onto Playlist. Only uuid and title are read with GetString, and the
 * rest use optional getters, so absent counts, dates and flags stay null. GetIsReadOnly and
 * IsUserPlaylist both key off Type being exactly "USER".
 */
using System;
using System.Collections.Generic;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Tidal;

public class Playlist
{
    public string PlaylistId { get; set; }
    public string Title { get; set; }
    public int? NumberOfTracks { get; set; }
    public Creator Creator { get; set; }
    public string Description { get; set; }
    public int? Duration { get; set; }
    public DateTime? LastUpdated { get; set; }
    public DateTime? Created { get; set; }
    public string Type { get; set; }
    public bool? PublicPlaylist { get; set; }
    public string Url { get; set; }

    public string Image { get; set; }
    public string SquareImage { get; set; }

    public IList<Track> Tracks { get; set; }

    public object OriginalJson { get; set; }

    private Playlist()
    {
    }

    public static Playlist Parse(object o)
    {
        return new()
        {
            OriginalJson = o,
            PlaylistId = o.GetString("uuid"),
            Title = o.GetString("title"),
            NumberOfTracks = o.GetOptInt("numberOfTracks"),
            Creator = o.GetOptObject("creator", Creator.Parse),
            Description = o.GetOptString("description"),
            Duration = o.GetOptInt("duration"),
            LastUpdated = o.GetOptDateTime("lastUpdated"),
            Created = o.GetOptDateTime("created"),
            Type = o.GetOptString("type"),
            PublicPlaylist = o.GetOptBool("publicPlaylist"),
            Url = o.GetOptString("url"),
            Image = o.GetOptString("image"),
            SquareImage = o.GetOptString("squareImage"),
            Tracks = o.GetList("tracks", Track.Parse)
        };
    }

    /// <summary>
    /// Editable only when the playlist is of type USER and its creator id equals userid. Because ||
    /// short-circuits, Creator is dereferenced only for USER playlists. Example: type "EDITORIAL"
    /// returns true without touching Creator, and type "USER" with creator "42" and userid "42"
    /// returns false.
    /// </summary>
    public bool GetIsReadOnly(string userid)
    {
        return Type != "USER" || Creator.CreatorId != userid;
    }

    /// <summary>
    /// The comparison is exact and case-sensitive, so "user" does not count.
    /// </summary>
    public bool IsUserPlaylist => Type == "USER";
}
