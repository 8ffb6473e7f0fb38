/*
 * Account and catalog access for the streaming service. It covers login state and credentials,
 * sync triggers, stream format choice, lookups of performers, albums and works by numeric id,
 * genre lists, and paged editorial, favorite and personal lists. Results arrive through callbacks.
 * Paged calls take an offset and a count and return a PartialList, and the editorial calls also
 * take genre ids to filter by.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface Qobuz
	{   
		void RetryLogin(ResultCallback cb_result);
		
		void SetDisabled(bool disabled, ResultCallback cb_result);
		
		/// <summary>
		/// Login takes credentials and reports through cb_result; ClearLogin and the two sync calls
		/// take no callback.
		/// </summary>
		void Login(string username, string password, ResultCallback cb_result);

		void ClearLogin();
		
		LoginStatus LoginStatus { get; }
		
		string Username              { get; }

		event Action<Qobuz> Changed;

		void SyncLibrary();

		void SyncPlaylists();
		
		/// <summary>
		/// Stream format choice is guarded by SupportsDesiredStreamFormat, and
		/// AvailableDesiredStreamFormat lists the formats offered.
		/// </summary>
		bool SupportsDesiredStreamFormat { get; }

		DataList<QobuzStreamFormat> AvailableDesiredStreamFormat { get; }

		QobuzStreamFormat DesiredStreamFormat { get; }

		void SetDesiredStreamFormat(QobuzStreamFormat target, ResultCallback cb_result);

		void GetPerformer(long performerid, ResultCallback<Performer> cb_result);

		void GetAlbum(long albumid, ResultCallback<Album> cb_result);

		void GetWork(long workid, ResultCallback<Work> cb_result);

		/// <summary>
		/// Genre ids are strings here, the same form as the filter_genre_ids lists taken by the
		/// editorial queries.
		/// </summary>
		void GetGenres(string parentGenreId, ResultCallback<IList<QobuzGenre>> cb_result);

		void GetWorkLites(IEnumerable<long> workids, ResultCallback<IList<WorkLite>> cb_result);

		/// <summary>
		/// Paging example: offset 0 with count 20 asks for the first twenty items, and the next
		/// page would use offset 20.
		/// </summary>
		void GetNewAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<AlbumLite>> cb_result);
		
		void GetStillTrendingAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<AlbumLite>> cb_result);
		
		void GetPressAwardsAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<AlbumLite>> cb_result);
		
		void GetTopAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<AlbumLite>> cb_result);
		
		void GetAllEditorPickPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<Playlist>> cb_result);
		
		void GetNewPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<Playlist>> cb_result);
		
		void GetFocusPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<Playlist>> cb_result);
		
		void GetListeningWithPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<Playlist>> cb_result);
		
		void GetLabelStoriesPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<Playlist>> cb_result);
		
		void GetMoodPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<Playlist>> cb_result);
		
		void GetArtistPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<Playlist>> cb_result);
		
		void GetEventPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<Playlist>> cb_result);

		void GetHiFiAudioPartnerPlaylists(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<Playlist>> cb_result);
		
		void GetQobuzissimesAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<AlbumLite>> cb_result);

		void GetIdealDiscographyAlbums(int offset, int count, IList<string> filter_genre_ids, ResultCallback<PartialList<AlbumLite>> cb_result);

		/// <summary>
		/// Personal lists page by offset and count but take no genre filter.
		/// </summary>
		void GetMyPlaylists(int offset, int count, ResultCallback<PartialList<Playlist>> cb_result);

		void GetFavoriteArtists(int offset, int count, ResultCallback<PartialList<PerformerLite>> cb_result);

		void GetFavoriteAlbums(int offset, int count, ResultCallback<PartialList<AlbumLite>> cb_result);

		void GetFavoriteTracks(int offset, int count, ResultCallback<PartialList<TrackLite>> cb_result);

		/// <summary>
		/// Takes a Sooid playlist id, unlike the long ids used for performers, albums and works.
		/// </summary>
		void GetPlaylistTrackLites(Sooid playlistid, ResultCallback<IList<TrackLite>> cb_result);

		void GetPerformerMainAlbumLites(long performerid, ResultCallback<IList<AlbumLite>> cb_result);
	}
}
