/*
 * Holds each setting of a saved performer search as a typed property and moves the whole set to
 * and from a stream of named fields. A reader calls SetField once per incoming field. Names are
 * matched exactly: scalar properties are overwritten and list properties are appended to. Any
 * other name, like every object-valued field from MakeObjectField, goes to a DynamicMessage
 * created on first need. Serialize walks the same properties in a fixed order, framing each list
 * with BeginArray and EndArray, and then lets that DynamicMessage write what it kept. Clear puts
 * the instance back to its constructed state so it can be filled again without stale list elements
 * or kept fields.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace MusicQuery
{
  /// <summary>
  /// A saved performer query as the library stores it. The performer query serializer fills and
  /// reads it; performer and composer tags are kept apart.
  /// Field names not known here are kept and written back, so a newer message survives a round trip.
  /// </summary>
  public class PerformerCriteria : IMessage, IReportsUnknownFields
  {
    /// <summary>
    /// Stays null until the first unmatched name reaches SetField or MakeObjectField is called.
    /// HasUnknownFields and Serialize read only whether it is null, and Clear sets it back to null
    /// to drop everything kept.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// This is the only non-nullable scalar, so Serialize writes it unconditionally and a fresh or
    /// cleared instance still emits Version as 0. SetField unboxes it as int, which throws
    /// NullReferenceException for a null value and InvalidCastException for, say, a boxed long.
    /// </summary>
    public int Version { get; set; }
    public string UiLanguage { get; set; }
    /// <summary>
    /// Nullable scalars are three-state: null means unset and is omitted by Serialize, while any
    /// value, including 0 or false, is written. For example, Ordering = 0 produces an Ordering
    /// field, while Ordering = null produces none.
    /// </summary>
    public int? Ordering { get; set; }
    public int? Direction { get; set; }
    public bool? IncludeUninterestingComposers { get; set; }
    public bool? IncludeInterestingComposers { get; set; }
    public string Substring { get; set; }
    public string TextFilter { get; set; }
    /// <summary>
    /// Require and Exclude flags are separate properties, stored and written independently, and
    /// nothing here stops both of a pair from being true at once.
    /// </summary>
    public bool? RequireIsMainPerformer { get; set; }
    public bool? ExcludeIsMainPerformer { get; set; }
    public bool? RequireIsComposer { get; set; }
    public bool? ExcludeIsComposer { get; set; }
    public bool? RequireIsClassicalComposer { get; set; }
    public bool? ExcludeIsClassicalComposer { get; set; }
    public bool? RequireIsConductor { get; set; }
    public bool? ExcludeIsConductor { get; set; }
    /// <summary>
    /// List properties start as empty lists so SetField can call Add on them without a null check.
    /// If a caller assigns null, Serialize skips that list, but the next SetField for that name
    /// throws NullReferenceException.
    /// </summary>
    public IList<Guid> RequireLocations { get; set; } = new List<Guid>();
    public IList<Guid> ExcludeLocations { get; set; } = new List<Guid>();
    public IList<Sooid> RequirePerformerTagIds { get; set; } = new List<Sooid>();
    public IList<Sooid> ExcludePerformerTagIds { get; set; } = new List<Sooid>();
    public IList<Sooid> RequireComposerTagIds { get; set; } = new List<Sooid>();
    public IList<Sooid> ExcludeComposerTagIds { get; set; } = new List<Sooid>();
    public IList<int> RequireTypes { get; set; } = new List<int>();
    public IList<int> ExcludeTypes { get; set; } = new List<int>();
    /// <summary>
    /// Each mode is its own nullable property, set and written separately from the Require and
    /// Exclude lists it precedes. A mode can be written with both lists empty, and lists can be
    /// written with no mode.
    /// </summary>
    public CriteriaMode? BirthPlacesMode { get; set; }
    public IList<string> RequireBirthPlaces { get; set; } = new List<string>();
    public IList<string> ExcludeBirthPlaces { get; set; } = new List<string>();
    public CriteriaMode? DeathPlacesMode { get; set; }
    public IList<string> RequireDeathPlaces { get; set; } = new List<string>();
    public IList<string> ExcludeDeathPlaces { get; set; } = new List<string>();
    public CriteriaMode? CountriesMode { get; set; }
    public IList<string> RequireCountries { get; set; } = new List<string>();
    public IList<string> ExcludeCountries { get; set; } = new List<string>();
    public CriteriaMode? PeriodsMode { get; set; }
    public IList<string> RequirePeriods { get; set; } = new List<string>();
    public IList<string> ExcludePeriods { get; set; } = new List<string>();
    public bool? RequireIsFavorite { get; set; }
    public bool? ExcludeIsFavorite { get; set; }
    public bool? RequireIsBanned { get; set; }
    public bool? ExcludeIsBanned { get; set; }
    /// <summary>
    /// Each bound of a Min and Max pair is stored and written on its own and nothing here compares
    /// them, so MinYearAlive 1900 with MaxYearAlive 1800 passes through unchanged.
    /// </summary>
    public int? MinYearAlive { get; set; }
    public int? MaxYearAlive { get; set; }
    public int? MinYearActive { get; set; }
    public int? MaxYearActive { get; set; }
    public bool? RequireHasGenres { get; set; }
    public bool? ExcludeHasGenres { get; set; }
    public int? MinAlbumCount { get; set; }
    public int? MaxAlbumCount { get; set; }
    public bool? RequireIsExportSupported { get; set; }
    public bool? ExcludeIsExportSupported { get; set; }
    public CriteriaMode? GenresMode { get; set; }
    public IList<string> RequireGenres { get; set; } = new List<string>();
    public IList<string> ExcludeGenres { get; set; } = new List<string>();
    public bool? IncludeHidden { get; set; }
    /// <summary>
    /// Holds byte arrays by reference, as List.Add stores them, so changing a caller's array after
    /// SetField also changes what Serialize later writes.
    /// </summary>
    public IList<byte[]> SimilarToPerformers { get; set; } = new List<byte[]>();
    public IList<string> LanguagePreferences { get; set; } = new List<string>();
    public IList<string> RequireTags { get; set; } = new List<string>();
    public IList<string> ExcludeTags { get; set; } = new List<string>();

    /// <summary>
    /// Uses the runtime type, so an instance of a derived class reports the derived class's full
    /// name rather than MusicQuery.PerformerCriteria.
    /// </summary>
    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True from the first unmatched name or MakeObjectField call until Clear, whatever that
    /// DynamicMessage ends up holding.
    /// </summary>
    public bool HasUnknownFields => _dynamicmessage != null;

    public override string ToString()
    {
      // Formatting is delegated entirely to StringMessageWriter, which receives the whole message.
      return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// A list field takes one element per call, in the order they were written.
    /// </summary>
    public void SetField(string name, object value)
    {
      // The string switch compares ordinally and case-sensitively, so "version" or "Version "
      // matches no case and falls through to the DynamicMessage. Each matched case returns, so the
      // code after the switch runs only for unmatched names.
      switch (name)
      {
        // Scalars overwrite: if a stream carries Version twice, say 1 then 2, the property ends as
        // 2.
        case "Version": Version = (int)value; return;
        case "UiLanguage": UiLanguage = (string)value; return;
        // Casting to int? accepts null, which gives an unset property, or a boxed int; a boxed
        // long or short throws InvalidCastException.
        case "Ordering": Ordering = (int?)value; return;
        case "Direction": Direction = (int?)value; return;
        case "IncludeUninterestingComposers": IncludeUninterestingComposers = (bool?)value; return;
        case "IncludeInterestingComposers": IncludeInterestingComposers = (bool?)value; return;
        // A null value leaves the string unset, and a non-string value throws
        // InvalidCastException.
        case "Substring": Substring = (string)value; return;
        case "TextFilter": TextFilter = (string)value; return;
        case "RequireIsMainPerformer": RequireIsMainPerformer = (bool?)value; return;
        case "ExcludeIsMainPerformer": ExcludeIsMainPerformer = (bool?)value; return;
        case "RequireIsComposer": RequireIsComposer = (bool?)value; return;
        case "ExcludeIsComposer": ExcludeIsComposer = (bool?)value; return;
        case "RequireIsClassicalComposer": RequireIsClassicalComposer = (bool?)value; return;
        case "ExcludeIsClassicalComposer": ExcludeIsClassicalComposer = (bool?)value; return;
        case "RequireIsConductor": RequireIsConductor = (bool?)value; return;
        case "ExcludeIsConductor": ExcludeIsConductor = (bool?)value; return;
        // Lists append and never replace, and duplicates are kept. Reading RequireLocations a, b,
        // a into a fresh instance gives three elements in that order. Reading into an instance
        // that already held a gives four, unless Clear runs first.
        case "RequireLocations": RequireLocations.Add((Guid)value); return;
        case "ExcludeLocations": ExcludeLocations.Add((Guid)value); return;
        case "RequirePerformerTagIds": RequirePerformerTagIds.Add((Sooid)value); return;
        case "ExcludePerformerTagIds": ExcludePerformerTagIds.Add((Sooid)value); return;
        case "RequireComposerTagIds": RequireComposerTagIds.Add((Sooid)value); return;
        case "ExcludeComposerTagIds": ExcludeComposerTagIds.Add((Sooid)value); return;
        // A null element here throws NullReferenceException on unboxing, so an int list can never
        // hold an absent entry.
        case "RequireTypes": RequireTypes.Add((int)value); return;
        case "ExcludeTypes": ExcludeTypes.Add((int)value); return;
        case "BirthPlacesMode": BirthPlacesMode = (CriteriaMode?)value; return;
        // String lists do accept a null element, which WriteList later passes to the writer like
        // any other item.
        case "RequireBirthPlaces": RequireBirthPlaces.Add((string)value); return;
        case "ExcludeBirthPlaces": ExcludeBirthPlaces.Add((string)value); return;
        case "DeathPlacesMode": DeathPlacesMode = (CriteriaMode?)value; return;
        case "RequireDeathPlaces": RequireDeathPlaces.Add((string)value); return;
        case "ExcludeDeathPlaces": ExcludeDeathPlaces.Add((string)value); return;
        case "CountriesMode": CountriesMode = (CriteriaMode?)value; return;
        case "RequireCountries": RequireCountries.Add((string)value); return;
        case "ExcludeCountries": ExcludeCountries.Add((string)value); return;
        case "PeriodsMode": PeriodsMode = (CriteriaMode?)value; return;
        case "RequirePeriods": RequirePeriods.Add((string)value); return;
        case "ExcludePeriods": ExcludePeriods.Add((string)value); return;
        case "RequireIsFavorite": RequireIsFavorite = (bool?)value; return;
        case "ExcludeIsFavorite": ExcludeIsFavorite = (bool?)value; return;
        case "RequireIsBanned": RequireIsBanned = (bool?)value; return;
        case "ExcludeIsBanned": ExcludeIsBanned = (bool?)value; return;
        case "MinYearAlive": MinYearAlive = (int?)value; return;
        case "MaxYearAlive": MaxYearAlive = (int?)value; return;
        case "MinYearActive": MinYearActive = (int?)value; return;
        case "MaxYearActive": MaxYearActive = (int?)value; return;
        case "RequireHasGenres": RequireHasGenres = (bool?)value; return;
        case "ExcludeHasGenres": ExcludeHasGenres = (bool?)value; return;
        case "MinAlbumCount": MinAlbumCount = (int?)value; return;
        case "MaxAlbumCount": MaxAlbumCount = (int?)value; return;
        case "RequireIsExportSupported": RequireIsExportSupported = (bool?)value; return;
        case "ExcludeIsExportSupported": ExcludeIsExportSupported = (bool?)value; return;
        case "GenresMode": GenresMode = (CriteriaMode?)value; return;
        case "RequireGenres": RequireGenres.Add((string)value); return;
        case "ExcludeGenres": ExcludeGenres.Add((string)value); return;
        case "IncludeHidden": IncludeHidden = (bool?)value; return;
        case "SimilarToPerformers": SimilarToPerformers.Add((byte[])value); return;
        case "LanguagePreferences": LanguagePreferences.Add((string)value); return;
        case "RequireTags": RequireTags.Add((string)value); return;
        case "ExcludeTags": ExcludeTags.Add((string)value); return;
      }
      // The DynamicMessage is made lazily, so an instance that only ever sees known names keeps
      // HasUnknownFields false and writes nothing extra.
      if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
      _dynamicmessage.SetField(name, value);
    }

    /// <summary>
    /// No known property is object-valued, so every nested message goes to the DynamicMessage
    /// regardless of its name. Making one creates that store and turns HasUnknownFields true.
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
      // Known fields are written in declaration order regardless of the order SetField received
      // them. Version has no null check and is always the first field emitted.
      writer.WriteField("Version", Version);
      if (UiLanguage != null) { writer.WriteField("UiLanguage", UiLanguage); }
      if (Ordering != null) { writer.WriteField("Ordering", Ordering); }
      if (Direction != null) { writer.WriteField("Direction", Direction); }
      if (IncludeUninterestingComposers != null) { writer.WriteField("IncludeUninterestingComposers", IncludeUninterestingComposers); }
      if (IncludeInterestingComposers != null) { writer.WriteField("IncludeInterestingComposers", IncludeInterestingComposers); }
      if (Substring != null) { writer.WriteField("Substring", Substring); }
      if (TextFilter != null) { writer.WriteField("TextFilter", TextFilter); }
      if (RequireIsMainPerformer != null) { writer.WriteField("RequireIsMainPerformer", RequireIsMainPerformer); }
      if (ExcludeIsMainPerformer != null) { writer.WriteField("ExcludeIsMainPerformer", ExcludeIsMainPerformer); }
      if (RequireIsComposer != null) { writer.WriteField("RequireIsComposer", RequireIsComposer); }
      if (ExcludeIsComposer != null) { writer.WriteField("ExcludeIsComposer", ExcludeIsComposer); }
      if (RequireIsClassicalComposer != null) { writer.WriteField("RequireIsClassicalComposer", RequireIsClassicalComposer); }
      if (ExcludeIsClassicalComposer != null) { writer.WriteField("ExcludeIsClassicalComposer", ExcludeIsClassicalComposer); }
      if (RequireIsConductor != null) { writer.WriteField("RequireIsConductor", RequireIsConductor); }
      if (ExcludeIsConductor != null) { writer.WriteField("ExcludeIsConductor", ExcludeIsConductor); }
      // An empty list is still written, as a BeginArray and EndArray pair with nothing between;
      // only a null list is omitted.
      WriteList(writer, "RequireLocations", RequireLocations);
      WriteList(writer, "ExcludeLocations", ExcludeLocations);
      WriteList(writer, "RequirePerformerTagIds", RequirePerformerTagIds);
      WriteList(writer, "ExcludePerformerTagIds", ExcludePerformerTagIds);
      WriteList(writer, "RequireComposerTagIds", RequireComposerTagIds);
      WriteList(writer, "ExcludeComposerTagIds", ExcludeComposerTagIds);
      WriteList(writer, "RequireTypes", RequireTypes);
      WriteList(writer, "ExcludeTypes", ExcludeTypes);
      if (BirthPlacesMode != null) { writer.WriteField("BirthPlacesMode", BirthPlacesMode); }
      WriteList(writer, "RequireBirthPlaces", RequireBirthPlaces);
      WriteList(writer, "ExcludeBirthPlaces", ExcludeBirthPlaces);
      if (DeathPlacesMode != null) { writer.WriteField("DeathPlacesMode", DeathPlacesMode); }
      WriteList(writer, "RequireDeathPlaces", RequireDeathPlaces);
      WriteList(writer, "ExcludeDeathPlaces", ExcludeDeathPlaces);
      if (CountriesMode != null) { writer.WriteField("CountriesMode", CountriesMode); }
      WriteList(writer, "RequireCountries", RequireCountries);
      WriteList(writer, "ExcludeCountries", ExcludeCountries);
      if (PeriodsMode != null) { writer.WriteField("PeriodsMode", PeriodsMode); }
      WriteList(writer, "RequirePeriods", RequirePeriods);
      WriteList(writer, "ExcludePeriods", ExcludePeriods);
      if (RequireIsFavorite != null) { writer.WriteField("RequireIsFavorite", RequireIsFavorite); }
      if (ExcludeIsFavorite != null) { writer.WriteField("ExcludeIsFavorite", ExcludeIsFavorite); }
      if (RequireIsBanned != null) { writer.WriteField("RequireIsBanned", RequireIsBanned); }
      if (ExcludeIsBanned != null) { writer.WriteField("ExcludeIsBanned", ExcludeIsBanned); }
      if (MinYearAlive != null) { writer.WriteField("MinYearAlive", MinYearAlive); }
      if (MaxYearAlive != null) { writer.WriteField("MaxYearAlive", MaxYearAlive); }
      if (MinYearActive != null) { writer.WriteField("MinYearActive", MinYearActive); }
      if (MaxYearActive != null) { writer.WriteField("MaxYearActive", MaxYearActive); }
      if (RequireHasGenres != null) { writer.WriteField("RequireHasGenres", RequireHasGenres); }
      if (ExcludeHasGenres != null) { writer.WriteField("ExcludeHasGenres", ExcludeHasGenres); }
      if (MinAlbumCount != null) { writer.WriteField("MinAlbumCount", MinAlbumCount); }
      if (MaxAlbumCount != null) { writer.WriteField("MaxAlbumCount", MaxAlbumCount); }
      if (RequireIsExportSupported != null) { writer.WriteField("RequireIsExportSupported", RequireIsExportSupported); }
      if (ExcludeIsExportSupported != null) { writer.WriteField("ExcludeIsExportSupported", ExcludeIsExportSupported); }
      if (GenresMode != null) { writer.WriteField("GenresMode", GenresMode); }
      WriteList(writer, "RequireGenres", RequireGenres);
      WriteList(writer, "ExcludeGenres", ExcludeGenres);
      if (IncludeHidden != null) { writer.WriteField("IncludeHidden", IncludeHidden); }
      WriteList(writer, "SimilarToPerformers", SimilarToPerformers);
      WriteList(writer, "LanguagePreferences", LanguagePreferences);
      WriteList(writer, "RequireTags", RequireTags);
      WriteList(writer, "ExcludeTags", ExcludeTags);
      // Kept fields are written last, after every known one, so a message that is read and written
      // again keeps its extra fields but places them after all known fields.
      if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    /// <summary>
    /// Writes each element as its own field named after the list, between BeginArray and EndArray
    /// for that same name. For RequireTypes [3, 7] that is BeginArray, two WriteField calls with 3
    /// and 7, then EndArray.
    /// </summary>
    static void WriteList<T>(IMessageWriter writer, string name, IList<T> items)
    {
      // Guards against a caller assigning null to a list property; such a list emits nothing at
      // all, not even an empty array.
      if (items == null)
        return;
      writer.BeginArray(name);
      foreach (var item in items) { writer.WriteField(name, item); }
      writer.EndArray(name);
    }

    /// <summary>
    /// Accepts every combination and never throws, including Require and Exclude of the same flag
    /// both true, or a Min above its Max.
    /// </summary>
    public void Validate(string prefix)
    {
      // No field is required.
    }

    public void Clear()
    {
      // Version returns to 0, which Serialize still writes.
      Version = default;
      UiLanguage = default;
      Ordering = default;
      Direction = default;
      IncludeUninterestingComposers = default;
      IncludeInterestingComposers = default;
      Substring = default;
      TextFilter = default;
      RequireIsMainPerformer = default;
      ExcludeIsMainPerformer = default;
      RequireIsComposer = default;
      ExcludeIsComposer = default;
      RequireIsClassicalComposer = default;
      ExcludeIsClassicalComposer = default;
      RequireIsConductor = default;
      ExcludeIsConductor = default;
      // Lists are replaced with new instances rather than emptied. A caller still holding the old
      // list keeps its elements, and later edits to that list no longer reach this object.
      RequireLocations = new List<Guid>();
      ExcludeLocations = new List<Guid>();
      RequirePerformerTagIds = new List<Sooid>();
      ExcludePerformerTagIds = new List<Sooid>();
      RequireComposerTagIds = new List<Sooid>();
      ExcludeComposerTagIds = new List<Sooid>();
      RequireTypes = new List<int>();
      ExcludeTypes = new List<int>();
      BirthPlacesMode = default;
      RequireBirthPlaces = new List<string>();
      ExcludeBirthPlaces = new List<string>();
      DeathPlacesMode = default;
      RequireDeathPlaces = new List<string>();
      ExcludeDeathPlaces = new List<string>();
      CountriesMode = default;
      RequireCountries = new List<string>();
      ExcludeCountries = new List<string>();
      PeriodsMode = default;
      RequirePeriods = new List<string>();
      ExcludePeriods = new List<string>();
      RequireIsFavorite = default;
      ExcludeIsFavorite = default;
      RequireIsBanned = default;
      ExcludeIsBanned = default;
      MinYearAlive = default;
      MaxYearAlive = default;
      MinYearActive = default;
      MaxYearActive = default;
      RequireHasGenres = default;
      ExcludeHasGenres = default;
      MinAlbumCount = default;
      MaxAlbumCount = default;
      RequireIsExportSupported = default;
      ExcludeIsExportSupported = default;
      GenresMode = default;
      RequireGenres = new List<string>();
      ExcludeGenres = new List<string>();
      IncludeHidden = default;
      SimilarToPerformers = new List<byte[]>();
      LanguagePreferences = new List<string>();
      RequireTags = new List<string>();
      ExcludeTags = new List<string>();
      // Dropping the DynamicMessage discards every kept field and sets HasUnknownFields back to
      // false.
      _dynamicmessage = null;
    }
  }
}
