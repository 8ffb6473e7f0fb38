using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Base;
using System.Linq;
using System.Collections;

using Zalsabex;

namespace Zalsabex.Client
{
    using Qobuz = Zalsabex.Broker.Api.Qobuz;
/// <summary>
/// Binds script-facing names to Qobuz members: the listed properties and methods are exposed under
/// the snake_case names, and the method_ and property_get_ functions below add script calls that
/// turn each result into a status string plus an optional value.
/// </summary>
[Zendazo.ExtensionAttribute(typeof(Qobuz))]
[Zendazo.ExposePropertyAttribute("username", "Username")]
[Zendazo.ExposePropertyAttribute("login_status", "LoginStatus")]
[Zendazo.ExposeMethodAttribute("clear_login", nameof(Qobuz.ClearLogin))]
[Zendazo.ExposeMethodAttribute("sync_library", nameof(Qobuz.SyncLibrary))]
[Zendazo.ExposeMethodAttribute("sync_playlists", nameof(Qobuz.SyncPlaylists))]
[Zendazo.ExposePropertyAttribute("supports_desired_stream_format", "SupportsDesiredStreamFormat")]
[Zendazo.ExposePropertyAttribute("available_desired_stream_format", "AvailableDesiredStreamFormat")]
[Zendazo.ExposePropertyAttribute("desired_stream_format", "DesiredStreamFormat")]
public static class brooexposure_BROKERQobuz
{
    /// <summary>
    /// Only the status string reaches script; a login that succeeds and one that fails are told
    /// apart by that text alone.
    /// </summary>
    public static void method_login(Qobuz qobuz, string username, string password, Action<string> cb)
    {
        qobuz.Login(username, password, new ResultCallback(result => cb((string)result.Status)));
    }

    public static void method_retry_login(Qobuz qobuz, Action<string> cb)
    {
        qobuz.RetryLogin(new ResultCallback(result => cb((string)result.Status)));
    }

    public static void method_set_disabled(Qobuz qobuz, bool disabled, Action<string> cb)
    {
        qobuz.SetDisabled(disabled, new ResultCallback(result => cb((string)result.Status)));
    }

    public static void method_set_desired_stream_format(Qobuz qobuz, QobuzStreamFormat target, Action<string> cb)
    {
        qobuz.SetDesiredStreamFormat(target, new ResultCallback(result => cb((string)result.Status)));
    }

    public static void method_get_genres(Qobuz qobuz, string parentGenreId, Action<string, IList<QobuzGenre>> cb)
    {
        // An empty parent id from script is passed on as null, so script cannot ask for a genre
        // whose id is the empty string; empty is how it asks for the top-level list.
        qobuz.GetGenres(parentGenreId != string.Empty ? parentGenreId : null,
            new ResultCallback<IList<QobuzGenre>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_new_grandselection(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
    {
        // The genre ids are copied into a new list before the call, so later changes to the
        // script's genre list do not reach the request. A null genres list throws here, before any
        // request starts, and cb is not called.
        qobuz.GetNewAlbums(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<AlbumLite>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_new_stilltrending(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
    {
        qobuz.GetStillTrendingAlbums(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<AlbumLite>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_new_pressawards(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
    {
        qobuz.GetPressAwardsAlbums(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<AlbumLite>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_new_topalbums(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
    {
        qobuz.GetTopAlbums(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<AlbumLite>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    /// <summary>
    /// Curated playlist sections all share this shape: genre ids are copied, paging is passed
    /// through, and a failed page reaches script as a status with a null value.
    /// </summary>
    public static void method_get_playlists_all(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetAllEditorPickPlaylists(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_playlists_newreleases(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetNewPlaylists(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_playlists_focus(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetFocusPlaylists(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_playlists_listeningwith(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetListeningWithPlaylists(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_playlists_labelstories(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetLabelStoriesPlaylists(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_playlists_moods(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetMoodPlaylists(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_playlists_artists(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetArtistPlaylists(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_playlists_eventsandmedia(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetEventPlaylists(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_playlists_hifiaudiopartners(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetHiFiAudioPartnerPlaylists(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    /// <summary>
    /// Curated album sections return AlbumLite pages with the same null-on-failure rule as the
    /// new-release sections above.
    /// </summary>
    public static void method_get_taste_idealdisco(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
    {
        qobuz.GetIdealDiscographyAlbums(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<AlbumLite>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_taste_qobuzissime(Qobuz qobuz, IList<QobuzGenre> genres, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
    {
        qobuz.GetQobuzissimesAlbums(offset, count, new List<string>(genres.Select(x => x.GenreId)),
            new ResultCallback<PartialList<AlbumLite>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    /// <summary>
    /// Personal lists take no genre filter; offset and count are passed through unchanged for
    /// paging. For example, offset 50 with count 25 asks for items 50 to 74.
    /// </summary>
    public static void method_get_my_playlists(Qobuz qobuz, int offset, int count, Action<string, PartialList<Playlist>> cb)
    {
        qobuz.GetMyPlaylists(offset, count,
            new ResultCallback<PartialList<Playlist>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_my_artists(Qobuz qobuz, int offset, int count, Action<string, PartialList<PerformerLite>> cb)
    {
        qobuz.GetFavoriteArtists(offset, count,
            new ResultCallback<PartialList<PerformerLite>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    public static void method_get_my_favoritealbums(Qobuz qobuz, int offset, int count, Action<string, PartialList<AlbumLite>> cb)
    {
        qobuz.GetFavoriteAlbums(offset, count, new ResultCallback<PartialList<AlbumLite>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }
    
    public static void method_get_my_favoritetracks(Qobuz qobuz, int offset, int count, Action<string, PartialList<TrackLite>> cb)
    {
        qobuz.GetFavoriteTracks(offset, count, new ResultCallback<PartialList<TrackLite>>(result => cb((string)result.Status, result.IsSuccess ? result.Value : null)));
    }

    /// <summary>
    /// Only LoginSucceeded counts as logged in; AttemptingLogin reads as false here and also
    /// as no error below.
    /// </summary>
    public static bool property_get_is_logged_in(Qobuz qobuz)
    {
        return qobuz.LoginStatus == LoginStatus.LoginSucceeded;
    }

    /// <summary>
    /// Any status outside Disabled, LoginSucceeded, AttemptingLogin and NoAccountConfigured counts as an
    /// error, so a newly added status is reported as an error unless it is added to this list.
    /// </summary>
    public static bool property_get_has_error(Qobuz o) => (o.LoginStatus != LoginStatus.Disabled && o.LoginStatus != LoginStatus.LoginSucceeded &&
        o.LoginStatus != LoginStatus.AttemptingLogin && o.LoginStatus != LoginStatus.NoAccountConfigured);


}
}
