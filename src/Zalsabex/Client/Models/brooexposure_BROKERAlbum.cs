/*
 * Extends the broker's album type for the Broo layer: the attributes map snake_case names onto
 * album members, and the static methods add derived values such as per-service links, total length
 * and image lists. Image lists are built lazily and cached per album in attached properties.
 * Subscribe clears them at once and again on every Changed event, so the next read rebuilds them
 * from the current album.Images. Unsubscribe detaches the same handler, which stops the cache
 * clearing and root notifications.
 */
using System.Linq;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// Each ExposeProperty pairs a public name with an album member, and ExposeMethod maps discard
	/// onto Destroy.
	/// </summary>
	[Extension(typeof(Zalsabex.Broker.Api.Album))]
	[ExposeProperty("version", "Version")]
	[ExposeProperty("is_available", "IsAvailable")]
	[ExposeProperty("is_compilation", "IsCompilation")]
	[ExposeProperty("is_live", "IsLive")]
	[ExposeProperty("is_bootleg", "IsBootleg")]
	[ExposeProperty("review", "Review")]
	[ExposeProperty("release_date", "ReleaseDate")]
	[ExposeProperty("local_genres", "LocalGenres")]
	[ExposeProperty("metadata_genres", "MetadataGenres")]
	[ExposeProperty("edit_genres", "EditGenres")]
	[ExposeProperty("tracks", "Tracks")]
	[ExposeProperty("source_album_ids", "SourceAlbumIds")]
	[ExposeProperty("external_album_id", "ExternalAlbumId")]
	[ExposeProperty("country", "Country")]
	[ExposeProperty("product_code", "ProductCode")]
	[ExposeProperty("catalog_number", "CatalogNumber")]
	[ExposeProperty("alternate_versions", "AlternateVersions")]
	[ExposeProperty("is_identification_in_progress", "IsIdentificationInProgress")]
	[ExposeProperty("is_identified", "IsIdentified")]
	[ExposeProperty("associated_images", "AssociatedImages")]
	[ExposeProperty("associated_documents", "AssociatedDocuments")]
	[ExposeProperty("is_loading", "IsLoading")]
	[ExposeProperty("is_missing_tracks", "IsMissingTracks")]
	[ExposeProperty("alternate_album_versions", "AlternateAlbumVersions")]
	[ExposeProperty("alternate_versions_ready", "AlternateVersionsReady")]
	[ExposeMethod("discard", "Destroy")]
	public static class brooexposure_BROKERAlbum
	{
		/// <summary>
		/// Per-album cache of the images list; the factory yields null, which the getter treats as
		/// not built yet.
		/// </summary>
		private static Zalsabex.Client.AttachedProperty<Zalsabex.Broker.Api.Album, ListDataSource<Zalsabex.Broker.Api.Image>>
			ImagesProperty =
				new AttachedProperty<Zalsabex.Broker.Api.Album, ListDataSource<Zalsabex.Broker.Api.Image>>(album => null);

		private static Zalsabex.Client.AttachedProperty<Zalsabex.Broker.Api.Album, ListDataSource<Zalsabex.Broker.Api.Image>>
			AllHighResImagesProperty =
				new AttachedProperty<Zalsabex.Broker.Api.Album, ListDataSource<Zalsabex.Broker.Api.Image>>(album => null);

		/// <summary>
		/// Runs ev_changed first so stale cached lists are dropped and the root is notified before
		/// the handler is attached.
		/// </summary>
		public static void Subscribe(Zalsabex.Broker.Api.Album album, BrooContext cx)
		{
			ev_changed(album);
			album.Changed += ev_changed;
		}

		public static void Unsubscribe(Zalsabex.Broker.Api.Album album, BrooContext cx)
		{
			album.Changed -= ev_changed;
		}

		/// <summary>
		/// The event passes an AlbumLite, which is cast to Album as registered in Subscribe;
		/// clearing both caches and notifying the root lets bound views read fresh lists.
		/// </summary>
		private static void ev_changed(Zalsabex.Broker.Api.AlbumLite albumlite)
		{
			var album = (Zalsabex.Broker.Api.Album) albumlite;
			ImagesProperty.Set(album, null);
			AllHighResImagesProperty.Set(album, null);
			RootBase.Instance.NotifyChanged(album);
		}

		/// <summary>
		/// Wraps the service-specific id in an AlbumLink bound to the root broker, or returns null
		/// when the album has no such id; the next two getters follow the same pattern.
		/// </summary>
		public static Zalsabex.Broker.Api.AlbumBase property_get_kkbox_album(Zalsabex.Broker.Api.Album a)
		{
			if (a.KKBoxAlbumId != null)
				return new Zalsabex.Broker.Api.AlbumLink(RootBase.Instance.Broker, a.KKBoxAlbumId.Value);
			else
				return null;
		}

		public static Zalsabex.Broker.Api.AlbumBase property_get_qobuz_album(Zalsabex.Broker.Api.Album a)
		{
			if (a.QobuzAlbumId != null)
				return new Zalsabex.Broker.Api.AlbumLink(RootBase.Instance.Broker, a.QobuzAlbumId.Value);
			else
				return null;
		}

		public static Zalsabex.Broker.Api.AlbumBase property_get_tidal_album(Zalsabex.Broker.Api.Album a)
		{
			if (a.TidalAlbumId != null)
				return new Zalsabex.Broker.Api.AlbumLink(RootBase.Instance.Broker, a.TidalAlbumId.Value);
			else
				return null;
		}

		/// <summary>
		/// Returns the cached list, building it from album.Images on the first read after a change;
		/// the assignment inside Set stores the list and keeps it in ds in one step.
		/// </summary>
		public static ListDataSource<Image> property_get_images(Zalsabex.Broker.Api.Album album)
		{
			var ds = ImagesProperty.Get(album);
			if (ds == null)
			{
				ImagesProperty.Set(album, ds = album.Images.ToListDataSource());
			}

			return ds;
		}

		public static void method_delete_image(Zalsabex.Broker.Api.Album album, string key)
		{
		}

		public static void method_set_main_image(Zalsabex.Broker.Api.Album album, string key)
		{
		}

		public static ListDataSource<Image> property_get_all_highres_images(Zalsabex.Broker.Api.Album album)
		{
			var ds = AllHighResImagesProperty.Get(album);
			if (ds == null)
			{
				AllHighResImagesProperty.Set(album, ds = album.Images.ToListDataSource());
			}

			return ds;
		}

		/// <summary>
		/// Sums track lengths, skipping hidden tracks unless ShowHidden is set: tracks of 200, 180
		/// (hidden) and 240 seconds give 440, or 620 with ShowHidden. An album with no tracks gives
		/// 0.
		/// </summary>
		public static int property_get_length_seconds(Zalsabex.Broker.Api.Album album)
		{
			int result = 0;

			var showHidden = RootBase.Instance.ShowHidden;
			foreach (var track in album.Tracks)
			{
				if (showHidden || !track.IsTrackHidden)
					result += track.LengthSeconds;
			}

			return result;
		}

		public static bool property_get_has_version(Zalsabex.Broker.Api.Album album)
		{
			return album.Version != null;
		}

		/// <summary>
		/// Asks localization for the text keyed review, passing both album ids, and forwards the
		/// result to cb unchanged.
		/// </summary>
		public static void method_get_localized_review(this Zalsabex.Broker.Api.Album album,
			System.Action<Zalsabex.Broker.Api.LocalizedDescriptionContainer> cb)
		{
			var localization = RootBase.Instance.Localization;
			localization.GetLocalizedTextForBroo(album.ExternalAlbumId, album.AlbumId, "review",
				result => { cb(result); });
		}

		/// <summary>
		/// Concatenates the show-notes parts with no separator, converts them from Markdown and
		/// calls cb synchronously.
		/// </summary>
		public static void method_get_show_notes_document(Zalsabex.Broker.Api.Album album, System.Action<MarkdownConverter.BrooDocument> cb)
		{
			var doc = MarkdownConverter.ConvertMarkdownToBroo(Base.CollectionExtensions.Join(album.ShowNotes, ""), true);
			cb(doc);
		}
	}
}
