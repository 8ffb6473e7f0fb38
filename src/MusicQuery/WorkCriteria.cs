/*
 * Holds one saved work query and moves it field by field between the typed properties and a
 * name-keyed message writer or reader. A reader calls SetField with a field name and a boxed
 * value. Known names go to a property, while any other name, and every nested object from
 * MakeObjectField, goes to a DynamicMessage that is created on first use. Serialize writes the
 * known fields in a fixed order and then appends whatever the DynamicMessage holds. Clear resets
 * the properties and drops that store.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace MusicQuery
{
  /// <summary>
  /// A saved work query as the library stores it. The work query serializer fills and reads it.
  /// Field names not known here are kept and written back, so a newer message survives a round trip.
  /// </summary>
  public class WorkCriteria : IMessage, IReportsUnknownFields
  {
    /// <summary>
    /// Null until the first unmatched name reaches SetField or MakeObjectField is called.
    /// HasUnknownFields reports whether it exists, Serialize writes it last, and Clear sets it back
    /// to null.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// Non-nullable, unlike the other scalars, so Serialize always writes it, even when it is 0,
    /// and Clear resets it to 0.
    /// </summary>
    public int Version { get; set; }
    public string UiLanguage { get; set; }
    /// <summary>
    /// Every list starts as an empty list because SetField appends to it with Add and never checks
    /// for null. Serialize skips a list only if it is null, not if it is empty.
    /// </summary>
    public IList<string> LanguagePreferences { get; set; } = new List<string>();
    public int? Ordering { get; set; }
    public int? Direction { get; set; }
    public bool? IncludeUninterestingWorks { get; set; }
    public string TextFilter { get; set; }
    public string WorkTitleTextFilter { get; set; }
    public string WorkComposerTextFilter { get; set; }
    public string WorkPeriodTextFilter { get; set; }
    public string WorkFormTextFilter { get; set; }
    public string WorkInstrumentationTextFilter { get; set; }
    public CriteriaMode? ComposersMode { get; set; }
    public IList<byte[]> RequireComposers { get; set; } = new List<byte[]>();
    public IList<byte[]> ExcludeComposers { get; set; } = new List<byte[]>();
    public CriteriaMode? PeriodsMode { get; set; }
    public IList<string> RequirePeriods { get; set; } = new List<string>();
    public IList<string> ExcludePeriods { get; set; } = new List<string>();
    public IList<Guid> RequireLocations { get; set; } = new List<Guid>();
    public IList<Guid> ExcludeLocations { get; set; } = new List<Guid>();
    public CriteriaMode? FormsMode { get; set; }
    public IList<string> RequireForms { get; set; } = new List<string>();
    public IList<string> ExcludeForms { get; set; } = new List<string>();
    public CriteriaMode? InstrumentationsMode { get; set; }
    public IList<string> RequireInstrumentations { get; set; } = new List<string>();
    public IList<string> ExcludeInstrumentations { get; set; } = new List<string>();
    public IList<Sooid> RequireTagIds { get; set; } = new List<Sooid>();
    public IList<Sooid> ExcludeTagIds { get; set; } = new List<Sooid>();
    public bool? RequireIsFavorite { get; set; }
    public bool? ExcludeIsFavorite { get; set; }
    public bool? RequireIsBanned { get; set; }
    public bool? ExcludeIsBanned { get; set; }
    public int? MinPerformanceCount { get; set; }
    public int? MaxPerformanceCount { get; set; }
    public int? MinCompositionDate { get; set; }
    public int? MaxCompositionDate { get; set; }
    public bool? InvertCompositionDateRange { get; set; }
    public bool? RequireHasClassicalComposer { get; set; }
    public bool? ExcludeHasClassicalComposer { get; set; }
    public bool? IncludeHidden { get; set; }
    public bool? RequireHidden { get; set; }
    public IList<string> RequireTags { get; set; } = new List<string>();
    public IList<string> ExcludeTags { get; set; } = new List<string>();

    /// <summary>
    /// Uses the runtime type, so an instance of a derived class reports that class's full name.
    /// </summary>
    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True as soon as the store exists, even if the only call was MakeObjectField.
    /// </summary>
    public bool HasUnknownFields => _dynamicmessage != null;

    public override string ToString()
    {
      // The text comes entirely from StringMessageWriter.MessageToStringForLog, which is given
      // this object.
      return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// A list field takes one element per call, in the order they were written.
    /// </summary>
    public void SetField(string name, object value)
    {
      // Scalar cases assign, so a repeated name keeps the last value. List cases append, so
      // repeats build up: "RequireTags" with "a" and then "b" gives ["a", "b"]. Each cast needs
      // the value boxed as the matching type: a boxed long for "Version" throws
      // InvalidCastException, and null throws on a non-nullable cast like (int). A null passed to
      // a nullable case such as "Ordering" sets the property to null.
      switch (name)
      {
        case "Version": Version = (int)value; return;
        case "UiLanguage": UiLanguage = (string)value; return;
        case "LanguagePreferences": LanguagePreferences.Add((string)value); return;
        case "Ordering": Ordering = (int?)value; return;
        case "Direction": Direction = (int?)value; return;
        case "IncludeUninterestingWorks": IncludeUninterestingWorks = (bool?)value; return;
        case "TextFilter": TextFilter = (string)value; return;
        case "WorkTitleTextFilter": WorkTitleTextFilter = (string)value; return;
        case "WorkComposerTextFilter": WorkComposerTextFilter = (string)value; return;
        case "WorkPeriodTextFilter": WorkPeriodTextFilter = (string)value; return;
        case "WorkFormTextFilter": WorkFormTextFilter = (string)value; return;
        case "WorkInstrumentationTextFilter": WorkInstrumentationTextFilter = (string)value; return;
        // The mode properties take a CriteriaMode, so the reader must supply the value boxed as
        // that enum type or a type that unboxes to it.
        case "ComposersMode": ComposersMode = (CriteriaMode?)value; return;
        case "RequireComposers": RequireComposers.Add((byte[])value); return;
        case "ExcludeComposers": ExcludeComposers.Add((byte[])value); return;
        case "PeriodsMode": PeriodsMode = (CriteriaMode?)value; return;
        case "RequirePeriods": RequirePeriods.Add((string)value); return;
        case "ExcludePeriods": ExcludePeriods.Add((string)value); return;
        // Guid is a value type, so a null value here throws instead of adding an entry.
        case "RequireLocations": RequireLocations.Add((Guid)value); return;
        case "ExcludeLocations": ExcludeLocations.Add((Guid)value); return;
        case "FormsMode": FormsMode = (CriteriaMode?)value; return;
        case "RequireForms": RequireForms.Add((string)value); return;
        case "ExcludeForms": ExcludeForms.Add((string)value); return;
        case "InstrumentationsMode": InstrumentationsMode = (CriteriaMode?)value; return;
        case "RequireInstrumentations": RequireInstrumentations.Add((string)value); return;
        case "ExcludeInstrumentations": ExcludeInstrumentations.Add((string)value); return;
        case "RequireTagIds": RequireTagIds.Add((Sooid)value); return;
        case "ExcludeTagIds": ExcludeTagIds.Add((Sooid)value); return;
        case "RequireIsFavorite": RequireIsFavorite = (bool?)value; return;
        case "ExcludeIsFavorite": ExcludeIsFavorite = (bool?)value; return;
        case "RequireIsBanned": RequireIsBanned = (bool?)value; return;
        case "ExcludeIsBanned": ExcludeIsBanned = (bool?)value; return;
        case "MinPerformanceCount": MinPerformanceCount = (int?)value; return;
        case "MaxPerformanceCount": MaxPerformanceCount = (int?)value; return;
        case "MinCompositionDate": MinCompositionDate = (int?)value; return;
        case "MaxCompositionDate": MaxCompositionDate = (int?)value; return;
        case "InvertCompositionDateRange": InvertCompositionDateRange = (bool?)value; return;
        case "RequireHasClassicalComposer": RequireHasClassicalComposer = (bool?)value; return;
        case "ExcludeHasClassicalComposer": ExcludeHasClassicalComposer = (bool?)value; return;
        case "IncludeHidden": IncludeHidden = (bool?)value; return;
        case "RequireHidden": RequireHidden = (bool?)value; return;
        case "RequireTags": RequireTags.Add((string)value); return;
        case "ExcludeTags": ExcludeTags.Add((string)value); return;
      }
      // Reached only when no case matched, because every matched case returns. The unknown name
      // and its value are kept unchanged in the dynamic store so Serialize can write them back.
      if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
      _dynamicmessage.SetField(name, value);
    }

    /// <summary>
    /// No known field here holds an object, so every nested object, whatever its name, is created
    /// inside the dynamic store. Calling this therefore makes HasUnknownFields true.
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
      // Written unconditionally, so every serialized query contains at least this field.
      writer.WriteField("Version", Version);
      if (UiLanguage != null) { writer.WriteField("UiLanguage", UiLanguage); }
      // Each list goes through WriteList, which writes even an empty list as an array with no
      // elements. A list assigned null is left out altogether, so the output for empty and null
      // lists differs.
      WriteList(writer, "LanguagePreferences", LanguagePreferences);
      if (Ordering != null) { writer.WriteField("Ordering", Ordering); }
      if (Direction != null) { writer.WriteField("Direction", Direction); }
      if (IncludeUninterestingWorks != null) { writer.WriteField("IncludeUninterestingWorks", IncludeUninterestingWorks); }
      if (TextFilter != null) { writer.WriteField("TextFilter", TextFilter); }
      if (WorkTitleTextFilter != null) { writer.WriteField("WorkTitleTextFilter", WorkTitleTextFilter); }
      if (WorkComposerTextFilter != null) { writer.WriteField("WorkComposerTextFilter", WorkComposerTextFilter); }
      if (WorkPeriodTextFilter != null) { writer.WriteField("WorkPeriodTextFilter", WorkPeriodTextFilter); }
      if (WorkFormTextFilter != null) { writer.WriteField("WorkFormTextFilter", WorkFormTextFilter); }
      if (WorkInstrumentationTextFilter != null) { writer.WriteField("WorkInstrumentationTextFilter", WorkInstrumentationTextFilter); }
      // The four mode properties are written only when set. A null mode and an empty require or
      // exclude list are each left out or empty on their own, so the mode and its lists can be
      // present separately.
      if (ComposersMode != null) { writer.WriteField("ComposersMode", ComposersMode); }
      WriteList(writer, "RequireComposers", RequireComposers);
      WriteList(writer, "ExcludeComposers", ExcludeComposers);
      if (PeriodsMode != null) { writer.WriteField("PeriodsMode", PeriodsMode); }
      WriteList(writer, "RequirePeriods", RequirePeriods);
      WriteList(writer, "ExcludePeriods", ExcludePeriods);
      WriteList(writer, "RequireLocations", RequireLocations);
      WriteList(writer, "ExcludeLocations", ExcludeLocations);
      if (FormsMode != null) { writer.WriteField("FormsMode", FormsMode); }
      WriteList(writer, "RequireForms", RequireForms);
      WriteList(writer, "ExcludeForms", ExcludeForms);
      if (InstrumentationsMode != null) { writer.WriteField("InstrumentationsMode", InstrumentationsMode); }
      WriteList(writer, "RequireInstrumentations", RequireInstrumentations);
      WriteList(writer, "ExcludeInstrumentations", ExcludeInstrumentations);
      WriteList(writer, "RequireTagIds", RequireTagIds);
      WriteList(writer, "ExcludeTagIds", ExcludeTagIds);
      if (RequireIsFavorite != null) { writer.WriteField("RequireIsFavorite", RequireIsFavorite); }
      if (ExcludeIsFavorite != null) { writer.WriteField("ExcludeIsFavorite", ExcludeIsFavorite); }
      if (RequireIsBanned != null) { writer.WriteField("RequireIsBanned", RequireIsBanned); }
      if (ExcludeIsBanned != null) { writer.WriteField("ExcludeIsBanned", ExcludeIsBanned); }
      // The bounds are written separately, so a query can carry only a minimum or only a maximum.
      // Nothing here checks that the minimum is not above the maximum.
      if (MinPerformanceCount != null) { writer.WriteField("MinPerformanceCount", MinPerformanceCount); }
      if (MaxPerformanceCount != null) { writer.WriteField("MaxPerformanceCount", MaxPerformanceCount); }
      if (MinCompositionDate != null) { writer.WriteField("MinCompositionDate", MinCompositionDate); }
      if (MaxCompositionDate != null) { writer.WriteField("MaxCompositionDate", MaxCompositionDate); }
      if (InvertCompositionDateRange != null) { writer.WriteField("InvertCompositionDateRange", InvertCompositionDateRange); }
      if (RequireHasClassicalComposer != null) { writer.WriteField("RequireHasClassicalComposer", RequireHasClassicalComposer); }
      if (ExcludeHasClassicalComposer != null) { writer.WriteField("ExcludeHasClassicalComposer", ExcludeHasClassicalComposer); }
      if (IncludeHidden != null) { writer.WriteField("IncludeHidden", IncludeHidden); }
      if (RequireHidden != null) { writer.WriteField("RequireHidden", RequireHidden); }
      WriteList(writer, "RequireTags", RequireTags);
      WriteList(writer, "ExcludeTags", ExcludeTags);
      // The unknown fields come after all known ones. SetField sends every known name to its
      // property, so these names never match a field written above.
      if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    /// <summary>
    /// Each element is written under the list's own name between BeginArray and EndArray. For
    /// RequireTags ["a","b"] that is BeginArray("RequireTags"), WriteField("RequireTags","a"),
    /// WriteField("RequireTags","b"), EndArray("RequireTags"). A reader that makes one SetField
    /// call per element then rebuilds the list in the same order.
    /// </summary>
    static void WriteList<T>(IMessageWriter writer, string name, IList<T> items)
    {
      // Skipping here, rather than writing an empty array, is what keeps a null list out of the
      // output.
      if (items == null)
        return;
      writer.BeginArray(name);
      foreach (var item in items) { writer.WriteField(name, item); }
      writer.EndArray(name);
    }

    public void Validate(string prefix)
    {
      // No field is required.
    }

    public void Clear()
    {
      // Scalars return to their defaults, which is 0 for Version and null for every nullable
      // property.
      Version = default;
      UiLanguage = default;
      // Clear assigns fresh lists rather than emptying the old ones, so a list reference taken
      // before Clear keeps its old contents and is no longer connected to this object.
      LanguagePreferences = new List<string>();
      Ordering = default;
      Direction = default;
      IncludeUninterestingWorks = default;
      TextFilter = default;
      WorkTitleTextFilter = default;
      WorkComposerTextFilter = default;
      WorkPeriodTextFilter = default;
      WorkFormTextFilter = default;
      WorkInstrumentationTextFilter = default;
      ComposersMode = default;
      RequireComposers = new List<byte[]>();
      ExcludeComposers = new List<byte[]>();
      PeriodsMode = default;
      RequirePeriods = new List<string>();
      ExcludePeriods = new List<string>();
      RequireLocations = new List<Guid>();
      ExcludeLocations = new List<Guid>();
      FormsMode = default;
      RequireForms = new List<string>();
      ExcludeForms = new List<string>();
      InstrumentationsMode = default;
      RequireInstrumentations = new List<string>();
      ExcludeInstrumentations = new List<string>();
      RequireTagIds = new List<Sooid>();
      ExcludeTagIds = new List<Sooid>();
      RequireIsFavorite = default;
      ExcludeIsFavorite = default;
      RequireIsBanned = default;
      ExcludeIsBanned = default;
      MinPerformanceCount = default;
      MaxPerformanceCount = default;
      MinCompositionDate = default;
      MaxCompositionDate = default;
      InvertCompositionDateRange = default;
      RequireHasClassicalComposer = default;
      ExcludeHasClassicalComposer = default;
      IncludeHidden = default;
      RequireHidden = default;
      RequireTags = new List<string>();
      ExcludeTags = new List<string>();
      // Dropping the store makes HasUnknownFields false and keeps previously kept unknown fields
      // out of later Serialize output.
      _dynamicmessage = null;
    }
  }
}
