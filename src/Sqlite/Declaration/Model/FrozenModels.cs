/*
 * Builds a chain of fixed schema snapshots for the store, each a read-only list of NodeSchema
 * records. A NodeSchema names a node and its table, and holds a key field, base columns, foreign
 * keys and a promotion mapping, with optional row layouts, indexes, blob placement and stored
 * lists. V4, V6 and V8 are written out in full. Most later versions copy the previous list with
 * Select and record `with` expressions, changing only the node they name and passing the others
 * through unchanged. Static initializers run in textual order, so each version and each shared
 * ValueSchema must sit below everything it reads; a field read before its initializer has run is
 * still null. Node positions also matter: V8 takes MetadataTrack and TrackOverlay from V7 by index
 * 1 and 2.
 */
using Sqlite.Declaration.Schema;
using static Sqlite.Declaration.Schema.FieldClass;
namespace Sqlite.Declaration.Model;

/// <summary>
/// Frozen models for this store, one per schema version.
/// </summary>
public static class FrozenModels {

	/// <summary>
	/// Every node key built here gets the type text "System.Sooid". FileKeyData and LocalTrackTags
	/// need a byte-array key instead, so they build their Id FieldDef directly rather than calling
	/// this helper.
	/// </summary>
	private static FieldDef Id(string name) => new(name, "System.Sooid", FieldClass.Id);
	/// <summary>
	/// The type is passed through exactly as written, including any trailing "?", and Base adds
	/// nothing to it. Renaming a type string here changes the declared model for every version that
	/// reaches this field.
	/// </summary>
	private static FieldDef Base(string name, string type) => new(name, type, FieldClass.Base);

	// V4 declares LocalTrack's base columns; MetadataTrack and TrackOverlay
	// carry only their keys.
	public static readonly IReadOnlyList<NodeSchema> V4 = Array.AsReadOnly(new[] {
		new NodeSchema("LocalTrack", "localtrack", Id("TrackId"), new[] {
			Base("ModificationTime", "long"),
			Base("FileKey", "System.Sooid"),
			Base("StorageBackendId", "System.Guid"),
			Base("ClumpingVersion", "int"),
			Base("LengthMs", "int"),
		}, new[] { new ForeignKeyDef("AlbumId", "LocalAlbum", "System.Sooid") },
		new PromotionMapping("MusicDb.LocalTrack", 20, PromotionKind.Message)),
		new NodeSchema("MetadataTrack", "metadatatrack", Id("TrackId"), Array.Empty<FieldDef>(),
			new[] { new ForeignKeyDef("AlbumId", "MetadataAlbum", "System.Sooid") },
			new PromotionMapping("Eldelin.Msg.Metadata.Track", 1, PromotionKind.Message)),
		new NodeSchema("TrackOverlay", "trackoverlay", Id("TrackId"), Array.Empty<FieldDef>(),
			Array.Empty<ForeignKeyDef>(),
			new PromotionMapping("MusicDb.TrackOverlay", 40, PromotionKind.Message)),
	});

	// == V6 additions ========================================================

	// DateTime: Year, Month, Day, Hour, Minute, Second.
	private static readonly ValueSchema DateTimeAtV6 = new(
		"DateTimeValue", "Eldelin.Msg.Common.DateTime",
		new[] { Base("Year", "int"), Base("Month", "int"), Base("Day", "int"),
		        Base("Hour", "int"), Base("Minute", "int"), Base("Second", "int") });

	// Credit. PerformerId is a sooid; Role a bare string; Type an optional
	// string.
	private static readonly ValueSchema CreditAtV6 = new(
		"CreditRow", "Eldelin.Msg.Metadata.Credit",
		new[] { Base("PerformerId", "System.Sooid"), Base("Role", "string"),
		        Base("Type", "string?") });

