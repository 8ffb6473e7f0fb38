/*
 * Records a swim session's progress as three lists of track ids and an optional flag, read and
 * written through the Messaging interface. List names append one id per SetField call. Serialize
 * writes every list as an array even when empty, and writes DidPreplay only when set. Unknown
 * names are kept in a lazily created DynamicMessage and written last.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace TransportDb
{
  /// <summary>
  /// A swim session's saved progress: the tracks already swum, thumbs up and down, and whether the seed track was preplayed.
  /// </summary>
  public class SwimState : IMessage, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    /// <summary>
    /// The lists start empty and are emptied in place by Clear. A list assigned through a setter is
    /// stored by reference and must not be null, since SetField, Serialize and Clear dereference
    /// it.
    /// </summary>
    IList<long> _AlreadySwamTrackIds = new List<long>();
    IList<long> _ThumbsUpTrackIds = new List<long>();
    IList<long> _ThumbsDownTrackIds = new List<long>();
    Nullable<bool> _DidPreplay;

    public SwimState()
    {
    }

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => this._dynamicmessage != null;

    public IList<long> AlreadySwamTrackIds
    {
      get { return this._AlreadySwamTrackIds; }
      set { this._AlreadySwamTrackIds = value; }
    }

    public IList<long> ThumbsUpTrackIds
    {
      get { return this._ThumbsUpTrackIds; }
      set { this._ThumbsUpTrackIds = value; }
    }

    public IList<long> ThumbsDownTrackIds
    {
      get { return this._ThumbsDownTrackIds; }
      set { this._ThumbsDownTrackIds = value; }
    }

    public Nullable<bool> DidPreplay
    {
      get { return this._DidPreplay; }
      set { this._DidPreplay = value; }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      if (name == "AlreadySwamTrackIds")
      {
        // Nothing stops the same id being added twice or appearing in both thumbs lists; each call
        // simply appends.
        this._AlreadySwamTrackIds.Add((long)value);
        return;
      }
      else if (name == "ThumbsUpTrackIds")
      {
        this._ThumbsUpTrackIds.Add((long)value);
        return;
      }
      else if (name == "ThumbsDownTrackIds")
      {
        this._ThumbsDownTrackIds.Add((long)value);
        return;
      }
      else if (name == "DidPreplay")
      {
        // Once set, DidPreplay can only be switched to the other value through SetField, never
        // back to unset; only Clear resets it.
        this.DidPreplay = (bool)value;
        return;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      this._dynamicmessage.SetField(name, value);
    }

    public void Serialize(IMessageWriter writer)
    {
      writer.BeginArray("AlreadySwamTrackIds");
      foreach (var item in this._AlreadySwamTrackIds)
        writer.WriteField("AlreadySwamTrackIds", item);
      writer.EndArray("AlreadySwamTrackIds");
      writer.BeginArray("ThumbsUpTrackIds");
      foreach (var item in this._ThumbsUpTrackIds)
        writer.WriteField("ThumbsUpTrackIds", item);
      writer.EndArray("ThumbsUpTrackIds");
      writer.BeginArray("ThumbsDownTrackIds");
      foreach (var item in this._ThumbsDownTrackIds)
        writer.WriteField("ThumbsDownTrackIds", item);
      writer.EndArray("ThumbsDownTrackIds");
      // An unset DidPreplay is omitted, so after a round trip it is still unset rather than false.
      if (this._DidPreplay.HasValue)
        writer.WriteField("DidPreplay", this._DidPreplay.Value);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
    }

    public void Clear()
    {
      this._AlreadySwamTrackIds.Clear();
      this._ThumbsUpTrackIds.Clear();
      this._ThumbsDownTrackIds.Clear();
      this._DidPreplay = default(Nullable<bool>);
      this._dynamicmessage = null;
    }
  }
}
