/*
 * Builds one flat album record by merging three sources: the local album scan, optional service
 * metadata and an optional user overlay, guided by library settings. The record can also be stored
 * in a fixed binary layout and read back from it. The first constructor sets defaults and gathers
 * local and metadata values, many of them into local/meta candidate pairs. It then picks one value
 * from each pair using a prefer-local flag, and finally applies the overlay's clear and override
 * edits on top. The binary constructor and ToByteBuffer mirror each other field for field, after a
 * leading format byte. Vacuum reports the performer, album, service and image ids the record holds
 * to a vacuum operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using MusicDb;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;
using AlbumType = Zalsabex.Broker.Api.AlbumType;
using Album = Eldelin.Msg.Metadata.Album;

namespace Zalsabex.Broker.Music;

/// <summary>
/// Every property has a private setter and is assigned only by the two constructors.
/// </summary>
public class AlbumLiteData
{
	/// <summary>
	/// ToByteBuffer writes this as the first byte, and the reading constructor throws
	/// InvalidVersionException for any other value. Change it whenever the field order or encoding
	/// changes, so old buffers are rejected rather than misread.
	/// </summary>
	public const byte BinaryFormatVersion = 64;

	/// <summary>
	/// TinySooid.Get of the local album id; ClumpId below is the Guid data of that same id.
	/// </summary>
	public long AlbumId { get; private set; }
	public Guid ClumpId { get; private set; }
	public long[] MainPerformerIds { get; private set; }
	/// <summary>
	/// Ids that the overlay asked to remove. They are kept even though MainPerformerIds has already
	/// been filtered, and the list is empty when no overlay touches performers.
	/// </summary>
	public long[] RemoveMainPerformerIds { get; private set; }
	public bool ContainsExplicitContent { get; private set; }
	public string Title { get; private set; }
	/// <summary>
	/// Taken from metadata, but set to null whenever a local or overlay title replaces the metadata
	/// title.
	/// </summary>
	public LocalizedTextLookup LocalizedTitle { get; private set; }
	/// <summary>
	/// Taken from metadata, but set to null whenever a local or overlay performed-by string
	/// replaces the metadata one.
	/// </summary>
	public LocalizedTextLookup LocalizedPerformedBy { get; private set; }
	public string MergeKey { get; private set; }
	public int Rating { get; private set; }
	public bool IsPick { get; private set; }
	public bool IsLive { get; private set; }
	public bool IsCompilation { get; private set; }
	public bool IsBootleg { get; private set; }
	/// <summary>
	/// NullDateValue.Empty stands for no date; the merge checks HasValue, not null.
	/// </summary>
	public NullDateValue OriginalReleaseDate { get; private set; }
	public NullDateValue ReleaseDate { get; private set; }
	public long[] ImageIds { get; private set; }
	/// <summary>
	/// This flag and MainImageId are copied straight from the overlay; no main image is chosen
	/// here.
	/// </summary>
	public bool ClearBaseMainImageId { get; private set; }
	public long[] RemoveImageIds { get; private set; }
	public long? MainImageId { get; private set; }
	/// <summary>
	/// False for the "metadata" setting, true for "local", null for any other setting. The overlay
	/// may then reset it to null or replace it.
	/// </summary>
	public bool? PreferLocalMainImage { get; private set; }
	public bool? ClearBasePreferLocalMainImage { get; private set; }
	public string[] Labels { get; private set; }
	/// <summary>
	/// Genres are kept apart by source. LocalGenres come from local tags when
	/// settings.UseLocalGenres is set, MetadataGenres when UseMetadataGenres is set, and EditGenres
	/// are overlay additions, which are always kept.
	/// </summary>
	public string[] LocalGenres { get; private set; }
	public string[] MetadataGenres { get; private set; }
	public string[] EditGenres { get; private set; }
	public CreditData[] Credits { get; private set; }
	public CreditData[] RemoveCredits { get; private set; }
	/// <summary>
	/// Computed by LibraryAdditionalImages from the metadata; 0 when there is no metadata.
	/// </summary>
	public int AdditionalImagesRemaining { get; private set; }
	public AlbumType Type { get; private set; }
	public long[] SourceAlbumIds { get; private set; }
	public long? ZalsabexAlbumId { get; private set; }
	public long? ZalsabexReleaseId { get; private set; }
	public bool IsUserHidden { get; private set; }
	/// <summary>
	/// The largest of the local, metadata and overlay timestamps, with a missing one counted as 0.
	/// </summary>
	public long Timestamp { get; private set; }
	public bool UserClearBaseDuplicateOf { get; private set; }
	public long? UserDuplicateOf { get; private set; }
	public string Version { get; private set; }
	public string ProductCode { get; private set; }
	public string PerformedBy { get; private set; }
	public string LastFirstPerformedBySortKey { get; private set; }
	public bool ClearBaseLastFirstPerformedBySortKey { get; private set; }
	/// <summary>
	/// Copied from metadata; 0 when there is no metadata or it has no hash.
	/// </summary>
	public long MetadataContentHash { get; private set; }
	public int AlbumSettingsSeq { get; private set; }
	public long[] AuxFileIds { get; private set; }
	public long? BestFolderImageId { get; private set; }
	public NullDateValue RecordingStartDate { get; private set; }
	public NullDateValue RecordingEndDate { get; private set; }
	public bool IsPrimaryVersion { get; private set; }
	public bool? PreferLocalPerformanceGrouping { get; private set; }
	public bool? ClearBasePerformanceGrouping { get; private set; }
	public long? ServiceId { get; private set; }
	public double? Popularity { get; private set; }
	public string[] UserTags { get; private set; }
	/// <summary>
	/// Per-disc overlay edits; empty when there is no overlay or it has no discs.
	/// </summary>
	public DiscOverlayData[] Discs { get; private set; }

	/// <summary>
	/// The order of stages matters: defaults, then raw local values, then metadata values, then
	/// prefer-local choices, then overlay edits. Because the overlay comes last, its edits always
	/// sit on top of the merged value.
	/// </summary>
	public AlbumLiteData(
		LibrarySettings settings,
		LocalAlbum local,
		Album metadata,
		AlbumOverlay? overlay)
	{
		AlbumId = TinySooid.Get(local.AlbumId);
		ClumpId = local.AlbumId.GuidData;
		Timestamp = local.Timestamp ?? 0;

		// Each prefer flag comes from the overlay when it sets one, otherwise from the library
		// setting.
		var preferLocalReleaseDate = overlay?.PreferLocalReleaseDate ?? settings.AlbumPreferLocalReleaseDate;
		var localReleaseDate = NullDateValue.Empty;
		var metaReleaseDate = NullDateValue.Empty;

		var preferLocalOriginalReleaseDate = overlay?.PreferLocalOriginalReleaseDate ?? settings.AlbumPreferLocalOriginalReleaseDate;
		var localOriginalReleaseDate = NullDateValue.Empty;
		var metaOriginalReleaseDate = NullDateValue.Empty;

		var preferLocalLabels = overlay?.PreferLocalLabels ?? settings.AlbumPreferLocalLabels;
		IList<string> localLabels = Array.Empty<string>();
		IList<string> metaLabels = Array.Empty<string>();

		var preferLocalPerformedBy = overlay?.PreferLocalPerformedBy ?? settings.AlbumPreferLocalPerformedBy;
		var localPerformedBy = (string?)null;
		var metaPerformedBy = (string?)null;
		var localPerformedByIsReal = false;

		var preferLocalTitle = overlay?.PreferLocalTitle ?? settings.AlbumPreferLocalTitle;
		var localTitle = (string?)null;
		var metaTitle = (string?)null;
		var localTitleIsReal = false;

		// Unlike the other flags, without an overlay the local product code is always preferred
		// and the setting is ignored.
		var preferLocalProductCode = overlay is not null
			? overlay.PreferLocalProductCode ?? settings.AlbumPreferLocalProductCode
			: true;
		var localProductCode = (string?)null;
		var metaProductCode = (string?)null;

		//
		// Sane defaults ... 
		//
		Title = "Unknown Album";
		// These defaults keep every array property non-null even when metadata is absent.
		// UserTags, RemoveImageIds, the genre arrays and AuxFileIds are filled further down.
		MainPerformerIds = Array.Empty<long>();
		RemoveMainPerformerIds = Array.Empty<long>();
		PerformedBy = null;
		ImageIds = Array.Empty<long>();
		Labels = Array.Empty<string>();
		Credits = Array.Empty<CreditData>();
		RemoveCredits = Array.Empty<CreditData>();
		SourceAlbumIds = Array.Empty<long>();
		Discs = Array.Empty<DiscOverlayData>();

		// Disc ids go through TinySooid.Get, and null ClearBase flags become false. The
		// PreferLocal flags stay nullable, so "not set" is kept.
		if (overlay is not null && overlay.Discs.Count > 0)
		{
			Discs = overlay.Discs
				.Select(x => new DiscOverlayData
				{
					MediaNumber = x.MediaNumber,
					AnchorTrackIds = x.AnchorTrackIds.Select(id => TinySooid.Get(id)).ToArray(),
					ClearBaseTitle = x.ClearBaseTitle ?? false,
					PreferLocalTitle = x.PreferLocalTitle,
					Title = x.Title,
					ClearBaseReleaseDate = x.ClearBaseReleaseDate ?? false,
					PreferLocalReleaseDate = x.PreferLocalReleaseDate,
					ReleaseDate = x.ReleaseDate is not null ? x.ReleaseDate.ToNullDateValue() : NullDateValue.Empty,
					ClearBaseLink = x.ClearBaseLink ?? false,
					LinkAlbumId = x.Link is not null ? TinySooid.Get(x.Link.AlbumId) : null,
					ClearBaseImage = x.ClearBaseImageId ?? false,
					ImageId = x.ImageId,
					PreferLocalImage = x.PreferLocalImage
				})
				.ToArray();
		}

		// Three separate lists let overlay clears and removals reach local and metadata genres
		// while overlay additions survive them.
		var tags = new List<string>();
		List<string> metaGenres = [];
		List<string> editGenres = [];

		if (local.LocalMetadata is not null)
		{
			localTitle = local.LocalMetadata.Title;
			// A null IsTitleReal counts as not real, which later lets a metadata title displace
			// the local one.
			localTitleIsReal = local.LocalMetadata.IsTitleReal ?? false;

			// Local performer ids are replaced as a whole when metadata is present.
			MainPerformerIds = local.LocalMetadata.MainPerformerIds.Select(x => TinySooid.Get(x)).ToArray();
			localPerformedBy = local.LocalMetadata.PerformedBy;
			localPerformedByIsReal = local.LocalMetadata.IsPerformedByReal ?? false;

			localOriginalReleaseDate = local.LocalMetadata.OriginalReleaseDate is not null
				? local.LocalMetadata.OriginalReleaseDate.ToNullDateValue()
				: NullDateValue.Empty;

			if (local.LocalMetadata.Date is not null)
				localReleaseDate = local.LocalMetadata.Date.ToNullDateValue();

			tags.AddAll(local.LocalMetadata.Genres);

			localLabels = local.LocalMetadata.Labels;
			IsPrimaryVersion = local.LocalMetadata.IsPrimaryVersion ?? false;
			// ServiceId goes through TinySooid.Get like the other ids.
			ServiceId = TinySooid.Get(local.LocalMetadata.ServiceId);
			IsBootleg = local.LocalMetadata.IsBootleg ?? false;
			UserTags = local.LocalMetadata.UserTags.ToArray();

			localProductCode = local.LocalMetadata.ProductCode;
		}
		else
		{
			UserTags = Array.Empty<string>();
		}
		Version = local.Version;

		if (metadata is not null)
		{
			// AllMainPerformerIds is used when it is non-empty, otherwise MainPerformerIds. Either
			// way the metadata list replaces the local ids, even when it is empty.
			var primaryPerformers = metadata.AllMainPerformerIds.Count > 0
				? metadata.AllMainPerformerIds
				: metadata.MainPerformerIds;

			MainPerformerIds = primaryPerformers.Select(x => TinySooid.Get(x)).ToArray();
			ContainsExplicitContent = metadata.ContainsExplicitContent ?? false;
			metaTitle = metadata.Title;
			Rating = metadata.Rating ?? 0;
			IsPick = metadata.IsPick ?? false;
			// IsBootleg falls back to the local value when metadata leaves it unset; the other
			// flags fall back to false.
			IsBootleg = metadata.IsBootleg ?? IsBootleg;
			IsCompilation = metadata.IsCompilation ?? false;
			metaPerformedBy = metadata.PerformedBy;

			metaOriginalReleaseDate = metadata.OriginalReleaseDate is not null
				? metadata.OriginalReleaseDate.ToNullDateValue()
				: NullDateValue.Empty;

			if (metadata.ReleaseDate is not null)
				metaReleaseDate = metadata.ReleaseDate.ToNullDateValue();

			var userData = metadata.UserData as MetadataAlbumUserData;
			// ImageIds holds only the cover id, and only when UserData is a MetadataAlbumUserData
			// with a CoverId; otherwise it is empty.
			ImageIds = userData?.CoverId is not null ? [userData.CoverId.Value] : [];
			metaLabels = metadata.Labels;

			// Credits of type MainPerformer are dropped here; main performers are carried by
			// MainPerformerIds instead.
			Credits = metadata.Credits
				.Select(x => new CreditData(x))
				.Where(x => x.Type != Zalsabex.Broker.Api.CreditType.MainPerformer)
				.ToArray();

			AdditionalImagesRemaining = LibraryAdditionalImages.GetAlbumRemainingAdditionalImageCount(metadata);

			// The metadata type is converted with ToApi and cast to the API enum; a missing type
			// becomes Unknown.
			Type = metadata.Type is not null
				? (AlbumType)metadata.Type.Value.ToApi()
				: AlbumType.Unknown;

			SourceAlbumIds = metadata.SourceAlbumIds.Select(x => TinySooid.Get(x)).ToArray();
			ZalsabexAlbumId = TinySooid.Get(metadata.ZalsabexAlbumId);
			// For example, a local timestamp of 100 and a metadata timestamp of 250 give 250. An
			// overlay timestamp of 200 applied later leaves it at 250.
			Timestamp = Math.Max(Timestamp, metadata.Timestamp ?? 0);
			IsLive = metadata.IsLive ?? false;
			IsCompilation = metadata.IsCompilation ?? false;

			RecordingStartDate = metadata.RecordingStartDate is not null
				? metadata.RecordingStartDate.ToNullDateValue()
				: NullDateValue.Empty;

			RecordingEndDate = metadata.RecordingEndDate is not null
				? metadata.RecordingEndDate.ToNullDateValue()
				: NullDateValue.Empty;

			Popularity = metadata.Popularity;

			LocalizedTitle = LibraryUtils.ConvertLocalizedTextToApi(metadata.LocalizedTitle, "albumTitle");
			LocalizedPerformedBy = LibraryUtils.ConvertLocalizedTextToApi(metadata.LocalizedAlbumArtist, "albumArtist");

			metaProductCode = metadata.ReleaseProductCode;
			metaGenres.AddAll(metadata.Genres);

			MetadataContentHash = metadata.ContentHash ?? 0;
		}

		//
		// Merge all of the data together
		//
		MergeKey = KeyNameHelper.DefaultMergeKey(Title);

		// The preferred side wins only if it has a value. For example, with prefer-local set, an
		// Empty local date and a metadata date, the metadata date is used.
		OriginalReleaseDate = preferLocalOriginalReleaseDate
			? localOriginalReleaseDate.HasValue ? localOriginalReleaseDate : metaOriginalReleaseDate
			: metaOriginalReleaseDate.HasValue ? metaOriginalReleaseDate : localOriginalReleaseDate;

		ReleaseDate = preferLocalReleaseDate
			? localReleaseDate.HasValue ? localReleaseDate : metaReleaseDate
			: metaReleaseDate.HasValue ? metaReleaseDate : localReleaseDate;

		// Same choice for labels, with "has a value" meaning a non-empty list; the chosen list is
		// copied into a new array.
		Labels = (preferLocalLabels
			? localLabels.Count > 0 ? localLabels : metaLabels
			: metaLabels.Count > 0 ? metaLabels : localLabels).ToArray();

		// A local performed-by that is not marked real is dropped whenever metadata has one. For
		// example, with prefer-local set, a local "A" that is not real and a metadata "B", the
		// result is "B".
		if (metaPerformedBy is not null && !localPerformedByIsReal)
			localPerformedBy = null;

		// When the local string will win, the metadata's localized variants are dropped with it.
		if (localPerformedBy is not null && preferLocalPerformedBy)
			LocalizedPerformedBy = null;

		PerformedBy = preferLocalPerformedBy
			? (localPerformedBy is not null ? localPerformedBy : metaPerformedBy)
			: (metaPerformedBy is not null ? metaPerformedBy : localPerformedBy);

		// Same rule for the title: a title that is not real loses to any metadata title, even when
		// prefer-local is set.
		if (metaTitle is not null && !localTitleIsReal)
			localTitle = null;

		if (localTitle is not null && preferLocalTitle)
			LocalizedTitle = null;

		Title = preferLocalTitle
			? (localTitle is not null ? localTitle : metaTitle)
			: (metaTitle is not null ? metaTitle : localTitle);

		// Null-coalescing choice: the preferred code is used if it is non-null, otherwise the
		// other one.
		ProductCode = preferLocalProductCode
			? localProductCode ?? metaProductCode
			: metaProductCode ?? localProductCode;

		// The metadata sort key is copied only when the chosen PerformedBy equals the metadata
		// string by value, including when both are null.
		if (PerformedBy == metaPerformedBy && metadata is not null)
			LastFirstPerformedBySortKey = metadata.LastFirstPerformedBySortKey;

		// The library setting is matched as an exact string, so any other value leaves
		// PreferLocalMainImage null.
		switch (settings.AlbumPreferLocalMainImage)
		{
			case "metadata":
			PreferLocalMainImage = false;
			break;
			case "local":
			PreferLocalMainImage = true;
			break;
			default:
			break;
		}

		// For most fields the overlay's ClearBase flag resets the value first, then a supplied
		// value overrides it. A value sent together with a clear therefore still wins.
		if (overlay is not null)
		{
			Timestamp = Math.Max(Timestamp, overlay.Timestamp ?? 0);

			if (overlay.ClearBaseProductCode == true)
				ProductCode = null;

			if (overlay.ProductCode is not null)
				ProductCode = overlay.ProductCode;

			if (overlay.ClearBaseRecordingStartDate == true)
				RecordingStartDate = NullDateValue.Empty;

			if (overlay.RecordingStartDate is not null)
				RecordingStartDate = overlay.RecordingStartDate.ToNullDateValue();

			if (overlay.ClearBaseRecordingEndDate == true)
				RecordingEndDate = NullDateValue.Empty;

			if (overlay.RecordingEndDate is not null)
				RecordingEndDate = overlay.RecordingEndDate.ToNullDateValue();

			if (overlay.ClearBaseReleaseDate == true)
				ReleaseDate = NullDateValue.Empty;

			if (overlay.ReleaseDate is not null)
				ReleaseDate = overlay.ReleaseDate.ToNullDateValue();

			if (overlay.ClearBaseOriginalReleaseDate == true)
				OriginalReleaseDate = NullDateValue.Empty;

			if (overlay.OriginalReleaseDate is not null)
				OriginalReleaseDate = overlay.OriginalReleaseDate.ToNullDateValue();

			if (overlay.Title is not null)
			{
				LocalizedTitle = null;
				Title = overlay.Title;
			}

			if (overlay.PerformedBy is not null)
			{
				LocalizedPerformedBy = null;
				PerformedBy = overlay.PerformedBy;
			}

			// Only the flag is recorded; LastFirstPerformedBySortKey itself is left as merged.
			if (overlay.ClearBaseLastFirstPerformedBySortKey == true)
			{
				ClearBaseLastFirstPerformedBySortKey = true;
			}

			if (overlay.LastFirstPerformedBySortKey is not null)
			{
				LastFirstPerformedBySortKey = overlay.LastFirstPerformedBySortKey;
			}

			// For example, base [1,2], add [3,2] and remove [1]: the concat gives [1,2,3,2], the
			// filter gives [2,3,2], and Distinct gives [2,3]. An id that is both added and removed
			// ends up absent.
			if (overlay.ClearBaseMainPerformerIds == true)
				MainPerformerIds = Array.Empty<long>();

			if (overlay.AddMainPerformerIds.Count + overlay.RemoveMainPerformerIds.Count > 0)
			{
				var added = overlay.AddMainPerformerIds.Select(x => TinySooid.Get(x));
				var removed = overlay.RemoveMainPerformerIds.Select(x => TinySooid.Get(x)).ToArray();

				RemoveMainPerformerIds = removed;
				MainPerformerIds = Enumerable.Concat(MainPerformerIds, added)
					.Where(x => !((ReadOnlySpan<long>)removed).Contains(x))
					.Distinct()
					.ToArray();
			}

			if (overlay.ClearBaseCredits == true)
				Credits = Array.Empty<CreditData>();

			// Same add, remove and distinct steps for credits. Set membership and Distinct both
			// rely on CreditData's equality.
			if (overlay.AddCredits.Count + overlay.RemoveCredits.Count > 0)
			{
				var added = overlay.AddCredits.Select(x => new CreditData(x));
				var removed = overlay.RemoveCredits.Select(x => new CreditData(x)).ToSet();

				RemoveCredits = removed.ToArray();
				Credits = Credits
					.Concat(added)
					.Where(x => !removed.Contains(x))
					.Distinct()
					.ToArray();
			}

			if (overlay.ClearBaseContainsExplicitContent == true)
				ContainsExplicitContent = false;

			if (overlay.ContainsExplicitContent is not null)
				ContainsExplicitContent = overlay.ContainsExplicitContent.Value;

			if (overlay.ClearBaseIsPick == true)
				IsPick = false;

			if (overlay.IsPick is not null)
				IsPick = overlay.IsPick.Value;

			if (overlay.ClearBaseIsLive == true)
				IsLive = false;

			if (overlay.IsLive is not null)
				IsLive = overlay.IsLive.Value;

			if (overlay.ClearBaseIsCompilation == true)
				IsCompilation = false;

			if (overlay.IsCompilation is not null)
				IsCompilation = overlay.IsCompilation.Value;

			if (overlay.ClearBaseIsBootleg == true)
				IsBootleg = false;

			if (overlay.IsBootleg is not null)
				IsBootleg = overlay.IsBootleg.Value;

			if (overlay.ClearBaseType == true)
				Type = AlbumType.Unknown;

			if (overlay.Type.HasValue)
				Type = overlay.Type.Value.ToApi();

			if (overlay.ClearBaseRating == true)
				Rating = 0;

			if (overlay.Rating is not null)
				Rating = overlay.Rating.Value;

			// Unlike the fields above, a clear here takes precedence over a supplied value because
			// of the else-if.
			if (overlay.ClearBasePreferLocalMainImage == true)
			{
				PreferLocalMainImage = null;
			}
			else if (overlay.PreferLocalMainImage is not null)
			{
				PreferLocalMainImage = overlay.PreferLocalMainImage!.Value;
			}

			if (overlay.ClearBaseLabels == true)
				Labels = Array.Empty<string>();

			// Labels are removed only on exact, case-sensitive string matches from the default
			// string comparer.
			if (overlay.AddLabels.Count + overlay.RemoveLabels.Count > 0)
			{
				var added = overlay.AddLabels;
				var removed = overlay.RemoveLabels.ToList();

				Labels = Enumerable.Concat(Labels, added)
					.Where(x => !removed.Contains(x))
					.Distinct()
					.ToArray();
			}

			// The image ids merge the same way as the performer ids. A removal also drops a
			// matching metadata cover id.
			if (overlay.ClearBaseImageIds == true)
				ImageIds = [];

			if (overlay.AddImageIds.Count + overlay.RemoveImageIds.Count > 0)
			{
				var added = overlay.AddImageIds;
				var removed = overlay.RemoveImageIds.ToList();

				ImageIds = Enumerable.Concat(ImageIds, added)
					.Where(x => !removed.Contains(x))
					.Distinct()
					.ToArray();
			}

			// The removal list is recorded whenever an overlay exists, even if it is empty.
			RemoveImageIds = overlay.RemoveImageIds.ToArray();

			ClearBaseMainImageId = overlay.ClearBaseMainImageId ?? false;
			MainImageId = overlay.MainImageId;

			if (overlay.IsUserHidden is not null)
				IsUserHidden = overlay.IsUserHidden.Value;

			UserClearBaseDuplicateOf = overlay.ClearBaseDuplicateOf ?? false;
			// The duplicate target goes through TinySooid.Get like the other ids.
			UserDuplicateOf = TinySooid.Get(overlay.DuplicateOf);

			if (overlay.ClearBaseVersion == true)
				Version = null;

			if (overlay.Version is not null)
				Version = overlay.Version;

			// Clearing and removing genres affect only the local tags and metadata genres. Overlay
			// additions go to editGenres afterwards, so a genre the overlay adds is kept even if
			// it is also in RemoveGenres.
			if (overlay.ClearBaseGenres == true)
			{
				tags.Clear();
				metaGenres.Clear();
			}

			if (overlay.RemoveGenres.Count > 0)
			{
				tags.RemoveAll(x => overlay.RemoveGenres.Contains(x));
				metaGenres.RemoveAll(x => overlay.RemoveGenres.Contains(x));
			}

			if (overlay.AddGenres.Count > 0)
				editGenres.AddAll(overlay.AddGenres);

			PreferLocalPerformanceGrouping = overlay.PreferLocalPerformanceGrouping;
			ClearBasePerformanceGrouping = overlay.ClearBasePerformanceGrouping;
		}
		else
		{
			// Without an overlay nothing was removed, so the array is just made non-null.
			RemoveImageIds = Array.Empty<long>();
		}

		// The settings decide whether each genre source is exposed; overlay additions are not
		// gated.
		LocalGenres = settings.UseLocalGenres ? tags.ToArray() : Array.Empty<string>();
		MetadataGenres = settings.UseMetadataGenres ? metaGenres.ToArray() : Array.Empty<string>();
		EditGenres = editGenres.ToArray();

		AlbumSettingsSeq = settings.AlbumSettingsSeq;

		// Aux file ids and the folder image come only from the local album, after every overlay
		// step.
		AuxFileIds = local.AuxFileIds.Select(x => TinySooid.Get(x)).ToArray();
		BestFolderImageId = local.BestFolderImageId;
	}

	/// <summary>
	/// Reads fields by position from the start of bb.Data. The order and the read call for each
	/// field must match ToByteBuffer exactly, or every later field is misread.
	/// </summary>
	public AlbumLiteData(ByteBuffer bb)
	{
		var data = bb.Data;
		var pos = 0;

		// The version is checked before any field is read, so a buffer in another layout is
		// rejected rather than misread.
		var version = BinaryHelper.ReadByte(data, ref pos);
		if (version != BinaryFormatVersion)
			throw new InvalidVersionException();

		AlbumId = BinaryHelper.ReadLong(data, ref pos);
		// ZalsabexAlbumId has two slots in the layout; the second read after SourceAlbumIds
		// overwrites this one. Reader and writer must both keep both slots for the offsets to line
		// up.
		ZalsabexAlbumId = BinaryHelper.ReadOptionalLong(data, ref pos);
		ClumpId = BinaryHelper.ReadGuid(data, ref pos);
		MainPerformerIds = BinaryHelper.ReadLongArray(data, ref pos);
		RemoveMainPerformerIds = BinaryHelper.ReadLongArray(data, ref pos);
		ContainsExplicitContent = BinaryHelper.ReadBoolean(data, ref pos);
		Title = BinaryHelper.ReadString(data, ref pos);
		MergeKey = BinaryHelper.ReadString(data, ref pos);
		Rating = BinaryHelper.ReadInteger(data, ref pos);
		IsPick = BinaryHelper.ReadBoolean(data, ref pos);
		IsLive = BinaryHelper.ReadBoolean(data, ref pos);
		IsCompilation = BinaryHelper.ReadBoolean(data, ref pos);
		IsBootleg = BinaryHelper.ReadBoolean(data, ref pos);
		OriginalReleaseDate = MusicBinaryHelper.ReadNullDateValue(data, ref pos);
		ReleaseDate = MusicBinaryHelper.ReadNullDateValue(data, ref pos);
		RecordingStartDate = MusicBinaryHelper.ReadNullDateValue(data, ref pos);
		RecordingEndDate = MusicBinaryHelper.ReadNullDateValue(data, ref pos);
		ImageIds = BinaryHelper.ReadLongArray(data, ref pos);
		RemoveImageIds = BinaryHelper.ReadLongArray(data, ref pos);
		ClearBaseMainImageId = BinaryHelper.ReadBoolean(data, ref pos);
		MainImageId = BinaryHelper.ReadOptionalLong(data, ref pos);
		PreferLocalMainImage = BinaryHelper.ReadOptionalBoolean(data, ref pos);
		ClearBasePreferLocalMainImage = BinaryHelper.ReadOptionalBoolean(data, ref pos);
		Labels = BinaryHelper.ReadStringList(data, ref pos);
		LocalGenres = BinaryHelper.ReadStringList(data, ref pos);
		MetadataGenres = BinaryHelper.ReadStringList(data, ref pos);
		EditGenres = BinaryHelper.ReadStringList(data, ref pos);
		Credits = MusicBinaryHelper.ReadCreditList(data, ref pos);
		RemoveCredits = MusicBinaryHelper.ReadCreditList(data, ref pos);
		AdditionalImagesRemaining = BinaryHelper.ReadInteger(data, ref pos);
		// Type is stored as a single byte and cast back to the enum.
		Type = (AlbumType)BinaryHelper.ReadByte(data, ref pos);
		SourceAlbumIds = BinaryHelper.ReadLongArray(data, ref pos);
		ZalsabexAlbumId = BinaryHelper.ReadOptionalLong(data, ref pos);
		Timestamp = BinaryHelper.ReadLong(data, ref pos);
		IsUserHidden = BinaryHelper.ReadBoolean(data, ref pos);
		UserClearBaseDuplicateOf = BinaryHelper.ReadBoolean(data, ref pos);
		UserDuplicateOf = BinaryHelper.ReadOptionalLong(data, ref pos);
		Version = BinaryHelper.ReadString(data, ref pos);
		ProductCode = BinaryHelper.ReadString(data, ref pos);
		PerformedBy = BinaryHelper.ReadOptionalString(data, ref pos);
		LastFirstPerformedBySortKey = BinaryHelper.ReadOptionalString(data, ref pos);
		ClearBaseLastFirstPerformedBySortKey = BinaryHelper.ReadBoolean(data, ref pos);
		MetadataContentHash = BinaryHelper.ReadLong(data, ref pos);
		AlbumSettingsSeq = BinaryHelper.ReadInteger(data, ref pos);
		AuxFileIds = BinaryHelper.ReadLongArray(data, ref pos);
		BestFolderImageId = BinaryHelper.ReadOptionalLong(data, ref pos);
		IsPrimaryVersion = BinaryHelper.ReadBoolean(data, ref pos);
		PreferLocalPerformanceGrouping = BinaryHelper.ReadOptionalBoolean(data, ref pos);
		ClearBasePerformanceGrouping = BinaryHelper.ReadOptionalBoolean(data, ref pos);
		ServiceId = BinaryHelper.ReadOptionalLong(data, ref pos);
		Popularity = BinaryHelper.ReadOptionalDouble(data, ref pos);
		UserTags = BinaryHelper.ReadStringList(data, ref pos);
		// The names passed here match the ones the merging constructor gives LibraryUtils for the
		// same fields.
		LocalizedTitle = MusicBinaryHelper.ReadLocalizedTextData(data, ref pos, "albumTitle");
		LocalizedPerformedBy = MusicBinaryHelper.ReadLocalizedTextData(data, ref pos, "albumArtist");
		Discs = MusicBinaryHelper.ReadDiscOverlayList(data, ref pos);
	}

	/// <summary>
	/// Hands each stored TinySooid id and image id to the operation: album, performer, credit,
	/// source, duplicate, service and disc references. A new id-bearing field is reported only if
	/// it is visited here.
	/// </summary>
	public void Vacuum(VacuumOperation op)
	{
		op.VisitTinySooid(AlbumId);

		foreach (long x in MainPerformerIds)
		{
			op.VisitTinySooid(x);
		}
		foreach (var x in RemoveMainPerformerIds)
		{
			op.VisitTinySooid(x);
		}
		foreach (var x in Credits)
		{
			op.VisitTinySooid(x.PerformerId);
		}
		foreach (var x in RemoveCredits)
		{
			op.VisitTinySooid(x.PerformerId);
		}
		foreach (var x in SourceAlbumIds)
		{
			op.VisitTinySooid(x);
		}

		// These are nullable and are passed to the visit overloads as they are.
		op.VisitTinySooid(UserDuplicateOf);
		op.VisitTinySooid(ServiceId);
		op.VisitTinySooid(ZalsabexAlbumId);

		foreach (var x in ImageIds)
		{
			op.VisitImage(x);
		}

		foreach (var x in RemoveImageIds)
		{
			op.VisitImage(x);
		}
		op.VisitImage(MainImageId);
		// Each disc can reference both an image and a linked album.
		foreach (var x in Discs)
		{
			op.VisitImage(x.ImageId);
			op.VisitTinySooid(x.LinkAlbumId);
		}
	}

	/// <summary>
	/// Writes the layout that the binary constructor reads: the format byte, then each field in a
	/// fixed order. Any added field must go at the same position in both methods.
	/// </summary>
	public ByteBuffer ToByteBuffer()
	{
		using (var bs = new ByteBufferStream())
		{
			// This byte comes first, so the reader can reject an unknown layout before reading
			// anything else.
			BinaryHelper.WriteByte(BinaryFormatVersion, bs);

			BinaryHelper.WriteLong(AlbumId, bs);
			BinaryHelper.WriteOptionalLong(ZalsabexAlbumId, bs);
			BinaryHelper.WriteGuid(ClumpId, bs);
			BinaryHelper.WriteLongArray(MainPerformerIds, bs);
			BinaryHelper.WriteLongArray(RemoveMainPerformerIds, bs);
			BinaryHelper.WriteBoolean(ContainsExplicitContent, bs);
			BinaryHelper.WriteString(Title, bs);
			BinaryHelper.WriteString(MergeKey, bs);
			BinaryHelper.WriteInteger(Rating, bs);
			BinaryHelper.WriteBoolean(IsPick, bs);
			BinaryHelper.WriteBoolean(IsLive, bs);
			BinaryHelper.WriteBoolean(IsCompilation, bs);
			BinaryHelper.WriteBoolean(IsBootleg, bs);
			MusicBinaryHelper.WriteNullDateValue(OriginalReleaseDate, bs);
			MusicBinaryHelper.WriteNullDateValue(ReleaseDate, bs);
			MusicBinaryHelper.WriteNullDateValue(RecordingStartDate, bs);
			MusicBinaryHelper.WriteNullDateValue(RecordingEndDate, bs);
			BinaryHelper.WriteLongArray(ImageIds, bs);
			BinaryHelper.WriteLongArray(RemoveImageIds, bs);
			BinaryHelper.WriteBoolean(ClearBaseMainImageId, bs);
			BinaryHelper.WriteOptionalLong(MainImageId, bs);
			BinaryHelper.WriteOptionalBoolean(PreferLocalMainImage, bs);
			BinaryHelper.WriteOptionalBoolean(ClearBasePreferLocalMainImage, bs);
			BinaryHelper.WriteStringList(Labels, bs);
			BinaryHelper.WriteStringList(LocalGenres, bs);
			BinaryHelper.WriteStringList(MetadataGenres, bs);
			BinaryHelper.WriteStringList(EditGenres, bs);
			MusicBinaryHelper.WriteCreditList(Credits, bs);
			MusicBinaryHelper.WriteCreditList(RemoveCredits, bs);
			BinaryHelper.WriteInteger(AdditionalImagesRemaining, bs);
			BinaryHelper.WriteByte((byte)Type, bs);
			BinaryHelper.WriteLongArray(SourceAlbumIds, bs);
			BinaryHelper.WriteOptionalLong(ZalsabexAlbumId, bs);
			BinaryHelper.WriteLong(Timestamp, bs);
			BinaryHelper.WriteBoolean(IsUserHidden, bs);
			BinaryHelper.WriteBoolean(UserClearBaseDuplicateOf, bs);
			BinaryHelper.WriteOptionalLong(UserDuplicateOf, bs);
			BinaryHelper.WriteOptionalString(Version, bs);
			BinaryHelper.WriteOptionalString(ProductCode, bs);
			BinaryHelper.WriteOptionalString(PerformedBy, bs);
			BinaryHelper.WriteOptionalString(LastFirstPerformedBySortKey, bs);
			BinaryHelper.WriteBoolean(ClearBaseLastFirstPerformedBySortKey, bs);
			BinaryHelper.WriteLong(MetadataContentHash, bs);
			BinaryHelper.WriteInteger(AlbumSettingsSeq, bs);
			BinaryHelper.WriteLongArray(AuxFileIds, bs);
			BinaryHelper.WriteOptionalLong(BestFolderImageId, bs);
			BinaryHelper.WriteBoolean(IsPrimaryVersion, bs);
			BinaryHelper.WriteOptionalBoolean(PreferLocalPerformanceGrouping, bs);
			BinaryHelper.WriteOptionalBoolean(ClearBasePerformanceGrouping, bs);
			BinaryHelper.WriteOptionalLong(ServiceId, bs);
			BinaryHelper.WriteOptionalDouble(Popularity, bs);
			BinaryHelper.WriteStringList(UserTags, bs);
			MusicBinaryHelper.WriteLocalizedTextData(LocalizedTitle, bs);
			MusicBinaryHelper.WriteLocalizedTextData(LocalizedPerformedBy, bs);
			MusicBinaryHelper.WriteDiscOverlayList(Discs, bs);

			// Retain is called inside the using block, before the stream is disposed.
			return bs.Buffer.Retain()!;
		}
	}
}
