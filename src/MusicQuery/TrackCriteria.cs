/*
 * Holds each setting of a saved track search as a typed property and moves the set to and from a
 * stream of named fields. SetField is called once per incoming field and matches names exactly:
 * scalars are overwritten, and list properties get one element appended per call. Unmatched names,
 * along with every object-valued field from MakeObjectField, go to a DynamicMessage created on
 * first need. Serialize writes the known properties in declaration order, framing lists with
 * BeginArray and EndArray through WriteList, and finishes with the kept fields. Clear resets every
 * property and drops the kept fields, so filling the same instance twice does not mix two
 * messages.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace MusicQuery
{
  /// <summary>
  /// A saved track query as the library stores it. The track query serializer fills and reads it,
  /// with the same stored forms as AlbumCriteria.
  /// Field names not known here are kept and written back, so a newer message survives a round trip.
  /// </summary>
  public class TrackCriteria : IMessage, IReportsUnknownFields
  {
    /// <summary>
    /// Holds fields this class has no property for. It is created by the first unmatched SetField
    /// or any MakeObjectField call, and HasUnknownFields and Serialize test only whether it is
    /// null.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// Non-nullable, so it is always written, as 0 when never set. A null incoming value throws
    /// NullReferenceException when SetField unboxes it.
    /// </summary>
    public int Version { get; set; }
    public string UiLanguage { get; set; }
    public int? Ordering { get; set; }
    public int? Direction { get; set; }
    /// <summary>
    /// Stored and written like the other nullable ints: null omits the field, so a reader gets no
    /// seed rather than seed 0, while an explicit 0 is written.
    /// </summary>
    public int? RandomSeed { get; set; }
    /// <summary>
    /// Each per-column text filter is an independent nullable string. An empty string is written as
    /// a field; only null is left out.
    /// </summary>
    public string TrackTitleTextFilter { get; set; }
    public string AlbumTitleTextFilter { get; set; }
    public string AlbumPerformedByTextFilter { get; set; }
    public string TrackMainPerformerTextFilter { get; set; }
    public string TrackComposerTextFilter { get; set; }
    public string PathTextFilter { get; set; }
    public string TextFilter { get; set; }
    /// <summary>
    /// Stored and written separately from TextFilter, so it survives a round trip even when
    /// TextFilter is null.
    /// </summary>
    public bool? TextFilterIgnoresMainPerformer { get; set; }
    /// <summary>
    /// Each mode property sits apart from its Require and Exclude lists. Serialize writes the mode,
    /// when set, just before its two lists, but SetField accepts them in any order.
    /// </summary>
    public CriteriaMode? MainPerformersMode { get; set; }
    /// <summary>
    /// Performer lists hold byte arrays by reference, as List.Add stores them. A caller that reuses
    /// one buffer for several SetField calls ends up with several entries pointing at the same
    /// array.
    /// </summary>
    public IList<byte[]> RequireMainPerformers { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludeMainPerformers { get; set; } = new List<byte[]>();
    public CriteriaMode? PerformersMode { get; set; }
    public IList<byte[]> RequirePerformers { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludePerformers { get; set; } = new List<byte[]>();
    public CriteriaMode? ComposersMode { get; set; }
    public IList<byte[]> RequireComposers { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludeComposers { get; set; } = new List<byte[]>();
    public CriteriaMode? ConductorsMode { get; set; }
    public IList<byte[]> RequireConductors { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludeConductors { get; set; } = new List<byte[]>();
    public CriteriaMode? ProductionMode { get; set; }
    public IList<byte[]> RequireProduction { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludeProduction { get; set; } = new List<byte[]>();
    /// <summary>
    /// Location lists start empty so SetField can append without a null check. Assigning null makes
    /// Serialize skip the list and makes the next SetField for that name throw
    /// NullReferenceException.
    /// </summary>
    public IList<Guid> RequireLocations { get; set; } = new List<Guid>();
    public IList<Guid> ExcludeLocations { get; set; } = new List<Guid>();
    /// <summary>
    /// Typed as Sooid, and SetField casts each element to that type, so a value of any other type
    /// throws InvalidCastException.
    /// </summary>
    public IList<Sooid> RequireTagIds { get; set; } = new List<Sooid>();
    public IList<Sooid> ExcludeTagIds { get; set; } = new List<Sooid>();
    public CriteriaMode? LabelsMode { get; set; }
    public IList<string> RequireLabels { get; set; } = new List<string>();
    public IList<string> ExcludeLabels { get; set; } = new List<string>();
    public CriteriaMode? GenresMode { get; set; }
    public IList<string> RequireGenres { get; set; } = new List<string>();
    public IList<string> ExcludeGenres { get; set; } = new List<string>();
    /// <summary>
    /// Each bound is stored and written on its own and nothing here compares MinDate with MaxDate,
    /// so a pair set in either order comes back the same.
    /// </summary>
    public int? MinDate { get; set; }
    public int? MaxDate { get; set; }
    /// <summary>
    /// Kept as its own nullable flag and written even when both date bounds are null.
    /// </summary>
    public bool? InvertDateRange { get; set; }
    public int? MinImportDate { get; set; }
    public int? MaxImportDate { get; set; }
    public bool? InvertImportDateRange { get; set; }
    /// <summary>
    /// Require and Exclude day counts are independent nullable ints; 0 is a real value and is
    /// written, and only null is omitted.
    /// </summary>
    public int? RequirePlayedInLastNDays { get; set; }
    public int? ExcludePlayedInLastNDays { get; set; }
    public int? RequireImportedInLastNDays { get; set; }
    public int? ExcludeImportedInLastNDays { get; set; }
    /// <summary>
    /// Each rating list is independent, so the same value may appear in both RequireRatings and
    /// ExcludeRatings, and both are written.
    /// </summary>
    public IList<int> RequireRatings { get; set; } = new List<int>();
    public IList<int> ExcludeRatings { get; set; } = new List<int>();
    public bool? RequireIsFavorite { get; set; }
    public bool? ExcludeIsFavorite { get; set; }
    public bool? RequireIsBanned { get; set; }
    public bool? ExcludeIsBanned { get; set; }
    public bool? RequireIsBannedAlbum { get; set; }
    public bool? ExcludeIsBannedAlbum { get; set; }
    public bool? RequireIsPick { get; set; }
    public bool? ExcludeIsPick { get; set; }
    public bool? RequireIsLive { get; set; }
    public bool? ExcludeIsLive { get; set; }
    public bool? RequireHasLyrics { get; set; }
    public bool? ExcludeHasLyrics { get; set; }
    /// <summary>
    /// Nullable counts like this one follow the same rule as the flags: a set value, even 0, is
    /// written, and null is dropped.
    /// </summary>
    public int? RequireInTheMostPlayedN { get; set; }
    public int? ExcludeInTheMostPlayedN { get; set; }
    /// <summary>
    /// IncludeHidden and RequireHidden are separate properties with no link enforced here; both can
    /// be set, and each is written only when non-null.
    /// </summary>
    public bool? IncludeHidden { get; set; }
    public bool? RequireHidden { get; set; }
    /// <summary>
    /// Each Require and Exclude flag pair is two independent nullable properties. Setting one to
    /// false is not the same as leaving it null, since false is written and null is not.
    /// </summary>
    public bool? RequireIsTidal { get; set; }
    public bool? ExcludeIsTidal { get; set; }
    public bool? RequireIsQobuz { get; set; }
    public bool? ExcludeIsQobuz { get; set; }
    public bool? RequireIsLossy { get; set; }
    public bool? ExcludeIsLossy { get; set; }
    public bool? RequireIsLossless { get; set; }
    public bool? ExcludeIsLossless { get; set; }
    public bool? RequireIsLocal { get; set; }
    public bool? ExcludeIsLocal { get; set; }
    /// <summary>
    /// Play-count bounds are stored separately and no check ties them together, so MinPlayCount 10
    /// with a null MaxPlayCount writes only MinPlayCount.
    /// </summary>
    public int? MinPlayCount { get; set; }
    public int? MaxPlayCount { get; set; }
    public bool? RequireIsExportSupported { get; set; }
    public bool? ExcludeIsExportSupported { get; set; }
    public bool? RequireIsDownloadSupported { get; set; }
    public bool? ExcludeIsDownloadSupported { get; set; }
    public bool? RequireIsAvailable { get; set; }
    public bool? ExcludeIsAvailable { get; set; }
    public bool? RequireIsMQA { get; set; }
    public bool? ExcludeIsMQA { get; set; }
    /// <summary>
    /// A single string, not a list, so a second RequireInDirectory field in a stream replaces the
    /// first rather than adding to it.
    /// </summary>
    public string RequireInDirectory { get; set; }
    /// <summary>
    /// Duplicate sample rates are kept: reading 44100 twice yields two elements, and both are
    /// written back.
    /// </summary>
    public IList<int> RequireSampleRates { get; set; } = new List<int>();
    public IList<int> ExcludeSampleRates { get; set; } = new List<int>();
    public int? MinLossyBitRate { get; set; }
    public int? MaxLossyBitRate { get; set; }
    public double? MinLoudnessRange { get; set; }
    public double? MaxLoudnessRange { get; set; }
    public IList<int> RequireBitsPerSample { get; set; } = new List<int>();
    public IList<int> ExcludeBitsPerSample { get; set; } = new List<int>();
    /// <summary>
    /// String lists accept null elements, which WriteList passes to the writer like any other item.
    /// </summary>
    public IList<string> RequireChannelLayout { get; set; } = new List<string>();
    public IList<string> ExcludeChannelLayout { get; set; } = new List<string>();
    /// <summary>
    /// File formats are plain ints; this class attaches no meaning to any value and writes them
    /// back exactly as read.
    /// </summary>
    public IList<int> RequireFileFormats { get; set; } = new List<int>();
    public IList<int> ExcludeFileFormats { get; set; } = new List<int>();
    public bool? RequireIsCorrupt { get; set; }
    public bool? ExcludeIsCorrupt { get; set; }
    public bool? RequireIsIdentified { get; set; }
    public bool? ExcludeIsIdentified { get; set; }
    /// <summary>
    /// Text tag lists are separate from the Sooid tag id lists above and are written last among the
    /// known fields.
    /// </summary>
    public IList<string> RequireTags { get; set; } = new List<string>();
    public IList<string> ExcludeTags { get; set; } = new List<string>();

    /// <summary>
    /// Taken from the runtime type, so a derived class reports its own full name.
    /// </summary>
    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True once anything has been routed to the DynamicMessage, and false again only after Clear.
    /// </summary>
    public bool HasUnknownFields => _dynamicmessage != null;

    public override string ToString()
    {
      // All formatting for logs is delegated to StringMessageWriter.
      return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// A list field takes one element per call, in the order they were written.
    /// </summary>
    public void SetField(string name, object value)
    {
      // The switch compares ordinally and case-sensitively, and each case returns. A name that
      // differs only in case, such as "mindate", falls through and is kept as an unknown field
      // instead of setting MinDate.
      switch (name)
      {
        // Scalars overwrite, so if a stream carries the same scalar name twice, the later value
        // wins.
        case "Version": Version = (int)value; return;
        case "UiLanguage": UiLanguage = (string)value; return;
        // A cast to int? yields null for a null value and accepts only a boxed int; a boxed long
        // throws InvalidCastException.
        case "Ordering": Ordering = (int?)value; return;
        case "Direction": Direction = (int?)value; return;
        case "RandomSeed": RandomSeed = (int?)value; return;
        case "TrackTitleTextFilter": TrackTitleTextFilter = (string)value; return;
        case "AlbumTitleTextFilter": AlbumTitleTextFilter = (string)value; return;
        case "AlbumPerformedByTextFilter": AlbumPerformedByTextFilter = (string)value; return;
        case "TrackMainPerformerTextFilter": TrackMainPerformerTextFilter = (string)value; return;
        case "TrackComposerTextFilter": TrackComposerTextFilter = (string)value; return;
        case "PathTextFilter": PathTextFilter = (string)value; return;
        case "TextFilter": TextFilter = (string)value; return;
        case "TextFilterIgnoresMainPerformer": TextFilterIgnoresMainPerformer = (bool?)value; return;
        case "MainPerformersMode": MainPerformersMode = (CriteriaMode?)value; return;
        // Lists only append. Reading two RequireMainPerformers fields into an instance that
        // already held one leaves three elements, which is why a reused instance needs Clear
        // first.
        case "RequireMainPerformers": RequireMainPerformers.Add((byte[])value); return;
        case "ExcludeMainPerformers": ExcludeMainPerformers.Add((byte[])value); return;
        case "PerformersMode": PerformersMode = (CriteriaMode?)value; return;
        case "RequirePerformers": RequirePerformers.Add((byte[])value); return;
        case "ExcludePerformers": ExcludePerformers.Add((byte[])value); return;
        case "ComposersMode": ComposersMode = (CriteriaMode?)value; return;
        case "RequireComposers": RequireComposers.Add((byte[])value); return;
        case "ExcludeComposers": ExcludeComposers.Add((byte[])value); return;
        case "ConductorsMode": ConductorsMode = (CriteriaMode?)value; return;
        case "RequireConductors": RequireConductors.Add((byte[])value); return;
        case "ExcludeConductors": ExcludeConductors.Add((byte[])value); return;
        case "ProductionMode": ProductionMode = (CriteriaMode?)value; return;
        case "RequireProduction": RequireProduction.Add((byte[])value); return;
        case "ExcludeProduction": ExcludeProduction.Add((byte[])value); return;
        // Each element is unboxed as Guid, so a null or a string form of a Guid throws rather than
        // being parsed.
        case "RequireLocations": RequireLocations.Add((Guid)value); return;
        case "ExcludeLocations": ExcludeLocations.Add((Guid)value); return;
        case "RequireTagIds": RequireTagIds.Add((Sooid)value); return;
        case "ExcludeTagIds": ExcludeTagIds.Add((Sooid)value); return;
        case "LabelsMode": LabelsMode = (CriteriaMode?)value; return;
        case "RequireLabels": RequireLabels.Add((string)value); return;
        case "ExcludeLabels": ExcludeLabels.Add((string)value); return;
        case "GenresMode": GenresMode = (CriteriaMode?)value; return;
        case "RequireGenres": RequireGenres.Add((string)value); return;
        case "ExcludeGenres": ExcludeGenres.Add((string)value); return;
        case "MinDate": MinDate = (int?)value; return;
        case "MaxDate": MaxDate = (int?)value; return;
        case "InvertDateRange": InvertDateRange = (bool?)value; return;
        case "MinImportDate": MinImportDate = (int?)value; return;
        case "MaxImportDate": MaxImportDate = (int?)value; return;
        case "InvertImportDateRange": InvertImportDateRange = (bool?)value; return;
        case "RequirePlayedInLastNDays": RequirePlayedInLastNDays = (int?)value; return;
        case "ExcludePlayedInLastNDays": ExcludePlayedInLastNDays = (int?)value; return;
        case "RequireImportedInLastNDays": RequireImportedInLastNDays = (int?)value; return;
        case "ExcludeImportedInLastNDays": ExcludeImportedInLastNDays = (int?)value; return;
        // Unlike the nullable scalars, a null element is not accepted here, because unboxing null
        // to int throws NullReferenceException.
        case "RequireRatings": RequireRatings.Add((int)value); return;
        case "ExcludeRatings": ExcludeRatings.Add((int)value); return;
        case "RequireIsFavorite": RequireIsFavorite = (bool?)value; return;
        case "ExcludeIsFavorite": ExcludeIsFavorite = (bool?)value; return;
        case "RequireIsBanned": RequireIsBanned = (bool?)value; return;
        case "ExcludeIsBanned": ExcludeIsBanned = (bool?)value; return;
        case "RequireIsBannedAlbum": RequireIsBannedAlbum = (bool?)value; return;
        case "ExcludeIsBannedAlbum": ExcludeIsBannedAlbum = (bool?)value; return;
        case "RequireIsPick": RequireIsPick = (bool?)value; return;
        case "ExcludeIsPick": ExcludeIsPick = (bool?)value; return;
        case "RequireIsLive": RequireIsLive = (bool?)value; return;
        case "ExcludeIsLive": ExcludeIsLive = (bool?)value; return;
        case "RequireHasLyrics": RequireHasLyrics = (bool?)value; return;
        case "ExcludeHasLyrics": ExcludeHasLyrics = (bool?)value; return;
        case "RequireInTheMostPlayedN": RequireInTheMostPlayedN = (int?)value; return;
        case "ExcludeInTheMostPlayedN": ExcludeInTheMostPlayedN = (int?)value; return;
        case "IncludeHidden": IncludeHidden = (bool?)value; return;
        case "RequireHidden": RequireHidden = (bool?)value; return;
        case "RequireIsTidal": RequireIsTidal = (bool?)value; return;
        case "ExcludeIsTidal": ExcludeIsTidal = (bool?)value; return;
        case "RequireIsQobuz": RequireIsQobuz = (bool?)value; return;
        case "ExcludeIsQobuz": ExcludeIsQobuz = (bool?)value; return;
        case "RequireIsLossy": RequireIsLossy = (bool?)value; return;
        case "ExcludeIsLossy": ExcludeIsLossy = (bool?)value; return;
        case "RequireIsLossless": RequireIsLossless = (bool?)value; return;
        case "ExcludeIsLossless": ExcludeIsLossless = (bool?)value; return;
        case "RequireIsLocal": RequireIsLocal = (bool?)value; return;
        case "ExcludeIsLocal": ExcludeIsLocal = (bool?)value; return;
        case "MinPlayCount": MinPlayCount = (int?)value; return;
        case "MaxPlayCount": MaxPlayCount = (int?)value; return;
        case "RequireIsExportSupported": RequireIsExportSupported = (bool?)value; return;
        case "ExcludeIsExportSupported": ExcludeIsExportSupported = (bool?)value; return;
        case "RequireIsDownloadSupported": RequireIsDownloadSupported = (bool?)value; return;
        case "ExcludeIsDownloadSupported": ExcludeIsDownloadSupported = (bool?)value; return;
        case "RequireIsAvailable": RequireIsAvailable = (bool?)value; return;
        case "ExcludeIsAvailable": ExcludeIsAvailable = (bool?)value; return;
        case "RequireIsMQA": RequireIsMQA = (bool?)value; return;
        case "ExcludeIsMQA": ExcludeIsMQA = (bool?)value; return;
        case "RequireInDirectory": RequireInDirectory = (string)value; return;
        case "RequireSampleRates": RequireSampleRates.Add((int)value); return;
        case "ExcludeSampleRates": ExcludeSampleRates.Add((int)value); return;
        case "MinLossyBitRate": MinLossyBitRate = (int?)value; return;
        case "MaxLossyBitRate": MaxLossyBitRate = (int?)value; return;
        // These are the only double-typed properties. SetField unboxes to double?, so a boxed
        // double such as 6.5 works, while a boxed int 6 or a float throws InvalidCastException.
        case "MinLoudnessRange": MinLoudnessRange = (double?)value; return;
        case "MaxLoudnessRange": MaxLoudnessRange = (double?)value; return;
        case "RequireBitsPerSample": RequireBitsPerSample.Add((int)value); return;
        case "ExcludeBitsPerSample": ExcludeBitsPerSample.Add((int)value); return;
        case "RequireChannelLayout": RequireChannelLayout.Add((string)value); return;
        case "ExcludeChannelLayout": ExcludeChannelLayout.Add((string)value); return;
        case "RequireFileFormats": RequireFileFormats.Add((int)value); return;
        case "ExcludeFileFormats": ExcludeFileFormats.Add((int)value); return;
        case "RequireIsCorrupt": RequireIsCorrupt = (bool?)value; return;
        case "ExcludeIsCorrupt": ExcludeIsCorrupt = (bool?)value; return;
        case "RequireIsIdentified": RequireIsIdentified = (bool?)value; return;
        case "ExcludeIsIdentified": ExcludeIsIdentified = (bool?)value; return;
        case "RequireTags": RequireTags.Add((string)value); return;
        case "ExcludeTags": ExcludeTags.Add((string)value); return;
      }
      // Reached only for names that no case matched. The DynamicMessage is made on demand, so a
      // message with only known fields leaves HasUnknownFields false.
      if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
      _dynamicmessage.SetField(name, value);
    }

    /// <summary>
    /// No property of this class is object-valued, so every nested field is sent to the
    /// DynamicMessage whatever its name, and the first call creates that store.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
      return _dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Null fields and null lists are left out; a reader takes them as the default.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      // Known fields are emitted in declaration order regardless of the order they were read;
      // Version is written first and unconditionally.
      writer.WriteField("Version", Version);
      if (UiLanguage != null) { writer.WriteField("UiLanguage", UiLanguage); }
      if (Ordering != null) { writer.WriteField("Ordering", Ordering); }
      if (Direction != null) { writer.WriteField("Direction", Direction); }
      if (RandomSeed != null) { writer.WriteField("RandomSeed", RandomSeed); }
      if (TrackTitleTextFilter != null) { writer.WriteField("TrackTitleTextFilter", TrackTitleTextFilter); }
      if (AlbumTitleTextFilter != null) { writer.WriteField("AlbumTitleTextFilter", AlbumTitleTextFilter); }
      if (AlbumPerformedByTextFilter != null) { writer.WriteField("AlbumPerformedByTextFilter", AlbumPerformedByTextFilter); }
      if (TrackMainPerformerTextFilter != null) { writer.WriteField("TrackMainPerformerTextFilter", TrackMainPerformerTextFilter); }
      if (TrackComposerTextFilter != null) { writer.WriteField("TrackComposerTextFilter", TrackComposerTextFilter); }
      if (PathTextFilter != null) { writer.WriteField("PathTextFilter", PathTextFilter); }
      if (TextFilter != null) { writer.WriteField("TextFilter", TextFilter); }
      if (TextFilterIgnoresMainPerformer != null) { writer.WriteField("TextFilterIgnoresMainPerformer", TextFilterIgnoresMainPerformer); }
      // A mode is written only when non-null, independently of whether its lists below hold
      // anything.
      if (MainPerformersMode != null) { writer.WriteField("MainPerformersMode", MainPerformersMode); }
      // Empty lists still produce a BeginArray and EndArray pair with nothing between; only a null
      // list is left out.
      WriteList(writer, "RequireMainPerformers", RequireMainPerformers);
      WriteList(writer, "ExcludeMainPerformers", ExcludeMainPerformers);
      if (PerformersMode != null) { writer.WriteField("PerformersMode", PerformersMode); }
      WriteList(writer, "RequirePerformers", RequirePerformers);
      WriteList(writer, "ExcludePerformers", ExcludePerformers);
      if (ComposersMode != null) { writer.WriteField("ComposersMode", ComposersMode); }
      WriteList(writer, "RequireComposers", RequireComposers);
      WriteList(writer, "ExcludeComposers", ExcludeComposers);
      if (ConductorsMode != null) { writer.WriteField("ConductorsMode", ConductorsMode); }
      WriteList(writer, "RequireConductors", RequireConductors);
      WriteList(writer, "ExcludeConductors", ExcludeConductors);
      if (ProductionMode != null) { writer.WriteField("ProductionMode", ProductionMode); }
      WriteList(writer, "RequireProduction", RequireProduction);
      WriteList(writer, "ExcludeProduction", ExcludeProduction);
      WriteList(writer, "RequireLocations", RequireLocations);
      WriteList(writer, "ExcludeLocations", ExcludeLocations);
      WriteList(writer, "RequireTagIds", RequireTagIds);
      WriteList(writer, "ExcludeTagIds", ExcludeTagIds);
      if (LabelsMode != null) { writer.WriteField("LabelsMode", LabelsMode); }
      WriteList(writer, "RequireLabels", RequireLabels);
      WriteList(writer, "ExcludeLabels", ExcludeLabels);
      if (GenresMode != null) { writer.WriteField("GenresMode", GenresMode); }
      WriteList(writer, "RequireGenres", RequireGenres);
      WriteList(writer, "ExcludeGenres", ExcludeGenres);
      // The date bounds and the invert flag are three separate writes, each skipped only when its
      // own property is null.
      if (MinDate != null) { writer.WriteField("MinDate", MinDate); }
      if (MaxDate != null) { writer.WriteField("MaxDate", MaxDate); }
      if (InvertDateRange != null) { writer.WriteField("InvertDateRange", InvertDateRange); }
      if (MinImportDate != null) { writer.WriteField("MinImportDate", MinImportDate); }
      if (MaxImportDate != null) { writer.WriteField("MaxImportDate", MaxImportDate); }
      if (InvertImportDateRange != null) { writer.WriteField("InvertImportDateRange", InvertImportDateRange); }
      if (RequirePlayedInLastNDays != null) { writer.WriteField("RequirePlayedInLastNDays", RequirePlayedInLastNDays); }
      if (ExcludePlayedInLastNDays != null) { writer.WriteField("ExcludePlayedInLastNDays", ExcludePlayedInLastNDays); }
      if (RequireImportedInLastNDays != null) { writer.WriteField("RequireImportedInLastNDays", RequireImportedInLastNDays); }
      if (ExcludeImportedInLastNDays != null) { writer.WriteField("ExcludeImportedInLastNDays", ExcludeImportedInLastNDays); }
      WriteList(writer, "RequireRatings", RequireRatings);
      WriteList(writer, "ExcludeRatings", ExcludeRatings);
      if (RequireIsFavorite != null) { writer.WriteField("RequireIsFavorite", RequireIsFavorite); }
      if (ExcludeIsFavorite != null) { writer.WriteField("ExcludeIsFavorite", ExcludeIsFavorite); }
      if (RequireIsBanned != null) { writer.WriteField("RequireIsBanned", RequireIsBanned); }
      if (ExcludeIsBanned != null) { writer.WriteField("ExcludeIsBanned", ExcludeIsBanned); }
      if (RequireIsBannedAlbum != null) { writer.WriteField("RequireIsBannedAlbum", RequireIsBannedAlbum); }
      if (ExcludeIsBannedAlbum != null) { writer.WriteField("ExcludeIsBannedAlbum", ExcludeIsBannedAlbum); }
      if (RequireIsPick != null) { writer.WriteField("RequireIsPick", RequireIsPick); }
      if (ExcludeIsPick != null) { writer.WriteField("ExcludeIsPick", ExcludeIsPick); }
      if (RequireIsLive != null) { writer.WriteField("RequireIsLive", RequireIsLive); }
      if (ExcludeIsLive != null) { writer.WriteField("ExcludeIsLive", ExcludeIsLive); }
      if (RequireHasLyrics != null) { writer.WriteField("RequireHasLyrics", RequireHasLyrics); }
      if (ExcludeHasLyrics != null) { writer.WriteField("ExcludeHasLyrics", ExcludeHasLyrics); }
      if (RequireInTheMostPlayedN != null) { writer.WriteField("RequireInTheMostPlayedN", RequireInTheMostPlayedN); }
      if (ExcludeInTheMostPlayedN != null) { writer.WriteField("ExcludeInTheMostPlayedN", ExcludeInTheMostPlayedN); }
      if (IncludeHidden != null) { writer.WriteField("IncludeHidden", IncludeHidden); }
      if (RequireHidden != null) { writer.WriteField("RequireHidden", RequireHidden); }
      if (RequireIsTidal != null) { writer.WriteField("RequireIsTidal", RequireIsTidal); }
      if (ExcludeIsTidal != null) { writer.WriteField("ExcludeIsTidal", ExcludeIsTidal); }
      if (RequireIsQobuz != null) { writer.WriteField("RequireIsQobuz", RequireIsQobuz); }
      if (ExcludeIsQobuz != null) { writer.WriteField("ExcludeIsQobuz", ExcludeIsQobuz); }
      if (RequireIsLossy != null) { writer.WriteField("RequireIsLossy", RequireIsLossy); }
      if (ExcludeIsLossy != null) { writer.WriteField("ExcludeIsLossy", ExcludeIsLossy); }
      if (RequireIsLossless != null) { writer.WriteField("RequireIsLossless", RequireIsLossless); }
      if (ExcludeIsLossless != null) { writer.WriteField("ExcludeIsLossless", ExcludeIsLossless); }
      if (RequireIsLocal != null) { writer.WriteField("RequireIsLocal", RequireIsLocal); }
      if (ExcludeIsLocal != null) { writer.WriteField("ExcludeIsLocal", ExcludeIsLocal); }
      if (MinPlayCount != null) { writer.WriteField("MinPlayCount", MinPlayCount); }
      if (MaxPlayCount != null) { writer.WriteField("MaxPlayCount", MaxPlayCount); }
      if (RequireIsExportSupported != null) { writer.WriteField("RequireIsExportSupported", RequireIsExportSupported); }
      if (ExcludeIsExportSupported != null) { writer.WriteField("ExcludeIsExportSupported", ExcludeIsExportSupported); }
      if (RequireIsDownloadSupported != null) { writer.WriteField("RequireIsDownloadSupported", RequireIsDownloadSupported); }
      if (ExcludeIsDownloadSupported != null) { writer.WriteField("ExcludeIsDownloadSupported", ExcludeIsDownloadSupported); }
      if (RequireIsAvailable != null) { writer.WriteField("RequireIsAvailable", RequireIsAvailable); }
      if (ExcludeIsAvailable != null) { writer.WriteField("ExcludeIsAvailable", ExcludeIsAvailable); }
      if (RequireIsMQA != null) { writer.WriteField("RequireIsMQA", RequireIsMQA); }
      if (ExcludeIsMQA != null) { writer.WriteField("ExcludeIsMQA", ExcludeIsMQA); }
      // Written as a single field, not an array, unlike the list properties around it.
      if (RequireInDirectory != null) { writer.WriteField("RequireInDirectory", RequireInDirectory); }
      WriteList(writer, "RequireSampleRates", RequireSampleRates);
      WriteList(writer, "ExcludeSampleRates", ExcludeSampleRates);
      if (MinLossyBitRate != null) { writer.WriteField("MinLossyBitRate", MinLossyBitRate); }
      if (MaxLossyBitRate != null) { writer.WriteField("MaxLossyBitRate", MaxLossyBitRate); }
      if (MinLoudnessRange != null) { writer.WriteField("MinLoudnessRange", MinLoudnessRange); }
      if (MaxLoudnessRange != null) { writer.WriteField("MaxLoudnessRange", MaxLoudnessRange); }
      WriteList(writer, "RequireBitsPerSample", RequireBitsPerSample);
      WriteList(writer, "ExcludeBitsPerSample", ExcludeBitsPerSample);
      WriteList(writer, "RequireChannelLayout", RequireChannelLayout);
      WriteList(writer, "ExcludeChannelLayout", ExcludeChannelLayout);
      WriteList(writer, "RequireFileFormats", RequireFileFormats);
      WriteList(writer, "ExcludeFileFormats", ExcludeFileFormats);
      if (RequireIsCorrupt != null) { writer.WriteField("RequireIsCorrupt", RequireIsCorrupt); }
      if (ExcludeIsCorrupt != null) { writer.WriteField("ExcludeIsCorrupt", ExcludeIsCorrupt); }
      if (RequireIsIdentified != null) { writer.WriteField("RequireIsIdentified", RequireIsIdentified); }
      if (ExcludeIsIdentified != null) { writer.WriteField("ExcludeIsIdentified", ExcludeIsIdentified); }
      WriteList(writer, "RequireTags", RequireTags);
      WriteList(writer, "ExcludeTags", ExcludeTags);
      // Kept fields always come after every known field, so a round trip preserves them but places
      // them at the end.
      if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    /// <summary>
    /// Each element becomes a WriteField under the list's own name, between BeginArray and
    /// EndArray. For RequireSampleRates [44100, 48000] that is BeginArray, WriteField 44100,
    /// WriteField 48000, then EndArray.
    /// </summary>
    static void WriteList<T>(IMessageWriter writer, string name, IList<T> items)
    {
      // A null list, possible only if a caller assigned null, produces no output at all.
      if (items == null)
        return;
      writer.BeginArray(name);
      // Elements go out in list order, which is the order SetField appended them, so a round trip
      // preserves element order.
      foreach (var item in items) { writer.WriteField(name, item); }
      writer.EndArray(name);
    }

    /// <summary>
    /// Always succeeds: contradictory settings, such as RequireIsLossy and ExcludeIsLossy both
    /// true, or MinPlayCount above MaxPlayCount, are accepted here.
    /// </summary>
    public void Validate(string prefix)
    {
      // No field is required.
    }

    public void Clear()
    {
      // Scalars go back to their type defaults: Version to 0, which is still written, and every
      // nullable property to null, which is not.
      Version = default;
      UiLanguage = default;
      Ordering = default;
      Direction = default;
      // RandomSeed goes back to null, so a cleared instance writes no seed.
      RandomSeed = default;
      TrackTitleTextFilter = default;
      AlbumTitleTextFilter = default;
      AlbumPerformedByTextFilter = default;
      TrackMainPerformerTextFilter = default;
      TrackComposerTextFilter = default;
      PathTextFilter = default;
      TextFilter = default;
      TextFilterIgnoresMainPerformer = default;
      MainPerformersMode = default;
      // Lists get fresh instances instead of being emptied. A caller holding a reference to the
      // old list keeps its contents, and that caller's later changes no longer affect this object.
      RequireMainPerformers = new List<byte[]>();
      ExcludeMainPerformers = new List<byte[]>();
      PerformersMode = default;
      RequirePerformers = new List<byte[]>();
      ExcludePerformers = new List<byte[]>();
      ComposersMode = default;
      RequireComposers = new List<byte[]>();
      ExcludeComposers = new List<byte[]>();
      ConductorsMode = default;
      RequireConductors = new List<byte[]>();
      ExcludeConductors = new List<byte[]>();
      ProductionMode = default;
      RequireProduction = new List<byte[]>();
      ExcludeProduction = new List<byte[]>();
      RequireLocations = new List<Guid>();
      ExcludeLocations = new List<Guid>();
      RequireTagIds = new List<Sooid>();
      ExcludeTagIds = new List<Sooid>();
      LabelsMode = default;
      RequireLabels = new List<string>();
      ExcludeLabels = new List<string>();
      GenresMode = default;
      RequireGenres = new List<string>();
      ExcludeGenres = new List<string>();
      MinDate = default;
      MaxDate = default;
      InvertDateRange = default;
      MinImportDate = default;
      MaxImportDate = default;
      InvertImportDateRange = default;
      RequirePlayedInLastNDays = default;
      ExcludePlayedInLastNDays = default;
      RequireImportedInLastNDays = default;
      ExcludeImportedInLastNDays = default;
      RequireRatings = new List<int>();
      ExcludeRatings = new List<int>();
      RequireIsFavorite = default;
      ExcludeIsFavorite = default;
      RequireIsBanned = default;
      ExcludeIsBanned = default;
      RequireIsBannedAlbum = default;
      ExcludeIsBannedAlbum = default;
      RequireIsPick = default;
      ExcludeIsPick = default;
      RequireIsLive = default;
      ExcludeIsLive = default;
      RequireHasLyrics = default;
      ExcludeHasLyrics = default;
      RequireInTheMostPlayedN = default;
      ExcludeInTheMostPlayedN = default;
      IncludeHidden = default;
      RequireHidden = default;
      RequireIsTidal = default;
      ExcludeIsTidal = default;
      RequireIsQobuz = default;
      ExcludeIsQobuz = default;
      RequireIsLossy = default;
      ExcludeIsLossy = default;
      RequireIsLossless = default;
      ExcludeIsLossless = default;
      RequireIsLocal = default;
      ExcludeIsLocal = default;
      MinPlayCount = default;
      MaxPlayCount = default;
      RequireIsExportSupported = default;
      ExcludeIsExportSupported = default;
      RequireIsDownloadSupported = default;
      ExcludeIsDownloadSupported = default;
      RequireIsAvailable = default;
      ExcludeIsAvailable = default;
      RequireIsMQA = default;
      ExcludeIsMQA = default;
      // RequireInDirectory returns to null, so it is omitted until set again.
      RequireInDirectory = default;
      RequireSampleRates = new List<int>();
      ExcludeSampleRates = new List<int>();
      MinLossyBitRate = default;
      MaxLossyBitRate = default;
      MinLoudnessRange = default;
      MaxLoudnessRange = default;
      RequireBitsPerSample = new List<int>();
      ExcludeBitsPerSample = new List<int>();
      RequireChannelLayout = new List<string>();
      ExcludeChannelLayout = new List<string>();
      RequireFileFormats = new List<int>();
      ExcludeFileFormats = new List<int>();
      RequireIsCorrupt = default;
      ExcludeIsCorrupt = default;
      RequireIsIdentified = default;
      ExcludeIsIdentified = default;
      RequireTags = new List<string>();
      ExcludeTags = new List<string>();
      // Dropping the DynamicMessage discards all kept fields and makes HasUnknownFields false.
      _dynamicmessage = null;
    }
  }
}