	// V6 models TrackOverlay's columns in full, with its dates as structs
	// and its tags and credit edits as lists.
	public static readonly IReadOnlyList<NodeSchema> V6 = Array.AsReadOnly(new[] {
		new NodeSchema("LocalTrack", "localtrack", Id("TrackId"), new[] {
			Base("ModificationTime", "long"),
			Base("FileKey", "System.Sooid"),
			Base("StorageBackendId", "System.Guid"),
			Base("ClumpingVersion", "int"),
			Base("LengthMs", "int"),
		}, new[] { new ForeignKeyDef("AlbumId", "LocalAlbum", "System.Sooid") },
		new PromotionMapping("MusicDb.LocalTrack", 20, PromotionKind.Message)),
		new NodeSchema("MetadataTrack", "metadatatrack", Id("TrackId"),
			Array.Empty<FieldDef>(),
			new[] { new ForeignKeyDef("AlbumId", "MetadataAlbum", "System.Sooid") },
			new PromotionMapping("Eldelin.Msg.Metadata.Track", 1, PromotionKind.Message)),
		new NodeSchema("TrackOverlay", "trackoverlay", Id("TrackId"), new[] {
			Base("Timestamp", "long?"),
			Base("ClumpIdOverride", "System.Guid?"),
			Base("ClearBaseMetadataTrackId", "bool?"), Base("MetadataTrackId", "System.Sooid?"),
			Base("SourceMetadataAlbumId", "System.Sooid?"),
			Base("ClearBasePerformanceId", "bool?"), Base("PerformanceId", "System.Sooid?"),
			Base("Title", "string?"), Base("PreferLocalTitle", "bool?"),
			Base("PreferLocalTrackNumber", "bool?"), Base("TrackNumber", "int?"),
			Base("PreferLocalMediaNumber", "bool?"), Base("MediaNumber", "int?"),
			Base("ClearBaseIsPick", "bool?"), Base("IsPick", "bool?"),
			Base("ClearBaseContainsExplicitContent", "bool?"), Base("ContainsExplicitContent", "bool?"),
			Base("ClearBaseIsLive", "bool?"), Base("IsLive", "bool?"),
			Base("PreferLocalIsLive", "bool?"),
			Base("ClearBaseCredits", "bool?"),
			Base("ClearBaseLyrics", "bool?"), Base("PreferLocalLyrics", "bool?"),
			Base("ClearBaseLRC", "bool?"), Base("PreferLocalLRC", "bool?"),
			Base("ClearBasePerformanceLocation", "bool?"), Base("PerformanceLocation", "string?"),
			Base("PreferLocalPerformanceLocation", "bool?"),
			Base("ClearBasePerformanceStartDate", "bool?"), Base("PreferLocalPerformanceStartDate", "bool?"),
			Base("ClearBasePerformanceEndDate", "bool?"), Base("PreferLocalPerformanceEndDate", "bool?"),
			Base("IsUserHidden", "bool?"),
			Base("ZalsabexMemberAlbumId", "System.Sooid?"),
		}, Array.Empty<ForeignKeyDef>(),
			new PromotionMapping("MusicDb.TrackOverlay", 40, PromotionKind.Message)) {
			// At V6 only TrackOverlay has a Rows layout and the CoversEveryField flag. V7 copies
			// every node whose Rows is not null with ListCounts set to true, so at V6 only this
			// node changes. V8 then reuses V7's TrackOverlay by index, so later versions carry the
			// V7 form, not this one. The three date structs all share the DateTimeAtV6 value
			// schema, and the two credit lists share CreditAtV6.
			CoversEveryField = true,
			Rows = new RowsLayout(new[] {
				new StructDef("ImportDate", DateTimeAtV6, true),
				new StructDef("PerformanceStartDate", DateTimeAtV6, true),
				new StructDef("PerformanceEndDate", DateTimeAtV6, true),
			}, new[] {
				new ListDef("Tags", new ListElement.Scalar("string")),
				new ListDef("AddCredits", new ListElement.OfValue(CreditAtV6)),
				new ListDef("RemoveCredits", new ListElement.OfValue(CreditAtV6)),
			}, false),
		},
	});

	// == V7 =======================================================================

