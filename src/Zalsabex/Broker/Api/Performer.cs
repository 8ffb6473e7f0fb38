/*
 * A full performer built on PerformerLite, PerformerBase, FavoriteLite and ListenLaterLite. It
 * exposes sources, biographies, dates, relationship lists, genre lists and related links, plus
 * album and work queries that answer through callbacks. Deleted passes the performer along with a
 * PerformerBase, and AvailableSourcesChanged is a separate event.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Performer : PerformerLite, PerformerBase, FavoriteLite, ListenLaterLite
	{
		// Accessors
		// --- Metadata ---
		DataList<MediaSource> AvailableSources
		{
			get;
		}
		bool IsLoading
		{
			get;
		}
		bool IsAvailable
		{
			get;
		}
		Biography Biography
		{
			get;
		}
		Biography ClassicalBiography
		{
			get;
		}
		string Country
		{
			get;
		}
		YearRange YearsActive
		{
			get;
		}
		/// <summary>
		/// A list of longs that sits beside the single PerformerId from PerformerBase;
		/// ExternalPerformerId below is a nullable Sooid.
		/// </summary>
		DataList<long> SourcePerformerIds
		{
			get;
		}
		Sooid? ExternalPerformerId
		{
			get;
		}
		// --- Relationships ---
		bool RelationshipsReady
		{
			// A flag of its own, kept beside the relationship lists that follow.
			get;
		}
		/// <summary>
		/// Several lists come in opposite pairs by name, such as MemberOf and Members, Conductors
		/// and Conducted, and ParentOf and ChildOf.
		/// </summary>
		DataList<PerformerLite> MemberOf
		{
			get;
		}
		DataList<PerformerLite> Members
		{
			get;
		}
		DataList<PerformerLite> Conducted
		{
			get;
		}
		DataList<PerformerLite> Conductors
		{
			get;
		}
		DataList<PerformerLite> Founded
		{
			get;
		}
		DataList<PerformerLite> Founders
		{
			get;
		}
		DataList<PerformerLite> AlsoPerformedAs
		{
			get;
		}
		DataList<PerformerLite> SimilarTo
		{
			get;
		}
		DataList<PerformerLite> ComposerSimilarTo
		{
			get;
		}
		DataList<PerformerLite> Influenced
		{
			get;
		}
		DataList<PerformerLite> Followed
		{
			get;
		}
		DataList<PerformerLite> CollaboratorWith
		{
			get;
		}
		DataList<PerformerLite> IsAssociatedWith
		{
			get;
		}
		DataList<PerformerLite> StudiedWith
		{
			get;
		}
		DataList<PerformerLite> RelativeOf
		{
			get;
		}
		DataList<PerformerLite> SiblingOf
		{
			get;
		}
		DataList<PerformerLite> ChildOf
		{
			get;
		}
		DataList<PerformerLite> ParentOf
		{
			get;
		}
		DataList<PerformerLite> GrandparentOf
		{
			get;
		}
		DataList<PerformerLite> GrandchildOf
		{
			get;
		}
		DataList<PerformerLite> MarriedTo
		{
			get;
		}
		DataList<string> Periods
		{
			get;
		}
		DataList<string> Genres
		{
			get;
		}
		/// <summary>
		/// LocalGenres, MetadataGenres and EditGenres are string lists kept apart from Genres.
		/// </summary>
		DataList<string> LocalGenres
		{
			get;
		}
		DataList<string> MetadataGenres
		{
			get;
		}
		DataList<string> EditGenres
		{
			get;
		}
		// --- Refs ---
		DataList<RelatedUrl> RelatedUrls
		{
			get;
		}
		DataList<string> CatalogNumberingSystemNames
		{
			get;
		}
		// Methods
		void GetAlbums(Sooid profileid, MediaSource source, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<AlbumLite>> cb_result);
		/// <summary>
		/// Overload of GetAlbums: passing a list of sources instead of one yields a Query of
		/// AlbumLiteVersions rather than AlbumLite.
		/// </summary>
		void GetAlbums(Sooid profileid, IList<MediaSource> sources, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<AlbumLiteVersions>> cb_result);
		/// <summary>
		/// profileid is a Sooid here, while GetIsListenLater takes a Guid.
		/// </summary>
		void GetWorks(Sooid profileid, MediaSource source, GetWorksMode mode, PerformerWorkQueryCriteria criteria, ResultCallback<Query<WorkLite>> cb_result);
		PersistentPerformerId PersistentPerformerId
		{
			get;
		}
		// Events
		event Action<Performer, PerformerBase> Deleted;
		event Action<Performer> AvailableSourcesChanged;
		// Commands
		void Destroy();
	}
	#endregion
}
