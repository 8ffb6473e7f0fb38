/*
 * Read-only view of a performer. It covers identity, names and sort keys, images, counts,
 * popularity and role scores, life dates, and per-profile flags, and it extends PerformerBase plus
 * the favorite and listen-later contracts. Many counts and scores are nullable, so consumers must
 * treat null as not available rather than as zero. Per-profile values go through ProfileData
 * indexed by Profile. Subscribers learn of updates through Changed, which passes the performer
 * itself.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PerformerLite : PerformerBase, FavoriteLite, ListenLaterLite
	{

		/// <summary>
		/// Nullable: a performer can exist without a Zalsabex performer id, so callers must handle
		/// null before using it as a key.
		/// </summary>
		long? ZalsabexPerformerId   { get; }
		string Name             { get; }
		LocalizedTextLookup LocalizedName { get; }
		string Description      { get; }
		PerformerType Type      { get; }
		string SortKey          { get; }
		string FilterKey        { get; }
		/// <summary>
		/// Alongside Name and SortKey, the performer carries a last-first form of the name with its
		/// own separate sort key.
		/// </summary>
		string LastFirstName    { get; }
		string LastFirstSortKey { get; }
		bool IsExportSupported  { get; }
		bool IsComposerExportSupported  { get; }
		DataList<TagLite> PerformerTags { get; }
		DataList<TagLite> ComposerTags  { get; }
		Image Avatar            { get; }
		int? AvatarCount        { get; }
		Image Photo             { get; }
		int? PhotoCount         { get; }
		bool HasLegacyImage     { get; }
		int? MainPerformerAlbumCount { get; }
		int? MainPerformerAlbumCountIncludingHidden { get; }
		int? WorkCount   { get; }
		double? PerformerPopularity { get; }
		double? ComposerPopularity { get; }
		double? Classicalness { get; }
		double? Composerness  { get; }
		double? Conductorness { get; }
		double? Ensembleness  { get; }
		double? Producerness  { get; }
		double? Performerness  { get; }
		double? AlbumArtistness  { get; }
		bool IsClassicalComposer { get; }
		bool IsPerformerInteresting  { get; }
		bool IsProductionInteresting { get; }
		bool IsComposerInteresting { get; }
		bool IsIdentified        { get; }
		bool IsVariousArtists    { get; }
		bool IsUnknownComposer   { get; }
		bool IsNameOnly          { get; }
		string BirthPlace        { get; }
		string DeathPlace        { get; }
		NullDate BirthDate       { get; }
		NullDate DeathDate       { get; }

		/// <summary>
		/// Each of these is looked up per profile through the ProfileData indexer, so one performer
		/// can be a favorite for one profile and not for another.
		/// </summary>
		ProfileData<bool> IsFavorite       { get; }
		ProfileData<bool> IsBanned       { get; }
		ProfileData<bool> IsListenLater       { get; }
		ProfileData<bool> IsDiscoveryStripHidden { get; }
		ProfileData<PlayInfo> PlayInfo { get; }
		ProfileData<int> FavoriteCount  { get; }

		event Action<PerformerLite> Changed;
	}
}