	// V7 counts list lengths in every rows layout.
	public static readonly IReadOnlyList<NodeSchema> V7 = Array.AsReadOnly(V6.Select(v6 => v6.Rows is { } rows ? v6 with { Rows = rows with { ListCounts = true } } : v6).ToArray());

	// == V8 =======================================================================

	// LocalTrack gains IsDeleted and Signature with their indexes, and the
	// FileKeyData node is added.
	public static readonly IReadOnlyList<NodeSchema> V8 = Array.AsReadOnly(new[] {
		new NodeSchema("LocalTrack", "localtrack", Id("TrackId"), new[] {
			Base("ModificationTime", "long"),
			Base("FileKey", "System.Sooid"),
			Base("StorageBackendId", "System.Guid"),
			Base("ClumpingVersion", "int"),
			Base("LengthMs", "int"),
			Base("IsDeleted", "bool?"),
			Base("Signature", "System.Byte[]?"),
		}, new[] { new ForeignKeyDef("AlbumId", "LocalAlbum", "System.Sooid") },
		new PromotionMapping("MusicDb.LocalTrack", 20, PromotionKind.Message)) {
			// Each index's last argument is a filter condition written in terms of column names,
			// so renaming Signature, IsDeleted or the AlbumId foreign key also means editing these
			// strings. Under SQLite's comparison rules a row whose IsDeleted is NULL fails
			// "IsDeleted = 0", so it is left out of localtrack_album. V11 gives IsDeleted the
			// default "false", and V9 onward keep these indexes through their `with` copies.
			Indexes = new[] {
				new IndexDef("localtrack_signature", new[] { "Signature" }, false, "Signature IS NOT NULL"),
				new IndexDef("localtrack_album", new[] { "AlbumId" }, false, "IsDeleted = 0"),
			},
		},
		V7[1],  // MetadataTrack
		V7[2],  // TrackOverlay
		new NodeSchema(
			"FileKeyData", "filekeydata",
			new FieldDef("KeyTail", "System.Byte[]", FieldClass.Id),
			new[] { Base("ObjectId", "long"), Base("IsDeleted", "bool"),
			        Base("ModificationTime", "long"), Base("CreationTime", "long?") },
			Array.Empty<ForeignKeyDef>(),
			new PromotionMapping("Zalsabex.Broker.Music.FileKeyData", 101, PromotionKind.Stored)),
	});

	// == V9 changes - LocalTrack's blob moves to the side ==========================

	public static readonly IReadOnlyList<NodeSchema> V9 = Array.AsReadOnly(V8.Select(
		n => n.Name == "LocalTrack" ? n with { Blob = BlobPlacement.Side } : n).ToArray());

