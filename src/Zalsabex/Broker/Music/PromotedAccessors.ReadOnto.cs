/*
 * Copies one stored row onto an existing message of the matching type. The record type picks a
 * fixed column layout: LocalTrack (20), Track (1) or TrackOverlay (40), and any other value is
 * rejected. Each case casts the message, then reads plain columns in order. Next it rebuilds
 * nested objects from groups of columns, each group guarded by a marker column or an all-null
 * test. Last, it steps the child tables through Child(n) in ascending order and checks each
 * table's row count against a stored count column. Every check that fails throws what NullColumn,
 * Corrupt or UnknownEnumName returns, and the caller must supply a RecordCursor whose columns
 * follow the layout for the given record type.
 */
using System;
using Sqlite.Kv;
using Eldelin.Msg.Metadata;
using Messaging;

namespace Zalsabex.Broker.Music
{
    internal static partial class PromotedAccessors
    {
        /// <summary>
        /// Copies one stored row of a promoted record type onto an existing message, in place.
        /// Nested objects and list elements already on the message are reused and overwritten
        /// rather than replaced. Any inconsistency throws before the record is finished, so a
        /// failed call can leave the message partly updated.
        /// </summary>
        public static void ReadOnto(byte recordtype, IMessage msg, RecordCursor c)
        {
            // The record type decides the column layout. The same column index means different
            // fields in each case below.
            switch (recordtype)
            {
                // The LocalTrack layout uses main columns 1 to 146 and child tables 0 to 7. Child
                // tables are read only after every main column.
                case 20: // LocalTrack
                    {
                        // msg must be the concrete type for record type 20. Any other message type
                        // makes this cast throw InvalidCastException before a single field is
                        // written. A null msg passes the cast and then fails on the first
                        // assignment.
                        var r = (MusicDb.LocalTrack)msg;
                        // Columns 1 to 5 are required. A null in any of them throws, naming the
                        // field.
                        if (c.IsNull(1))
                        {
                            // The exception names the message field, not the column index. Because
                            // column 1 is tested first, a row whose every column is null reports
                            // ModificationTime.
                            throw NullColumn(recordtype, "ModificationTime");
                        }

                        // ModificationTime keeps the full 64-bit stored value. The int fields
                        // below are narrowed with a cast instead.
                        r.ModificationTime = c.Int64(1);
                        if (c.IsNull(2))
                        {
                            // Because the null test runs first, FromSooidBytes is only ever given
                            // a non-null blob.
                            throw NullColumn(recordtype, "FileKey");
                        }

                        // Sooid values are stored as blobs and rebuilt through FromSooidBytes,
                        // here and in every nullable Sooid column below.
                        r.FileKey = FromSooidBytes(c.Blob(2));
                        if (c.IsNull(3))
                        {
                            // StorageBackendId is the only required Guid in this layout. Later
                            // Guid columns, such as 34, map null to a null Guid? and are otherwise
                            // bound by the same 16-byte rule.
                            throw NullColumn(recordtype, "StorageBackendId");
                        }

                        // The Guid(byte[]) constructor throws unless the blob is exactly 16 bytes
                        // long.
                        r.StorageBackendId = new Guid(c.Blob(3));
                        if (c.IsNull(4))
                        {
                            throw NullColumn(recordtype, "ClumpingVersion");
                        }

                        // The explicit cast keeps only the low 32 bits unless the build turns on
                        // overflow checking. For example, a stored 4294967297 would read as 1.
                        r.ClumpingVersion = (int)c.Int64(4);
                        if (c.IsNull(5))
                        {
                            throw NullColumn(recordtype, "LengthMs");
                        }

                        // Stored as int milliseconds, LengthMs reaches at most 2147483647, which
                        // is about 24.8 days.
                        r.LengthMs = (int)c.Int64(5);
                        // Flags are stored as integers. Any nonzero value reads as true, and a
                        // null column reads as null rather than false.
                        r.IsDeleted = c.IsNull(6) ? (bool?)null : c.Int64(6) != 0L;
                        // From column 6 onward every main column is optional. Each one is always
                        // assigned, with null writing null, so a reused message never keeps a
                        // stale value for these fields.
                        r.Signature = c.IsNull(7) ? null : c.Blob(7);
                        // Testing IsNull before reading keeps a stored null apart from a stored
                        // zero: a null column gives null, and a stored 0 gives 0.
                        r.Timestamp = c.IsNull(8) ? (long?)null : c.Int64(8);
                        r.InternalCreateTimestamp = c.IsNull(9) ? (long?)null : c.Int64(9);
                        r.CreationTime = c.IsNull(10) ? (long?)null : c.Int64(10);
                        r.FileSize = c.IsNull(11) ? (long?)null : c.Int64(11);
                        // Text columns follow the same rule. Null clears the field, and anything
                        // else is taken as Text returns it.
                        r.AlbumMainPerformer = c.IsNull(12) ? null : c.Text(12);
                        r.TrackMainPerformer = c.IsNull(13) ? null : c.Text(13);
                        r.AlbumTitle = c.IsNull(14) ? null : c.Text(14);
                        r.Title = c.IsNull(15) ? null : c.Text(15);
                        r.UserVisiblePath = c.IsNull(16) ? null : c.Text(16);
                        r.ClumpingPath = c.IsNull(17) ? null : c.Text(17);
                        // Nullable int columns are narrowed with the same cast as ClumpingVersion.
                        // Only non-null columns reach the cast.
                        r.MediaNumber = c.IsNull(18) ? (int?)null : (int)c.Int64(18);
                        r.TrackNumber = c.IsNull(19) ? (int?)null : (int)c.Int64(19);
                        r.MediaNumberFromFilename = c.IsNull(20) ? (int?)null : (int)c.Int64(20);
                        r.TrackNumberFromFilename = c.IsNull(21) ? (int?)null : (int)c.Int64(21);
                        r.IsPodcast = c.IsNull(22) ? (bool?)null : c.Int64(22) != 0L;
                        r.IsRadioBan = c.IsNull(23) ? (bool?)null : c.Int64(23) != 0L;
                        r.IsAudioBook = c.IsNull(24) ? (bool?)null : c.Int64(24) != 0L;
                        r.EffectiveComputeVersion = c.IsNull(25) ? (int?)null : (int)c.Int64(25);
                        r.EffectiveComputeHash = c.IsNull(26) ? null : c.Blob(26);
                        // The same null-first pattern guards each nullable Sooid, so
                        // FromSooidBytes never receives a null column.
                        r.ComputedPerformanceId = c.IsNull(27) ? (Sooid?)null : FromSooidBytes(c.Blob(27));
                        r.MungedPartName = c.IsNull(28) ? null : c.Text(28);
                        r.MungedSectionName = c.IsNull(29) ? null : c.Text(29);
                        r.DuplicateOf = c.IsNull(30) ? (Sooid?)null : FromSooidBytes(c.Blob(30));
                        r.TagExtractVersion = c.IsNull(31) ? (int?)null : (int)c.Int64(31);
                        r.MetadataTrackId = c.IsNull(32) ? (Sooid?)null : FromSooidBytes(c.Blob(32));
                        // The lookup status is stored as its enum name, not its number.
                        if (c.IsNull(33))
                        {
                            // A null status column clears the field, the same as the plain
                            // nullable columns.
                            r.MetadataLookupStatus = null;
                        }
                        else if (Enum.TryParse<MusicDb.MetadataLookupStatus>(c.Text(33), out MusicDb.MetadataLookupStatus lookupStatus))
                        {
                            // This runs only when TryParse succeeds. This overload matches names
                            // case-sensitively and also accepts a numeric string, so "7" parses to
                            // the value 7 whether or not 7 is a defined member. When parsing
                            // fails, nothing is assigned and the status already on the message
                            // stays.
                            r.MetadataLookupStatus = lookupStatus;
                        }

                        // Like column 3, a non-null blob here must be exactly 16 bytes, or the
                        // Guid constructor throws.
                        r.MetadataLookupClumpId = c.IsNull(34) ? (Guid?)null : new Guid(c.Blob(34));
                        r.MetadataLookupStatusTimestamp = c.IsNull(35) ? (long?)null : c.Int64(35);
                        r.MetadataUpdateTimestamp = c.IsNull(36) ? (long?)null : c.Int64(36);
                        r.MetadataLookupAttemptCount = c.IsNull(37) ? (int?)null : (int)c.Int64(37);
                        r.IsCorrupt = c.IsNull(38) ? (bool?)null : c.Int64(38) != 0L;
                        r.AlbumServiceId = c.IsNull(39) ? (Sooid?)null : FromSooidBytes(c.Blob(39));
                        r.ServiceId = c.IsNull(40) ? (Sooid?)null : FromSooidBytes(c.Blob(40));
                        r.AlbumMainPerformerServiceId = c.IsNull(41) ? (Sooid?)null : FromSooidBytes(c.Blob(41));
                        r.AnalysisVersion = c.IsNull(42) ? (int?)null : (int)c.Int64(42);
                        r.NoiseStartMs = c.IsNull(43) ? (int?)null : (int)c.Int64(43);
                        r.NoiseEndMs = c.IsNull(44) ? (int?)null : (int)c.Int64(44);
                        // Gain and Peak stay nullable doubles, so a null column becomes null here.
                        // R128Data below maps null to NaN instead.
                        r.Gain = c.IsNull(45) ? (double?)null : c.Double(45);
                        r.Peak = c.IsNull(46) ? (double?)null : c.Double(46);
                        r.IsDts = c.IsNull(47) ? (bool?)null : c.Int64(47) != 0L;
                        r.MQASampleRate = c.IsNull(48) ? (int?)null : (int)c.Int64(48);
                        r.AnalysisUsedAnalysisService = c.IsNull(49) ? (bool?)null : c.Int64(49) != 0L;
                        r.StreamAnalysisFrameCount = c.IsNull(50) ? (long?)null : c.Int64(50);
                        // The file format follows the same rule: null clears it, and an
                        // unrecognised name leaves the previous value in place.
                        if (c.IsNull(51))
                        {
                            r.Format = null;
                        }
                        else if (Enum.TryParse<MusicDb.FileFormat>(c.Text(51), out MusicDb.FileFormat fileFormat))
                        {
                            // The format is parsed the same way as the lookup status, including
                            // case-sensitive names and accepted numeric strings.
                            r.Format = fileFormat;
                        }

                        // Audio format numbers from column 52 onward are optional nullable ints,
                        // each narrowed from the stored 64-bit value.
                        r.SampleRate = c.IsNull(52) ? (int?)null : (int)c.Int64(52);
                        r.BitsPerSample = c.IsNull(53) ? (int?)null : (int)c.Int64(53);
                        r.Channels = c.IsNull(54) ? (int?)null : (int)c.Int64(54);
                        r.ChannelLayout = c.IsNull(55) ? null : c.Text(55);
                        r.FrameCount = c.IsNull(56) ? (long?)null : c.Int64(56);
                        r.BitRate = c.IsNull(57) ? (int?)null : (int)c.Int64(57);
                        // Hash, version and the three settings sequence numbers, columns 58 to 62,
                        // are copied as stored with no cross-checks.
                        r.OrganizedStorageHash = c.IsNull(58) ? null : c.Blob(58);
                        r.OrganizedStorageVersion = c.IsNull(59) ? (int?)null : (int)c.Int64(59);
                        r.TrackSettingsSeq = c.IsNull(60) ? (int?)null : (int)c.Int64(60);
                        r.ClumpingSettingsSeq = c.IsNull(61) ? (int?)null : (int)c.Int64(61);
                        r.ComputeSettingsSeq = c.IsNull(62) ? (int?)null : (int)c.Int64(62);
                        // Waveform is the last plain column of this layout. Everything after it
                        // belongs to a guarded nested group or to a count column.
                        r.Waveform = c.IsNull(63) ? null : c.Blob(63);
                        // Column 65 is the presence marker for LocalMetadata. When it is null,
                        // every LocalMetadata column from 66 to 110 must also be null, or the row
                        // counts as corrupt.
                        if (c.IsNull(65))
                        {
                            if (!c.IsNull(66) || !c.IsNull(67) || !c.IsNull(68) || !c.IsNull(69) || !c.IsNull(70) || !c.IsNull(71) || !c.IsNull(72) || !c.IsNull(73) || !c.IsNull(74) || !c.IsNull(75) || !c.IsNull(76) || !c.IsNull(77) || !c.IsNull(78) || !c.IsNull(79) || !c.IsNull(80) || !c.IsNull(81) || !c.IsNull(82) || !c.IsNull(83) || !c.IsNull(84) || !c.IsNull(85) || !c.IsNull(86) || !c.IsNull(87) || !c.IsNull(88) || !c.IsNull(89) || !c.IsNull(90) || !c.IsNull(91) || !c.IsNull(92) || !c.IsNull(93) || !c.IsNull(94) || !c.IsNull(95) || !c.IsNull(96) || !c.IsNull(97) || !c.IsNull(98) || !c.IsNull(99) || !c.IsNull(100) || !c.IsNull(101) || !c.IsNull(102) || !c.IsNull(103) || !c.IsNull(104) || !c.IsNull(105) || !c.IsNull(106) || !c.IsNull(107) || !c.IsNull(108) || !c.IsNull(109) || !c.IsNull(110))
                            {
                                // Corrupt reports the whole group, not the column, so the
                                // exception does not say which of the 45 columns from 66 to 110
                                // held a value.
                                throw Corrupt(recordtype, "LocalMetadata");
                            }

                            // Clearing LocalMetadata also drops its Credits and UserTags lists.
                            // The child-table steps further down test r.LocalMetadata, so they
                            // depend on this assignment having run first.
                            r.LocalMetadata = null;
                        }
                        else
                        {
                        // An existing LocalMetadata object is reused, so fields not set below keep
                        // their earlier values.
                        MusicDb.LocalTrackMetadata row = r.LocalMetadata ?? new MusicDb.LocalTrackMetadata();
                        // Columns 66 to 80 are optional fields of LocalMetadata. Each is
                        // overwritten on a reused object, and null clears it.
                        row.Title = c.IsNull(66) ? null : c.Text(66);
                        row.IsTitleReal = c.IsNull(67) ? (bool?)null : c.Int64(67) != 0L;
                        row.MediaNumber = c.IsNull(68) ? (int?)null : (int)c.Int64(68);
                        row.TrackNumber = c.IsNull(69) ? (int?)null : (int)c.Int64(69);
                        row.MQASampleRate = c.IsNull(70) ? (int?)null : (int)c.Int64(70);
                        row.WorkTag = c.IsNull(71) ? null : c.Text(71);
                        row.PartTag = c.IsNull(72) ? null : c.Text(72);
                        row.SectionTag = c.IsNull(73) ? null : c.Text(73);
                        row.WorkIdTag = c.IsNull(74) ? null : c.Text(74);
                        row.PerformanceLocation = c.IsNull(75) ? null : c.Text(75);
                        row.IsLive = c.IsNull(76) ? (bool?)null : c.Int64(76) != 0L;
                        row.AlbumTitleTag = c.IsNull(77) ? null : c.Text(77);
                        row.DiscSubtitleTag = c.IsNull(78) ? null : c.Text(78);
                        row.Lyrics = c.IsNull(79) ? null : c.Text(79);
                        // LRC is the last plain LocalMetadata column. Columns 81 to 110 form four
                        // six-part dates and one replay gain group.
                        row.LRC = c.IsNull(80) ? null : c.Text(80);
                        // Each nested date spans six columns, from year to second. If all six are
                        // null, the date is absent.
                        if (c.IsNull(81) && c.IsNull(82) && c.IsNull(83) && c.IsNull(84) && c.IsNull(85) && c.IsNull(86))
                        {
                            if (!c.IsNull(81) || !c.IsNull(82) || !c.IsNull(83) || !c.IsNull(84) || !c.IsNull(85) || !c.IsNull(86))
                            {
                                throw Corrupt(recordtype, "LocalMetadata_ImportDateTag");
                            }

                            // An absent date clears ImportDateTag even when the LocalMetadata
                            // object is reused.
                            row.ImportDateTag = null;
                        }
                        else
                        {
                        // If any one of the six date columns is set, all six are required. A
                        // partly filled date throws NullColumn for the first missing part; for
                        // example, year and month set with the day null throws on Day.
                        Eldelin.Msg.Common.DateTime sub = row.ImportDateTag ?? new Eldelin.Msg.Common.DateTime();
                        // A reused date object is written part by part. If a later part throws,
                        // the parts before it are already changed on the attached object. A new
                        // object is attached only at the end, so a failure leaves it unattached.
                        if (c.IsNull(81))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Year");
                        }

                        // No range check is applied to any date part. Each value is taken as
                        // stored and narrowed to int.
                        sub.Year = (int)c.Int64(81);
                        if (c.IsNull(82))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Month");
                        }

                        sub.Month = (int)c.Int64(82);
                        if (c.IsNull(83))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Day");
                        }

                        sub.Day = (int)c.Int64(83);
                        if (c.IsNull(84))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Hour");
                        }

                        sub.Hour = (int)c.Int64(84);
                        if (c.IsNull(85))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Minute");
                        }

