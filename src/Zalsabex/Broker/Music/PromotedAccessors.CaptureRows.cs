/*
 * Maps one decoded message to rows for storage: a parent row of name/value pairs, plus an array of
 * child row lists whose slot index says which list each row came from. Control passes through
 * Capture first. The captured array and tail are used only by ToColumnValue, which fills the
 * schema columns. Flattened columns that follow are read straight from the typed message through
 * ToScalarValue or an enum name string. Each supported record type has its own number of child
 * slots and its own column names. Any failed check leaves the call through Unwritable before a
 * RowSet is built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Sqlite.Schema;
using Messaging;

namespace Zalsabex.Broker.Music
{
    internal static partial class PromotedAccessors
    {
        /// <summary>
        /// Builds the rows for one record: a parent row plus child row lists, one list per list
        /// member, filled in a fixed order. The parent row starts with the columns from
        /// Columns(recordtype), valued by ToColumnValue from the captured values and the tail
        /// bytes. Flattened nested fields follow as extra named columns. Nested objects become
        /// columns named by their path joined with underscores. For example,
        /// LocalMetadata.ImportDateTag.Year becomes LocalMetadata_ImportDateTag_Year. A null
        /// element in a list, or a missing required field, throws through Unwritable, so no partial
        /// RowSet is ever returned.
        /// </summary>
        public static RowSet CaptureRows(byte recordtype, IMessage msg, byte[] tail)
        {
            // Capture runs before the switch for every record type, including ones the switch
            // rejects, so whatever Capture does on an unknown type happens before the
            // ArgumentOutOfRangeException below.
            object[] captured = Capture(recordtype, msg);
            // The record type selects the message type for the cast, the flattened column names
            // and the number of child slots. Nothing is shared between cases except captured and
            // tail, which only reach ToColumnValue. Each case builds its own locals and returns
            // from inside its block.
            switch (recordtype)
            {
                // A LocalTrack has the widest parent row here. After the schema columns come
                // LocalMetadata with its nested dates and ReplayGainData, then the track's own
                // Date, TidalTrackCopyright, ImportDate and R128Data. Eight child lists follow.
                case 20: // MusicDb.LocalTrack
                {
                    // The cast relies on record type 20 being paired with a LocalTrack message.
                    // Any other message type makes the cast throw InvalidCastException, and that
                    // happens after Capture has already run on the same inputs.
                    MusicDb.LocalTrack v = (MusicDb.LocalTrack)msg;
                    // Holds the parent row while it is built. If any later check throws, this list
                    // is abandoned and never returned. Its insertion order is the only thing that
                    // decides column order in Parent.
                    var parentValues = new List<KeyValuePair<string, object>>();
                    // Columns(recordtype) supplies the schema column names. The loop below pairs
                    // each name with the value ToColumnValue computes for the same index, so the
                    // name array and ToColumnValue must agree on what each position means.
                    var parentColumns = Columns(recordtype);
                    // If Columns returned three names, ci runs 0, 1 and 2, and each call gets the
                    // same captured array and tail. Only ci changes between calls, so position
                    // alone decides which captured value ends up in which column.
                    for (int ci = 0; ci < parentColumns.Length; ci++)
                        parentValues.Add(new KeyValuePair<string, object>(parentColumns[ci], ToColumnValue(recordtype, ci, captured, tail)));
                    // Presence marker for the nested object: 1 when LocalMetadata exists, null
                    // when it does not. Without it, an absent LocalMetadata and one whose fields
                    // are all null would give the same row.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata", v.LocalMetadata == null ? (object)null : (object)(long)1));
                    // Each LocalMetadata scalar column is null whenever LocalMetadata is null, so
                    // a missing LocalMetadata gives a run of null columns after its marker rather
                    // than a throw. When LocalMetadata is present, the field value is always
                    // handed to ToScalarValue, whatever it holds.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_Title", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.Title)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_IsTitleReal", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.IsTitleReal)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_MediaNumber", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.MediaNumber)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_TrackNumber", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.TrackNumber)));
                    // The column name keeps the member name exactly as written after the
                    // LocalMetadata_ prefix. A renamed member leaves the column name unchanged
                    // here unless this string is edited too.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_MQASampleRate", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.MQASampleRate)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_WorkTag", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.WorkTag)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PartTag", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.PartTag)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_SectionTag", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.SectionTag)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_WorkIdTag", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.WorkIdTag)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceLocation", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.PerformanceLocation)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_IsLive", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.IsLive)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_AlbumTitleTag", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.AlbumTitleTag)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_DiscSubtitleTag", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.DiscSubtitleTag)));
                    // Lyrics and LRC are ordinary parent columns, guarded only on LocalMetadata
                    // like the other scalar fields above.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_Lyrics", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.Lyrics)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_LRC", v.LocalMetadata == null ? null : ToScalarValue(v.LocalMetadata.LRC)));
                    // Two-level nesting needs two null tests. The short-circuit || stops at a null
                    // LocalMetadata before ImportDateTag is read, so no NullReferenceException can
                    // arise. If LocalMetadata is present but ImportDateTag is null, all six
                    // ImportDateTag columns are null while the LocalMetadata marker stays 1.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ImportDateTag_Year", v.LocalMetadata == null || v.LocalMetadata.ImportDateTag == null ? null : ToScalarValue(v.LocalMetadata.ImportDateTag.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ImportDateTag_Month", v.LocalMetadata == null || v.LocalMetadata.ImportDateTag == null ? null : ToScalarValue(v.LocalMetadata.ImportDateTag.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ImportDateTag_Day", v.LocalMetadata == null || v.LocalMetadata.ImportDateTag == null ? null : ToScalarValue(v.LocalMetadata.ImportDateTag.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ImportDateTag_Hour", v.LocalMetadata == null || v.LocalMetadata.ImportDateTag == null ? null : ToScalarValue(v.LocalMetadata.ImportDateTag.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ImportDateTag_Minute", v.LocalMetadata == null || v.LocalMetadata.ImportDateTag == null ? null : ToScalarValue(v.LocalMetadata.ImportDateTag.Minute)));
                    // Date objects get no marker column, unlike LocalMetadata and ReplayGainData.
                    // Their six part columns are the only record of whether the object was there.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ImportDateTag_Second", v.LocalMetadata == null || v.LocalMetadata.ImportDateTag == null ? null : ToScalarValue(v.LocalMetadata.ImportDateTag.Second)));
                    // Presence marker for ReplayGainData, for the same reason as the LocalMetadata
                    // marker. It is null when either LocalMetadata or ReplayGainData is missing.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReplayGainData", v.LocalMetadata == null || v.LocalMetadata.ReplayGainData == null ? (object)null : (object)(long)1));
                    // NaN is stored as null, so the column never holds a NaN. GetValueOrDefault
                    // turns a null gain into 0, which is not NaN, so a null value still reaches
                    // ToScalarValue as the nullable itself. Take a gain of -6.5: it is stored
                    // through ToScalarValue. A gain of NaN gives null.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReplayGainData_TrackGainDb", v.LocalMetadata == null || v.LocalMetadata.ReplayGainData == null ? null : double.IsNaN(v.LocalMetadata.ReplayGainData.TrackGainDb.GetValueOrDefault()) ? null : ToScalarValue(v.LocalMetadata.ReplayGainData.TrackGainDb)));
                    // Each ReplayGain column is tested for NaN on its own, so a NaN in one field
                    // clears only that column. Take a track gain of -3.0 and a track peak of NaN:
                    // the gain is stored through ToScalarValue and the peak column is null.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReplayGainData_TrackPeakLinear", v.LocalMetadata == null || v.LocalMetadata.ReplayGainData == null ? null : double.IsNaN(v.LocalMetadata.ReplayGainData.TrackPeakLinear.GetValueOrDefault()) ? null : ToScalarValue(v.LocalMetadata.ReplayGainData.TrackPeakLinear)));
                    // Album gain and peak are independent of the track values and of each other. A
                    // NaN album gain does not affect the album peak column written next.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReplayGainData_AlbumGainDb", v.LocalMetadata == null || v.LocalMetadata.ReplayGainData == null ? null : double.IsNaN(v.LocalMetadata.ReplayGainData.AlbumGainDb.GetValueOrDefault()) ? null : ToScalarValue(v.LocalMetadata.ReplayGainData.AlbumGainDb)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReplayGainData_AlbumPeakLinear", v.LocalMetadata == null || v.LocalMetadata.ReplayGainData == null ? null : double.IsNaN(v.LocalMetadata.ReplayGainData.AlbumPeakLinear.GetValueOrDefault()) ? null : ToScalarValue(v.LocalMetadata.ReplayGainData.AlbumPeakLinear)));
                    // The NaN test reads GetValueOrDefault, so it never throws on an unset value.
                    // The column is null for NaN, and also when LocalMetadata or ReplayGainData is
                    // missing.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReplayGainData_ReferenceLoudnessLUFS", v.LocalMetadata == null || v.LocalMetadata.ReplayGainData == null ? null : double.IsNaN(v.LocalMetadata.ReplayGainData.ReferenceLoudnessLUFS.GetValueOrDefault()) ? null : ToScalarValue(v.LocalMetadata.ReplayGainData.ReferenceLoudnessLUFS)));
                    // The start and end performance dates are separate nested objects, each with
                    // its own guard. A start date with no end date fills the six start columns and
                    // leaves the six end columns null.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceStartDate_Year", v.LocalMetadata == null || v.LocalMetadata.PerformanceStartDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceStartDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceStartDate_Month", v.LocalMetadata == null || v.LocalMetadata.PerformanceStartDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceStartDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceStartDate_Day", v.LocalMetadata == null || v.LocalMetadata.PerformanceStartDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceStartDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceStartDate_Hour", v.LocalMetadata == null || v.LocalMetadata.PerformanceStartDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceStartDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceStartDate_Minute", v.LocalMetadata == null || v.LocalMetadata.PerformanceStartDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceStartDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceStartDate_Second", v.LocalMetadata == null || v.LocalMetadata.PerformanceStartDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceStartDate.Second)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceEndDate_Year", v.LocalMetadata == null || v.LocalMetadata.PerformanceEndDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceEndDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceEndDate_Month", v.LocalMetadata == null || v.LocalMetadata.PerformanceEndDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceEndDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceEndDate_Day", v.LocalMetadata == null || v.LocalMetadata.PerformanceEndDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceEndDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceEndDate_Hour", v.LocalMetadata == null || v.LocalMetadata.PerformanceEndDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceEndDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceEndDate_Minute", v.LocalMetadata == null || v.LocalMetadata.PerformanceEndDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceEndDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_PerformanceEndDate_Second", v.LocalMetadata == null || v.LocalMetadata.PerformanceEndDate == null ? null : ToScalarValue(v.LocalMetadata.PerformanceEndDate.Second)));
                    // ReleaseDateTag uses the same six-part layout as the other dates. The parts
                    // are always appended Year, Month, Day, Hour, Minute, Second within the parent
                    // row.
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReleaseDateTag_Year", v.LocalMetadata == null || v.LocalMetadata.ReleaseDateTag == null ? null : ToScalarValue(v.LocalMetadata.ReleaseDateTag.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReleaseDateTag_Month", v.LocalMetadata == null || v.LocalMetadata.ReleaseDateTag == null ? null : ToScalarValue(v.LocalMetadata.ReleaseDateTag.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReleaseDateTag_Day", v.LocalMetadata == null || v.LocalMetadata.ReleaseDateTag == null ? null : ToScalarValue(v.LocalMetadata.ReleaseDateTag.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReleaseDateTag_Hour", v.LocalMetadata == null || v.LocalMetadata.ReleaseDateTag == null ? null : ToScalarValue(v.LocalMetadata.ReleaseDateTag.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReleaseDateTag_Minute", v.LocalMetadata == null || v.LocalMetadata.ReleaseDateTag == null ? null : ToScalarValue(v.LocalMetadata.ReleaseDateTag.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("LocalMetadata_ReleaseDateTag_Second", v.LocalMetadata == null || v.LocalMetadata.ReleaseDateTag == null ? null : ToScalarValue(v.LocalMetadata.ReleaseDateTag.Second)));
                    // Date belongs to the track itself, not to LocalMetadata. It has a single null
                    // test and is written even when LocalMetadata is missing.
                    parentValues.Add(new KeyValuePair<string, object>("Date_Year", v.Date == null ? null : ToScalarValue(v.Date.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("Date_Month", v.Date == null ? null : ToScalarValue(v.Date.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("Date_Day", v.Date == null ? null : ToScalarValue(v.Date.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("Date_Hour", v.Date == null ? null : ToScalarValue(v.Date.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("Date_Minute", v.Date == null ? null : ToScalarValue(v.Date.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("Date_Second", v.Date == null ? null : ToScalarValue(v.Date.Second)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_AllowStreaming", v.TidalTrackCopyright == null ? null : ToScalarValue(v.TidalTrackCopyright.AllowStreaming)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingStartDate_Year", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingStartDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingStartDate_Month", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingStartDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingStartDate_Day", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingStartDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingStartDate_Hour", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingStartDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingStartDate_Minute", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingStartDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingStartDate_Second", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingStartDate.Second)));
                    // The end-date guard is separate from the start-date guard, so either date can
                    // be absent while the other is stored.
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingEndDate_Year", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingEndDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingEndDate_Month", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingEndDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingEndDate_Day", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingEndDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingEndDate_Hour", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingEndDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingEndDate_Minute", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingEndDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalTrackCopyright_StreamingEndDate_Second", v.TidalTrackCopyright == null || v.TidalTrackCopyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalTrackCopyright.StreamingEndDate.Second)));
                    // ImportDate is required for a LocalTrack. The check sits after the earlier
                    // parent columns are added, but the throw discards that list, so nothing
                    // half-built escapes. Because of this check, the null tests on the ImportDate
                    // columns below are always false in this case.
                    if (v.ImportDate == null)
                        throw Unwritable(recordtype, "ImportDate");
                    // The same ImportDate_ column names are produced by the TrackOverlay case,
                    // where ImportDate is optional. The names must stay identical in both places
                    // if the columns are to line up.
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Year", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Month", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Day", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Hour", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Minute", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Second", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Second)));
                    // Presence marker for R128Data, so an empty R128Data stays distinct from none.
                    // Its loudness columns below map NaN to null in the same way as the gain
                    // columns.
                    parentValues.Add(new KeyValuePair<string, object>("R128Data", v.R128Data == null ? (object)null : (object)(long)1));
                    // Loudness and LoudnessRange go to double.IsNaN directly, without
                    // GetValueOrDefault, unlike the ReplayGain fields. A NaN loudness becomes
                    // null. When R128Data is absent, both columns are null and so is the R128Data
                    // marker.
                    parentValues.Add(new KeyValuePair<string, object>("R128Data_Loudness", v.R128Data == null ? null : double.IsNaN(v.R128Data.Loudness) ? null : ToScalarValue(v.R128Data.Loudness)));
                    parentValues.Add(new KeyValuePair<string, object>("R128Data_LoudnessRange", v.R128Data == null ? null : double.IsNaN(v.R128Data.LoudnessRange) ? null : ToScalarValue(v.R128Data.LoudnessRange)));
                    // Eight child lists for a LocalTrack. The index is the only link to the child
                    // table, so the order must stay: 0 ImageIds, 1 TrackPerformers, 2
                    // TrackComposers, 3 SyncData, 4 LocalMetadata.Credits, 5
                    // LocalMetadata.UserTags, 6 R128Data.TruePeak, 7 R128Data.SamplePeak.
                    var children = new List<KeyValuePair<string, object>[]>[8];
                    // Every child slot gets a fresh list before its loop, so a reader can index 0
                    // through 7 without a null check. An empty source list leaves its slot empty
                    // but present.
                    children[0] = new List<KeyValuePair<string, object>[]>();
                    // ImageIds holds longs, so there is no element null check. Each id becomes a
                    // single-column row named "value".
                    foreach (long nested in v.ImageIds)
                        children[0].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("value", ToScalarValue(nested)) });
                    // Performers and composers are stored at indexes 1 and 2 with the same
                    // single-column row shape, so only the slot index tells them apart.
                    children[1] = new List<KeyValuePair<string, object>[]>();
                    foreach (string nested in v.TrackPerformers)
                    {
                        // A null performer rejects the whole record rather than being skipped, so
                        // the stored list keeps the same length and order as the source.
                        if (nested == null)
                            throw Unwritable(recordtype, "TrackPerformers");
                        // Rows are appended in enumeration order, so a row's position in
                        // children[1] is the performer's position in the source list.
                        children[1].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("value", ToScalarValue(nested)) });
                    }
                    children[2] = new List<KeyValuePair<string, object>[]>();
                    // Composers follow the same rules as performers. A null entry throws with the
                    // path TrackComposers, and each name becomes one value row.
                    foreach (string nested in v.TrackComposers)
                    {
                        if (nested == null)
                            throw Unwritable(recordtype, "TrackComposers");
                        children[2].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("value", ToScalarValue(nested)) });
                    }
                    children[3] = new List<KeyValuePair<string, object>[]>();
                    // Each sync entry is an object, so its row carries three named columns,
                    // BrokerId, item_TrackId and Timestamp, instead of a single value column.
                    foreach (MusicDb.TrackSyncData nested in v.SyncData)
                    {
                        // A null entry must be rejected before the row is built, because building
                        // the row reads three members of the entry.
                        if (nested == null)
                            throw Unwritable(recordtype, "SyncData");
                        // The sync entry's TrackId is written to a column named "item_TrackId",
                        // not "TrackId". The child table's column names must match these keys
                        // exactly.
                        children[3].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("BrokerId", ToScalarValue(nested.BrokerId)), new KeyValuePair<string, object>("item_TrackId", ToScalarValue(nested.TrackId)), new KeyValuePair<string, object>("Timestamp", ToScalarValue(nested.Timestamp)) });
                    }
                    // The list is created even when LocalMetadata is null, so every slot in
                    // children is non-null. An absent parent then yields zero credit rows, not a
                    // missing list.
                    children[4] = new List<KeyValuePair<string, object>[]>();
                    // An existing LocalMetadata with an empty Credits list gives the same empty
                    // children[4] as a missing LocalMetadata. Only the parent's LocalMetadata
                    // marker tells those two cases apart.
                    if (v.LocalMetadata != null)
                        foreach (Eldelin.Msg.Metadata.Credit nested in v.LocalMetadata.Credits)
                        {
                            // The null-element check runs before the Role check. A null credit
                            // reports LocalMetadata.Credits, and a credit without a Role reports
                            // LocalMetadata.Credits.Role, so the path passed to Unwritable names
                            // the exact level that failed.
                            if (nested == null)
                                throw Unwritable(recordtype, "LocalMetadata.Credits");
                            // Role is required on every credit. Type is optional and is stored as
                            // its enum name string, or null when it is unset.
                            if (nested.Role == null)
                                throw Unwritable(recordtype, "LocalMetadata.Credits.Role");
                            // Type is read through .Value only after the null test, so an unset
                            // Type gives null rather than an exception. With Type set, the row
                            // stores the member's name, while PerformerId and Role go through
                            // ToScalarValue.
                            children[4].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("PerformerId", ToScalarValue(nested.PerformerId)), new KeyValuePair<string, object>("Role", ToScalarValue(nested.Role)), new KeyValuePair<string, object>("Type", nested.Type == null ? null : nested.Type.Value.ToString()) });
                        }
                    // Like the credits list, this stays empty rather than null when LocalMetadata
                    // is missing.
                    children[5] = new List<KeyValuePair<string, object>[]>();
                    // User tags become single value rows in slot 5, in source order. A null tag
                    // throws rather than being dropped, which keeps the stored count equal to the
                    // source count.
                    if (v.LocalMetadata != null)
                        foreach (string nested in v.LocalMetadata.UserTags)
                        {
                            if (nested == null)
                                throw Unwritable(recordtype, "LocalMetadata.UserTags");
                            children[5].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("value", ToScalarValue(nested)) });
                        }
                    // Slots 6 and 7 are the only lists here where a missing value is kept as a
                    // null row instead of throwing. The elements are doubles, so NaN is the only
                    // missing-value case they can have.
                    children[6] = new List<KeyValuePair<string, object>[]>();
                    // A NaN peak still gets a row, with a null value. This keeps each remaining
                    // peak at its original position. Take peaks [0.9, NaN, 0.8]: they give three
                    // rows with values 0.9, null and 0.8.
                    if (v.R128Data != null)
                        foreach (double nested in v.R128Data.TruePeak)
                            children[6].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("value", double.IsNaN(nested) ? null : ToScalarValue(nested)) });
                    // SamplePeak is written independently of TruePeak, so the two slots can differ
                    // in length. No column links a sample peak to a true peak; only each row's
                    // position within its own slot is meaningful.
                    children[7] = new List<KeyValuePair<string, object>[]>();
                    // Handled the same way as TruePeak: one row per element, with NaN stored as
                    // null.
                    if (v.R128Data != null)
                        foreach (double nested in v.R128Data.SamplePeak)
                            children[7].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("value", double.IsNaN(nested) ? null : ToScalarValue(nested)) });
                    // Parent is an array of name/value pairs. The column order is: the schema
                    // columns first, then the flattened columns in the order they were added.
                    return new RowSet { Parent = parentValues.ToArray(), Children = children };
                }
                // A catalogue Track has no required field at the parent level. Its required checks
                // all sit on list elements: Credits.Role, LocalizedTitle.Text and null entries
                // inside lists.
                case 1: // Eldelin.Msg.Metadata.Track
                {
                    // As in the other cases, the cast relies on record type 1 arriving with a
                    // Track message. A mismatch throws InvalidCastException.
                    Eldelin.Msg.Metadata.Track v = (Eldelin.Msg.Metadata.Track)msg;
                    var parentValues = new List<KeyValuePair<string, object>>();
                    // The schema-column loop runs with recordtype 1, so Columns and ToColumnValue
                    // return this type's own names and values before the Track-specific flattened
                    // columns are added.
                    var parentColumns = Columns(recordtype);
                    for (int ci = 0; ci < parentColumns.Length; ci++)
                        parentValues.Add(new KeyValuePair<string, object>(parentColumns[ci], ToColumnValue(recordtype, ci, captured, tail)));
                    // PerformanceDates.Type is stored as its ToString name, not a number. Renaming
                    // an enum member therefore changes the stored values.
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_Type", v.PerformanceDates == null ? null : v.PerformanceDates.Type.ToString()));
                    // StartDate and EndDate are guarded on PerformanceDates and on themselves. If
                    // PerformanceDates is present but StartDate is missing, the Type column is
                    // filled and the six StartDate columns are null.
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_StartDate_Year", v.PerformanceDates == null || v.PerformanceDates.StartDate == null ? null : ToScalarValue(v.PerformanceDates.StartDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_StartDate_Month", v.PerformanceDates == null || v.PerformanceDates.StartDate == null ? null : ToScalarValue(v.PerformanceDates.StartDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_StartDate_Day", v.PerformanceDates == null || v.PerformanceDates.StartDate == null ? null : ToScalarValue(v.PerformanceDates.StartDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_StartDate_Hour", v.PerformanceDates == null || v.PerformanceDates.StartDate == null ? null : ToScalarValue(v.PerformanceDates.StartDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_StartDate_Minute", v.PerformanceDates == null || v.PerformanceDates.StartDate == null ? null : ToScalarValue(v.PerformanceDates.StartDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_StartDate_Second", v.PerformanceDates == null || v.PerformanceDates.StartDate == null ? null : ToScalarValue(v.PerformanceDates.StartDate.Second)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_EndDate_Year", v.PerformanceDates == null || v.PerformanceDates.EndDate == null ? null : ToScalarValue(v.PerformanceDates.EndDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_EndDate_Month", v.PerformanceDates == null || v.PerformanceDates.EndDate == null ? null : ToScalarValue(v.PerformanceDates.EndDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_EndDate_Day", v.PerformanceDates == null || v.PerformanceDates.EndDate == null ? null : ToScalarValue(v.PerformanceDates.EndDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_EndDate_Hour", v.PerformanceDates == null || v.PerformanceDates.EndDate == null ? null : ToScalarValue(v.PerformanceDates.EndDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_EndDate_Minute", v.PerformanceDates == null || v.PerformanceDates.EndDate == null ? null : ToScalarValue(v.PerformanceDates.EndDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceDates_EndDate_Second", v.PerformanceDates == null || v.PerformanceDates.EndDate == null ? null : ToScalarValue(v.PerformanceDates.EndDate.Second)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData", v.TidalData == null ? (object)null : (object)(long)1));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_AllowStreaming", v.TidalData == null || v.TidalData.Copyright == null ? null : ToScalarValue(v.TidalData.Copyright.AllowStreaming)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingStartDate_Year", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingStartDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingStartDate_Month", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingStartDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingStartDate_Day", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingStartDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingStartDate_Hour", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingStartDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingStartDate_Minute", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingStartDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingStartDate_Second", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingStartDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingStartDate.Second)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingEndDate_Year", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingEndDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingEndDate_Month", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingEndDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingEndDate_Day", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingEndDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingEndDate_Hour", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingEndDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingEndDate_Minute", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingEndDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("TidalData_Copyright_StreamingEndDate_Second", v.TidalData == null || v.TidalData.Copyright == null || v.TidalData.Copyright.StreamingEndDate == null ? null : ToScalarValue(v.TidalData.Copyright.StreamingEndDate.Second)));
                    // The format is stored as its ToString name, like the other enum columns. The
                    // numeric format fields use ToScalarValue.
                    parentValues.Add(new KeyValuePair<string, object>("TrackFormat_Format", v.TrackFormat == null ? null : v.TrackFormat.Format.ToString()));
                    // Each numeric format column is null only when TrackFormat itself is null. A
                    // present TrackFormat always passes every field to ToScalarValue.
                    parentValues.Add(new KeyValuePair<string, object>("TrackFormat_SampleRate", v.TrackFormat == null ? null : ToScalarValue(v.TrackFormat.SampleRate)));
                    parentValues.Add(new KeyValuePair<string, object>("TrackFormat_BitsPerSample", v.TrackFormat == null ? null : ToScalarValue(v.TrackFormat.BitsPerSample)));
                    parentValues.Add(new KeyValuePair<string, object>("TrackFormat_Channels", v.TrackFormat == null ? null : ToScalarValue(v.TrackFormat.Channels)));
                    parentValues.Add(new KeyValuePair<string, object>("TrackFormat_MQAOriginalSampleRate", v.TrackFormat == null ? null : ToScalarValue(v.TrackFormat.MQAOriginalSampleRate)));
                    // Six child lists for a catalogue Track, in this index order: 0
                    // SourceTrackIds, 1 Credits, 2 PartIds, 3 LocalizedTitle, 4 LocalizedTitle
                    // languages, 5 PerformanceDates.Dates.
                    var children = new List<KeyValuePair<string, object>[]>[6];
                    // Slot 0 holds SourceTrackIds and slot 2 holds PartIds. Both are Sooid lists
                    // stored as one value row per element, so the slot index is all that separates
                    // them.
                    children[0] = new List<KeyValuePair<string, object>[]>();
                    // Sooid values go through ToScalarValue with no null check on each element.
                    foreach (Sooid nested in v.SourceTrackIds)
                        children[0].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("value", ToScalarValue(nested)) });
                    children[1] = new List<KeyValuePair<string, object>[]>();
                    // Track credits use the same three-column row as LocalTrack credits. The paths
                    // given to Unwritable start with Credits, not LocalMetadata.Credits, so an
                    // error names the list that actually failed.
                    foreach (Eldelin.Msg.Metadata.Credit nested in v.Credits)
                    {
                        if (nested == null)
                            throw Unwritable(recordtype, "Credits");
                        if (nested.Role == null)
                            throw Unwritable(recordtype, "Credits.Role");
                        children[1].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("PerformerId", ToScalarValue(nested.PerformerId)), new KeyValuePair<string, object>("Role", ToScalarValue(nested.Role)), new KeyValuePair<string, object>("Type", nested.Type == null ? null : nested.Type.Value.ToString()) });
                    }
                    children[2] = new List<KeyValuePair<string, object>[]>();
                    // Each PartIds element goes to ToScalarValue in source order. As with
                    // SourceTrackIds, no element is checked for null.
                    foreach (Sooid nested in v.PartIds)
                        children[2].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("value", ToScalarValue(nested)) });
                    children[3] = new List<KeyValuePair<string, object>[]>();
                    // Both lists are created before the loop because titles and their languages
                    // are filled in the same pass.
                    children[4] = new List<KeyValuePair<string, object>[]>();
                    {
                        // lti is the 0-based position of the title within LocalizedTitle, and it
                        // is written to each language row as parent_ord. Take titles A with
                        // languages en and fr, and B with language de. Title rows A and B are
                        // written, and the language rows are (0, en), (0, fr) and (1, de).
                        int lti = 0;
                        // Title rows in children[3] follow the enumeration order of
                        // LocalizedTitle, and lti counts the same way. Any change that adds a
                        // title row without advancing lti, or the reverse, would make parent_ord
                        // point at the wrong title.
                        foreach (Eldelin.Msg.Metadata.LocalizedText nested in v.LocalizedTitle)
                        {
                            // A null title throws before its languages are reached, so no language
                            // row can refer to a title without its own row.
                            if (nested == null)
                                throw Unwritable(recordtype, "LocalizedTitle");
                            // Text is required on each title. SortKey and IsNative are written as
                            // they are.
                            if (nested.Text == null)
                                throw Unwritable(recordtype, "LocalizedTitle.Text");
                            // The title row is added before its languages are walked. By the time
                            // a language row records parent_ord, the title it refers to already
                            // sits at that index in children[3].
                            children[3].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("Text", ToScalarValue(nested.Text)), new KeyValuePair<string, object>("SortKey", ToScalarValue(nested.SortKey)), new KeyValuePair<string, object>("IsNative", ToScalarValue(nested.IsNative)) });
                            // Languages are flattened into their own child list. They point back
                            // to their title only through parent_ord, not through a nested
                            // structure.
                            foreach (string nestedLang in nested.Languages)
                            {
                                // A null language throws with the path LocalizedTitle.Languages.
                                // Rows already built for earlier titles are discarded along with
                                // the rest of the result.
                                if (nestedLang == null)
                                    throw Unwritable(recordtype, "LocalizedTitle.Languages");
                                // parent_ord is stored as a long, the same type the presence
                                // markers use. The language string itself goes through
                                // ToScalarValue.
                                children[4].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("parent_ord", (long)lti), new KeyValuePair<string, object>("value", ToScalarValue(nestedLang)) });
                            }
                            // The increment comes after the languages of this title, so parent_ord
                            // matches the index of the title row just added to children[3].
                            lti++;
                        }
                    }
                    // The list is left empty when PerformanceDates is null. Each date becomes a
                    // six-column row, Year to Second.
                    children[5] = new List<KeyValuePair<string, object>[]>();
                    // Performance date rows carry no parent_ord, because PerformanceDates is a
                    // single object and every date in slot 5 belongs to it.
                    if (v.PerformanceDates != null)
                        foreach (Eldelin.Msg.Common.DateTime nested in v.PerformanceDates.Dates)
                        {
                            if (nested == null)
                                throw Unwritable(recordtype, "PerformanceDates.Dates");
                            // A date row is written whatever its parts hold. Only a null date
                            // object throws, with the path PerformanceDates.Dates.
                            children[5].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("Year", ToScalarValue(nested.Year)), new KeyValuePair<string, object>("Month", ToScalarValue(nested.Month)), new KeyValuePair<string, object>("Day", ToScalarValue(nested.Day)), new KeyValuePair<string, object>("Hour", ToScalarValue(nested.Hour)), new KeyValuePair<string, object>("Minute", ToScalarValue(nested.Minute)), new KeyValuePair<string, object>("Second", ToScalarValue(nested.Second)) });
                        }
                    // Children has length 6 here, 8 for a LocalTrack and 3 for a TrackOverlay.
                    // Code reading the RowSet must know the record type to tell what each slot
                    // means.
                    return new RowSet { Parent = parentValues.ToArray(), Children = children };
                }
                // A TrackOverlay has no required scalar fields. ImportDate and the performance
                // dates are optional here, unlike ImportDate for a LocalTrack.
                case 40: // MusicDb.TrackOverlay
                {
                    // The cast relies on record type 40 arriving with a TrackOverlay. The schema
                    // loop then fills this type's columns before the flattened dates.
                    MusicDb.TrackOverlay v = (MusicDb.TrackOverlay)msg;
                    var parentValues = new List<KeyValuePair<string, object>>();
                    var parentColumns = Columns(recordtype);
                    for (int ci = 0; ci < parentColumns.Length; ci++)
                        parentValues.Add(new KeyValuePair<string, object>(parentColumns[ci], ToColumnValue(recordtype, ci, captured, tail)));
                    // These columns share their names with the LocalTrack ImportDate columns, but
                    // here the null test can be true. An overlay with no ImportDate gives six
                    // nulls instead of a throw.
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Year", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Month", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Day", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Hour", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Minute", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("ImportDate_Second", v.ImportDate == null ? null : ToScalarValue(v.ImportDate.Second)));
                    // The overlay's performance dates sit at the top level, so their columns have
                    // no LocalMetadata_ prefix, unlike the LocalTrack columns for the same dates.
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceStartDate_Year", v.PerformanceStartDate == null ? null : ToScalarValue(v.PerformanceStartDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceStartDate_Month", v.PerformanceStartDate == null ? null : ToScalarValue(v.PerformanceStartDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceStartDate_Day", v.PerformanceStartDate == null ? null : ToScalarValue(v.PerformanceStartDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceStartDate_Hour", v.PerformanceStartDate == null ? null : ToScalarValue(v.PerformanceStartDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceStartDate_Minute", v.PerformanceStartDate == null ? null : ToScalarValue(v.PerformanceStartDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceStartDate_Second", v.PerformanceStartDate == null ? null : ToScalarValue(v.PerformanceStartDate.Second)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceEndDate_Year", v.PerformanceEndDate == null ? null : ToScalarValue(v.PerformanceEndDate.Year)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceEndDate_Month", v.PerformanceEndDate == null ? null : ToScalarValue(v.PerformanceEndDate.Month)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceEndDate_Day", v.PerformanceEndDate == null ? null : ToScalarValue(v.PerformanceEndDate.Day)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceEndDate_Hour", v.PerformanceEndDate == null ? null : ToScalarValue(v.PerformanceEndDate.Hour)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceEndDate_Minute", v.PerformanceEndDate == null ? null : ToScalarValue(v.PerformanceEndDate.Minute)));
                    parentValues.Add(new KeyValuePair<string, object>("PerformanceEndDate_Second", v.PerformanceEndDate == null ? null : ToScalarValue(v.PerformanceEndDate.Second)));
                    // Three child lists, in this index order: 0 Tags, 1 AddCredits, 2
                    // RemoveCredits.
                    var children = new List<KeyValuePair<string, object>[]>[3];
                    children[0] = new List<KeyValuePair<string, object>[]>();
                    // Overlay tags become one value row each, in source order. A null tag aborts
                    // the whole record with the path Tags.
                    foreach (string nested in v.Tags)
                    {
                        if (nested == null)
                            throw Unwritable(recordtype, "Tags");
                        children[0].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("value", ToScalarValue(nested)) });
                    }
                    children[1] = new List<KeyValuePair<string, object>[]>();
                    // Added credits use the same row shape and rules as the other credit lists:
                    // PerformerId, a required Role, and Type as an enum name or null.
                    foreach (Eldelin.Msg.Metadata.Credit nested in v.AddCredits)
                    {
                        // The null-element check comes before the Role check, so each failure
                        // names exactly one level, either AddCredits or AddCredits.Role.
                        if (nested == null)
                            throw Unwritable(recordtype, "AddCredits");
                        if (nested.Role == null)
                            throw Unwritable(recordtype, "AddCredits.Role");
                        // Type is written as the enum member's name only when it is set. An added
                        // credit with no Type has null in its Type column.
                        children[1].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("PerformerId", ToScalarValue(nested.PerformerId)), new KeyValuePair<string, object>("Role", ToScalarValue(nested.Role)), new KeyValuePair<string, object>("Type", nested.Type == null ? null : nested.Type.Value.ToString()) });
                    }
                    children[2] = new List<KeyValuePair<string, object>[]>();
                    // Removed credits keep their own list index, 2, so the add and remove lists
                    // never mix.
                    foreach (Eldelin.Msg.Metadata.Credit nested in v.RemoveCredits)
                    {
                        if (nested == null)
                            throw Unwritable(recordtype, "RemoveCredits");
                        if (nested.Role == null)
                            throw Unwritable(recordtype, "RemoveCredits.Role");
                        // The row shape matches slot 1 exactly, so a removal row and an addition
                        // row differ only by their slot index.
                        children[2].Add(new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("PerformerId", ToScalarValue(nested.PerformerId)), new KeyValuePair<string, object>("Role", ToScalarValue(nested.Role)), new KeyValuePair<string, object>("Type", nested.Type == null ? null : nested.Type.Value.ToString()) });
                    }
                    // Overlay lists hold only strings and credits, so there is no NaN handling
                    // here. Every element either throws on null or is written through
                    // ToScalarValue.
                    return new RowSet { Parent = parentValues.ToArray(), Children = children };
                }
                // The exception carries the rejected byte as its actual value, so the caller can
                // see which type was passed. Record types 20, 1 and 40 never get here.
                default:
                    // Reached only for record types with no case above, after Capture has already
                    // run.
                    throw new ArgumentOutOfRangeException("recordtype", recordtype, "not a record type with value or list members");
            }
        }
    }
}