	// == V11 changes =============================================================
	//
	// LocalTrack's IsDeleted defaults to false, and LocalTrack gains its
	// remaining columns.
	public static readonly IReadOnlyList<NodeSchema> V11 = Array.AsReadOnly(V9.Select(
		n => n.Name != "LocalTrack" ? n : n with { Fields = n.Fields.Select(
			f => f.Name == "IsDeleted" ? f with { Default = "false" } : f).Concat(new[] {
			Base("Timestamp", "long?"),
			Base("InternalCreateTimestamp", "long?"),
			Base("CreationTime", "long?"),
			Base("FileSize", "long?"),
			Base("AlbumMainPerformer", "string?"),
			Base("TrackMainPerformer", "string?"),
			Base("AlbumTitle", "string?"),
			Base("Title", "string?"),
			Base("UserVisiblePath", "string?"),
			Base("ClumpingPath", "string?"),
			Base("MediaNumber", "int?"),
			Base("TrackNumber", "int?"),
			Base("MediaNumberFromFilename", "int?"),
			Base("TrackNumberFromFilename", "int?"),
			Base("IsPodcast", "bool?"),
			Base("IsRadioBan", "bool?"),
			Base("IsAudioBook", "bool?"),
			Base("EffectiveComputeVersion", "int?"),
			Base("EffectiveComputeHash", "System.Byte[]?"),
			Base("ComputedPerformanceId", "System.Sooid?"),
			Base("MungedPartName", "string?"),
			Base("MungedSectionName", "string?"),
			Base("DuplicateOf", "System.Sooid?"),
			Base("TagExtractVersion", "int?"),
			Base("MetadataTrackId", "System.Sooid?"),
			Base("MetadataLookupStatus", "string?"),
			Base("MetadataLookupClumpId", "System.Guid?"),
			Base("MetadataLookupStatusTimestamp", "long?"),
			Base("MetadataUpdateTimestamp", "long?"),
			Base("MetadataLookupAttemptCount", "int?"),
			Base("IsCorrupt", "bool?"),
			Base("AlbumServiceId", "System.Sooid?"),
			Base("ServiceId", "System.Sooid?"),
			Base("AlbumMainPerformerServiceId", "System.Sooid?"),
			Base("AnalysisVersion", "int?"),
			Base("NoiseStartMs", "int?"),
			Base("NoiseEndMs", "int?"),
			Base("Gain", "double?"),
			Base("Peak", "double?"),
			Base("IsDts", "bool?"),
			Base("MQASampleRate", "int?"),
			Base("AnalysisUsedAnalysisService", "bool?"),
			Base("StreamAnalysisFrameCount", "long?"),
			Base("Format", "string?"),
			Base("SampleRate", "int?"),
			Base("BitsPerSample", "int?"),
			Base("Channels", "int?"),
			Base("ChannelLayout", "string?"),
			Base("FrameCount", "long?"),
			Base("BitRate", "int?"),
			Base("OrganizedStorageHash", "System.Byte[]?"),
			Base("OrganizedStorageVersion", "int?"),
			Base("TrackSettingsSeq", "int?"),
			Base("ClumpingSettingsSeq", "int?"),
			Base("ComputeSettingsSeq", "int?"),
		}).ToArray() }).ToArray());

	// == V12 additions ===========================================================
	//
	// V12 adds the stored tag list node.

	public static readonly IReadOnlyList<NodeSchema> V12 = Array.AsReadOnly(V11.Append(new NodeSchema(
		"LocalTrackTags", "localtracktags",
		new FieldDef("KeyTail", "System.Byte[]", FieldClass.Id),
		Array.Empty<FieldDef>(),
		Array.Empty<ForeignKeyDef>(),
		new PromotionMapping("Zalsabex.Broker.Music.TrackTags", 25, PromotionKind.Stored))
	{
		StoredLists = new[] { new ListDef("Tags", new ListElement.OfValue(new ValueSchema(
			"TagPairValue", "Zalsabex.Broker.Music.TagPair",
			new[] { Base("Name", "string") with { Interned = "tag_name" }, Base("Value", "string") }))) },
	}).ToArray());

	// == V13 additions - V12, with a LocalMetadata sub-record on LocalTrack ==========
	//

	private static readonly ValueSchema ReplayGainAtV13 = new(
		"ReplayGainValue", "MusicDb.ReplayGainData", // all five are doubles
		new[] { Base("TrackGainDb", "double?"),
		        Base("TrackPeakLinear", "double?"),
		        Base("AlbumGainDb", "double?"),
		        Base("AlbumPeakLinear", "double?"),
		        Base("ReferenceLoudnessLUFS", "double?") });

