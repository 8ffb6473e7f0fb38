/*
 * Copies one flat database row and its child-table rows onto an existing message in place, for
 * three record types with fixed column layouts. Scalar columns map one to one onto fields. Nested
 * objects are spread over runs of columns, and either one leading column or an all-null test over
 * the run decides whether the object exists. Repeated values come from the child lists, one list
 * per child table. Nested objects and list entries already on the message are reused by position
 * and created only when missing, and errors are raised by throwing what NullColumn, Corrupt and
 * UnknownEnumName return.
 */
using System;
using System.Collections.Generic;
using MusicDb;
using Zalsabex.Broker.Music;
using Eldelin.Msg.Common;
using Eldelin.Msg.Metadata;
using DateTime = Eldelin.Msg.Common.DateTime;
using Messaging;

#pragma warning disable 0219, 0414, 0162

namespace Zalsabex.Broker.Music
{
    internal static partial class PromotedAccessors
    {
        /// <summary>
        /// Copies one database row and its child rows onto an existing message, reusing nested
        /// objects and list items already on it. recordtype picks the layout: 20 is LocalTrack, 1
        /// is MetadataTrack and 40 is TrackOverlay. values is read by fixed column index, and the
        /// shown code never reads index 0. children is indexed by child-table position, which
        /// differs per record type. A required column that is null throws NullColumn. A group whose
        /// columns disagree, or child rows with no parent object, throw Corrupt. Because this can
        /// throw partway through, a failed call may leave msg partly updated.
        /// </summary>
        public static void Apply(byte recordtype, IMessage msg, object[] values, List<object[]>[] children)
        {
            // Each case casts msg to the type for its record type, so a message of the wrong type
            // throws InvalidCastException before any field is written.
            switch (recordtype)
            {
              // LocalTrack reads indexes up to 138, so values needs at least 139 entries, and
              // children needs eight non-null lists at indexes 0 to 7. A shorter values array
              // throws IndexOutOfRangeException only when its first missing index is reached,
              // which can come after many fields were already overwritten on msg.
              case 20: { // LocalTrack
                LocalTrack m = (LocalTrack)msg;
                // Required columns are checked before assignment, so a null column throws without
                // touching that field.
                if (values[1] == null) throw NullColumn(recordtype, "ModificationTime");
                // Convert.ToInt64 accepts any IConvertible value the row holds, such as int, long,
                // decimal or a numeric string, so the column's storage type can vary without
                // breaking this read.
                m.ModificationTime = Convert.ToInt64(values[1]);
                // Required columns are checked one at a time in column order, so a row with a null
                // FileKey throws after ModificationTime has already been written to msg.
                if (values[2] == null) throw NullColumn(recordtype, "FileKey");
                // Sooid columns hold raw bytes and are converted through FromSooidBytes.
                m.FileKey = FromSooidBytes(values[2]);
                if (values[3] == null) throw NullColumn(recordtype, "StorageBackendId");
                // The Guid(byte[]) constructor needs exactly 16 bytes and throws ArgumentException
                // otherwise. A value of any other type throws InvalidCastException.
                m.StorageBackendId = new Guid((byte[])values[3]);
                if (values[4] == null) throw NullColumn(recordtype, "ClumpingVersion");
                // The value is narrowed from long to int. In an unchecked context the high bits
                // are dropped, so 4294967297 becomes 1 and 2147483648 becomes -2147483648.
                m.ClumpingVersion = (int)Convert.ToInt64(values[4]);
                // LengthMs is required and narrowed like ClumpingVersion, so 2147483647 ms, about
                // 24.8 days, is the largest length that keeps its value. A string column such as
                // "1.5" throws FormatException in Convert.ToInt64 rather than being rounded.
                if (values[5] == null) throw NullColumn(recordtype, "LengthMs");
                m.LengthMs = (int)Convert.ToInt64(values[5]);
                // Booleans are stored as integers, and any nonzero value reads as true, so 2 gives
                // true. A null column clears the field to null rather than to false.
                if (values[6] != null) m.IsDeleted = Convert.ToInt64(values[6]) != 0L; else m.IsDeleted = default(Nullable<bool>);
                // In the optional columns, a null value always overwrites the field with null or
                // an empty Nullable. Reusing msg therefore never keeps a value from an earlier row
                // for these fields.
                if (values[7] != null) m.Signature = (byte[])values[7]; else m.Signature = (byte[])null;
                // Timestamps, times and sizes stay 64-bit, so unlike the int fields a value such
                // as 5000000000 is kept exactly. A floating-point value outside the long range
                // throws OverflowException.
                if (values[8] != null) m.Timestamp = Convert.ToInt64(values[8]); else m.Timestamp = default(Nullable<long>);
                if (values[9] != null) m.InternalCreateTimestamp = Convert.ToInt64(values[9]); else m.InternalCreateTimestamp = default(Nullable<long>);
                if (values[10] != null) m.CreationTime = Convert.ToInt64(values[10]); else m.CreationTime = default(Nullable<long>);
                if (values[11] != null) m.FileSize = Convert.ToInt64(values[11]); else m.FileSize = default(Nullable<long>);
                // Text columns are cast, not converted, so a column that holds a number instead of
                // a string throws InvalidCastException here, while numeric columns go through
                // Convert and accept several storage types.
                if (values[12] != null) m.AlbumMainPerformer = (string)values[12]; else m.AlbumMainPerformer = (string)null;
                if (values[13] != null) m.TrackMainPerformer = (string)values[13]; else m.TrackMainPerformer = (string)null;
                if (values[14] != null) m.AlbumTitle = (string)values[14]; else m.AlbumTitle = (string)null;
                if (values[15] != null) m.Title = (string)values[15]; else m.Title = (string)null;
                if (values[16] != null) m.UserVisiblePath = (string)values[16]; else m.UserVisiblePath = (string)null;
                if (values[17] != null) m.ClumpingPath = (string)values[17]; else m.ClumpingPath = (string)null;
                // Media and track numbers become int? values: 3 gives 3, null gives an empty
                // Nullable, and a value beyond the int range is narrowed by the same cast as
                // ClumpingVersion, with no range check.
                if (values[18] != null) m.MediaNumber = (int)Convert.ToInt64(values[18]); else m.MediaNumber = default(Nullable<int>);
                if (values[19] != null) m.TrackNumber = (int)Convert.ToInt64(values[19]); else m.TrackNumber = default(Nullable<int>);
                if (values[20] != null) m.MediaNumberFromFilename = (int)Convert.ToInt64(values[20]); else m.MediaNumberFromFilename = default(Nullable<int>);
                if (values[21] != null) m.TrackNumberFromFilename = (int)Convert.ToInt64(values[21]); else m.TrackNumberFromFilename = default(Nullable<int>);
                // Convert.ToInt64 rounds a floating-point value to the nearest integer, ties to
                // even, before the nonzero test, so 0.4 and 0.5 read as false while 0.6 and 1.5
                // read as true. Integer storage gives the plain rule: 0 is false and anything else
                // is true.
                if (values[22] != null) m.IsPodcast = Convert.ToInt64(values[22]) != 0L; else m.IsPodcast = default(Nullable<bool>);
                if (values[23] != null) m.IsRadioBan = Convert.ToInt64(values[23]) != 0L; else m.IsRadioBan = default(Nullable<bool>);
                if (values[24] != null) m.IsAudioBook = Convert.ToInt64(values[24]) != 0L; else m.IsAudioBook = default(Nullable<bool>);
                if (values[25] != null) m.EffectiveComputeVersion = (int)Convert.ToInt64(values[25]); else m.EffectiveComputeVersion = default(Nullable<int>);
                // Byte columns must already hold a byte[]; a value of any other type, such as a
                // string, throws InvalidCastException. A null column clears the field.
                if (values[26] != null) m.EffectiveComputeHash = (byte[])values[26]; else m.EffectiveComputeHash = (byte[])null;
                // An absent optional Sooid becomes an empty Nullable, not a default Sooid.
                if (values[27] != null) m.ComputedPerformanceId = FromSooidBytes(values[27]); else m.ComputedPerformanceId = default(Nullable<Sooid>);
                if (values[28] != null) m.MungedPartName = (string)values[28]; else m.MungedPartName = (string)null;
                if (values[29] != null) m.MungedSectionName = (string)values[29]; else m.MungedSectionName = (string)null;
                if (values[30] != null) m.DuplicateOf = FromSooidBytes(values[30]); else m.DuplicateOf = default(Nullable<Sooid>);
                if (values[31] != null) m.TagExtractVersion = (int)Convert.ToInt64(values[31]); else m.TagExtractVersion = default(Nullable<int>);
                if (values[32] != null) m.MetadataTrackId = FromSooidBytes(values[32]); else m.MetadataTrackId = default(Nullable<Sooid>);
                // A null column clears the status. A name that is not a member of
                // MetadataLookupStatus is skipped without an error, so the field keeps whatever
                // value msg already had. Unlike Credit.Type below, this holds even when msg is
                // new.
                if (values[33] == null) m.MetadataLookupStatus = default(Nullable<MetadataLookupStatus>);
                else { MetadataLookupStatus _e0; if (Enum.TryParse<MetadataLookupStatus>((string)values[33], out _e0)) m.MetadataLookupStatus = _e0; }
                // The lookup clump id is an optional Guid, so the 16-byte rule of the Guid
                // constructor applies only when the column is set; a null column gives an empty
                // Nullable and no check.
                if (values[34] != null) m.MetadataLookupClumpId = new Guid((byte[])values[34]); else m.MetadataLookupClumpId = default(Nullable<Guid>);
                if (values[35] != null) m.MetadataLookupStatusTimestamp = Convert.ToInt64(values[35]); else m.MetadataLookupStatusTimestamp = default(Nullable<long>);
                if (values[36] != null) m.MetadataUpdateTimestamp = Convert.ToInt64(values[36]); else m.MetadataUpdateTimestamp = default(Nullable<long>);
                if (values[37] != null) m.MetadataLookupAttemptCount = (int)Convert.ToInt64(values[37]); else m.MetadataLookupAttemptCount = default(Nullable<int>);
                if (values[38] != null) m.IsCorrupt = Convert.ToInt64(values[38]) != 0L; else m.IsCorrupt = default(Nullable<bool>);
                if (values[39] != null) m.AlbumServiceId = FromSooidBytes(values[39]); else m.AlbumServiceId = default(Nullable<Sooid>);
                if (values[40] != null) m.ServiceId = FromSooidBytes(values[40]); else m.ServiceId = default(Nullable<Sooid>);
                if (values[41] != null) m.AlbumMainPerformerServiceId = FromSooidBytes(values[41]); else m.AlbumMainPerformerServiceId = default(Nullable<Sooid>);
                if (values[42] != null) m.AnalysisVersion = (int)Convert.ToInt64(values[42]); else m.AnalysisVersion = default(Nullable<int>);
                if (values[43] != null) m.NoiseStartMs = (int)Convert.ToInt64(values[43]); else m.NoiseStartMs = default(Nullable<int>);
                if (values[44] != null) m.NoiseEndMs = (int)Convert.ToInt64(values[44]); else m.NoiseEndMs = default(Nullable<int>);
                if (values[45] != null) m.Gain = Convert.ToDouble(values[45]); else m.Gain = default(Nullable<double>);
                if (values[46] != null) m.Peak = Convert.ToDouble(values[46]); else m.Peak = default(Nullable<double>);
                if (values[47] != null) m.IsDts = Convert.ToInt64(values[47]) != 0L; else m.IsDts = default(Nullable<bool>);
                if (values[48] != null) m.MQASampleRate = (int)Convert.ToInt64(values[48]); else m.MQASampleRate = default(Nullable<int>);
                if (values[49] != null) m.AnalysisUsedAnalysisService = Convert.ToInt64(values[49]) != 0L; else m.AnalysisUsedAnalysisService = default(Nullable<bool>);
                if (values[50] != null) m.StreamAnalysisFrameCount = Convert.ToInt64(values[50]); else m.StreamAnalysisFrameCount = default(Nullable<long>);
                // Same rule as the lookup status: a null column clears Format, and a name that is
                // not a member is skipped, leaving the earlier value in place.
                if (values[51] == null) m.Format = default(Nullable<MusicDb.FileFormat>);
                else { MusicDb.FileFormat _e1; if (Enum.TryParse<MusicDb.FileFormat>((string)values[51], out _e1)) m.Format = _e1; }
                // SampleRate, BitsPerSample and Channels are each optional here, unlike the
                // TrackFormat group of MetadataTrack, where they are required once the group
                // exists.
                if (values[52] != null) m.SampleRate = (int)Convert.ToInt64(values[52]); else m.SampleRate = default(Nullable<int>);
                if (values[53] != null) m.BitsPerSample = (int)Convert.ToInt64(values[53]); else m.BitsPerSample = default(Nullable<int>);
                if (values[54] != null) m.Channels = (int)Convert.ToInt64(values[54]); else m.Channels = default(Nullable<int>);
                if (values[55] != null) m.ChannelLayout = (string)values[55]; else m.ChannelLayout = (string)null;
                if (values[56] != null) m.FrameCount = Convert.ToInt64(values[56]); else m.FrameCount = default(Nullable<long>);
                if (values[57] != null) m.BitRate = (int)Convert.ToInt64(values[57]); else m.BitRate = default(Nullable<int>);
                // The storage hash and its version are read separately, so a row may set the hash
                // while the version is empty, or the reverse; nothing here ties them together.
                if (values[58] != null) m.OrganizedStorageHash = (byte[])values[58]; else m.OrganizedStorageHash = (byte[])null;
                if (values[59] != null) m.OrganizedStorageVersion = (int)Convert.ToInt64(values[59]); else m.OrganizedStorageVersion = default(Nullable<int>);
                // The three settings sequence numbers are independent optional ints; each is
                // narrowed and cleared on its own.
                if (values[60] != null) m.TrackSettingsSeq = (int)Convert.ToInt64(values[60]); else m.TrackSettingsSeq = default(Nullable<int>);
                if (values[61] != null) m.ClumpingSettingsSeq = (int)Convert.ToInt64(values[61]); else m.ClumpingSettingsSeq = default(Nullable<int>);
                if (values[62] != null) m.ComputeSettingsSeq = (int)Convert.ToInt64(values[62]); else m.ComputeSettingsSeq = default(Nullable<int>);
                // Waveform is the last plain column before the nested groups. Every nested group
                // below reuses the object already on msg when there is one and creates it only
                // when msg had none.
                if (values[63] != null) m.Waveform = (byte[])values[63]; else m.Waveform = (byte[])null;
                // Column 65 decides whether LocalMetadata exists. When it is null, every
                // LocalMetadata column listed here must also be null, otherwise the row is
                // Corrupt. When it is not null, the existing LocalMetadata object is reused, so
                // references to it held elsewhere stay valid.
                if (values[65] == null) { if (values[66] != null || values[67] != null || values[68] != null || values[69] != null || values[70] != null || values[71] != null || values[72] != null || values[73] != null || values[74] != null || values[75] != null || values[76] != null || values[77] != null || values[78] != null || values[79] != null || values[80] != null || values[81] != null || values[82] != null || values[83] != null || values[84] != null || values[85] != null || values[86] != null || values[87] != null || values[88] != null || values[89] != null || values[90] != null || values[91] != null || values[92] != null || values[93] != null || values[94] != null || values[95] != null || values[96] != null || values[97] != null || values[98] != null || values[99] != null || values[100] != null || values[101] != null || values[102] != null || values[103] != null || values[104] != null || values[105] != null || values[106] != null || values[107] != null || values[108] != null || values[109] != null || values[110] != null) throw Corrupt(recordtype, "LocalMetadata"); m.LocalMetadata = (LocalTrackMetadata)null; }
                else { LocalTrackMetadata _a0 = m.LocalMetadata ?? new LocalTrackMetadata();
                // Inside LocalMetadata the same rule applies: a null column clears the field, and
                // a value replaces it.
                if (values[66] != null) _a0.Title = (string)values[66]; else _a0.Title = (string)null;
                // IsTitleReal keeps three states: null when the column is null, false for 0 and
                // true for any other integer after rounding.
                if (values[67] != null) _a0.IsTitleReal = Convert.ToInt64(values[67]) != 0L; else _a0.IsTitleReal = default(Nullable<bool>);
                if (values[68] != null) _a0.MediaNumber = (int)Convert.ToInt64(values[68]); else _a0.MediaNumber = default(Nullable<int>);
                if (values[69] != null) _a0.TrackNumber = (int)Convert.ToInt64(values[69]); else _a0.TrackNumber = default(Nullable<int>);
                if (values[70] != null) _a0.MQASampleRate = (int)Convert.ToInt64(values[70]); else _a0.MQASampleRate = default(Nullable<int>);
                // The work, part, section and work-id tag strings are separate optional columns,
                // each cleared or set on its own, so a row can give a part without a work.
                if (values[71] != null) _a0.WorkTag = (string)values[71]; else _a0.WorkTag = (string)null;
                if (values[72] != null) _a0.PartTag = (string)values[72]; else _a0.PartTag = (string)null;
                if (values[73] != null) _a0.SectionTag = (string)values[73]; else _a0.SectionTag = (string)null;
                if (values[74] != null) _a0.WorkIdTag = (string)values[74]; else _a0.WorkIdTag = (string)null;
                if (values[75] != null) _a0.PerformanceLocation = (string)values[75]; else _a0.PerformanceLocation = (string)null;
                if (values[76] != null) _a0.IsLive = Convert.ToInt64(values[76]) != 0L; else _a0.IsLive = default(Nullable<bool>);
                if (values[77] != null) _a0.AlbumTitleTag = (string)values[77]; else _a0.AlbumTitleTag = (string)null;
                if (values[78] != null) _a0.DiscSubtitleTag = (string)values[78]; else _a0.DiscSubtitleTag = (string)null;
                // Lyrics and LRC are independent text columns, so one can be set while the same
                // row clears the other.
                if (values[79] != null) _a0.Lyrics = (string)values[79]; else _a0.Lyrics = (string)null;
                if (values[80] != null) _a0.LRC = (string)values[80]; else _a0.LRC = (string)null;
                // A date group counts as absent only when all six of its columns (year through
                // second) are null, and then the field is cleared. If any one of them is set, all
                // six are required, so a row with only a year throws NullColumn on the month.
                if (values[81] == null && values[82] == null && values[83] == null && values[84] == null && values[85] == null && values[86] == null) { if (values[81] != null || values[82] != null || values[83] != null || values[84] != null || values[85] != null || values[86] != null) throw Corrupt(recordtype, "LocalMetadata_ImportDateTag"); _a0.ImportDateTag = (DateTime)null; }
                else { DateTime _e2 = _a0.ImportDateTag ?? new DateTime();
                // Date parts are narrowed to int with no range check, so a month of 13 or a second
                // of 75 is stored exactly as read. A throw here leaves the year already written on
                // a reused date object.
                if (values[81] == null) throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Year");
                _e2.Year = (int)Convert.ToInt64(values[81]);
                if (values[82] == null) throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Month");
                _e2.Month = (int)Convert.ToInt64(values[82]);
                if (values[83] == null) throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Day");
                _e2.Day = (int)Convert.ToInt64(values[83]);
                if (values[84] == null) throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Hour");
                _e2.Hour = (int)Convert.ToInt64(values[84]);
                if (values[85] == null) throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Minute");
                _e2.Minute = (int)Convert.ToInt64(values[85]);
                if (values[86] == null) throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Second");
                _e2.Second = (int)Convert.ToInt64(values[86]);
                // The date object is assigned back to the field, which attaches a newly created
                // object and is harmless for a reused one.
                _a0.ImportDateTag = _e2; }
                // Column 87 decides whether ReplayGainData exists. If it is null, columns 88–92
                // must be null too. If it is set, each of the five values stays optional and is
                // read on its own.
                if (values[87] == null) { if (values[88] != null || values[89] != null || values[90] != null || values[91] != null || values[92] != null) throw Corrupt(recordtype, "LocalMetadata_ReplayGainData"); _a0.ReplayGainData = (ReplayGainData)null; }
                else { ReplayGainData _e3 = _a0.ReplayGainData ?? new ReplayGainData();
                // The five values inside ReplayGainData each become an empty Nullable when their
                // column is null. The group can therefore exist with every value empty, as long as
                // column 87 is set. R128Data below uses NaN instead.
                if (values[88] != null) _e3.TrackGainDb = Convert.ToDouble(values[88]); else _e3.TrackGainDb = default(Nullable<double>);
                if (values[89] != null) _e3.TrackPeakLinear = Convert.ToDouble(values[89]); else _e3.TrackPeakLinear = default(Nullable<double>);
                if (values[90] != null) _e3.AlbumGainDb = Convert.ToDouble(values[90]); else _e3.AlbumGainDb = default(Nullable<double>);
                if (values[91] != null) _e3.AlbumPeakLinear = Convert.ToDouble(values[91]); else _e3.AlbumPeakLinear = default(Nullable<double>);
                if (values[92] != null) _e3.ReferenceLoudnessLUFS = Convert.ToDouble(values[92]); else _e3.ReferenceLoudnessLUFS = default(Nullable<double>);
                _a0.ReplayGainData = _e3; }
                // PerformanceStartDate, PerformanceEndDate and ReleaseDateTag below follow the
                // same all-null-or-all-six rule as ImportDateTag.
                if (values[93] == null && values[94] == null && values[95] == null && values[96] == null && values[97] == null && values[98] == null) { if (values[93] != null || values[94] != null || values[95] != null || values[96] != null || values[97] != null || values[98] != null) throw Corrupt(recordtype, "LocalMetadata_PerformanceStartDate"); _a0.PerformanceStartDate = (DateTime)null; }
                else { DateTime _e4 = _a0.PerformanceStartDate ?? new DateTime();
                if (values[93] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Year");
                _e4.Year = (int)Convert.ToInt64(values[93]);
                if (values[94] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Month");
                _e4.Month = (int)Convert.ToInt64(values[94]);
                if (values[95] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Day");
                _e4.Day = (int)Convert.ToInt64(values[95]);
                if (values[96] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Hour");
                _e4.Hour = (int)Convert.ToInt64(values[96]);
                if (values[97] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Minute");
                _e4.Minute = (int)Convert.ToInt64(values[97]);
                if (values[98] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Second");
                _e4.Second = (int)Convert.ToInt64(values[98]);
                _a0.PerformanceStartDate = _e4; }
                // The start and end dates are read independently and never compared, so an end
                // date earlier than the start is stored as given.
                if (values[99] == null && values[100] == null && values[101] == null && values[102] == null && values[103] == null && values[104] == null) { if (values[99] != null || values[100] != null || values[101] != null || values[102] != null || values[103] != null || values[104] != null) throw Corrupt(recordtype, "LocalMetadata_PerformanceEndDate"); _a0.PerformanceEndDate = (DateTime)null; }
                else { DateTime _e5 = _a0.PerformanceEndDate ?? new DateTime();
                if (values[99] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Year");
                _e5.Year = (int)Convert.ToInt64(values[99]);
                if (values[100] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Month");
                _e5.Month = (int)Convert.ToInt64(values[100]);
                if (values[101] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Day");
                _e5.Day = (int)Convert.ToInt64(values[101]);
                if (values[102] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Hour");
                _e5.Hour = (int)Convert.ToInt64(values[102]);
                if (values[103] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Minute");
                _e5.Minute = (int)Convert.ToInt64(values[103]);
                if (values[104] == null) throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Second");
                _e5.Second = (int)Convert.ToInt64(values[104]);
                _a0.PerformanceEndDate = _e5; }
                // ReleaseDateTag uses columns 105 to 110, the last of the range that must all be
                // null when column 65 marks LocalMetadata as absent.
                if (values[105] == null && values[106] == null && values[107] == null && values[108] == null && values[109] == null && values[110] == null) { if (values[105] != null || values[106] != null || values[107] != null || values[108] != null || values[109] != null || values[110] != null) throw Corrupt(recordtype, "LocalMetadata_ReleaseDateTag"); _a0.ReleaseDateTag = (DateTime)null; }
                else { DateTime _e6 = _a0.ReleaseDateTag ?? new DateTime();
                if (values[105] == null) throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Year");
                _e6.Year = (int)Convert.ToInt64(values[105]);
                if (values[106] == null) throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Month");
                _e6.Month = (int)Convert.ToInt64(values[106]);
                if (values[107] == null) throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Day");
                _e6.Day = (int)Convert.ToInt64(values[107]);
                if (values[108] == null) throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Hour");
                _e6.Hour = (int)Convert.ToInt64(values[108]);
                if (values[109] == null) throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Minute");
                _e6.Minute = (int)Convert.ToInt64(values[109]);
                if (values[110] == null) throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Second");
                _e6.Second = (int)Convert.ToInt64(values[110]);
                _a0.ReleaseDateTag = _e6; }
                // LocalMetadata is assigned only after its nested groups are filled. A throw
                // inside the group leaves a newly created object unattached, but a reused one may
                // already be partly changed.
                m.LocalMetadata = _a0; }
                // Date is optional at the top level and follows the same all-null-or-all-six rule.
                if (values[111] == null && values[112] == null && values[113] == null && values[114] == null && values[115] == null && values[116] == null) { if (values[111] != null || values[112] != null || values[113] != null || values[114] != null || values[115] != null || values[116] != null) throw Corrupt(recordtype, "Date"); m.Date = (DateTime)null; }
                else { DateTime _e7 = m.Date ?? new DateTime();
                // A row with a year but no month throws NullColumn for Date_Month after Date_Year
                // was written; that change is visible on msg only when m.Date already existed,
                // since a new date object is attached only at the end.
                if (values[111] == null) throw NullColumn(recordtype, "Date_Year");
                _e7.Year = (int)Convert.ToInt64(values[111]);
                if (values[112] == null) throw NullColumn(recordtype, "Date_Month");
                _e7.Month = (int)Convert.ToInt64(values[112]);
                if (values[113] == null) throw NullColumn(recordtype, "Date_Day");
                _e7.Day = (int)Convert.ToInt64(values[113]);
                if (values[114] == null) throw NullColumn(recordtype, "Date_Hour");
                _e7.Hour = (int)Convert.ToInt64(values[114]);
                if (values[115] == null) throw NullColumn(recordtype, "Date_Minute");
                _e7.Minute = (int)Convert.ToInt64(values[115]);
                if (values[116] == null) throw NullColumn(recordtype, "Date_Second");
                _e7.Second = (int)Convert.ToInt64(values[116]);
                m.Date = _e7; }
                if (values[117] == null) { if (values[117] != null || values[118] != null || values[119] != null || values[120] != null || values[121] != null || values[122] != null || values[123] != null || values[124] != null || values[125] != null || values[126] != null || values[127] != null || values[128] != null || values[129] != null) throw Corrupt(recordtype, "TidalTrackCopyright"); m.TidalTrackCopyright = (TidalTrackCopyright)null; }
                else { TidalTrackCopyright _e8 = m.TidalTrackCopyright ?? new TidalTrackCopyright();
                if (values[117] == null) throw NullColumn(recordtype, "TidalTrackCopyright_AllowStreaming");
                // AllowStreaming is required once the group exists, and any nonzero value reads as
                // true.
                _e8.AllowStreaming = Convert.ToInt64(values[117]) != 0L;
                if (values[118] == null && values[119] == null && values[120] == null && values[121] == null && values[122] == null && values[123] == null) { if (values[118] != null || values[119] != null || values[120] != null || values[121] != null || values[122] != null || values[123] != null) throw Corrupt(recordtype, "TidalTrackCopyright_StreamingStartDate"); _e8.StreamingStartDate = (DateTime)null; }
                else { DateTime _e9 = _e8.StreamingStartDate ?? new DateTime();
                if (values[118] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Year");
                _e9.Year = (int)Convert.ToInt64(values[118]);
                if (values[119] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Month");
                _e9.Month = (int)Convert.ToInt64(values[119]);
                if (values[120] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Day");
                _e9.Day = (int)Convert.ToInt64(values[120]);
                if (values[121] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Hour");
                _e9.Hour = (int)Convert.ToInt64(values[121]);
                if (values[122] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Minute");
                _e9.Minute = (int)Convert.ToInt64(values[122]);
                if (values[123] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Second");
                _e9.Second = (int)Convert.ToInt64(values[123]);
                _e8.StreamingStartDate = _e9; }
                if (values[124] == null && values[125] == null && values[126] == null && values[127] == null && values[128] == null && values[129] == null) { if (values[124] != null || values[125] != null || values[126] != null || values[127] != null || values[128] != null || values[129] != null) throw Corrupt(recordtype, "TidalTrackCopyright_StreamingEndDate"); _e8.StreamingEndDate = (DateTime)null; }
                else { DateTime _f0 = _e8.StreamingEndDate ?? new DateTime();
                if (values[124] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Year");
                _f0.Year = (int)Convert.ToInt64(values[124]);
                if (values[125] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Month");
                _f0.Month = (int)Convert.ToInt64(values[125]);
                if (values[126] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Day");
                _f0.Day = (int)Convert.ToInt64(values[126]);
                if (values[127] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Hour");
                _f0.Hour = (int)Convert.ToInt64(values[127]);
                if (values[128] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Minute");
                _f0.Minute = (int)Convert.ToInt64(values[128]);
                if (values[129] == null) throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Second");
                _f0.Second = (int)Convert.ToInt64(values[129]);
                _e8.StreamingEndDate = _f0; }
                m.TidalTrackCopyright = _e8; }
                // ImportDate is required for LocalTrack. A row with all six ImportDate columns
                // null is Corrupt, and a row with only some of them null throws NullColumn on the
                // first missing part.
                if (values[130] == null && values[131] == null && values[132] == null && values[133] == null && values[134] == null && values[135] == null) throw Corrupt(recordtype, "ImportDate");
                // The existing ImportDate object is reused when present. It is assigned back
                // afterwards in case it was newly created.
                DateTime _a3 = m.ImportDate ?? new DateTime();
                if (values[130] == null) throw NullColumn(recordtype, "ImportDate_Year");
                _a3.Year = (int)Convert.ToInt64(values[130]);
                if (values[131] == null) throw NullColumn(recordtype, "ImportDate_Month");
                _a3.Month = (int)Convert.ToInt64(values[131]);
                if (values[132] == null) throw NullColumn(recordtype, "ImportDate_Day");
                _a3.Day = (int)Convert.ToInt64(values[132]);
                if (values[133] == null) throw NullColumn(recordtype, "ImportDate_Hour");
                _a3.Hour = (int)Convert.ToInt64(values[133]);
                if (values[134] == null) throw NullColumn(recordtype, "ImportDate_Minute");
                _a3.Minute = (int)Convert.ToInt64(values[134]);
                if (values[135] == null) throw NullColumn(recordtype, "ImportDate_Second");
                _a3.Second = (int)Convert.ToInt64(values[135]);
                m.ImportDate = _a3;
                // Column 136 decides whether R128Data exists. When it is null, Loudness and
                // LoudnessRange must be null too.
                if (values[136] == null) { if (values[137] != null || values[138] != null) throw Corrupt(recordtype, "R128Data"); m.R128Data = (MusicDb.R128Data)null; }
                else { MusicDb.R128Data _a4 = m.R128Data ?? new MusicDb.R128Data();
                // Inside R128Data a null loudness is stored as NaN rather than as a missing value,
                // because the field is a plain double. Readers must test with double.IsNaN, since
                // NaN never compares equal to itself.
                if (values[137] == null) _a4.Loudness = Double.NaN;
                else _a4.Loudness = Convert.ToDouble(values[137]);
                // LoudnessRange follows the same NaN rule, so a group whose two values are both
                // null still exists as long as column 136 is set, and then holds NaN twice.
                if (values[138] == null) _a4.LoudnessRange = Double.NaN;
                else _a4.LoudnessRange = Convert.ToDouble(values[138]);
                m.R128Data = _a4; }
                // Flat lists of simple values are cleared and refilled, so their order is the
                // order of the child rows and duplicates are kept as they are.
                m.ImageIds.Clear();
                // children[0] holds the image ids. Only column 0 of each child row is read, and a
                // null there throws.
                foreach (object[] _v in children[0]) {
                    long _e = (long)0;
                    if (_v[0] == null) throw NullColumn(recordtype, "localtrack_imageids.value");
                    // Convert accepts any numeric storage type, so an id stored as 7 or as 7.0
                    // gives 7, and 7.5 rounds to 8 by the ties-to-even rule.
                    _e = Convert.ToInt64(_v[0]);
                    m.ImageIds.Add(_e); }
                // children[1] and children[2] hold performer and composer names, and they are
                // refilled the same way.
                m.TrackPerformers.Clear();
                foreach (object[] _ad in children[1]) {
                    string _e = null;
                    // A null name in any performer or composer row throws NullColumn, so these
                    // lists never hold null entries. The list is already cleared at that point, so
                    // a throw on the third row leaves only the first two names.
                    if (_ad[0] == null) throw NullColumn(recordtype, "localtrack_trackperformers.value");
                    _e = (string)_ad[0];
                    m.TrackPerformers.Add(_e); }
                m.TrackComposers.Clear();
                foreach (object[] _ag in children[2]) {
                    string _e = null;
                    if (_ag[0] == null) throw NullColumn(recordtype, "localtrack_trackcomposers.value");
                    _e = (string)_ag[0];
                    m.TrackComposers.Add(_e); }
                while (m.SyncData.Count > children[3].Count) m.SyncData.RemoveAt(m.SyncData.Count - 1);
                // The list was first cut down from the end to the number of child rows, and the
                // remaining entries are overwritten by position. With 5 entries on msg and 3 rows,
                // entries 0 to 2 are refilled and 3 and 4 are dropped. With 2 entries and 4 rows,
                // two new entries are appended.
                for (int _a = 0; _a < children[3].Count; _a++) {
                    object[] _e = children[3][_a];
                    // A reused slot that holds null is filled with a new object in place. An index
                    // past the current end gets a new object, which is appended after its columns
                    // are read.
                    TrackSyncData _t = (_a < (m.SyncData.Count))
                        ? ((TrackSyncData)m.SyncData[_a]) ?? (m.SyncData[_a] = new TrackSyncData())
                        : new TrackSyncData();
                    // BrokerId needs exactly 16 bytes, while TrackId and Timestamp are 64-bit, and
                    // all three are required in every sync row. If a later row throws, earlier
                    // rows have already overwritten their reused entries and the list has already
                    // been shortened, so msg holds a mix of new and old sync data.
                    if (_e[0] == null) throw NullColumn(recordtype, "localtrack_syncdata.BrokerId");
                    _t.BrokerId = new Guid((byte[])_e[0]);
                    if (_e[1] == null) throw NullColumn(recordtype, "localtrack_syncdata.item_TrackId");
                    _t.TrackId = Convert.ToInt64(_e[1]);
                    if (_e[2] == null) throw NullColumn(recordtype, "localtrack_syncdata.Timestamp");
                    _t.Timestamp = Convert.ToInt64(_e[2]);
                    // New items are appended only after all their required columns have passed, so
                    // a throw partway through never adds a half-filled item.
                    if (_a >= (m.SyncData.Count)) m.SyncData.Add(_t); }
                // Credits belong to LocalMetadata, so they can be filled only when LocalMetadata
                // exists. Otherwise any credit child rows make the row Corrupt.
                if (m.LocalMetadata != null) {
                    while (m.LocalMetadata.Credits.Count > children[4].Count) m.LocalMetadata.Credits.RemoveAt(m.LocalMetadata.Credits.Count - 1);
                    // Trimmed and reused like SyncData: with 2 credits on msg and 4 rows, both are
                    // overwritten in place and two new credits are appended in row order.
                    for (int _ah = 0; _ah < children[4].Count; _ah++) {
                        object[] _e = children[4][_ah];
                        // Records whether this Credit is new, meaning past the end of the list or
                        // a null slot. An unknown CreditType name throws only for a new Credit. A
                        // reused Credit keeps its earlier Type instead.
                        bool _bn = (((_ah >= (m.LocalMetadata.Credits.Count)) || ((object)m.LocalMetadata.Credits[_ah] == null)));
                        Credit _t = (_ah < (m.LocalMetadata.Credits.Count))
                            ? ((Credit)m.LocalMetadata.Credits[_ah]) ?? (m.LocalMetadata.Credits[_ah] = new Credit())
                            : new Credit();
                        // PerformerId and Role are required in every credit row; only Type may be
                        // null.
                        if (_e[0] == null) throw NullColumn(recordtype, "localtrack_localmetadata_credits.PerformerId");
                        _t.PerformerId = FromSooidBytes(_e[0]);
                        if (_e[1] == null) throw NullColumn(recordtype, "localtrack_localmetadata_credits.Role");
                        _t.Role = (string)_e[1];
                        // A null Type clears the field. An unknown name is handled by the rule
                        // above.
                        if (_e[2] == null) _t.Type = default(Nullable<CreditType>);
                        else { CreditType _bp; if (Enum.TryParse<CreditType>((string)_e[2], out _bp)) _t.Type = _bp; else if (_bn) throw UnknownEnumName(recordtype, "localtrack_localmetadata_credits.Type"); }
                        if (_ah >= (m.LocalMetadata.Credits.Count)) m.LocalMetadata.Credits.Add(_t); } }
                else if (children[4].Count != 0) throw Corrupt(recordtype, "localtrack_localmetadata_credits");
                // User tags also belong to LocalMetadata and follow the same rule: child rows
                // without the parent object are Corrupt.
                if (m.LocalMetadata != null) {
                    // Cleared and refilled in row order; a null tag value throws NullColumn after
                    // the earlier tags of this row set were added.
                    m.LocalMetadata.UserTags.Clear();
                    foreach (object[] _e in children[5]) {
                        string _eb = null;
                        if (_e[0] == null) throw NullColumn(recordtype, "localtrack_localmetadata_usertags.value");
                        _eb = (string)_e[0];
                        m.LocalMetadata.UserTags.Add(_eb); } }
                else if (children[5].Count != 0) throw Corrupt(recordtype, "localtrack_localmetadata_usertags");
                // TruePeak and SamplePeak belong to R128Data. A null entry becomes NaN, so the
                // list length always matches the number of child rows, for example rows (1.0,
                // null) give [1.0, NaN].
                if (m.R128Data != null) {
                    m.R128Data.TruePeak.Clear();
                    foreach (object[] _e in children[6]) {
                        double _ed = (double)0.0;
                        if (_e[0] == null) _ed = Double.NaN;
                        else _ed = Convert.ToDouble(_e[0]);
                        m.R128Data.TruePeak.Add(_ed); } }
                else if (children[6].Count != 0) throw Corrupt(recordtype, "localtrack_r128data_truepeak");
                // SamplePeak follows the same rules as TruePeak, using children[7].
                if (m.R128Data != null) {
                    m.R128Data.SamplePeak.Clear();
                    foreach (object[] _e in children[7]) {
                        double _hg = (double)0.0;
                        if (_e[0] == null) _hg = Double.NaN;
                        else _hg = Convert.ToDouble(_e[0]);
                        m.R128Data.SamplePeak.Add(_hg); } }
                else if (children[7].Count != 0) throw Corrupt(recordtype, "localtrack_r128data_samplepeak");
                // End of LocalTrack. Every field and child list above has now been overwritten or
                // checked.
                break; }
              // MetadataTrack reads indexes up to 67, so values needs at least 68 entries, and
              // children needs six non-null lists at indexes 0 to 5. The same early cast rule
              // applies, so a message of another type fails before any write.
              case 1: { // MetadataTrack
                Eldelin.Msg.Metadata.Track m = (Eldelin.Msg.Metadata.Track)msg;
                // Both the track id and the recording id are optional Sooids here, so a
                // MetadataTrack row can load with no id at all; only Title is checked for null
                // among the scalars.
                if (values[1] != null) m.ZalsabexTrackId = FromSooidBytes(values[1]); else m.ZalsabexTrackId = default(Nullable<Sooid>);
                if (values[2] != null) m.ZalsabexRecordingId = FromSooidBytes(values[2]); else m.ZalsabexRecordingId = default(Nullable<Sooid>);
                // Track number, media number and media count are separate optional ints, and
                // nothing checks that the media number lies within the count, so 3 of 2 is stored
                // as given.
                if (values[3] != null) m.TrackNumber = (int)Convert.ToInt64(values[3]); else m.TrackNumber = default(Nullable<int>);
                if (values[4] != null) m.MediaNumber = (int)Convert.ToInt64(values[4]); else m.MediaNumber = default(Nullable<int>);
                if (values[5] != null) m.MediaCount = (int)Convert.ToInt64(values[5]); else m.MediaCount = default(Nullable<int>);
                // Title is the only required scalar for this record type.
                if (values[6] == null) throw NullColumn(recordtype, "Title");
                m.Title = (string)values[6];
                if (values[7] != null) m.Version = (string)values[7]; else m.Version = (string)null;
                // LengthSeconds is read as given; no conversion to or from the millisecond length
                // used by LocalTrack is made here.
                if (values[8] != null) m.LengthSeconds = (int)Convert.ToInt64(values[8]); else m.LengthSeconds = default(Nullable<int>);
                if (values[9] != null) m.WorkName = (string)values[9]; else m.WorkName = (string)null;
                if (values[10] != null) m.PartName = (string)values[10]; else m.PartName = (string)null;
                if (values[11] != null) m.SectionName = (string)values[11]; else m.SectionName = (string)null;
                if (values[12] != null) m.LyricsId = FromSooidBytes(values[12]); else m.LyricsId = default(Nullable<Sooid>);
                // The flags from HasLyrics through IsStreamable keep three states: null when the
                // column is null, false for 0, and true for any other integer after rounding.
                if (values[13] != null) m.HasLyrics = Convert.ToInt64(values[13]) != 0L; else m.HasLyrics = default(Nullable<bool>);
                if (values[14] != null) m.HasLRC = Convert.ToInt64(values[14]) != 0L; else m.HasLRC = default(Nullable<bool>);
                if (values[15] != null) m.IsPick = Convert.ToInt64(values[15]) != 0L; else m.IsPick = default(Nullable<bool>);
                if (values[16] != null) m.IsPerformerPick = Convert.ToInt64(values[16]) != 0L; else m.IsPerformerPick = default(Nullable<bool>);
                // Rating is narrowed to int with no range check, so any stored integer inside the
                // int range is kept as it is.
                if (values[17] != null) m.Rating = (int)Convert.ToInt64(values[17]); else m.Rating = default(Nullable<int>);
                if (values[18] != null) m.IsLive = Convert.ToInt64(values[18]) != 0L; else m.IsLive = default(Nullable<bool>);
                if (values[19] != null) m.IsBonusTrack = Convert.ToInt64(values[19]) != 0L; else m.IsBonusTrack = default(Nullable<bool>);
                if (values[20] != null) m.IsRemix = Convert.ToInt64(values[20]) != 0L; else m.IsRemix = default(Nullable<bool>);
                if (values[21] != null) m.IsMultimedia = Convert.ToInt64(values[21]) != 0L; else m.IsMultimedia = default(Nullable<bool>);
                if (values[22] != null) m.ContainsExplicitContent = Convert.ToInt64(values[22]) != 0L; else m.ContainsExplicitContent = default(Nullable<bool>);
                if (values[23] != null) m.PerformanceId = FromSooidBytes(values[23]); else m.PerformanceId = default(Nullable<Sooid>);
                if (values[24] != null) m.PerformanceLocation = (string)values[24]; else m.PerformanceLocation = (string)null;
                if (values[25] != null) m.WorkSequenceNumber = (int)Convert.ToInt64(values[25]); else m.WorkSequenceNumber = default(Nullable<int>);
                if (values[26] != null) m.IsStreamable = Convert.ToInt64(values[26]) != 0L; else m.IsStreamable = default(Nullable<bool>);
                // Gain, peak, popularity and weight are doubles and become empty Nullables when
                // the column is null, not NaN as in R128Data. ContentHash and Timestamp after them
                // keep all 64 bits.
                if (values[27] != null) m.TrackGain = Convert.ToDouble(values[27]); else m.TrackGain = default(Nullable<double>);
                if (values[28] != null) m.TrackPeak = Convert.ToDouble(values[28]); else m.TrackPeak = default(Nullable<double>);
                if (values[29] != null) m.ContentHash = Convert.ToInt64(values[29]); else m.ContentHash = default(Nullable<long>);
                if (values[30] != null) m.Timestamp = Convert.ToInt64(values[30]); else m.Timestamp = default(Nullable<long>);
                if (values[31] != null) m.Popularity = Convert.ToDouble(values[31]); else m.Popularity = default(Nullable<double>);
                if (values[32] != null) m.Weight = Convert.ToDouble(values[32]); else m.Weight = default(Nullable<double>);
                // Isrc and MediaTitle are cast as strings with no format check, so any text is
                // stored unchanged.
                if (values[33] != null) m.Isrc = (string)values[33]; else m.Isrc = (string)null;
                if (values[34] != null) m.MediaTitle = (string)values[34]; else m.MediaTitle = (string)null;
                // Column 36 (the date Type) decides whether PerformanceDates exists. When it is
                // null, the two nested date groups must also be null.
                if (values[36] == null) { if (values[36] != null || values[37] != null || values[38] != null || values[39] != null || values[40] != null || values[41] != null || values[42] != null || values[43] != null || values[44] != null || values[45] != null || values[46] != null || values[47] != null || values[48] != null) throw Corrupt(recordtype, "PerformanceDates"); m.PerformanceDates = (PerformanceDates)null; }
                else { bool _bq = ((PerformanceDates)null == m.PerformanceDates);
                PerformanceDates _e9 = m.PerformanceDates ?? new PerformanceDates();
                // Type is required once the group exists.
                if (values[36] == null) throw NullColumn(recordtype, "PerformanceDates_Type");
                // An unknown DateType name throws only when PerformanceDates was null on entry
                // (_bq); a reused group keeps its earlier Type, the same rule as for credits.
                // Enum.TryParse also accepts a numeric string, so "9" parses even when no DateType
                // member has that value, and it matches names case-sensitively.
                DateType _e12; if (Enum.TryParse<DateType>((string)values[36], out _e12)) _e9.Type = _e12; else if (_bq) throw UnknownEnumName(recordtype, "PerformanceDates_Type");
                // StartDate and EndDate are each optional within the group and follow the
                // all-null-or-all-six rule.
                if (values[37] == null && values[38] == null && values[39] == null && values[40] == null && values[41] == null && values[42] == null) { if (values[37] != null || values[38] != null || values[39] != null || values[40] != null || values[41] != null || values[42] != null) throw Corrupt(recordtype, "PerformanceDates_StartDate"); _e9.StartDate = (DateTime)null; }
                else { DateTime _fa = _e9.StartDate ?? new DateTime();
                // A start date with a year but no month throws NullColumn. The all-null test
                // covers these six columns only, so the group may still have a Type with neither
                // date.
                if (values[37] == null) throw NullColumn(recordtype, "PerformanceDates_StartDate_Year");
                _fa.Year = (int)Convert.ToInt64(values[37]);
                if (values[38] == null) throw NullColumn(recordtype, "PerformanceDates_StartDate_Month");
                _fa.Month = (int)Convert.ToInt64(values[38]);
                if (values[39] == null) throw NullColumn(recordtype, "PerformanceDates_StartDate_Day");
                _fa.Day = (int)Convert.ToInt64(values[39]);
                if (values[40] == null) throw NullColumn(recordtype, "PerformanceDates_StartDate_Hour");
                _fa.Hour = (int)Convert.ToInt64(values[40]);
                if (values[41] == null) throw NullColumn(recordtype, "PerformanceDates_StartDate_Minute");
                _fa.Minute = (int)Convert.ToInt64(values[41]);
                if (values[42] == null) throw NullColumn(recordtype, "PerformanceDates_StartDate_Second");
                _fa.Second = (int)Convert.ToInt64(values[42]);
                _e9.StartDate = _fa; }
                if (values[43] == null && values[44] == null && values[45] == null && values[46] == null && values[47] == null && values[48] == null) { if (values[43] != null || values[44] != null || values[45] != null || values[46] != null || values[47] != null || values[48] != null) throw Corrupt(recordtype, "PerformanceDates_EndDate"); _e9.EndDate = (DateTime)null; }
                else { DateTime _fc = _e9.EndDate ?? new DateTime();
                if (values[43] == null) throw NullColumn(recordtype, "PerformanceDates_EndDate_Year");
                _fc.Year = (int)Convert.ToInt64(values[43]);
                if (values[44] == null) throw NullColumn(recordtype, "PerformanceDates_EndDate_Month");
                _fc.Month = (int)Convert.ToInt64(values[44]);
                if (values[45] == null) throw NullColumn(recordtype, "PerformanceDates_EndDate_Day");
                _fc.Day = (int)Convert.ToInt64(values[45]);
                if (values[46] == null) throw NullColumn(recordtype, "PerformanceDates_EndDate_Hour");
                _fc.Hour = (int)Convert.ToInt64(values[46]);
                if (values[47] == null) throw NullColumn(recordtype, "PerformanceDates_EndDate_Minute");
                _fc.Minute = (int)Convert.ToInt64(values[47]);
                if (values[48] == null) throw NullColumn(recordtype, "PerformanceDates_EndDate_Second");
                _fc.Second = (int)Convert.ToInt64(values[48]);
                _e9.EndDate = _fc; }
                m.PerformanceDates = _e9; }
                // Column 49 decides whether this data group exists and is read for nothing else.
                // When it is null, columns 50 to 62 must all be null or the row is Corrupt, and
                // the field is cleared.
                if (values[49] == null) { if (values[50] != null || values[51] != null || values[52] != null || values[53] != null || values[54] != null || values[55] != null || values[56] != null || values[57] != null || values[58] != null || values[59] != null || values[60] != null || values[61] != null || values[62] != null) throw Corrupt(recordtype, "TidalData"); m.TidalData = (TidalTrackData)null; }
                else { TidalTrackData _a6 = m.TidalData ?? new TidalTrackData();
                if (values[50] == null) { if (values[50] != null || values[51] != null || values[52] != null || values[53] != null || values[54] != null || values[55] != null || values[56] != null || values[57] != null || values[58] != null || values[59] != null || values[60] != null || values[61] != null || values[62] != null) throw Corrupt(recordtype, "TidalData_Copyright"); _a6.Copyright = (TidalTrackCopyright)null; }
                else { TidalTrackCopyright _fg = _a6.Copyright ?? new TidalTrackCopyright();
                if (values[50] == null) throw NullColumn(recordtype, "TidalData_Copyright_AllowStreaming");
                _fg.AllowStreaming = Convert.ToInt64(values[50]) != 0L;
                if (values[51] == null && values[52] == null && values[53] == null && values[54] == null && values[55] == null && values[56] == null) { if (values[51] != null || values[52] != null || values[53] != null || values[54] != null || values[55] != null || values[56] != null) throw Corrupt(recordtype, "TidalData_Copyright_StreamingStartDate"); _fg.StreamingStartDate = (DateTime)null; }
                else { DateTime _fi = _fg.StreamingStartDate ?? new DateTime();
                if (values[51] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Year");
                _fi.Year = (int)Convert.ToInt64(values[51]);
                if (values[52] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Month");
                _fi.Month = (int)Convert.ToInt64(values[52]);
                if (values[53] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Day");
                _fi.Day = (int)Convert.ToInt64(values[53]);
                if (values[54] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Hour");
                _fi.Hour = (int)Convert.ToInt64(values[54]);
                if (values[55] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Minute");
                _fi.Minute = (int)Convert.ToInt64(values[55]);
                if (values[56] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Second");
                _fi.Second = (int)Convert.ToInt64(values[56]);
                _fg.StreamingStartDate = _fi; }
                if (values[57] == null && values[58] == null && values[59] == null && values[60] == null && values[61] == null && values[62] == null) { if (values[57] != null || values[58] != null || values[59] != null || values[60] != null || values[61] != null || values[62] != null) throw Corrupt(recordtype, "TidalData_Copyright_StreamingEndDate"); _fg.StreamingEndDate = (DateTime)null; }
                else { DateTime _fj = _fg.StreamingEndDate ?? new DateTime();
                if (values[57] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Year");
                _fj.Year = (int)Convert.ToInt64(values[57]);
                if (values[58] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Month");
                _fj.Month = (int)Convert.ToInt64(values[58]);
                if (values[59] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Day");
                _fj.Day = (int)Convert.ToInt64(values[59]);
                if (values[60] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Hour");
                _fj.Hour = (int)Convert.ToInt64(values[60]);
                if (values[61] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Minute");
                _fj.Minute = (int)Convert.ToInt64(values[61]);
                if (values[62] == null) throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Second");
                _fj.Second = (int)Convert.ToInt64(values[62]);
                _fg.StreamingEndDate = _fj; }
                _a6.Copyright = _fg; }
                m.TidalData = _a6; }
                // TrackFormat counts as absent only when all five of its columns are null. Once
                // any one is set, Format, SampleRate, BitsPerSample and Channels are required,
                // while MQAOriginalSampleRate stays optional.
                if (values[63] == null && values[64] == null && values[65] == null && values[66] == null && values[67] == null) { if (values[63] != null || values[64] != null || values[65] != null || values[66] != null || values[67] != null) throw Corrupt(recordtype, "TrackFormat"); m.TrackFormat = (TrackFormat)null; }
                else { bool _bu = ((TrackFormat)null == m.TrackFormat);
                // An existing TrackFormat keeps its earlier Format when the stored name is
                // unknown; only a newly created one throws UnknownEnumName.
                TrackFormat _fe = m.TrackFormat ?? new TrackFormat();
                if (values[63] == null) throw NullColumn(recordtype, "TrackFormat_Format");
                // This uses the Metadata FileFormat enum, which is a different type from
                // MusicDb.FileFormat used for LocalTrack.
                Eldelin.Msg.Metadata.FileFormat _fm; if (Enum.TryParse<Eldelin.Msg.Metadata.FileFormat>((string)values[63], out _fm)) _fe.Format = _fm; else if (_bu) throw UnknownEnumName(recordtype, "TrackFormat_Format");
                // A row that sets only column 67 is not absent, so it throws NullColumn for
                // TrackFormat_Format, the first required column of the group.
                if (values[64] == null) throw NullColumn(recordtype, "TrackFormat_SampleRate");
                _fe.SampleRate = (int)Convert.ToInt64(values[64]);
                if (values[65] == null) throw NullColumn(recordtype, "TrackFormat_BitsPerSample");
                _fe.BitsPerSample = (int)Convert.ToInt64(values[65]);
                if (values[66] == null) throw NullColumn(recordtype, "TrackFormat_Channels");
                _fe.Channels = (int)Convert.ToInt64(values[66]);
                if (values[67] != null) _fe.MQAOriginalSampleRate = (int)Convert.ToInt64(values[67]); else _fe.MQAOriginalSampleRate = default(Nullable<int>);
                m.TrackFormat = _fe; }
                // children[0] holds the source track ids, children[2] holds the part ids, and both
                // are refilled in row order.
                m.SourceTrackIds.Clear();
                foreach (object[] _cb in children[0]) {
                    Sooid _e = default(Sooid);
                    if (_cb[0] == null) throw NullColumn(recordtype, "metadatatrack_sourcetrackids.value");
                    _e = FromSooidBytes(_cb[0]);
                    m.SourceTrackIds.Add(_e); }
                while (m.Credits.Count > children[1].Count) m.Credits.RemoveAt(m.Credits.Count - 1);
                // Credits come from children[1], between the two id lists, and are trimmed and
                // reused by position like LocalTrack's credits. No parent object is checked first,
                // because they sit on the track itself.
                for (int _ac = 0; _ac < children[1].Count; _ac++) {
                    object[] _e = children[1][_ac];
                    // The same new-or-reused rule decides whether an unknown CreditType throws.
                    bool _bw = (((_ac >= (m.Credits.Count)) || ((object)m.Credits[_ac] == null)));
                    Credit _t = (_ac < (m.Credits.Count))
                        ? ((Credit)m.Credits[_ac]) ?? (m.Credits[_ac] = new Credit())
                        : new Credit();
                    if (_e[0] == null) throw NullColumn(recordtype, "metadatatrack_credits.PerformerId");
                    _t.PerformerId = FromSooidBytes(_e[0]);
                    if (_e[1] == null) throw NullColumn(recordtype, "metadatatrack_credits.Role");
                    _t.Role = (string)_e[1];
                    if (_e[2] == null) _t.Type = default(Nullable<CreditType>);
                    else { CreditType _bz; if (Enum.TryParse<CreditType>((string)_e[2], out _bz)) _t.Type = _bz; else if (_bw) throw UnknownEnumName(recordtype, "metadatatrack_credits.Type"); }
                    if (_ac >= (m.Credits.Count)) m.Credits.Add(_t); }
                m.PartIds.Clear();
                foreach (object[] _ce in children[2]) {
                    Sooid _e = default(Sooid);
                    if (_ce[0] == null) throw NullColumn(recordtype, "metadatatrack_partids.value");
                    _e = FromSooidBytes(_ce[0]);
                    m.PartIds.Add(_e); }
                while (m.LocalizedTitle.Count > children[3].Count) m.LocalizedTitle.RemoveAt(m.LocalizedTitle.Count - 1);
                // Titles are trimmed and refilled before any language row is read, because the
                // language rows index into the final title list. With 3 title rows, the list has
                // exactly 3 entries by the time the languages are checked.
                for (int _cg = 0; _cg < children[3].Count; _cg++) {
                    object[] _e = children[3][_cg];
                    LocalizedText _t = (_cg < (m.LocalizedTitle.Count))
                        ? ((LocalizedText)m.LocalizedTitle[_cg]) ?? (m.LocalizedTitle[_cg] = new LocalizedText())
                        : new LocalizedText();
                    if (_e[0] == null) throw NullColumn(recordtype, "metadatatrack_localizedtitle.Text");
                    _t.Text = (string)_e[0];
                    // SortKey is optional, but Text and IsNative are required in every title row.
                    if (_e[1] != null) _t.SortKey = (string)_e[1]; else _t.SortKey = (string)null;
                    if (_e[2] == null) throw NullColumn(recordtype, "metadatatrack_localizedtitle.IsNative");
                    _t.IsNative = Convert.ToInt64(_e[2]) != 0L;
                    // Languages are cleared on every title, reused or new, because the next block
                    // only appends to them.
                    _t.Languages.Clear();
                    if (_cg >= (m.LocalizedTitle.Count)) m.LocalizedTitle.Add(_t); }
                {
                // _cj starts at 0, so a negative parent index fails the lower bound even in the
                // first language row.
                long _cj = (long)0;
                foreach (object[] _e in children[4]) {
                    long _k;
                    // Only a boxed long is accepted as the parent index. Any other type, including
                    // int, or null becomes -1 and fails the check.
                    if (_e[0] is long _e0) _k = _e0; else _k = (long)-1;
                    // With three titles, language rows with parents 0, 0, 2 pass, and their
                    // languages are added in that order. Rows with 1 and then 0 throw Corrupt on
                    // the second row, and a parent of 3 always throws because it is past the end.
                    if (_k < _cj || _k >= m.LocalizedTitle.Count) throw Corrupt(recordtype, "metadatatrack_localizedtitle_languages.parent_ord");
                    // Tracks the last parent index so that later rows cannot go back to an earlier
                    // title.
                    _cj = _k;
                    string _a = null;
                    // A row with an accepted parent index but a null value still throws, leaving
                    // the languages of earlier rows already added.
                    if (_e[1] == null) throw NullColumn(recordtype, "metadatatrack_localizedtitle_languages.value");
                    _a = (string)_e[1];
                    // The cast to int is within range because the check above already bounded _k
                    // by the list count.
                    m.LocalizedTitle[(int)_k].Languages.Add(_a); }
                // The Dates list belongs to PerformanceDates. When PerformanceDates is absent, any
                // child rows in children[5] make the row Corrupt.
                if (m.PerformanceDates != null) {
                    while (m.PerformanceDates.Dates.Count > children[5].Count) m.PerformanceDates.Dates.RemoveAt(m.PerformanceDates.Dates.Count - 1);
                    // Trimmed like the other object lists, so with 1 existing date and 3 rows the
                    // first date is overwritten and two new ones are appended.
                    for (int _dl = 0; _dl < children[5].Count; _dl++) {
                        object[] _e = children[5][_dl];
                        // Date items are reused by position, and all six parts of each are
                        // required.
                        DateTime _fk = (_dl < (m.PerformanceDates.Dates.Count))
                            ? ((DateTime)m.PerformanceDates.Dates[_dl]) ?? (m.PerformanceDates.Dates[_dl] = new DateTime())
                            : new DateTime();
                        // Unlike the optional date groups, a listed performance date has no
                        // all-null form: every row must supply all six parts.
                        if (_e[0] == null) throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Year");
                        _fk.Year = (int)Convert.ToInt64(_e[0]);
                        if (_e[1] == null) throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Month");
                        _fk.Month = (int)Convert.ToInt64(_e[1]);
                        if (_e[2] == null) throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Day");
                        _fk.Day = (int)Convert.ToInt64(_e[2]);
                        if (_e[3] == null) throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Hour");
                        _fk.Hour = (int)Convert.ToInt64(_e[3]);
                        if (_e[4] == null) throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Minute");
                        _fk.Minute = (int)Convert.ToInt64(_e[4]);
                        if (_e[5] == null) throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Second");
                        _fk.Second = (int)Convert.ToInt64(_e[5]);
                        if (_dl >= (m.PerformanceDates.Dates.Count)) m.PerformanceDates.Dates.Add(_fk); } }
                else if (children[5].Count != 0) throw Corrupt(recordtype, "metadatatrack_performancedates_dates");
                break; }
              }
            // TrackOverlay layout. Columns 1–34 are optional scalars, the ClearBase and
            // PreferLocal flags among them are tri-state (null, false or true), and columns 35–52
            // hold three optional date groups. Child tables 0–2 are tags, added credits and
            // removed credits.
            case 40: { // TrackOverlay
                // TrackOverlay reads indexes up to 52, so values needs at least 53 entries, and
                // children needs three non-null lists at indexes 0 to 2.
                TrackOverlay m = (TrackOverlay)msg;
                if (values[1] != null) m.Timestamp = Convert.ToInt64(values[1]); else m.Timestamp = default(Nullable<long>);
                // ClumpIdOverride is an optional Guid, so when it is set it must be exactly 16
                // bytes, like every other Guid column.
                if (values[2] != null) m.ClumpIdOverride = new Guid((byte[])values[2]); else m.ClumpIdOverride = default(Nullable<Guid>);
                // For the ClearBase and PreferLocal flags a stored 0 gives false and a null column
                // gives null, so an explicit false stays distinct from an unset flag after
                // loading.
                if (values[3] != null) m.ClearBaseMetadataTrackId = Convert.ToInt64(values[3]) != 0L; else m.ClearBaseMetadataTrackId = default(Nullable<bool>);
                if (values[4] != null) m.MetadataTrackId = FromSooidBytes(values[4]); else m.MetadataTrackId = default(Nullable<Sooid>);
                if (values[5] != null) m.SourceMetadataAlbumId = FromSooidBytes(values[5]); else m.SourceMetadataAlbumId = default(Nullable<Sooid>);
                if (values[6] != null) m.ClearBasePerformanceId = Convert.ToInt64(values[6]) != 0L; else m.ClearBasePerformanceId = default(Nullable<bool>);
                if (values[7] != null) m.PerformanceId = FromSooidBytes(values[7]); else m.PerformanceId = default(Nullable<Sooid>);
                // Title and the other overlay values are plain optional fields; this method does
                // not combine them with any base track and only copies what the row holds.
                if (values[8] != null) m.Title = (string)values[8]; else m.Title = (string)null;
                if (values[9] != null) m.PreferLocalTitle = Convert.ToInt64(values[9]) != 0L; else m.PreferLocalTitle = default(Nullable<bool>);
                if (values[10] != null) m.PreferLocalTrackNumber = Convert.ToInt64(values[10]) != 0L; else m.PreferLocalTrackNumber = default(Nullable<bool>);
                if (values[11] != null) m.TrackNumber = (int)Convert.ToInt64(values[11]); else m.TrackNumber = default(Nullable<int>);
                if (values[12] != null) m.PreferLocalMediaNumber = Convert.ToInt64(values[12]) != 0L; else m.PreferLocalMediaNumber = default(Nullable<bool>);
                if (values[13] != null) m.MediaNumber = (int)Convert.ToInt64(values[13]); else m.MediaNumber = default(Nullable<int>);
                if (values[14] != null) m.ClearBaseIsPick = Convert.ToInt64(values[14]) != 0L; else m.ClearBaseIsPick = default(Nullable<bool>);
                if (values[15] != null) m.IsPick = Convert.ToInt64(values[15]) != 0L; else m.IsPick = default(Nullable<bool>);
                if (values[16] != null) m.ClearBaseContainsExplicitContent = Convert.ToInt64(values[16]) != 0L; else m.ClearBaseContainsExplicitContent = default(Nullable<bool>);
                if (values[17] != null) m.ContainsExplicitContent = Convert.ToInt64(values[17]) != 0L; else m.ContainsExplicitContent = default(Nullable<bool>);
                if (values[18] != null) m.ClearBaseIsLive = Convert.ToInt64(values[18]) != 0L; else m.ClearBaseIsLive = default(Nullable<bool>);
                if (values[19] != null) m.IsLive = Convert.ToInt64(values[19]) != 0L; else m.IsLive = default(Nullable<bool>);
                if (values[20] != null) m.PreferLocalIsLive = Convert.ToInt64(values[20]) != 0L; else m.PreferLocalIsLive = default(Nullable<bool>);
                if (values[21] != null) m.ClearBaseCredits = Convert.ToInt64(values[21]) != 0L; else m.ClearBaseCredits = default(Nullable<bool>);
                if (values[22] != null) m.ClearBaseLyrics = Convert.ToInt64(values[22]) != 0L; else m.ClearBaseLyrics = default(Nullable<bool>);
                if (values[23] != null) m.PreferLocalLyrics = Convert.ToInt64(values[23]) != 0L; else m.PreferLocalLyrics = default(Nullable<bool>);
                if (values[24] != null) m.ClearBaseLRC = Convert.ToInt64(values[24]) != 0L; else m.ClearBaseLRC = default(Nullable<bool>);
                if (values[25] != null) m.PreferLocalLRC = Convert.ToInt64(values[25]) != 0L; else m.PreferLocalLRC = default(Nullable<bool>);
                if (values[26] != null) m.ClearBasePerformanceLocation = Convert.ToInt64(values[26]) != 0L; else m.ClearBasePerformanceLocation = default(Nullable<bool>);
                if (values[27] != null) m.PerformanceLocation = (string)values[27]; else m.PerformanceLocation = (string)null;
                if (values[28] != null) m.PreferLocalPerformanceLocation = Convert.ToInt64(values[28]) != 0L; else m.PreferLocalPerformanceLocation = default(Nullable<bool>);
                if (values[29] != null) m.ClearBasePerformanceStartDate = Convert.ToInt64(values[29]) != 0L; else m.ClearBasePerformanceStartDate = default(Nullable<bool>);
                if (values[30] != null) m.PreferLocalPerformanceStartDate = Convert.ToInt64(values[30]) != 0L; else m.PreferLocalPerformanceStartDate = default(Nullable<bool>);
                if (values[31] != null) m.ClearBasePerformanceEndDate = Convert.ToInt64(values[31]) != 0L; else m.ClearBasePerformanceEndDate = default(Nullable<bool>);
                if (values[32] != null) m.PreferLocalPerformanceEndDate = Convert.ToInt64(values[32]) != 0L; else m.PreferLocalPerformanceEndDate = default(Nullable<bool>);
                if (values[33] != null) m.IsUserHidden = Convert.ToInt64(values[33]) != 0L; else m.IsUserHidden = default(Nullable<bool>);
                if (values[34] != null) m.ZalsabexMemberAlbumId = FromSooidBytes(values[34]); else m.ZalsabexMemberAlbumId = default(Nullable<Sooid>);
                // ImportDate is optional here, unlike in LocalTrack, and follows the
                // all-null-or-all-six rule.
                if (values[35] == null && values[36] == null && values[37] == null && values[38] == null && values[39] == null && values[40] == null) { if (values[35] != null || values[36] != null || values[37] != null || values[38] != null || values[39] != null || values[40] != null) throw Corrupt(recordtype, "ImportDate"); m.ImportDate = (DateTime)null; }
                else { DateTime _lg = m.ImportDate ?? new DateTime();
                if (values[35] == null) throw NullColumn(recordtype, "ImportDate_Year");
                _lg.Year = (int)Convert.ToInt64(values[35]);
                if (values[36] == null) throw NullColumn(recordtype, "ImportDate_Month");
                _lg.Month = (int)Convert.ToInt64(values[36]);
                if (values[37] == null) throw NullColumn(recordtype, "ImportDate_Day");
                _lg.Day = (int)Convert.ToInt64(values[37]);
                if (values[38] == null) throw NullColumn(recordtype, "ImportDate_Hour");
                _lg.Hour = (int)Convert.ToInt64(values[38]);
                if (values[39] == null) throw NullColumn(recordtype, "ImportDate_Minute");
                _lg.Minute = (int)Convert.ToInt64(values[39]);
                if (values[40] == null) throw NullColumn(recordtype, "ImportDate_Second");
                _lg.Second = (int)Convert.ToInt64(values[40]);
                m.ImportDate = _lg; }
                // The performance dates sit directly on the overlay, not inside a PerformanceDates
                // group as in MetadataTrack, and each is optional on its own.
                if (values[41] == null && values[42] == null && values[43] == null && values[44] == null && values[45] == null && values[46] == null) { if (values[41] != null || values[42] != null || values[43] != null || values[44] != null || values[45] != null || values[46] != null) throw Corrupt(recordtype, "PerformanceStartDate"); m.PerformanceStartDate = (DateTime)null; }
                else { DateTime _lj = m.PerformanceStartDate ?? new DateTime();
                if (values[41] == null) throw NullColumn(recordtype, "PerformanceStartDate_Year");
                _lj.Year = (int)Convert.ToInt64(values[41]);
                if (values[42] == null) throw NullColumn(recordtype, "PerformanceStartDate_Month");
                _lj.Month = (int)Convert.ToInt64(values[42]);
                if (values[43] == null) throw NullColumn(recordtype, "PerformanceStartDate_Day");
                _lj.Day = (int)Convert.ToInt64(values[43]);
                if (values[44] == null) throw NullColumn(recordtype, "PerformanceStartDate_Hour");
                _lj.Hour = (int)Convert.ToInt64(values[44]);
                if (values[45] == null) throw NullColumn(recordtype, "PerformanceStartDate_Minute");
                _lj.Minute = (int)Convert.ToInt64(values[45]);
                if (values[46] == null) throw NullColumn(recordtype, "PerformanceStartDate_Second");
                _lj.Second = (int)Convert.ToInt64(values[46]);
                m.PerformanceStartDate = _lj; }
                if (values[47] == null && values[48] == null && values[49] == null && values[50] == null && values[51] == null && values[52] == null) { if (values[47] != null || values[48] != null || values[49] != null || values[50] != null || values[51] != null || values[52] != null) throw Corrupt(recordtype, "PerformanceEndDate"); m.PerformanceEndDate = (DateTime)null; }
                else { DateTime _lk = m.PerformanceEndDate ?? new DateTime();
                if (values[47] == null) throw NullColumn(recordtype, "PerformanceEndDate_Year");
                _lk.Year = (int)Convert.ToInt64(values[47]);
                if (values[48] == null) throw NullColumn(recordtype, "PerformanceEndDate_Month");
                _lk.Month = (int)Convert.ToInt64(values[48]);
                if (values[49] == null) throw NullColumn(recordtype, "PerformanceEndDate_Day");
                _lk.Day = (int)Convert.ToInt64(values[49]);
                if (values[50] == null) throw NullColumn(recordtype, "PerformanceEndDate_Hour");
                _lk.Hour = (int)Convert.ToInt64(values[50]);
                if (values[51] == null) throw NullColumn(recordtype, "PerformanceEndDate_Minute");
                _lk.Minute = (int)Convert.ToInt64(values[51]);
                if (values[52] == null) throw NullColumn(recordtype, "PerformanceEndDate_Second");
                _lk.Second = (int)Convert.ToInt64(values[52]);
                m.PerformanceEndDate = _lk; }
                // Tags are cleared and refilled in row order.
                m.Tags.Clear();
                foreach (object[] _ee in children[0]) {
                    string _e = null;
                    if (_ee[0] == null) throw NullColumn(recordtype, "trackoverlay_tags.value");
                    _e = (string)_ee[0];
                    m.Tags.Add(_e); }
                while (m.AddCredits.Count > children[1].Count) m.AddCredits.RemoveAt(m.AddCredits.Count - 1);
                // Added credits come from children[1] and are trimmed and reused by position, so
                // with 3 on msg and 1 row the first is overwritten and the other two are removed.
                for (int _eg = 0; _eg < children[1].Count; _eg++) {
                    object[] _e = children[1][_eg];
                    // _cc is true for an entry that is new or was a null slot, and only then does
                    // an unknown CreditType name throw UnknownEnumName.
                    bool _cc = (((_eg >= (m.AddCredits.Count)) || ((object)m.AddCredits[_eg] == null)));
                    Credit _t = (_eg < (m.AddCredits.Count))
                        ? ((Credit)m.AddCredits[_eg]) ?? (m.AddCredits[_eg] = new Credit())
                        : new Credit();
                    if (_e[0] == null) throw NullColumn(recordtype, "trackoverlay_addcredits.PerformerId");
                    _t.PerformerId = FromSooidBytes(_e[0]);
                    if (_e[1] == null) throw NullColumn(recordtype, "trackoverlay_addcredits.Role");
                    _t.Role = (string)_e[1];
                    if (_e[2] == null) _t.Type = default(Nullable<CreditType>);
                    else { CreditType _cd; if (Enum.TryParse<CreditType>((string)_e[2], out _cd)) _t.Type = _cd; else if (_cc) throw UnknownEnumName(recordtype, "trackoverlay_addcredits.Type"); }
                    if (_eg >= (m.AddCredits.Count)) m.AddCredits.Add(_t); }
                while (m.RemoveCredits.Count > children[2].Count) m.RemoveCredits.RemoveAt(m.RemoveCredits.Count - 1);
                // Removed credits come from children[2] and follow the same rules as added
                // credits, including the rule that an unknown Type name throws only for a new
                // entry.
                for (int _ei = 0; _ei < children[2].Count; _ei++) {
                    object[] _e = children[2][_ei];
                    bool _ce = (((_ei >= (m.RemoveCredits.Count)) || ((object)m.RemoveCredits[_ei] == null)));
                    Credit _t = (_ei < (m.RemoveCredits.Count))
                        ? ((Credit)m.RemoveCredits[_ei]) ?? (m.RemoveCredits[_ei] = new Credit())
                        : new Credit();
                    if (_e[0] == null) throw NullColumn(recordtype, "trackoverlay_removecredits.PerformerId");
                    _t.PerformerId = FromSooidBytes(_e[0]);
                    if (_e[1] == null) throw NullColumn(recordtype, "trackoverlay_removecredits.Role");
                    _t.Role = (string)_e[1];
                    if (_e[2] == null) _t.Type = default(Nullable<CreditType>);
                    else { CreditType _cf; if (Enum.TryParse<CreditType>((string)_e[2], out _cf)) _t.Type = _cf; else if (_ce) throw UnknownEnumName(recordtype, "trackoverlay_removecredits.Type"); }
                    if (_ei >= (m.RemoveCredits.Count)) m.RemoveCredits.Add(_t); }
                break; }
              // Any other record type has no column layout here and throws
              // ArgumentOutOfRangeException. The exception carries the value that was passed.
              default: throw new ArgumentOutOfRangeException("recordtype", recordtype, "not a promoted record type with columns");
            }
        }
    }
}
