/*
 * Maps three promoted music record types, identified by the byte codes 20, 1 and 40, to the
 * relational layout they are stored in: the header table and its deep columns, a `_blob` companion
 * table, and ordered child tables. On the write side, Capture lifts a message's fields into a
 * slot-ordered array, and ToColumnValue turns each slot into a storable value, with key
 * identifiers written in key-tail form. On the read side, RowsSelect and ChildSelect produce the
 * statements, and ChildCountIndex locates each child's `_count` column in the header row.
 * CheckChildCounts then checks that the rows read for each child match that count. Every per-type
 * lookup must stay in step with the others, since they share the same slot, child and column
 * orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Messaging;

namespace Zalsabex.Broker.Music;

/// Promoted music record types: which of their fields live in deep columns, and how to get from a
/// message to those columns and back.
internal static partial class PromotedAccessors
{
   /// <summary>
   /// Name of the column that holds a record's serialized body, as opposed to its deep columns.
   /// </summary>
   public const string BlobColumn = "Blob";
   /// <summary>
   /// A fixed 64-character hexadecimal string constant that is exposed as part of this layout
   /// description.
   /// </summary>
   public const string SetDigest = "b87e22818ebef83bdda5bb55383682ef4977e02ff0dec87cb0bc2ef01dc51314";
   /// <summary>
   /// Name of the ordering column in every child table; each ChildSelect statement sorts its rows
   /// by this column so that list elements come back in their stored order.
   /// </summary>
   public const string OrdColumn = "ord";

   /// <summary>
   /// Exactly the three codes 20, 1 and 40 answer true. Every other per-type lookup here has a case
   /// for these three codes and falls back to null, zero, -1, an empty array or an exception for
   /// any other code.
   /// </summary>
   public static bool IsPromoted(byte recordtype)
   {
      switch (recordtype)
      {
         case 20: // LocalTrack
         case 1:  // MetadataTrack
         case 40: // TrackOverlay
            return true;
         default:
            return false;
      }
   }

   /// The deep table a promoted type writes.
   public static string TableName(byte recordtype)
   {
      // Only promoted types have a deep table, so any other code yields null rather than a name.
      switch (recordtype)
      {
         case 20: return "localtrack";
         case 1:  return "metadatatrack";
         case 40: return "trackoverlay";
         default: return null;
      }
   }

   /// The serialized type name of a promoted record type.
   public static string MessageTypeName(byte recordtype)
   {
      switch (recordtype)
      {
         case 20: return "MusicDb.LocalTrack";
         case 1:  return "Eldelin.Msg.Metadata.Track";
         case 40: return "MusicDb.TrackOverlay";
         default: return null;
      }
   }

   /// A deep column value as a scalar: null stays null, an identifier becomes its bytes and an
   /// enum becomes its name.
   private static object ToScalarValue(object v)
   {
      // Checks are ordered so that identifier types are turned into bytes before the general enum
      // test; any other value, such as a number, string or byte array, is returned as it was
      // passed in.
      if (v == null) return null;
      if (v is Sooid) return ((Sooid)v).ToByteArray();
      if (v is Guid) return ((Guid)v).ToByteArray();
      // Enum.ToString gives the member name for a defined value, so the column stores names like
      // "Flac" rather than their numbers; ParseEnum reverses this on read.
      var e = v as Enum; if (e != null) return e.ToString();
      return v;
   }

   /// A key identifier as the key-tail shape the deep table stores it in: its length as an int32,
   /// then its bytes.
   public static byte[] ToKeyTail(object v)
   {
      // A null key stays null, so an unset optional foreign key becomes a NULL column rather than
      // an empty tail.
      if (v == null) return null;
      // The cast requires the value to be a Sooid; any other non-null type throws
      // InvalidCastException here.
      var id = (Sooid)v; int n = id.ArrayLength;
      var tail = new byte[4 + n];
      // Writes the length in BitConverter's machine byte order. For example, a 12-byte identifier
      // gives a 16-byte tail: bytes 0–3 hold 12, and bytes 4–15 hold the identifier.
      System.BitConverter.TryWriteBytes(tail.AsSpan(0, 4), n);
      // Copies the identifier's bytes after the 4-byte length prefix, which is the offset
      // FromKeyTail skips on read.
      id.CopyTo(tail, 4);
      return tail;
   }

   /// A slot-ordered value for a deep column; `null` when a field of a promoted type carries a
   /// double NaN. Slot 0 takes `tail` as it is.
   public static object ToColumnValue(byte recordtype, int slot, object[] values, byte[] tail)
   {
      // Slot 0 is the record's own key, so the caller's ready-made tail is used, and whatever
      // values[0] holds is ignored.
      if (slot == 0) return tail;
      var raw = values[slot];
      // A NaN is checked before any other conversion, so a NaN double in any slot becomes NULL
      // instead of being stored as a number.
      if (raw is double && double.IsNaN((double)raw))
      {
         // These are the three promoted codes, so for any type this method is used with, a NaN
         // always reaches `return null`.
         if (recordtype == 20 || recordtype == 1 || recordtype == 40)
            return null;
      }
      // A foreign-key slot is stored in the same length-prefixed tail form as slot 0, so that a
      // join can compare it byte for byte with the referenced table's key column. Example:
      // LocalTrack slot 64, AlbumId, goes through ToKeyTail, while slot 15, Title, goes through
      // ToScalarValue.
      if (IsForeignKeySlot(recordtype, slot))
         return ToKeyTail(values[slot]);
      return ToScalarValue(values[slot]);
   }

   /// <summary>
   /// Slot indexes refer to positions in Columns(recordtype) and in Capture's array. LocalTrack's
   /// AlbumId is the last of its 65 columns, at slot 64, and MetadataTrack's AlbumId is the last of
   /// its 36 columns, at slot 35. TrackOverlay has no slot that takes the key-tail form.
   /// </summary>
   public static bool IsForeignKeySlot(byte recordtype, int slot)
   {
      switch (recordtype)
      {
         // If a column is inserted before AlbumId, this index has to shift along with Columns,
         // Capture and RowsSelect.
         case 20: return slot == 64; // AlbumId
         case 1:  return slot == 35; // AlbumId
         case 40: return false;
         default: return false;
      }
   }

   /// The deep columns of a promoted record type, in slot order.
   public static string[] Columns(byte recordtype)
   {
      // The arrays must match Capture's output element for element, and they also match the
      // leading columns of RowsSelect. A new array is returned on each call, so a caller may
      // change it without affecting later calls.
      switch (recordtype)
      {
         case 20: // LocalTrack
            return new[] { "TrackId", "ModificationTime", "FileKey", "StorageBackendId", "ClumpingVersion", "LengthMs", "IsDeleted", "Signature", "Timestamp", "InternalCreateTimestamp", "CreationTime", "FileSize", "AlbumMainPerformer", "TrackMainPerformer", "AlbumTitle", "Title", "UserVisiblePath", "ClumpingPath", "MediaNumber", "TrackNumber", "MediaNumberFromFilename", "TrackNumberFromFilename", "IsPodcast", "IsRadioBan", "IsAudioBook", "EffectiveComputeVersion", "EffectiveComputeHash", "ComputedPerformanceId", "MungedPartName", "MungedSectionName", "DuplicateOf", "TagExtractVersion", "MetadataTrackId", "MetadataLookupStatus", "MetadataLookupClumpId", "MetadataLookupStatusTimestamp", "MetadataUpdateTimestamp", "MetadataLookupAttemptCount", "IsCorrupt", "AlbumServiceId", "ServiceId", "AlbumMainPerformerServiceId", "AnalysisVersion", "NoiseStartMs", "NoiseEndMs", "Gain", "Peak", "IsDts", "MQASampleRate", "AnalysisUsedAnalysisService", "StreamAnalysisFrameCount", "Format", "SampleRate", "BitsPerSample", "Channels", "ChannelLayout", "FrameCount", "BitRate", "OrganizedStorageHash", "OrganizedStorageVersion", "TrackSettingsSeq", "ClumpingSettingsSeq", "ComputeSettingsSeq", "Waveform", "AlbumId" };
         case 1:  // MetadataTrack
            return new[] { "TrackId", "ZalsabexTrackId", "ZalsabexRecordingId", "TrackNumber", "MediaNumber", "MediaCount", "Title", "Version", "LengthSeconds", "WorkName", "PartName", "SectionName", "LyricsId", "HasLyrics", "HasLRC", "IsPick", "IsPerformerPick", "Rating", "IsLive", "IsBonusTrack", "IsRemix", "IsMultimedia", "ContainsExplicitContent", "PerformanceId", "PerformanceLocation", "WorkSequenceNumber", "IsStreamable", "TrackGain", "TrackPeak", "ContentHash", "Timestamp", "Popularity", "Weight", "Isrc", "MediaTitle", "AlbumId" };
         case 40: // TrackOverlay
            return new[] { "TrackId", "Timestamp", "ClumpIdOverride", "ClearBaseMetadataTrackId", "MetadataTrackId", "SourceMetadataAlbumId", "ClearBasePerformanceId", "PerformanceId", "Title", "PreferLocalTitle", "PreferLocalTrackNumber", "TrackNumber", "PreferLocalMediaNumber", "MediaNumber", "ClearBaseIsPick", "IsPick", "ClearBaseContainsExplicitContent", "ContainsExplicitContent", "ClearBaseIsLive", "IsLive", "PreferLocalIsLive", "ClearBaseCredits", "ClearBaseLyrics", "PreferLocalLyrics", "ClearBaseLRC", "PreferLocalLRC", "ClearBasePerformanceLocation", "PerformanceLocation", "PreferLocalPerformanceLocation", "ClearBasePerformanceStartDate", "PreferLocalPerformanceStartDate", "ClearBasePerformanceEndDate", "PreferLocalPerformanceEndDate", "IsUserHidden", "ZalsabexMemberAlbumId" };
         default: return Array.Empty<string>();
      }
   }

   /// The deep-column values of a message: Columns' values in slot order.
   public static object[] Capture(byte recordtype, IMessage msg)
   {
      // Each case casts msg to its concrete message type, so passing a message of a different type
      // than recordtype throws InvalidCastException before anything is captured.
      switch (recordtype)
      {
         case 20:
         {
            // LocalTrack gives 65 values, one for each name in Columns(20). Its IsDeleted value is
            // replaced by its type's default when unset, so that slot is never null.
            var m = (MusicDb.LocalTrack)msg;
            return new object[] {
               m.TrackId,
               m.ModificationTime,
               m.FileKey,
               m.StorageBackendId,
               m.ClumpingVersion,
               m.LengthMs,
               m.IsDeleted.GetValueOrDefault(),
               m.Signature,
               m.Timestamp,
               m.InternalCreateTimestamp,
               m.CreationTime,
               m.FileSize,
               m.AlbumMainPerformer,
               m.TrackMainPerformer,
               m.AlbumTitle,
               m.Title,
               m.UserVisiblePath,
               m.ClumpingPath,
               m.MediaNumber,
               m.TrackNumber,
               m.MediaNumberFromFilename,
               m.TrackNumberFromFilename,
               m.IsPodcast,
               m.IsRadioBan,
               m.IsAudioBook,
               m.EffectiveComputeVersion,
               m.EffectiveComputeHash,
               m.ComputedPerformanceId,
               m.MungedPartName,
               m.MungedSectionName,
               m.DuplicateOf,
               m.TagExtractVersion,
               m.MetadataTrackId,
               m.MetadataLookupStatus,
               m.MetadataLookupClumpId,
               m.MetadataLookupStatusTimestamp,
               m.MetadataUpdateTimestamp,
               m.MetadataLookupAttemptCount,
               m.IsCorrupt,
               m.AlbumServiceId,
               m.ServiceId,
               m.AlbumMainPerformerServiceId,
               m.AnalysisVersion,
               m.NoiseStartMs,
               m.NoiseEndMs,
               m.Gain,
               m.Peak,
               m.IsDts,
               m.MQASampleRate,
               m.AnalysisUsedAnalysisService,
               m.StreamAnalysisFrameCount,
               m.Format,
               m.SampleRate,
               m.BitsPerSample,
               m.Channels,
               m.ChannelLayout,
               m.FrameCount,
               m.BitRate,
               m.OrganizedStorageHash,
               m.OrganizedStorageVersion,
               m.TrackSettingsSeq,
               m.ClumpingSettingsSeq,
               m.ComputeSettingsSeq,
               m.Waveform,
               m.AlbumId,
            };
         }
         // MetadataTrack gives 36 values, and its Title must be set.
         case 1:
         {
            var m = (Eldelin.Msg.Metadata.Track)msg;
            // Title is checked before the array is built, so a message without a title fails with
            // Unwritable instead of reaching the writer with a null in a column that cannot take
            // one.
            if (m.Title == null)
               throw Unwritable(recordtype, nameof(m.Title));
            return new object[] {
               m.TrackId,
               m.ZalsabexTrackId,
               m.ZalsabexRecordingId,
               m.TrackNumber,
               m.MediaNumber,
               m.MediaCount,
               m.Title,
               m.Version,
               m.LengthSeconds,
               m.WorkName,
               m.PartName,
               m.SectionName,
               m.LyricsId,
               m.HasLyrics,
               m.HasLRC,
               m.IsPick,
               m.IsPerformerPick,
               m.Rating,
               m.IsLive,
               m.IsBonusTrack,
               m.IsRemix,
               m.IsMultimedia,
               m.ContainsExplicitContent,
               m.PerformanceId,
               m.PerformanceLocation,
               m.WorkSequenceNumber,
               m.IsStreamable,
               m.TrackGain,
               m.TrackPeak,
               m.ContentHash,
               m.Timestamp,
               m.Popularity,
               m.Weight,
               m.Isrc,
               m.MediaTitle,
               m.AlbumId,
            };
         }
         case 40:
         {
            // TrackOverlay gives 35 values, which are copied as they are, with no null checks.
            var m = (MusicDb.TrackOverlay)msg;
            return new object[] {
               m.TrackId,
               m.Timestamp,
               m.ClumpIdOverride,
               m.ClearBaseMetadataTrackId,
               m.MetadataTrackId,
               m.SourceMetadataAlbumId,
               m.ClearBasePerformanceId,
               m.PerformanceId,
               m.Title,
               m.PreferLocalTitle,
               m.PreferLocalTrackNumber,
               m.TrackNumber,
               m.PreferLocalMediaNumber,
               m.MediaNumber,
               m.ClearBaseIsPick,
               m.IsPick,
               m.ClearBaseContainsExplicitContent,
               m.ContainsExplicitContent,
               m.ClearBaseIsLive,
               m.IsLive,
               m.PreferLocalIsLive,
               m.ClearBaseCredits,
               m.ClearBaseLyrics,
               m.PreferLocalLyrics,
               m.ClearBaseLRC,
               m.PreferLocalLRC,
               m.ClearBasePerformanceLocation,
               m.PerformanceLocation,
               m.PreferLocalPerformanceLocation,
               m.ClearBasePerformanceStartDate,
               m.PreferLocalPerformanceStartDate,
               m.ClearBasePerformanceEndDate,
               m.PreferLocalPerformanceEndDate,
               m.IsUserHidden,
               m.ZalsabexMemberAlbumId,
            };
         }
         // Unlike the lookup methods, which return null or empty for an unknown code, capturing
         // throws, because no column layout exists for such a type.
         default:
            throw new ArgumentOutOfRangeException(nameof(recordtype), recordtype, "not a promoted record type");
      }
   }

   /// A key-tail value back to its identifier: the bytes after the int32 length.
   static Sooid FromKeyTail(object v)
   {
      // The 4-byte length prefix is not read; the identifier length is taken from the array
      // instead. For example, a 16-byte tail gives a Sooid built from bytes 4 through 15.
      var b = (byte[])v;
      // A value shorter than 4 bytes, or one that is not a byte array, cannot be read here.
      return new Sooid(b, 4, b.Length - 4);
   }

   /// An identifier column's bytes, read directly.
   static Sooid FromSooidBytes(object v) { var b = (byte[])v; return new Sooid(b, 0, b.Length); }

   /// <summary>
   /// Raised for values that are present but unusable, such as an enum name that does not parse, or
   /// a child count that does not match its rows.
   /// </summary>
   static InvalidOperationException Corrupt(byte recordtype, string column)
      => new InvalidOperationException($"[music/db] a row of record type {recordtype} is corrupt: column '{column}' does not hold a value its field can take");

   /// Thrown when an enum column holds a name this build does not know.
   [Serializable] public class UnknownEnumNameException : InvalidOperationException
   { public UnknownEnumNameException(string message) : base(message) { } }
   /// <summary>
   /// Because UnknownEnumNameException derives from InvalidOperationException, a caller that
   /// catches InvalidOperationException also catches this case.
   /// </summary>
   static UnknownEnumNameException UnknownEnumName(byte recordtype, string column)
      => new UnknownEnumNameException($"[music/db] a row of record type {recordtype}: column '{column}' holds an enum name this build does not know");

   /// <summary>
   /// Parses a stored enum name, which is the form ToScalarValue writes, back into T.
   /// </summary>
   static T ParseEnum<T>(byte recordtype, object v, string column) where T : struct
   {
      T e;
      // The value must be a string, or the cast throws. A null string or an unknown name makes
      // TryParse return false, which raises Corrupt. Enum.TryParse also accepts a numeric string,
      // and that parses without error.
      if (!Enum.TryParse((string)v, out e))
         throw Corrupt(recordtype, column);
      return e;
   }

   /// <summary>
   /// Used on read when a column that must hold a value comes back NULL.
   /// </summary>
   static InvalidOperationException NullColumn(byte recordtype, string column)
      => new InvalidOperationException($"[music/db] a row of record type {recordtype} has NULL in column '{column}', which its declaration or its message field does not allow");
   /// <summary>
   /// Used on write, as Capture does for MetadataTrack's Title, before any row is produced.
   /// </summary>
   static InvalidOperationException Unwritable(byte recordtype, string field)
      => new InvalidOperationException($"[music/db] a message of record type {recordtype} cannot be written as rows: '{field}' is null, and its column cannot hold a null");

   /// <summary>
   /// Only LocalTrack (20) and TrackOverlay (40) answer true. MetadataTrack (1) is promoted and has
   /// a blob table, but it answers false here.
   /// </summary>
   public static bool CoversEveryField(byte recordtype)
   {
      switch (recordtype)
      {
         case 20: case 40:
            return true;
         default:
            return false;
      }
   }

   /// The `_blob` companion table of a promoted record type.
   public static string BlobTable(byte recordtype)
   {
      // The names are the deep table name from TableName with "_blob" appended.
      switch (recordtype)
      {
         case 20: return "localtrack_blob";
         case 1:  return "metadatatrack_blob";
         case 40: return "trackoverlay_blob";
         default: return null;
      }
   }

   /// Record types that have a `_blob` companion table.
   public static bool HasSideBlob(byte recordtype)
   {
      // All three promoted types have a blob companion, so this answers the same as IsPromoted.
      switch (recordtype)
      {
         case 20: case 1: case 40:
            return true;
         default:
            return false;
      }
   }

   /// Tables of `recordtype`'s child rows in child order.
   public static string[] ChildTables(byte recordtype)
   {
      // The array index is the child number that ChildSelect, ChildColumnCount, ChildCountColumn
      // and ChildCountIndex take, so all five must list children in the same order. Each name
      // starts with the parent's table name.
      switch (recordtype)
      {
         case 20: // LocalTrack
            return new[] { "localtrack_imageids", "localtrack_trackperformers", "localtrack_trackcomposers", "localtrack_syncdata", "localtrack_localmetadata_credits", "localtrack_localmetadata_usertags", "localtrack_r128data_truepeak", "localtrack_r128data_samplepeak" };
         case 1: // MetadataTrack
            return new[] { "metadatatrack_sourcetrackids", "metadatatrack_credits", "metadatatrack_partids", "metadatatrack_localizedtitle", "metadatatrack_localizedtitle_languages", "metadatatrack_performancedates_dates" };
         case 40: // TrackOverlay
            return new[] { "trackoverlay_tags", "trackoverlay_addcredits", "trackoverlay_removecredits" };
         default:
            return Array.Empty<string>();
      }
   }

   /// The scalar SELECT for one row by its header id (@pk), naming every column in record order.
   public static string RowsSelect(byte recordtype)
   {
      // Each statement lists the type's deep columns in Columns order first, then its flattened
      // nested fields, and ends with one `_count` column per child table in ChildTables order. The
      // statement binds one parameter, @pk, which is compared to TrackId.
      switch (recordtype)
      {
         case 20: // LocalTrack
            // LocalTrack reads 147 columns. The 65 deep columns sit at 0–64, and the eight child
            // counts at 139–146.
            return "SELECT \"TrackId\", \"ModificationTime\", \"FileKey\", \"StorageBackendId\", \"ClumpingVersion\", \"LengthMs\", \"IsDeleted\", \"Signature\", \"Timestamp\", \"InternalCreateTimestamp\", \"CreationTime\", \"FileSize\", \"AlbumMainPerformer\", \"TrackMainPerformer\", \"AlbumTitle\", \"Title\", \"UserVisiblePath\", \"ClumpingPath\", \"MediaNumber\", \"TrackNumber\", \"MediaNumberFromFilename\", \"TrackNumberFromFilename\", \"IsPodcast\", \"IsRadioBan\", \"IsAudioBook\", \"EffectiveComputeVersion\", \"EffectiveComputeHash\", \"ComputedPerformanceId\", \"MungedPartName\", \"MungedSectionName\", \"DuplicateOf\", \"TagExtractVersion\", \"MetadataTrackId\", \"MetadataLookupStatus\", \"MetadataLookupClumpId\", \"MetadataLookupStatusTimestamp\", \"MetadataUpdateTimestamp\", \"MetadataLookupAttemptCount\", \"IsCorrupt\", \"AlbumServiceId\", \"ServiceId\", \"AlbumMainPerformerServiceId\", \"AnalysisVersion\", \"NoiseStartMs\", \"NoiseEndMs\", \"Gain\", \"Peak\", \"IsDts\", \"MQASampleRate\", \"AnalysisUsedAnalysisService\", \"StreamAnalysisFrameCount\", \"Format\", \"SampleRate\", \"BitsPerSample\", \"Channels\", \"ChannelLayout\", \"FrameCount\", \"BitRate\", \"OrganizedStorageHash\", \"OrganizedStorageVersion\", \"TrackSettingsSeq\", \"ClumpingSettingsSeq\", \"ComputeSettingsSeq\", \"Waveform\", \"AlbumId\", \"LocalMetadata\", \"LocalMetadata_Title\", \"LocalMetadata_IsTitleReal\", \"LocalMetadata_MediaNumber\", \"LocalMetadata_TrackNumber\", \"LocalMetadata_MQASampleRate\", \"LocalMetadata_WorkTag\", \"LocalMetadata_PartTag\", \"LocalMetadata_SectionTag\", \"LocalMetadata_WorkIdTag\", \"LocalMetadata_PerformanceLocation\", \"LocalMetadata_IsLive\", \"LocalMetadata_AlbumTitleTag\", \"LocalMetadata_DiscSubtitleTag\", \"LocalMetadata_Lyrics\", \"LocalMetadata_LRC\", \"LocalMetadata_ImportDateTag_Year\", \"LocalMetadata_ImportDateTag_Month\", \"LocalMetadata_ImportDateTag_Day\", \"LocalMetadata_ImportDateTag_Hour\", \"LocalMetadata_ImportDateTag_Minute\", \"LocalMetadata_ImportDateTag_Second\", \"LocalMetadata_ReplayGainData\", \"LocalMetadata_ReplayGainData_TrackGainDb\", \"LocalMetadata_ReplayGainData_TrackPeakLinear\", \"LocalMetadata_ReplayGainData_AlbumGainDb\", \"LocalMetadata_ReplayGainData_AlbumPeakLinear\", \"LocalMetadata_ReplayGainData_ReferenceLoudnessLUFS\", \"LocalMetadata_PerformanceStartDate_Year\", \"LocalMetadata_PerformanceStartDate_Month\", \"LocalMetadata_PerformanceStartDate_Day\", \"LocalMetadata_PerformanceStartDate_Hour\", \"LocalMetadata_PerformanceStartDate_Minute\", \"LocalMetadata_PerformanceStartDate_Second\", \"LocalMetadata_PerformanceEndDate_Year\", \"LocalMetadata_PerformanceEndDate_Month\", \"LocalMetadata_PerformanceEndDate_Day\", \"LocalMetadata_PerformanceEndDate_Hour\", \"LocalMetadata_PerformanceEndDate_Minute\", \"LocalMetadata_PerformanceEndDate_Second\", \"LocalMetadata_ReleaseDateTag_Year\", \"LocalMetadata_ReleaseDateTag_Month\", \"LocalMetadata_ReleaseDateTag_Day\", \"LocalMetadata_ReleaseDateTag_Hour\", \"LocalMetadata_ReleaseDateTag_Minute\", \"LocalMetadata_ReleaseDateTag_Second\", \"Date_Year\", \"Date_Month\", \"Date_Day\", \"Date_Hour\", \"Date_Minute\", \"Date_Second\", \"TidalTrackCopyright_AllowStreaming\", \"TidalTrackCopyright_StreamingStartDate_Year\", \"TidalTrackCopyright_StreamingStartDate_Month\", \"TidalTrackCopyright_StreamingStartDate_Day\", \"TidalTrackCopyright_StreamingStartDate_Hour\", \"TidalTrackCopyright_StreamingStartDate_Minute\", \"TidalTrackCopyright_StreamingStartDate_Second\", \"TidalTrackCopyright_StreamingEndDate_Year\", \"TidalTrackCopyright_StreamingEndDate_Month\", \"TidalTrackCopyright_StreamingEndDate_Day\", \"TidalTrackCopyright_StreamingEndDate_Hour\", \"TidalTrackCopyright_StreamingEndDate_Minute\", \"TidalTrackCopyright_StreamingEndDate_Second\", \"ImportDate_Year\", \"ImportDate_Month\", \"ImportDate_Day\", \"ImportDate_Hour\", \"ImportDate_Minute\", \"ImportDate_Second\", \"R128Data\", \"R128Data_Loudness\", \"R128Data_LoudnessRange\", \"ImageIds_count\", \"TrackPerformers_count\", \"TrackComposers_count\", \"SyncData_count\", \"LocalMetadata_Credits_count\", \"LocalMetadata_UserTags_count\", \"R128Data_TruePeak_count\", \"R128Data_SamplePeak_count\" FROM \"localtrack\" WHERE \"TrackId\" = @pk";
         case 1: // MetadataTrack
            // MetadataTrack reads 74 columns. The 36 deep columns sit at 0–35, and the six child
            // counts at 68–73.
            return "SELECT \"TrackId\", \"ZalsabexTrackId\", \"ZalsabexRecordingId\", \"TrackNumber\", \"MediaNumber\", \"MediaCount\", \"Title\", \"Version\", \"LengthSeconds\", \"WorkName\", \"PartName\", \"SectionName\", \"LyricsId\", \"HasLyrics\", \"HasLRC\", \"IsPick\", \"IsPerformerPick\", \"Rating\", \"IsLive\", \"IsBonusTrack\", \"IsRemix\", \"IsMultimedia\", \"ContainsExplicitContent\", \"PerformanceId\", \"PerformanceLocation\", \"WorkSequenceNumber\", \"IsStreamable\", \"TrackGain\", \"TrackPeak\", \"ContentHash\", \"Timestamp\", \"Popularity\", \"Weight\", \"Isrc\", \"MediaTitle\", \"AlbumId\", \"PerformanceDates_Type\", \"PerformanceDates_StartDate_Year\", \"PerformanceDates_StartDate_Month\", \"PerformanceDates_StartDate_Day\", \"PerformanceDates_StartDate_Hour\", \"PerformanceDates_StartDate_Minute\", \"PerformanceDates_StartDate_Second\", \"PerformanceDates_EndDate_Year\", \"PerformanceDates_EndDate_Month\", \"PerformanceDates_EndDate_Day\", \"PerformanceDates_EndDate_Hour\", \"PerformanceDates_EndDate_Minute\", \"PerformanceDates_EndDate_Second\", \"TidalData\", \"TidalData_Copyright_AllowStreaming\", \"TidalData_Copyright_StreamingStartDate_Year\", \"TidalData_Copyright_StreamingStartDate_Month\", \"TidalData_Copyright_StreamingStartDate_Day\", \"TidalData_Copyright_StreamingStartDate_Hour\", \"TidalData_Copyright_StreamingStartDate_Minute\", \"TidalData_Copyright_StreamingStartDate_Second\", \"TidalData_Copyright_StreamingEndDate_Year\", \"TidalData_Copyright_StreamingEndDate_Month\", \"TidalData_Copyright_StreamingEndDate_Day\", \"TidalData_Copyright_StreamingEndDate_Hour\", \"TidalData_Copyright_StreamingEndDate_Minute\", \"TidalData_Copyright_StreamingEndDate_Second\", \"TrackFormat_Format\", \"TrackFormat_SampleRate\", \"TrackFormat_BitsPerSample\", \"TrackFormat_Channels\", \"TrackFormat_MQAOriginalSampleRate\", \"SourceTrackIds_count\", \"Credits_count\", \"PartIds_count\", \"LocalizedTitle_count\", \"LocalizedTitle_Languages_count\", \"PerformanceDates_Dates_count\" FROM \"metadatatrack\" WHERE \"TrackId\" = @pk";
         case 40: // TrackOverlay
            // TrackOverlay reads 56 columns. The 35 deep columns sit at 0–34, and the three child
            // counts at 53–55.
            return "SELECT \"TrackId\", \"Timestamp\", \"ClumpIdOverride\", \"ClearBaseMetadataTrackId\", \"MetadataTrackId\", \"SourceMetadataAlbumId\", \"ClearBasePerformanceId\", \"PerformanceId\", \"Title\", \"PreferLocalTitle\", \"PreferLocalTrackNumber\", \"TrackNumber\", \"PreferLocalMediaNumber\", \"MediaNumber\", \"ClearBaseIsPick\", \"IsPick\", \"ClearBaseContainsExplicitContent\", \"ContainsExplicitContent\", \"ClearBaseIsLive\", \"IsLive\", \"PreferLocalIsLive\", \"ClearBaseCredits\", \"ClearBaseLyrics\", \"PreferLocalLyrics\", \"ClearBaseLRC\", \"PreferLocalLRC\", \"ClearBasePerformanceLocation\", \"PerformanceLocation\", \"PreferLocalPerformanceLocation\", \"ClearBasePerformanceStartDate\", \"PreferLocalPerformanceStartDate\", \"ClearBasePerformanceEndDate\", \"PreferLocalPerformanceEndDate\", \"IsUserHidden\", \"ZalsabexMemberAlbumId\", \"ImportDate_Year\", \"ImportDate_Month\", \"ImportDate_Day\", \"ImportDate_Hour\", \"ImportDate_Minute\", \"ImportDate_Second\", \"PerformanceStartDate_Year\", \"PerformanceStartDate_Month\", \"PerformanceStartDate_Day\", \"PerformanceStartDate_Hour\", \"PerformanceStartDate_Minute\", \"PerformanceStartDate_Second\", \"PerformanceEndDate_Year\", \"PerformanceEndDate_Month\", \"PerformanceEndDate_Day\", \"PerformanceEndDate_Hour\", \"PerformanceEndDate_Minute\", \"PerformanceEndDate_Second\", \"Tags_count\", \"AddCredits_count\", \"RemoveCredits_count\" FROM \"trackoverlay\" WHERE \"TrackId\" = @pk";
         default:
            return null;
      }
   }

   /// Width of RowsSelect(recordtype); zero when the type has no rows statement.
   public static int RowsColumnCount(byte recordtype)
   {
      // These widths must equal the number of columns named in each RowsSelect string. A caller
      // can use them to size a row buffer before reading.
      switch (recordtype)
      {
         case 20: return 147;
         case 1:  return 74;
         case 40: return 56;
         default: return 0;
      }
   }

   /// The statement for child table `child` in child order (name from ChildTables).
   public static string ChildSelect(byte recordtype, int child)
   {
      // Every child statement selects the rows of one parent by TrackId = @pk, ordered by the ord
      // column, so a list comes back in the order it was written. A child number outside the
      // type's range gives null.
      switch (recordtype)
      {
         case 20: // LocalTrack
            switch (child)
            {
               // Child tables that hold a list of plain values expose a single "value" column.
               case 0: return "SELECT \"value\" FROM \"localtrack_imageids\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 1: return "SELECT \"value\" FROM \"localtrack_trackperformers\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 2: return "SELECT \"value\" FROM \"localtrack_trackcomposers\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               // Child tables that hold a list of structured items expose one column for each item
               // field, in that field order.
               case 3: return "SELECT \"BrokerId\", \"item_TrackId\", \"Timestamp\" FROM \"localtrack_syncdata\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 4: return "SELECT \"PerformerId\", \"Role\", \"Type\" FROM \"localtrack_localmetadata_credits\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 5: return "SELECT \"value\" FROM \"localtrack_localmetadata_usertags\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 6: return "SELECT \"value\" FROM \"localtrack_r128data_truepeak\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 7: return "SELECT \"value\" FROM \"localtrack_r128data_samplepeak\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               default: return null;
            }
         case 1: // MetadataTrack
            switch (child)
            {
               case 0: return "SELECT \"value\" FROM \"metadatatrack_sourcetrackids\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 1: return "SELECT \"PerformerId\", \"Role\", \"Type\" FROM \"metadatatrack_credits\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 2: return "SELECT \"value\" FROM \"metadatatrack_partids\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 3: return "SELECT \"Text\", \"SortKey\", \"IsNative\" FROM \"metadatatrack_localizedtitle\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               // Each language row carries parent_ord, which is the ord of the localizedtitle row
               // it belongs to. This is how a nested list is linked to its outer element.
               case 4: return "SELECT \"parent_ord\", \"value\" FROM \"metadatatrack_localizedtitle_languages\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               // A date list element is stored as six separate component columns, from Year
               // through Second.
               case 5: return "SELECT \"Year\", \"Month\", \"Day\", \"Hour\", \"Minute\", \"Second\" FROM \"metadatatrack_performancedates_dates\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               default: return null;
            }
         case 40: // TrackOverlay
            switch (child)
            {
               case 0: return "SELECT \"value\" FROM \"trackoverlay_tags\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 1: return "SELECT \"PerformerId\", \"Role\", \"Type\" FROM \"trackoverlay_addcredits\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               case 2: return "SELECT \"PerformerId\", \"Role\", \"Type\" FROM \"trackoverlay_removecredits\" WHERE \"TrackId\" = @pk ORDER BY \"ord\"";
               default: return null;
            }
         default:
            return null;
      }
   }

   /// Width of ChildSelect(recordtype, child).
   public static int ChildColumnCount(byte recordtype, int child)
   {
      // Each number must equal the count of quoted columns between SELECT and FROM in the matching
      // ChildSelect. For example, MetadataTrack child 5 selects Year through Second and so returns
      // 6. Unknown children give 0.
      switch (recordtype)
      {
         case 20:
            switch (child)
            {
               case 0: return 1;
               case 1: return 1;
               case 2: return 1;
               case 3: return 3;
               case 4: return 3;
               case 5: return 1;
               case 6: return 1;
               case 7: return 1;
               default: return 0;
            }
         case 1:
            switch (child)
            {
               case 0: return 1;
               case 1: return 3;
               case 2: return 1;
               case 3: return 3;
               case 4: return 2;
               case 5: return 6;
               default: return 0;
            }
         case 40:
            switch (child)
            {
               case 0: return 1;
               case 1: return 3;
               case 2: return 3;
               default: return 0;
            }
         default:
            return 0;
      }
   }

   /// The header column holding child table `child`'s row count.
   public static string ChildCountColumn(byte recordtype, int child)
   {
      // These are the names of the last columns in RowsSelect. CheckChildCounts reports them when
      // a count does not match.
      switch (recordtype)
      {
         case 20: // LocalTrack
            switch (child)
            {
               case 0: return "ImageIds_count";
               case 1: return "TrackPerformers_count";
               case 2: return "TrackComposers_count";
               case 3: return "SyncData_count";
               case 4: return "LocalMetadata_Credits_count";
               case 5: return "LocalMetadata_UserTags_count";
               case 6: return "R128Data_TruePeak_count";
               case 7: return "R128Data_SamplePeak_count";
               default: return null;
            }
         case 1: // MetadataTrack
            switch (child)
            {
               case 0: return "SourceTrackIds_count";
               case 1: return "Credits_count";
               case 2: return "PartIds_count";
               case 3: return "LocalizedTitle_count";
               case 4: return "LocalizedTitle_Languages_count";
               case 5: return "PerformanceDates_Dates_count";
               default: return null;
            }
         case 40: // TrackOverlay
            switch (child)
            {
               case 0: return "Tags_count";
               case 1: return "AddCredits_count";
               case 2: return "RemoveCredits_count";
               default: return null;
            }
         default:
            return null;
      }
   }

   /// Index of ChildCountColumn(recordtype, child) in the row read by RowsSelect.
   public static int ChildCountIndex(byte recordtype, int child)
   {
      // These are the positions of the `_count` columns within the RowsSelect row. Each is
      // RowsColumnCount minus the number of children, plus the child number. For example,
      // LocalTrack has 147 columns and 8 children, so child 0 is at 147 − 8 = 139. Unknown
      // children give -1.
      switch (recordtype)
      {
         case 20: // LocalTrack
            switch (child)
            {
               case 0: return 139;
               case 1: return 140;
               case 2: return 141;
               case 3: return 142;
               case 4: return 143;
               case 5: return 144;
               case 6: return 145;
               case 7: return 146;
               default: return -1;
            }
         case 1: // MetadataTrack
            switch (child)
            {
               case 0: return 68;
               case 1: return 69;
               case 2: return 70;
               case 3: return 71;
               case 4: return 72;
               case 5: return 73;
               default: return -1;
            }
         case 40: // TrackOverlay
            switch (child)
            {
               case 0: return 53;
               case 1: return 54;
               case 2: return 55;
               default: return -1;
            }
         default:
            return -1;
      }
   }

   /// Throws InvalidOperationException when a child table has a different row count than its header's <x>_count says.
   public static void CheckChildCounts(byte recordtype, object[] parent, List<object[]>[] children)
   {
      // The loop runs over the children list. It expects one list per ChildTables entry, in the
      // same order, where each list holds the rows read for that child.
      for (int i = 0; i < children.Length; i++)
      {
         // The header value is read at the child's count position in the RowsSelect row.
         var expected = parent[ChildCountIndex(recordtype, i)];
         // The count must be a boxed long, or the check fails. A NULL count, or a count boxed as
         // any other numeric type, is treated as a mismatch, just as a wrong number is.
         if (expected is long && (long)expected == children[i].Count)
            continue;
         // The first mismatch stops the check and names that child's count column in the Corrupt
         // message.
         throw Corrupt(recordtype, ChildCountColumn(recordtype, i));
      }
   }

   /// RowReader-side mirror of the above.
   public static void CheckChildCounts(byte recordtype, Sqlite.Kv.RecordCursor c)
   {
      // The number of children comes from the layout, not from the cursor, so every declared child
      // table is checked.
      int children = ChildTables(recordtype).Length;
      for (int i = 0; i < children; i++)
      {
         // Each child cursor is stepped until Step returns false, so its rows are consumed by this
         // check.
         var child = c.Child(i);
         long n = 0;
         while (child.Step())
            n++;
         // The count is read from the same header position that the array overload uses.
         int slot = ChildCountIndex(recordtype, i);
         // A NULL count fails even when the child has no rows. For example, a LocalTrack with two
         // syncdata rows passes only if slot 142 holds 2.
         if (((Sqlite.Kv.RowReader)c).IsNull(slot) || n != ((Sqlite.Kv.RowReader)c).Int64(slot))
            throw Corrupt(recordtype, ChildCountColumn(recordtype, i));
      }
   }
}