	/// <summary>
	/// LocalTrack's embedded metadata value has thirteen own fields, plus nested structs and lists
	/// set through the object initializer. V15 copies this record with `with` and appends Lyrics
	/// and LRC, giving fifteen fields. The copy keeps the same Structs and Lists arrays by
	/// reference, so those nested parts stay identical between the two versions.
	/// </summary>
	private static readonly ValueSchema LocalTrackMetadataAtV13 = new(
		"LocalTrackMetadataValue", "MusicDb.LocalTrackMetadata",
		new[] { Base("Title", "string?"), Base("IsTitleReal", "bool?"),
		        Base("MediaNumber", "int?"), Base("TrackNumber", "int?"),
		        Base("MQASampleRate", "int?"), Base("WorkTag", "string?"), Base("PartTag", "string?"),
		        Base("SectionTag", "string?"), Base("WorkIdTag", "string?"),
		        Base("PerformanceLocation", "string?"), Base("IsLive", "bool?"),
		        Base("AlbumTitleTag", "string?"), Base("DiscSubtitleTag", "string?") }) {
		// Four of the five structs reuse the shared DateTimeAtV6 schema, and one uses
		// ReplayGainAtV13. That schema must already be set, so it is declared above this field.
		// Declaring it below would leave a null value inside this StructDef.
		Structs = new[] { new StructDef("ImportDateTag", DateTimeAtV6, true),
		                  new StructDef("ReplayGainData", ReplayGainAtV13, true),
		                  new StructDef("PerformanceStartDate", DateTimeAtV6, true),
		                  new StructDef("PerformanceEndDate", DateTimeAtV6, true),
		                  new StructDef("ReleaseDateTag", DateTimeAtV6, true) },
		Lists = new[] { new ListDef("Credits", new ListElement.OfValue(CreditAtV6)),
		                new ListDef("UserTags", new ListElement.Scalar("string")) },
	};

	/// <summary>
	/// At V12, LocalTrack has no Rows, because V8 redeclares it from scratch and V7's ListCounts
	/// change never reached it. So this builds a new layout holding a single LocalMetadata struct
	/// and no lists. Every other node passes through as the same object, including the
	/// LocalTrackTags node added in V12.
	/// </summary>
	public static readonly IReadOnlyList<NodeSchema> V13 = Array.AsReadOnly(V12.Select(n =>
		n.Name != "LocalTrack" ? n : n with { Rows = new RowsLayout(
			new[] { new StructDef("LocalMetadata", LocalTrackMetadataAtV13, true) },
			Array.Empty<ListDef>(), true) }).ToArray());

	// == V14 additions ===========================================================

	private static readonly ValueSchema TidalTrackCopyrightAtV14 = new(
		"TidalTrackCopyrightValue", "Eldelin.Msg.Metadata.TidalTrackCopyright",
		new[] { Base("AllowStreaming", "bool") }) {
		Structs = new[] { new StructDef("StreamingStartDate", DateTimeAtV6, true),
		                  new StructDef("StreamingEndDate", DateTimeAtV6, true) },
	};

	/// <summary>
	/// Unlike most value schemas here, the two loudness fields use the non-nullable "double" type
	/// text.
	/// </summary>
	private static readonly ValueSchema R128AtV14 = new(
		"R128Value", "MusicDb.R128Data",
		new[] { Base("Loudness", "double"), Base("LoudnessRange", "double") }) {
		// These are scalar lists of bare doubles. OfValue lists, by contrast, hold whole value
		// schemas per element, as SyncData does with TrackSyncAtV14.
		Lists = new[] { new ListDef("TruePeak", new ListElement.Scalar("double")),
		                new ListDef("SamplePeak", new ListElement.Scalar("double")) },
	};

	/// <summary>
	/// This value is used only as the element type of LocalTrack's SyncData list. Its TrackId is
	/// declared as "long", not the "System.Sooid" used for node keys.
	/// </summary>
	private static readonly ValueSchema TrackSyncAtV14 = new(
		"TrackSyncRow", "MusicDb.TrackSyncData",
		new[] { Base("BrokerId", "System.Guid"), Base("TrackId", "long"),
		        Base("Timestamp", "long") });

