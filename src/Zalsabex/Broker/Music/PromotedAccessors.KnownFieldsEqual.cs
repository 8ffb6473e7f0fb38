/*
 * Compares two broker messages of one record kind and reports whether they are equal on a fixed
 * list of fields. There are two kinds: local track records and track overlay records. The caller
 * names the kind, the switch picks a case, and that case casts both messages to the matching type.
 * Each case then works through its fields in a set order: flat scalars first, then optional nested
 * objects, each guarded by a null-pair test, then lists compared count first and then element by
 * element. The first mismatch returns false and an unknown kind throws. The class keeps no state,
 * so calls need no particular order and share nothing.
 */
namespace Zalsabex.Broker.Music;

/// <summary>
/// Field accessors for the promoted index-domain types.
/// </summary>
internal static partial class PromotedAccessors
{
    /// <summary>
    /// Record-kind codes accepted by KnownFieldsEqual. Any other code reaches the default branch
    /// and throws.
    /// </summary>
    private const byte TrackRecordType = 20;
    /// <summary>
    /// The switch matches these values exactly, so a caller must pass 20 for a pair of local tracks
    /// and 40 for a pair of overlays. Any other byte, including zero, falls through to the default
    /// branch.
    /// </summary>
    private const byte TrackOverlayRecordType = 40;

