/*
 * Holds the name and two optional yes/no markers of a performer, each null until given. Like its
 * parent it is filled through SetField, and unrecognized names go to a lazily made DynamicMessage
 * that Clone copies and Serialize appends. It has no required fields and no child messages, so
 * Validate has nothing to check and MakeObjectField always hands nested names to the unknown-field
 * store.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public class LocalPerformerMetadata : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    string _Name;
    Nullable<bool> _IsVariousArtists;
    Nullable<bool> _IsUnknownComposer;

    public LocalPerformerMetadata()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly LocalPerformerMetadata Instance = new LocalPerformerMetadata();
    }

    public static LocalPerformerMetadata Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// Only this message's own store counts, because it has no child messages to ask.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public string Name
    {
      get
      {
        return this._Name;
      }
      set
      {
        this._Name = value;
      }
    }

    public Nullable<bool> IsVariousArtists
    {
      get
      {
        return this._IsVariousArtists;
      }
      set
      {
        this._IsVariousArtists = value;
      }
    }

    public Nullable<bool> IsUnknownComposer
    {
      get
      {
        return this._IsUnknownComposer;
      }
      set
      {
        this._IsUnknownComposer = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // An empty name throws IndexOutOfRangeException here. Both flags share the letter 'I', so
      // they are told apart by full comparison.
      switch (name[0])
      {
      case 'N':
        if (name == "Name")
        {
          this.Name = (string)value;
          return;
        }
        break;
      case 'I':
        if (name == "IsVariousArtists")
        {
          this.IsVariousArtists = (bool)value;
          return;
        }
        else if (name == "IsUnknownComposer")
        {
          this.IsUnknownComposer = (bool)value;
          return;
        }
        break;
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new LocalPerformerMetadata();
      // Every field here is nullable, so plain assignment copies absence too; no set bits need
      // preserving.
      tgt.Name = this.Name;
      tgt.IsVariousArtists = this.IsVariousArtists;
      tgt.IsUnknownComposer = this.IsUnknownComposer;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Each value is written only when present, so a null IsVariousArtists writes no field at all
      // rather than false.
      if (this._Name != null)
        writer.WriteField("Name", this._Name);
      if (this._IsVariousArtists.HasValue)
        writer.WriteField("IsVariousArtists", this._IsVariousArtists.Value);
      if (this._IsUnknownComposer.HasValue)
        writer.WriteField("IsUnknownComposer", this._IsUnknownComposer.Value);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // No field of this type is a message, so every nested name, known or not, is built inside
      // the unknown-field store.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// With no required fields and no children, there is nothing to reject, so any content passes.
    /// </summary>
    public void Validate(string prefix)
    {
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._Name = null;
      this._IsVariousArtists = default(Nullable<bool>);
      this._IsUnknownComposer = default(Nullable<bool>);
    }
  }
}
