/*
 * Holds a pair of strings, a local genre and the library genre it maps to, as a message that can
 * be filled by field name, cloned, cleared and written out. Names that SetField or MakeObjectField
 * don't recognise go into a DynamicMessage created on first need. HasUnknownFields reports that
 * DynamicMessage, and Serialize and Clone carry it along with the two known fields. Empty returns
 * one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// Maps a genre found in the local files to a library genre.
  /// </summary>
  public class GenreMapping : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    string _LocalGenre;
    string _Genre;

    public GenreMapping()
    {
    }

    /// <summary>
    /// The explicit static constructor keeps the runtime from building Instance before Singleton is
    /// first touched, so the shared instance is created on the first read of Empty.
    /// </summary>
    class Singleton
    {
      static Singleton() { }
      internal static readonly GenreMapping Instance = new GenreMapping();
    }

    public static GenreMapping Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True once any unrecognised name has reached SetField or MakeObjectField.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public string LocalGenre
    {
      get
      {
        return this._LocalGenre;
      }
      set
      {
        this._LocalGenre = value;
      }
    }

    public string Genre
    {
      get
      {
        return this._Genre;
      }
      set
      {
        this._Genre = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // A null or empty name throws here. A known name with a non-string value throws on the cast,
      // as in SetField("Genre", 5).
      switch (name[0])
      {
      case 'L':
        if (name == "LocalGenre")
        {
          this.LocalGenre = (string)value;
          return;
        }
        break;
      case 'G':
        if (name == "Genre")
        {
          this.Genre = (string)value;
          return;
        }
        break;
      }
      // Names that match neither known field, such as "Year", fall through to here.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new GenreMapping();
      tgt.LocalGenre = this.LocalGenre;
      tgt.Genre = this.Genre;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Null fields are skipped, so a cleared mapping writes only its unknown fields.
      if (this._LocalGenre != null)
        writer.WriteField("LocalGenre", this._LocalGenre);
      if (this._Genre != null)
        writer.WriteField("Genre", this._Genre);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // No known field holds an object, so every name given here becomes an unknown field.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._LocalGenre = null;
      this._Genre = null;
    }
  }
}
