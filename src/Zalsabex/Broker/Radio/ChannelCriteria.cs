using System;
using System.Collections.Generic;
using Messaging;

namespace Zalsabex.Broker.Radio
{
  /// <summary>
  /// A saved channel query (ChannelQueryCriteriaSerializer): ordering, direction, text filter and
  /// the played/in-library requirements, in the field form of the MusicQuery criteria. Field names
  /// not known here are kept and written back, so a newer message survives a round trip.
  /// </summary>
  public class ChannelCriteria : IMessage, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;

    public int Version { get; set; }
    public int? Ordering { get; set; }
    public int? Direction { get; set; }
    public string TextFilter { get; set; }
    public bool? RequireIsPlayed { get; set; }
    public bool? RequireInLibrary { get; set; }

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => _dynamicmessage != null;

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      switch (name)
      {
        case "Version": Version = (int)value; return;
        case "Ordering": Ordering = (int?)value; return;
        case "Direction": Direction = (int?)value; return;
        case "TextFilter": TextFilter = (string)value; return;
        case "RequireIsPlayed": RequireIsPlayed = (bool?)value; return;
        case "RequireInLibrary": RequireInLibrary = (bool?)value; return;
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
    /// Null fields are left out; a reader takes them as the default.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.WriteField("Version", Version);
      if (Ordering != null) { writer.WriteField("Ordering", Ordering); }
      if (Direction != null) { writer.WriteField("Direction", Direction); }
      if (TextFilter != null) { writer.WriteField("TextFilter", TextFilter); }
      if (RequireIsPlayed != null) { writer.WriteField("RequireIsPlayed", RequireIsPlayed); }
      if (RequireInLibrary != null) { writer.WriteField("RequireInLibrary", RequireInLibrary); }
      if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    public void Validate(string prefix)
    {
      // No field is required.
    }

    public void Clear()
    {
      Version = default;
      Ordering = default;
      Direction = default;
      TextFilter = default;
      RequireIsPlayed = default;
      RequireInLibrary = default;
      _dynamicmessage = null;
    }
  }
}
