using System;
using System.Collections.Generic;
using Messaging;

namespace MusicQuery
{
  /// <summary>
  /// A saved tag query: ordering, text filter and the profiles whose tags are shown.
  /// Field names not known here are kept and written back, so a newer message survives a round trip.
  /// </summary>
  public class TagCriteria : IMessage, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;

    public int Version { get; set; }
    public string UiLanguage { get; set; }
    public int? Ordering { get; set; }
    public int? Direction { get; set; }
    public string TextFilter { get; set; }
    public IList<Sooid> RequireProfiles { get; set; } = new List<Sooid>();
    public bool? IncludeTagsWithNoProfile { get; set; }

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => _dynamicmessage != null;

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// A list field takes one element per call, in the order they were written.
    /// </summary>
    public void SetField(string name, object value)
    {
      switch (name)
      {
        case "Version": Version = (int)value; return;
        case "UiLanguage": UiLanguage = (string)value; return;
        case "Ordering": Ordering = (int?)value; return;
        case "Direction": Direction = (int?)value; return;
        case "TextFilter": TextFilter = (string)value; return;
        case "RequireProfiles": RequireProfiles.Add((Sooid)value); return;
        case "IncludeTagsWithNoProfile": IncludeTagsWithNoProfile = (bool?)value; return;
      }
      if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
      _dynamicmessage.SetField(name, value);
    }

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
      writer.WriteField("Version", Version);
      if (UiLanguage != null) { writer.WriteField("UiLanguage", UiLanguage); }
      if (Ordering != null) { writer.WriteField("Ordering", Ordering); }
      if (Direction != null) { writer.WriteField("Direction", Direction); }
      if (TextFilter != null) { writer.WriteField("TextFilter", TextFilter); }
      WriteList(writer, "RequireProfiles", RequireProfiles);
      if (IncludeTagsWithNoProfile != null) { writer.WriteField("IncludeTagsWithNoProfile", IncludeTagsWithNoProfile); }
      if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    static void WriteList<T>(IMessageWriter writer, string name, IList<T> items)
    {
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
      Version = default;
      UiLanguage = default;
      Ordering = default;
      Direction = default;
      TextFilter = default;
      RequireProfiles = new List<Sooid>();
      IncludeTagsWithNoProfile = default;
      _dynamicmessage = null;
    }
  }
}