	/// <summary>
	/// Builds LocalTrack's rows as a brand-new layout instead of extending V13's. The LocalMetadata
	/// struct is repeated by hand, and anything left out of this list would be dropped. An edit to
	/// V13's layout therefore does not flow into V14 or later versions on its own; it must be made
	/// here as well.
	/// </summary>
	public static readonly IReadOnlyList<NodeSchema> V14 = Array.AsReadOnly(V13.Select(n =>
		n.Name != "LocalTrack" ? n : n with { Rows = new RowsLayout(
			new[] { new StructDef("LocalMetadata", LocalTrackMetadataAtV13, true),
			        new StructDef("Date", DateTimeAtV6, true),
			        new StructDef("TidalTrackCopyright", TidalTrackCopyrightAtV14, true),
			        new StructDef("ImportDate", DateTimeAtV6, true),
			        new StructDef("R128Data", R128AtV14, true) },
			new[] { new ListDef("ImageIds", new ListElement.Scalar("long")),
			        new ListDef("TrackPerformers", new ListElement.Scalar("string")),
			        new ListDef("TrackComposers", new ListElement.Scalar("string")),
			        new ListDef("SyncData", new ListElement.OfValue(TrackSyncAtV14)) },
			true) }).ToArray());

	// == V15 additions ===========================================================

	// V15's LocalTrackMetadata gains Lyrics and LRC.
	private static readonly ValueSchema LocalTrackMetadataAtV15 = LocalTrackMetadataAtV13 with {
		Fields = LocalTrackMetadataAtV13.Fields.Concat(new[] {
			Base("Lyrics", "string?"), Base("LRC", "string?") }).ToArray(),
	};

	// V15 adds LocalTrack's Waveform column and swaps in the V15 local
	// metadata.
	public static readonly IReadOnlyList<NodeSchema> V15 = Array.AsReadOnly(V14.Select(n => {
		// Only LocalTrack changes in V15; every other node keeps the exact object from V14.
		if (n.Name != "LocalTrack") return n;
		// n.Rows is not null here because V14 gave LocalTrack a layout, and a `with` on a null
		// Rows would throw. Waveform is appended after the V11 columns, so the column order
		// follows the order of the versions. Structs are matched by name, so of the five structs
		// only LocalMetadata gets the fifteen-field V15 value. The other four keep their position
		// and value.
		return n with {
			Fields = n.Fields.Append(Base("Waveform", "System.Byte[]?")).ToArray(),
			Rows = n.Rows with { Structs = n.Rows.Structs.Select(s =>
				s.Name == "LocalMetadata" ? s with { Value = LocalTrackMetadataAtV15 } : s).ToArray() },
		};
	}).ToArray());

	// == V16 changes - MetadataTrack's blob moves to the side ====================

	public static readonly IReadOnlyList<NodeSchema> V16 = Array.AsReadOnly(V15.Select(n =>
		n.Name == "MetadataTrack" ? n with { Blob = BlobPlacement.Side } : n).ToArray());

	// == V17 changes - MetadataTrack's own columns, structs and lists ==============

	private static readonly ValueSchema PerformanceDatesAtV17 = new(
		"PerformanceDatesValue", "Eldelin.Msg.Metadata.PerformanceDates",
		new[] { Base("Type", "string") }) {
		// DateTimeAtV6 serves both as the value of the two single-date structs and as the element
		// type of the Dates list. A change to that shared schema therefore reaches all three
		// places at once.
		Structs = new[] { new StructDef("StartDate", DateTimeAtV6, true),
		                  new StructDef("EndDate", DateTimeAtV6, true) },
		Lists = new[] { new ListDef("Dates", new ListElement.OfValue(DateTimeAtV6)) },
	};

	private static readonly ValueSchema TidalTrackDataAtV17 = new(
		"TidalTrackDataValue", "Eldelin.Msg.Metadata.TidalTrackData",
		Array.Empty<FieldDef>()) {
		Structs = new[] { new StructDef("Copyright", TidalTrackCopyrightAtV14, true) },
	};

	/// <summary>
	/// Only MQAOriginalSampleRate is nullable in this value. Format, SampleRate, BitsPerSample and
	/// Channels are declared without "?".
	/// </summary>
	private static readonly ValueSchema TrackFormatAtV17 = new(
		"TrackFormatValue", "Eldelin.Msg.Metadata.TrackFormat",
		new[] { Base("Format", "string"), Base("SampleRate", "int"), Base("BitsPerSample", "int"),
		        Base("Channels", "int"), Base("MQAOriginalSampleRate", "int?") });