                        sub.Minute = (int)c.Int64(85);
                        if (c.IsNull(86))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ImportDateTag_Second");
                        }

                        sub.Second = (int)c.Int64(86);
                        // Reassigning also covers the reused case, where the same object was
                        // already attached.
                        row.ImportDateTag = sub;
                        }

                        // Column 87 is the presence marker for ReplayGainData. Its own value is
                        // not copied, and columns 88 to 92 must be null when it is null.
                        if (c.IsNull(87))
                        {
                            if (!c.IsNull(88) || !c.IsNull(89) || !c.IsNull(90) || !c.IsNull(91) || !c.IsNull(92))
                            {
                                // There are five value columns, 88 to 92. For example, a
                                // TrackGainDb value with marker 87 null throws here.
                                throw Corrupt(recordtype, "LocalMetadata_ReplayGainData");
                            }

                            // Clearing happens only on the reused LocalMetadata object. A new
                            // object has no earlier value to drop.
                            row.ReplayGainData = null;
                        }
                        else
                        {
                        // Every replay gain field is optional once the marker is set. A null
                        // column becomes a null field.
                        MusicDb.ReplayGainData rub = row.ReplayGainData ?? new MusicDb.ReplayGainData();
                        // A missing replay gain value becomes null, not NaN, because these fields
                        // are nullable doubles.
                        rub.TrackGainDb = c.IsNull(88) ? (double?)null : c.Double(88);
                        rub.TrackPeakLinear = c.IsNull(89) ? (double?)null : c.Double(89);
                        rub.AlbumGainDb = c.IsNull(90) ? (double?)null : c.Double(90);
                        rub.AlbumPeakLinear = c.IsNull(91) ? (double?)null : c.Double(91);
                        rub.ReferenceLoudnessLUFS = c.IsNull(92) ? (double?)null : c.Double(92);
                        // The replay gain object is attached after all five values are set,
                        // whether it was reused or newly created.
                        row.ReplayGainData = rub;
                        }

                        // Columns 93 to 98 hold year, month, day, hour, minute and second in that
                        // order, as the NullColumn names below show.
                        if (c.IsNull(93) && c.IsNull(94) && c.IsNull(95) && c.IsNull(96) && c.IsNull(97) && c.IsNull(98))
                        {
                            // The performance start date follows the same all-or-nothing
                            // six-column rule.
                            if (!c.IsNull(93) || !c.IsNull(94) || !c.IsNull(95) || !c.IsNull(96) || !c.IsNull(97) || !c.IsNull(98))
                            {
                                throw Corrupt(recordtype, "LocalMetadata_PerformanceStartDate");
                            }

                            // An absent start date clears any previous value on a reused
                            // LocalMetadata.
                            row.PerformanceStartDate = null;
                        }
                        else
                        {
                        // The same reuse applies: an existing PerformanceStartDate is overwritten
                        // in place.
                        Eldelin.Msg.Common.DateTime sub = row.PerformanceStartDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(93))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Year");
                        }

                        sub.Year = (int)c.Int64(93);
                        if (c.IsNull(94))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Month");
                        }

                        sub.Month = (int)c.Int64(94);
                        if (c.IsNull(95))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Day");
                        }

                        sub.Day = (int)c.Int64(95);
                        if (c.IsNull(96))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Hour");
                        }

                        sub.Hour = (int)c.Int64(96);
                        if (c.IsNull(97))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Minute");
                        }

                        sub.Minute = (int)c.Int64(97);
                        if (c.IsNull(98))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceStartDate_Second");
                        }

                        sub.Second = (int)c.Int64(98);
                        row.PerformanceStartDate = sub;
                        }

                        // The performance end date uses columns 99 to 104, laid out in the same
                        // six-part order as the start date.
                        if (c.IsNull(99) && c.IsNull(100) && c.IsNull(101) && c.IsNull(102) && c.IsNull(103) && c.IsNull(104))
                        {
                            // The performance end date follows the same all-or-nothing six-column
                            // rule.
                            if (!c.IsNull(99) || !c.IsNull(100) || !c.IsNull(101) || !c.IsNull(102) || !c.IsNull(103) || !c.IsNull(104))
                            {
                                throw Corrupt(recordtype, "LocalMetadata_PerformanceEndDate");
                            }

                            row.PerformanceEndDate = null;
                        }
                        else
                        {
                        // An existing end date is reused, and a missing part at 99 to 104 throws
                        // with the end-date field name.
                        Eldelin.Msg.Common.DateTime sub = row.PerformanceEndDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(99))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Year");
                        }

                        sub.Year = (int)c.Int64(99);
                        if (c.IsNull(100))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Month");
                        }

                        sub.Month = (int)c.Int64(100);
                        if (c.IsNull(101))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Day");
                        }

                        sub.Day = (int)c.Int64(101);
                        if (c.IsNull(102))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Hour");
                        }

                        sub.Hour = (int)c.Int64(102);
                        if (c.IsNull(103))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Minute");
                        }

                        sub.Minute = (int)c.Int64(103);
                        if (c.IsNull(104))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_PerformanceEndDate_Second");
                        }

                        sub.Second = (int)c.Int64(104);
                        row.PerformanceEndDate = sub;
                        }

                        // The release date tag uses columns 105 to 110, which are the last
                        // LocalMetadata columns.
                        if (c.IsNull(105) && c.IsNull(106) && c.IsNull(107) && c.IsNull(108) && c.IsNull(109) && c.IsNull(110))
                        {
                            // The release date tag follows the same all-or-nothing six-column
                            // rule.
                            if (!c.IsNull(105) || !c.IsNull(106) || !c.IsNull(107) || !c.IsNull(108) || !c.IsNull(109) || !c.IsNull(110))
                            {
                                throw Corrupt(recordtype, "LocalMetadata_ReleaseDateTag");
                            }

                            row.ReleaseDateTag = null;
                        }
                        else
                        {
                        // A reused release date keeps any parts written before a NullColumn throw.
                        Eldelin.Msg.Common.DateTime sub = row.ReleaseDateTag ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(105))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Year");
                        }

                        sub.Year = (int)c.Int64(105);
                        if (c.IsNull(106))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Month");
                        }

                        sub.Month = (int)c.Int64(106);
                        if (c.IsNull(107))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Day");
                        }

                        sub.Day = (int)c.Int64(107);
                        if (c.IsNull(108))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Hour");
                        }

                        sub.Hour = (int)c.Int64(108);
                        if (c.IsNull(109))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Minute");
                        }

                        sub.Minute = (int)c.Int64(109);
                        if (c.IsNull(110))
                        {
                            throw NullColumn(recordtype, "LocalMetadata_ReleaseDateTag_Second");
                        }

                        sub.Second = (int)c.Int64(110);
                        row.ReleaseDateTag = sub;
                        }

                        // LocalMetadata is attached only after all of its nested dates have been
                        // checked.
                        r.LocalMetadata = row;
                        }

                        // The top-level Date uses columns 111 to 116 and is optional. Either all
                        // six are null or all six are set.
                        if (c.IsNull(111) && c.IsNull(112) && c.IsNull(113) && c.IsNull(114) && c.IsNull(115) && c.IsNull(116))
                        {
                            if (!c.IsNull(111) || !c.IsNull(112) || !c.IsNull(113) || !c.IsNull(114) || !c.IsNull(115) || !c.IsNull(116))
                            {
                                throw Corrupt(recordtype, "Date");
                            }

                            // The top-level Date belongs to the LocalTrack itself, so this block
                            // runs whether or not LocalMetadata exists.
                            r.Date = null;
                        }
                        else
                        {
                        // An existing Date is reused. If the year through minute are present and
                        // the second is null, those five parts are already written to r.Date when
                        // Date_Second throws.
                        Eldelin.Msg.Common.DateTime row = r.Date ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(111))
                        {
                            throw NullColumn(recordtype, "Date_Year");
                        }

                        row.Year = (int)c.Int64(111);
                        if (c.IsNull(112))
                        {
                            throw NullColumn(recordtype, "Date_Month");
                        }

                        row.Month = (int)c.Int64(112);
                        if (c.IsNull(113))
                        {
                            throw NullColumn(recordtype, "Date_Day");
                        }

                        row.Day = (int)c.Int64(113);
                        if (c.IsNull(114))
                        {
                            throw NullColumn(recordtype, "Date_Hour");
                        }

                        row.Hour = (int)c.Int64(114);
                        if (c.IsNull(115))
                        {
                            throw NullColumn(recordtype, "Date_Minute");
                        }

                        row.Minute = (int)c.Int64(115);
                        if (c.IsNull(116))
                        {
                            throw NullColumn(recordtype, "Date_Second");
                        }

                        row.Second = (int)c.Int64(116);
                        r.Date = row;
                        }

                        // AllowStreaming in column 117 is both the presence marker for
                        // TidalTrackCopyright and a required value. When it is null, the streaming
                        // date columns 118 to 129 must be null as well.
                        if (c.IsNull(117))
                        {
                            if (!c.IsNull(117) || !c.IsNull(118) || !c.IsNull(119) || !c.IsNull(120) || !c.IsNull(121) || !c.IsNull(122) || !c.IsNull(123) || !c.IsNull(124) || !c.IsNull(125) || !c.IsNull(126) || !c.IsNull(127) || !c.IsNull(128) || !c.IsNull(129))
                            {
                                throw Corrupt(recordtype, "TidalTrackCopyright");
                            }

                            // Clearing TidalTrackCopyright also drops both of its streaming dates.
                            r.TidalTrackCopyright = null;
                        }
                        else
                        {
                        TidalTrackCopyright row = r.TidalTrackCopyright ?? new TidalTrackCopyright();
                        if (c.IsNull(117))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_AllowStreaming");
                        }

                        // On this path column 117 is non-null, so AllowStreaming is a plain bool,
                        // and any nonzero value reads as true.
                        row.AllowStreaming = c.Int64(117) != 0L;
                        // StreamingStartDate uses columns 118 to 123 under the all-or-nothing
                        // rule.
                        if (c.IsNull(118) && c.IsNull(119) && c.IsNull(120) && c.IsNull(121) && c.IsNull(122) && c.IsNull(123))
                        {
                            if (!c.IsNull(118) || !c.IsNull(119) || !c.IsNull(120) || !c.IsNull(121) || !c.IsNull(122) || !c.IsNull(123))
                            {
                                throw Corrupt(recordtype, "TidalTrackCopyright_StreamingStartDate");
                            }

                            row.StreamingStartDate = null;
                        }
                        else
                        {
                        Eldelin.Msg.Common.DateTime sub = row.StreamingStartDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(118))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Year");
                        }

                        sub.Year = (int)c.Int64(118);
                        if (c.IsNull(119))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Month");
                        }

                        sub.Month = (int)c.Int64(119);
                        if (c.IsNull(120))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Day");
                        }

                        sub.Day = (int)c.Int64(120);
                        if (c.IsNull(121))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Hour");
                        }

                        sub.Hour = (int)c.Int64(121);
                        if (c.IsNull(122))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Minute");
                        }

                        sub.Minute = (int)c.Int64(122);
                        if (c.IsNull(123))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingStartDate_Second");
                        }

                        sub.Second = (int)c.Int64(123);
                        row.StreamingStartDate = sub;
                        }

                        if (c.IsNull(124) && c.IsNull(125) && c.IsNull(126) && c.IsNull(127) && c.IsNull(128) && c.IsNull(129))
                        {
                            if (!c.IsNull(124) || !c.IsNull(125) || !c.IsNull(126) || !c.IsNull(127) || !c.IsNull(128) || !c.IsNull(129))
                            {
                                throw Corrupt(recordtype, "TidalTrackCopyright_StreamingEndDate");
                            }

                            row.StreamingEndDate = null;
                        }
                        else
                        {
                        Eldelin.Msg.Common.DateTime sub = row.StreamingEndDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(124))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Year");
                        }

                        sub.Year = (int)c.Int64(124);
                        if (c.IsNull(125))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Month");
                        }

                        sub.Month = (int)c.Int64(125);
                        if (c.IsNull(126))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Day");
                        }

                        sub.Day = (int)c.Int64(126);
                        if (c.IsNull(127))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Hour");
                        }

                        sub.Hour = (int)c.Int64(127);
                        if (c.IsNull(128))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Minute");
                        }

                        sub.Minute = (int)c.Int64(128);
                        if (c.IsNull(129))
                        {
                            throw NullColumn(recordtype, "TidalTrackCopyright_StreamingEndDate_Second");
                        }

                        sub.Second = (int)c.Int64(129);
                        row.StreamingEndDate = sub;
                        }

                        r.TidalTrackCopyright = row;
                        }

                        // Unlike the other dates, ImportDate is required. All six columns null is
                        // rejected as Corrupt, while a partly filled date throws NullColumn.
                        if (c.IsNull(130) && c.IsNull(131) && c.IsNull(132) && c.IsNull(133) && c.IsNull(134) && c.IsNull(135))
                        {
                            throw Corrupt(recordtype, "ImportDate");
                        }

                        // ImportDate has no null path. After a successful read it is always set,
                        // using the existing object when there is one.
                        Eldelin.Msg.Common.DateTime tmp = r.ImportDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(130))
                        {
                            throw NullColumn(recordtype, "ImportDate_Year");
                        }

                        tmp.Year = (int)c.Int64(130);
                        if (c.IsNull(131))
                        {
                            throw NullColumn(recordtype, "ImportDate_Month");
                        }

                        tmp.Month = (int)c.Int64(131);
                        if (c.IsNull(132))
                        {
                            throw NullColumn(recordtype, "ImportDate_Day");
                        }

                        tmp.Day = (int)c.Int64(132);
                        if (c.IsNull(133))
                        {
                            throw NullColumn(recordtype, "ImportDate_Hour");
                        }

                        tmp.Hour = (int)c.Int64(133);
                        if (c.IsNull(134))
                        {
                            throw NullColumn(recordtype, "ImportDate_Minute");
                        }

                        tmp.Minute = (int)c.Int64(134);
                        if (c.IsNull(135))
                        {
                            throw NullColumn(recordtype, "ImportDate_Second");
                        }

                        tmp.Second = (int)c.Int64(135);
                        // The assignment matters only when a new object was created. A reused one
                        // is already attached.
                        r.ImportDate = tmp;
                        // Column 136 is the presence marker for R128Data. Loudness columns without
                        // the marker are corrupt.
                        if (c.IsNull(136))
                        {
                            if (!c.IsNull(137) || !c.IsNull(138))
                            {
                                throw Corrupt(recordtype, "R128Data");
                            }

                            // Clearing R128Data also drops its TruePeak and SamplePeak lists.
                            // Child tables 6 and 7 must then be empty.
                            r.R128Data = null;
                        }
                        else
                        {
                        // The reused R128Data keeps its TruePeak and SamplePeak lists until the
                        // child-table steps clear them.
                        MusicDb.R128Data row = r.R128Data ?? new MusicDb.R128Data();
                        // Null loudness values become NaN, not null, because these fields are
                        // plain doubles.
                        row.Loudness = c.IsNull(137) ? double.NaN : c.Double(137);
                        row.LoudnessRange = c.IsNull(138) ? double.NaN : c.Double(138);
                        // R128Data is attached before the child tables are read, so the TruePeak
                        // and SamplePeak steps below see the current object.
                        r.R128Data = row;
                        }

                        // Child tables are read in a fixed order through Child(0) to Child(7), and
                        // that order must match how the cursor was built. Each child table has a
                        // stored count column, 139 to 146, that must be non-null and equal the
                        // number of rows actually read. For example, 3 child rows with a stored
                        // count of 2 throws ImageIds_count.
                        ChildReader childRow = c.Child(0);
                        // n0 counts the rows actually stepped. It is compared with column 139 only
                        // after the loop, so a mismatch throws after ImageIds has already been
                        // rebuilt.
                        int n0 = 0;
                        // Scalar lists are cleared and rebuilt in full. Object lists such as
                        // SyncData are instead updated element by element.
                        r.ImageIds.Clear();
                        // Step is called until it returns false. Each row it yields carries one
                        // list value in column 0.
                        while (childRow.Step())
                        {
                            long own = 0;
                            if (childRow.IsNull(0))
                            {
                                throw NullColumn(recordtype, "localtrack_imageids.value");
                            }

                            own = childRow.Int64(0);
                            // Rows are appended in the order the child reader yields them, so list
                            // order follows the stored order.
                            r.ImageIds.Add(own);
                            n0++;
                        }

                        // A null count column and a count mismatch both throw ImageIds_count. For
                        // example, 0 rows with a stored count of 0 passes, but 0 rows with a null
                        // count fails.
                        if (c.IsNull(139) || n0 != c.Int64(139))
                        {
                            throw Corrupt(recordtype, "ImageIds_count");
                        }

                        // TrackPerformers comes from child table 1 and is checked against count
                        // column 140.
                        ChildReader childRow2 = c.Child(1);
                        int n1 = 0;
                        r.TrackPerformers.Clear();
                        while (childRow2.Step())
                        {
                            string own2 = null;
                            if (childRow2.IsNull(0))
                            {
                                throw NullColumn(recordtype, "localtrack_trackperformers.value");
                            }

                            own2 = childRow2.Text(0);
                            // A null value throws NullColumn above. Empty-string values are kept
                            // as entries.
                            r.TrackPerformers.Add(own2);
                            n1++;
                        }

                        if (c.IsNull(140) || n1 != c.Int64(140))
                        {
                            throw Corrupt(recordtype, "TrackPerformers_count");
                        }

                        // TrackComposers comes from child table 2 and is checked against count
                        // column 141.
                        ChildReader childRow3 = c.Child(2);
                        int n2 = 0;
                        r.TrackComposers.Clear();
                        while (childRow3.Step())
                        {
                            string own3 = null;
                            if (childRow3.IsNull(0))
                            {
                                throw NullColumn(recordtype, "localtrack_trackcomposers.value");
                            }

                            own3 = childRow3.Text(0);
                            r.TrackComposers.Add(own3);
                            n2++;
                        }

                        if (c.IsNull(141) || n2 != c.Int64(141))
                        {
                            throw Corrupt(recordtype, "TrackComposers_count");
                        }

                        // SyncData comes from child table 3 and is not cleared first. For example,
                        // with 5 existing elements and 3 rows, the first 3 are overwritten in
                        // place and trimming below removes the last 2.
                        ChildReader childRow4 = c.Child(3);
                        int n3 = 0;
                        while (childRow4.Step())
                        {
                            // Existing SyncData elements are reused by position, and a null slot
                            // is filled with a new element. Rows beyond the current length are
                            // appended.
                            MusicDb.TrackSyncData row = n3 < r.SyncData.Count ? (r.SyncData[n3] ?? (r.SyncData[n3] = new MusicDb.TrackSyncData())) : new MusicDb.TrackSyncData();
                            if (childRow4.IsNull(0))
                            {
                                throw NullColumn(recordtype, "localtrack_syncdata.BrokerId");
                            }

                            // BrokerId must be a 16-byte blob, or the Guid constructor throws
                            // partway through the list.
                            row.BrokerId = new Guid(childRow4.Blob(0));
                            if (childRow4.IsNull(1))
                            {
                                throw NullColumn(recordtype, "localtrack_syncdata.item_TrackId");
                            }

                            // TrackId and Timestamp are required 64-bit values, copied without
                            // narrowing.
                            row.TrackId = childRow4.Int64(1);
                            if (childRow4.IsNull(2))
                            {
                                throw NullColumn(recordtype, "localtrack_syncdata.Timestamp");
                            }

                            row.Timestamp = childRow4.Int64(2);
                            if (n3 >= r.SyncData.Count)
                            {
                                // Only a new element is appended. A reused element is already in
                                // the list, and adding it again would duplicate it.
                                r.SyncData.Add(row);
                            }

                            n3++;
                        }

                        // The stored count for SyncData is in column 142.
                        if (c.IsNull(142) || n3 != c.Int64(142))
                        {
                            throw Corrupt(recordtype, "SyncData_count");
                        }

                        // Elements left over from a longer previous list are trimmed from the end,
                        // so the list ends with exactly n3 items.
                        while (r.SyncData.Count > n3)
                        {
                            r.SyncData.RemoveAt(r.SyncData.Count - 1);
                        }

                        // Credit rows are loaded only when LocalMetadata is present. Otherwise the
                        // child table must still be stepped, its count must be zero, and any rows
                        // make the record corrupt.
                        if (r.LocalMetadata != null)
                        {
                            // r.LocalMetadata here is the value set by the column 65 block, so a
                            // null marker always leads to the empty-table branch. Credits come
                            // from child table 4 with count column 143.
                            ChildReader childRow5 = c.Child(4);
                            int n4 = 0;
                            while (childRow5.Step())
                            {
                                // Strict mode applies only to a newly created or formerly null
                                // element. There an unknown credit type throws, while a reused
                                // element keeps its old Type.
                                bool strict = n4 >= r.LocalMetadata.Credits.Count || r.LocalMetadata.Credits[n4] == null;
                                // A null slot is replaced in the list before any column is read,
                                // so even if a later column throws, that slot already holds a new
                                // Credit.
                                Credit row = n4 < r.LocalMetadata.Credits.Count ? (r.LocalMetadata.Credits[n4] ?? (r.LocalMetadata.Credits[n4] = new Credit())) : new Credit();
                                if (childRow5.IsNull(0))
                                {
                                    throw NullColumn(recordtype, "localtrack_localmetadata_credits.PerformerId");
                                }

                                // PerformerId and Role are both required for every credit row.
                                row.PerformerId = FromSooidBytes(childRow5.Blob(0));
                                if (childRow5.IsNull(1))
                                {
                                    throw NullColumn(recordtype, "localtrack_localmetadata_credits.Role");
                                }

                                row.Role = childRow5.Text(1);
                                if (childRow5.IsNull(2))
                                {
                                    // A null Type clears the field even on a reused element. Only
                                    // an unparseable name keeps the old value.
                                    row.Type = null;
                                }
                                else
                                {
                                    CreditType value;
                                    if (Enum.TryParse<CreditType>(childRow5.Text(2), out value))
                                    {
                                        row.Type = value;
                                    }
                                    else if (strict)
                                    {
                                        // For example, with 2 existing credits, an unknown name on
                                        // the third row has strict set to true and throws. The
                                        // same name on the first row leaves its Type unchanged.
                                        throw UnknownEnumName(recordtype, "localtrack_localmetadata_credits.Type");
                                    }
                                }

                                if (n4 >= r.LocalMetadata.Credits.Count)
                                {
                                    // As with SyncData, only newly created credits are appended.
                                    r.LocalMetadata.Credits.Add(row);
                                }

                                n4++;
                            }

                            if (c.IsNull(143) || n4 != c.Int64(143))
                            {
                                throw Corrupt(recordtype, "LocalMetadata_Credits_count");
                            }

                            // Trimming runs only after the count check passes. A failed count
                            // leaves any extra old credits in place.
                            while (r.LocalMetadata.Credits.Count > n4)
                            {
                                r.LocalMetadata.Credits.RemoveAt(r.LocalMetadata.Credits.Count - 1);
                            }
                        }
                        else
                        {
                            // With no LocalMetadata the credit rows have no owner. The stored
                            // count must still match, and both it and the row count must be zero.
                            ChildReader childRow6 = c.Child(4);
                            int n5 = 0;
                            while (childRow6.Step())
                            {
                                // Rows are only counted here, and no column is read.
                                n5++;
                            }

                            if (c.IsNull(143) || n5 != c.Int64(143))
                            {
                                throw Corrupt(recordtype, "LocalMetadata_Credits_count");
                            }

                            // Because the count check runs first, a stored count of 2 with 2 rows
                            // passes it and then throws here. A count of 0 with 1 row throws the
                            // count error instead.
                            if (n5 != 0)
                            {
                                throw Corrupt(recordtype, "localtrack_localmetadata_credits");
                            }
                        }

                        // UserTags follow the same ownership rule as Credits. They are rebuilt
                        // only under an existing LocalMetadata, and the table must be empty
                        // otherwise.
                        if (r.LocalMetadata != null)
                        {
                            // UserTags comes from child table 5 with count column 144, and is
                            // cleared and fully rebuilt.
                            ChildReader childRow7 = c.Child(5);
                            int n6 = 0;
                            r.LocalMetadata.UserTags.Clear();
                            while (childRow7.Step())
                            {
                                string own4 = null;
                                if (childRow7.IsNull(0))
                                {
                                    throw NullColumn(recordtype, "localtrack_localmetadata_usertags.value");
                                }

                                own4 = childRow7.Text(0);
                                // Tags are appended in stored order, and a null value throws
                                // instead of being skipped.
                                r.LocalMetadata.UserTags.Add(own4);
                                n6++;
                            }

                            // The stored count must equal the number of tags just added.
                            if (c.IsNull(144) || n6 != c.Int64(144))
                            {
                                throw Corrupt(recordtype, "LocalMetadata_UserTags_count");
                            }
                        }
                        else
                        {
                            ChildReader childRow8 = c.Child(5);
                            int n7 = 0;
                            while (childRow8.Step())
                            {
                                n7++;
                            }

                            if (c.IsNull(144) || n7 != c.Int64(144))
                            {
                                throw Corrupt(recordtype, "LocalMetadata_UserTags_count");
                            }

                            // Stored count and stepped rows already agree here, so only a nonzero
                            // value can remain.
                            if (n7 != 0)
                            {
                                throw Corrupt(recordtype, "localtrack_localmetadata_usertags");
                            }
                        }

                        // The TruePeak and SamplePeak lists belong to R128Data. Without R128Data
                        // their child tables must be empty.
                        if (r.R128Data != null)
                        {
                            // TruePeak comes from child table 6 with count column 145, and is
                            // cleared and rebuilt like the scalar lists.
                            ChildReader childRow9 = c.Child(6);
                            int n8 = 0;
                            r.R128Data.TruePeak.Clear();
                            while (childRow9.Step())
                            {
                                double own5 = 0.0;
                                if (childRow9.IsNull(0))
                                {
                                    // A null peak is kept as a NaN entry rather than skipped, so
                                    // list positions and the stored count stay aligned.
                                    own5 = double.NaN;
                                }
                                else
                                {
                                    // A non-null peak is copied as stored, with no range check.
                                    own5 = childRow9.Double(0);
                                }

                                r.R128Data.TruePeak.Add(own5);
                                n8++;
                            }

                            // The count includes NaN entries, because every stepped row adds one
                            // element.
                            if (c.IsNull(145) || n8 != c.Int64(145))
                            {
                                throw Corrupt(recordtype, "R128Data_TruePeak_count");
                            }
                        }
                        else
                        {
                            ChildReader childRow10 = c.Child(6);
                            int n9 = 0;
                            while (childRow10.Step())
                            {
                                n9++;
                            }

                            if (c.IsNull(145) || n9 != c.Int64(145))
                            {
                                throw Corrupt(recordtype, "R128Data_TruePeak_count");
                            }

                            // Any TruePeak row without an owning R128Data makes the record
                            // corrupt.
                            if (n9 != 0)
                            {
                                throw Corrupt(recordtype, "localtrack_r128data_truepeak");
                            }
                        }

                        // SamplePeak comes from child table 7 with count column 146, the last
                        // child table for LocalTrack.
                        if (r.R128Data != null)
                        {
                            ChildReader childRow11 = c.Child(7);
                            int n10 = 0;
                            r.R128Data.SamplePeak.Clear();
                            while (childRow11.Step())
                            {
                                double own6 = 0.0;
                                if (childRow11.IsNull(0))
                                {
                                    // A null sample peak also becomes a NaN entry, which keeps
                                    // positions aligned with the stored count.
                                    own6 = double.NaN;
                                }
                                else
                                {
                                    own6 = childRow11.Double(0);
                                }

                                r.R128Data.SamplePeak.Add(own6);
                                n10++;
                            }

                            // Passing this check ends validation of the LocalTrack row.
                            if (c.IsNull(146) || n10 != c.Int64(146))
                            {
                                throw Corrupt(recordtype, "R128Data_SamplePeak_count");
                            }
                        }
                        else
                        {
                            ChildReader childRow12 = c.Child(7);
                            int n11 = 0;
                            while (childRow12.Step())
                            {
                                n11++;
                            }

                            if (c.IsNull(146) || n11 != c.Int64(146))
                            {
                                throw Corrupt(recordtype, "R128Data_SamplePeak_count");
                            }

                            // An empty SamplePeak table with a stored count of 0 is the only
                            // accepted state when R128Data is absent.
                            if (n11 != 0)
                            {
                                throw Corrupt(recordtype, "localtrack_r128data_samplepeak");
                            }
                        }

                        // All eight child tables have been stepped in order from 0 to 7, whichever
                        // branch ran for each.
                        break;
                    }

                // The Track layout uses main columns 1 to 73 and child tables 0 to 5.
                case 1: // Track
                    {
                        // msg must be a Track. Any other message type throws at this cast before a
                        // field is written.
                        Track r = (Track)msg;
                        // Unlike LocalTrack, Track has no required identifier column. Both
                        // Zalsabex ids may be null.
                        r.ZalsabexTrackId = c.IsNull(1) ? (Sooid?)null : FromSooidBytes(c.Blob(1));
                        r.ZalsabexRecordingId = c.IsNull(2) ? (Sooid?)null : FromSooidBytes(c.Blob(2));
                        r.TrackNumber = c.IsNull(3) ? (int?)null : (int)c.Int64(3);
                        r.MediaNumber = c.IsNull(4) ? (int?)null : (int)c.Int64(4);
                        r.MediaCount = c.IsNull(5) ? (int?)null : (int)c.Int64(5);
                        // Title is the only required main column for Track.
                        if (c.IsNull(6))
                        {
                            throw NullColumn(recordtype, "Title");
                        }

                        // Title is read only after its null check, so a null title never
                        // overwrites the previous one before the throw.
                        r.Title = c.Text(6);
                        r.Version = c.IsNull(7) ? null : c.Text(7);
                        r.LengthSeconds = c.IsNull(8) ? (int?)null : (int)c.Int64(8);
                        r.WorkName = c.IsNull(9) ? null : c.Text(9);
                        r.PartName = c.IsNull(10) ? null : c.Text(10);
                        r.SectionName = c.IsNull(11) ? null : c.Text(11);
                        r.LyricsId = c.IsNull(12) ? (Sooid?)null : FromSooidBytes(c.Blob(12));
                        r.HasLyrics = c.IsNull(13) ? (bool?)null : c.Int64(13) != 0L;
                        r.HasLRC = c.IsNull(14) ? (bool?)null : c.Int64(14) != 0L;
                        r.IsPick = c.IsNull(15) ? (bool?)null : c.Int64(15) != 0L;
                        r.IsPerformerPick = c.IsNull(16) ? (bool?)null : c.Int64(16) != 0L;
                        r.Rating = c.IsNull(17) ? (int?)null : (int)c.Int64(17);
                        r.IsLive = c.IsNull(18) ? (bool?)null : c.Int64(18) != 0L;
                        r.IsBonusTrack = c.IsNull(19) ? (bool?)null : c.Int64(19) != 0L;
                        r.IsRemix = c.IsNull(20) ? (bool?)null : c.Int64(20) != 0L;
                        r.IsMultimedia = c.IsNull(21) ? (bool?)null : c.Int64(21) != 0L;
                        r.ContainsExplicitContent = c.IsNull(22) ? (bool?)null : c.Int64(22) != 0L;
                        r.PerformanceId = c.IsNull(23) ? (Sooid?)null : FromSooidBytes(c.Blob(23));
                        r.PerformanceLocation = c.IsNull(24) ? null : c.Text(24);
                        r.WorkSequenceNumber = c.IsNull(25) ? (int?)null : (int)c.Int64(25);
                        r.IsStreamable = c.IsNull(26) ? (bool?)null : c.Int64(26) != 0L;
                        // Gain, peak, popularity and weight are nullable doubles, so a null column
                        // gives null, not NaN.
                        r.TrackGain = c.IsNull(27) ? (double?)null : c.Double(27);
                        r.TrackPeak = c.IsNull(28) ? (double?)null : c.Double(28);
                        // ContentHash and Timestamp keep the full 64-bit stored value.
                        r.ContentHash = c.IsNull(29) ? (long?)null : c.Int64(29);
                        r.Timestamp = c.IsNull(30) ? (long?)null : c.Int64(30);
                        r.Popularity = c.IsNull(31) ? (double?)null : c.Double(31);
                        r.Weight = c.IsNull(32) ? (double?)null : c.Double(32);
                        r.Isrc = c.IsNull(33) ? null : c.Text(33);
                        r.MediaTitle = c.IsNull(34) ? null : c.Text(34);
                        // PerformanceDates is present exactly when its Type column, 36, is set.
                        // With no type, columns 37 to 48 must all be null.
                        if (c.IsNull(36))
                        {
                            if (!c.IsNull(36) || !c.IsNull(37) || !c.IsNull(38) || !c.IsNull(39) || !c.IsNull(40) || !c.IsNull(41) || !c.IsNull(42) || !c.IsNull(43) || !c.IsNull(44) || !c.IsNull(45) || !c.IsNull(46) || !c.IsNull(47) || !c.IsNull(48))
                            {
                                throw Corrupt(recordtype, "PerformanceDates");
                            }

                            // Clearing PerformanceDates also discards its Dates list, so child
                            // table 5 must then be empty.
                            r.PerformanceDates = null;
                        }
                        else
                        {
                        // An unknown DateType name throws only when PerformanceDates is newly
                        // created. A reused object keeps its previous Type.
                        bool strict = r.PerformanceDates == null;
                        // strict is taken from r.PerformanceDates, which is not reassigned until
                        // the end of this block. A newly created object therefore stays strict
                        // throughout.
                        PerformanceDates row = r.PerformanceDates ?? new PerformanceDates();
                        if (c.IsNull(36))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_Type");
                        }

                        DateType value;
                        if (Enum.TryParse<DateType>(c.Text(36), out value))
                        {
                            // TryParse matches names case-sensitively and also accepts numeric
                            // strings, in the same way as the LocalTrack enums.
                            row.Type = value;
                        }
                        else if (strict)
                        {
                            // For example, an unknown type name on a row that previously had no
                            // PerformanceDates throws, while the same name on an existing object
                            // keeps its earlier Type.
                            throw UnknownEnumName(recordtype, "PerformanceDates_Type");
                        }

                        // The start date and end date follow the six-column rule at columns 37 to
                        // 42 and 43 to 48.
                        if (c.IsNull(37) && c.IsNull(38) && c.IsNull(39) && c.IsNull(40) && c.IsNull(41) && c.IsNull(42))
                        {
                            if (!c.IsNull(37) || !c.IsNull(38) || !c.IsNull(39) || !c.IsNull(40) || !c.IsNull(41) || !c.IsNull(42))
                            {
                                throw Corrupt(recordtype, "PerformanceDates_StartDate");
                            }

                            // An absent start date clears any previous StartDate on a reused
                            // object.
                            row.StartDate = null;
                        }
                        else
                        {
                        // A reused start date keeps any parts written before a NullColumn throw.
                        Eldelin.Msg.Common.DateTime sub = row.StartDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(37))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_StartDate_Year");
                        }

                        sub.Year = (int)c.Int64(37);
                        if (c.IsNull(38))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_StartDate_Month");
                        }

                        sub.Month = (int)c.Int64(38);
                        if (c.IsNull(39))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_StartDate_Day");
                        }

                        sub.Day = (int)c.Int64(39);
                        if (c.IsNull(40))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_StartDate_Hour");
                        }

                        sub.Hour = (int)c.Int64(40);
                        if (c.IsNull(41))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_StartDate_Minute");
                        }

                        sub.Minute = (int)c.Int64(41);
                        if (c.IsNull(42))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_StartDate_Second");
                        }

                        sub.Second = (int)c.Int64(42);
                        row.StartDate = sub;
                        }

                        if (c.IsNull(43) && c.IsNull(44) && c.IsNull(45) && c.IsNull(46) && c.IsNull(47) && c.IsNull(48))
                        {
                            if (!c.IsNull(43) || !c.IsNull(44) || !c.IsNull(45) || !c.IsNull(46) || !c.IsNull(47) || !c.IsNull(48))
                            {
                                throw Corrupt(recordtype, "PerformanceDates_EndDate");
                            }

                            // The end date is optional and independent of the start date, so
                            // either may be present alone.
                            row.EndDate = null;
                        }
                        else
                        {
                        // A reused end date is overwritten part by part, from column 43 to column
                        // 48.
                        Eldelin.Msg.Common.DateTime sub = row.EndDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(43))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_EndDate_Year");
                        }

                        sub.Year = (int)c.Int64(43);
                        if (c.IsNull(44))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_EndDate_Month");
                        }

                        sub.Month = (int)c.Int64(44);
                        if (c.IsNull(45))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_EndDate_Day");
                        }

                        sub.Day = (int)c.Int64(45);
                        if (c.IsNull(46))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_EndDate_Hour");
                        }

                        sub.Hour = (int)c.Int64(46);
                        if (c.IsNull(47))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_EndDate_Minute");
                        }

                        sub.Minute = (int)c.Int64(47);
                        if (c.IsNull(48))
                        {
                            throw NullColumn(recordtype, "PerformanceDates_EndDate_Second");
                        }

                        sub.Second = (int)c.Int64(48);
                        row.EndDate = sub;
                        }

                        // PerformanceDates is attached before the Dates child table is read, which
                        // depends on it.
                        r.PerformanceDates = row;
                        }

                        // Column 49 is only the presence marker for TidalData, and its own value
                        // is never copied.
                        if (c.IsNull(49))
                        {
                            if (!c.IsNull(50) || !c.IsNull(51) || !c.IsNull(52) || !c.IsNull(53) || !c.IsNull(54) || !c.IsNull(55) || !c.IsNull(56) || !c.IsNull(57) || !c.IsNull(58) || !c.IsNull(59) || !c.IsNull(60) || !c.IsNull(61) || !c.IsNull(62))
                            {
                                throw Corrupt(recordtype, "TidalData");
                            }

                            r.TidalData = null;
                        }
                        else
                        {
                        TidalTrackData row = r.TidalData ?? new TidalTrackData();
                        if (c.IsNull(50))
                        {
                            if (!c.IsNull(50) || !c.IsNull(51) || !c.IsNull(52) || !c.IsNull(53) || !c.IsNull(54) || !c.IsNull(55) || !c.IsNull(56) || !c.IsNull(57) || !c.IsNull(58) || !c.IsNull(59) || !c.IsNull(60) || !c.IsNull(61) || !c.IsNull(62))
                            {
                                throw Corrupt(recordtype, "TidalData_Copyright");
                            }

                            row.Copyright = null;
                        }
                        else
                        {
                        TidalTrackCopyright sub = row.Copyright ?? new TidalTrackCopyright();
                        if (c.IsNull(50))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_AllowStreaming");
                        }

                        // Any nonzero stored value reads as true for AllowStreaming.
                        sub.AllowStreaming = c.Int64(50) != 0L;
                        // The nested streaming start date uses columns 51 to 56.
                        if (c.IsNull(51) && c.IsNull(52) && c.IsNull(53) && c.IsNull(54) && c.IsNull(55) && c.IsNull(56))
                        {
                            if (!c.IsNull(51) || !c.IsNull(52) || !c.IsNull(53) || !c.IsNull(54) || !c.IsNull(55) || !c.IsNull(56))
                            {
                                throw Corrupt(recordtype, "TidalData_Copyright_StreamingStartDate");
                            }

                            sub.StreamingStartDate = null;
                        }
                        else
                        {
                        // A reused start date keeps any parts written before a NullColumn throw.
                        Eldelin.Msg.Common.DateTime inner = sub.StreamingStartDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(51))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Year");
                        }

                        inner.Year = (int)c.Int64(51);
                        if (c.IsNull(52))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Month");
                        }

                        inner.Month = (int)c.Int64(52);
                        if (c.IsNull(53))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Day");
                        }

                        inner.Day = (int)c.Int64(53);
                        if (c.IsNull(54))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Hour");
                        }

                        inner.Hour = (int)c.Int64(54);
                        if (c.IsNull(55))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Minute");
                        }

                        inner.Minute = (int)c.Int64(55);
                        if (c.IsNull(56))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingStartDate_Second");
                        }

                        inner.Second = (int)c.Int64(56);
                        sub.StreamingStartDate = inner;
                        }

                        // The nested streaming end date uses columns 57 to 62.
                        if (c.IsNull(57) && c.IsNull(58) && c.IsNull(59) && c.IsNull(60) && c.IsNull(61) && c.IsNull(62))
                        {
                            if (!c.IsNull(57) || !c.IsNull(58) || !c.IsNull(59) || !c.IsNull(60) || !c.IsNull(61) || !c.IsNull(62))
                            {
                                throw Corrupt(recordtype, "TidalData_Copyright_StreamingEndDate");
                            }

                            sub.StreamingEndDate = null;
                        }
                        else
                        {
                        // A reused end date is overwritten part by part, from column 57 to column
                        // 62.
                        Eldelin.Msg.Common.DateTime inner = sub.StreamingEndDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(57))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Year");
                        }

                        inner.Year = (int)c.Int64(57);
                        if (c.IsNull(58))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Month");
                        }

                        inner.Month = (int)c.Int64(58);
                        if (c.IsNull(59))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Day");
                        }

                        inner.Day = (int)c.Int64(59);
                        if (c.IsNull(60))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Hour");
                        }

                        inner.Hour = (int)c.Int64(60);
                        if (c.IsNull(61))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Minute");
                        }

                        inner.Minute = (int)c.Int64(61);
                        if (c.IsNull(62))
                        {
                            throw NullColumn(recordtype, "TidalData_Copyright_StreamingEndDate_Second");
                        }

                        inner.Second = (int)c.Int64(62);
                        sub.StreamingEndDate = inner;
                        }

                        // The three nested levels are attached from the inside out. Each is
                        // attached only after its contents are read.
                        row.Copyright = sub;
                        }

                        r.TidalData = row;
                        }

                        // TrackFormat is absent only when columns 63 to 67 are all null. Otherwise
                        // columns 63 to 66 are required and column 67 is optional.
                        if (c.IsNull(63) && c.IsNull(64) && c.IsNull(65) && c.IsNull(66) && c.IsNull(67))
                        {
                            if (!c.IsNull(63) || !c.IsNull(64) || !c.IsNull(65) || !c.IsNull(66) || !c.IsNull(67))
                            {
                                throw Corrupt(recordtype, "TrackFormat");
                            }

                            // An absent TrackFormat clears any previous value.
                            r.TrackFormat = null;
                        }
                        else
                        {
                        // An unknown format name throws only for a newly created TrackFormat. A
                        // reused one keeps its previous Format.
                        bool strict = r.TrackFormat == null;
                        // An existing TrackFormat is reused, so a rejected format name keeps its
                        // old Format.
                        TrackFormat row = r.TrackFormat ?? new TrackFormat();
                        if (c.IsNull(63))
                        {
                            throw NullColumn(recordtype, "TrackFormat_Format");
                        }

                        FileFormat value;
                        if (Enum.TryParse<FileFormat>(c.Text(63), out value))
                        {
                            row.Format = value;
                        }
                        else if (strict)
                        {
                            // A new TrackFormat with an unknown format name throws here, before
                            // SampleRate and the other fields are read.
                            throw UnknownEnumName(recordtype, "TrackFormat_Format");
                        }

                        if (c.IsNull(64))
                        {
                            throw NullColumn(recordtype, "TrackFormat_SampleRate");
                        }

                        // SampleRate, BitsPerSample and Channels are required plain ints, narrowed
                        // from 64 bits.
                        row.SampleRate = (int)c.Int64(64);
                        if (c.IsNull(65))
                        {
                            throw NullColumn(recordtype, "TrackFormat_BitsPerSample");
                        }

                        row.BitsPerSample = (int)c.Int64(65);
                        if (c.IsNull(66))
                        {
                            throw NullColumn(recordtype, "TrackFormat_Channels");
                        }

                        row.Channels = (int)c.Int64(66);
                        // MQAOriginalSampleRate is the only optional TrackFormat column. A null
                        // value clears it.
                        row.MQAOriginalSampleRate = c.IsNull(67) ? (int?)null : (int)c.Int64(67);
                        r.TrackFormat = row;
                        }

                        ChildReader childRow13 = c.Child(0);
                        // SourceTrackIds comes from child table 0 with count column 68, and is
                        // cleared and fully rebuilt.
                        int n12 = 0;
                        r.SourceTrackIds.Clear();
                        while (childRow13.Step())
                        {
                            // own7 starts at the default Sooid, but it is always overwritten
                            // before use, or the loop throws.
                            Sooid own7 = default;
                            if (childRow13.IsNull(0))
                            {
                                throw NullColumn(recordtype, "metadatatrack_sourcetrackids.value");
                            }

                            own7 = FromSooidBytes(childRow13.Blob(0));
                            r.SourceTrackIds.Add(own7);
                            n12++;
                        }

                        // The count check runs after the list is rebuilt, so a mismatch leaves the
                        // new list on the message.
                        if (c.IsNull(68) || n12 != c.Int64(68))
                        {
                            throw Corrupt(recordtype, "SourceTrackIds_count");
                        }

                        // Credits comes from child table 1 with count column 69, and elements are
                        // reused by position, not cleared.
                        ChildReader childRow14 = c.Child(1);
                        int n13 = 0;
                        while (childRow14.Step())
                        {
                            // Strict enum parsing applies per element. Only a new or formerly null
                            // Credit throws on an unknown type.
                            bool strict = n13 >= r.Credits.Count || r.Credits[n13] == null;
                            // A null slot is replaced in the list before any column is read.
                            Credit row = n13 < r.Credits.Count ? (r.Credits[n13] ?? (r.Credits[n13] = new Credit())) : new Credit();
                            if (childRow14.IsNull(0))
                            {
                                throw NullColumn(recordtype, "metadatatrack_credits.PerformerId");
                            }

                            row.PerformerId = FromSooidBytes(childRow14.Blob(0));
                            if (childRow14.IsNull(1))
                            {
                                throw NullColumn(recordtype, "metadatatrack_credits.Role");
                            }

                            row.Role = childRow14.Text(1);
                            if (childRow14.IsNull(2))
                            {
                                // A null Type clears the field even on a reused credit.
                                row.Type = null;
                            }
                            else
                            {
                                CreditType value;
                                if (Enum.TryParse<CreditType>(childRow14.Text(2), out value))
                                {
                                    row.Type = value;
                                }
                                else if (strict)
                                {
                                    throw UnknownEnumName(recordtype, "metadatatrack_credits.Type");
                                }
                            }

                            if (n13 >= r.Credits.Count)
                            {
                                // Only credits created for positions past the end are appended.
                                r.Credits.Add(row);
                            }

                            n13++;
                        }

                        if (c.IsNull(69) || n13 != c.Int64(69))
                        {
                            throw Corrupt(recordtype, "Credits_count");
                        }

                        // Extra old credits are removed from the end only after the count matches.
                        while (r.Credits.Count > n13)
                        {
                            r.Credits.RemoveAt(r.Credits.Count - 1);
                        }

                        ChildReader childRow15 = c.Child(2);
                        // PartIds comes from child table 2 with count column 70, and is cleared
                        // and rebuilt.
                        int n14 = 0;
                        r.PartIds.Clear();
                        while (childRow15.Step())
                        {
                            Sooid own8 = default;
                            if (childRow15.IsNull(0))
                            {
                                throw NullColumn(recordtype, "metadatatrack_partids.value");
                            }

                            own8 = FromSooidBytes(childRow15.Blob(0));
                            r.PartIds.Add(own8);
                            n14++;
                        }

                        if (c.IsNull(70) || n14 != c.Int64(70))
                        {
                            throw Corrupt(recordtype, "PartIds_count");
                        }

                        ChildReader childRow16 = c.Child(3);
                        // LocalizedTitle comes from child table 3 with count column 71.
                        int n15 = 0;
                        while (childRow16.Step())
                        {
                            // LocalizedTitle elements are reused by position. Their Languages are
                            // cleared here and refilled from child table 4 further down.
                            LocalizedText row = n15 < r.LocalizedTitle.Count ? (r.LocalizedTitle[n15] ?? (r.LocalizedTitle[n15] = new LocalizedText())) : new LocalizedText();
                            if (childRow16.IsNull(0))
                            {
                                throw NullColumn(recordtype, "metadatatrack_localizedtitle.Text");
                            }

                            // Text and IsNative are required for each title, while SortKey may be
                            // null.
                            row.Text = childRow16.Text(0);
                            row.SortKey = childRow16.IsNull(1) ? null : childRow16.Text(1);
                            if (childRow16.IsNull(2))
                            {
                                throw NullColumn(recordtype, "metadatatrack_localizedtitle.IsNative");
                            }

                            // Any nonzero value reads as true for IsNative.
                            row.IsNative = childRow16.Int64(2) != 0L;
                            row.Languages.Clear();
                            if (n15 >= r.LocalizedTitle.Count)
                            {
                                // Only titles beyond the current length are appended. Reused ones
                                // stay in place.
                                r.LocalizedTitle.Add(row);
                            }

                            n15++;
                        }

                        if (c.IsNull(71) || n15 != c.Int64(71))
                        {
                            throw Corrupt(recordtype, "LocalizedTitle_count");
                        }

                        // Trimming must happen before the languages are read, because the parent
                        // ordinal range check uses the final LocalizedTitle count.
                        while (r.LocalizedTitle.Count > n15)
                        {
                            r.LocalizedTitle.RemoveAt(r.LocalizedTitle.Count - 1);
                        }

                        // Each language row carries the ordinal of its parent title. Ordinals must
                        // not decrease and must lie in the range from 0 to LocalizedTitle.Count -
                        // 1. For example, with 2 titles, ordinal 2 or a descending sequence such
                        // as 1 then 0 is corrupt.
                        ChildReader childRow17 = c.Child(4);
                        int n16 = 0;
                        // idx holds the last accepted parent ordinal. Starting at 0 makes the
                        // first ordinal at least 0.
                        long idx = 0L;
                        while (childRow17.Step())
                        {
                            // A null parent ordinal becomes -1 so that it always fails the range
                            // check.
                            long owner = childRow17.IsNull(0) ? -1 : childRow17.Int64(0);
                            // Equal ordinals pass, so several languages may follow one title. With
                            // no titles at all, any language row fails because every owner is at
                            // least 0.
                            if (owner < idx || owner >= r.LocalizedTitle.Count)
                            {
                                throw Corrupt(recordtype, "metadatatrack_localizedtitle_languages.parent_ord");
                            }

                            // Updating idx after the check enforces the non-decreasing order for
                            // the next row.
                            idx = owner;
                            string own9 = null;
                            if (childRow17.IsNull(1))
                            {
                                throw NullColumn(recordtype, "metadatatrack_localizedtitle_languages.value");
                            }

                            own9 = childRow17.Text(1);
                            // owner already lies below LocalizedTitle.Count, so the cast to int
                            // keeps its value.
                            r.LocalizedTitle[(int)owner].Languages.Add(own9);
                            n16++;
                        }

                        // Column 72 holds the total number of language rows across all titles, not
                        // the count per title.
                        if (c.IsNull(72) || n16 != c.Int64(72))
                        {
                            // For example, 2 titles with 3 and 1 languages need a stored value of
                            // 4.
                            throw Corrupt(recordtype, "LocalizedTitle_Languages_count");
                        }

                        // The Dates list belongs to PerformanceDates. Without PerformanceDates the
                        // table must be empty and its stored count must be zero.
                        if (r.PerformanceDates != null)
                        {
                            ChildReader childRow18 = c.Child(5);
                            // Dates comes from child table 5 with count column 73, and is reused
                            // by position.
                            int n17 = 0;
                            while (childRow18.Step())
                            {
                                // Each listed date requires all six parts. There is no all-null
                                // case for list entries.
                                Eldelin.Msg.Common.DateTime row = n17 < r.PerformanceDates.Dates.Count ? (r.PerformanceDates.Dates[n17] ?? (r.PerformanceDates.Dates[n17] = new Eldelin.Msg.Common.DateTime())) : new Eldelin.Msg.Common.DateTime();
                                if (childRow18.IsNull(0))
                                {
                                    throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Year");
                                }

                                // Each date part is copied without a range check, in the same
                                // six-part order as the column groups above.
                                row.Year = (int)childRow18.Int64(0);
                                if (childRow18.IsNull(1))
                                {
                                    throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Month");
                                }

                                row.Month = (int)childRow18.Int64(1);
                                if (childRow18.IsNull(2))
                                {
                                    throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Day");
                                }

                                row.Day = (int)childRow18.Int64(2);
                                if (childRow18.IsNull(3))
                                {
                                    throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Hour");
                                }

                                row.Hour = (int)childRow18.Int64(3);
                                if (childRow18.IsNull(4))
                                {
                                    throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Minute");
                                }

                                row.Minute = (int)childRow18.Int64(4);
                                if (childRow18.IsNull(5))
                                {
                                    throw NullColumn(recordtype, "metadatatrack_performancedates_dates.Second");
                                }

                                row.Second = (int)childRow18.Int64(5);
                                if (n17 >= r.PerformanceDates.Dates.Count)
                                {
                                    // Only dates beyond the current length are appended.
                                    r.PerformanceDates.Dates.Add(row);
                                }

                                n17++;
                            }

                            if (c.IsNull(73) || n17 != c.Int64(73))
                            {
                                throw Corrupt(recordtype, "PerformanceDates_Dates_count");
                            }

                            // Surplus dates are trimmed only after the count check passes.
                            while (r.PerformanceDates.Dates.Count > n17)
                            {
                                r.PerformanceDates.Dates.RemoveAt(r.PerformanceDates.Dates.Count - 1);
                            }
                        }
                        else
                        {
                            ChildReader childRow19 = c.Child(5);
                            int n18 = 0;
                            while (childRow19.Step())
                            {
                                n18++;
                            }

                            if (c.IsNull(73) || n18 != c.Int64(73))
                            {
                                throw Corrupt(recordtype, "PerformanceDates_Dates_count");
                            }

                            // A stored count of 0 with no rows is the only accepted state without
                            // PerformanceDates.
                            if (n18 != 0)
                            {
                                throw Corrupt(recordtype, "metadatatrack_performancedates_dates");
                            }
                        }

                        // All six Track child tables have been stepped in order from 0 to 5.
                        break;
                    }

                // The TrackOverlay layout uses main columns 1 to 55 and child tables 0 to 2. Every
                // scalar column in it is optional.
                case 40: // TrackOverlay
                    {
                        // msg must be a TrackOverlay. Any other message type throws at this cast
                        // before a field is written.
                        MusicDb.TrackOverlay r = (MusicDb.TrackOverlay)msg;
                        r.Timestamp = c.IsNull(1) ? (long?)null : c.Int64(1);
                        r.ClumpIdOverride = c.IsNull(2) ? (Guid?)null : new Guid(c.Blob(2));
                        // The ClearBase and PreferLocal flags keep three states: null, false and
                        // true. Any nonzero stored value reads as true.
                        r.ClearBaseMetadataTrackId = c.IsNull(3) ? (bool?)null : c.Int64(3) != 0L;
                        r.MetadataTrackId = c.IsNull(4) ? (Sooid?)null : FromSooidBytes(c.Blob(4));
                        r.SourceMetadataAlbumId = c.IsNull(5) ? (Sooid?)null : FromSooidBytes(c.Blob(5));
                        r.ClearBasePerformanceId = c.IsNull(6) ? (bool?)null : c.Int64(6) != 0L;
                        r.PerformanceId = c.IsNull(7) ? (Sooid?)null : FromSooidBytes(c.Blob(7));
                        r.Title = c.IsNull(8) ? null : c.Text(8);
                        r.PreferLocalTitle = c.IsNull(9) ? (bool?)null : c.Int64(9) != 0L;
                        r.PreferLocalTrackNumber = c.IsNull(10) ? (bool?)null : c.Int64(10) != 0L;
                        r.TrackNumber = c.IsNull(11) ? (int?)null : (int)c.Int64(11);
                        r.PreferLocalMediaNumber = c.IsNull(12) ? (bool?)null : c.Int64(12) != 0L;
                        r.MediaNumber = c.IsNull(13) ? (int?)null : (int)c.Int64(13);
                        r.ClearBaseIsPick = c.IsNull(14) ? (bool?)null : c.Int64(14) != 0L;
                        r.IsPick = c.IsNull(15) ? (bool?)null : c.Int64(15) != 0L;
                        r.ClearBaseContainsExplicitContent = c.IsNull(16) ? (bool?)null : c.Int64(16) != 0L;
                        r.ContainsExplicitContent = c.IsNull(17) ? (bool?)null : c.Int64(17) != 0L;
                        r.ClearBaseIsLive = c.IsNull(18) ? (bool?)null : c.Int64(18) != 0L;
                        r.IsLive = c.IsNull(19) ? (bool?)null : c.Int64(19) != 0L;
                        r.PreferLocalIsLive = c.IsNull(20) ? (bool?)null : c.Int64(20) != 0L;
                        r.ClearBaseCredits = c.IsNull(21) ? (bool?)null : c.Int64(21) != 0L;
                        r.ClearBaseLyrics = c.IsNull(22) ? (bool?)null : c.Int64(22) != 0L;
                        r.PreferLocalLyrics = c.IsNull(23) ? (bool?)null : c.Int64(23) != 0L;
                        r.ClearBaseLRC = c.IsNull(24) ? (bool?)null : c.Int64(24) != 0L;
                        r.PreferLocalLRC = c.IsNull(25) ? (bool?)null : c.Int64(25) != 0L;
                        r.ClearBasePerformanceLocation = c.IsNull(26) ? (bool?)null : c.Int64(26) != 0L;
                        r.PerformanceLocation = c.IsNull(27) ? null : c.Text(27);
                        r.PreferLocalPerformanceLocation = c.IsNull(28) ? (bool?)null : c.Int64(28) != 0L;
                        r.ClearBasePerformanceStartDate = c.IsNull(29) ? (bool?)null : c.Int64(29) != 0L;
                        r.PreferLocalPerformanceStartDate = c.IsNull(30) ? (bool?)null : c.Int64(30) != 0L;
                        r.ClearBasePerformanceEndDate = c.IsNull(31) ? (bool?)null : c.Int64(31) != 0L;
                        r.PreferLocalPerformanceEndDate = c.IsNull(32) ? (bool?)null : c.Int64(32) != 0L;
                        r.IsUserHidden = c.IsNull(33) ? (bool?)null : c.Int64(33) != 0L;
                        // ZalsabexMemberAlbumId is the last plain overlay column. The three date
                        // groups start at column 35.
                        r.ZalsabexMemberAlbumId = c.IsNull(34) ? (Sooid?)null : FromSooidBytes(c.Blob(34));
                        // All three overlay dates are optional, each under the six-column rule:
                        // ImportDate at columns 35 to 40, start date at 41 to 46, and end date at
                        // 47 to 52.
                        if (c.IsNull(35) && c.IsNull(36) && c.IsNull(37) && c.IsNull(38) && c.IsNull(39) && c.IsNull(40))
                        {
                            if (!c.IsNull(35) || !c.IsNull(36) || !c.IsNull(37) || !c.IsNull(38) || !c.IsNull(39) || !c.IsNull(40))
                            {
                                throw Corrupt(recordtype, "ImportDate");
                            }

                            // An absent ImportDate clears any previous value, because on an
                            // overlay it is optional.
                            r.ImportDate = null;
                        }
                        else
                        {
                        // A reused ImportDate keeps any parts written before a NullColumn throw.
                        Eldelin.Msg.Common.DateTime sub = r.ImportDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(35))
                        {
                            throw NullColumn(recordtype, "ImportDate_Year");
                        }

                        sub.Year = (int)c.Int64(35);
                        if (c.IsNull(36))
                        {
                            throw NullColumn(recordtype, "ImportDate_Month");
                        }

                        sub.Month = (int)c.Int64(36);
                        if (c.IsNull(37))
                        {
                            throw NullColumn(recordtype, "ImportDate_Day");
                        }

                        sub.Day = (int)c.Int64(37);
                        if (c.IsNull(38))
                        {
                            throw NullColumn(recordtype, "ImportDate_Hour");
                        }

                        sub.Hour = (int)c.Int64(38);
                        if (c.IsNull(39))
                        {
                            throw NullColumn(recordtype, "ImportDate_Minute");
                        }

                        sub.Minute = (int)c.Int64(39);
                        if (c.IsNull(40))
                        {
                            throw NullColumn(recordtype, "ImportDate_Second");
                        }

                        sub.Second = (int)c.Int64(40);
                        r.ImportDate = sub;
                        }

                        if (c.IsNull(41) && c.IsNull(42) && c.IsNull(43) && c.IsNull(44) && c.IsNull(45) && c.IsNull(46))
                        {
                            if (!c.IsNull(41) || !c.IsNull(42) || !c.IsNull(43) || !c.IsNull(44) || !c.IsNull(45) || !c.IsNull(46))
                            {
                                throw Corrupt(recordtype, "PerformanceStartDate");
                            }

                            // An absent start date clears any previous PerformanceStartDate.
                            r.PerformanceStartDate = null;
                        }
                        else
                        {
                        // A reused start date is overwritten part by part, from column 41 to
                        // column 46.
                        Eldelin.Msg.Common.DateTime sub = r.PerformanceStartDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(41))
                        {
                            throw NullColumn(recordtype, "PerformanceStartDate_Year");
                        }

                        sub.Year = (int)c.Int64(41);
                        if (c.IsNull(42))
                        {
                            throw NullColumn(recordtype, "PerformanceStartDate_Month");
                        }

                        sub.Month = (int)c.Int64(42);
                        if (c.IsNull(43))
                        {
                            throw NullColumn(recordtype, "PerformanceStartDate_Day");
                        }

                        sub.Day = (int)c.Int64(43);
                        if (c.IsNull(44))
                        {
                            throw NullColumn(recordtype, "PerformanceStartDate_Hour");
                        }

                        sub.Hour = (int)c.Int64(44);
                        if (c.IsNull(45))
                        {
                            throw NullColumn(recordtype, "PerformanceStartDate_Minute");
                        }

                        sub.Minute = (int)c.Int64(45);
                        if (c.IsNull(46))
                        {
                            throw NullColumn(recordtype, "PerformanceStartDate_Second");
                        }

                        sub.Second = (int)c.Int64(46);
                        r.PerformanceStartDate = sub;
                        }

                        if (c.IsNull(47) && c.IsNull(48) && c.IsNull(49) && c.IsNull(50) && c.IsNull(51) && c.IsNull(52))
                        {
                            if (!c.IsNull(47) || !c.IsNull(48) || !c.IsNull(49) || !c.IsNull(50) || !c.IsNull(51) || !c.IsNull(52))
                            {
                                throw Corrupt(recordtype, "PerformanceEndDate");
                            }

                            // An absent end date clears any previous PerformanceEndDate.
                            r.PerformanceEndDate = null;
                        }
                        else
                        {
                        // A reused end date is overwritten part by part, from column 47 to column
                        // 52.
                        Eldelin.Msg.Common.DateTime sub = r.PerformanceEndDate ?? new Eldelin.Msg.Common.DateTime();
                        if (c.IsNull(47))
                        {
                            throw NullColumn(recordtype, "PerformanceEndDate_Year");
                        }

                        sub.Year = (int)c.Int64(47);
                        if (c.IsNull(48))
                        {
                            throw NullColumn(recordtype, "PerformanceEndDate_Month");
                        }

                        sub.Month = (int)c.Int64(48);
                        if (c.IsNull(49))
                        {
                            throw NullColumn(recordtype, "PerformanceEndDate_Day");
                        }

                        sub.Day = (int)c.Int64(49);
                        if (c.IsNull(50))
                        {
                            throw NullColumn(recordtype, "PerformanceEndDate_Hour");
                        }

                        sub.Hour = (int)c.Int64(50);
                        if (c.IsNull(51))
                        {
                            throw NullColumn(recordtype, "PerformanceEndDate_Minute");
                        }

                        sub.Minute = (int)c.Int64(51);
                        if (c.IsNull(52))
                        {
                            throw NullColumn(recordtype, "PerformanceEndDate_Second");
                        }

                        sub.Second = (int)c.Int64(52);
                        r.PerformanceEndDate = sub;
                        }

                        ChildReader childRow20 = c.Child(0);
                        int n19 = 0;
                        // Tags are cleared and fully rebuilt, and the result must match the count
                        // stored in column 53.
                        r.Tags.Clear();
                        while (childRow20.Step())
                        {
                            string own10 = null;
                            if (childRow20.IsNull(0))
                            {
                                throw NullColumn(recordtype, "trackoverlay_tags.value");
                            }

                            own10 = childRow20.Text(0);
                            r.Tags.Add(own10);
                            n19++;
                        }

                        // A null count column also throws Tags_count, even when no rows were read.
                        if (c.IsNull(53) || n19 != c.Int64(53))
                        {
                            throw Corrupt(recordtype, "Tags_count");
                        }

                        // AddCredits comes from child table 1 with count column 54.
                        ChildReader childRow21 = c.Child(1);
                        int n20 = 0;
                        while (childRow21.Step())
                        {
                            // AddCredits and RemoveCredits reuse elements by position. Each uses
                            // strict enum parsing only for new elements and is trimmed to the
                            // number of rows read.
                            bool strict = n20 >= r.AddCredits.Count || r.AddCredits[n20] == null;
                            // A null slot is replaced in AddCredits before any column is read.
                            Credit row = n20 < r.AddCredits.Count ? (r.AddCredits[n20] ?? (r.AddCredits[n20] = new Credit())) : new Credit();
                            if (childRow21.IsNull(0))
                            {
                                throw NullColumn(recordtype, "trackoverlay_addcredits.PerformerId");
                            }

                            row.PerformerId = FromSooidBytes(childRow21.Blob(0));
                            if (childRow21.IsNull(1))
                            {
                                throw NullColumn(recordtype, "trackoverlay_addcredits.Role");
                            }

                            row.Role = childRow21.Text(1);
                            if (childRow21.IsNull(2))
                            {
                                // A null Type clears the field even on a reused added credit.
                                row.Type = null;
                            }
                            else
                            {
                                CreditType value;
                                if (Enum.TryParse<CreditType>(childRow21.Text(2), out value))
                                {
                                    row.Type = value;
                                }
                                else if (strict)
                                {
                                    throw UnknownEnumName(recordtype, "trackoverlay_addcredits.Type");
                                }
                            }

                            if (n20 >= r.AddCredits.Count)
                            {
                                r.AddCredits.Add(row);
                            }

                            n20++;
                        }

                        // Trimming below runs only after this count check passes.
                        if (c.IsNull(54) || n20 != c.Int64(54))
                        {
                            throw Corrupt(recordtype, "AddCredits_count");
                        }

                        while (r.AddCredits.Count > n20)
                        {
                            r.AddCredits.RemoveAt(r.AddCredits.Count - 1);
                        }

                        // RemoveCredits comes from child table 2 with count column 55, and is
                        // handled the same way as AddCredits.
                        ChildReader childRow22 = c.Child(2);
                        int n21 = 0;
                        while (childRow22.Step())
                        {
                            bool strict = n21 >= r.RemoveCredits.Count || r.RemoveCredits[n21] == null;
                            // A null slot is replaced in RemoveCredits before any column is read.
                            Credit row = n21 < r.RemoveCredits.Count ? (r.RemoveCredits[n21] ?? (r.RemoveCredits[n21] = new Credit())) : new Credit();
                            if (childRow22.IsNull(0))
                            {
                                throw NullColumn(recordtype, "trackoverlay_removecredits.PerformerId");
                            }

                            row.PerformerId = FromSooidBytes(childRow22.Blob(0));
                            if (childRow22.IsNull(1))
                            {
                                throw NullColumn(recordtype, "trackoverlay_removecredits.Role");
                            }

                            row.Role = childRow22.Text(1);
                            if (childRow22.IsNull(2))
                            {
                                // A null Type clears the field even on a reused removed credit.
                                row.Type = null;
                            }
                            else
                            {
                                CreditType value;
                                if (Enum.TryParse<CreditType>(childRow22.Text(2), out value))
                                {
                                    row.Type = value;
                                }
                                else if (strict)
                                {
                                    throw UnknownEnumName(recordtype, "trackoverlay_removecredits.Type");
                                }
                            }

                            if (n21 >= r.RemoveCredits.Count)
                            {
                                // Only removal credits beyond the current length are appended.
                                r.RemoveCredits.Add(row);
                            }

                            n21++;
                        }

                        if (c.IsNull(55) || n21 != c.Int64(55))
                        {
                            throw Corrupt(recordtype, "RemoveCredits_count");
                        }

                        // Trimming leaves exactly n21 removal credits.
                        while (r.RemoveCredits.Count > n21)
                        {
                            r.RemoveCredits.RemoveAt(r.RemoveCredits.Count - 1);
                        }

                        // All three TrackOverlay child tables have been stepped in order from 0 to
                        // 2.
                        break;
                    }

                // Record types without promoted columns are rejected here instead of being
                // silently ignored.
                default:
                    // This case runs before any cast, so msg is never touched. The exception
                    // carries the parameter name, the rejected value and a fixed message.
                    throw new ArgumentOutOfRangeException("recordtype", recordtype, "not a promoted record type with columns");
            }
        }
    }
}
