/*
 * Builds one compact record per track by merging a local file row, optional service metadata and
 * an optional user overlay under the library settings, and stores and loads that record as a
 * versioned binary blob. The merging constructor works in a fixed order. It takes file facts
 * first, then picks a loudness source and an import date. Next it resolves each
 * local-versus-metadata field and the credits, and then applies the overlay overrides. Only after
 * that does it derive ComputeHash, the clumping data and the invalidation keys from the final
 * values. The byte-array constructor and ToByteBuffer must walk the fields in exactly the same
 * order, guarded by a leading version byte. ClumpingData is either built directly during merging
 * or rebuilt lazily from the stored path and bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;

using Zalsabex;
using Zalsabex.Audio;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using static Zalsabex.Broker.Modules.Core;
using Zalsabex.Broker.Transport;

namespace Zalsabex.Broker.Music {

  /// <summary>
  /// All properties have private setters, so an instance's values come only from one of the two
  /// constructors and never change afterwards.
  /// </summary>
  public class TrackLiteData {
    /// <summary>
    /// ToByteBuffer writes this as the first byte, and the byte-array constructor rejects any other
    /// value. Any change to the field order in either method must therefore keep the two methods
    /// and this number in step.
    /// </summary>
    public const byte BinaryFormatVersion = 85;
    /// <summary>
    /// The merging constructor sets this. The byte-array constructor leaves it null, so the
    /// ClumpingData getter builds it from ClumpingPath and the stored bytes on first access.
    /// </summary>
    private ClumpingData _lazy_clumpingdata;

    /// <summary>
    /// Dereferences settings and local unconditionally. Metadata, overlay and local.LocalMetadata
    /// may each be null, and every use of them below is guarded accordingly.
    /// </summary>
    public TrackLiteData(LibrarySettings settings, MusicDb.LocalTrack local, Eldelin.Msg.Metadata.Track metadata, MusicDb.TrackOverlay overlay)
      {
      TrackId = TinySooid.Get(local.TrackId);
      // This is only the starting value: an overlay can raise it later, because the larger of the
      // two timestamps is kept.
      Timestamp = local.Timestamp ?? 0;
      // Starts empty and is replaced only when an overlay carries credit additions or removals.
      RemoveCredits = new CreditData[0];
      // When the row has no explicit internal create timestamp, the import date's UTC ticks stand
      // in for it.
      if (local.InternalCreateTimestamp != null)
        { InternalCreateTimestamp = local.InternalCreateTimestamp.Value; }
      else
        { InternalCreateTimestamp = local.ImportDate.ToUtcDateTime().Ticks; }
      StorageBackendId = local.StorageBackendId;
      FileKey = TinySooid.Get(local.FileKey);
      IsDeleted = local.IsDeleted ?? false;
      Signature = local.Signature == null ? null : new SHA1Hash(local.Signature);
      ModificationTime = local.ModificationTime;
      CreationTime = local.CreationTime ?? 0;
      FileSize = local.FileSize;
      // Falls back to the user-visible path when the row has no dedicated clumping path.
      ClumpingPath = local.ClumpingPath ?? local.UserVisiblePath;
      // TrackSettingsSeq comes from the settings passed in, while the clumping and compute
      // sequence numbers come from the stored row, defaulting to 0.
      TrackSettingsSeq = settings.TrackSettingsSeq;
      ClumpingSettingsSeq = local.ClumpingSettingsSeq ?? 0;
      ComputeSettingsSeq = local.ComputeSettingsSeq ?? 0;
      ClumpingVersion = local.ClumpingVersion;
      TagExtractVersion = local.TagExtractVersion ?? 0;
      AlbumId = TinySooid.Get(local.AlbumId);
      AnalysisVersion = local.AnalysisVersion;
      NoiseStartMs = local.NoiseStartMs;
      NoiseEndMs = local.NoiseEndMs;
      IsDts = local.IsDts ?? false;

      // Tag-based loudness is a candidate only when local tags exist, they carry ReplayGain data,
      // and the library allows ReplayGain tags.
      bool preferRG = (local.LocalMetadata != null)
                   && (local.LocalMetadata.ReplayGainData != null)
                   && settings.TrackUseReplayGainTags;

      // Counts as computed if either the ReplayGain-style gain or the R128 measurement is present
      // on the row.
      bool hasComputed = local.Gain != null || local.R128Data != null;

      // Tags win when they are explicitly preferred or when nothing was computed. For example,
      // with tags allowed but not preferred and R128 data present, control falls to the R128
      // branch instead.
      if (preferRG && (settings.TrackPreferReplayGainTags || !hasComputed))
        {
        var rg = local.LocalMetadata.ReplayGainData;

        // A missing reference loudness is treated as -18. That gives gainAdjust = -23 - (-18) =
        // -5, so a tag track gain of -3 dB is stored as -8 dB. A tag reference of -23 gives an
        // adjustment of 0.
        double trackRefLUFS = rg.ReferenceLoudnessLUFS ?? -18;
        double gainAdjust   = -23 - trackRefLUFS;

        VolumeNormalizationDataSource = VolumeNormalizationDataSource.ReplayGainTags;
        // Album gain and album peak are only ever filled in this branch. The R128, computed-gain
        // and None branches leave them null.
        AlbumGain = rg.AlbumGainDb + gainAdjust;

        if (rg.AlbumPeakLinear != null)
          { AlbumPeak = TransportUtil.LinearGainToDbGain(rg.AlbumPeakLinear.Value); }

        TrackGain = rg.TrackGainDb + gainAdjust;

        if (rg.TrackPeakLinear != null)
          { TrackPeak = TransportUtil.LinearGainToDbGain(rg.TrackPeakLinear.Value); }
        }
      else if (local.R128Data != null)
        {
        VolumeNormalizationDataSource = VolumeNormalizationDataSource.ZalsabexR128;
        // The gain that brings the measured loudness to -23. For example, a loudness of -14 gives
        // a gain of -9.
        TrackGain = (-23 - local.R128Data.Loudness);
        // Uses the largest of the measured true-peak values as the single track peak.
        TrackPeak = local.R128Data.TruePeak.Max();
        }
      else if (local.Gain != null)
        {
        VolumeNormalizationDataSource = VolumeNormalizationDataSource.ZalsabexReplayGain;
        // Shifted down by 5 dB, the same offset the tag branch applies when the tag reference is
        // the default -18.
        TrackGain = (local.Gain - 5);
        TrackPeak = local.Peak;
        }
      else
        {
        // With no source, TrackGain and TrackPeak stay null.
        VolumeNormalizationDataSource = VolumeNormalizationDataSource.None;
        }

      // The loudness range is taken from R128 data whenever it exists, even when the gain itself
      // came from tags.
      if (local.R128Data != null)
        {
        LoudnessRange = local.R128Data.LoudnessRange;
        }

      // Import date precedence runs as follows. First comes the tag, when the setting allows it.
      // Service tracks then keep the stored import date. After that comes the file creation or
      // modification time, chosen by the behavior string, and finally the stored import date. With
      // "file_creation_time" but no creation time, the chain skips the modification-time branch
      // and ends at the stored date.
      if (local.LocalMetadata != null && settings.TrackImportDateUseImportDateTag && local.LocalMetadata.ImportDateTag != null)
        {
        ImportDate = local.LocalMetadata.ImportDateTag.ToUtcDateTime();
        }
      else if (local.ServiceId != null)
        {
        ImportDate = local.ImportDate.ToUtcDateTime();
        }
      else if (settings.TrackImportDateBehavior == "file_creation_time" && local.CreationTime != null)
        {
        // The stored value is used as tick counts and is marked as UTC.
        ImportDate = new DateTime(local.CreationTime.Value, DateTimeKind.Utc);
        }
      else if (settings.TrackImportDateBehavior == "file_modification_time" )
        {
        ImportDate = new DateTime(local.ModificationTime, DateTimeKind.Utc);
        }
      else
        { ImportDate = local.ImportDate.ToUtcDateTime(); }

      MetadataLookupStatus = local.MetadataLookupStatus;
      MetadataLookupStatusTimestamp = local.MetadataLookupStatusTimestamp;
      MetadataUpdateTimestamp = local.MetadataUpdateTimestamp;
      // The lookup clump id is kept only when a lookup status exists; without a status it is
      // dropped to null.
      MetadataLookupClumpId = MetadataLookupStatus == null ? null : local.MetadataLookupClumpId;
      MetadataTrackId = TinySooid.Get(local.MetadataTrackId);
      OrganizedStorageVersion = local.OrganizedStorageVersion;
      OrganizedStorageHash = local.OrganizedStorageHash;
      EffectiveComputeVersion = local.EffectiveComputeVersion ?? 0;
      EffectiveComputeHash = SHA1Hash.Get(local.EffectiveComputeHash);
      IsCorrupt = local.IsCorrupt ?? false;
      // Packs format, sample rate, bit depth and channel count into the single Int32 that is later
      // serialized as Format.
      Format = TinyFileFormat.Pack(local.Format, local.SampleRate, local.BitsPerSample, local.Channels);
      ChannelLayout = StreamChannelLayoutUtils.Parse(local.ChannelLayout);
      // A layout that parses as Unknown is replaced by one guessed from the channel count.
      if (ChannelLayout == StreamChannelLayout.Unknown) { ChannelLayout = StreamChannelLayoutUtils.GuessChannelLayout(local.Channels); }
      BitRate = local.BitRate;
      FrameCount = local.FrameCount;
      LengthMs = local.LengthMs;
      ServiceId = TinySooid.Get(local.ServiceId);
      AlbumServiceId = TinySooid.Get(local.AlbumServiceId);
      ImageIds = local.ImageIds.ToArray();
      IsPodcast = local.IsPodcast ?? false;
      IsRadioBan = local.IsRadioBan ?? false;
      IsAudioBook = local.IsAudioBook ?? false;
      TrackRights = (local.TidalTrackCopyright == null) ? null : new TrackRightsData(local.TidalTrackCopyright);

      // Each preference uses the overlay's value when an overlay exists and sets it, and otherwise
      // the library setting. A null overlay field means the setting applies.
      Boolean preferLocalTrackNumber = overlay == null ? settings.TrackPreferLocalTrackNumber : overlay.PreferLocalTrackNumber ?? settings.TrackPreferLocalTrackNumber;
      Boolean preferLocalMediaNumber = overlay == null ? settings.TrackPreferLocalMediaNumber : overlay.PreferLocalMediaNumber ?? settings.TrackPreferLocalMediaNumber;
      Boolean preferLocalTitle = overlay == null ? settings.TrackPreferLocalTitle : overlay.PreferLocalTitle ?? settings.TrackPreferLocalTitle;
      Boolean preferLocalIsLive = overlay == null ? settings.TrackPreferLocalIsLive : overlay.PreferLocalIsLive ?? settings.TrackPreferLocalIsLive;
      Boolean preferLocalPerformanceLocation = overlay == null ? settings.TrackPreferLocalPerformanceLocation : overlay.PreferLocalPerformanceLocation ?? settings.TrackPreferLocalPerformanceLocation;
      Boolean preferLocalPerformanceStartDate = overlay == null ? settings.TrackPreferLocalPerformanceStartDate : overlay.PreferLocalPerformanceStartDate ?? settings.TrackPreferLocalPerformanceStartDate;
      Boolean preferLocalPerformanceEndDate = overlay == null ? settings.TrackPreferLocalPerformanceEndDate : overlay.PreferLocalPerformanceEndDate ?? settings.TrackPreferLocalPerformanceEndDate;

      // These locals hold each source's candidate value separately, so that the final pick below
      // can follow the per-field preference.
      String local_title = null;
      String metadata_title = null;

      Boolean title_is_real = false;

      Boolean? local_islive = null;
      Boolean? metadata_islive = null;

      Int32? local_tracknumber = null;
      Int32? metadata_tracknumber = null;

      Int32? local_mediatrackcount = null;
      Int32? metadata_mediatrackcount = null;

      // Missing dates are represented by NullDateValue.Empty rather than null, and the selection
      // below tests them with HasValue.
      NullDateValue local_startdate = NullDateValue.Empty;
      NullDateValue metadata_startdate = NullDateValue.Empty;
      NullDateValue local_enddate = NullDateValue.Empty;
      NullDateValue metadata_enddate = NullDateValue.Empty;

      string local_performancelocation = null;
      string metadata_performancelocation = null;

      if (local.LocalMetadata != null)
        {
        // Starts empty here and is replaced only if service metadata is present.
        SourceTrackIds = new long[0];
        local_tracknumber = local.LocalMetadata.TrackNumber;
        // The tag's media number is held in the media-track-count local and resolved into
        // MediaNumber below.
        local_mediatrackcount = local.LocalMetadata.MediaNumber;
        local_title = local.LocalMetadata.Title;
        AlbumTitleTag = local.LocalMetadata.AlbumTitleTag;
        DiscSubtitleTag = local.LocalMetadata.DiscSubtitleTag;
        ReleaseDateTag = local.LocalMetadata.ReleaseDateTag == null ? NullDateValue.Empty : local.LocalMetadata.ReleaseDateTag.ToNullDateValue();
        local_islive = local.LocalMetadata.IsLive;
        // A sample rate stored on the row takes precedence over the one read from the tags.
        MQASampleRate = local.MQASampleRate ?? local.LocalMetadata.MQASampleRate;
        HasWorkPartTags = local.LocalMetadata.WorkTag != null;

        local_startdate  = local.LocalMetadata.PerformanceStartDate == null ? NullDateValue.Empty : local.LocalMetadata.PerformanceStartDate.ToNullDateValue();
        local_enddate    = local.LocalMetadata.PerformanceEndDate == null ? NullDateValue.Empty : local.LocalMetadata.PerformanceEndDate.ToNullDateValue();
        local_performancelocation = local.LocalMetadata.PerformanceLocation;

        // Used below to decide whether a tag title may compete with the metadata title at all.
        title_is_real = local.LocalMetadata.IsTitleReal ?? false;

        // Lyric presence flags are only set when lyrics are supported, and LRC additionally
        // requires LRC support.
        if (Config.LyricsSupported)
          {
          if (local.LocalMetadata.Lyrics != null)
            { LyricsFlags |= TrackLyricsFlags.Has; }

          if (Config.LRCLyricsSupported && local.LocalMetadata.LRC != null)
            { LRCFlags |= TrackLyricsFlags.Has; }
          }

        UserTags = local.LocalMetadata.UserTags.ToArray();
        }
      else
        {
        SourceTrackIds = new long[0];
        local_tracknumber = null;
        local_mediatrackcount = null;
        // An empty string rather than null: if metadata is also absent, the final Title resolves
        // to "" instead of null.
        local_title = "";
        local_islive = null;
        UserTags = new string[0];
        }

      if (metadata != null)
        {
        // Replaces the empty array set above, so the ids come only from metadata when it exists.
        SourceTrackIds = metadata.SourceTrackIds.Select(x => TinySooid.Get(x)).ToArray();
        ZalsabexTrackId = TinySooid.Get(metadata.ZalsabexTrackId);
        // A version is appended in parentheses. For example, the title "Song" with version "Live"
        // becomes "Song (Live)".
        if (metadata.Version != null)
          metadata_title = metadata.Title + " (" + metadata.Version + ")";
        else
          metadata_title = metadata.Title;
        IsPick = metadata.IsPick ?? false;
        // Without lyrics support, LyricsId stays null even if the metadata has one.
        if (Config.LyricsSupported)
          {
          LyricsId = TinySooid.Get(metadata.LyricsId);
          }
        metadata_tracknumber = metadata.TrackNumber;
        metadata_mediatrackcount = metadata.MediaNumber;
        MediaTitle = metadata.MediaTitle;
        LengthSeconds = metadata.LengthSeconds ?? 0;
        PartName = metadata.PartName;
        // A blank or whitespace-only section name is normalized to null.
        SectionName = String.IsNullOrWhiteSpace(metadata.SectionName)
                      ? null
                      : metadata.SectionName;
        MetadataPerformanceId = TinySooid.Get(metadata.PerformanceId);
        ContainsExplicitContent = metadata.ContainsExplicitContent ?? false;
        metadata_islive = metadata.IsLive;
        MetadataContentHash = metadata.ContentHash ?? 0;
        metadata_performancelocation = metadata.PerformanceLocation;

        metadata_startdate = LibraryUtils.GetStartDate(metadata);
        metadata_enddate = LibraryUtils.GetEndDate(metadata);

        Popularity = metadata.Popularity;
        Isrc = metadata.Isrc;

        // With the bit on (the default is true), the recording id falls back to the track id when
        // metadata lacks one. With it off, a missing recording id stays null.
        if (Bits.Get("zalsabex.broker.core.use_trackid_for_recordingid").GetBool(true))
          {
          RecordingId = TinySooid.Get(metadata.ZalsabexRecordingId ?? metadata.ZalsabexTrackId);
          }
        else
          {
          RecordingId = TinySooid.Get(metadata.ZalsabexRecordingId);
          }
        }

      // Whenever a metadata title exists, a tag title survives only if it is flagged as real.
      // Preferring local titles therefore keeps the tag title only in that case.
      if (metadata_title != null && !title_is_real)
        { local_title = null; }

      // For example: prefer-local is on, the tag title is "01 track" but not flagged as real, and
      // the metadata title is "Song". The tag title was nulled above, so Title becomes "Song".
      Title = preferLocalTitle ? (local_title ?? metadata_title) : (metadata_title ?? local_title);
      // When neither source has a value, the fallbacks are: track number 0, media number 1, and
      // IsLive false.
      TrackNumber = preferLocalTrackNumber ? local_tracknumber ?? metadata_tracknumber ?? 0 : metadata_tracknumber ?? local_tracknumber ?? 0;
      MediaNumber = preferLocalMediaNumber ? local_mediatrackcount ?? metadata_mediatrackcount ?? 1 : metadata_mediatrackcount ?? local_mediatrackcount ?? 1;
      IsLive = preferLocalIsLive ? local_islive ?? metadata_islive ?? false : metadata_islive ?? local_islive ?? false;
      PerformanceLocation = preferLocalPerformanceLocation ? local_performancelocation ?? metadata_performancelocation : metadata_performancelocation ?? local_performancelocation;
      // Dates are chosen by HasValue instead of null-coalescing, because empty dates are values
      // and not nulls.
      PerformanceStartDate = preferLocalPerformanceStartDate ? local_startdate.HasValue ? local_startdate : metadata_startdate : metadata_startdate.HasValue ? metadata_startdate : local_startdate;
      PerformanceEndDate   = preferLocalPerformanceEndDate ? local_enddate.HasValue ? local_enddate : metadata_enddate : metadata_enddate.HasValue ? metadata_enddate : local_enddate;
      {
      IList<CreditData> md_composer = new CreditData[0];
      IList<CreditData> md_leaddancer = new CreditData[0];
      IList<CreditData> md_conductor = new CreditData[0];
      IList<CreditData> md_performer = new CreditData[0];
      IList<CreditData> md_production = new CreditData[0];
      IList<CreditData> md_ensemble = new CreditData[0];

      if (metadata != null)
        {
        // Credits of Unknown type are dropped before the lists are split by type.
        var creditsRaw = metadata.Credits.Select(x => new CreditData(x)).Where(x => x.Type != CreditType.Unknown).ToList();
        md_composer  = creditsRaw.Where(x => x.Type == CreditType.Composer).ToList();
        md_leaddancer  = creditsRaw.Where(x => x.Type == CreditType.Performer).ToList();
        md_conductor = creditsRaw.Where(x => x.Type == CreditType.Conductor).ToList();
        md_performer = creditsRaw.Where(x => x.Type == CreditType.Performer).ToList();
        md_production = creditsRaw.Where(x => x.Type == CreditType.Production).ToList();
        md_ensemble = creditsRaw.Where(x => x.Type == CreditType.Ensemble).ToList();
        }

      IList<CreditData> l_composer = new CreditData[0];
      IList<CreditData> l_leaddancer = new CreditData[0];
      IList<CreditData> l_conductor = new CreditData[0];
      IList<CreditData> l_performer = new CreditData[0];
      IList<CreditData> l_production = new CreditData[0];
      IList<CreditData> l_ensemble = new CreditData[0];

      if (local.LocalMetadata != null)
        {
        // Local tag credits are split the same way as the metadata credits, so the two sources can
        // be compared type by type.
        var creditsRaw = local.LocalMetadata.Credits.Select(x => new CreditData(x)).Where(x => x.Type != CreditType.Unknown).ToList();

        l_composer = creditsRaw.Where(x => x.Type == CreditType.Composer).ToList();
        l_leaddancer = creditsRaw.Where(x => x.Type == CreditType.Performer).ToList();
        l_conductor = creditsRaw.Where(x => x.Type == CreditType.Conductor).ToList();
        l_performer = creditsRaw.Where(x => x.Type == CreditType.Performer).ToList();
        l_production = creditsRaw.Where(x => x.Type == CreditType.Production).ToList();
        l_ensemble = creditsRaw.Where(x => x.Type == CreditType.Ensemble).ToList();
        }

      // Each credit type is resolved independently with its own preference setting, so composers
      // can come from tags while performers come from metadata.
      IList<CreditData> composers = _ComputeCredits(md_composer, l_composer, settings.TrackPreferLocalComposerCredits);
      IList<CreditData> conductors = _ComputeCredits(md_conductor, l_conductor, settings.TrackPreferLocalConductorCredits);
      IList<CreditData> production = _ComputeCredits(md_production, l_production, settings.TrackPreferLocalProductionCredits);
      IList<CreditData> ensembles = _ComputeCredits(md_ensemble, l_ensemble, settings.TrackPreferLocalEnsembleCredits);
      IList<CreditData> performers = _ComputeCredits(md_performer, l_performer, settings.TrackPreferLocalPerformerCredits);
      IList<CreditData> leaddancers = _ComputeCredits(md_leaddancer, l_leaddancer, settings.TrackPreferLocalMainPerformerCredits);

      // This concatenation order also fixes the order in which credits feed ComputeHash below, so
      // reordering it changes the hash.
      Credits = leaddancers.Concat(composers).Concat(conductors).Concat(ensembles).Concat(performers).Concat(production).ToArray();

      }

      // Only a non-null computed id is applied. The overlay below may still clear or replace it.
      if (local.ComputedPerformanceId != null)
        { PerformanceId = TinySooid.Get(local.ComputedPerformanceId); }

      if (overlay != null)
        {
        // Keeps the later of the row and overlay timestamps.
        Timestamp = Math.Max(overlay.Timestamp ?? 0, Timestamp);

        // Clears run before sets, so when an overlay both clears a value and supplies a new one,
        // the new value wins.
        if (overlay.ClearBaseMetadataTrackId == true)
          {
          MetadataTrackId = null;
          }
        if (overlay.MetadataTrackId != null)
          {
          MetadataTrackId = TinySooid.Get(overlay.MetadataTrackId.Value);
          // Must have a track id for it to be matched
          MetadataLookupStatus = MusicDb.MetadataLookupStatus.Success;
          }

        if (overlay.SourceMetadataAlbumId != null)
          {
          SourceMetadataAlbumId = TinySooid.Get(overlay.SourceMetadataAlbumId.Value);
          }
        if (overlay.ZalsabexMemberAlbumId != null)
          {
          ZalsabexMemberAlbumId = TinySooid.Get(overlay.ZalsabexMemberAlbumId.Value);
          }
        if (overlay.ClearBasePerformanceId == true)
          {
          PerformanceId = null;
          }
        if (overlay.PerformanceId != null)
          {
          PerformanceId = TinySooid.Get(overlay.PerformanceId.Value);
          }
        // For example, ClearBaseIsLive true with IsLive null yields false. If IsLive is also
        // given, its value replaces that false.
        if (overlay.ClearBaseIsLive == true)
          {
          IsLive = false;
          }
        if (overlay.IsLive != null)
          {
          IsLive = overlay.IsLive.Value;
          }
        if (overlay.Title != null)
          {
          Title = overlay.Title;
          }
        if (overlay.TrackNumber != null)
          {
          TrackNumber = overlay.TrackNumber.Value;
          }
        if (overlay.MediaNumber != null)
          {
          MediaNumber = overlay.MediaNumber.Value;
          }
        if (overlay.ImportDate != null)
          {
          ImportDate = overlay.ImportDate.ToUtcDateTime();
          }
        if (overlay.ClearBaseIsPick == true)
          {
          IsPick = false;
          }
        if (overlay.IsPick != null)
          {
          IsPick = overlay.IsPick.Value;
          }
        if (overlay.ClearBasePerformanceLocation == true)
          {
          PerformanceLocation = null;
          }
        if (overlay.PerformanceLocation != null)
          {
          PerformanceLocation = overlay.PerformanceLocation;
          }
        if (overlay.ClearBasePerformanceStartDate == true)
          {
          PerformanceStartDate = NullDateValue.Empty;
          }
        if (overlay.PerformanceStartDate != null)
          {
          PerformanceStartDate = overlay.PerformanceStartDate.ToNullDateValue();
          }
        if (overlay.ClearBasePerformanceEndDate == true)
          {
          PerformanceEndDate = NullDateValue.Empty;
          }
        if (overlay.PerformanceEndDate != null)
          {
          PerformanceEndDate = overlay.PerformanceEndDate.ToNullDateValue();
          }
        // Clearing happens before additions, so added credits survive a base clear.
        if (overlay.ClearBaseCredits == true)
          {
          Credits = new CreditData[0];
          }
        // Example: base [A, B], add [C, B], remove [A]. The concatenation gives A, B, C, B;
        // filtering drops A; Distinct yields [B, C]. Matching relies on CreditData equality.
        if ((overlay.AddCredits.Count + overlay.RemoveCredits.Count) > 0)
          {
          var adds = overlay.AddCredits.Select(x => new CreditData(x));
          var removes = overlay.RemoveCredits.Select(x => new CreditData(x)).ToSet();
          // Removals are recorded only in this branch. When the overlay has neither adds nor
          // removes, RemoveCredits keeps the empty array from the start.
          RemoveCredits = removes.ToArray();
          Credits = Credits.Concat(adds).Where(x => !removes.Contains(x)).Distinct().ToArray();
          }
        // Comes only from the overlay; without an overlay it stays false.
        IsUserHidden = overlay.IsUserHidden ?? false;
        }

      if (Config.LyricsSupported)
        {
        if (overlay != null && overlay.ClearBaseLyrics == true)
          {
          LyricsFlags |= TrackLyricsFlags.ClearBase;
          }

        if (overlay != null && overlay.ClearBaseLRC == true)
          {
          LRCFlags |= TrackLyricsFlags.ClearBase;
          }

        if (Config.LRCLyricsSupported)
          {
          // When the overlay is null or leaves the preference unset, the library setting decides.
          if (overlay?.PreferLocalLyrics ?? settings.TrackPreferLocalLyrics)
            {
            LyricsFlags |= TrackLyricsFlags.PreferLocal;
            }
          if (overlay?.PreferLocalLRC ?? settings.TrackPreferLocalLRC)
            {
            LRCFlags |= TrackLyricsFlags.PreferLocal;
            }
          }
        }

      // Hashes the final album id, metadata performance id, title, media number, track number and
      // credits. Because this runs after the overlay, user edits to these fields change the hash.
      using (var clumpingBytesStream = new ByteBufferStream())
        {
        BinaryHelper.WriteLong(AlbumId, clumpingBytesStream);
        BinaryHelper.WriteOptionalLong(MetadataPerformanceId, clumpingBytesStream);
        BinaryHelper.WriteString(Title, clumpingBytesStream);
        BinaryHelper.WriteOptionalInteger(MediaNumber, clumpingBytesStream);
        BinaryHelper.WriteOptionalInteger(TrackNumber, clumpingBytesStream);
        MusicBinaryHelper.WriteCreditList(Credits, clumpingBytesStream);
        ComputeHash = SHA1Hash.Compute(clumpingBytesStream.Buffer);
        }

      // Munged part and section names are applied after the hash, so they never influence
      // ComputeHash.
      if (local.MungedPartName != null)
        PartName = local.MungedPartName;
      if (local.MungedSectionName != null)
        SectionName = local.MungedSectionName;

      // Built from the raw inputs rather than from the merged properties.
      _lazy_clumpingdata = new ClumpingData(local, overlay, metadata);

      List<SHA1Hash> primaryKeys   = new List<SHA1Hash>();
      List<SHA1Hash> secondaryKeys = new List<SHA1Hash>();

      // Reads through the property, which returns the instance just assigned above.
      var clumpingData = ClumpingData;
      // A service album id produces a single key that goes into both lists. Otherwise the
      // directory key goes into both lists, and the name-based keys go only into the primary list.
      if (clumpingData.ServiceAlbumId != null)
        {
        var key = SHA1Hash.Compute(clumpingData.ServiceAlbumId.Value.ToByteArray());
        secondaryKeys.Add(key);
        primaryKeys.Add(key);
        }
      else
        {
        if (clumpingData.ClumpingDirectory != null)
          {
          var secondaryKey = SHA1Hash.Compute(System.Text.Encoding.UTF8.GetBytes(clumpingData.ClumpingDirectory));
          secondaryKeys.Add(secondaryKey);
          primaryKeys.Add(secondaryKey);
          }

        // Performer and title names recognised as various-artists strings add no key. Other names
        // are normalized with DefaultMergeKey, then UTF-8 encoded and hashed.
        if (clumpingData.AlbumMainPerformer != null && Munge.IsVariousArtistsString(clumpingData.AlbumMainPerformer) == false)
          {
          primaryKeys.Add(SHA1Hash.Compute(System.Text.Encoding.UTF8.GetBytes(KeyNameHelper.DefaultMergeKey(clumpingData.AlbumMainPerformer, null))));
          }
        if (clumpingData.AlbumTitle != null && Munge.IsVariousArtistsString(clumpingData.AlbumTitle) == false)
          {
          primaryKeys.Add(SHA1Hash.Compute(System.Text.Encoding.UTF8.GetBytes(KeyNameHelper.DefaultMergeKey(clumpingData.AlbumTitle, null))));
          }
        if (clumpingData.TrackMainPerformer != null && Munge.IsVariousArtistsString(clumpingData.TrackMainPerformer) == false)
          {
          primaryKeys.Add(SHA1Hash.Compute(System.Text.Encoding.UTF8.GetBytes(KeyNameHelper.DefaultMergeKey(clumpingData.TrackMainPerformer, null))));
          }
        }

      // Both lists may be empty, for example with no service album id, no directory and no usable
      // names.
      PrimaryClumpingInvalidationKeys = primaryKeys.ToArray();
      SecondaryClumpingInvalidationKeys = secondaryKeys.ToArray();
      }

  /// <summary>
  /// "local" returns the local list unless it is empty, and "merge" returns local then metadata
  /// with duplicates removed. Any other value, including null, returns metadata unless it is empty.
  /// Example: metadata [X], local [] with "local" gives [X].
  /// </summary>
  private IList<CreditData> _ComputeCredits(IList<CreditData> metadata, IList<CreditData> local, String preferlocal_setting)
    {
    if (preferlocal_setting == "local")
      {
      return local.Count > 0 ? local : metadata;
      }
    else if (preferlocal_setting == "merge")
      {
      return local.Concat(metadata).Distinct().ToList();
      }
    else
      {
      return metadata.Count > 0 ? metadata : local;
      }
    }

  /// <summary>
  /// Deserializes from the buffer's backing array through the byte-array constructor.
  /// </summary>
  public TrackLiteData(ByteBuffer bb) : this(bb.Data)
    {
    }

    /// <summary>
    /// Each read advances the offset o, so the fields must be read in exactly the order
    /// ToByteBuffer writes them.
    /// </summary>
    public TrackLiteData(byte[] r)
    {
      int o = 0;
      byte version = BinaryHelper.ReadByte(r, ref o);
      // Any other version aborts before any field is read, with the version number as the message.
      if (version != BinaryFormatVersion)
        throw new InvalidVersionException("" + version);

      TrackId = BinaryHelper.ReadLong(r, ref o);
      // The writer emits ZalsabexTrackId in two places, so it is read twice to keep offsets
      // aligned. The second read is the value that remains.
      ZalsabexTrackId = BinaryHelper.ReadOptionalLong(r, ref o);
      Timestamp = BinaryHelper.ReadLong(r, ref o);
      InternalCreateTimestamp = BinaryHelper.ReadLong(r, ref o);
      SourceTrackIds = BinaryHelper.ReadLongArray(r, ref o);
      ZalsabexTrackId = BinaryHelper.ReadOptionalLong(r, ref o);
      StorageBackendId = BinaryHelper.ReadGuid(r, ref o);
      FileKey = BinaryHelper.ReadLong(r, ref o);
      IsDeleted = BinaryHelper.ReadBoolean(r, ref o);
      Signature = MusicBinaryHelper.ReadOptionalSHA1Hash(r, ref o);
      ModificationTime = BinaryHelper.ReadLong(r, ref o);
      CreationTime = BinaryHelper.ReadLong(r, ref o);
      FileSize = BinaryHelper.ReadOptionalLong(r, ref o);
      ClumpingPath = BinaryHelper.ReadOptionalString(r, ref o);
      Title = BinaryHelper.ReadString(r, ref o);
      IsPick = BinaryHelper.ReadBoolean(r, ref o);
      LyricsId = BinaryHelper.ReadOptionalLong(r, ref o);
      TrackNumber = BinaryHelper.ReadInteger(r, ref o);
      MediaNumber = BinaryHelper.ReadInteger(r, ref o);
      MediaTitle = BinaryHelper.ReadOptionalString(r, ref o);
      LengthSeconds = BinaryHelper.ReadInteger(r, ref o);
      // Part name, section name and ISRC are read here in the same positions in which the writer
      // emits them.
      PartName = BinaryHelper.ReadString(r, ref o);
      SectionName = BinaryHelper.ReadString(r, ref o);
      Isrc = BinaryHelper.ReadString(r, ref o);
      Credits = MusicBinaryHelper.ReadCreditList(r, ref o);
      RemoveCredits = MusicBinaryHelper.ReadCreditList(r, ref o);
      PerformanceId = BinaryHelper.ReadOptionalLong(r, ref o);
      ContainsExplicitContent = BinaryHelper.ReadBoolean(r, ref o);
      ClumpingVersion = BinaryHelper.ReadInteger(r, ref o);
      TagExtractVersion = BinaryHelper.ReadInteger(r, ref o);
      AlbumId = BinaryHelper.ReadLong(r, ref o);
      ComputeHash = MusicBinaryHelper.ReadSHA1Hash(r, ref o);
      EffectiveComputeVersion = BinaryHelper.ReadInteger(r, ref o);
      EffectiveComputeHash = MusicBinaryHelper.ReadOptionalSHA1Hash(r, ref o);
      MetadataPerformanceId = BinaryHelper.ReadOptionalLong(r, ref o);
      IsPodcast = BinaryHelper.ReadBoolean(r, ref o);
      IsRadioBan = BinaryHelper.ReadBoolean(r, ref o);
      IsAudioBook = BinaryHelper.ReadBoolean(r, ref o);
      IsLive = BinaryHelper.ReadBoolean(r, ref o);
      TrackRights = MusicBinaryHelper.ReadOptionalTrackRights(r, ref o);
      PerformanceLocation = BinaryHelper.ReadOptionalString(r, ref o);
      PerformanceStartDate = MusicBinaryHelper.ReadNullDateValue(r, ref o);
      PerformanceEndDate = MusicBinaryHelper.ReadNullDateValue(r, ref o);
      AnalysisVersion = BinaryHelper.ReadOptionalPositiveInteger(r, ref o);
      NoiseStartMs = BinaryHelper.ReadOptionalPositiveInteger(r, ref o);
      NoiseEndMs = BinaryHelper.ReadOptionalPositiveInteger(r, ref o);
      VolumeNormalizationDataSource = (VolumeNormalizationDataSource)BinaryHelper.ReadByte(r, ref o);
      TrackGain = BinaryHelper.ReadOptionalDouble(r, ref o);
      TrackPeak = BinaryHelper.ReadOptionalDouble(r, ref o);
      AlbumGain = BinaryHelper.ReadOptionalDouble(r, ref o);
      AlbumPeak = BinaryHelper.ReadOptionalDouble(r, ref o);
      IsDts = BinaryHelper.ReadOptionalBoolean(r, ref o);
      LoudnessRange = BinaryHelper.ReadOptionalDouble(r, ref o);
      ImportDate = BinaryHelper.ReadDateTime(r, ref o);

      // Under the same bit as the merging constructor, a missing stored recording id falls back to
      // ZalsabexTrackId.
      if (Bits.Get("zalsabex.broker.core.use_trackid_for_recordingid").GetBool(true))
        {
        RecordingId = BinaryHelper.ReadOptionalLong(r, ref o) ?? ZalsabexTrackId;
        }
      else
        {
        RecordingId = BinaryHelper.ReadOptionalLong(r, ref o);
        }

      // A byte of 0, or any value not listed, leaves MetadataLookupStatus null.
      switch (BinaryHelper.ReadByte(r, ref o))
      {
        case 0x01: MetadataLookupStatus = MusicDb.MetadataLookupStatus.Failure; break;
        case 0x02: MetadataLookupStatus = MusicDb.MetadataLookupStatus.NotFound; break;
        case 0x03: MetadataLookupStatus = MusicDb.MetadataLookupStatus.Success; break;
      }
      MetadataLookupStatusTimestamp = BinaryHelper.ReadOptionalLong(r, ref o);
      MetadataUpdateTimestamp = BinaryHelper.ReadOptionalLong(r, ref o);
      MetadataLookupClumpId = BinaryHelper.ReadOptionalGuid(r, ref o);
      MetadataTrackId = BinaryHelper.ReadOptionalLong(r, ref o);
      OrganizedStorageVersion = BinaryHelper.ReadOptionalPositiveInteger(r, ref o);
      // The hash bytes are present in the stream only when a version was written, mirroring the
      // writer's condition.
      if (OrganizedStorageVersion != null)
        OrganizedStorageHash = BinaryHelper.ReadByteArray(r, ref o);
      IsCorrupt = BinaryHelper.ReadBoolean(r, ref o);
      Format = BinaryHelper.ReadInteger(r, ref o);
      // Stored as the enum's integer value and cast back without validation.
      ChannelLayout = (StreamChannelLayout)BinaryHelper.ReadInteger(r, ref o);
      BitRate = BinaryHelper.ReadOptionalInteger(r, ref o);
      FrameCount = BinaryHelper.ReadOptionalLong(r, ref o);
      LengthMs = BinaryHelper.ReadInteger(r, ref o);
      ServiceId = BinaryHelper.ReadOptionalLong(r, ref o);
      AlbumServiceId = BinaryHelper.ReadOptionalLong(r, ref o);
      ImageIds = BinaryHelper.ReadLongArray(r, ref o);
      IsUserHidden = BinaryHelper.ReadBoolean(r, ref o);
      MQASampleRate = BinaryHelper.ReadOptionalPositiveInteger(r, ref o);
      PrimaryClumpingInvalidationKeys = MusicBinaryHelper.ReadSHA1HashList(r, ref o);
      SecondaryClumpingInvalidationKeys = MusicBinaryHelper.ReadSHA1HashList(r, ref o);
      MetadataContentHash = BinaryHelper.ReadLong(r, ref o);
      HasWorkPartTags = BinaryHelper.ReadBoolean(r, ref o);

      TrackSettingsSeq = BinaryHelper.ReadInteger(r, ref o);
      ClumpingSettingsSeq = BinaryHelper.ReadInteger(r, ref o);
      ComputeSettingsSeq = BinaryHelper.ReadInteger(r, ref o);
      // Kept raw here; ClumpingData parses these bytes only when it is first accessed.
      _lazy_clumpingbytes = BinaryHelper.ReadByteArray(r, ref o);

      LyricsFlags = (TrackLyricsFlags)BinaryHelper.ReadInteger(r, ref o);
      LRCFlags = (TrackLyricsFlags)BinaryHelper.ReadInteger(r, ref o);

      Popularity = BinaryHelper.ReadOptionalDouble(r, ref o);
      UserTags = BinaryHelper.ReadStringList(r, ref o);

      AlbumTitleTag = BinaryHelper.ReadOptionalString(r, ref o);
      // The release date travels as a single Int32 produced by ToInt32 on write.
      ReleaseDateTag = NullDateValue.FromInt32(BinaryHelper.ReadInteger(r, ref o));
      
      // These last three fields end the layout; the writer emits them last as well.
      SourceMetadataAlbumId = BinaryHelper.ReadOptionalLong(r, ref o);
      ZalsabexMemberAlbumId = BinaryHelper.ReadOptionalLong(r, ref o);
      DiscSubtitleTag = BinaryHelper.ReadOptionalString(r, ref o);
    }

    /// <summary>
    /// Writes the version byte followed by every field in the reader's order. The buffer is
    /// retained before the using block disposes the stream, and that retained buffer is what the
    /// caller receives.
    /// </summary>
    public ByteBuffer ToByteBuffer()
      {
      using (var bb = new ByteBufferStream())
        {
        BinaryHelper.WriteByte(BinaryFormatVersion, bb);

        BinaryHelper.WriteLong(TrackId, bb);
        BinaryHelper.WriteOptionalLong(ZalsabexTrackId, bb);
        BinaryHelper.WriteLong(Timestamp, bb);
        BinaryHelper.WriteLong(InternalCreateTimestamp, bb);
        BinaryHelper.WriteLongArray(SourceTrackIds, bb);
        BinaryHelper.WriteOptionalLong(ZalsabexTrackId, bb);
        BinaryHelper.WriteGuid(StorageBackendId, bb);
        BinaryHelper.WriteLong(FileKey, bb);
        BinaryHelper.WriteBoolean(IsDeleted, bb);
        MusicBinaryHelper.WriteOptionalSHA1Hash(Signature, bb);
        BinaryHelper.WriteLong(ModificationTime, bb);
        BinaryHelper.WriteLong(CreationTime, bb);
        BinaryHelper.WriteOptionalLong(FileSize, bb);
        BinaryHelper.WriteOptionalString(ClumpingPath, bb);
        BinaryHelper.WriteString(Title, bb);
        BinaryHelper.WriteBoolean(IsPick, bb);
        BinaryHelper.WriteOptionalLong(LyricsId, bb);
        BinaryHelper.WriteInteger(TrackNumber, bb);
        BinaryHelper.WriteInteger(MediaNumber, bb);
        BinaryHelper.WriteOptionalString(MediaTitle, bb);
        BinaryHelper.WriteInteger(LengthSeconds, bb);
        BinaryHelper.WriteOptionalString(PartName, bb);
        BinaryHelper.WriteOptionalString(SectionName, bb);
        BinaryHelper.WriteOptionalString(Isrc, bb);
        MusicBinaryHelper.WriteCreditList(Credits, bb);
        MusicBinaryHelper.WriteCreditList(RemoveCredits, bb);
        BinaryHelper.WriteOptionalLong(PerformanceId, bb);
        BinaryHelper.WriteBoolean(ContainsExplicitContent, bb);
        BinaryHelper.WriteInteger(ClumpingVersion, bb);
        BinaryHelper.WriteInteger(TagExtractVersion, bb);
        BinaryHelper.WriteLong(AlbumId, bb);
        MusicBinaryHelper.WriteSHA1Hash(ComputeHash, bb);
        BinaryHelper.WriteInteger(EffectiveComputeVersion, bb);
        MusicBinaryHelper.WriteOptionalSHA1Hash(EffectiveComputeHash, bb);
        BinaryHelper.WriteOptionalLong(MetadataPerformanceId, bb);
        BinaryHelper.WriteBoolean(IsPodcast, bb);
        BinaryHelper.WriteBoolean(IsRadioBan, bb);
        BinaryHelper.WriteBoolean(IsAudioBook, bb);
        BinaryHelper.WriteBoolean(IsLive, bb);
        MusicBinaryHelper.WriteOptionalTrackRights(TrackRights, bb);
        BinaryHelper.WriteOptionalString(PerformanceLocation, bb);
        MusicBinaryHelper.WriteNullDateValue(PerformanceStartDate, bb);
        MusicBinaryHelper.WriteNullDateValue(PerformanceEndDate, bb);
        BinaryHelper.WriteOptionalPositiveInteger(AnalysisVersion, bb);
        BinaryHelper.WriteOptionalPositiveInteger(NoiseStartMs, bb);
        BinaryHelper.WriteOptionalPositiveInteger(NoiseEndMs, bb);
        BinaryHelper.WriteByte((byte)VolumeNormalizationDataSource, bb);
        BinaryHelper.WriteOptionalDouble(TrackGain, bb);
        BinaryHelper.WriteOptionalDouble(TrackPeak, bb);
        BinaryHelper.WriteOptionalDouble(AlbumGain, bb);
        BinaryHelper.WriteOptionalDouble(AlbumPeak, bb);
        BinaryHelper.WriteOptionalBoolean(IsDts, bb);
        BinaryHelper.WriteOptionalDouble(LoudnessRange, bb);
        BinaryHelper.WriteDateTime(ImportDate, bb);
        // Written unconditionally as optional; on read, a missing value may be replaced by the
        // track id fallback.
        BinaryHelper.WriteOptionalLong(RecordingId, bb);
        // A status value outside the three known ones throws ArgumentException instead of writing
        // an unreadable byte.
        switch (MetadataLookupStatus)
        {
          case null: BinaryHelper.WriteByte(0x00, bb); break;
          case MusicDb.MetadataLookupStatus.Failure: BinaryHelper.WriteByte(0x01, bb); break;
          case MusicDb.MetadataLookupStatus.NotFound: BinaryHelper.WriteByte(0x02, bb); break;
          case MusicDb.MetadataLookupStatus.Success: BinaryHelper.WriteByte(0x03, bb); break;
          default: throw new ArgumentException();
        }
        BinaryHelper.WriteOptionalLong(MetadataLookupStatusTimestamp, bb);
        BinaryHelper.WriteOptionalLong(MetadataUpdateTimestamp, bb);
        BinaryHelper.WriteOptionalGuid(MetadataLookupClumpId, bb);
        BinaryHelper.WriteOptionalLong(MetadataTrackId, bb);
        BinaryHelper.WriteOptionalPositiveInteger(OrganizedStorageVersion, bb);
        // The hash is written only when a version exists, which keeps the read side's conditional
        // read aligned.
        if (OrganizedStorageVersion != null)
          BinaryHelper.WriteByteArray(OrganizedStorageHash, bb);
        BinaryHelper.WriteBoolean(IsCorrupt, bb);
        BinaryHelper.WriteInteger(Format, bb);
        BinaryHelper.WriteInteger((int)ChannelLayout, bb);
        BinaryHelper.WriteOptionalInteger(BitRate, bb);
        BinaryHelper.WriteOptionalLong(FrameCount, bb);
        BinaryHelper.WriteInteger(LengthMs, bb);
        BinaryHelper.WriteOptionalLong(ServiceId, bb);
        BinaryHelper.WriteOptionalLong(AlbumServiceId, bb);
        BinaryHelper.WriteLongArray(ImageIds, bb);
        BinaryHelper.WriteBoolean(IsUserHidden, bb);
        BinaryHelper.WriteOptionalPositiveInteger(MQASampleRate, bb);
        MusicBinaryHelper.WriteSHA1HashList(PrimaryClumpingInvalidationKeys, bb);
        MusicBinaryHelper.WriteSHA1HashList(SecondaryClumpingInvalidationKeys, bb);
        BinaryHelper.WriteLong(MetadataContentHash, bb);
        BinaryHelper.WriteBoolean(HasWorkPartTags, bb);

        BinaryHelper.WriteInteger(TrackSettingsSeq, bb);
        BinaryHelper.WriteInteger(ClumpingSettingsSeq, bb);
        BinaryHelper.WriteInteger(ComputeSettingsSeq, bb);
        // Going through the property forces a lazy build on deserialized instances, so the
        // clumping bytes round-trip through ToByteArray.
        BinaryHelper.WriteByteArray(ClumpingData.ToByteArray(), bb);

        BinaryHelper.WriteInteger((int)LyricsFlags, bb);
        BinaryHelper.WriteInteger((int)LRCFlags, bb);

        BinaryHelper.WriteOptionalDouble(Popularity, bb);
        BinaryHelper.WriteStringList(UserTags, bb);

        BinaryHelper.WriteOptionalString(AlbumTitleTag, bb);
        BinaryHelper.WriteInteger(ReleaseDateTag.ToInt32(), bb);

        BinaryHelper.WriteOptionalLong(SourceMetadataAlbumId, bb);
        BinaryHelper.WriteOptionalLong(ZalsabexMemberAlbumId, bb);
        BinaryHelper.WriteOptionalString(DiscSubtitleTag, bb);

        return bb.Buffer.Retain();
        }
      }

    /// <summary>
    /// Hands the id fields to the vacuum operation, including the performer ids from both kept and
    /// removed credits, and reports image ids through the separate image visitor.
    /// </summary>
    public void Vacuum(VacuumOperation op)
    {
      op.VisitTinySooid(TrackId);
      foreach (var sourceTrackId in SourceTrackIds)
        op.VisitTinySooid(sourceTrackId);
      op.VisitTinySooid(ZalsabexTrackId);
      op.VisitTinySooid(FileKey);
      op.VisitTinySooid(LyricsId);
      foreach (var credit in Credits)
        op.VisitTinySooid(credit.PerformerId);
      foreach (var credit in RemoveCredits)
        op.VisitTinySooid(credit.PerformerId);
      op.VisitTinySooid(PerformanceId);
      op.VisitTinySooid(AlbumId);
      op.VisitTinySooid(MetadataPerformanceId);
      op.VisitTinySooid(MetadataTrackId);
      op.VisitTinySooid(ServiceId);
      op.VisitTinySooid(AlbumServiceId);
      foreach (var imageId in ImageIds)
        op.VisitImage(imageId);
      op.VisitTinySooid(SourceMetadataAlbumId);
      op.VisitTinySooid(ZalsabexMemberAlbumId);
    }

    /// <summary>
    /// The identity and timestamp fields are filled by both constructors. Timestamp may already
    /// reflect an overlay's later value.
    /// </summary>
    public Int64 TrackId { get; private set; }
    public Int64? RecordingId { get; private set; }
    public Int64 Timestamp { get; private set; }
    public Int64 InternalCreateTimestamp { get; private set; }
    public Int64[] SourceTrackIds { get; private set; }
    public Int64? ZalsabexTrackId { get; private set; }

    public Guid StorageBackendId { get; private set; }
    public Int64 FileKey { get; private set; }
    public Boolean IsDeleted { get; private set; }
    public SHA1Hash? Signature { get; private set; }
    public Int64 ModificationTime { get; private set; }
    public Int64 CreationTime { get; private set; }
    public Int64? FileSize { get; private set; }
    public String ClumpingPath { get; private set; }
    public String Title { get; private set; }
    public String AlbumTitleTag { get; private set; }
    public String MediaTitle { get; private set; }
    public NullDateValue ReleaseDateTag { get; private set; }
    public String DiscSubtitleTag { get; private set; }
    public Int64? SourceMetadataAlbumId { get; private set; }
    public Int64? ZalsabexMemberAlbumId { get; private set; }
    public Boolean IsPick { get; private set; }
    public Int64? LyricsId { get; private set; }
    public TrackLyricsFlags LyricsFlags { get; private set; }
    public TrackLyricsFlags LRCFlags { get; private set; }
    public Boolean PreferLocalLyrics { get; private set; }
    public Boolean PreferLocalLRC { get; private set; }

    public Int32 TrackNumber { get; private set; }
    public Int32 MediaNumber { get; private set; }
    public Int32 LengthSeconds { get; private set; }
    public String PartName { get; private set; }
    public String SectionName { get; private set; }
    public String Isrc { get; private set; }
    public CreditData[] Credits { get; private set; }
    public CreditData[] RemoveCredits { get; private set; }
    public Int64? PerformanceId { get; private set; }
    public Boolean ContainsExplicitContent { get; private set; }
    public Boolean IsPodcast { get; private set; }
    public Boolean IsRadioBan { get; private set; }
    public Boolean IsAudioBook { get; private set; }
    public Boolean IsLive { get; private set; }
    public TrackRightsData TrackRights { get; private set; }
    public String PerformanceLocation { get; private set; }
    public NullDateValue PerformanceStartDate { get; private set; }
    public NullDateValue PerformanceEndDate { get; private set; }

    public Int32 ClumpingVersion { get; private set; }

    public Int64 AlbumId { get; private set; }

    public Int32 TagExtractVersion { get; private set; }
    /// <summary>
    /// Hash of the post-overlay album, title, numbering and credits, fixed at merge time and
    /// persisted as is.
    /// </summary>
    public SHA1Hash ComputeHash { get; private set; }
    public Int32 EffectiveComputeVersion { get; private set; }
    public SHA1Hash? EffectiveComputeHash { get; private set; }
    public Int64? MetadataPerformanceId { get; private set; }

    public Int32? AnalysisVersion { get; private set; }
    public Int32? NoiseStartMs { get; private set; }
    public Int32? NoiseEndMs { get; private set; }

    public Boolean? IsDts { get; private set; }

    /// <summary>
    /// Records which branch of the loudness selection produced the gain and peak values below.
    /// </summary>
    public VolumeNormalizationDataSource VolumeNormalizationDataSource { get; private set; }
    public Double? TrackGain { get; private set; }
    public Double? TrackPeak { get; private set; }
    public Double? AlbumGain { get; private set; }
    public Double? AlbumPeak { get; private set; }
    public Double? LoudnessRange { get; private set; }
    public DateTime ImportDate { get; private set; }

    public MusicDb.MetadataLookupStatus? MetadataLookupStatus { get; private set; }
    public Int64? MetadataLookupStatusTimestamp { get; private set; }
    public Int64? MetadataUpdateTimestamp { get; private set; }
    public Guid? MetadataLookupClumpId { get; private set; }
    public Int64? MetadataTrackId { get; private set; }
    public Int32? OrganizedStorageVersion { get; private set; }
    public Byte[] OrganizedStorageHash { get; private set; }

    public Boolean IsCorrupt { get; private set; }
    public Int32 Format { get; private set; }
    public StreamChannelLayout ChannelLayout { get; private set; }
    public Int32? BitRate { get; private set; }
    public Int64? FrameCount { get; private set; }
    public Int32 LengthMs { get; private set; }
    public Int32? MQASampleRate { get; private set; }
    public Int64? ServiceId { get; private set; }
    public Int64? AlbumServiceId { get; private set; }
    public Int64[] ImageIds { get; private set; }
    public Boolean IsUserHidden { get; private set; }

    /// <summary>
    /// Primary keys include the name-based hashes, while secondary keys hold only the service-album
    /// or directory hash.
    /// </summary>
    public SHA1Hash[] PrimaryClumpingInvalidationKeys { get; private set; }
    public SHA1Hash[] SecondaryClumpingInvalidationKeys { get; private set; }

    public Int64 MetadataContentHash { get; private set; }
    public Boolean HasWorkPartTags { get; private set; }

    /// <summary>
    /// Sequence numbers of the settings generations this record was built under. They are stored as
    /// plain integers and default to 0 when the row has none.
    /// </summary>
    public Int32 TrackSettingsSeq { get; private set; }
    public Int32 ClumpingSettingsSeq { get; private set; }
    public Int32 ComputeSettingsSeq { get; private set; }
    public Double? Popularity { get; private set; }
    public String[] UserTags { get; private set; }
    /// <summary>
    /// Only the byte-array constructor assigns this, so on a merged instance it is null and
    /// ClumpingDataBytes returns null.
    /// </summary>
    private byte[] _lazy_clumpingbytes { get; set; }

    /// <summary>
    /// Returns the cached instance when present. Otherwise it parses the stored bytes together with
    /// ClumpingPath once and caches the result.
    /// </summary>
    public ClumpingData ClumpingData
      {
      get
        {
        if (_lazy_clumpingdata != null)
          { return _lazy_clumpingdata; }

        _lazy_clumpingdata = new ClumpingData(ClumpingPath, _lazy_clumpingbytes);
        return _lazy_clumpingdata;
        }
      }

    public byte[] ClumpingDataBytes { get { return _lazy_clumpingbytes; } }
    /// <summary>
    /// Accessing this forces the lazy ClumpingData build on a deserialized instance.
    /// </summary>
    public String ClumpingDirectory { get { return ClumpingData.ClumpingDirectory; } }
    }
  }
