/*
 * Builds a per-track record by merging a local file row, optional service metadata and an optional
 * per-track overlay under the library settings, and round-trips that record through a versioned
 * binary layout. The merging constructor works in layers: file facts first, then the volume
 * normalization source, import date, local-versus-metadata choices for title, numbers, dates and
 * credits, and finally overlay clears and overrides, which take precedence over everything before
 * them. After merging, it hashes the shareable fields into ComputeHash and derives clumping
 * invalidation keys from ClumpingData. The byte constructor and ToByteBuffer read and write the
 * same fields in the same order, guarded by BinaryFormatVersion, and on that path ClumpingData is
 * rebuilt lazily from stored bytes. Vacuum reports the held ids and image ids to a
 * VacuumOperation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Audio;
using Eldelin.Broker.Api;
using Eldelin.Broker.Modules.Core;
using Eldelin.Broker.Transport;
using Zalsabex;

namespace Eldelin.Broker.Music;

public class TrackLiteData
{ 
	/// <summary>
	/// Merging constructor. The overlay may be null and metadata may be null. local must be
	/// non-null, since it is dereferenced directly. Every property is fixed here, because all
	/// setters are private.
	/// </summary>
	public TrackLiteData(LibrarySettings settings, MusicDb.LocalTrack local, Msg.Metadata.Track metadata, MusicDb.TrackOverlay overlay)
	{
		TrackId = TinySooid.Get(local.TrackId);
		// Starts from the row's timestamp. An overlay can only raise it later, because Math.Max
		// keeps the later value.
		Timestamp = local.Timestamp ?? 0;
		// Stays empty unless the overlay carries add or remove credits.
		RemoveCredits = [];

		// With no stored internal create timestamp, the UTC import date's ticks are used instead.
		InternalCreateTimestamp = local.InternalCreateTimestamp ?? local.ImportDate.ToUtcDateTime().Ticks;
		StorageBackendId        = local.StorageBackendId;
		FileKey                 = TinySooid.Get(local.FileKey);
		IsDeleted               = local.IsDeleted       ?? false;
		Signature               = local.Signature == null ? null : new Base.SHA1Hash(local.Signature);
		ModificationTime        = local.ModificationTime;
		CreationTime            = local.CreationTime    ?? 0;
		FileSize                = local.FileSize;
		ClumpingPath            = local.ClumpingPath    ?? local.UserVisiblePath; // UserVisiblePath is a crufty name for our regular paths.
		// Copied from the settings passed in, not from the stored row.
		TrackSettingsSeq        = settings.TrackSettingsSeq;
		ClumpingSettingsSeq     = local.ClumpingSettingsSeq ?? 0;
		ComputeSettingsSeq      = local.ComputeSettingsSeq  ?? 0;
		ClumpingVersion         = local.ClumpingVersion;
		TagExtractVersion       = local.TagExtractVersion ?? 0;
		AlbumId                 = TinySooid.Get(local.AlbumId);
		AnalysisVersion         = local.AnalysisVersion;
		NoiseStartMs            = local.NoiseStartMs;
		NoiseEndMs              = local.NoiseEndMs;
		IsDts                   = local.IsDts ?? false;

		// ReplayGain counts only when the tag data exists and the library enables ReplayGain tags.
		// r128Exists is true for either an R128 analysis or a plain Gain value.
		bool   replayGainExists = local.LocalMetadata?.ReplayGainData != null && settings.TrackUseReplayGainTags;
		bool   r128Exists       = local.Gain != null || local.R128Data != null;

		// ReplayGain wins when it is preferred or when no analysis exists. Otherwise R128 is used,
		// then Gain, then None. Example: with tags present, TrackPreferReplayGainTags false and
		// R128Data set, the R128 branch is taken.
		if (replayGainExists && (settings.TrackPreferReplayGainTags || !r128Exists))
		{
			// A missing reference loudness defaults to -18, so diff = -23 - (-18) = -5, and a
			// tagged AlbumGainDb of -6.5 becomes -11.5. A tagged reference of -23 gives diff 0,
			// which leaves the tag gains unchanged.
			var offset = local.LocalMetadata.ReplayGainData.ReferenceLoudnessLUFS ?? -18d;
			var diff = -23d - offset;
			VolumeNormalizationDataSource = Api.VolumeNormalizationDataSource.ReplayGain;
			AlbumGain                     = local.LocalMetadata.ReplayGainData.AlbumGainDb + diff;
			// Peaks are converted from linear to dB only when tagged. Otherwise AlbumPeak and
			// TrackPeak stay null.
			if (local.LocalMetadata.ReplayGainData.AlbumPeakLinear != null)
				AlbumPeak                     = TransportUtil.LinearGainToDbGain((double)local.LocalMetadata.ReplayGainData.AlbumPeakLinear);
			TrackGain                     = local.LocalMetadata.ReplayGainData.TrackGainDb + diff;
			if (local.LocalMetadata.ReplayGainData.TrackPeakLinear != null)
				TrackPeak                     = TransportUtil.LinearGainToDbGain((double)local.LocalMetadata.ReplayGainData.TrackPeakLinear);
		}
		else if (local.R128Data != null)
		{
			VolumeNormalizationDataSource = Api.VolumeNormalizationDataSource.R128;
			// Example: Loudness -14 gives TrackGain -23 - (-14) = -9. TrackPeak is the largest of
			// the TruePeak values. This branch leaves album gain and peak null.
			TrackGain = -23d - local.R128Data.Loudness;
			TrackPeak = local.R128Data.TruePeak.Max();
		}
		else if (local.Gain != null)
		{
			VolumeNormalizationDataSource = Api.VolumeNormalizationDataSource.Gain;
			// Subtracts 5, the same shift the ReplayGain branch applies when no reference loudness
			// is tagged. For example, Gain 2 gives TrackGain -3.
			TrackGain = local.Gain - 5;
			TrackPeak = local.Peak;
		}
		else
		{
			// All gain and peak values stay null in this case.
			VolumeNormalizationDataSource = Api.VolumeNormalizationDataSource.None;
		}

		// Set whenever R128 data exists, even when another source supplied the gains.
		if (local.R128Data != null)
			LoudnessRange = local.R128Data.LoudnessRange;

		// Import date priority: the tagged import date if the setting allows it, then the service
		// import date for service tracks, then the settings-driven file time choice. An overlay
		// import date replaces all of these later.
		if (local.LocalMetadata is { } && settings.TrackImportDateUseImportDateTag && local.LocalMetadata.ImportDateTag is { })
		{
			ImportDate = local.LocalMetadata.ImportDateTag.ToUtcDateTime();
		}
        else if (local.ServiceId != null)
        {
            // Service tracks should always use the "import" date.
            ImportDate = local.ImportDate.ToUtcDateTime();
        }
		else
		{
	        // "file_creation_time" applies only when CreationTime is present. Otherwise it falls
	        // through to the stored import date. Stored file times are taken as DateTime ticks in
	        // UTC.
	        if (settings.TrackImportDateBehavior == "file_creation_time" && local.CreationTime.HasValue)
				ImportDate = new DateTime(local.CreationTime.Value, DateTimeKind.Utc);
	        else if (settings.TrackImportDateBehavior == "file_modification_time")
				ImportDate = new DateTime(local.ModificationTime, DateTimeKind.Utc);
	        else
				ImportDate = local.ImportDate.ToUtcDateTime();
		}
		MetadataLookupStatus        = local.MetadataLookupStatus;
		MetadataLookupStatusTimestamp = local.MetadataLookupStatusTimestamp;
		MetadataUpdateTimestamp       = local.MetadataUpdateTimestamp;
		// The lookup clump id is kept only together with a lookup status. Without a status it is
		// dropped.
		MetadataLookupClumpId         = MetadataLookupStatus == null ? null : local.MetadataLookupClumpId;
		MetadataTrackId             = TinySooid.Get(local.MetadataTrackId);
		OrganizedStorageVersion     = local.OrganizedStorageVersion;
		OrganizedStorageHash        = local.OrganizedStorageHash;
		EffectiveComputeVersion     = local.EffectiveComputeVersion ?? 0;
		EffectiveComputeHash        = SHA1Hash.Get(local.EffectiveComputeHash);
		IsCorrupt                   = local.IsCorrupt ?? false;
		// Packs format, sample rate, bits per sample and channel count into one int.
		Format                      = TinyFileFormat.Pack(local.Format, local.SampleRate, local.BitsPerSample, local.Channels);
		ChannelLayout               = StreamChannelLayoutUtils.Parse(local.ChannelLayout);
		// When the stored layout string parses to None, the layout is guessed from the channel
		// count.
		if (ChannelLayout == StreamChannelLayout.None)
			ChannelLayout = StreamChannelLayoutUtils.GuessChannelLayout(local.Channels);
		BitRate                     = local.BitRate;
		FrameCount                  = local.FrameCount;
		LengthMs                    = local.LengthMs;
		ServiceId                   = TinySooid.Get(local.ServiceId);
		AlbumServiceId              = TinySooid.Get(local.AlbumServiceId);
		ImageIds                    = local.ImageIds.ToArray();
		IsPodcast                   = local.IsPodcast ?? false;
		IsRadioBan                  = local.IsRadioBan ?? false;
		IsAudioBook                 = local.IsAudioBook ?? false;

		TrackRights = local.TidalTrackCopyright == null ? null :
			new TrackRightsData(local.TidalTrackCopyright);

		//
		// Test for settings in use.
		//

		bool preferLocalTrackNumbers = overlay?.PreferLocalTrackNumber ?? settings.TrackPreferLocalTrackNumber;
		// Each preference takes the overlay's per-track value when an overlay exists and that
		// value is non-null. Otherwise it uses the library setting.
		bool preferLocalMediaNumbers = overlay?.PreferLocalMediaNumber ?? settings.TrackPreferLocalMediaNumber;
		bool preferLocalTitle        = overlay?.PreferLocalTitle ?? settings.TrackPreferLocalTitle;
		bool preferLocalIsLive       = overlay?.PreferLocalIsLive ?? settings.TrackPreferLocalIsLive;
		bool preferLocalPerformanceLocation = overlay?.PreferLocalPerformanceLocation ?? settings.TrackPreferLocalPerformanceLocation;
		bool preferLocalPerformanceStartDate = overlay?.PreferLocalPerformanceStartDate ?? settings.TrackPreferLocalPerformanceStartDate;
		bool preferLocalPerformanceEndDate   = overlay?.PreferLocalPerformanceEndDate ?? settings.TrackPreferLocalPerformanceEndDate;

		//
		// Compute metadata etc.
		//

		string     localTitle                  = null;
		// Local and metadata candidates are collected separately, so the prefer flags below can
		// pick between them.
		string     metadataTitle               = null;
		bool       preferRealTitle             = false;

		bool?      localIsLive                 = null;
		bool?      metadataIsLive              = null;

		int?       localTrackNumber            = null;
		int?       metadataTrackNumber         = null;

		int?       localMediaNumber            = null;
		int?       metadataMediaNumber         = null;

		// NullDateValue.Empty marks a missing date. The resolution below tests HasValue rather
		// than null.
		NullDateValue localPerformanceStartDate = NullDateValue.Empty;
		NullDateValue localPerformanceEndDate   = NullDateValue.Empty;

		NullDateValue metadataPerformanceStartDate = NullDateValue.Empty;
		NullDateValue metadataPerformanceEndDate   = NullDateValue.Empty;

		string     localPerformanceLocation    = null;
		string     metadataPerformanceLocation = null;

		if (local.LocalMetadata != null)
		{
			// Always starts empty here. Only the metadata block below fills it.
			SourceTrackIds             = [];
			localTrackNumber           = local.LocalMetadata.TrackNumber;
			localMediaNumber           = local.LocalMetadata.MediaNumber;
			localTitle                 = local.LocalMetadata.Title;
			localIsLive                = local.LocalMetadata.IsLive;
			// The MQA rate stored on the row is preferred over the tagged one.
			MQASampleRate              = local.MQASampleRate ?? local.LocalMetadata.MQASampleRate;
			HasWorkPartTags            = local.LocalMetadata.WorkTag != null;
			localPerformanceStartDate  = local.LocalMetadata.PerformanceStartDate == null ? NullDateValue.Empty : local.LocalMetadata.PerformanceStartDate.ToNullDateValue();
			localPerformanceEndDate    = local.LocalMetadata.PerformanceEndDate == null ? NullDateValue.Empty : local.LocalMetadata.PerformanceEndDate.ToNullDateValue();
			localPerformanceLocation   = local.LocalMetadata.PerformanceLocation;
			preferRealTitle            = local.LocalMetadata.IsTitleReal ?? false;

			// Lyrics flags are set only when lyrics support is on. LRC additionally needs LRC
			// support.
			if (Config.LyricsSupported)
			{
				if (local.LocalMetadata.Lyrics != null)
					LyricsFlags |= TrackLyricsFlags.Has;

				if (Config.LRCLyricsSupported && local.LocalMetadata.LRC != null)
					LRCFlags |= TrackLyricsFlags.Has;
			}

			UserTags = local.LocalMetadata.UserTags.ToArray();
		}
		else
		{
			SourceTrackIds             = [];
			localTrackNumber           = null;
			localMediaNumber           = null;
			// With no local metadata the local title is an empty string, not null. If metadata
			// also gives no title, Title ends as "" rather than null.
			localTitle                 = "";
			localIsLive                = null;
			UserTags = [];
		}

		if (metadata != null)
		{
			// Replaces the empty SourceTrackIds set above.
			SourceTrackIds       = metadata.SourceTrackIds.Select(x => TinySooid.Get(x)).ToArray();
			ZalsabexTrackId          = TinySooid.Get(metadata.ZalsabexTrackId);
			// Example: Title "Song" with Version "Live" becomes "Song (Live)".
			metadataTitle        = metadata.Version == null ? metadata.Title : $"{metadata.Title} ({metadata.Version})";
			IsPick               = metadata.IsPick ?? false;
			if (Config.LyricsSupported)
				LyricsId             = TinySooid.Get(metadata.LyricsId);
			metadataTrackNumber  = metadata.TrackNumber;
			metadataMediaNumber  = metadata.MediaNumber;
			LengthSeconds        = metadata.LengthSeconds ?? 0;
			PartName             = metadata.PartName;
			// Blank or whitespace-only section names are stored as null.
			SectionName          = string.IsNullOrWhiteSpace(metadata.SectionName) ? null : metadata.SectionName;
			MetadataPerformanceId    = TinySooid.Get(metadata.PerformanceId);
			ContainsExplicitContent = metadata.ContainsExplicitContent ?? false;
			metadataIsLive       = metadata.IsLive;
			MetadataContentHash  = metadata.ContentHash ?? 0;
			metadataPerformanceLocation = metadata.PerformanceLocation;
			metadataPerformanceStartDate = LibraryUtils.GetStartDate(metadata);
			metadataPerformanceEndDate = LibraryUtils.GetEndDate(metadata);
			Popularity = metadata.Popularity;
			Isrc = metadata.Isrc;

			// The flag defaults to true. In that case a missing recording id falls back to the
			// Zalsabex track id, and the byte constructor applies the same fallback.
			if (Bits.Get("zalsabex.broker.core.use_trackid_for_recordingid").GetBool(true))
				RecordingId          = TinySooid.Get(metadata.ZalsabexRecordingId ?? metadata.ZalsabexTrackId);
			else
				RecordingId          = TinySooid.Get(metadata.ZalsabexRecordingId);
		}

		// Example: local title "track01" without IsTitleReal and metadata title "Song" leave only
		// "Song", even when preferLocalTitle is set.
		if (metadataTitle != null && !preferRealTitle)
			localTitle = null;

		//
		// Resolve track title, number, and pick bit.
		//

		Title           = preferLocalTitle        ? (localTitle ?? metadataTitle) : (metadataTitle ?? localTitle);
		// The prefer flag only orders the fallback chain. When neither side has a value, the
		// defaults are TrackNumber 0, MediaNumber 1 and IsLive false.
		TrackNumber     = preferLocalTrackNumbers ? (localTrackNumber ?? metadataTrackNumber ?? 0) : (metadataTrackNumber ?? localTrackNumber ?? 0);
		MediaNumber     = preferLocalMediaNumbers ? (localMediaNumber ?? metadataMediaNumber ?? 1) : (metadataMediaNumber ?? localMediaNumber ?? 1);
		IsLive          = preferLocalIsLive       ? (localIsLive ?? metadataIsLive ?? false) : (metadataIsLive ?? localIsLive ?? false);
		PerformanceLocation  = preferLocalPerformanceLocation ? (localPerformanceLocation ?? metadataPerformanceLocation) : (metadataPerformanceLocation ?? localPerformanceLocation);
		// NullDateValue is not nullable, so HasValue replaces the ?? chain used for the other
		// fields. Two empty dates yield Empty.
		PerformanceStartDate = preferLocalPerformanceStartDate ? (localPerformanceStartDate.HasValue ? localPerformanceStartDate : metadataPerformanceStartDate) : (metadataPerformanceStartDate.HasValue ? metadataPerformanceStartDate : localPerformanceStartDate);
		PerformanceEndDate   = preferLocalPerformanceEndDate   ? (localPerformanceEndDate.HasValue ? localPerformanceEndDate : metadataPerformanceEndDate) : (metadataPerformanceEndDate.HasValue ? metadataPerformanceEndDate : localPerformanceEndDate);

		//
		// Resolve credits.
		//

		IList<CreditData>   metadataComposerCredits = [];
		// The lists start empty so _ComputeCredits receives empty lists rather than null when a
		// source is missing.
		IList<CreditData>   metadataConductorCredits = [];
		IList<CreditData>   metadataProductionCredits = [];
		IList<CreditData>   metadataEnsembleCredits = [];
		IList<CreditData>   metadataPerformerCredits = [];
		IList<CreditData>   metadataMainPerformerCredits = [];

		IList<CreditData>   localComposerCredits = [];
		IList<CreditData>   localConductorCredits = [];
		IList<CreditData>   localProductionCredits = [];
		IList<CreditData>   localPerformerCredits = [];
		IList<CreditData>   localEnsembleCredits = [];
		IList<CreditData>   localMainPerformerCredits = [];

		// Extract metadata credits.

		if (metadata != null)
		{
			// Extract credits.
			var creditDatas = metadata.Credits.Select(x => new CreditData(x)).Where(x => x.Type != CreditType.None).ToList();
			
			// Credits of type None are dropped, and only these six types reach the merge.
			metadataComposerCredits        = creditDatas.Where(x => x.Type == CreditType.Composer).ToList();
			metadataConductorCredits       = creditDatas.Where(x => x.Type == CreditType.Conductor).ToList();
			metadataPerformerCredits       = creditDatas.Where(x => x.Type == CreditType.Performer).ToList();
			metadataProductionCredits      = creditDatas.Where(x => x.Type == CreditType.Production).ToList();
			metadataEnsembleCredits        = creditDatas.Where(x => x.Type == CreditType.Ensemble).ToList();
			metadataMainPerformerCredits   = creditDatas.Where(x => x.Type == CreditType.MainPerformer).ToList();
		}

		// Extract local credits

		if (local.LocalMetadata != null)
		{
			// Same split for credits tagged in the local file.
			var creditDatas = local.LocalMetadata.Credits.Select(x => new CreditData(x)).Where(x => x.Type != CreditType.None).ToList();

			localComposerCredits        = creditDatas.Where(x => x.Type == CreditType.Composer).ToList();
			localConductorCredits       = creditDatas.Where(x => x.Type == CreditType.Conductor).ToList();
			localPerformerCredits       = creditDatas.Where(x => x.Type == CreditType.Performer).ToList();
			localProductionCredits      = creditDatas.Where(x => x.Type == CreditType.Production).ToList();
			localEnsembleCredits		= creditDatas.Where(x => x.Type == CreditType.Ensemble).ToList();
			localMainPerformerCredits   = creditDatas.Where(x => x.Type == CreditType.MainPerformer).ToList();
		}

		// Compute how to merge local and service credits.

		var finalComposers      = _ComputeCredits(metadataComposerCredits, localComposerCredits,  settings.TrackPreferLocalComposerCredits);
		// Each credit type is merged independently under its own setting. For example, composers
		// can come from local tags while performers come from metadata.
		var finalConductors     = _ComputeCredits(metadataConductorCredits, localConductorCredits,   settings.TrackPreferLocalConductorCredits);
		var finalProductions    = _ComputeCredits(metadataProductionCredits, localProductionCredits, settings.TrackPreferLocalProductionCredits);
		var finalEnsemble       = _ComputeCredits(metadataEnsembleCredits, localEnsembleCredits,   settings.TrackPreferLocalEnsembleCredits);
		var finalPerformers     = _ComputeCredits(metadataPerformerCredits, localPerformerCredits, settings.TrackPreferLocalPerformerCredits);
		var finalMainPerformers = _ComputeCredits(metadataMainPerformerCredits, localMainPerformerCredits, settings.TrackPreferLocalMainPerformerCredits);

		// The fixed order is main performers, composers, conductors, ensemble, performers,
		// production. This order feeds both ComputeHash and the serialized credit list.
		Credits = finalMainPerformers
			.Concat(finalComposers)
			.Concat(finalConductors)
			.Concat(finalEnsemble)
			.Concat(finalPerformers)
			.Concat(finalProductions)
			.ToArray();

		// PerformanceId comes only from the row's computed value. MetadataPerformanceId is kept
		// separately.
		if (local.ComputedPerformanceId != null)
			PerformanceId = TinySooid.Get(local.ComputedPerformanceId);

		// The overlay runs last so that its values override everything resolved above. For each
		// field, the clear runs before the explicit value, so a set value wins over a clear.
		if (overlay != null)
		{
			// Takes the later of the row and overlay timestamps. A missing overlay timestamp
			// counts as 0.
			Timestamp = Math.Max(overlay.Timestamp ?? 0, Timestamp);
			if (overlay.ClearBaseMetadataTrackId == true)
				MetadataTrackId = null;
			if (overlay.MetadataTrackId != null)
			{
				MetadataTrackId = TinySooid.Get(overlay.MetadataTrackId.Value);
				// A track id pinned by the overlay also forces the lookup status to HOLD.
				MetadataLookupStatus = MusicDb.MetadataLookupStatus.HOLD;
			}
			if (overlay.ClearBasePerformanceId == true)
				PerformanceId = null;
			if (overlay.PerformanceId != null)
				PerformanceId = TinySooid.Get(overlay.PerformanceId.Value);
			// Clearing sets IsLive to false, because the property cannot hold an unknown value.
			if (overlay.ClearBaseIsLive == true)
				IsLive = false;
			if (overlay.IsLive != null)
				IsLive = overlay.IsLive.Value;
			if (overlay.Title != null)
				Title = overlay.Title;
			if (overlay.TrackNumber != null)
				TrackNumber = overlay.TrackNumber.Value;
			if (overlay.MediaNumber != null)
				MediaNumber = overlay.MediaNumber.Value;
			if (overlay.ImportDate != null)
				ImportDate = overlay.ImportDate.ToUtcDateTime();
			if (overlay.ClearBaseIsPick == true)
				IsPick = false;
			if (overlay.IsPick != null)
				IsPick = overlay.IsPick.Value;
			if (overlay.ClearBasePerformanceLocation == true)
				PerformanceLocation = null;
			if (overlay.PerformanceLocation != null)
				PerformanceLocation = overlay.PerformanceLocation;
			if (overlay.ClearBasePerformanceStartDate == true)
				PerformanceStartDate = NullDateValue.Empty;
			if (overlay.PerformanceStartDate != null)
				PerformanceStartDate = overlay.PerformanceStartDate.ToNullDateValue();
			if (overlay.ClearBasePerformanceEndDate == true)
				PerformanceEndDate = NullDateValue.Empty;
			if (overlay.PerformanceEndDate != null)
				PerformanceEndDate = overlay.PerformanceEndDate.ToNullDateValue();
			// The clear happens before adds, so credits added by the overlay survive a clear.
			if (overlay.ClearBaseCredits == true)
				Credits = [];
			// Adds are applied before removes, so a credit in both lists is removed. Example: base
			// [A, B], add [C], remove [B] gives [A, C]. Distinct then drops duplicates according
			// to CreditData equality.
			if (overlay.AddCredits.Count + overlay.RemoveCredits.Count > 0)
			{
				var addCredits = overlay.AddCredits.Select(x => new CreditData(x));
				var removeCredits = overlay.RemoveCredits.Select(x => new CreditData(x)).ToSet();
				// Kept so the removals are serialized and visited by Vacuum.
				RemoveCredits = [..removeCredits];

				Credits = Credits.Concat(addCredits).Where(x => !removeCredits.Contains(x)).Distinct().ToArray();
			}

			// With an overlay but no IsUserHidden value, the result is false. Without an overlay
			// it keeps its default, which is also false.
			IsUserHidden = overlay.IsUserHidden ?? false;
		}

		if (Config.LyricsSupported)
		{
			// The property pattern is false for a null overlay, so no null check is needed.
			if (overlay is { ClearBaseLyrics: true })
				LyricsFlags |= TrackLyricsFlags.ClearBase;

			if (overlay is { ClearBaseLRC: true })
				LRCFlags |= TrackLyricsFlags.ClearBase;

			if (Config.LRCLyricsSupported)
			{
				// PreferLocal is set for both lyrics and LRC only when LRC support is on.
				if (overlay?.PreferLocalLyrics ?? settings.TrackPreferLocalLyrics)
					LyricsFlags |= TrackLyricsFlags.PreferLocal;
				if (overlay?.PreferLocalLRC ?? settings.TrackPreferLocalLRC)
					LRCFlags |= TrackLyricsFlags.PreferLocal;
			}
		}

		// Compute a hash of the 'sharable' parts of track info, used to detect if a packeting of
		// a track can 'span' albums.

		using (var bbs = new ByteBufferStream())
		{
			// Computed after the overlay, so overlay edits to title, numbers or credits change
			// ComputeHash. The munged part and section names below are not part of it. The field
			// order written here must stay fixed, or every stored hash changes.
			BinaryHelper.WriteLong(AlbumId, bbs);
			BinaryHelper.WriteOptionalLong(MetadataPerformanceId, bbs);
			BinaryHelper.WriteString(Title, bbs);
			BinaryHelper.WriteOptionalInteger(MediaNumber, bbs);
			BinaryHelper.WriteOptionalInteger(TrackNumber, bbs);
			MusicBinaryHelper.WriteCreditList(Credits, bbs);

			ComputeHash = SHA1Hash.Compute(bbs.Buffer);
		}

		// Resolve 'munged' part/section names.

		if (local.MungedPartName != null)
			PartName = local.MungedPartName;

		// Munged names from the row override the metadata part and section names. This happens
		// after hashing.
		if (local.MungedSectionName != null)
			SectionName = local.MungedSectionName;

		// Built eagerly on this path. The byte constructor leaves this null and rebuilds it on
		// first access.
		_lazy_clumpingdata = new ClumpingData(local, overlay, metadata);

		// Compute invalidation keys.
		var primaryInvalidationKeys   = new List<SHA1Hash>();
		var secondaryInvalidationKeys = new List<SHA1Hash>();

		// With a service album id, the single key goes into both lists, and the names below are
		// ignored.
		if (ClumpingData.ServiceAlbumId is { })
		{
			// It's got a service album id; only invalidate when that changes.
			var hash = SHA1Hash.Compute(ClumpingData.ServiceAlbumId.Value.ToByteArray());
			secondaryInvalidationKeys.Add(hash);
			primaryInvalidationKeys.Add(hash);
		}
		else
		{
			// Classic algorithm.
			if (ClumpingData.ClumpingDirectory != null)
			{
				// The clumping directory's UTF-8 hash goes into both the primary and the secondary
				// keys.
				var hash = SHA1Hash.Compute(System.Text.Encoding.UTF8.GetBytes(ClumpingData.ClumpingDirectory!));
				secondaryInvalidationKeys.Add(hash);
				primaryInvalidationKeys.Add(hash);
			}

			// Album artist, album title and track artist contribute only when they are not a
			// various-artists string.
			if (ClumpingData.AlbumMainPerformer != null && !Munge.IsVariousArtistsString(ClumpingData.AlbumMainPerformer))
				primaryInvalidationKeys.Add(SHA1Hash.Compute(System.Text.Encoding.UTF8.GetBytes(KeyNameHelper.DefaultMergeKey(ClumpingData.AlbumMainPerformer, null))));

			// Album title and performers add primary-only keys, hashed from DefaultMergeKey.
			// Values that count as various-artists strings are skipped.
			if (ClumpingData.AlbumTitle != null && !Munge.IsVariousArtistsString(ClumpingData.AlbumTitle))
				primaryInvalidationKeys.Add(SHA1Hash.Compute(System.Text.Encoding.UTF8.GetBytes(KeyNameHelper.DefaultMergeKey(ClumpingData.AlbumTitle, null))));

			if (ClumpingData.TrackMainPerformer != null && !Munge.IsVariousArtistsString(ClumpingData.TrackMainPerformer))
				primaryInvalidationKeys.Add(SHA1Hash.Compute(System.Text.Encoding.UTF8.GetBytes(KeyNameHelper.DefaultMergeKey(ClumpingData.TrackMainPerformer, null))));
		}

		// Both arrays can be empty, for example with no service album id, no directory, and all
		// names missing or various-artists.
		PrimaryClumpingInvalidationKeys   = primaryInvalidationKeys.ToArray();
		SecondaryClumpingInvalidationKeys = secondaryInvalidationKeys.ToArray();
	}

	/// <summary>
	/// Picks one credit list per type. "local" returns the local list if non-empty, otherwise the
	/// metadata list. "merge" returns the union with local first. Any other value, including null,
	/// prefers metadata and falls back to local. Outside "merge", the input list itself is
	/// returned, not a copy.
	/// </summary>
	private IList<CreditData> _ComputeCredits(IList<CreditData> metadata, IList<CreditData> local, string preferlocal_setting)
	{
		if (preferlocal_setting == "local")
		{
			if (local.Count > 0)
				return local;
			else
				return metadata;
		}

		if (preferlocal_setting == "merge")
		{
			// Example: local [A] and metadata [A, B] merge to [A, B], with duplicates judged by
			// CreditData equality.
			return local.Concat(metadata).Distinct().ToList();
		}

		if (metadata.Count > 0)
			return metadata;
		else
			return local;
	}

	/// <summary>
	/// Reads from the buffer's Data array through the byte-array constructor.
	/// </summary>
	public TrackLiteData(ByteBuffer bb)
		: this(bb.Data)
	{
	}

	/// <summary>
	/// Reads fields in exactly the order ToByteBuffer writes them. Any field added, removed or
	/// reordered must change both methods and BinaryFormatVersion, or stored buffers are misread.
	/// </summary>
	public TrackLiteData(byte[] r)
	{
		int offset = 0;
		var version = BinaryHelper.ReadByte(r, ref offset);
		// Buffers written with any other format version are rejected rather than parsed.
		if (version != BinaryFormatVersion) throw new InvalidVersionException($"{version}");

		TrackId                                   = BinaryHelper.ReadLong(r, ref offset);
		ZalsabexTrackId                               = BinaryHelper.ReadOptionalLong(r, ref offset);
		Timestamp                                 = BinaryHelper.ReadLong(r, ref offset);
		InternalCreateTimestamp                   = BinaryHelper.ReadLong(r, ref offset);
		SourceTrackIds                            = BinaryHelper.ReadLongArray(r, ref offset);
		// ToByteBuffer writes ZalsabexTrackId in this slot as well, so this read keeps the offsets
		// aligned, and its value is the one kept.
		ZalsabexTrackId                               = BinaryHelper.ReadOptionalLong(r, ref offset);
		StorageBackendId                          = BinaryHelper.ReadGuid(r, ref offset);
		FileKey                                   = BinaryHelper.ReadLong(r, ref offset);
		IsDeleted                                 = BinaryHelper.ReadBoolean(r, ref offset);
		Signature                                 = MusicBinaryHelper.ReadOptionalSHA1Hash(r, ref offset);
		ModificationTime                          = BinaryHelper.ReadLong(r, ref offset);
		CreationTime                              = BinaryHelper.ReadLong(r, ref offset);
		FileSize                                  = BinaryHelper.ReadOptionalLong(r, ref offset);
		ClumpingPath                              = BinaryHelper.ReadOptionalString(r, ref offset);
		Title                                     = BinaryHelper.ReadString(r, ref offset);
		IsPick                                    = BinaryHelper.ReadBoolean(r, ref offset);
		LyricsId                                  = BinaryHelper.ReadOptionalLong(r, ref offset);
		TrackNumber                               = BinaryHelper.ReadInteger(r, ref offset);
		MediaNumber                               = BinaryHelper.ReadInteger(r, ref offset);
		LengthSeconds                             = BinaryHelper.ReadInteger(r, ref offset);
		PartName                                  = BinaryHelper.ReadString(r, ref offset);
		SectionName                               = BinaryHelper.ReadString(r, ref offset);
		Isrc                                      = BinaryHelper.ReadString(r, ref offset);
		Credits                                   = MusicBinaryHelper.ReadCreditList(r, ref offset);
		RemoveCredits                             = MusicBinaryHelper.ReadCreditList(r, ref offset);
		PerformanceId                             = BinaryHelper.ReadOptionalLong(r, ref offset);
		ContainsExplicitContent                   = BinaryHelper.ReadBoolean(r, ref offset);
		ClumpingVersion                           = BinaryHelper.ReadInteger(r, ref offset);
		TagExtractVersion                         = BinaryHelper.ReadInteger(r, ref offset);
		AlbumId                                   = BinaryHelper.ReadLong(r, ref offset);
		ComputeHash                               = MusicBinaryHelper.ReadSHA1Hash(r, ref offset);
		EffectiveComputeVersion                   = BinaryHelper.ReadInteger(r, ref offset);
		EffectiveComputeHash                      = MusicBinaryHelper.ReadOptionalSHA1Hash(r, ref offset);
		MetadataPerformanceId                         = BinaryHelper.ReadOptionalLong(r, ref offset);
		IsPodcast                                 = BinaryHelper.ReadBoolean(r, ref offset);
		IsRadioBan                                = BinaryHelper.ReadBoolean(r, ref offset);
		IsAudioBook                               = BinaryHelper.ReadBoolean(r, ref offset);
		IsLive                                    = BinaryHelper.ReadBoolean(r, ref offset);
		TrackRights                               = MusicBinaryHelper.ReadOptionalTrackRights(r, ref offset);
		PerformanceLocation                       = BinaryHelper.ReadOptionalString(r, ref offset);
		PerformanceStartDate                      = MusicBinaryHelper.ReadNullDateValue(r, ref offset);
		PerformanceEndDate                        = MusicBinaryHelper.ReadNullDateValue(r, ref offset);
		AnalysisVersion                           = BinaryHelper.ReadOptionalPositiveInteger(r, ref offset);
		NoiseStartMs                              = BinaryHelper.ReadOptionalPositiveInteger(r, ref offset);
		NoiseEndMs                                = BinaryHelper.ReadOptionalPositiveInteger(r, ref offset);
		// Stored as a single byte and cast back to the enum.
		VolumeNormalizationDataSource             = (Api.VolumeNormalizationDataSource)BinaryHelper.ReadByte(r, ref offset);
		TrackGain                                 = BinaryHelper.ReadOptionalDouble(r, ref offset);
		TrackPeak                                 = BinaryHelper.ReadOptionalDouble(r, ref offset);
		AlbumGain                                 = BinaryHelper.ReadOptionalDouble(r, ref offset);
		AlbumPeak                                 = BinaryHelper.ReadOptionalDouble(r, ref offset);
		IsDts                                     = BinaryHelper.ReadOptionalBoolean(r, ref offset);
		LoudnessRange                             = BinaryHelper.ReadOptionalDouble(r, ref offset);
		ImportDate                                = BinaryHelper.ReadDateTime(r, ref offset);
		// Mirrors the merging constructor's flag, so a missing recording id falls back to the
		// Zalsabex track id when the flag is on.
		if (Bits.Get("zalsabex.broker.core.use_trackid_for_recordingid").GetBool(true))
			RecordingId                               = BinaryHelper.ReadOptionalLong(r, ref offset) ?? ZalsabexTrackId;
		else
			RecordingId                               = BinaryHelper.ReadOptionalLong(r, ref offset);
		// Byte codes: 0 means no status, 1 WAIT_FOR_CLUMP_CHANGE, 2 COMPLETE, 3 HOLD. Any other
		// byte reads as no status.
		MetadataLookupStatus                      = (BinaryHelper.ReadByte(r, ref offset)) switch
		{
			1 => MusicDb.MetadataLookupStatus.WAIT_FOR_CLUMP_CHANGE,
			2 => MusicDb.MetadataLookupStatus.COMPLETE,
			3 => MusicDb.MetadataLookupStatus.HOLD,
			_ => null
		};
		MetadataLookupStatusTimestamp             = BinaryHelper.ReadOptionalLong(r, ref offset);
		MetadataUpdateTimestamp                   = BinaryHelper.ReadOptionalLong(r, ref offset);
		MetadataLookupClumpId                     = BinaryHelper.ReadOptionalGuid(r, ref offset);
		MetadataTrackId                           = BinaryHelper.ReadOptionalLong(r, ref offset);
		OrganizedStorageVersion                   = BinaryHelper.ReadOptionalPositiveInteger(r, ref offset);
		// The hash bytes are present in the buffer only when a storage version was written.
		if (OrganizedStorageVersion != null) OrganizedStorageHash = BinaryHelper.ReadByteArray(r, ref offset);
		IsCorrupt                                 = BinaryHelper.ReadBoolean(r, ref offset);
		Format                                    = BinaryHelper.ReadInteger(r, ref offset);
		ChannelLayout                             = (StreamChannelLayout)BinaryHelper.ReadInteger(r, ref offset);
		BitRate                                   = BinaryHelper.ReadOptionalInteger(r, ref offset);
		FrameCount                                = BinaryHelper.ReadOptionalLong(r, ref offset);
		LengthMs                                  = BinaryHelper.ReadInteger(r, ref offset);
		ServiceId                                 = BinaryHelper.ReadOptionalLong(r, ref offset);
		AlbumServiceId                            = BinaryHelper.ReadOptionalLong(r, ref offset);
		ImageIds                                  = BinaryHelper.ReadLongArray(r, ref offset);
		IsUserHidden                              = BinaryHelper.ReadBoolean(r, ref offset);
		MQASampleRate                             = BinaryHelper.ReadOptionalPositiveInteger(r, ref offset);
		PrimaryClumpingInvalidationKeys           = MusicBinaryHelper.ReadSHA1HashList(r, ref offset);
		SecondaryClumpingInvalidationKeys         = MusicBinaryHelper.ReadSHA1HashList(r, ref offset);
		MetadataContentHash                       = BinaryHelper.ReadLong(r, ref offset);
		HasWorkPartTags                           = BinaryHelper.ReadBoolean(r, ref offset);
		TrackSettingsSeq                          = BinaryHelper.ReadInteger(r, ref offset);
		ClumpingSettingsSeq                       = BinaryHelper.ReadInteger(r, ref offset);
		ComputeSettingsSeq                        = BinaryHelper.ReadInteger(r, ref offset);
		// Raw clumping bytes are kept and decoded only when ClumpingData is first accessed.
		_lazy_clumpingbytes                       = BinaryHelper.ReadByteArray(r, ref offset);
		LyricsFlags                               = (TrackLyricsFlags)BinaryHelper.ReadInteger(r, ref offset);
		LRCFlags                                  = (TrackLyricsFlags)BinaryHelper.ReadInteger(r, ref offset);
		Popularity                                = BinaryHelper.ReadOptionalDouble(r, ref offset);
		UserTags                                  = BinaryHelper.ReadStringList(r, ref offset);
	}

	/// <summary>
	/// Serializes every stored field after the version byte, in the order the byte constructor
	/// reads them.
	/// </summary>
	public ByteBuffer ToByteBuffer()
	{
		using var bbs = new ByteBufferStream();

		BinaryHelper.WriteByte(BinaryFormatVersion, bbs);
		BinaryHelper.WriteLong(TrackId, bbs);
		BinaryHelper.WriteOptionalLong(ZalsabexTrackId, bbs);
		BinaryHelper.WriteLong(Timestamp, bbs);
		BinaryHelper.WriteLong(InternalCreateTimestamp, bbs);
		BinaryHelper.WriteLongArray(SourceTrackIds, bbs);
		BinaryHelper.WriteOptionalLong(ZalsabexTrackId, bbs);
		BinaryHelper.WriteGuid(StorageBackendId, bbs);
		BinaryHelper.WriteLong(FileKey, bbs);
		BinaryHelper.WriteBoolean(IsDeleted, bbs);
		MusicBinaryHelper.WriteOptionalSHA1Hash(Signature, bbs);
		BinaryHelper.WriteLong(ModificationTime, bbs);
		BinaryHelper.WriteLong(CreationTime, bbs);
		BinaryHelper.WriteOptionalLong(FileSize, bbs);
		BinaryHelper.WriteOptionalString(ClumpingPath, bbs);
		BinaryHelper.WriteString(Title, bbs);
		BinaryHelper.WriteBoolean(IsPick, bbs);
		BinaryHelper.WriteOptionalLong(LyricsId, bbs);
		BinaryHelper.WriteInteger(TrackNumber, bbs);
		BinaryHelper.WriteInteger(MediaNumber, bbs);
		BinaryHelper.WriteInteger(LengthSeconds, bbs);
		BinaryHelper.WriteOptionalString(PartName, bbs);
		BinaryHelper.WriteOptionalString(SectionName, bbs);
		BinaryHelper.WriteOptionalString(Isrc, bbs);
		MusicBinaryHelper.WriteCreditList(Credits, bbs);
		MusicBinaryHelper.WriteCreditList(RemoveCredits, bbs);
		BinaryHelper.WriteOptionalLong(PerformanceId, bbs);
		BinaryHelper.WriteBoolean(ContainsExplicitContent, bbs);
		BinaryHelper.WriteInteger(ClumpingVersion, bbs);
		BinaryHelper.WriteInteger(TagExtractVersion, bbs);
		BinaryHelper.WriteLong(AlbumId, bbs);
		MusicBinaryHelper.WriteSHA1Hash(ComputeHash, bbs);
		BinaryHelper.WriteInteger(EffectiveComputeVersion, bbs);
		MusicBinaryHelper.WriteOptionalSHA1Hash(EffectiveComputeHash, bbs);
		BinaryHelper.WriteOptionalLong(MetadataPerformanceId, bbs);
		BinaryHelper.WriteBoolean(IsPodcast, bbs);
		BinaryHelper.WriteBoolean(IsRadioBan, bbs);
		BinaryHelper.WriteBoolean(IsAudioBook, bbs);
		BinaryHelper.WriteBoolean(IsLive, bbs);
		MusicBinaryHelper.WriteOptionalTrackRights(TrackRights, bbs);
		BinaryHelper.WriteOptionalString(PerformanceLocation, bbs);
		MusicBinaryHelper.WriteNullDateValue(PerformanceStartDate, bbs);
		MusicBinaryHelper.WriteNullDateValue(PerformanceEndDate, bbs);
		BinaryHelper.WriteOptionalPositiveInteger(AnalysisVersion, bbs);
		BinaryHelper.WriteOptionalPositiveInteger(NoiseStartMs, bbs);
		BinaryHelper.WriteOptionalPositiveInteger(NoiseEndMs, bbs);
		BinaryHelper.WriteByte((byte)VolumeNormalizationDataSource, bbs);
		BinaryHelper.WriteOptionalDouble(TrackGain, bbs);
		BinaryHelper.WriteOptionalDouble(TrackPeak, bbs);
		BinaryHelper.WriteOptionalDouble(AlbumGain, bbs);
		BinaryHelper.WriteOptionalDouble(AlbumPeak, bbs);
		BinaryHelper.WriteOptionalBoolean(IsDts, bbs);
		BinaryHelper.WriteOptionalDouble(LoudnessRange, bbs);
		BinaryHelper.WriteDateTime(ImportDate, bbs);
		BinaryHelper.WriteOptionalLong(RecordingId, bbs);
		// Writes the same byte codes the byte constructor decodes. An enum value outside the three
		// known ones throws ArgumentException.
		if (MetadataLookupStatus == null) BinaryHelper.WriteByte(0, bbs);
		else switch (MetadataLookupStatus!.Value)
		{
			case MusicDb.MetadataLookupStatus.WAIT_FOR_CLUMP_CHANGE: BinaryHelper.WriteByte(1, bbs); break;
			case MusicDb.MetadataLookupStatus.COMPLETE: BinaryHelper.WriteByte(2, bbs); break;
			case MusicDb.MetadataLookupStatus.HOLD: BinaryHelper.WriteByte(3, bbs); break;
			default: throw new ArgumentException();
		}
		BinaryHelper.WriteOptionalLong(MetadataLookupStatusTimestamp, bbs);
		BinaryHelper.WriteOptionalLong(MetadataUpdateTimestamp, bbs);
		BinaryHelper.WriteOptionalGuid(MetadataLookupClumpId, bbs);
		BinaryHelper.WriteOptionalLong(MetadataTrackId, bbs);
		BinaryHelper.WriteOptionalPositiveInteger(OrganizedStorageVersion, bbs);
		// Written only alongside a storage version, matching the conditional read.
		if (OrganizedStorageVersion != null) BinaryHelper.WriteByteArray(OrganizedStorageHash, bbs);
		BinaryHelper.WriteBoolean(IsCorrupt, bbs);
		BinaryHelper.WriteInteger(Format, bbs);
		BinaryHelper.WriteInteger((int)ChannelLayout, bbs);
		BinaryHelper.WriteOptionalInteger(BitRate, bbs);
		BinaryHelper.WriteOptionalLong(FrameCount, bbs);
		BinaryHelper.WriteInteger(LengthMs, bbs);
		BinaryHelper.WriteOptionalLong(ServiceId, bbs);
		BinaryHelper.WriteOptionalLong(AlbumServiceId, bbs);
		BinaryHelper.WriteLongArray(ImageIds, bbs);
		BinaryHelper.WriteBoolean(IsUserHidden, bbs);
		BinaryHelper.WriteOptionalPositiveInteger(MQASampleRate, bbs);
		MusicBinaryHelper.WriteSHA1HashList(PrimaryClumpingInvalidationKeys, bbs);
		MusicBinaryHelper.WriteSHA1HashList(SecondaryClumpingInvalidationKeys, bbs);
		BinaryHelper.WriteLong(MetadataContentHash, bbs);
		BinaryHelper.WriteBoolean(HasWorkPartTags, bbs);
		BinaryHelper.WriteInteger(TrackSettingsSeq, bbs);
		BinaryHelper.WriteInteger(ClumpingSettingsSeq, bbs);
		BinaryHelper.WriteInteger(ComputeSettingsSeq, bbs);
		// Accessing ClumpingData builds it from the stored bytes first when this record came from
		// a buffer.
		BinaryHelper.WriteByteArray(ClumpingData.ToByteArray(), bbs);
		BinaryHelper.WriteInteger((int)LyricsFlags, bbs);
		BinaryHelper.WriteInteger((int)LRCFlags, bbs);
		BinaryHelper.WriteOptionalDouble(Popularity, bbs);
		BinaryHelper.WriteStringList(UserTags, bbs);

		return bbs.Buffer.Retain();
	}

	//
	// VacuumOperation
	//

	public void Vacuum(VacuumOperation op)
	{
		// Each id held in a TinySooid-based field, including those inside credits and remove
		// credits, is reported, and image ids go through VisitImage.
		op.VisitTinySooid(TrackId);
		foreach (var sourceTrackId in SourceTrackIds) op.VisitTinySooid(sourceTrackId);
		op.VisitTinySooid(ZalsabexTrackId);
		op.VisitTinySooid(FileKey);
		op.VisitTinySooid(LyricsId);
		foreach (var credit in Credits) op.VisitTinySooid(credit.PerformerId);
		foreach (var credit in RemoveCredits) op.VisitTinySooid(credit.PerformerId);
		op.VisitTinySooid(PerformanceId);
		op.VisitTinySooid(AlbumId);
		op.VisitTinySooid(MetadataPerformanceId);
		op.VisitTinySooid(MetadataTrackId);
		op.VisitTinySooid(ServiceId);
		op.VisitTinySooid(AlbumServiceId);
		foreach (var imageId in ImageIds) op.VisitImage(imageId);
	}

	//
	// Public members
	//
	public long TrackId { get; private set; }
	public long? RecordingId { get; private set; }
	public long Timestamp { get; private set; }
	public long InternalCreateTimestamp { get; private set; }
	public long[] SourceTrackIds { get; private set; }
	public long? ZalsabexTrackId { get; private set; }
	public Guid StorageBackendId { get; private set; }
	public long FileKey { get; private set; }
	public bool IsDeleted { get; private set; }
	public SHA1Hash? Signature { get; private set; }
	public long ModificationTime { get; private set; }
	public long CreationTime { get; private set; }
	public long? FileSize { get; private set; }
	public string ClumpingPath { get; private set; }
	public string Title { get; private set; }
	public bool IsPick { get; private set; }
	public long? LyricsId { get; private set; }
	/// <summary>
	/// Combines Has from local tags, ClearBase from the overlay and PreferLocal from overlay or
	/// settings.
	/// </summary>
	public TrackLyricsFlags LyricsFlags { get; private set; }
	public TrackLyricsFlags LRCFlags { get; private set; }
	public bool PreferLocalLyrics { get; private set; }
	public bool PreferLocalLRC { get; private set; }
	public int TrackNumber { get; private set; }
	public int MediaNumber { get; private set; }
	public int LengthSeconds { get; private set; }
	public string PartName { get; private set; }
	public string SectionName { get; private set; }
	public string Isrc { get; private set; }
	public CreditData[] Credits { get; private set; }
	public CreditData[] RemoveCredits { get; private set; }
	public long? PerformanceId { get; private set; }
	public bool ContainsExplicitContent { get; private set; }
	public bool IsPodcast { get; private set; }
	public bool IsRadioBan { get; private set; }
	public bool IsAudioBook { get; private set; }
	public bool IsLive { get; private set; }
	public TrackRightsData TrackRights { get; private set; }
	public string PerformanceLocation { get; private set; }
	public NullDateValue PerformanceStartDate { get; private set; }
	public NullDateValue PerformanceEndDate { get; private set; }
	public int ClumpingVersion { get; private set; }
	public long AlbumId { get; private set; }
	public int TagExtractVersion { get; private set; }
	/// <summary>
	/// SHA-1 of album id, metadata performance id, title, media number, track number and credits,
	/// taken after overlay edits.
	/// </summary>
	public SHA1Hash ComputeHash { get; private set; }
	public int EffectiveComputeVersion { get; private set; }
	public SHA1Hash? EffectiveComputeHash { get; private set; }
	public long? MetadataPerformanceId { get; private set; }
	public int? AnalysisVersion { get; private set; }
	public int? NoiseStartMs { get; private set; }
	public int? NoiseEndMs { get; private set; }
	public bool? IsDts { get; private set; }
	public Api.VolumeNormalizationDataSource VolumeNormalizationDataSource { get; private set; }
	public double? TrackGain { get; private set; }
	public double? TrackPeak { get; private set; }
	public double? AlbumGain { get; private set; }
	public double? AlbumPeak { get; private set; }
	public double? LoudnessRange { get; private set; }
	public DateTime ImportDate { get; private set; }
	public MusicDb.MetadataLookupStatus? MetadataLookupStatus { get; private set; }
	public long? MetadataLookupStatusTimestamp { get; private set; }
	public long? MetadataUpdateTimestamp { get; private set; }
	public Guid? MetadataLookupClumpId { get; private set; }
	public long? MetadataTrackId { get; private set; }
	public int? OrganizedStorageVersion { get; private set; }
	public byte[] OrganizedStorageHash { get; private set; }
	public bool IsCorrupt { get; private set; }
	public int Format { get; private set; }
	public StreamChannelLayout ChannelLayout { get; private set; }
	public int? BitRate { get; private set; }
	public long? FrameCount { get; private set; }
	public int LengthMs { get; private set; }
	public int? MQASampleRate { get; private set; }
	public long? ServiceId { get; private set; }
	public long? AlbumServiceId { get; private set; }
	public long[] ImageIds { get; private set; }
	public bool IsUserHidden { get; private set; }
	/// <summary>
	/// Primary keys include the name-based keys. Secondary keys hold only the service album id or
	/// clumping directory key.
	/// </summary>
	public SHA1Hash[] PrimaryClumpingInvalidationKeys { get; private set; }
	public SHA1Hash[] SecondaryClumpingInvalidationKeys { get; private set; }
	public long MetadataContentHash { get; private set; }
	public bool HasWorkPartTags { get; private set; }
	public int TrackSettingsSeq { get; private set; }
	public int ClumpingSettingsSeq { get; private set; }
	public int ComputeSettingsSeq { get; private set; }
	public double? Popularity { get; private set; }
	public string[] UserTags { get; private set; }

	/// <summary>
	/// Set only by the byte constructor. It stays null for records built by merging.
	/// </summary>
	byte[] _lazy_clumpingbytes { get; set; }
	public ClumpingData ClumpingData
	{
		get
		{
			// Cached after the first build, so later reads reuse the same instance.
			if (_lazy_clumpingdata != null) return _lazy_clumpingdata;
			_lazy_clumpingdata = new ClumpingData(ClumpingPath, _lazy_clumpingbytes);
			return _lazy_clumpingdata;
		}
	}
	ClumpingData _lazy_clumpingdata;
	/// <summary>
	/// Returns null for records built by the merging constructor.
	/// </summary>
	public byte[] ClumpingDataBytes => _lazy_clumpingbytes;

	public string ClumpingDirectory         => ClumpingData.ClumpingDirectory;

	/// <summary>
	/// Checked on read and written first. Must change whenever the binary field layout changes.
	/// </summary>
	public const byte BinaryFormatVersion = 80;
}
