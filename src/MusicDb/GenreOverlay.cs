/*
 * Holds one genre's edits as a message of five optional fields, each null until given a value, and
 * moves it through the Messaging reader and writer. A reader fills it by name through SetField.
 * Any name that matches no field lands in a DynamicMessage, created on first need. Serialize
 * writes back only the fields that hold a value, then those unknown ones, so a round trip keeps
 * what this type does not know. Clone gives an independent object, and Empty hands out one shared,
 * lazily built instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// The user's edits to one genre.
  /// </summary>
  public class GenreOverlay : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    string _Genre;
    Nullable<bool> _ClearBaseDescription;
    string _Description;
    Nullable<bool> _ClearBaseParent;
    string _Parent;

    public GenreOverlay()
    {
    }

    /// <summary>
    /// The static constructor keeps the runtime from building Instance before Empty is first read.
    /// Every caller of Empty then gets this same object, so a change made through it is seen by
    /// all.
    /// </summary>
    class Singleton
    {
      static Singleton() { }
      internal static readonly GenreOverlay Instance = new GenreOverlay();
    }

    public static GenreOverlay Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True only after SetField or MakeObjectField met a name with no matching field, since those
    /// are the only places the store gets created.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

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

    public Nullable<bool> ClearBaseDescription
    {
      get
      {
        return this._ClearBaseDescription;
      }
      set
      {
        this._ClearBaseDescription = value;
      }
    }

    public string Description
    {
      get
      {
        return this._Description;
      }
      set
      {
        this._Description = value;
      }
    }

    public Nullable<bool> ClearBaseParent
    {
      get
      {
        return this._ClearBaseParent;
      }
      set
      {
        this._ClearBaseParent = value;
      }
    }

    public string Parent
    {
      get
      {
        return this._Parent;
      }
      set
      {
        this._Parent = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Dispatches on the first letter, then compares the full name. An empty name throws here
      // before anything is set, and a null value for either ClearBase flag throws when unboxed to
      // bool.
      switch (name[0])
      {
      case 'G':
        if (name == "Genre")
        {
          this.Genre = (string)value;
          return;
        }
        break;
      case 'C':
        if (name == "ClearBaseDescription")
        {
          this.ClearBaseDescription = (bool)value;
          return;
        }
        else if (name == "ClearBaseParent")
        {
          this.ClearBaseParent = (bool)value;
          return;
        }
        break;
      case 'D':
        if (name == "Description")
        {
          this.Description = (string)value;
          return;
        }
        break;
      case 'P':
        if (name == "Parent")
        {
          this.Parent = (string)value;
          return;
        }
        break;
      }
      // Reached by any unmatched name. For example, "Genera" enters the 'G' case, fails the
      // compare and is kept as an unknown field.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new GenreOverlay();
      tgt.Genre = this.Genre;
      tgt.ClearBaseDescription = this.ClearBaseDescription;
      tgt.Description = this.Description;
      tgt.ClearBaseParent = this.ClearBaseParent;
      tgt.Parent = this.Parent;
      // Strings are immutable and can be shared, but the unknown-field store is cloned, so the two
      // objects never hold the same store.
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Null strings and Nullables without a value write nothing, while a ClearBase flag holding
      // false is still written.
      if (this._Genre != null)
        writer.WriteField("Genre", this._Genre);
      if (this._ClearBaseDescription.HasValue)
        writer.WriteField("ClearBaseDescription", this._ClearBaseDescription.Value);
      if (this._Description != null)
        writer.WriteField("Description", this._Description);
      if (this._ClearBaseParent.HasValue)
        writer.WriteField("ClearBaseParent", this._ClearBaseParent.Value);
      if (this._Parent != null)
        writer.WriteField("Parent", this._Parent);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // No field of this type is a nested message, so every object the reader asks for is built
      // inside the unknown-field store.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Every field is optional and none is nested, so there is nothing to check.
    /// </summary>
    public void Validate(string prefix)
    {
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._Genre = null;
      this._ClearBaseDescription = default(Nullable<bool>);
      this._Description = null;
      this._ClearBaseParent = default(Nullable<bool>);
      this._Parent = null;
    }
  }
}
