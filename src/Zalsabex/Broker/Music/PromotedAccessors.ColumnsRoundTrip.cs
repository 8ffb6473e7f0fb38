/*
 * Checks that a promoted row, an array of column values plus one list of child rows per repeated
 * field, still describes the message it was built from, and names the first field that does not.
 * The record type picks one of three fixed layouts and the matching message class. Each field's
 * column is turned back into the field's type with Convert, a cast or the helpers FromSooidBytes
 * and ParseEnum, and is then compared. Embedded messages span consecutive columns whose nullness
 * decides presence. Repeated fields match child rows by count, then by position. Malformed column
 * contents throw rather than return a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messaging;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Round-trip comparison of promoted records' column values against their source
    /// messages, with the explicit per-property checks.
    /// </summary>
    internal static partial class PromotedAccessors
    {
        /// <summary>
        /// Compare a row's column values against the source message. Returns null when every
        /// property round-trips, otherwise the logical column name (e.g.
        /// "localtrack_trackperformers") for the divergence throw.
        /// </summary>
        public static string ColumnsRoundTrip(byte recordtype, IMessage msg,
            object?[] values, List<object?[]>[] children)
        {
            // The record type picks the column layout. The same index means a different field in
            // each case (values[1] is ModificationTime for 20, ZalsabexTrackId for 1, Timestamp for
            // 40), so a case must only read indices from its own layout. Index 0 is never compared
            // here.
            switch (recordtype)
            {
                // Local library track: 138 column slots (1–138) and eight child lists
                // (children[0]–children[7]). Checks run in field order and the first mismatch
                // wins, so reordering them changes which name a caller sees when several fields
                // differ.
                case 20: { // localtrack (MusicDb.LocalTrack)
                    // The cast throws InvalidCastException when the message is not a LocalTrack,
                    // so the caller must pair record type 20 with that class. Reads reach
                    // values[138] and children[7], so a values array shorter than 139 entries or
                    // fewer than eight child lists throws IndexOutOfRangeException instead of
                    // returning a name.
                    var e = (MusicDb.LocalTrack)msg;
                    // Fields 1–5 take no absent value: a null column is a divergence even before
                    // the value is compared. The other scalars follow the "null column matches
                    // only an absent field" rule.
                    if (values[1] == null || e.ModificationTime != Convert.ToInt64(values[1])) return "ModificationTime";
                    // The id is rebuilt from the column bytes before comparing, so the column must
                    // hold the form FromSooidBytes accepts.
                    if (values[2] == null || !ColumnSooidEqual(e.FileKey, FromSooidBytes(values[2]))) return "FileKey";
                    // The column must hold a byte array, or the cast throws instead of returning a
                    // name. new Guid also throws unless the array is exactly 16 bytes long.
                    if (values[3] == null || e.StorageBackendId != new Guid((byte[])values[3]!)) return "StorageBackendId";
                    // Integer columns are read as 64-bit and then narrowed. A stored value outside
                    // the int range wraps on the cast, so it is compared in its wrapped form, not
                    // reported by name.
                    if (values[4] == null || e.ClumpingVersion != (int)Convert.ToInt64(values[4])) return "ClumpingVersion";
                    // LengthMs is required like the four checks above. The || stops at a null
                    // column, so Convert.ToInt64 only ever sees a value. Any numeric box converts,
                    // so a column holding a boxed int 180000 and one holding a boxed long 180000
                    // both read as 180000 and match a LengthMs of 180000.
                    if (values[5] == null || e.LengthMs != (int)Convert.ToInt64(values[5])) return "LengthMs";
                    // Booleans are stored as integers. Any nonzero value reads as true, so 2 and 1
                    // both match a set flag, and 0 matches only false.
                    if (values[6] == null ? e.IsDeleted != null : (e.IsDeleted != (Convert.ToInt64(values[6]) != 0L))) return "IsDeleted";
                    // A null column matches only an absent byte field. A present field must equal
                    // the stored bytes under ColumnBytesEqual.
                    if (values[7] == null ? e.Signature != null : !ColumnBytesEqual(e.Signature, (byte[])values[7]!)) return "Signature";
                    // Optional 64-bit scalars compare through the lifted nullable operator. A
                    // present field 1700 with a null column takes the first branch and diverges.
                    // An absent field with column 1700 evaluates null != 1700, which is true, so
                    // it diverges too. Only absent with null, or two equal values, pass.
                    if (values[8] == null ? e.Timestamp != null : (e.Timestamp != Convert.ToInt64(values[8]))) return "Timestamp";
                    // InternalCreateTimestamp and CreationTime follow the same optional rule and
                    // keep the full 64-bit width, so no narrowing cast sits between the column and
                    // the comparison.
                    if (values[9] == null ? e.InternalCreateTimestamp != null : (e.InternalCreateTimestamp != Convert.ToInt64(values[9]))) return "InternalCreateTimestamp";
                    if (values[10] == null ? e.CreationTime != null : (e.CreationTime != Convert.ToInt64(values[10]))) return "CreationTime";
                    // FileSize also stays 64-bit. A size above the int range, such as 5000000000,
                    // compares exactly here, unlike the narrowed int fields further down.
                    if (values[11] == null ? e.FileSize != null : (e.FileSize != Convert.ToInt64(values[11]))) return "FileSize";
                    // String columns are cast, not converted, so a non-null column holding
                    // anything other than a string throws InvalidCastException. The string !=
                    // operator compares ordinally, so values that differ only in letter case or
                    // trailing spaces, such as "Live" and "live", are reported as
                    // AlbumMainPerformer.
                    if (values[12] == null ? e.AlbumMainPerformer != null : (e.AlbumMainPerformer != (string?)values[12])) return "AlbumMainPerformer";
                    if (values[13] == null ? e.TrackMainPerformer != null : (e.TrackMainPerformer != (string?)values[13])) return "TrackMainPerformer";
                    if (values[14] == null ? e.AlbumTitle != null : (e.AlbumTitle != (string?)values[14])) return "AlbumTitle";
                    if (values[15] == null ? e.Title != null : (e.Title != (string?)values[15])) return "Title";
                    // Paths are compared exactly as stored, with no separator or case
                    // normalisation, so a path written with a different separator character
                    // diverges.
                    if (values[16] == null ? e.UserVisiblePath != null : (e.UserVisiblePath != (string?)values[16])) return "UserVisiblePath";
                    if (values[17] == null ? e.ClumpingPath != null : (e.ClumpingPath != (string?)values[17])) return "ClumpingPath";
                    // For optional int fields, a stored 0 is not the same as an absent field. An
                    // absent MediaNumber with column 0 gives null != 0, which is true, so this
                    // name is returned.
                    if (values[18] == null ? e.MediaNumber != null : (e.MediaNumber != (int)Convert.ToInt64(values[18]))) return "MediaNumber";
                    if (values[19] == null ? e.TrackNumber != null : (e.TrackNumber != (int)Convert.ToInt64(values[19]))) return "TrackNumber";
                    if (values[20] == null ? e.MediaNumberFromFilename != null : (e.MediaNumberFromFilename != (int)Convert.ToInt64(values[20]))) return "MediaNumberFromFilename";
                    if (values[21] == null ? e.TrackNumberFromFilename != null : (e.TrackNumberFromFilename != (int)Convert.ToInt64(values[21]))) return "TrackNumberFromFilename";
                    // An absent IsPodcast needs a null column. A stored 0 against an absent flag
                    // diverges, because the lifted null != false is true.
                    if (values[22] == null ? e.IsPodcast != null : (e.IsPodcast != (Convert.ToInt64(values[22]) != 0L))) return "IsPodcast";
                    if (values[23] == null ? e.IsRadioBan != null : (e.IsRadioBan != (Convert.ToInt64(values[23]) != 0L))) return "IsRadioBan";
                    if (values[24] == null ? e.IsAudioBook != null : (e.IsAudioBook != (Convert.ToInt64(values[24]) != 0L))) return "IsAudioBook";
                    if (values[25] == null ? e.EffectiveComputeVersion != null : (e.EffectiveComputeVersion != (int)Convert.ToInt64(values[25]))) return "EffectiveComputeVersion";
                    // Hash columns go through ColumnBytesEqual only when they are non-null. The
                    // (byte[]) cast throws if the column holds any other type, such as a string.
                    if (values[26] == null ? e.EffectiveComputeHash != null : !ColumnBytesEqual(e.EffectiveComputeHash, (byte[])values[26]!)) return "EffectiveComputeHash";
                    // FromSooidBytes is called only for a non-null column, because the conditional
                    // operator takes the null branch first. An absent id with a null column never
                    // reaches the conversion.
                    if (values[27] == null ? e.ComputedPerformanceId != null : !ColumnSooidEqual(e.ComputedPerformanceId, FromSooidBytes(values[27]))) return "ComputedPerformanceId";
                    if (values[28] == null ? e.MungedPartName != null : (e.MungedPartName != (string?)values[28])) return "MungedPartName";
                    if (values[29] == null ? e.MungedSectionName != null : (e.MungedSectionName != (string?)values[29])) return "MungedSectionName";
                    // DuplicateOf uses the same optional id rule. A present id with a null column,
                    // or an absent id with a non-null column, both return this name.
                    if (values[30] == null ? e.DuplicateOf != null : !ColumnSooidEqual(e.DuplicateOf, FromSooidBytes(values[30]))) return "DuplicateOf";
                    if (values[31] == null ? e.TagExtractVersion != null : (e.TagExtractVersion != (int)Convert.ToInt64(values[31]))) return "TagExtractVersion";
                    // MetadataTrackId is an optional id. The lookup fields that follow are
                    // compared independently of it, so a matching id with a different status still
                    // diverges.
                    if (values[32] == null ? e.MetadataTrackId != null : !ColumnSooidEqual(e.MetadataTrackId, FromSooidBytes(values[32]))) return "MetadataTrackId";
                    // Enum columns go through ParseEnum, which is given the record type and field
                    // name along with the raw value. The comparison is made against the parsed
                    // enum, not against the raw column.
                    if (values[33] == null ? e.MetadataLookupStatus != null : (e.MetadataLookupStatus != ParseEnum<MusicDb.MetadataLookupStatus>(recordtype, values[33], "MetadataLookupStatus"))) return "MetadataLookupStatus";
                    // This Guid field is optional, unlike StorageBackendId. A null column is fine
                    // when the field is absent, but a present column still needs exactly 16 bytes.
                    if (values[34] == null ? e.MetadataLookupClumpId != null : (e.MetadataLookupClumpId != new Guid((byte[])values[34]!))) return "MetadataLookupClumpId";
                    // The lookup timestamps keep 64-bit width, while the attempt count two lines
                    // below is narrowed to int.
                    if (values[35] == null ? e.MetadataLookupStatusTimestamp != null : (e.MetadataLookupStatusTimestamp != Convert.ToInt64(values[35]))) return "MetadataLookupStatusTimestamp";
                    if (values[36] == null ? e.MetadataUpdateTimestamp != null : (e.MetadataUpdateTimestamp != Convert.ToInt64(values[36]))) return "MetadataUpdateTimestamp";
                    if (values[37] == null ? e.MetadataLookupAttemptCount != null : (e.MetadataLookupAttemptCount != (int)Convert.ToInt64(values[37]))) return "MetadataLookupAttemptCount";
                    if (values[38] == null ? e.IsCorrupt != null : (e.IsCorrupt != (Convert.ToInt64(values[38]) != 0L))) return "IsCorrupt";
                    // The three service ids at 39–41 are independent optional ids. Each is checked
                    // on its own, and any of them can be present while the others are absent.
                    if (values[39] == null ? e.AlbumServiceId != null : !ColumnSooidEqual(e.AlbumServiceId, FromSooidBytes(values[39]))) return "AlbumServiceId";
                    if (values[40] == null ? e.ServiceId != null : !ColumnSooidEqual(e.ServiceId, FromSooidBytes(values[40]))) return "ServiceId";
                    if (values[41] == null ? e.AlbumMainPerformerServiceId != null : !ColumnSooidEqual(e.AlbumMainPerformerServiceId, FromSooidBytes(values[41]))) return "AlbumMainPerformerServiceId";
                    if (values[42] == null ? e.AnalysisVersion != null : (e.AnalysisVersion != (int)Convert.ToInt64(values[42]))) return "AnalysisVersion";
                    if (values[43] == null ? e.NoiseStartMs != null : (e.NoiseStartMs != (int)Convert.ToInt64(values[43]))) return "NoiseStartMs";
                    if (values[44] == null ? e.NoiseEndMs != null : (e.NoiseEndMs != (int)Convert.ToInt64(values[44]))) return "NoiseEndMs";
                    // For doubles, a null column also accepts a field that is present but NaN, so
                    // NaN and absent are treated as the same. A non-null column is left to
                    // ColumnDoubleEqual.
                    if (values[45] == null ? ((e.Gain != null && !double.IsNaN(e.Gain.Value))) : !ColumnDoubleEqual(e.Gain, Convert.ToDouble(values[45]))) return "Gain";
                    // Trace for Peak: a null column with Peak absent or NaN passes, while a null
                    // column with Peak 0.5 evaluates to true and returns "Peak". With column 0.5,
                    // the result is whatever ColumnDoubleEqual decides for the pair.
                    if (values[46] == null ? ((e.Peak != null && !double.IsNaN(e.Peak.Value))) : !ColumnDoubleEqual(e.Peak, Convert.ToDouble(values[46]))) return "Peak";
                    if (values[47] == null ? e.IsDts != null : (e.IsDts != (Convert.ToInt64(values[47]) != 0L))) return "IsDts";
                    if (values[48] == null ? e.MQASampleRate != null : (e.MQASampleRate != (int)Convert.ToInt64(values[48]))) return "MQASampleRate";
                    if (values[49] == null ? e.AnalysisUsedAnalysisService != null : (e.AnalysisUsedAnalysisService != (Convert.ToInt64(values[49]) != 0L))) return "AnalysisUsedAnalysisService";
                    // Frame counts are kept as 64-bit, like FrameCount at 56, so counts beyond the
                    // int range compare exactly.
                    if (values[50] == null ? e.StreamAnalysisFrameCount != null : (e.StreamAnalysisFrameCount != Convert.ToInt64(values[50]))) return "StreamAnalysisFrameCount";
                    // ParseEnum receives the same name this check returns, "Format", so keep the
                    // two strings in step when renaming. ParseEnum runs only for a non-null
                    // column.
                    if (values[51] == null ? e.Format != null : (e.Format != ParseEnum<MusicDb.FileFormat>(recordtype, values[51], "Format"))) return "Format";
                    if (values[52] == null ? e.SampleRate != null : (e.SampleRate != (int)Convert.ToInt64(values[52]))) return "SampleRate";
                    if (values[53] == null ? e.BitsPerSample != null : (e.BitsPerSample != (int)Convert.ToInt64(values[53]))) return "BitsPerSample";
                    if (values[54] == null ? e.Channels != null : (e.Channels != (int)Convert.ToInt64(values[54]))) return "Channels";
                    if (values[55] == null ? e.ChannelLayout != null : (e.ChannelLayout != (string?)values[55])) return "ChannelLayout";
                    if (values[56] == null ? e.FrameCount != null : (e.FrameCount != Convert.ToInt64(values[56]))) return "FrameCount";
                    if (values[57] == null ? e.BitRate != null : (e.BitRate != (int)Convert.ToInt64(values[57]))) return "BitRate";
                    // OrganizedStorageHash and its version at 59 are separate columns, so a
                    // matching hash with a different version still returns
                    // "OrganizedStorageVersion".
                    if (values[58] == null ? e.OrganizedStorageHash != null : !ColumnBytesEqual(e.OrganizedStorageHash, (byte[])values[58]!)) return "OrganizedStorageHash";
                    if (values[59] == null ? e.OrganizedStorageVersion != null : (e.OrganizedStorageVersion != (int)Convert.ToInt64(values[59]))) return "OrganizedStorageVersion";
                    if (values[60] == null ? e.TrackSettingsSeq != null : (e.TrackSettingsSeq != (int)Convert.ToInt64(values[60]))) return "TrackSettingsSeq";
                    if (values[61] == null ? e.ClumpingSettingsSeq != null : (e.ClumpingSettingsSeq != (int)Convert.ToInt64(values[61]))) return "ClumpingSettingsSeq";
                    if (values[62] == null ? e.ComputeSettingsSeq != null : (e.ComputeSettingsSeq != (int)Convert.ToInt64(values[62]))) return "ComputeSettingsSeq";
                    // Waveform is the last top-level scalar. From here on, groups of columns stand
                    // for embedded messages, and the child lists follow at the end.
                    if (values[63] == null ? e.Waveform != null : !ColumnBytesEqual(e.Waveform, (byte[])values[63]!)) return "Waveform";
                    // embedded message 'localmetadata'
                    if (values[65] == null) { if (e.LocalMetadata != null) return "LocalMetadata"; }
                    else {
                        // The column says LocalMetadata exists, so a message without it diverges
                        // under the parent name, before any sub-field is looked at.
                        if (e.LocalMetadata == null) return "LocalMetadata";
                        // LocalMetadata's presence is decided by values[65] alone. When that
                        // column is null, the sub-columns 66–110 are not read at all, so their
                        // contents cannot change the result. When it is non-null, eTmp is the
                        // message whose sub-fields those columns must match.
                        var eTmp = e.LocalMetadata;
                        // Sub-field names are prefixed with the parent field name and an
                        // underscore, e.g. "LocalMetadata_Title". Nesting deeper adds one more
                        // prefix per level.
                        if (values[66] == null ? eTmp.Title != null : (eTmp.Title != (string?)values[66])) return "LocalMetadata_Title";
                        // Nested booleans use the same nonzero rule as top-level ones. The lifted
                        // comparison makes an absent IsTitleReal diverge from any stored number,
                        // including 0.
                        if (values[67] == null ? eTmp.IsTitleReal != null : (eTmp.IsTitleReal != (Convert.ToInt64(values[67]) != 0L))) return "LocalMetadata_IsTitleReal";
                        if (values[68] == null ? eTmp.MediaNumber != null : (eTmp.MediaNumber != (int)Convert.ToInt64(values[68]))) return "LocalMetadata_MediaNumber";
                        if (values[69] == null ? eTmp.TrackNumber != null : (eTmp.TrackNumber != (int)Convert.ToInt64(values[69]))) return "LocalMetadata_TrackNumber";
                        if (values[70] == null ? eTmp.MQASampleRate != null : (eTmp.MQASampleRate != (int)Convert.ToInt64(values[70]))) return "LocalMetadata_MQASampleRate";
                        if (values[71] == null ? eTmp.WorkTag != null : (eTmp.WorkTag != (string?)values[71])) return "LocalMetadata_WorkTag";
                        if (values[72] == null ? eTmp.PartTag != null : (eTmp.PartTag != (string?)values[72])) return "LocalMetadata_PartTag";
                        if (values[73] == null ? eTmp.SectionTag != null : (eTmp.SectionTag != (string?)values[73])) return "LocalMetadata_SectionTag";
                        if (values[74] == null ? eTmp.WorkIdTag != null : (eTmp.WorkIdTag != (string?)values[74])) return "LocalMetadata_WorkIdTag";
                        if (values[75] == null ? eTmp.PerformanceLocation != null : (eTmp.PerformanceLocation != (string?)values[75])) return "LocalMetadata_PerformanceLocation";
                        if (values[76] == null ? eTmp.IsLive != null : (eTmp.IsLive != (Convert.ToInt64(values[76]) != 0L))) return "LocalMetadata_IsLive";
                        if (values[77] == null ? eTmp.AlbumTitleTag != null : (eTmp.AlbumTitleTag != (string?)values[77])) return "LocalMetadata_AlbumTitleTag";
                        if (values[78] == null ? eTmp.DiscSubtitleTag != null : (eTmp.DiscSubtitleTag != (string?)values[78])) return "LocalMetadata_DiscSubtitleTag";
                        // Lyrics and LRC are compared as whole strings, so a single changed
                        // character anywhere returns that field's name.
                        if (values[79] == null ? eTmp.Lyrics != null : (eTmp.Lyrics != (string?)values[79])) return "LocalMetadata_Lyrics";
                        if (values[80] == null ? eTmp.LRC != null : (eTmp.LRC != (string?)values[80])) return "LocalMetadata_LRC";
                        // embedded message 'datetime'
                        if (values[81] == null && values[82] == null && values[83] == null && values[84] == null && values[85] == null && values[86] == null) { if (eTmp.ImportDateTag != null) return "LocalMetadata_ImportDateTag"; }
                        else {
                            // Any one of the six columns 81–86 being non-null marks ImportDateTag
                            // as present. Trace: Year column 2021 with the other five null means
                            // present. If the message has the date, Year is compared, and then the
                            // null Month column returns "LocalMetadata_ImportDateTag_Month".
                            if (eTmp.ImportDateTag == null) return "LocalMetadata_ImportDateTag";
                            var eTmpTmp = eTmp.ImportDateTag;
                            // Once the date is known to be present, each part is required: a null
                            // part column is a divergence under that part's name, not a match.
                            if (values[81] == null) return "LocalMetadata_ImportDateTag_Year";
                            // Date parts are narrowed to int like the other int fields. The Year
                            // column must hold something Convert.ToInt64 accepts, or the
                            // conversion throws instead of returning a name.
                            if (eTmpTmp.Year != (int)Convert.ToInt64(values[81])) return "LocalMetadata_ImportDateTag_Year";
                            if (values[82] == null) return "LocalMetadata_ImportDateTag_Month";
                            if (eTmpTmp.Month != (int)Convert.ToInt64(values[82])) return "LocalMetadata_ImportDateTag_Month";
                            if (values[83] == null) return "LocalMetadata_ImportDateTag_Day";
                            if (eTmpTmp.Day != (int)Convert.ToInt64(values[83])) return "LocalMetadata_ImportDateTag_Day";
                            if (values[84] == null) return "LocalMetadata_ImportDateTag_Hour";
                            if (eTmpTmp.Hour != (int)Convert.ToInt64(values[84])) return "LocalMetadata_ImportDateTag_Hour";
                            if (values[85] == null) return "LocalMetadata_ImportDateTag_Minute";
                            if (eTmpTmp.Minute != (int)Convert.ToInt64(values[85])) return "LocalMetadata_ImportDateTag_Minute";
                            if (values[86] == null) return "LocalMetadata_ImportDateTag_Second";
                            if (eTmpTmp.Second != (int)Convert.ToInt64(values[86])) return "LocalMetadata_ImportDateTag_Second";
                        }
                        // embedded message 'replaygaindata'
                        if (values[87] == null) { if (eTmp.ReplayGainData != null) return "LocalMetadata_ReplayGainData"; }
                        else {
                            // ReplayGainData's presence comes from values[87] alone, not from its
                            // five double columns. A null 87 leaves 88–92 unread, and a non-null
                            // 87 requires the message to carry ReplayGainData.
                            if (eTmp.ReplayGainData == null) return "LocalMetadata_ReplayGainData";
                            var eTmpTmp2 = eTmp.ReplayGainData;
                            // These nested doubles use the same NaN rule as the top-level ones: a
                            // null column accepts an absent or NaN value.
                            if (values[88] == null ? ((eTmpTmp2.TrackGainDb != null && !double.IsNaN(eTmpTmp2.TrackGainDb.Value))) : !ColumnDoubleEqual(eTmpTmp2.TrackGainDb, Convert.ToDouble(values[88]))) return "LocalMetadata_ReplayGainData_TrackGainDb";
                            // Each gain and peak is checked on its own. With column 87 set, all
                            // five double columns may still be null, as long as the message values
                            // are absent or NaN.
                            if (values[89] == null ? ((eTmpTmp2.TrackPeakLinear != null && !double.IsNaN(eTmpTmp2.TrackPeakLinear.Value))) : !ColumnDoubleEqual(eTmpTmp2.TrackPeakLinear, Convert.ToDouble(values[89]))) return "LocalMetadata_ReplayGainData_TrackPeakLinear";
                            if (values[90] == null ? ((eTmpTmp2.AlbumGainDb != null && !double.IsNaN(eTmpTmp2.AlbumGainDb.Value))) : !ColumnDoubleEqual(eTmpTmp2.AlbumGainDb, Convert.ToDouble(values[90]))) return "LocalMetadata_ReplayGainData_AlbumGainDb";
                            if (values[91] == null ? ((eTmpTmp2.AlbumPeakLinear != null && !double.IsNaN(eTmpTmp2.AlbumPeakLinear.Value))) : !ColumnDoubleEqual(eTmpTmp2.AlbumPeakLinear, Convert.ToDouble(values[91]))) return "LocalMetadata_ReplayGainData_AlbumPeakLinear";
                            // ReferenceLoudnessLUFS is last in the group, so a message that
                            // diverges both here and in TrackGainDb reports the gain name.
                            if (values[92] == null ? ((eTmpTmp2.ReferenceLoudnessLUFS != null && !double.IsNaN(eTmpTmp2.ReferenceLoudnessLUFS.Value))) : !ColumnDoubleEqual(eTmpTmp2.ReferenceLoudnessLUFS, Convert.ToDouble(values[92]))) return "LocalMetadata_ReplayGainData_ReferenceLoudnessLUFS";
                        }
                        // embedded message 'datetime'
                        if (values[93] == null && values[94] == null && values[95] == null && values[96] == null && values[97] == null && values[98] == null) { if (eTmp.PerformanceStartDate != null) return "LocalMetadata_PerformanceStartDate"; }
                        else {
                            // PerformanceStartDate uses the six-column presence rule on its own
                            // columns 93–98, independent of ImportDateTag. One date may be absent
                            // while another is present.
                            if (eTmp.PerformanceStartDate == null) return "LocalMetadata_PerformanceStartDate";
                            var eTmpTmp3 = eTmp.PerformanceStartDate;
                            if (values[93] == null) return "LocalMetadata_PerformanceStartDate_Year";
                            if (eTmpTmp3.Year != (int)Convert.ToInt64(values[93])) return "LocalMetadata_PerformanceStartDate_Year";
                            if (values[94] == null) return "LocalMetadata_PerformanceStartDate_Month";
                            if (eTmpTmp3.Month != (int)Convert.ToInt64(values[94])) return "LocalMetadata_PerformanceStartDate_Month";
                            if (values[95] == null) return "LocalMetadata_PerformanceStartDate_Day";
                            if (eTmpTmp3.Day != (int)Convert.ToInt64(values[95])) return "LocalMetadata_PerformanceStartDate_Day";
                            if (values[96] == null) return "LocalMetadata_PerformanceStartDate_Hour";
                            if (eTmpTmp3.Hour != (int)Convert.ToInt64(values[96])) return "LocalMetadata_PerformanceStartDate_Hour";
                            if (values[97] == null) return "LocalMetadata_PerformanceStartDate_Minute";
                            if (eTmpTmp3.Minute != (int)Convert.ToInt64(values[97])) return "LocalMetadata_PerformanceStartDate_Minute";
                            if (values[98] == null) return "LocalMetadata_PerformanceStartDate_Second";
                            if (eTmpTmp3.Second != (int)Convert.ToInt64(values[98])) return "LocalMetadata_PerformanceStartDate_Second";
                        }
                        // embedded message 'datetime'
                        if (values[99] == null && values[100] == null && values[101] == null && values[102] == null && values[103] == null && values[104] == null) { if (eTmp.PerformanceEndDate != null) return "LocalMetadata_PerformanceEndDate"; }
                        else {
                            // PerformanceEndDate is not checked against PerformanceStartDate. Each
                            // date is compared only with its own columns 99–104, so an end before
                            // a start still round-trips.
                            if (eTmp.PerformanceEndDate == null) return "LocalMetadata_PerformanceEndDate";
                            var eTmpTmp4 = eTmp.PerformanceEndDate;
                            if (values[99] == null) return "LocalMetadata_PerformanceEndDate_Year";
                            if (eTmpTmp4.Year != (int)Convert.ToInt64(values[99])) return "LocalMetadata_PerformanceEndDate_Year";
                            if (values[100] == null) return "LocalMetadata_PerformanceEndDate_Month";
                            if (eTmpTmp4.Month != (int)Convert.ToInt64(values[100])) return "LocalMetadata_PerformanceEndDate_Month";
                            if (values[101] == null) return "LocalMetadata_PerformanceEndDate_Day";
                            if (eTmpTmp4.Day != (int)Convert.ToInt64(values[101])) return "LocalMetadata_PerformanceEndDate_Day";
                            if (values[102] == null) return "LocalMetadata_PerformanceEndDate_Hour";
                            if (eTmpTmp4.Hour != (int)Convert.ToInt64(values[102])) return "LocalMetadata_PerformanceEndDate_Hour";
                            if (values[103] == null) return "LocalMetadata_PerformanceEndDate_Minute";
                            if (eTmpTmp4.Minute != (int)Convert.ToInt64(values[103])) return "LocalMetadata_PerformanceEndDate_Minute";
                            if (values[104] == null) return "LocalMetadata_PerformanceEndDate_Second";
                            if (eTmpTmp4.Second != (int)Convert.ToInt64(values[104])) return "LocalMetadata_PerformanceEndDate_Second";
                        }
                        // embedded message 'datetime'
                        if (values[105] == null && values[106] == null && values[107] == null && values[108] == null && values[109] == null && values[110] == null) { if (eTmp.ReleaseDateTag != null) return "LocalMetadata_ReleaseDateTag"; }
                        else {
                            // ReleaseDateTag is the last group inside LocalMetadata. Getting past
                            // it without a return means every LocalMetadata sub-field matched.
                            if (eTmp.ReleaseDateTag == null) return "LocalMetadata_ReleaseDateTag";
                            var eTmpTmp5 = eTmp.ReleaseDateTag;
                            if (values[105] == null) return "LocalMetadata_ReleaseDateTag_Year";
                            if (eTmpTmp5.Year != (int)Convert.ToInt64(values[105])) return "LocalMetadata_ReleaseDateTag_Year";
                            if (values[106] == null) return "LocalMetadata_ReleaseDateTag_Month";
                            if (eTmpTmp5.Month != (int)Convert.ToInt64(values[106])) return "LocalMetadata_ReleaseDateTag_Month";
                            if (values[107] == null) return "LocalMetadata_ReleaseDateTag_Day";
                            if (eTmpTmp5.Day != (int)Convert.ToInt64(values[107])) return "LocalMetadata_ReleaseDateTag_Day";
                            if (values[108] == null) return "LocalMetadata_ReleaseDateTag_Hour";
                            if (eTmpTmp5.Hour != (int)Convert.ToInt64(values[108])) return "LocalMetadata_ReleaseDateTag_Hour";
                            if (values[109] == null) return "LocalMetadata_ReleaseDateTag_Minute";
                            if (eTmpTmp5.Minute != (int)Convert.ToInt64(values[109])) return "LocalMetadata_ReleaseDateTag_Minute";
                            if (values[110] == null) return "LocalMetadata_ReleaseDateTag_Second";
                            if (eTmpTmp5.Second != (int)Convert.ToInt64(values[110])) return "LocalMetadata_ReleaseDateTag_Second";
                        }
                    }
                    // embedded message 'datetime'
                    if (values[111] == null && values[112] == null && values[113] == null && values[114] == null && values[115] == null && values[116] == null) { if (e.Date != null) return "Date"; }
                    else {
                        // The top-level Date sits outside the LocalMetadata block, so it is
                        // checked on columns 111–116 even when LocalMetadata is absent.
                        if (e.Date == null) return "Date";
                        var eTmp6 = e.Date;
                        if (values[111] == null) return "Date_Year";
                        if (eTmp6.Year != (int)Convert.ToInt64(values[111])) return "Date_Year";
                        if (values[112] == null) return "Date_Month";
                        if (eTmp6.Month != (int)Convert.ToInt64(values[112])) return "Date_Month";
                        if (values[113] == null) return "Date_Day";
                        if (eTmp6.Day != (int)Convert.ToInt64(values[113])) return "Date_Day";
                        if (values[114] == null) return "Date_Hour";
                        if (eTmp6.Hour != (int)Convert.ToInt64(values[114])) return "Date_Hour";
                        if (values[115] == null) return "Date_Minute";
                        if (eTmp6.Minute != (int)Convert.ToInt64(values[115])) return "Date_Minute";
                        if (values[116] == null) return "Date_Second";
                        if (eTmp6.Second != (int)Convert.ToInt64(values[116])) return "Date_Second";
                    }
                    // embedded message 'tidaltrackcopyright'
                    if (values[117] == null) { if (e.TidalTrackCopyright != null) return "TidalTrackCopyright"; }
                    else {
                        if (e.TidalTrackCopyright == null) return "TidalTrackCopyright";
                        var eTmp7 = e.TidalTrackCopyright;
                        // values[117] is already known to be non-null here, so this check never
                        // returns. Only the flag comparison on the next line can fail.
                        if (values[117] == null) return "TidalTrackCopyright_AllowStreaming";
                        if (eTmp7.AllowStreaming != (Convert.ToInt64(values[117]) != 0L)) return "TidalTrackCopyright_AllowStreaming";
                        // embedded message 'datetime'
                        if (values[118] == null && values[119] == null && values[120] == null && values[121] == null && values[122] == null && values[123] == null) { if (eTmp7.StreamingStartDate != null) return "TidalTrackCopyright_StreamingStartDate"; }
                        else {
                            if (eTmp7.StreamingStartDate == null) return "TidalTrackCopyright_StreamingStartDate";
                            var eTmpTmp6 = eTmp7.StreamingStartDate;
                            if (values[118] == null) return "TidalTrackCopyright_StreamingStartDate_Year";
                            if (eTmpTmp6.Year != (int)Convert.ToInt64(values[118])) return "TidalTrackCopyright_StreamingStartDate_Year";
                            if (values[119] == null) return "TidalTrackCopyright_StreamingStartDate_Month";
                            if (eTmpTmp6.Month != (int)Convert.ToInt64(values[119])) return "TidalTrackCopyright_StreamingStartDate_Month";
                            if (values[120] == null) return "TidalTrackCopyright_StreamingStartDate_Day";
                            if (eTmpTmp6.Day != (int)Convert.ToInt64(values[120])) return "TidalTrackCopyright_StreamingStartDate_Day";
                            if (values[121] == null) return "TidalTrackCopyright_StreamingStartDate_Hour";
                            if (eTmpTmp6.Hour != (int)Convert.ToInt64(values[121])) return "TidalTrackCopyright_StreamingStartDate_Hour";
                            if (values[122] == null) return "TidalTrackCopyright_StreamingStartDate_Minute";
                            if (eTmpTmp6.Minute != (int)Convert.ToInt64(values[122])) return "TidalTrackCopyright_StreamingStartDate_Minute";
                            if (values[123] == null) return "TidalTrackCopyright_StreamingStartDate_Second";
                            if (eTmpTmp6.Second != (int)Convert.ToInt64(values[123])) return "TidalTrackCopyright_StreamingStartDate_Second";
                        }
                        // embedded message 'datetime'
                        if (values[124] == null && values[125] == null && values[126] == null && values[127] == null && values[128] == null && values[129] == null) { if (eTmp7.StreamingEndDate != null) return "TidalTrackCopyright_StreamingEndDate"; }
                        else {
                            // StreamingEndDate follows the six-column presence rule on 124–129. A
                            // message that has the start date but not the end date needs all six
                            // of these columns to be null.
                            if (eTmp7.StreamingEndDate == null) return "TidalTrackCopyright_StreamingEndDate";
                            var eTmpTmp7 = eTmp7.StreamingEndDate;
                            if (values[124] == null) return "TidalTrackCopyright_StreamingEndDate_Year";
                            if (eTmpTmp7.Year != (int)Convert.ToInt64(values[124])) return "TidalTrackCopyright_StreamingEndDate_Year";
                            if (values[125] == null) return "TidalTrackCopyright_StreamingEndDate_Month";
                            if (eTmpTmp7.Month != (int)Convert.ToInt64(values[125])) return "TidalTrackCopyright_StreamingEndDate_Month";
                            if (values[126] == null) return "TidalTrackCopyright_StreamingEndDate_Day";
                            if (eTmpTmp7.Day != (int)Convert.ToInt64(values[126])) return "TidalTrackCopyright_StreamingEndDate_Day";
                            if (values[127] == null) return "TidalTrackCopyright_StreamingEndDate_Hour";
                            if (eTmpTmp7.Hour != (int)Convert.ToInt64(values[127])) return "TidalTrackCopyright_StreamingEndDate_Hour";
                            if (values[128] == null) return "TidalTrackCopyright_StreamingEndDate_Minute";
                            if (eTmpTmp7.Minute != (int)Convert.ToInt64(values[128])) return "TidalTrackCopyright_StreamingEndDate_Minute";
                            if (values[129] == null) return "TidalTrackCopyright_StreamingEndDate_Second";
                            if (eTmpTmp7.Second != (int)Convert.ToInt64(values[129])) return "TidalTrackCopyright_StreamingEndDate_Second";
                        }
                    }
                    // embedded message 'datetime'
                    if (values[130] == null && values[131] == null && values[132] == null && values[133] == null && values[134] == null && values[135] == null) { if (e.ImportDate != null) return "ImportDate"; }
                    else {
                        // ImportDate at 130–135 is a separate field from LocalMetadata's
                        // ImportDateTag at 81–86. The two are compared independently and may
                        // differ from each other.
                        if (e.ImportDate == null) return "ImportDate";
                        var eTmp8 = e.ImportDate;
                        if (values[130] == null) return "ImportDate_Year";
                        if (eTmp8.Year != (int)Convert.ToInt64(values[130])) return "ImportDate_Year";
                        if (values[131] == null) return "ImportDate_Month";
                        if (eTmp8.Month != (int)Convert.ToInt64(values[131])) return "ImportDate_Month";
                        if (values[132] == null) return "ImportDate_Day";
                        if (eTmp8.Day != (int)Convert.ToInt64(values[132])) return "ImportDate_Day";
                        if (values[133] == null) return "ImportDate_Hour";
                        if (eTmp8.Hour != (int)Convert.ToInt64(values[133])) return "ImportDate_Hour";
                        if (values[134] == null) return "ImportDate_Minute";
                        if (eTmp8.Minute != (int)Convert.ToInt64(values[134])) return "ImportDate_Minute";
                        if (values[135] == null) return "ImportDate_Second";
                        if (eTmp8.Second != (int)Convert.ToInt64(values[135])) return "ImportDate_Second";
                    }
                    // embedded message 'r128data'
                    if (values[136] == null) { if (e.R128Data != null) return "R128Data"; }
                    else {
                        // R128Data's presence is keyed on values[136]. Its loudness fields are
                        // plain doubles with no absent state, so the NaN test below applies to the
                        // value directly rather than to a nullable.
                        if (e.R128Data == null) return "R128Data";
                        var eTmp9 = e.R128Data;
                        // A null column matches only a NaN loudness. A real number stored as null
                        // is reported as a divergence.
                        if (values[137] == null ? !double.IsNaN(eTmp9.Loudness) : !ColumnDoubleEqual(eTmp9.Loudness, Convert.ToDouble(values[137]))) return "R128Data_Loudness";
                        // Trace: a null column with LoudnessRange NaN passes, and a null column
                        // with LoudnessRange 7.5 returns "R128Data_LoudnessRange".
                        if (values[138] == null ? !double.IsNaN(eTmp9.LoudnessRange) : !ColumnDoubleEqual(eTmp9.LoudnessRange, Convert.ToDouble(values[138]))) return "R128Data_LoudnessRange";
                    }
                    // list 'localtrack.imageids'
                    if (e.ImageIds.Count != children[0].Count) return "localtrack_imageids";
                    // Column 0 of each child row holds the element. A null element column always
                    // diverges, since list items have no absent value.
                    for (int i = 0; i < e.ImageIds.Count; i++) { var row = children[0][i]; var item = e.ImageIds[i]; if (row[0] == null || item != Convert.ToInt64(row[0])) return "localtrack_imageids.value"; }
                    // list 'localtrack.trackperformers'
                    if (e.TrackPerformers.Count != children[1].Count) return "localtrack_trackperformers";
                    // Lists are compared by position: message element i against child row i.
                    // Trace: TrackPerformers ["A","B"] against rows "B","A" passes the count check
                    // and returns "localtrack_trackperformers.value" at i = 0. The count check
                    // comes first, so children[1][i] never indexes past the list.
                    for (int i = 0; i < e.TrackPerformers.Count; i++) { var row = children[1][i]; var item = e.TrackPerformers[i]; if (row[0] == null || item != (string?)row[0]) return "localtrack_trackperformers.value"; }
                    // list 'localtrack.trackcomposers'
                    if (e.TrackComposers.Count != children[2].Count) return "localtrack_trackcomposers";
                    // Composers follow the same ordered, exact rule. A missing or extra composer
                    // is reported by the count check under the list name, not as .value.
                    for (int i = 0; i < e.TrackComposers.Count; i++) { var row = children[2][i]; var item = e.TrackComposers[i]; if (row[0] == null || item != (string?)row[0]) return "localtrack_trackcomposers.value"; }
                    // list 'localtrack.syncdata'
                    if (e.SyncData.Count != children[3].Count) return "localtrack_syncdata";
                    // Each SyncData element spans three required columns in one child row.
                    // BrokerId needs a 16-byte array in row[0], or the cast or the Guid
                    // constructor throws.
                    for (int i = 0; i < e.SyncData.Count; i++) { var row = children[3][i]; var item = e.SyncData[i];
                        if (row[0] == null || item.BrokerId != new Guid((byte[])row[0]!)) return "localtrack_syncdata.BrokerId";
                        // TrackId and Timestamp are compared as 64-bit values without narrowing.
                        // Checks inside one row run left to right, so a row that is wrong in all
                        // three columns reports the BrokerId name.
                        if (row[1] == null || item.TrackId != Convert.ToInt64(row[1])) return "localtrack_syncdata.item_TrackId";
                        if (row[2] == null || item.Timestamp != Convert.ToInt64(row[2])) return "localtrack_syncdata.Timestamp";
                    }
                    // list 'localtrack.localmetadata.credits'
                    if (e.LocalMetadata == null) { if (children[4].Count != 0) return "localtrack_localmetadata_credits"; }
                    else {
                    // When LocalMetadata is present, its credits must match children[4] by count.
                    // When it is absent, the guard above accepts only an empty children[4], so
                    // stray credit rows for a message without LocalMetadata diverge.
                    if (e.LocalMetadata.Credits.Count != children[4].Count) return "localtrack_localmetadata_credits";
                    for (int i = 0; i < e.LocalMetadata.Credits.Count; i++) { var row = children[4][i]; var item = e.LocalMetadata.Credits[i];
                        // A credit's performer id is required in row[0]. FromSooidBytes runs only
                        // after the null test has passed.
                        if (row[0] == null || !ColumnSooidEqual(item.PerformerId, FromSooidBytes(row[0]))) return "localtrack_localmetadata_credits.PerformerId";
                        if (row[1] == null || item.Role != (string?)row[1]) return "localtrack_localmetadata_credits.Role";
                        // The credit type is optional: a null column matches an absent type.
                        // PerformerId and Role are required.
                        if (row[2] == null ? item.Type != null : (item.Type != ParseEnum<Eldelin.Msg.Metadata.CreditType>(recordtype, row[2], "localtrack_localmetadata_credits.Type"))) return "localtrack_localmetadata_credits.Type";
                    }}
                    // list 'localtrack.localmetadata.usertags'
                    if (e.LocalMetadata == null) { if (children[5].Count != 0) return "localtrack_localmetadata_usertags"; }
                    else {
                    // User tags follow the credits rule. Absent LocalMetadata needs zero rows in
                    // children[5]; otherwise the rows must equal the tags in count, order and
                    // exact string value.
                    if (e.LocalMetadata.UserTags.Count != children[5].Count) return "localtrack_localmetadata_usertags";
                    for (int i = 0; i < e.LocalMetadata.UserTags.Count; i++) { var row = children[5][i]; var item = e.LocalMetadata.UserTags[i]; if (row[0] == null || item != (string?)row[0]) return "localtrack_localmetadata_usertags.value"; }}
                    // list 'localtrack.r128data.truepeak'
                    if (e.R128Data == null) { if (children[6].Count != 0) return "localtrack_r128data_truepeak"; }
                    else {
                    // TruePeak's count must equal children[6].Count. By this point R128Data's
                    // presence has already been matched against values[136], so only the list
                    // contents are left to check.
                    if (e.R128Data.TruePeak.Count != children[6].Count) return "localtrack_r128data_truepeak";
                    // Peak list entries follow the same rule as R128 loudness: a null element
                    // column matches only NaN.
                    for (int i = 0; i < e.R128Data.TruePeak.Count; i++) { var row = children[6][i]; var item = e.R128Data.TruePeak[i]; if (row[0] == null ? !double.IsNaN(item) : !ColumnDoubleEqual(item, Convert.ToDouble(row[0]))) return "localtrack_r128data_truepeak.value"; }}
                    // list 'localtrack.r128data.samplepeak'
                    if (e.R128Data == null) { if (children[7].Count != 0) return "localtrack_r128data_samplepeak"; }
                    else {
                    // SamplePeak uses its own list, children[7], so true-peak and sample-peak rows
                    // are never mixed. Each list is checked by count before its elements.
                    if (e.R128Data.SamplePeak.Count != children[7].Count) return "localtrack_r128data_samplepeak";
                    for (int i = 0; i < e.R128Data.SamplePeak.Count; i++) { var row = children[7][i]; var item = e.R128Data.SamplePeak[i]; if (row[0] == null ? !double.IsNaN(item) : !ColumnDoubleEqual(item, Convert.ToDouble(row[0]))) return "localtrack_r128data_samplepeak.value"; }}
                    // Null is reached only after every scalar, embedded group and list in this
                    // layout has matched.
                    return null;
                }
                // Catalogue metadata track: 67 column slots and six child lists. The list names
                // below use the "metadatatrack_" table prefix, even where the list is named
                // 'track.*'.
                case 1: { // track_base (Eldelin.Msg.Metadata.Track)
                    // The cast throws InvalidCastException unless the message is this catalogue
                    // Track class. Reads reach values[67] and children[5], so values needs at
                    // least 68 entries and children at least six lists.
                    var e = (Eldelin.Msg.Metadata.Track)msg;
                    // The first two ids are optional and share the id rule: a null column matches
                    // only an absent id, and a non-null column goes through FromSooidBytes before
                    // ColumnSooidEqual.
                    if (values[1] == null ? e.ZalsabexTrackId != null : !ColumnSooidEqual(e.ZalsabexTrackId, FromSooidBytes(values[1]))) return "ZalsabexTrackId";
                    if (values[2] == null ? e.ZalsabexRecordingId != null : !ColumnSooidEqual(e.ZalsabexRecordingId, FromSooidBytes(values[2]))) return "ZalsabexRecordingId";
                    if (values[3] == null ? e.TrackNumber != null : (e.TrackNumber != (int)Convert.ToInt64(values[3]))) return "TrackNumber";
                    if (values[4] == null ? e.MediaNumber != null : (e.MediaNumber != (int)Convert.ToInt64(values[4]))) return "MediaNumber";
                    if (values[5] == null ? e.MediaCount != null : (e.MediaCount != (int)Convert.ToInt64(values[5]))) return "MediaCount";
                    // Title is the only required scalar here. A null column always diverges,
                    // including when the message title is null.
                    if (values[6] == null || e.Title != (string?)values[6]) return "Title";
                    // Version, unlike Title, is optional, so an absent version with a null column
                    // passes.
                    if (values[7] == null ? e.Version != null : (e.Version != (string?)values[7])) return "Version";
                    if (values[8] == null ? e.LengthSeconds != null : (e.LengthSeconds != (int)Convert.ToInt64(values[8]))) return "LengthSeconds";
                    if (values[9] == null ? e.WorkName != null : (e.WorkName != (string?)values[9])) return "WorkName";
                    if (values[10] == null ? e.PartName != null : (e.PartName != (string?)values[10])) return "PartName";
                    if (values[11] == null ? e.SectionName != null : (e.SectionName != (string?)values[11])) return "SectionName";
                    if (values[12] == null ? e.LyricsId != null : !ColumnSooidEqual(e.LyricsId, FromSooidBytes(values[12]))) return "LyricsId";
                    // HasLyrics and HasLRC are flags checked separately from LyricsId above, so a
                    // matching id does not excuse a different flag.
                    if (values[13] == null ? e.HasLyrics != null : (e.HasLyrics != (Convert.ToInt64(values[13]) != 0L))) return "HasLyrics";
                    if (values[14] == null ? e.HasLRC != null : (e.HasLRC != (Convert.ToInt64(values[14]) != 0L))) return "HasLRC";
                    if (values[15] == null ? e.IsPick != null : (e.IsPick != (Convert.ToInt64(values[15]) != 0L))) return "IsPick";
                    if (values[16] == null ? e.IsPerformerPick != null : (e.IsPerformerPick != (Convert.ToInt64(values[16]) != 0L))) return "IsPerformerPick";
                    // Rating is an optional int. A stored 0 diverges from an absent rating because
                    // null != 0 is true.
                    if (values[17] == null ? e.Rating != null : (e.Rating != (int)Convert.ToInt64(values[17]))) return "Rating";
                    if (values[18] == null ? e.IsLive != null : (e.IsLive != (Convert.ToInt64(values[18]) != 0L))) return "IsLive";
                    if (values[19] == null ? e.IsBonusTrack != null : (e.IsBonusTrack != (Convert.ToInt64(values[19]) != 0L))) return "IsBonusTrack";
                    if (values[20] == null ? e.IsRemix != null : (e.IsRemix != (Convert.ToInt64(values[20]) != 0L))) return "IsRemix";
                    if (values[21] == null ? e.IsMultimedia != null : (e.IsMultimedia != (Convert.ToInt64(values[21]) != 0L))) return "IsMultimedia";
                    if (values[22] == null ? e.ContainsExplicitContent != null : (e.ContainsExplicitContent != (Convert.ToInt64(values[22]) != 0L))) return "ContainsExplicitContent";
                    if (values[23] == null ? e.PerformanceId != null : !ColumnSooidEqual(e.PerformanceId, FromSooidBytes(values[23]))) return "PerformanceId";
                    if (values[24] == null ? e.PerformanceLocation != null : (e.PerformanceLocation != (string?)values[24])) return "PerformanceLocation";
                    if (values[25] == null ? e.WorkSequenceNumber != null : (e.WorkSequenceNumber != (int)Convert.ToInt64(values[25]))) return "WorkSequenceNumber";
                    if (values[26] == null ? e.IsStreamable != null : (e.IsStreamable != (Convert.ToInt64(values[26]) != 0L))) return "IsStreamable";
                    // The catalogue gain and peak use the nullable double rule: a null column
                    // passes for absent or NaN, and a non-null column is judged by
                    // ColumnDoubleEqual.
                    if (values[27] == null ? ((e.TrackGain != null && !double.IsNaN(e.TrackGain.Value))) : !ColumnDoubleEqual(e.TrackGain, Convert.ToDouble(values[27]))) return "TrackGain";
                    if (values[28] == null ? ((e.TrackPeak != null && !double.IsNaN(e.TrackPeak.Value))) : !ColumnDoubleEqual(e.TrackPeak, Convert.ToDouble(values[28]))) return "TrackPeak";
                    // ContentHash is a 64-bit value, so it is compared without narrowing to int.
                    if (values[29] == null ? e.ContentHash != null : (e.ContentHash != Convert.ToInt64(values[29]))) return "ContentHash";
                    if (values[30] == null ? e.Timestamp != null : (e.Timestamp != Convert.ToInt64(values[30]))) return "Timestamp";
                    // Popularity and Weight are optional doubles compared like TrackGain, so NaN
                    // in the message with a null column counts as a match.
                    if (values[31] == null ? ((e.Popularity != null && !double.IsNaN(e.Popularity.Value))) : !ColumnDoubleEqual(e.Popularity, Convert.ToDouble(values[31]))) return "Popularity";
                    if (values[32] == null ? ((e.Weight != null && !double.IsNaN(e.Weight.Value))) : !ColumnDoubleEqual(e.Weight, Convert.ToDouble(values[32]))) return "Weight";
                    // Isrc is compared as an exact string, with no case folding and no removal of
                    // separators.
                    if (values[33] == null ? e.Isrc != null : (e.Isrc != (string?)values[33])) return "Isrc";
                    if (values[34] == null ? e.MediaTitle != null : (e.MediaTitle != (string?)values[34])) return "MediaTitle";
                    // embedded message 'performancedates'
                    if (values[36] == null) { if (e.PerformanceDates != null) return "PerformanceDates"; }
                    else {
                        // PerformanceDates' presence is keyed on values[36], the same column that
                        // carries its Type, so a present PerformanceDates always has a Type column
                        // to parse.
                        if (e.PerformanceDates == null) return "PerformanceDates";
                        var eTmp = e.PerformanceDates;
                        // values[36] is already non-null inside this branch, so only the Type
                        // comparison below can return.
                        if (values[36] == null) return "PerformanceDates_Type";
                        // Type is parsed through ParseEnum with the same name it returns on
                        // mismatch. The two dates and the Dates list are then checked separately.
                        if (eTmp.Type != ParseEnum<Eldelin.Msg.Metadata.DateType>(recordtype, values[36], "PerformanceDates_Type")) return "PerformanceDates_Type";
                        // embedded message 'datetime'
                        if (values[37] == null && values[38] == null && values[39] == null && values[40] == null && values[41] == null && values[42] == null) { if (eTmp.StartDate != null) return "PerformanceDates_StartDate"; }
                        else {
                            // StartDate uses columns 37–42 under the six-column presence rule, and
                            // they are read only inside a present PerformanceDates.
                            if (eTmp.StartDate == null) return "PerformanceDates_StartDate";
                            var eTmpTmp = eTmp.StartDate;
                            if (values[37] == null) return "PerformanceDates_StartDate_Year";
                            if (eTmpTmp.Year != (int)Convert.ToInt64(values[37])) return "PerformanceDates_StartDate_Year";
                            if (values[38] == null) return "PerformanceDates_StartDate_Month";
                            if (eTmpTmp.Month != (int)Convert.ToInt64(values[38])) return "PerformanceDates_StartDate_Month";
                            if (values[39] == null) return "PerformanceDates_StartDate_Day";
                            if (eTmpTmp.Day != (int)Convert.ToInt64(values[39])) return "PerformanceDates_StartDate_Day";
                            if (values[40] == null) return "PerformanceDates_StartDate_Hour";
                            if (eTmpTmp.Hour != (int)Convert.ToInt64(values[40])) return "PerformanceDates_StartDate_Hour";
                            if (values[41] == null) return "PerformanceDates_StartDate_Minute";
                            if (eTmpTmp.Minute != (int)Convert.ToInt64(values[41])) return "PerformanceDates_StartDate_Minute";
                            if (values[42] == null) return "PerformanceDates_StartDate_Second";
                            if (eTmpTmp.Second != (int)Convert.ToInt64(values[42])) return "PerformanceDates_StartDate_Second";
                        }
                        // embedded message 'datetime'
                        if (values[43] == null && values[44] == null && values[45] == null && values[46] == null && values[47] == null && values[48] == null) { if (eTmp.EndDate != null) return "PerformanceDates_EndDate"; }
                        else {
                            // EndDate, at 43–48, is independent of StartDate. A message may carry
                            // one without the other, as long as the missing one's six columns are
                            // all null.
                            if (eTmp.EndDate == null) return "PerformanceDates_EndDate";
                            var eTmpTmp2 = eTmp.EndDate;
                            if (values[43] == null) return "PerformanceDates_EndDate_Year";
                            if (eTmpTmp2.Year != (int)Convert.ToInt64(values[43])) return "PerformanceDates_EndDate_Year";
                            if (values[44] == null) return "PerformanceDates_EndDate_Month";
                            if (eTmpTmp2.Month != (int)Convert.ToInt64(values[44])) return "PerformanceDates_EndDate_Month";
                            if (values[45] == null) return "PerformanceDates_EndDate_Day";
                            if (eTmpTmp2.Day != (int)Convert.ToInt64(values[45])) return "PerformanceDates_EndDate_Day";
                            if (values[46] == null) return "PerformanceDates_EndDate_Hour";
                            if (eTmpTmp2.Hour != (int)Convert.ToInt64(values[46])) return "PerformanceDates_EndDate_Hour";
                            if (values[47] == null) return "PerformanceDates_EndDate_Minute";
                            if (eTmpTmp2.Minute != (int)Convert.ToInt64(values[47])) return "PerformanceDates_EndDate_Minute";
                            if (values[48] == null) return "PerformanceDates_EndDate_Second";
                            if (eTmpTmp2.Second != (int)Convert.ToInt64(values[48])) return "PerformanceDates_EndDate_Second";
                        }
                    }
                    // embedded message 'tidaldata'
                    if (values[49] == null) { if (e.TidalData != null) return "TidalData"; }
                    else {
                        if (e.TidalData == null) return "TidalData";
                        var eTmp3 = e.TidalData;
                        // embedded message 'tidaltrackcopyright'
                        if (values[50] == null) { if (eTmp3.Copyright != null) return "TidalData_Copyright"; }
                        else {
                            if (eTmp3.Copyright == null) return "TidalData_Copyright";
                            var eTmpTmp3 = eTmp3.Copyright;
                            // Always passes: values[50] cannot be null inside this branch.
                            if (values[50] == null) return "TidalData_Copyright_AllowStreaming";
                            if (eTmpTmp3.AllowStreaming != (Convert.ToInt64(values[50]) != 0L)) return "TidalData_Copyright_AllowStreaming";
                            // embedded message 'datetime'
                            if (values[51] == null && values[52] == null && values[53] == null && values[54] == null && values[55] == null && values[56] == null) { if (eTmpTmp3.StreamingStartDate != null) return "TidalData_Copyright_StreamingStartDate"; }
                            else {
                                // StreamingStartDate uses columns 51–56 with the six-column
                                // presence rule. It sits two levels below the track, so its
                                // returned names carry both parent prefixes.
                                if (eTmpTmp3.StreamingStartDate == null) return "TidalData_Copyright_StreamingStartDate";
                                var eTmpTmpTmp = eTmpTmp3.StreamingStartDate;
                                if (values[51] == null) return "TidalData_Copyright_StreamingStartDate_Year";
                                if (eTmpTmpTmp.Year != (int)Convert.ToInt64(values[51])) return "TidalData_Copyright_StreamingStartDate_Year";
                                if (values[52] == null) return "TidalData_Copyright_StreamingStartDate_Month";
                                if (eTmpTmpTmp.Month != (int)Convert.ToInt64(values[52])) return "TidalData_Copyright_StreamingStartDate_Month";
                                if (values[53] == null) return "TidalData_Copyright_StreamingStartDate_Day";
                                if (eTmpTmpTmp.Day != (int)Convert.ToInt64(values[53])) return "TidalData_Copyright_StreamingStartDate_Day";
                                if (values[54] == null) return "TidalData_Copyright_StreamingStartDate_Hour";
                                if (eTmpTmpTmp.Hour != (int)Convert.ToInt64(values[54])) return "TidalData_Copyright_StreamingStartDate_Hour";
                                if (values[55] == null) return "TidalData_Copyright_StreamingStartDate_Minute";
                                if (eTmpTmpTmp.Minute != (int)Convert.ToInt64(values[55])) return "TidalData_Copyright_StreamingStartDate_Minute";
                                if (values[56] == null) return "TidalData_Copyright_StreamingStartDate_Second";
                                if (eTmpTmpTmp.Second != (int)Convert.ToInt64(values[56])) return "TidalData_Copyright_StreamingStartDate_Second";
                            }
                            // embedded message 'datetime'
                            if (values[57] == null && values[58] == null && values[59] == null && values[60] == null && values[61] == null && values[62] == null) { if (eTmpTmp3.StreamingEndDate != null) return "TidalData_Copyright_StreamingEndDate"; }
                            else {
                                // StreamingEndDate at 57–62 mirrors the start date, and its names
                                // are the deepest ones this case can return.
                                if (eTmpTmp3.StreamingEndDate == null) return "TidalData_Copyright_StreamingEndDate";
                                var eTmpTmpTmp2 = eTmpTmp3.StreamingEndDate;
                                if (values[57] == null) return "TidalData_Copyright_StreamingEndDate_Year";
                                if (eTmpTmpTmp2.Year != (int)Convert.ToInt64(values[57])) return "TidalData_Copyright_StreamingEndDate_Year";
                                if (values[58] == null) return "TidalData_Copyright_StreamingEndDate_Month";
                                if (eTmpTmpTmp2.Month != (int)Convert.ToInt64(values[58])) return "TidalData_Copyright_StreamingEndDate_Month";
                                if (values[59] == null) return "TidalData_Copyright_StreamingEndDate_Day";
                                if (eTmpTmpTmp2.Day != (int)Convert.ToInt64(values[59])) return "TidalData_Copyright_StreamingEndDate_Day";
                                if (values[60] == null) return "TidalData_Copyright_StreamingEndDate_Hour";
                                if (eTmpTmpTmp2.Hour != (int)Convert.ToInt64(values[60])) return "TidalData_Copyright_StreamingEndDate_Hour";
                                if (values[61] == null) return "TidalData_Copyright_StreamingEndDate_Minute";
                                if (eTmpTmpTmp2.Minute != (int)Convert.ToInt64(values[61])) return "TidalData_Copyright_StreamingEndDate_Minute";
                                if (values[62] == null) return "TidalData_Copyright_StreamingEndDate_Second";
                                if (eTmpTmpTmp2.Second != (int)Convert.ToInt64(values[62])) return "TidalData_Copyright_StreamingEndDate_Second";
                            }
                        }
                    }
                    // embedded message 'trackformat'
                    if (values[63] == null && values[64] == null && values[65] == null && values[66] == null && values[67] == null) { if (e.TrackFormat != null) return "TrackFormat"; }
                    else {
                        // TrackFormat's presence depends on five columns, 63–67. Trace: with only
                        // values[67] set the group is present. If the message has TrackFormat, the
                        // null values[63] then returns "TrackFormat_Format"; if it does not,
                        // "TrackFormat" is returned.
                        if (e.TrackFormat == null) return "TrackFormat";
                        var eTmp4 = e.TrackFormat;
                        if (values[63] == null) return "TrackFormat_Format";
                        // Format goes through ParseEnum for the catalogue FileFormat enum, a
                        // different enum type from MusicDb.FileFormat in the local track case.
                        if (eTmp4.Format != ParseEnum<Eldelin.Msg.Metadata.FileFormat>(recordtype, values[63], "TrackFormat_Format")) return "TrackFormat_Format";
                        if (values[64] == null) return "TrackFormat_SampleRate";
                        if (eTmp4.SampleRate != (int)Convert.ToInt64(values[64])) return "TrackFormat_SampleRate";
                        if (values[65] == null) return "TrackFormat_BitsPerSample";
                        if (eTmp4.BitsPerSample != (int)Convert.ToInt64(values[65])) return "TrackFormat_BitsPerSample";
                        if (values[66] == null) return "TrackFormat_Channels";
                        if (eTmp4.Channels != (int)Convert.ToInt64(values[66])) return "TrackFormat_Channels";
                        // The last column of the group is optional, unlike the four before it:
                        // once TrackFormat is present, a null values[67] still matches an absent
                        // field.
                        if (values[67] == null ? eTmp4.MQAOriginalSampleRate != null : (eTmp4.MQAOriginalSampleRate != (int)Convert.ToInt64(values[67]))) return "TrackFormat_MQAOriginalSampleRate";
                    }
                    // list 'metadatatrack.sourcetrackids'
                    if (e.SourceTrackIds.Count != children[0].Count) return "metadatatrack_sourcetrackids";
                    // Source track ids are required list elements. Each child row's column 0 must
                    // be a non-null id equal to the message id at the same position.
                    for (int i = 0; i < e.SourceTrackIds.Count; i++) { var row = children[0][i]; var item = e.SourceTrackIds[i]; if (row[0] == null || !ColumnSooidEqual(item, FromSooidBytes(row[0]))) return "metadatatrack_sourcetrackids.value"; }
                    // list 'track.credits'
                    if (e.Credits.Count != children[1].Count) return "metadatatrack_credits";
                    // Catalogue credits use the same three-column row as local credits, but their
                    // names carry the metadatatrack_ prefix.
                    for (int i = 0; i < e.Credits.Count; i++) { var row = children[1][i]; var item = e.Credits[i];
                        if (row[0] == null || !ColumnSooidEqual(item.PerformerId, FromSooidBytes(row[0]))) return "metadatatrack_credits.PerformerId";
                        if (row[1] == null || item.Role != (string?)row[1]) return "metadatatrack_credits.Role";
                        if (row[2] == null ? item.Type != null : (item.Type != ParseEnum<Eldelin.Msg.Metadata.CreditType>(recordtype, row[2], "metadatatrack_credits.Type"))) return "metadatatrack_credits.Type";
                    }
                    // list 'metadatatrack.partids'
                    if (e.PartIds.Count != children[2].Count) return "metadatatrack_partids";
                    // Part ids follow the same ordered, required-id rule as source ids, on
                    // children[2].
                    for (int i = 0; i < e.PartIds.Count; i++) { var row = children[2][i]; var item = e.PartIds[i]; if (row[0] == null || !ColumnSooidEqual(item, FromSooidBytes(row[0]))) return "metadatatrack_partids.value"; }
                    // list 'track.localizedtitle'
                    if (e.LocalizedTitle.Count != children[3].Count) return "metadatatrack_localizedtitle";
                    { int langIdx = 0;
                      // langIdx runs across all titles, not per title, because children[4] holds
                      // every title's languages back to back. Trace: titles with languages
                      // ["en","de"] and ["fr"] need rows (0,"en"), (0,"de"), (1,"fr") in that
                      // order. A row (1,"de") at position 1 returns
                      // "metadatatrack_localizedtitle_languages".
                      for (int i = 0; i < e.LocalizedTitle.Count; i++) { var row = children[3][i]; var item = e.LocalizedTitle[i];
                        if (row[0] == null || item.Text != (string?)row[0]) return "metadatatrack_localizedtitle.Text";
                        if (row[1] == null ? item.SortKey != null : (item.SortKey != (string?)row[1])) return "metadatatrack_localizedtitle.SortKey";
                        // IsNative is required for each title, so a null row[2] diverges. SortKey
                        // just above is the only optional title column.
                        if (row[2] == null || item.IsNative != (Convert.ToInt64(row[2]) != 0L)) return "metadatatrack_localizedtitle.IsNative";
                        // list 'track.localizedtitle.languages'
                          foreach (var li3 in item.Languages)
                          { if (langIdx >= children[4].Count) return "metadatatrack_localizedtitle_languages";
                            // The bounds test runs before indexing, so a message with more
                            // languages than rows returns the list name instead of throwing.
                            var lrow4 = children[4][langIdx++];
                            // The owner column must be a boxed long equal to the title index.
                            // Another numeric box, such as an int holding the same number, fails
                            // this check.
                            if (!(lrow4[0] is long && (long)lrow4[0]! == i)) return "metadatatrack_localizedtitle_languages";
                            // The language value sits in column 1 of the child row, after the
                            // owner index in column 0.
                            if (lrow4[1] == null || li3 != (string?)lrow4[1]) return "metadatatrack_localizedtitle_languages.value"; }
                      }
                      // After every title is walked, leftover language rows are extra rows that
                      // belong to no language in the message, so they diverge too.
                      if (langIdx != children[4].Count) return "metadatatrack_localizedtitle_languages"; }
                    // list 'track.performancedates.dates'
                    if (e.PerformanceDates == null) { if (children[5].Count != 0) return "metadatatrack_performancedates_dates"; }
                    else {
                    // The Dates list belongs to PerformanceDates, so with PerformanceDates absent
                    // children[5] must be empty. Otherwise the counts must match before any row is
                    // read.
                    if (e.PerformanceDates.Dates.Count != children[5].Count) return "metadatatrack_performancedates_dates";
                    // Each date row holds six required parts in columns 0–5. Unlike the embedded
                    // dates, a row never stands for an absent date.
                    for (int i = 0; i < e.PerformanceDates.Dates.Count; i++) { var row = children[5][i]; var item = e.PerformanceDates.Dates[i];
                        // Trace: a date with Year 1999 against the row [1999, 5, null, ...] passes
                        // Year and Month, then returns "metadatatrack_performancedates_dates.Day"
                        // at the null column.
                        if (row[0] == null) return "metadatatrack_performancedates_dates.Year";
                        if (item.Year != (int)Convert.ToInt64(row[0])) return "metadatatrack_performancedates_dates.Year";
                        if (row[1] == null) return "metadatatrack_performancedates_dates.Month";
                        if (item.Month != (int)Convert.ToInt64(row[1])) return "metadatatrack_performancedates_dates.Month";
                        if (row[2] == null) return "metadatatrack_performancedates_dates.Day";
                        if (item.Day != (int)Convert.ToInt64(row[2])) return "metadatatrack_performancedates_dates.Day";
                        if (row[3] == null) return "metadatatrack_performancedates_dates.Hour";
                        if (item.Hour != (int)Convert.ToInt64(row[3])) return "metadatatrack_performancedates_dates.Hour";
                        if (row[4] == null) return "metadatatrack_performancedates_dates.Minute";
                        if (item.Minute != (int)Convert.ToInt64(row[4])) return "metadatatrack_performancedates_dates.Minute";
                        if (row[5] == null) return "metadatatrack_performancedates_dates.Second";
                        if (item.Second != (int)Convert.ToInt64(row[5])) return "metadatatrack_performancedates_dates.Second";
                    }}
                    // Reaching null means every field of the catalogue track, including all six
                    // lists, round-tripped.
                    return null;
                }
                // Track overlay (user edits): 52 column slots and three child lists. Nearly every
                // scalar is optional. A null column matches only an absent field.
                case 40: { // trackoverlay (MusicDb.TrackOverlay)
                    // The cast ties record type 40 to the overlay class. Reads reach values[52]
                    // and children[2], so values needs at least 53 entries and children at least
                    // three lists.
                    var e = (MusicDb.TrackOverlay)msg;
                    // Timestamp is optional in the overlay, unlike ModificationTime in the local
                    // track layout, so a null column matches an absent timestamp.
                    if (values[1] == null ? e.Timestamp != null : (e.Timestamp != Convert.ToInt64(values[1]))) return "Timestamp";
                    // ClumpIdOverride, when set, must be a 16-byte array, or the Guid constructor
                    // throws.
                    if (values[2] == null ? e.ClumpIdOverride != null : (e.ClumpIdOverride != new Guid((byte[])values[2]!))) return "ClumpIdOverride";
                    // The ClearBase and PreferLocal flags have three states: absent, false or
                    // true. A null column stands only for absent, so a stored 0 means an explicit
                    // false and diverges from an absent flag.
                    if (values[3] == null ? e.ClearBaseMetadataTrackId != null : (e.ClearBaseMetadataTrackId != (Convert.ToInt64(values[3]) != 0L))) return "ClearBaseMetadataTrackId";
                    if (values[4] == null ? e.MetadataTrackId != null : !ColumnSooidEqual(e.MetadataTrackId, FromSooidBytes(values[4]))) return "MetadataTrackId";
                    if (values[5] == null ? e.SourceMetadataAlbumId != null : !ColumnSooidEqual(e.SourceMetadataAlbumId, FromSooidBytes(values[5]))) return "SourceMetadataAlbumId";
                    if (values[6] == null ? e.ClearBasePerformanceId != null : (e.ClearBasePerformanceId != (Convert.ToInt64(values[6]) != 0L))) return "ClearBasePerformanceId";
                    if (values[7] == null ? e.PerformanceId != null : !ColumnSooidEqual(e.PerformanceId, FromSooidBytes(values[7]))) return "PerformanceId";
                    // Title is optional in the overlay, whereas the catalogue layout treats it as
                    // required.
                    if (values[8] == null ? e.Title != null : (e.Title != (string?)values[8])) return "Title";
                    if (values[9] == null ? e.PreferLocalTitle != null : (e.PreferLocalTitle != (Convert.ToInt64(values[9]) != 0L))) return "PreferLocalTitle";
                    if (values[10] == null ? e.PreferLocalTrackNumber != null : (e.PreferLocalTrackNumber != (Convert.ToInt64(values[10]) != 0L))) return "PreferLocalTrackNumber";
                    if (values[11] == null ? e.TrackNumber != null : (e.TrackNumber != (int)Convert.ToInt64(values[11]))) return "TrackNumber";
                    if (values[12] == null ? e.PreferLocalMediaNumber != null : (e.PreferLocalMediaNumber != (Convert.ToInt64(values[12]) != 0L))) return "PreferLocalMediaNumber";
                    if (values[13] == null ? e.MediaNumber != null : (e.MediaNumber != (int)Convert.ToInt64(values[13]))) return "MediaNumber";
                    if (values[14] == null ? e.ClearBaseIsPick != null : (e.ClearBaseIsPick != (Convert.ToInt64(values[14]) != 0L))) return "ClearBaseIsPick";
                    if (values[15] == null ? e.IsPick != null : (e.IsPick != (Convert.ToInt64(values[15]) != 0L))) return "IsPick";
                    if (values[16] == null ? e.ClearBaseContainsExplicitContent != null : (e.ClearBaseContainsExplicitContent != (Convert.ToInt64(values[16]) != 0L))) return "ClearBaseContainsExplicitContent";
                    if (values[17] == null ? e.ContainsExplicitContent != null : (e.ContainsExplicitContent != (Convert.ToInt64(values[17]) != 0L))) return "ContainsExplicitContent";
                    if (values[18] == null ? e.ClearBaseIsLive != null : (e.ClearBaseIsLive != (Convert.ToInt64(values[18]) != 0L))) return "ClearBaseIsLive";
                    if (values[19] == null ? e.IsLive != null : (e.IsLive != (Convert.ToInt64(values[19]) != 0L))) return "IsLive";
                    if (values[20] == null ? e.PreferLocalIsLive != null : (e.PreferLocalIsLive != (Convert.ToInt64(values[20]) != 0L))) return "PreferLocalIsLive";
                    // ClearBaseCredits is a scalar flag separate from the AddCredits and
                    // RemoveCredits lists checked at the end, so a matching flag says nothing
                    // about those rows.
                    if (values[21] == null ? e.ClearBaseCredits != null : (e.ClearBaseCredits != (Convert.ToInt64(values[21]) != 0L))) return "ClearBaseCredits";
                    if (values[22] == null ? e.ClearBaseLyrics != null : (e.ClearBaseLyrics != (Convert.ToInt64(values[22]) != 0L))) return "ClearBaseLyrics";
                    if (values[23] == null ? e.PreferLocalLyrics != null : (e.PreferLocalLyrics != (Convert.ToInt64(values[23]) != 0L))) return "PreferLocalLyrics";
                    if (values[24] == null ? e.ClearBaseLRC != null : (e.ClearBaseLRC != (Convert.ToInt64(values[24]) != 0L))) return "ClearBaseLRC";
                    if (values[25] == null ? e.PreferLocalLRC != null : (e.PreferLocalLRC != (Convert.ToInt64(values[25]) != 0L))) return "PreferLocalLRC";
                    if (values[26] == null ? e.ClearBasePerformanceLocation != null : (e.ClearBasePerformanceLocation != (Convert.ToInt64(values[26]) != 0L))) return "ClearBasePerformanceLocation";
                    if (values[27] == null ? e.PerformanceLocation != null : (e.PerformanceLocation != (string?)values[27])) return "PerformanceLocation";
                    if (values[28] == null ? e.PreferLocalPerformanceLocation != null : (e.PreferLocalPerformanceLocation != (Convert.ToInt64(values[28]) != 0L))) return "PreferLocalPerformanceLocation";
                    if (values[29] == null ? e.ClearBasePerformanceStartDate != null : (e.ClearBasePerformanceStartDate != (Convert.ToInt64(values[29]) != 0L))) return "ClearBasePerformanceStartDate";
                    if (values[30] == null ? e.PreferLocalPerformanceStartDate != null : (e.PreferLocalPerformanceStartDate != (Convert.ToInt64(values[30]) != 0L))) return "PreferLocalPerformanceStartDate";
                    if (values[31] == null ? e.ClearBasePerformanceEndDate != null : (e.ClearBasePerformanceEndDate != (Convert.ToInt64(values[31]) != 0L))) return "ClearBasePerformanceEndDate";
                    if (values[32] == null ? e.PreferLocalPerformanceEndDate != null : (e.PreferLocalPerformanceEndDate != (Convert.ToInt64(values[32]) != 0L))) return "PreferLocalPerformanceEndDate";
                    if (values[33] == null ? e.IsUserHidden != null : (e.IsUserHidden != (Convert.ToInt64(values[33]) != 0L))) return "IsUserHidden";
                    // The member album id is the last scalar. It uses the optional id rule, with
                    // FromSooidBytes run only on a non-null column.
                    if (values[34] == null ? e.ZalsabexMemberAlbumId != null : !ColumnSooidEqual(e.ZalsabexMemberAlbumId, FromSooidBytes(values[34]))) return "ZalsabexMemberAlbumId";
                    // embedded message 'datetime'
                    if (values[35] == null && values[36] == null && values[37] == null && values[38] == null && values[39] == null && values[40] == null) { if (e.ImportDate != null) return "ImportDate"; }
                    else {
                        // ImportDate takes columns 35–40. Any non-null part means present, and
                        // from then on every part is required.
                        if (e.ImportDate == null) return "ImportDate";
                        var eTmp = e.ImportDate;
                        if (values[35] == null) return "ImportDate_Year";
                        if (eTmp.Year != (int)Convert.ToInt64(values[35])) return "ImportDate_Year";
                        if (values[36] == null) return "ImportDate_Month";
                        if (eTmp.Month != (int)Convert.ToInt64(values[36])) return "ImportDate_Month";
                        if (values[37] == null) return "ImportDate_Day";
                        if (eTmp.Day != (int)Convert.ToInt64(values[37])) return "ImportDate_Day";
                        if (values[38] == null) return "ImportDate_Hour";
                        if (eTmp.Hour != (int)Convert.ToInt64(values[38])) return "ImportDate_Hour";
                        if (values[39] == null) return "ImportDate_Minute";
                        if (eTmp.Minute != (int)Convert.ToInt64(values[39])) return "ImportDate_Minute";
                        if (values[40] == null) return "ImportDate_Second";
                        if (eTmp.Second != (int)Convert.ToInt64(values[40])) return "ImportDate_Second";
                    }
                    // embedded message 'datetime'
                    if (values[41] == null && values[42] == null && values[43] == null && values[44] == null && values[45] == null && values[46] == null) { if (e.PerformanceStartDate != null) return "PerformanceStartDate"; }
                    else {
                        // PerformanceStartDate at 41–46 and PerformanceEndDate at 47–52 are
                        // independent of each other and of the ClearBase and PreferLocal flags for
                        // the same dates.
                        if (e.PerformanceStartDate == null) return "PerformanceStartDate";
                        var eTmp2 = e.PerformanceStartDate;
                        if (values[41] == null) return "PerformanceStartDate_Year";
                        if (eTmp2.Year != (int)Convert.ToInt64(values[41])) return "PerformanceStartDate_Year";
                        if (values[42] == null) return "PerformanceStartDate_Month";
                        if (eTmp2.Month != (int)Convert.ToInt64(values[42])) return "PerformanceStartDate_Month";
                        if (values[43] == null) return "PerformanceStartDate_Day";
                        if (eTmp2.Day != (int)Convert.ToInt64(values[43])) return "PerformanceStartDate_Day";
                        if (values[44] == null) return "PerformanceStartDate_Hour";
                        if (eTmp2.Hour != (int)Convert.ToInt64(values[44])) return "PerformanceStartDate_Hour";
                        if (values[45] == null) return "PerformanceStartDate_Minute";
                        if (eTmp2.Minute != (int)Convert.ToInt64(values[45])) return "PerformanceStartDate_Minute";
                        if (values[46] == null) return "PerformanceStartDate_Second";
                        if (eTmp2.Second != (int)Convert.ToInt64(values[46])) return "PerformanceStartDate_Second";
                    }
                    // embedded message 'datetime'
                    if (values[47] == null && values[48] == null && values[49] == null && values[50] == null && values[51] == null && values[52] == null) { if (e.PerformanceEndDate != null) return "PerformanceEndDate"; }
                    else {
                        // Getting past this group means every scalar and embedded date matched, so
                        // only the three lists remain.
                        if (e.PerformanceEndDate == null) return "PerformanceEndDate";
                        var eTmp3 = e.PerformanceEndDate;
                        if (values[47] == null) return "PerformanceEndDate_Year";
                        if (eTmp3.Year != (int)Convert.ToInt64(values[47])) return "PerformanceEndDate_Year";
                        if (values[48] == null) return "PerformanceEndDate_Month";
                        if (eTmp3.Month != (int)Convert.ToInt64(values[48])) return "PerformanceEndDate_Month";
                        if (values[49] == null) return "PerformanceEndDate_Day";
                        if (eTmp3.Day != (int)Convert.ToInt64(values[49])) return "PerformanceEndDate_Day";
                        if (values[50] == null) return "PerformanceEndDate_Hour";
                        if (eTmp3.Hour != (int)Convert.ToInt64(values[50])) return "PerformanceEndDate_Hour";
                        if (values[51] == null) return "PerformanceEndDate_Minute";
                        if (eTmp3.Minute != (int)Convert.ToInt64(values[51])) return "PerformanceEndDate_Minute";
                        if (values[52] == null) return "PerformanceEndDate_Second";
                        if (eTmp3.Second != (int)Convert.ToInt64(values[52])) return "PerformanceEndDate_Second";
                    }
                    // list 'trackoverlay.tags'
                    if (e.Tags.Count != children[0].Count) return "trackoverlay_tags";
                    // Tags are an ordered list of exact strings in children[0], so the same tags
                    // in a different order still diverge.
                    for (int i = 0; i < e.Tags.Count; i++) { var row = children[0][i]; var item = e.Tags[i]; if (row[0] == null || item != (string?)row[0]) return "trackoverlay_tags.value"; }
                    // list 'trackoverlay.addcredits'
                    if (e.AddCredits.Count != children[1].Count) return "trackoverlay_addcredits";
                    // Added credits use the shared credit row layout on children[1]. PerformerId
                    // and Role must be non-null, and Type may be null for an absent type.
                    for (int i = 0; i < e.AddCredits.Count; i++) { var row = children[1][i]; var item = e.AddCredits[i];
                        if (row[0] == null || !ColumnSooidEqual(item.PerformerId, FromSooidBytes(row[0]))) return "trackoverlay_addcredits.PerformerId";
                        if (row[1] == null || item.Role != (string?)row[1]) return "trackoverlay_addcredits.Role";
                        if (row[2] == null ? item.Type != null : (item.Type != ParseEnum<Eldelin.Msg.Metadata.CreditType>(recordtype, row[2], "trackoverlay_addcredits.Type"))) return "trackoverlay_addcredits.Type";
                    }
                    // list 'trackoverlay.removecredits'
                    if (e.RemoveCredits.Count != children[2].Count) return "trackoverlay_removecredits";
                    // Removed credits are checked the same way on children[2]. A credit that
                    // appears in both lists is compared in each, with no check between the two
                    // lists.
                    for (int i = 0; i < e.RemoveCredits.Count; i++) { var row = children[2][i]; var item = e.RemoveCredits[i];
                        if (row[0] == null || !ColumnSooidEqual(item.PerformerId, FromSooidBytes(row[0]))) return "trackoverlay_removecredits.PerformerId";
                        if (row[1] == null || item.Role != (string?)row[1]) return "trackoverlay_removecredits.Role";
                        if (row[2] == null ? item.Type != null : (item.Type != ParseEnum<Eldelin.Msg.Metadata.CreditType>(recordtype, row[2], "trackoverlay_removecredits.Type"))) return "trackoverlay_removecredits.Type";
                    }
                    // Null here means the overlay matched on every scalar, embedded date and list.
                    return null;
                }
                // Any record type without a promoted column layout is a caller error. It throws
                // instead of returning null, so an unknown type never reads as a match.
                default:
                    // The exception carries the rejected byte as its actual value, so the message
                    // shows which type was passed. Only 20, 1 and 40 have layouts in this switch.
                    throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a promoted record type with columns");
            }
        }
    }
}
