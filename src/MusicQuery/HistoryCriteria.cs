using System;
using System.Collections.Generic;
using Messaging;

namespace MusicQuery
{
  /// <summary>
  /// A saved play history query: ordering and the play date range.
  /// Field names not known here are kept and written back, so a newer message survives a round trip.
  /// </summary>
  public class HistoryCriteria : IMessage, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;

    public int Version { get; set; }
    public int? Ordering { get; set; }
    public int? Direction { get; set; }
    public long? MinPlayDate { get; set; }
    public long? MaxPlayDate { get; set; }
    public bool? InvertPlayDateRange { get; set; }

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
        case "Ordering": Ordering = (int?)value; return;
        case "Direction": Direction = (int?)value; return;
        case "MinPlayDate": MinPlayDate = (long?)value; return;
        case "MaxPlayDate": MaxPlayDate = (long?)value; return;
        case "InvertPlayDateRange": InvertPlayDateRange = (bool?)value; return;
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
      if (Ordering != null) { writer.WriteField("Ordering", Ordering); }
      if (Direction != null) { writer.WriteField("Direction", Direction); }
      if (MinPlayDate != null) { writer.WriteField("MinPlayDate", MinPlayDate); }
      if (MaxPlayDate != null) { writer.WriteField("MaxPlayDate", MaxPlayDate); }
      if (InvertPlayDateRange != null) { writer.WriteField("InvertPlayDateRange", InvertPlayDateRange); }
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
      MinPlayDate = default;
      MaxPlayDate = default;
      InvertPlayDateRange = default;
      _dynamicmessage = null;
    }
  }
}
