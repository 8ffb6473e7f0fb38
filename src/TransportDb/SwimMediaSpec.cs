/*
 * Describes what a swim starts from: ten lists of seed ids, genres, labels and playlists, a few
 * flags, five opaque criteria blobs and an optional IncludeHidden flag. A reader rebuilds it
 * through SetField, which appends one element per call for list names and assigns for the rest.
 * Serialize writes the lists first, then flags and blobs in declaration order, then any unknown
 * fields kept in a lazily created DynamicMessage. Clear returns every member to its constructed
 * state without replacing the lists.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace TransportDb
{
  /// <summary>
  /// The seed of a zone's swim as saved in the zone database; every list starts empty.
  /// </summary>
  public class SwimMediaSpec : IMessage, IReportsUnknownFields
  {
    /// <summary>
    /// Unknown fields land here. It is created on the first unknown name in SetField or
    /// MakeObjectField and dropped by Clear.
    /// </summary>
    DynamicMessage _dynamicmessage;
    /// <summary>
    /// The lists are created once per instance and emptied in place by Clear. The setters store
    /// whatever list they are given, so it must not be null, because SetField, Serialize and Clear
    /// all dereference it. A caller's list assigned here is the very one Clear empties.
    /// </summary>
    IList<long> _TrackIds = new List<long>();
    IList<long> _AlbumIds = new List<long>();
    IList<long> _PerformerIds = new List<long>();
    IList<long> _ComposerIds = new List<long>();
    IList<string> _Genres = new List<string>();
    IList<System.Sooid> _TagIds = new List<System.Sooid>();
    IList<string> _Labels = new List<string>();
    IList<System.Sooid> _Playlists = new List<System.Sooid>();
    IList<long> _PerformanceIds = new List<long>();
    IList<long> _WorkIds = new List<long>();
    /// <summary>
    /// Plain bools are always serialized, false included, while the Nullable&lt;bool&gt; fields are
    /// written only when set. So a reader can tell unset from false only for LimitToLibrary and
    /// IncludeHidden.
    /// </summary>
    bool _LimitToSeed;
    Nullable<bool> _LimitToLibrary;
    bool _PreplayTrackFromSeed;
    /// <summary>
    /// These are opaque byte payloads passed through unchanged; null means absent and is not
    /// written.
    /// </summary>
    byte[] _AlbumCriteria;
    byte[] _TrackCriteria;
    byte[] _ComposerCriteria;
    byte[] _PerformerCriteria;
    byte[] _WorkCriteria;
    Nullable<bool> _IncludeHidden;

    public SwimMediaSpec()
    {
    }

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => this._dynamicmessage != null;

    public IList<long> TrackIds
    {
      get { return this._TrackIds; }
      set { this._TrackIds = value; }
    }

    public IList<long> AlbumIds
    {
      get { return this._AlbumIds; }
      set { this._AlbumIds = value; }
    }

    public IList<long> PerformerIds
    {
      get { return this._PerformerIds; }
      set { this._PerformerIds = value; }
    }

    public IList<long> ComposerIds
    {
      get { return this._ComposerIds; }
      set { this._ComposerIds = value; }
    }

    public IList<string> Genres
    {
      get { return this._Genres; }
      set { this._Genres = value; }
    }

    public IList<System.Sooid> TagIds
    {
      get { return this._TagIds; }
      set { this._TagIds = value; }
    }

    public IList<string> Labels
    {
      get { return this._Labels; }
      set { this._Labels = value; }
    }

    public IList<System.Sooid> Playlists
    {
      get { return this._Playlists; }
      set { this._Playlists = value; }
    }

    public IList<long> PerformanceIds
    {
      get { return this._PerformanceIds; }
      set { this._PerformanceIds = value; }
    }

    public IList<long> WorkIds
    {
      get { return this._WorkIds; }
      set { this._WorkIds = value; }
    }

    public bool LimitToSeed
    {
      get { return this._LimitToSeed; }
      set { this._LimitToSeed = value; }
    }

    public Nullable<bool> LimitToLibrary
    {
      get { return this._LimitToLibrary; }
      set { this._LimitToLibrary = value; }
    }

    public bool PreplayTrackFromSeed
    {
      get { return this._PreplayTrackFromSeed; }
      set { this._PreplayTrackFromSeed = value; }
    }

    public byte[] AlbumCriteria
    {
      get { return this._AlbumCriteria; }
      set { this._AlbumCriteria = value; }
    }

    public byte[] TrackCriteria
    {
      get { return this._TrackCriteria; }
      set { this._TrackCriteria = value; }
    }

    public byte[] ComposerCriteria
    {
      get { return this._ComposerCriteria; }
      set { this._ComposerCriteria = value; }
    }

    public byte[] PerformerCriteria
    {
      get { return this._PerformerCriteria; }
      set { this._PerformerCriteria = value; }
    }

    public byte[] WorkCriteria
    {
      get { return this._WorkCriteria; }
      set { this._WorkCriteria = value; }
    }

    public Nullable<bool> IncludeHidden
    {
      get { return this._IncludeHidden; }
      set { this._IncludeHidden = value; }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      if (name == "TrackIds")
      {
        // Repeated fields arrive one element at a time. Three SetField calls with 1, 2 and 3 leave
        // TrackIds holding [1, 2, 3], appended after whatever it already held.
        this._TrackIds.Add((long)value);
        return;
      }
      else if (name == "AlbumIds")
      {
        this._AlbumIds.Add((long)value);
        return;
      }
      else if (name == "PerformerIds")
      {
        this._PerformerIds.Add((long)value);
        return;
      }
      else if (name == "ComposerIds")
      {
        this._ComposerIds.Add((long)value);
        return;
      }
      else if (name == "Genres")
      {
        this._Genres.Add((string)value);
        return;
      }
      else if (name == "TagIds")
      {
        // The unboxing cast requires a boxed System.Sooid exactly; anything else throws
        // InvalidCastException.
        this._TagIds.Add((System.Sooid)value);
        return;
      }
      else if (name == "Labels")
      {
        this._Labels.Add((string)value);
        return;
      }
      else if (name == "Playlists")
      {
        this._Playlists.Add((System.Sooid)value);
        return;
      }
      else if (name == "PerformanceIds")
      {
        this._PerformanceIds.Add((long)value);
        return;
      }
      else if (name == "WorkIds")
      {
        this._WorkIds.Add((long)value);
        return;
      }
      else if (name == "LimitToSeed")
      {
        this.LimitToSeed = (bool)value;
        return;
      }
      else if (name == "LimitToLibrary")
      {
        // Assigning through the cast means SetField can set true or false but never reset the flag
        // to null; a null value throws NullReferenceException while unboxing.
        this.LimitToLibrary = (bool)value;
        return;
      }
      else if (name == "PreplayTrackFromSeed")
      {
        this.PreplayTrackFromSeed = (bool)value;
        return;
      }
      else if (name == "AlbumCriteria")
      {
        // The array reference itself is stored, so later changes to the caller's array show up in
        // this message.
        this.AlbumCriteria = (byte[])value;
        return;
      }
      else if (name == "TrackCriteria")
      {
        this.TrackCriteria = (byte[])value;
        return;
      }
      else if (name == "ComposerCriteria")
      {
        this.ComposerCriteria = (byte[])value;
        return;
      }
      else if (name == "PerformerCriteria")
      {
        this.PerformerCriteria = (byte[])value;
        return;
      }
      else if (name == "WorkCriteria")
      {
        this.WorkCriteria = (byte[])value;
        return;
      }
      else if (name == "IncludeHidden")
      {
        this.IncludeHidden = (bool)value;
        return;
      }
      // Any other name lands here, including a known name in different casing, since the string
      // comparisons are ordinal and case-sensitive; it is kept for round-tripping.
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      this._dynamicmessage.SetField(name, value);
    }

    public void Serialize(IMessageWriter writer)
    {
      // Every list is bracketed by BeginArray and EndArray even when empty, so an empty TrackIds
      // still produces an empty array rather than nothing. Each element is written under the
      // list's own name.
      writer.BeginArray("TrackIds");
      foreach (var item in this._TrackIds)
        writer.WriteField("TrackIds", item);
      writer.EndArray("TrackIds");
      writer.BeginArray("AlbumIds");
      foreach (var item in this._AlbumIds)
        writer.WriteField("AlbumIds", item);
      writer.EndArray("AlbumIds");
      writer.BeginArray("PerformerIds");
      foreach (var item in this._PerformerIds)
        writer.WriteField("PerformerIds", item);
      writer.EndArray("PerformerIds");
      writer.BeginArray("ComposerIds");
      foreach (var item in this._ComposerIds)
        writer.WriteField("ComposerIds", item);
      writer.EndArray("ComposerIds");
      writer.BeginArray("Genres");
      foreach (var item in this._Genres)
        writer.WriteField("Genres", item);
      writer.EndArray("Genres");
      writer.BeginArray("TagIds");
      foreach (var item in this._TagIds)
        writer.WriteField("TagIds", item);
      writer.EndArray("TagIds");
      writer.BeginArray("Labels");
      foreach (var item in this._Labels)
        writer.WriteField("Labels", item);
      writer.EndArray("Labels");
      writer.BeginArray("Playlists");
      foreach (var item in this._Playlists)
        writer.WriteField("Playlists", item);
      writer.EndArray("Playlists");
      writer.BeginArray("PerformanceIds");
      foreach (var item in this._PerformanceIds)
        writer.WriteField("PerformanceIds", item);
      writer.EndArray("PerformanceIds");
      writer.BeginArray("WorkIds");
      foreach (var item in this._WorkIds)
        writer.WriteField("WorkIds", item);
      writer.EndArray("WorkIds");
      writer.WriteField("LimitToSeed", this._LimitToSeed);
      if (this._LimitToLibrary.HasValue)
        writer.WriteField("LimitToLibrary", this._LimitToLibrary.Value);
      writer.WriteField("PreplayTrackFromSeed", this._PreplayTrackFromSeed);
      if (this._AlbumCriteria != null)
        writer.WriteField("AlbumCriteria", this._AlbumCriteria);
      if (this._TrackCriteria != null)
        writer.WriteField("TrackCriteria", this._TrackCriteria);
      if (this._ComposerCriteria != null)
        writer.WriteField("ComposerCriteria", this._ComposerCriteria);
      if (this._PerformerCriteria != null)
        writer.WriteField("PerformerCriteria", this._PerformerCriteria);
      if (this._WorkCriteria != null)
        writer.WriteField("WorkCriteria", this._WorkCriteria);
      if (this._IncludeHidden.HasValue)
        writer.WriteField("IncludeHidden", this._IncludeHidden.Value);
      // Unknown fields go last, after every known one.
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// No known field is an object, so every nested object is created as an unknown field.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Nothing is checked, so any list contents and criteria bytes are accepted.
    /// </summary>
    public void Validate(string prefix)
    {
    }

    public void Clear()
    {
      // The existing lists are emptied rather than replaced with new ones, so anyone holding a
      // reference from a getter sees them emptied too.
      this._TrackIds.Clear();
      this._AlbumIds.Clear();
      this._PerformerIds.Clear();
      this._ComposerIds.Clear();
      this._Genres.Clear();
      this._TagIds.Clear();
      this._Labels.Clear();
      this._Playlists.Clear();
      this._PerformanceIds.Clear();
      this._WorkIds.Clear();
      this._LimitToSeed = default(bool);
      // default(Nullable<bool>) is null, so both optional flags go back to unset and will again be
      // left out by Serialize.
      this._LimitToLibrary = default(Nullable<bool>);
      this._PreplayTrackFromSeed = default(bool);
      this._AlbumCriteria = default(byte[]);
      this._TrackCriteria = default(byte[]);
      this._ComposerCriteria = default(byte[]);
      this._PerformerCriteria = default(byte[]);
      this._WorkCriteria = default(byte[]);
      this._IncludeHidden = default(Nullable<bool>);
      this._dynamicmessage = null;
    }
  }
}
