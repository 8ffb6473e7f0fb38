/*
 * Message holding a list of GenreMapping entries plus any fields it does not know, which go to a
 * DynamicMessage created only when first needed. A reader fills it through SetField or
 * MakeObjectField, each "Mappings" call appending one element. Serialize writes the list as an
 * array, even when empty, followed by the unknown fields. Clone deep-copies both the mappings and
 * the unknown fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public class GenreMappings : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    IList<GenreMapping> _Mappings = new List<GenreMapping>();

    public GenreMappings()
    {
    }

    class Singleton
    {
      static Singleton() { }
      /// <summary>
      /// Empty is this one shared instance, so mutating it changes it for every caller.
      /// </summary>
      internal static readonly GenreMappings Instance = new GenreMappings();
    }

    public static GenreMappings Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True once any unknown field arrived here, or any mapping reports one.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          this._Mappings.Any(x => x.HasUnknownFields) ||
      false;

    public IList<GenreMapping> Mappings
    {
      get
      {
        return this._Mappings;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._Mappings = new List<GenreMapping>(value);
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // An empty name throws IndexOutOfRangeException here; matching is case-sensitive, so any
      // other name goes to the dynamic message.
      switch (name[0])
      {
      case 'M':
        if (name == "Mappings")
        {
          this._Mappings.Add((GenreMapping)value);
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
      var tgt = new GenreMappings();
      foreach (var item in this._Mappings)
        tgt.Mappings.Add((GenreMapping)item.Clone());
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // The array frame is written even when there are no mappings.
      writer.BeginArray("Mappings");
      foreach (var item in this._Mappings)
        writer.WriteObject("Mappings", item);
      writer.EndArray("Mappings");
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      if (name == "Mappings")
      {
        // The new element is already in the list when it is returned, so the reader fills it in
        // place.
        var tmp = new GenreMapping();
        this._Mappings.Add(tmp);
        return tmp;
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // Every element validates under the same path, prefix plus "/Mappings", with no index.
      foreach (var item in this._Mappings)
        item.Validate(prefix + "/Mappings");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._Mappings.Clear();
    }
  }
}
