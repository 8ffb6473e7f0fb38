/*
 * Holds every setting of one saved album query and moves it to and from a field-by-name message
 * stream. A reader pushes fields through SetField one at a time: scalars overwrite, list fields
 * append, and any unmatched name goes to a DynamicMessage that is created only when first needed.
 * MakeObjectField sends nested objects the same way. Serialize walks the known fields in a fixed
 * order, skipping unset values, then appends whatever the DynamicMessage holds. Clear returns the
 * object to its constructed state, including dropping the unknown fields, so one instance can be
 * reused for another read.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace MusicQuery
{
  /// <summary>
  /// A saved album query as the library stores it (smart playlists, radio specs). The album query
  /// serializer fills and reads it: performers as persistent ids, tags as ids with old tag names,
  /// locations by id, enums as integers, dates in their binary form, and null for every default.
  /// Field names not known here are kept and written back, so a newer message survives a round trip.
  /// </summary>
  public class AlbumCriteria : IMessage, IReportsUnknownFields
  {
    /// <summary>
    /// Created on the first unmatched name in SetField or on any MakeObjectField call, and set back
    /// to null only by Clear. While it is null the object carries no extra fields and
    /// HasUnknownFields reports false.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// The one known scalar that is not nullable. It defaults to 0, and Serialize writes it on
    /// every call, even when it is 0. SetField unboxes it as int, so a reader must hand it a boxed
    /// int; a null value throws.
    /// </summary>
    public int Version { get; set; }
    /// <summary>
    /// Strings are written only when not null, so an empty string is still written while a null one
    /// is left out.
    /// </summary>
    public string UiLanguage { get; set; }
    /// <summary>
    /// Nullable int scalars. SetField unboxes them with (int?), so both a boxed int and null land
    /// here, and a later call for the same name replaces the earlier value.
    /// </summary>
    public int? Ordering { get; set; }
    public int? Direction { get; set; }
    /// <summary>
    /// RandomSeed is stored and written like any other nullable int; nothing in this class produces
    /// or reads a seed.
    /// </summary>
    public int? RandomSeed { get; set; }
    /// <summary>
    /// TextFilter keeps the string exactly as given; this class does no trimming or case change.
    /// </summary>
    public string TextFilter { get; set; }
    /// <summary>
    /// List properties start as empty lists and have public setters. SetField appends to whatever
    /// list is current, so if a caller has replaced a list with null, the next element for that
    /// name throws on Add.
    /// </summary>
    public IList<Sooid> RequireTagIds { get; set; } = new List<Sooid>();
    public IList<Sooid> ExcludeTagIds { get; set; } = new List<Sooid>();
    /// <summary>
    /// Each Mode value sits next to the Require and Exclude lists for the same subject. This class
    /// only stores the three and writes them in the order mode, require list, exclude list.
    /// </summary>
    public CriteriaMode? LabelsMode { get; set; }
    public IList<string> RequireLabels { get; set; } = new List<string>();
    public IList<string> ExcludeLabels { get; set; } = new List<string>();
    public CriteriaMode? GenresMode { get; set; }
    public IList<string> RequireGenres { get; set; } = new List<string>();
    public IList<string> ExcludeGenres { get; set; } = new List<string>();
    public CriteriaMode? MainPerformersMode { get; set; }
    /// <summary>
    /// Each byte[] element is kept as the very array the reader passed, because List.Add stores the
    /// reference. Changing that array afterwards changes what this query holds and what Serialize
    /// writes.
    /// </summary>
    public IList<byte[]> RequireMainPerformers { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludeMainPerformers { get; set; } = new List<byte[]>();
    public CriteriaMode? PerformersMode { get; set; }
    public IList<byte[]> RequirePerformers { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludePerformers { get; set; } = new List<byte[]>();
    public CriteriaMode? ProductionMode { get; set; }
    public IList<byte[]> RequireProduction { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludeProduction { get; set; } = new List<byte[]>();
    public CriteriaMode? ComposersMode { get; set; }
    public IList<byte[]> RequireComposers { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludeComposers { get; set; } = new List<byte[]>();
    public CriteriaMode? ConductorsMode { get; set; }
    public IList<byte[]> RequireConductors { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludeConductors { get; set; } = new List<byte[]>();
    /// <summary>
    /// Location lists hold Guid values unboxed with (Guid) in SetField, so each element must arrive
    /// as a boxed Guid.
    /// </summary>
    public IList<Guid> RequireLocations { get; set; } = new List<Guid>();
    public IList<Guid> ExcludeLocations { get; set; } = new List<Guid>();
    /// <summary>
    /// Sooid lists get one Sooid per SetField call, and Serialize writes each element with its own
    /// WriteField call.
    /// </summary>
    public IList<Sooid> RequireDownloadedAlbumIds { get; set; } = new List<Sooid>();
    public IList<Sooid> ExcludeDownloadedAlbumIds { get; set; } = new List<Sooid>();
    /// <summary>
    /// Nullable bools carry three states: Serialize leaves out null, but writes false just like
    /// true. The Require and Exclude flags of one pair are independent properties; nothing here
    /// links them.
    /// </summary>
    public bool? RequireIsFavorite { get; set; }
    public bool? ExcludeIsFavorite { get; set; }
    public bool? RequireIsBanned { get; set; }
    public bool? ExcludeIsBanned { get; set; }
    public bool? RequireIsBannedTrack { get; set; }
    public bool? ExcludeIsBannedTrack { get; set; }
    public bool? RequireIsAvailableTrack { get; set; }
    public bool? ExcludeIsAvailableTrack { get; set; }
    public bool? RequireIsPick { get; set; }
    public bool? ExcludeIsPick { get; set; }
    public bool? RequireIsLive { get; set; }
    public bool? ExcludeIsLive { get; set; }
    public bool? RequireIsCompilation { get; set; }
    public bool? ExcludeIsCompilation { get; set; }
    public bool? RequireIsBootleg { get; set; }
    public bool? ExcludeIsBootleg { get; set; }
    /// <summary>
    /// Integer lists take plain int elements. SetField unboxes with (int), so a null element cannot
    /// be added to these lists.
    /// </summary>
    public IList<int> RequireRatings { get; set; } = new List<int>();
    public IList<int> ExcludeRatings { get; set; } = new List<int>();
    public IList<int> RequireTypes { get; set; } = new List<int>();
    public IList<int> ExcludeTypes { get; set; } = new List<int>();
    public bool? RequireIsExportSupported { get; set; }
    public bool? ExcludeIsExportSupported { get; set; }
    public bool? RequireIsDownloadSupported { get; set; }
    public bool? ExcludeIsDownloadSupported { get; set; }
    public bool? RequireIsMQA { get; set; }
    public bool? ExcludeIsMQA { get; set; }
    /// <summary>
    /// Min and Max bounds are separate nullable values. Either may be null on its own, and this
    /// class never compares one with the other.
    /// </summary>
    public int? MinImageCount { get; set; }
    public int? MaxImageCount { get; set; }
    public bool? RequireHasGenres { get; set; }
    public bool? ExcludeHasGenres { get; set; }
    public int? MinMediaCount { get; set; }
    public int? MaxMediaCount { get; set; }
    public int? MinTrackCount { get; set; }
    public int? MaxTrackCount { get; set; }
    /// <summary>
    /// Audio property lists (sample rates, bits per sample, file formats) hold plain ints stored as
    /// given; there is no range check here.
    /// </summary>
    public IList<int> RequireSampleRates { get; set; } = new List<int>();
    public IList<int> ExcludeSampleRates { get; set; } = new List<int>();
    public int? MinLossyBitRate { get; set; }
    public int? MaxLossyBitRate { get; set; }
    /// <summary>
    /// The only double-typed fields. SetField unboxes them with (double?), so a value the reader
    /// boxed as another numeric type, such as float or int, fails the cast.
    /// </summary>
    public double? MinLoudnessRange { get; set; }
    public double? MaxLoudnessRange { get; set; }
    public IList<int> RequireBitsPerSample { get; set; } = new List<int>();
    public IList<int> ExcludeBitsPerSample { get; set; } = new List<int>();
    /// <summary>
    /// Channel layouts are strings cast with (string) in SetField, so a null value is accepted and
    /// added as a null element.
    /// </summary>
    public IList<string> RequireChannelLayout { get; set; } = new List<string>();
    public IList<string> ExcludeChannelLayout { get; set; } = new List<string>();
    public IList<int> RequireFileFormats { get; set; } = new List<int>();
    public IList<int> ExcludeFileFormats { get; set; } = new List<int>();
    /// <summary>
    /// Day-count and top-N limits are nullable ints like the bounds above; null leaves the limit
    /// out of the written message.
    /// </summary>
    public int? RequirePlayedInLastNDays { get; set; }
    public int? ExcludePlayedInLastNDays { get; set; }
    public int? RequireImportedInLastNDays { get; set; }
    public int? ExcludeImportedInLastNDays { get; set; }
    public int? RequireInTheMostPlayedN { get; set; }
    public int? ExcludeInTheMostPlayedN { get; set; }
    /// <summary>
    /// Date bounds are stored as int; this class neither checks nor converts them.
    /// </summary>
    public int? MinDate { get; set; }
    public int? MaxDate { get; set; }
    /// <summary>
    /// Each inversion flag is stored beside the range it follows; like every nullable bool, it is
    /// not written when null.
    /// </summary>
    public bool? InvertDateRange { get; set; }
    public int? MinImportDate { get; set; }
    public int? MaxImportDate { get; set; }
    public bool? InvertImportDateRange { get; set; }
    public bool? IncludeHidden { get; set; }
    /// <summary>
    /// SimilarToAlbums is a byte[] list with no Require or Exclude partner. Its elements are
    /// appended one per SetField call, like the other lists.
    /// </summary>
    public IList<byte[]> SimilarToAlbums { get; set; } = new List<byte[]>();
    public IList<int> RequireMainImageSizes { get; set; } = new List<int>();
    public IList<int> ExcludeMainImageSizes { get; set; } = new List<int>();
    public bool? RequireHasMainImage { get; set; }
    public bool? ExcludeHasMainImage { get; set; }
    public bool? RequireContiguousTracks { get; set; }
    public bool? ExcludeContiguousTracks { get; set; }
    public bool? RequireHasDate { get; set; }
    public bool? ExcludeHasDate { get; set; }
    public bool? RequireHasCorruptTracks { get; set; }
    public bool? ExcludeHasCorruptTracks { get; set; }
    public bool? RequireIsIdentified { get; set; }
    public bool? ExcludeIsIdentified { get; set; }
    public bool? RequireMultipleFileFormats { get; set; }
    public bool? ExcludeMultipleFileFormats { get; set; }
    /// <summary>
    /// RequireDuplicates and RequireHidden have no Exclude twins here, unlike most flags, and
    /// IncludeHidden above is a separate field.
    /// </summary>
    public bool? RequireDuplicates { get; set; }
    public bool? RequireHidden { get; set; }
    public bool? RequireHasBackCover { get; set; }
    public bool? ExcludeHasBackCover { get; set; }
    public bool? RequireHasLinerNotes { get; set; }
    public bool? ExcludeHasLinerNotes { get; set; }
    public bool? RequireHasPdf { get; set; }
    public bool? ExcludeHasPdf { get; set; }
    public bool? RequireHasAdditionalImages { get; set; }
    public bool? ExcludeHasAdditionalImages { get; set; }
    /// <summary>
    /// LanguagePreferences keeps elements in arrival order, because SetField appends and Serialize
    /// writes a list front to back.
    /// </summary>
    public IList<string> LanguagePreferences { get; set; } = new List<string>();
    /// <summary>
    /// RequireTags and ExcludeTags are string lists filled separately from RequireTagIds and
    /// ExcludeTagIds. SetField and Serialize handle the two kinds independently and never copy one
    /// into the other.
    /// </summary>
    public IList<string> RequireTags { get; set; } = new List<string>();
    public IList<string> ExcludeTags { get; set; } = new List<string>();

    /// <summary>
    /// Uses the runtime type, so for this class it is "MusicQuery.AlbumCriteria", and a subclass
    /// reports its own full name.
    /// </summary>
    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True from the first unmatched SetField name, or any MakeObjectField call, until Clear runs.
    /// </summary>
    public bool HasUnknownFields => _dynamicmessage != null;

    /// <summary>
    /// All formatting goes to StringMessageWriter.MessageToStringForLog with this instance; this
    /// method reads no field itself.
    /// </summary>
    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// A list field takes one element per call, in the order they were written.
    /// </summary>
    public void SetField(string name, object value)
    {
      // Matching is by exact, case-sensitive string. A name with different casing, such as
      // "version", falls through to the unknown-field path below and is kept there rather than
      // setting Version.
      switch (name)
      {
        // Every case returns at once, so only names with no case reach the DynamicMessage code
        // after the switch.
        case "Version": Version = (int)value; return;
        case "UiLanguage": UiLanguage = (string)value; return;
        // A scalar set twice keeps only the last value: "Ordering" sent with 3 and then 5 leaves
        // Ordering at 5.
        case "Ordering": Ordering = (int?)value; return;
        case "Direction": Direction = (int?)value; return;
        case "RandomSeed": RandomSeed = (int?)value; return;
        case "TextFilter": TextFilter = (string)value; return;
        // List cases add exactly one element per call. Sending "RequireTagIds" twice with the same
        // Sooid leaves two equal entries, since duplicates are not filtered.
        case "RequireTagIds": RequireTagIds.Add((Sooid)value); return;
        case "ExcludeTagIds": ExcludeTagIds.Add((Sooid)value); return;
        // Mode values are unboxed to CriteriaMode?, so the boxed value must match that type or be
        // null.
        case "LabelsMode": LabelsMode = (CriteriaMode?)value; return;
        case "RequireLabels": RequireLabels.Add((string)value); return;
        case "ExcludeLabels": ExcludeLabels.Add((string)value); return;
        case "GenresMode": GenresMode = (CriteriaMode?)value; return;
        case "RequireGenres": RequireGenres.Add((string)value); return;
        case "ExcludeGenres": ExcludeGenres.Add((string)value); return;
        case "MainPerformersMode": MainPerformersMode = (CriteriaMode?)value; return;
        case "RequireMainPerformers": RequireMainPerformers.Add((byte[])value); return;
        case "ExcludeMainPerformers": ExcludeMainPerformers.Add((byte[])value); return;
        case "PerformersMode": PerformersMode = (CriteriaMode?)value; return;
        case "RequirePerformers": RequirePerformers.Add((byte[])value); return;
        case "ExcludePerformers": ExcludePerformers.Add((byte[])value); return;
        case "ProductionMode": ProductionMode = (CriteriaMode?)value; return;
        case "RequireProduction": RequireProduction.Add((byte[])value); return;
        case "ExcludeProduction": ExcludeProduction.Add((byte[])value); return;
        case "ComposersMode": ComposersMode = (CriteriaMode?)value; return;
        case "RequireComposers": RequireComposers.Add((byte[])value); return;
        case "ExcludeComposers": ExcludeComposers.Add((byte[])value); return;
        case "ConductorsMode": ConductorsMode = (CriteriaMode?)value; return;
        case "RequireConductors": RequireConductors.Add((byte[])value); return;
        case "ExcludeConductors": ExcludeConductors.Add((byte[])value); return;
        case "RequireLocations": RequireLocations.Add((Guid)value); return;
        case "ExcludeLocations": ExcludeLocations.Add((Guid)value); return;
        case "RequireDownloadedAlbumIds": RequireDownloadedAlbumIds.Add((Sooid)value); return;
        case "ExcludeDownloadedAlbumIds": ExcludeDownloadedAlbumIds.Add((Sooid)value); return;
        case "RequireIsFavorite": RequireIsFavorite = (bool?)value; return;
        case "ExcludeIsFavorite": ExcludeIsFavorite = (bool?)value; return;
        case "RequireIsBanned": RequireIsBanned = (bool?)value; return;
        case "ExcludeIsBanned": ExcludeIsBanned = (bool?)value; return;
        case "RequireIsBannedTrack": RequireIsBannedTrack = (bool?)value; return;
        case "ExcludeIsBannedTrack": ExcludeIsBannedTrack = (bool?)value; return;
        case "RequireIsAvailableTrack": RequireIsAvailableTrack = (bool?)value; return;
        case "ExcludeIsAvailableTrack": ExcludeIsAvailableTrack = (bool?)value; return;
        case "RequireIsPick": RequireIsPick = (bool?)value; return;
        case "ExcludeIsPick": ExcludeIsPick = (bool?)value; return;
        case "RequireIsLive": RequireIsLive = (bool?)value; return;
        case "ExcludeIsLive": ExcludeIsLive = (bool?)value; return;
        case "RequireIsCompilation": RequireIsCompilation = (bool?)value; return;
        case "ExcludeIsCompilation": ExcludeIsCompilation = (bool?)value; return;
        case "RequireIsBootleg": RequireIsBootleg = (bool?)value; return;
        case "ExcludeIsBootleg": ExcludeIsBootleg = (bool?)value; return;
        case "RequireRatings": RequireRatings.Add((int)value); return;
        case "ExcludeRatings": ExcludeRatings.Add((int)value); return;
        case "RequireTypes": RequireTypes.Add((int)value); return;
        case "ExcludeTypes": ExcludeTypes.Add((int)value); return;
        case "RequireIsExportSupported": RequireIsExportSupported = (bool?)value; return;
        case "ExcludeIsExportSupported": ExcludeIsExportSupported = (bool?)value; return;
        case "RequireIsDownloadSupported": RequireIsDownloadSupported = (bool?)value; return;
        case "ExcludeIsDownloadSupported": ExcludeIsDownloadSupported = (bool?)value; return;
        case "RequireIsMQA": RequireIsMQA = (bool?)value; return;
        case "ExcludeIsMQA": ExcludeIsMQA = (bool?)value; return;
        case "MinImageCount": MinImageCount = (int?)value; return;
        case "MaxImageCount": MaxImageCount = (int?)value; return;
        case "RequireHasGenres": RequireHasGenres = (bool?)value; return;
        case "ExcludeHasGenres": ExcludeHasGenres = (bool?)value; return;
        case "MinMediaCount": MinMediaCount = (int?)value; return;
        case "MaxMediaCount": MaxMediaCount = (int?)value; return;
        case "MinTrackCount": MinTrackCount = (int?)value; return;
        case "MaxTrackCount": MaxTrackCount = (int?)value; return;
        case "RequireSampleRates": RequireSampleRates.Add((int)value); return;
        case "ExcludeSampleRates": ExcludeSampleRates.Add((int)value); return;
        case "MinLossyBitRate": MinLossyBitRate = (int?)value; return;
        case "MaxLossyBitRate": MaxLossyBitRate = (int?)value; return;
        case "MinLoudnessRange": MinLoudnessRange = (double?)value; return;
        case "MaxLoudnessRange": MaxLoudnessRange = (double?)value; return;
        case "RequireBitsPerSample": RequireBitsPerSample.Add((int)value); return;
        case "ExcludeBitsPerSample": ExcludeBitsPerSample.Add((int)value); return;
        case "RequireChannelLayout": RequireChannelLayout.Add((string)value); return;
        case "ExcludeChannelLayout": ExcludeChannelLayout.Add((string)value); return;
        case "RequireFileFormats": RequireFileFormats.Add((int)value); return;
        case "ExcludeFileFormats": ExcludeFileFormats.Add((int)value); return;
        case "RequirePlayedInLastNDays": RequirePlayedInLastNDays = (int?)value; return;
        case "ExcludePlayedInLastNDays": ExcludePlayedInLastNDays = (int?)value; return;
        case "RequireImportedInLastNDays": RequireImportedInLastNDays = (int?)value; return;
        case "ExcludeImportedInLastNDays": ExcludeImportedInLastNDays = (int?)value; return;
        case "RequireInTheMostPlayedN": RequireInTheMostPlayedN = (int?)value; return;
        case "ExcludeInTheMostPlayedN": ExcludeInTheMostPlayedN = (int?)value; return;
        case "MinDate": MinDate = (int?)value; return;
        case "MaxDate": MaxDate = (int?)value; return;
        case "InvertDateRange": InvertDateRange = (bool?)value; return;
        case "MinImportDate": MinImportDate = (int?)value; return;
        case "MaxImportDate": MaxImportDate = (int?)value; return;
        case "InvertImportDateRange": InvertImportDateRange = (bool?)value; return;
        case "IncludeHidden": IncludeHidden = (bool?)value; return;
        case "SimilarToAlbums": SimilarToAlbums.Add((byte[])value); return;
        case "RequireMainImageSizes": RequireMainImageSizes.Add((int)value); return;
        case "ExcludeMainImageSizes": ExcludeMainImageSizes.Add((int)value); return;
        case "RequireHasMainImage": RequireHasMainImage = (bool?)value; return;
        case "ExcludeHasMainImage": ExcludeHasMainImage = (bool?)value; return;
        case "RequireContiguousTracks": RequireContiguousTracks = (bool?)value; return;
        case "ExcludeContiguousTracks": ExcludeContiguousTracks = (bool?)value; return;
        case "RequireHasDate": RequireHasDate = (bool?)value; return;
        case "ExcludeHasDate": ExcludeHasDate = (bool?)value; return;
        case "RequireHasCorruptTracks": RequireHasCorruptTracks = (bool?)value; return;
        case "ExcludeHasCorruptTracks": ExcludeHasCorruptTracks = (bool?)value; return;
        case "RequireIsIdentified": RequireIsIdentified = (bool?)value; return;
        case "ExcludeIsIdentified": ExcludeIsIdentified = (bool?)value; return;
        case "RequireMultipleFileFormats": RequireMultipleFileFormats = (bool?)value; return;
        case "ExcludeMultipleFileFormats": ExcludeMultipleFileFormats = (bool?)value; return;
        case "RequireDuplicates": RequireDuplicates = (bool?)value; return;
        case "RequireHidden": RequireHidden = (bool?)value; return;
        case "RequireHasBackCover": RequireHasBackCover = (bool?)value; return;
        case "ExcludeHasBackCover": ExcludeHasBackCover = (bool?)value; return;
        case "RequireHasLinerNotes": RequireHasLinerNotes = (bool?)value; return;
        case "ExcludeHasLinerNotes": ExcludeHasLinerNotes = (bool?)value; return;
        case "RequireHasPdf": RequireHasPdf = (bool?)value; return;
        case "ExcludeHasPdf": ExcludeHasPdf = (bool?)value; return;
        case "RequireHasAdditionalImages": RequireHasAdditionalImages = (bool?)value; return;
        case "ExcludeHasAdditionalImages": ExcludeHasAdditionalImages = (bool?)value; return;
        case "LanguagePreferences": LanguagePreferences.Add((string)value); return;
        case "RequireTags": RequireTags.Add((string)value); return;
        case "ExcludeTags": ExcludeTags.Add((string)value); return;
      }
      // The DynamicMessage is made only when needed, so a message with only known fields keeps
      // _dynamicmessage null and HasUnknownFields false.
      if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
      // The value is passed on unchanged under its original name, which lets Serialize write it
      // back later.
      _dynamicmessage.SetField(name, value);
    }

    /// <summary>
    /// No known field of this class is an object, so every nested message goes to the
    /// DynamicMessage. The returned IMessage is what the reader fills next.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      // Creating the DynamicMessage here makes HasUnknownFields true even before the nested object
      // gets any field.
      if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
      return _dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Null fields and null lists are left out; a reader takes them as the default.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      // Version is written first and always; all other known fields follow in declaration order.
      writer.WriteField("Version", Version);
      // Each null check runs before the write, so a field that was never set produces no call on
      // the writer at all.
      if (UiLanguage != null) { writer.WriteField("UiLanguage", UiLanguage); }
      if (Ordering != null) { writer.WriteField("Ordering", Ordering); }
      if (Direction != null) { writer.WriteField("Direction", Direction); }
      if (RandomSeed != null) { writer.WriteField("RandomSeed", RandomSeed); }
      if (TextFilter != null) { writer.WriteField("TextFilter", TextFilter); }
      // Lists go through WriteList. An empty list still produces a BeginArray and EndArray pair
      // with no items, so an empty list and an absent list come out differently.
      WriteList(writer, "RequireTagIds", RequireTagIds);
      WriteList(writer, "ExcludeTagIds", ExcludeTagIds);
      // A Mode is written before its two lists, matching the field order above.
      if (LabelsMode != null) { writer.WriteField("LabelsMode", LabelsMode); }
      WriteList(writer, "RequireLabels", RequireLabels);
      WriteList(writer, "ExcludeLabels", ExcludeLabels);
      if (GenresMode != null) { writer.WriteField("GenresMode", GenresMode); }
      WriteList(writer, "RequireGenres", RequireGenres);
      WriteList(writer, "ExcludeGenres", ExcludeGenres);
      if (MainPerformersMode != null) { writer.WriteField("MainPerformersMode", MainPerformersMode); }
      WriteList(writer, "RequireMainPerformers", RequireMainPerformers);
      WriteList(writer, "ExcludeMainPerformers", ExcludeMainPerformers);
      if (PerformersMode != null) { writer.WriteField("PerformersMode", PerformersMode); }
      WriteList(writer, "RequirePerformers", RequirePerformers);
      WriteList(writer, "ExcludePerformers", ExcludePerformers);
      if (ProductionMode != null) { writer.WriteField("ProductionMode", ProductionMode); }
      WriteList(writer, "RequireProduction", RequireProduction);
      WriteList(writer, "ExcludeProduction", ExcludeProduction);
      if (ComposersMode != null) { writer.WriteField("ComposersMode", ComposersMode); }
      WriteList(writer, "RequireComposers", RequireComposers);
      WriteList(writer, "ExcludeComposers", ExcludeComposers);
      if (ConductorsMode != null) { writer.WriteField("ConductorsMode", ConductorsMode); }
      WriteList(writer, "RequireConductors", RequireConductors);
      WriteList(writer, "ExcludeConductors", ExcludeConductors);
      WriteList(writer, "RequireLocations", RequireLocations);
      WriteList(writer, "ExcludeLocations", ExcludeLocations);
      WriteList(writer, "RequireDownloadedAlbumIds", RequireDownloadedAlbumIds);
      WriteList(writer, "ExcludeDownloadedAlbumIds", ExcludeDownloadedAlbumIds);
      // False is written just like true; only null is left out.
      if (RequireIsFavorite != null) { writer.WriteField("RequireIsFavorite", RequireIsFavorite); }
      if (ExcludeIsFavorite != null) { writer.WriteField("ExcludeIsFavorite", ExcludeIsFavorite); }
      if (RequireIsBanned != null) { writer.WriteField("RequireIsBanned", RequireIsBanned); }
      if (ExcludeIsBanned != null) { writer.WriteField("ExcludeIsBanned", ExcludeIsBanned); }
      if (RequireIsBannedTrack != null) { writer.WriteField("RequireIsBannedTrack", RequireIsBannedTrack); }
      if (ExcludeIsBannedTrack != null) { writer.WriteField("ExcludeIsBannedTrack", ExcludeIsBannedTrack); }
      if (RequireIsAvailableTrack != null) { writer.WriteField("RequireIsAvailableTrack", RequireIsAvailableTrack); }
      if (ExcludeIsAvailableTrack != null) { writer.WriteField("ExcludeIsAvailableTrack", ExcludeIsAvailableTrack); }
      if (RequireIsPick != null) { writer.WriteField("RequireIsPick", RequireIsPick); }
      if (ExcludeIsPick != null) { writer.WriteField("ExcludeIsPick", ExcludeIsPick); }
      if (RequireIsLive != null) { writer.WriteField("RequireIsLive", RequireIsLive); }
      if (ExcludeIsLive != null) { writer.WriteField("ExcludeIsLive", ExcludeIsLive); }
      if (RequireIsCompilation != null) { writer.WriteField("RequireIsCompilation", RequireIsCompilation); }
      if (ExcludeIsCompilation != null) { writer.WriteField("ExcludeIsCompilation", ExcludeIsCompilation); }
      if (RequireIsBootleg != null) { writer.WriteField("RequireIsBootleg", RequireIsBootleg); }
      if (ExcludeIsBootleg != null) { writer.WriteField("ExcludeIsBootleg", ExcludeIsBootleg); }
      WriteList(writer, "RequireRatings", RequireRatings);
      WriteList(writer, "ExcludeRatings", ExcludeRatings);
      WriteList(writer, "RequireTypes", RequireTypes);
      WriteList(writer, "ExcludeTypes", ExcludeTypes);
      if (RequireIsExportSupported != null) { writer.WriteField("RequireIsExportSupported", RequireIsExportSupported); }
      if (ExcludeIsExportSupported != null) { writer.WriteField("ExcludeIsExportSupported", ExcludeIsExportSupported); }
      if (RequireIsDownloadSupported != null) { writer.WriteField("RequireIsDownloadSupported", RequireIsDownloadSupported); }
      if (ExcludeIsDownloadSupported != null) { writer.WriteField("ExcludeIsDownloadSupported", ExcludeIsDownloadSupported); }
      if (RequireIsMQA != null) { writer.WriteField("RequireIsMQA", RequireIsMQA); }
      if (ExcludeIsMQA != null) { writer.WriteField("ExcludeIsMQA", ExcludeIsMQA); }
      // Min and Max go out as separate fields, each only when set, so a query with only
      // MaxImageCount writes just that one name.
      if (MinImageCount != null) { writer.WriteField("MinImageCount", MinImageCount); }
      if (MaxImageCount != null) { writer.WriteField("MaxImageCount", MaxImageCount); }
      if (RequireHasGenres != null) { writer.WriteField("RequireHasGenres", RequireHasGenres); }
      if (ExcludeHasGenres != null) { writer.WriteField("ExcludeHasGenres", ExcludeHasGenres); }
      if (MinMediaCount != null) { writer.WriteField("MinMediaCount", MinMediaCount); }
      if (MaxMediaCount != null) { writer.WriteField("MaxMediaCount", MaxMediaCount); }
      if (MinTrackCount != null) { writer.WriteField("MinTrackCount", MinTrackCount); }
      if (MaxTrackCount != null) { writer.WriteField("MaxTrackCount", MaxTrackCount); }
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
      if (RequirePlayedInLastNDays != null) { writer.WriteField("RequirePlayedInLastNDays", RequirePlayedInLastNDays); }
      if (ExcludePlayedInLastNDays != null) { writer.WriteField("ExcludePlayedInLastNDays", ExcludePlayedInLastNDays); }
      if (RequireImportedInLastNDays != null) { writer.WriteField("RequireImportedInLastNDays", RequireImportedInLastNDays); }
      if (ExcludeImportedInLastNDays != null) { writer.WriteField("ExcludeImportedInLastNDays", ExcludeImportedInLastNDays); }
      if (RequireInTheMostPlayedN != null) { writer.WriteField("RequireInTheMostPlayedN", RequireInTheMostPlayedN); }
      if (ExcludeInTheMostPlayedN != null) { writer.WriteField("ExcludeInTheMostPlayedN", ExcludeInTheMostPlayedN); }
      if (MinDate != null) { writer.WriteField("MinDate", MinDate); }
      if (MaxDate != null) { writer.WriteField("MaxDate", MaxDate); }
      if (InvertDateRange != null) { writer.WriteField("InvertDateRange", InvertDateRange); }
      if (MinImportDate != null) { writer.WriteField("MinImportDate", MinImportDate); }
      if (MaxImportDate != null) { writer.WriteField("MaxImportDate", MaxImportDate); }
      if (InvertImportDateRange != null) { writer.WriteField("InvertImportDateRange", InvertImportDateRange); }
      if (IncludeHidden != null) { writer.WriteField("IncludeHidden", IncludeHidden); }
      // SimilarToAlbums is written at its place in declaration order, among the scalars, not
      // grouped with the other byte[] lists.
      WriteList(writer, "SimilarToAlbums", SimilarToAlbums);
      WriteList(writer, "RequireMainImageSizes", RequireMainImageSizes);
      WriteList(writer, "ExcludeMainImageSizes", ExcludeMainImageSizes);
      if (RequireHasMainImage != null) { writer.WriteField("RequireHasMainImage", RequireHasMainImage); }
      if (ExcludeHasMainImage != null) { writer.WriteField("ExcludeHasMainImage", ExcludeHasMainImage); }
      if (RequireContiguousTracks != null) { writer.WriteField("RequireContiguousTracks", RequireContiguousTracks); }
      if (ExcludeContiguousTracks != null) { writer.WriteField("ExcludeContiguousTracks", ExcludeContiguousTracks); }
      if (RequireHasDate != null) { writer.WriteField("RequireHasDate", RequireHasDate); }
      if (ExcludeHasDate != null) { writer.WriteField("ExcludeHasDate", ExcludeHasDate); }
      if (RequireHasCorruptTracks != null) { writer.WriteField("RequireHasCorruptTracks", RequireHasCorruptTracks); }
      if (ExcludeHasCorruptTracks != null) { writer.WriteField("ExcludeHasCorruptTracks", ExcludeHasCorruptTracks); }
      if (RequireIsIdentified != null) { writer.WriteField("RequireIsIdentified", RequireIsIdentified); }
      if (ExcludeIsIdentified != null) { writer.WriteField("ExcludeIsIdentified", ExcludeIsIdentified); }
      if (RequireMultipleFileFormats != null) { writer.WriteField("RequireMultipleFileFormats", RequireMultipleFileFormats); }
      if (ExcludeMultipleFileFormats != null) { writer.WriteField("ExcludeMultipleFileFormats", ExcludeMultipleFileFormats); }
      if (RequireDuplicates != null) { writer.WriteField("RequireDuplicates", RequireDuplicates); }
      if (RequireHidden != null) { writer.WriteField("RequireHidden", RequireHidden); }
      if (RequireHasBackCover != null) { writer.WriteField("RequireHasBackCover", RequireHasBackCover); }
      if (ExcludeHasBackCover != null) { writer.WriteField("ExcludeHasBackCover", ExcludeHasBackCover); }
      if (RequireHasLinerNotes != null) { writer.WriteField("RequireHasLinerNotes", RequireHasLinerNotes); }
      if (ExcludeHasLinerNotes != null) { writer.WriteField("ExcludeHasLinerNotes", ExcludeHasLinerNotes); }
      if (RequireHasPdf != null) { writer.WriteField("RequireHasPdf", RequireHasPdf); }
      if (ExcludeHasPdf != null) { writer.WriteField("ExcludeHasPdf", ExcludeHasPdf); }
      if (RequireHasAdditionalImages != null) { writer.WriteField("RequireHasAdditionalImages", RequireHasAdditionalImages); }
      if (ExcludeHasAdditionalImages != null) { writer.WriteField("ExcludeHasAdditionalImages", ExcludeHasAdditionalImages); }
      // These are the last known fields written; the unknown fields follow.
      WriteList(writer, "LanguagePreferences", LanguagePreferences);
      WriteList(writer, "RequireTags", RequireTags);
      WriteList(writer, "ExcludeTags", ExcludeTags);
      // Unknown fields go last, after every known one. On a round trip they keep their names and
      // values but move behind the known fields, wherever they first appeared.
      if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    /// <summary>
    /// Shared by all list fields. T is the element type, and each element is written with
    /// WriteField under the list's own name.
    /// </summary>
    static void WriteList<T>(IMessageWriter writer, string name, IList<T> items)
    {
      // A null list produces no writer calls, not even BeginArray.
      if (items == null)
        return;
      // BeginArray and EndArray bracket the elements under the same name. For RequireRatings
      // holding 4 and 5, the calls are BeginArray("RequireRatings"), WriteField twice, then
      // EndArray("RequireRatings").
      writer.BeginArray(name);
      // Elements are written in list order, which is the order SetField appended them on read, so
      // their order survives a round trip.
      foreach (var item in items) { writer.WriteField(name, item); }
      writer.EndArray(name);
    }

    public void Validate(string prefix)
    {
      // No field is required.
    }

    /// <summary>
    /// Returns the instance to the state of a new one: scalars go to default (null for every
    /// nullable, 0 for Version), each list becomes a fresh empty list, and unknown fields are
    /// dropped.
    /// </summary>
    public void Clear()
    {
      Version = default;
      UiLanguage = default;
      Ordering = default;
      Direction = default;
      RandomSeed = default;
      TextFilter = default;
      // Fresh lists are assigned instead of emptying the old ones. A list reference taken before
      // Clear keeps its elements but no longer belongs to this object.
      RequireTagIds = new List<Sooid>();
      ExcludeTagIds = new List<Sooid>();
      LabelsMode = default;
      RequireLabels = new List<string>();
      ExcludeLabels = new List<string>();
      GenresMode = default;
      RequireGenres = new List<string>();
      ExcludeGenres = new List<string>();
      MainPerformersMode = default;
      RequireMainPerformers = new List<byte[]>();
      ExcludeMainPerformers = new List<byte[]>();
      PerformersMode = default;
      RequirePerformers = new List<byte[]>();
      ExcludePerformers = new List<byte[]>();
      ProductionMode = default;
      RequireProduction = new List<byte[]>();
      ExcludeProduction = new List<byte[]>();
      ComposersMode = default;
      RequireComposers = new List<byte[]>();
      ExcludeComposers = new List<byte[]>();
      ConductorsMode = default;
      RequireConductors = new List<byte[]>();
      ExcludeConductors = new List<byte[]>();
      RequireLocations = new List<Guid>();
      ExcludeLocations = new List<Guid>();
      RequireDownloadedAlbumIds = new List<Sooid>();
      ExcludeDownloadedAlbumIds = new List<Sooid>();
      RequireIsFavorite = default;
      ExcludeIsFavorite = default;
      RequireIsBanned = default;
      ExcludeIsBanned = default;
      RequireIsBannedTrack = default;
      ExcludeIsBannedTrack = default;
      RequireIsAvailableTrack = default;
      ExcludeIsAvailableTrack = default;
      RequireIsPick = default;
      ExcludeIsPick = default;
      RequireIsLive = default;
      ExcludeIsLive = default;
      RequireIsCompilation = default;
      ExcludeIsCompilation = default;
      RequireIsBootleg = default;
      ExcludeIsBootleg = default;
      RequireRatings = new List<int>();
      ExcludeRatings = new List<int>();
      RequireTypes = new List<int>();
      ExcludeTypes = new List<int>();
      RequireIsExportSupported = default;
      ExcludeIsExportSupported = default;
      RequireIsDownloadSupported = default;
      ExcludeIsDownloadSupported = default;
      RequireIsMQA = default;
      ExcludeIsMQA = default;
      MinImageCount = default;
      MaxImageCount = default;
      RequireHasGenres = default;
      ExcludeHasGenres = default;
      MinMediaCount = default;
      MaxMediaCount = default;
      MinTrackCount = default;
      MaxTrackCount = default;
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
      RequirePlayedInLastNDays = default;
      ExcludePlayedInLastNDays = default;
      RequireImportedInLastNDays = default;
      ExcludeImportedInLastNDays = default;
      RequireInTheMostPlayedN = default;
      ExcludeInTheMostPlayedN = default;
      MinDate = default;
      MaxDate = default;
      InvertDateRange = default;
      MinImportDate = default;
      MaxImportDate = default;
      InvertImportDateRange = default;
      IncludeHidden = default;
      SimilarToAlbums = new List<byte[]>();
      RequireMainImageSizes = new List<int>();
      ExcludeMainImageSizes = new List<int>();
      RequireHasMainImage = default;
      ExcludeHasMainImage = default;
      RequireContiguousTracks = default;
      ExcludeContiguousTracks = default;
      RequireHasDate = default;
      ExcludeHasDate = default;
      RequireHasCorruptTracks = default;
      ExcludeHasCorruptTracks = default;
      RequireIsIdentified = default;
      ExcludeIsIdentified = default;
      RequireMultipleFileFormats = default;
      ExcludeMultipleFileFormats = default;
      RequireDuplicates = default;
      RequireHidden = default;
      RequireHasBackCover = default;
      ExcludeHasBackCover = default;
      RequireHasLinerNotes = default;
      ExcludeHasLinerNotes = default;
      RequireHasPdf = default;
      ExcludeHasPdf = default;
      RequireHasAdditionalImages = default;
      ExcludeHasAdditionalImages = default;
      LanguagePreferences = new List<string>();
      RequireTags = new List<string>();
      ExcludeTags = new List<string>();
      // Dropping the DynamicMessage discards every unknown field read earlier, so the next
      // Serialize does not write them.
      _dynamicmessage = null;
    }
  }
}
