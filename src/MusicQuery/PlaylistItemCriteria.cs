/*
 * Carries the ordering and per-column text filters of a playlist item search and moves them to and
 * from a stream of named fields. SetField overwrites a matching scalar by exact name and sends any
 * other name, like every MakeObjectField call, to a DynamicMessage created on first need.
 * Serialize writes Version, then each non-null property, then whatever that DynamicMessage kept,
 * and Clear resets everything, including the kept fields.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace MusicQuery
{
  /// <summary>
  /// A saved playlist item query: ordering and the text filters.
  /// Field names not known here are kept and written back, so a newer message survives a round trip.
  /// </summary>
  public class PlaylistItemCriteria : IMessage, IReportsUnknownFields
  {
    /// <summary>
    /// Null until an unmatched name or object field arrives; HasUnknownFields and Serialize test
    /// only for null.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// Always written, as 0 on a fresh instance. SetField unboxes it as int, so a null value throws
    /// NullReferenceException.
    /// </summary>
    public int Version { get; set; }
    public int? Ordering { get; set; }
    public int? TrackOrdering { get; set; }
    public int? Direction { get; set; }
    public string TrackTitleTextFilter { get; set; }
    public string AlbumTitleTextFilter { get; set; }
    public string AlbumPerformedByTextFilter { get; set; }
    public string TrackMainPerformerTextFilter { get; set; }
    public string TrackComposerTextFilter { get; set; }
    public string PathTextFilter { get; set; }
    /// <summary>
    /// Three-state: null is omitted from output, while false is written as a field.
    /// </summary>
    public bool? RequireDuplicates { get; set; }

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
      // Names match ordinally and case-sensitively, so "ordering" is not Ordering and ends up
      // among the kept fields.
      switch (name)
      {
        case "Version": Version = (int)value; return;
        case "Ordering": Ordering = (int?)value; return;
        case "TrackOrdering": TrackOrdering = (int?)value; return;
        case "Direction": Direction = (int?)value; return;
        case "TrackTitleTextFilter": TrackTitleTextFilter = (string)value; return;
        case "AlbumTitleTextFilter": AlbumTitleTextFilter = (string)value; return;
        case "AlbumPerformedByTextFilter": AlbumPerformedByTextFilter = (string)value; return;
        case "TrackMainPerformerTextFilter": TrackMainPerformerTextFilter = (string)value; return;
        case "TrackComposerTextFilter": TrackComposerTextFilter = (string)value; return;
        case "PathTextFilter": PathTextFilter = (string)value; return;
        case "RequireDuplicates": RequireDuplicates = (bool?)value; return;
      }
      // Each matched case returns, so only unmatched names reach here.
      if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
      _dynamicmessage.SetField(name, value);
    }

    /// <summary>
    /// With no object-valued property here, every nested field is routed to the DynamicMessage, and
    /// calling this makes HasUnknownFields true.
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
      writer.WriteField("Version", Version);
      if (Ordering != null) { writer.WriteField("Ordering", Ordering); }
      if (TrackOrdering != null) { writer.WriteField("TrackOrdering", TrackOrdering); }
      if (Direction != null) { writer.WriteField("Direction", Direction); }
      if (TrackTitleTextFilter != null) { writer.WriteField("TrackTitleTextFilter", TrackTitleTextFilter); }
      if (AlbumTitleTextFilter != null) { writer.WriteField("AlbumTitleTextFilter", AlbumTitleTextFilter); }
      if (AlbumPerformedByTextFilter != null) { writer.WriteField("AlbumPerformedByTextFilter", AlbumPerformedByTextFilter); }
      if (TrackMainPerformerTextFilter != null) { writer.WriteField("TrackMainPerformerTextFilter", TrackMainPerformerTextFilter); }
      if (TrackComposerTextFilter != null) { writer.WriteField("TrackComposerTextFilter", TrackComposerTextFilter); }
      if (PathTextFilter != null) { writer.WriteField("PathTextFilter", PathTextFilter); }
      if (RequireDuplicates != null) { writer.WriteField("RequireDuplicates", RequireDuplicates); }
      // Kept fields follow all known ones in the output.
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
      TrackOrdering = default;
      Direction = default;
      TrackTitleTextFilter = default;
      AlbumTitleTextFilter = default;
      AlbumPerformedByTextFilter = default;
      TrackMainPerformerTextFilter = default;
      TrackComposerTextFilter = default;
      PathTextFilter = default;
      RequireDuplicates = default;
      // Discards every kept field, so HasUnknownFields is false again.
      _dynamicmessage = null;
    }
  }
}