	/// <summary>
	/// MetadataTrack's Fields were empty from V4 through V16, so this replaces them outright rather
	/// than appending. It also sets a new Rows layout, since the node had none before. The `with`
	/// copy keeps the key, foreign key, promotion mapping and the side blob placement set in V16.
	/// </summary>
	public static readonly IReadOnlyList<NodeSchema> V17 = Array.AsReadOnly(V16.Select(n =>
		n.Name != "MetadataTrack" ? n : n with {
			Fields = new[] {
				Base("ZalsabexTrackId", "System.Sooid?"),
				Base("ZalsabexRecordingId", "System.Sooid?"),
				Base("TrackNumber", "int?"),
				Base("MediaNumber", "int?"),
				Base("MediaCount", "int?"),
				Base("Title", "string?"),
				Base("Version", "string?"),
				Base("LengthSeconds", "int?"),
				Base("WorkName", "string?"),
				Base("PartName", "string?"),
				Base("SectionName", "string?"),
				Base("LyricsId", "System.Sooid?"),
				Base("HasLyrics", "bool?"),
				Base("HasLRC", "bool?"),
				Base("IsPick", "bool?"),
				Base("IsPerformerPick", "bool?"),
				Base("Rating", "int?"),
				Base("IsLive", "bool?"),
				Base("IsBonusTrack", "bool?"),
				Base("IsRemix", "bool?"),
				Base("IsMultimedia", "bool?"),
				Base("ContainsExplicitContent", "bool?"),
				Base("PerformanceId", "System.Sooid?"),
				Base("PerformanceLocation", "string?"),
				Base("WorkSequenceNumber", "int?"),
				Base("IsStreamable", "bool?"),
				Base("TrackGain", "double?"),
				Base("TrackPeak", "double?"),
				Base("ContentHash", "long?"),
				Base("Timestamp", "long?"),
				Base("Popularity", "double?"),
				Base("Weight", "double?"),
				Base("Isrc", "string?"),
				Base("MediaTitle", "string?"),
			},
			Rows = new RowsLayout(
				new[] { new StructDef("PerformanceDates", PerformanceDatesAtV17, true),
				        new StructDef("TidalData", TidalTrackDataAtV17, true),
				        new StructDef("TrackFormat", TrackFormatAtV17, true) },
				new[] { new ListDef("SourceTrackIds", new ListElement.Scalar("System.Sooid")),
				        new ListDef("Credits", new ListElement.OfValue(CreditAtV6)),
				        new ListDef("PartIds", new ListElement.Scalar("System.Sooid")) },
				true),
		}).ToArray());

	// == V18 additions — MetadataTrack's localized title, and the LocalizedText value ==

	private static readonly ValueSchema LocalizedTextAtV18 = new(
		"LocalizedTextValue", "Eldelin.Msg.Metadata.LocalizedText",
		new[] { Base("Text", "string"), Base("SortKey", "string?"), Base("IsNative", "bool") }) {
		// LocalizedText is used as a list element in V18, so each element of MetadataTrack's
		// LocalizedTitle list carries its own Languages list.
		Lists = new[] { new ListDef("Languages", new ListElement.Scalar("string")) },
	};

	/// <summary>
	/// This relies on V17 having set MetadataTrack's Rows, which it did; a null Rows would make
	/// this `with` throw. LocalizedTitle is appended after SourceTrackIds, Credits and PartIds, so
	/// those three keep their positions. The Structs array is shared by reference with V17.
	/// </summary>
	public static readonly IReadOnlyList<NodeSchema> V18 = Array.AsReadOnly(V17.Select(n =>
		n.Name != "MetadataTrack" ? n : n with {
			Rows = n.Rows with { Lists = n.Rows.Lists.Append(new ListDef(
				"LocalizedTitle", new ListElement.OfValue(LocalizedTextAtV18))).ToArray() },
		}).ToArray());
}