    /// <summary>
    /// Returns true only when every field this method lists matches. The first difference found
    /// returns false, so the order of checks changes only how much work is done, never the result.
    /// Both records must be of the kind named by recordtype.
    /// </summary>
    public static bool KnownFieldsEqual(byte recordtype, global::Messaging.IMessage a, global::Messaging.IMessage b)
    {
        // The case is chosen from recordtype alone. The runtime types of a and b are never checked
        // before the casts, so the code the caller passes is the only thing that decides which
        // field list is used.
        switch (recordtype)
        {
            case TrackRecordType:
            {
                // These are direct casts, so a record of another type throws InvalidCastException.
                // A null record passes the cast but fails at the first field read below.
                var left = (global::MusicDb.LocalTrack)a;
                // In the chain below, Signature, EffectiveComputeHash, OrganizedStorageHash and
                // Waveform are compared through ColumnBytesEqual. Every other term uses
                // object.Equals. A new byte-valued column must be added with the matching helper,
                // not just appended with Equals.
                var right = (global::MusicDb.LocalTrack)b;

                // Scalars are compared with the static object.Equals, so a null on both sides
                // counts as equal. Boxed doubles use double.Equals, which treats NaN as equal to
                // NaN, so a NaN gain or peak on both sides is no change.
                if (!(Equals(left.TrackId, right.TrackId)
                    && Equals(left.ModificationTime, right.ModificationTime)
                    && Equals(left.FileKey, right.FileKey)
                    && Equals(left.StorageBackendId, right.StorageBackendId)
                    && Equals(left.ClumpingVersion, right.ClumpingVersion)
                    && Equals(left.LengthMs, right.LengthMs)
                    && Equals(left.IsDeleted, right.IsDeleted)
                    && ColumnBytesEqual(left.Signature, right.Signature)
                    && Equals(left.Timestamp, right.Timestamp)
                    && Equals(left.InternalCreateTimestamp, right.InternalCreateTimestamp)
                    && Equals(left.CreationTime, right.CreationTime)
                    && Equals(left.FileSize, right.FileSize)
                    && Equals(left.AlbumMainPerformer, right.AlbumMainPerformer)
                    && Equals(left.TrackMainPerformer, right.TrackMainPerformer)
                    && Equals(left.AlbumTitle, right.AlbumTitle)
                    && Equals(left.Title, right.Title)
                    && Equals(left.UserVisiblePath, right.UserVisiblePath)
                    && Equals(left.ClumpingPath, right.ClumpingPath)
                    && Equals(left.MediaNumber, right.MediaNumber)
                    && Equals(left.TrackNumber, right.TrackNumber)
                    && Equals(left.MediaNumberFromFilename, right.MediaNumberFromFilename)
                    && Equals(left.TrackNumberFromFilename, right.TrackNumberFromFilename)
                    && Equals(left.IsPodcast, right.IsPodcast)
                    && Equals(left.IsRadioBan, right.IsRadioBan)
                    && Equals(left.IsAudioBook, right.IsAudioBook)
                    && Equals(left.EffectiveComputeVersion, right.EffectiveComputeVersion)
                    && ColumnBytesEqual(left.EffectiveComputeHash, right.EffectiveComputeHash)
                    && Equals(left.ComputedPerformanceId, right.ComputedPerformanceId)
                    && Equals(left.MungedPartName, right.MungedPartName)
                    && Equals(left.MungedSectionName, right.MungedSectionName)
                    && Equals(left.DuplicateOf, right.DuplicateOf)
                    && Equals(left.TagExtractVersion, right.TagExtractVersion)
                    && Equals(left.MetadataTrackId, right.MetadataTrackId)
                    && Equals(left.MetadataLookupStatus, right.MetadataLookupStatus)
                    && Equals(left.MetadataLookupClumpId, right.MetadataLookupClumpId)
                    && Equals(left.MetadataLookupStatusTimestamp, right.MetadataLookupStatusTimestamp)
                    && Equals(left.MetadataUpdateTimestamp, right.MetadataUpdateTimestamp)
                    && Equals(left.MetadataLookupAttemptCount, right.MetadataLookupAttemptCount)
                    && Equals(left.IsCorrupt, right.IsCorrupt)
                    && Equals(left.AlbumServiceId, right.AlbumServiceId)
                    && Equals(left.ServiceId, right.ServiceId)
                    && Equals(left.AlbumMainPerformerServiceId, right.AlbumMainPerformerServiceId)
                    && Equals(left.AnalysisVersion, right.AnalysisVersion)
                    && Equals(left.NoiseStartMs, right.NoiseStartMs)
                    && Equals(left.NoiseEndMs, right.NoiseEndMs)
                    && Equals(left.Gain, right.Gain)
                    && Equals(left.Peak, right.Peak)
                    && Equals(left.IsDts, right.IsDts)
                    && Equals(left.MQASampleRate, right.MQASampleRate)
                    && Equals(left.AnalysisUsedAnalysisService, right.AnalysisUsedAnalysisService)
                    && Equals(left.StreamAnalysisFrameCount, right.StreamAnalysisFrameCount)
                    && Equals(left.Format, right.Format)
                    && Equals(left.SampleRate, right.SampleRate)
                    && Equals(left.BitsPerSample, right.BitsPerSample)
                    && Equals(left.Channels, right.Channels)
                    && Equals(left.ChannelLayout, right.ChannelLayout)
                    && Equals(left.FrameCount, right.FrameCount)
                    && Equals(left.BitRate, right.BitRate)
                    && ColumnBytesEqual(left.OrganizedStorageHash, right.OrganizedStorageHash)
                    && Equals(left.OrganizedStorageVersion, right.OrganizedStorageVersion)
                    && Equals(left.TrackSettingsSeq, right.TrackSettingsSeq)
                    && Equals(left.ClumpingSettingsSeq, right.ClumpingSettingsSeq)
                    && Equals(left.ComputeSettingsSeq, right.ComputeSettingsSeq)
                    && ColumnBytesEqual(left.Waveform, right.Waveform)
                    && Equals(left.AlbumId, right.AlbumId)))
                {
                    // This return is reached as soon as one term fails. For example, two tracks
                    // alike except for FileSize pass eleven comparisons, fail the twelfth, and
                    // return here. LocalMetadata, the nested dates and every list are then never
                    // read.
                    return false;
                }

                // LocalMetadata is read once into locals, so the null test, the scalar block and
                // the later list block all work on the same two references.
                var leftMeta = left.LocalMetadata;
                var rightMeta = right.LocalMetadata;
                // A record that has metadata never equals one that lacks it. After this check, a
                // non-null leftMeta means rightMeta is non-null too, so the later reads of
                // rightMeta cannot hit null.
                if ((leftMeta is null) != (rightMeta is null))
                {
                    // Worked case: leftMeta null and rightMeta present gives (true) != (false),
                    // which is true, so the pair is unequal here. With both null the test gives
                    // (true) != (true), which is false, and the comparison goes on.
                    return false;
                }
                // When both sides lack metadata this block is skipped entirely, and so is the
                // later Credits and UserTags block. Two tracks without metadata therefore agree on
                // all of it.
                if (leftMeta is not null)
                {
                    // Only the flat metadata values are checked in this chain. The four nested
                    // dates and ReplayGainData follow inside this block, and Credits and UserTags
                    // are left to the list block further down.
                    if (!(Equals(leftMeta.Title, rightMeta.Title)
                        && Equals(leftMeta.IsTitleReal, rightMeta.IsTitleReal)
                        && Equals(leftMeta.MediaNumber, rightMeta.MediaNumber)
                        && Equals(leftMeta.TrackNumber, rightMeta.TrackNumber)
                        && Equals(leftMeta.MQASampleRate, rightMeta.MQASampleRate)
                        && Equals(leftMeta.WorkTag, rightMeta.WorkTag)
                        && Equals(leftMeta.PartTag, rightMeta.PartTag)
                        && Equals(leftMeta.SectionTag, rightMeta.SectionTag)
                        && Equals(leftMeta.WorkIdTag, rightMeta.WorkIdTag)
                        && Equals(leftMeta.PerformanceLocation, rightMeta.PerformanceLocation)
                        && Equals(leftMeta.IsLive, rightMeta.IsLive)
                        && Equals(leftMeta.AlbumTitleTag, rightMeta.AlbumTitleTag)
                        && Equals(leftMeta.DiscSubtitleTag, rightMeta.DiscSubtitleTag)
                        && Equals(leftMeta.Lyrics, rightMeta.Lyrics)
                        && Equals(leftMeta.LRC, rightMeta.LRC)))
                    {
                        // Returning here means none of the nested metadata objects is read once
                        // one flat metadata value differs.
                        return false;
                    }

                    // Each nested date is matched on its six parts, Year through Second. Two dates
                    // differing only below the second count as equal. A missing date on one side
                    // only counts as a change.
                    var leftImportTag = leftMeta.ImportDateTag;
                    // The same null-pair test and six-part match repeat for ImportDateTag,
                    // PerformanceStartDate, PerformanceEndDate and ReleaseDateTag, in that order.
                    // Each pair stands alone, so a match on one date says nothing about the
                    // others.
                    var rightImportTag = rightMeta.ImportDateTag;
                    if ((leftImportTag is null) != (rightImportTag is null))
                    {
                        return false;
                    }
                    // Worked case: 2021-03-04 10:20:30 against 2021-03-04 10:20:31 passes Year
                    // through Minute and fails on Second. The records are therefore unequal and
                    // this branch returns.
                    if (leftImportTag is not null
                        && !(Equals(leftImportTag.Year, rightImportTag.Year)
                            && Equals(leftImportTag.Month, rightImportTag.Month)
                            && Equals(leftImportTag.Day, rightImportTag.Day)
                            && Equals(leftImportTag.Hour, rightImportTag.Hour)
                            && Equals(leftImportTag.Minute, rightImportTag.Minute)
                            && Equals(leftImportTag.Second, rightImportTag.Second)))
                    {
                        return false;
                    }

                    // The replay-gain values are doubles compared with boxed Equals, so values
                    // that differ in the last bit count as a change.
                    var leftGain = leftMeta.ReplayGainData;
                    var rightGain = rightMeta.ReplayGainData;
                    // ReplayGainData follows the same null-pair rule as the dates. When both sides
                    // are absent it is a match, and none of its five values is read.
                    if ((leftGain is null) != (rightGain is null))
                    {
                        return false;
                    }
                    // Worked case: a TrackGainDb of -6.5 on both sides passes. A NaN
                    // TrackPeakLinear on one side against 0.0 on the other fails, because
                    // double.Equals treats NaN as equal only to another NaN.
                    if (leftGain is not null
                        && !(Equals(leftGain.TrackGainDb, rightGain.TrackGainDb)
                            && Equals(leftGain.TrackPeakLinear, rightGain.TrackPeakLinear)
                            && Equals(leftGain.AlbumGainDb, rightGain.AlbumGainDb)
                            && Equals(leftGain.AlbumPeakLinear, rightGain.AlbumPeakLinear)
                            && Equals(leftGain.ReferenceLoudnessLUFS, rightGain.ReferenceLoudnessLUFS)))
                    {
                        return false;
                    }

                    // Performance start and end are tested as separate pairs. A start present on
                    // both sides together with an end present on only one side still makes the
                    // records unequal at the end-date test.
                    var leftStart = leftMeta.PerformanceStartDate;
                    var rightStart = rightMeta.PerformanceStartDate;
                    if ((leftStart is null) != (rightStart is null))
                    {
                        return false;
                    }
                    if (leftStart is not null
                        && !(Equals(leftStart.Year, rightStart.Year)
                            && Equals(leftStart.Month, rightStart.Month)
                            && Equals(leftStart.Day, rightStart.Day)
                            && Equals(leftStart.Hour, rightStart.Hour)
                            && Equals(leftStart.Minute, rightStart.Minute)
                            && Equals(leftStart.Second, rightStart.Second)))
                    {
                        return false;
                    }

                    var leftEnd = leftMeta.PerformanceEndDate;
                    var rightEnd = rightMeta.PerformanceEndDate;
                    if ((leftEnd is null) != (rightEnd is null))
                    {
                        return false;
                    }
                    if (leftEnd is not null
                        && !(Equals(leftEnd.Year, rightEnd.Year)
                            && Equals(leftEnd.Month, rightEnd.Month)
                            && Equals(leftEnd.Day, rightEnd.Day)
                            && Equals(leftEnd.Hour, rightEnd.Hour)
                            && Equals(leftEnd.Minute, rightEnd.Minute)
                            && Equals(leftEnd.Second, rightEnd.Second)))
                    {
                        return false;
                    }

                    var leftRelease = leftMeta.ReleaseDateTag;
                    // ReleaseDateTag is the last nested object in the metadata block. Once it
                    // passes, control leaves the block and moves on to the dates held on the track
                    // itself.
                    var rightRelease = rightMeta.ReleaseDateTag;
                    if ((leftRelease is null) != (rightRelease is null))
                    {
                        return false;
                    }
                    if (leftRelease is not null
                        && !(Equals(leftRelease.Year, rightRelease.Year)
                            && Equals(leftRelease.Month, rightRelease.Month)
                            && Equals(leftRelease.Day, rightRelease.Day)
                            && Equals(leftRelease.Hour, rightRelease.Hour)
                            && Equals(leftRelease.Minute, rightRelease.Minute)
                            && Equals(leftRelease.Second, rightRelease.Second)))
                    {
                        return false;
                    }
                }

                // Top-level dates follow the same rule as the metadata dates: null on both sides
                // matches, null on one side does not, and otherwise the six parts are compared.
                var leftDate = left.Date;
                var rightDate = right.Date;
                if ((leftDate is null) != (rightDate is null))
                {
                    return false;
                }
                if (leftDate is not null
                    && !(Equals(leftDate.Year, rightDate.Year)
                        && Equals(leftDate.Month, rightDate.Month)
                        && Equals(leftDate.Day, rightDate.Day)
                        && Equals(leftDate.Hour, rightDate.Hour)
                        && Equals(leftDate.Minute, rightDate.Minute)
                        && Equals(leftDate.Second, rightDate.Second)))
                {
                    return false;
                }

                var leftCopyright = left.TidalTrackCopyright;
                var rightCopyright = right.TidalTrackCopyright;
                if ((leftCopyright is null) != (rightCopyright is null))
                {
                    return false;
                }
                if (leftCopyright is not null)
                {
                    // The flag is tested alone, before either date is read, so a changed
                    // AllowStreaming returns without touching the streaming window.
                    if (!Equals(leftCopyright.AllowStreaming, rightCopyright.AllowStreaming))
                    {
                        return false;
                    }

                    var leftStreamStart = leftCopyright.StreamingStartDate;
                    var rightStreamStart = rightCopyright.StreamingStartDate;
                    if ((leftStreamStart is null) != (rightStreamStart is null))
                    {
                        return false;
                    }
                    if (leftStreamStart is not null
                        && !(Equals(leftStreamStart.Year, rightStreamStart.Year)
                            && Equals(leftStreamStart.Month, rightStreamStart.Month)
                            && Equals(leftStreamStart.Day, rightStreamStart.Day)
                            && Equals(leftStreamStart.Hour, rightStreamStart.Hour)
                            && Equals(leftStreamStart.Minute, rightStreamStart.Minute)
                            && Equals(leftStreamStart.Second, rightStreamStart.Second)))
                    {
                        return false;
                    }

                    var leftStreamEnd = leftCopyright.StreamingEndDate;
                    // The streaming end date does not depend on the start. A window that gains an
                    // end date while keeping its start is reported as a change at the null test
                    // below.
                    var rightStreamEnd = rightCopyright.StreamingEndDate;
                    if ((leftStreamEnd is null) != (rightStreamEnd is null))
                    {
                        return false;
                    }
                    if (leftStreamEnd is not null
                        && !(Equals(leftStreamEnd.Year, rightStreamEnd.Year)
                            && Equals(leftStreamEnd.Month, rightStreamEnd.Month)
                            && Equals(leftStreamEnd.Day, rightStreamEnd.Day)
                            && Equals(leftStreamEnd.Hour, rightStreamEnd.Hour)
                            && Equals(leftStreamEnd.Minute, rightStreamEnd.Minute)
                            && Equals(leftStreamEnd.Second, rightStreamEnd.Second)))
                    {
                        return false;
                    }
                }

                var leftImport = left.ImportDate;
                var rightImport = right.ImportDate;
                if ((leftImport is null) != (rightImport is null))
                {
                    return false;
                }
                if (leftImport is not null
                    && !(Equals(leftImport.Year, rightImport.Year)
                        && Equals(leftImport.Month, rightImport.Month)
                        && Equals(leftImport.Day, rightImport.Day)
                        && Equals(leftImport.Hour, rightImport.Hour)
                        && Equals(leftImport.Minute, rightImport.Minute)
                        && Equals(leftImport.Second, rightImport.Second)))
                {
                    return false;
                }

                var leftR128 = left.R128Data;
                // R128Data is compared in two places: the null test and the two loudness scalars
                // here, and the TruePeak and SamplePeak lists in the last block of this case. Both
                // places depend on this single null test.
                var rightR128 = right.R128Data;
                if ((leftR128 is null) != (rightR128 is null))
                {
                    return false;
                }
                // Only Loudness and LoudnessRange are compared here. The peak lists inside
                // R128Data are compared near the end of this case.
                if (leftR128 is not null
                    && !(Equals(leftR128.Loudness, rightR128.Loudness)
                        && Equals(leftR128.LoudnessRange, rightR128.LoudnessRange)))
                {
                    return false;
                }

                // Lists are compared by position, so the same items in a different order count as
                // a change. For example, [a, b] and [b, a] are unequal.
                if (left.ImageIds.Count != right.ImageIds.Count)
                {
                    return false;
                }
                // Because the counts were checked first, every index below left's count is also
                // valid for the right list, so right.ImageIds[i] cannot run past its end.
                for (int i = 0; i < left.ImageIds.Count; i++)
                {
                    if (!Equals(left.ImageIds[i], right.ImageIds[i]))
                    {
                        return false;
                    }
                }

                // TrackPerformers and TrackComposers follow the same count-then-position pattern.
                // Each element goes through object.Equals, so the element type's own Equals
                // decides whether two entries match.
                if (left.TrackPerformers.Count != right.TrackPerformers.Count)
                {
                    return false;
                }
                for (int i = 0; i < left.TrackPerformers.Count; i++)
                {
                    if (!Equals(left.TrackPerformers[i], right.TrackPerformers[i]))
                    {
                        return false;
                    }
                }

                if (left.TrackComposers.Count != right.TrackComposers.Count)
                {
                    return false;
                }
                for (int i = 0; i < left.TrackComposers.Count; i++)
                {
                    if (!Equals(left.TrackComposers[i], right.TrackComposers[i]))
                    {
                        return false;
                    }
                }

                // Worked case: two sync lists holding the same two entries in swapped positions
                // have equal counts, but they fail at index zero unless both entries share
                // BrokerId, TrackId and Timestamp.
                if (left.SyncData.Count != right.SyncData.Count)
                {
                    return false;
                }
                for (int i = 0; i < left.SyncData.Count; i++)
                {
                    var leftSync = left.SyncData[i];
                    var rightSync = right.SyncData[i];
                    // Sync entries are compared field by field on BrokerId, TrackId and Timestamp.
                    // Entries that differ only in other members still count as equal.
                    if (!(Equals(leftSync.BrokerId, rightSync.BrokerId)
                        && Equals(leftSync.TrackId, rightSync.TrackId)
                        && Equals(leftSync.Timestamp, rightSync.Timestamp)))
                    {
                        return false;
                    }
                }

                // The metadata lists are compared here, after the top-level lists, not in the
                // earlier metadata block. They sit under the same null guard, and the check at the
                // metadata null test already ensures rightMeta is non-null whenever leftMeta is.
                if (leftMeta is not null)
                {
                    // Credits and UserTags are read only inside this guard. When both tracks lack
                    // metadata neither list is touched, and the earlier null-pair test has already
                    // made sure rightMeta exists whenever leftMeta does.
                    if (leftMeta.Credits.Count != rightMeta.Credits.Count)
                    {
                        return false;
                    }
                    for (int i = 0; i < leftMeta.Credits.Count; i++)
                    {
                        var leftCredit = leftMeta.Credits[i];
                        var rightCredit = rightMeta.Credits[i];
                        // Credits match only on PerformerId, Role and Type, in list order. The
                        // same set of credits in a different order is reported as a change.
                        if (!(Equals(leftCredit.PerformerId, rightCredit.PerformerId)
                            && Equals(leftCredit.Role, rightCredit.Role)
                            && Equals(leftCredit.Type, rightCredit.Type)))
                        {
                            return false;
                        }
                    }

                    // Unlike Credits, UserTags elements are compared whole with object.Equals
                    // rather than on chosen members. The count check above again keeps the index
                    // in range for both lists.
                    if (leftMeta.UserTags.Count != rightMeta.UserTags.Count)
                    {
                        return false;
                    }
                    for (int i = 0; i < leftMeta.UserTags.Count; i++)
                    {
                        if (!Equals(leftMeta.UserTags[i], rightMeta.UserTags[i]))
                        {
                            return false;
                        }
                    }
                }

                // This relies on the R128 null check above. Once it has passed, leftR128 and
                // rightR128 are either both null or both present.
                if (leftR128 is not null)
                {
                    // Worked case: TruePeak [-1.0, -0.5] against [-1.0] fails on Count before any
                    // element is read. Lists of equal length are then compared index by index with
                    // double.Equals.
                    if (leftR128.TruePeak.Count != rightR128.TruePeak.Count)
                    {
                        return false;
                    }
                    for (int i = 0; i < leftR128.TruePeak.Count; i++)
                    {
                        if (!Equals(leftR128.TruePeak[i], rightR128.TruePeak[i]))
                        {
                            return false;
                        }
                    }

                    // SamplePeak is compared only after every TruePeak element matched, using the
                    // same rule. A difference in either list alone makes the records unequal.
                    if (leftR128.SamplePeak.Count != rightR128.SamplePeak.Count)
                    {
                        return false;
                    }
                    for (int i = 0; i < leftR128.SamplePeak.Count; i++)
                    {
                        if (!Equals(leftR128.SamplePeak[i], rightR128.SamplePeak[i]))
                        {
                            return false;
                        }
                    }
                }

                // Reaching true means every scalar, nested object and list named in this case
                // matched. Any LocalTrack member that is not named here has no effect on the
                // result.
                return true;
            }
            // The overlay comparison has no nested metadata object. It checks the flat scalars,
            // then ImportDate, PerformanceStartDate and PerformanceEndDate, then the Tags list and
            // the two credit lists.
            case TrackOverlayRecordType:
            {
                // These are the same direct casts as in the track case, so both arguments must be
                // TrackOverlay records for the comparison to run.
                var left = (global::MusicDb.TrackOverlay)a;
                var right = (global::MusicDb.TrackOverlay)b;

                // Overlay scalars use the same null-tolerant Equals as the track case. ClearBase
                // and PreferLocal flags are separate fields, so changing one without its value is
                // still a change.
                if (!(Equals(left.TrackId, right.TrackId)
                    && Equals(left.Timestamp, right.Timestamp)
                    && Equals(left.ClumpIdOverride, right.ClumpIdOverride)
                    && Equals(left.ClearBaseMetadataTrackId, right.ClearBaseMetadataTrackId)
                    && Equals(left.MetadataTrackId, right.MetadataTrackId)
                    && Equals(left.SourceMetadataAlbumId, right.SourceMetadataAlbumId)
                    && Equals(left.ClearBasePerformanceId, right.ClearBasePerformanceId)
                    && Equals(left.PerformanceId, right.PerformanceId)
                    && Equals(left.Title, right.Title)
                    && Equals(left.PreferLocalTitle, right.PreferLocalTitle)
                    && Equals(left.PreferLocalTrackNumber, right.PreferLocalTrackNumber)
                    && Equals(left.TrackNumber, right.TrackNumber)
                    && Equals(left.PreferLocalMediaNumber, right.PreferLocalMediaNumber)
                    && Equals(left.MediaNumber, right.MediaNumber)
                    && Equals(left.ClearBaseIsPick, right.ClearBaseIsPick)
                    && Equals(left.IsPick, right.IsPick)
                    && Equals(left.ClearBaseContainsExplicitContent, right.ClearBaseContainsExplicitContent)
                    && Equals(left.ContainsExplicitContent, right.ContainsExplicitContent)
                    && Equals(left.ClearBaseIsLive, right.ClearBaseIsLive)
                    && Equals(left.IsLive, right.IsLive)
                    && Equals(left.PreferLocalIsLive, right.PreferLocalIsLive)
                    && Equals(left.ClearBaseCredits, right.ClearBaseCredits)
                    && Equals(left.ClearBaseLyrics, right.ClearBaseLyrics)
                    && Equals(left.PreferLocalLyrics, right.PreferLocalLyrics)
                    && Equals(left.ClearBaseLRC, right.ClearBaseLRC)
                    && Equals(left.PreferLocalLRC, right.PreferLocalLRC)
                    && Equals(left.ClearBasePerformanceLocation, right.ClearBasePerformanceLocation)
                    && Equals(left.PerformanceLocation, right.PerformanceLocation)
                    && Equals(left.PreferLocalPerformanceLocation, right.PreferLocalPerformanceLocation)
                    && Equals(left.ClearBasePerformanceStartDate, right.ClearBasePerformanceStartDate)
                    && Equals(left.PreferLocalPerformanceStartDate, right.PreferLocalPerformanceStartDate)
                    && Equals(left.ClearBasePerformanceEndDate, right.ClearBasePerformanceEndDate)
                    && Equals(left.PreferLocalPerformanceEndDate, right.PreferLocalPerformanceEndDate)
                    && Equals(left.IsUserHidden, right.IsUserHidden)
                    && Equals(left.ZalsabexMemberAlbumId, right.ZalsabexMemberAlbumId)))
                {
                    // Worked case: two overlays that differ only in IsUserHidden pass the first
                    // thirty-three terms, fail the thirty-fourth, and return here without reading
                    // any date or list.
                    return false;
                }

                // The overlay's own dates use the six-part rule. The ClearBase and PreferLocal
                // date flags above are compared as plain values.
                var leftImport = left.ImportDate;
                var rightImport = right.ImportDate;
                // ImportDate gets the null-pair test first. Two overlays with no import date match
                // on it, and the six-part check below is then skipped.
                if ((leftImport is null) != (rightImport is null))
                {
                    return false;
                }
                if (leftImport is not null
                    && !(Equals(leftImport.Year, rightImport.Year)
                        && Equals(leftImport.Month, rightImport.Month)
                        && Equals(leftImport.Day, rightImport.Day)
                        && Equals(leftImport.Hour, rightImport.Hour)
                        && Equals(leftImport.Minute, rightImport.Minute)
                        && Equals(leftImport.Second, rightImport.Second)))
                {
                    return false;
                }

                var leftStart = left.PerformanceStartDate;
                // PerformanceStartDate and PerformanceEndDate are tested as independent pairs
                // after ImportDate, each with its own null test and six-part match.
                var rightStart = right.PerformanceStartDate;
                if ((leftStart is null) != (rightStart is null))
                {
                    return false;
                }
                if (leftStart is not null
                    && !(Equals(leftStart.Year, rightStart.Year)
                        && Equals(leftStart.Month, rightStart.Month)
                        && Equals(leftStart.Day, rightStart.Day)
                        && Equals(leftStart.Hour, rightStart.Hour)
                        && Equals(leftStart.Minute, rightStart.Minute)
                        && Equals(leftStart.Second, rightStart.Second)))
                {
                    return false;
                }

                var leftEnd = left.PerformanceEndDate;
                var rightEnd = right.PerformanceEndDate;
                if ((leftEnd is null) != (rightEnd is null))
                {
                    return false;
                }
                if (leftEnd is not null
                    && !(Equals(leftEnd.Year, rightEnd.Year)
                        && Equals(leftEnd.Month, rightEnd.Month)
                        && Equals(leftEnd.Day, rightEnd.Day)
                        && Equals(leftEnd.Hour, rightEnd.Hour)
                        && Equals(leftEnd.Minute, rightEnd.Minute)
                        && Equals(leftEnd.Second, rightEnd.Second)))
                {
                    return false;
                }

                // Overlay tags are compared in order, so reordering the tags is reported as a
                // change.
                if (left.Tags.Count != right.Tags.Count)
                {
                    return false;
                }
                // The count check above keeps this index in range for both lists. Each tag is
                // compared whole with object.Equals.
                for (int i = 0; i < left.Tags.Count; i++)
                {
                    if (!Equals(left.Tags[i], right.Tags[i]))
                    {
                        return false;
                    }
                }

                // Added and removed credits are separate lists, each matched by position on
                // PerformerId, Role and Type. Moving a credit from one list to the other is a
                // change even when the two totals match.
                if (left.AddCredits.Count != right.AddCredits.Count)
                {
                    return false;
                }
                // Worked case: AddCredits holding one credit for the same performer and role on
                // both sides, but with a different Type, has equal counts and fails on Type at
                // index zero.
                for (int i = 0; i < left.AddCredits.Count; i++)
                {
                    var leftCredit = left.AddCredits[i];
                    var rightCredit = right.AddCredits[i];
                    if (!(Equals(leftCredit.PerformerId, rightCredit.PerformerId)
                        && Equals(leftCredit.Role, rightCredit.Role)
                        && Equals(leftCredit.Type, rightCredit.Type)))
                    {
                        return false;
                    }
                }

                // RemoveCredits is checked only after every AddCredits entry has matched, using
                // the same three-member rule and the same positional order.
                if (left.RemoveCredits.Count != right.RemoveCredits.Count)
                {
                    return false;
                }
                for (int i = 0; i < left.RemoveCredits.Count; i++)
                {
                    var leftCredit = left.RemoveCredits[i];
                    var rightCredit = right.RemoveCredits[i];
                    if (!(Equals(leftCredit.PerformerId, rightCredit.PerformerId)
                        && Equals(leftCredit.Role, rightCredit.Role)
                        && Equals(leftCredit.Type, rightCredit.Type)))
                    {
                        return false;
                    }
                }

                // Reaching true means the scalars, the three dates, Tags, AddCredits and
                // RemoveCredits all matched. Overlay members not named in this case have no effect
                // on the result.
                return true;
            }
            // Every recordtype other than the two constants lands here, including zero. No cast or
            // field read happens before the throw.
            default:
                // Any other record kind throws rather than returning false, so a caller never
                // mistakes an unsupported kind for "changed" or "unchanged". The exception carries
                // the rejected value.
                throw new System.ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a record type that covers every field");
        }
    }
}
