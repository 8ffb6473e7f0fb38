/*
 * Models a user-added radio channel as a message whose only required field is ChannelId, tracked
 * by bit 0x01 of _setFlag0. Scalar fields are nullable and left out of Serialize when null, while
 * the three string lists are always written as arrays, empty or not. A reader sets scalars through
 * SetField, appends list entries with one SetField call per element, and gets a fresh ImportDate
 * from MakeObjectField to fill in place. Unknown names go to a DynamicMessage so they round-trip
 * through Clone and Serialize. Validate checks ChannelId and then recurses into ImportDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// A radio channel that the user added.
  /// </summary>
  public class BasicChannelMetadata : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    System.Sooid _ChannelId;
    string _Name;
    string _Description;
    string _Band;
    string _Frequency;
    string _Location;
    string _Website;
    Nullable<long> _ImageId;
    string _ImageUrl;
    /// <summary>
    /// This is the aliased message DateTime, not System.DateTime, so it is a nested object. Null
    /// means absent, and Clone, Validate and HasUnknownFields all descend into it.
    /// </summary>
    DateTime _ImportDate;
    Nullable<bool> _IsDeletable;
    /// <summary>
    /// Lists start empty rather than null, so SetField, Clone and Serialize can iterate or append
    /// without null checks.
    /// </summary>
    IList<string> _Languages = new List<string>();
    IList<string> _MediaUrls = new List<string>();
    IList<string> _SourceIds = new List<string>();
    /// <summary>
    /// One bit per required field (ChannelId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public BasicChannelMetadata()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly BasicChannelMetadata Instance = new BasicChannelMetadata();
    }

    public static BasicChannelMetadata Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True when this object keeps unknown fields or when ImportDate does. Because &amp;&amp; binds
    /// tighter than ||, ImportDate.HasUnknownFields is read only when ImportDate is not null.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._ImportDate != null) && this._ImportDate.HasUnknownFields ||
      false;

    public System.Sooid ChannelId
    {
      get
      {
        return this._ChannelId;
      }
      set
      {
        this._setFlag0 |= 0x01;
        this._ChannelId = value;
      }
    }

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

    public string Band
    {
      get
      {
        return this._Band;
      }
      set
      {
        this._Band = value;
      }
    }

    public string Frequency
    {
      get
      {
        return this._Frequency;
      }
      set
      {
        this._Frequency = value;
      }
    }

    public string Location
    {
      get
      {
        return this._Location;
      }
      set
      {
        this._Location = value;
      }
    }

    public string Website
    {
      get
      {
        return this._Website;
      }
      set
      {
        this._Website = value;
      }
    }

    public Nullable<long> ImageId
    {
      get
      {
        return this._ImageId;
      }
      set
      {
        this._ImageId = value;
      }
    }

    public string ImageUrl
    {
      get
      {
        return this._ImageUrl;
      }
      set
      {
        this._ImageUrl = value;
      }
    }

    public DateTime ImportDate
    {
      get
      {
        return this._ImportDate;
      }
      set
      {
        this._ImportDate = value;
      }
    }

    public Nullable<bool> IsDeletable
    {
      get
      {
        return this._IsDeletable;
      }
      set
      {
        this._IsDeletable = value;
      }
    }

    public IList<string> Languages
    {
      get
      {
        return this._Languages;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._Languages = new List<string>(value);
      }
    }

    public IList<string> MediaUrls
    {
      get
      {
        return this._MediaUrls;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._MediaUrls = new List<string>(value);
      }
    }

    public IList<string> SourceIds
    {
      get
      {
        return this._SourceIds;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._SourceIds = new List<string>(value);
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Switches on the first character to narrow the string comparisons, and the 'L' and 'I'
      // cases hold several names. Anything unmatched, including a known first letter with an
      // unknown tail, falls through to the dynamic store.
      switch (name[0])
      {
      case 'C':
        if (name == "ChannelId")
        {
          // Setting through the property rather than the field is what records bit 0x01, so
          // Validate accepts a ChannelId that was read.
          this.ChannelId = (System.Sooid)value;
          return;
        }
        break;
      case 'N':
        if (name == "Name")
        {
          this.Name = (string)value;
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
      case 'B':
        if (name == "Band")
        {
          this.Band = (string)value;
          return;
        }
        break;
      case 'F':
        if (name == "Frequency")
        {
          this.Frequency = (string)value;
          return;
        }
        break;
      case 'L':
        if (name == "Location")
        {
          this.Location = (string)value;
          return;
        }
        else if (name == "Languages")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._Languages.Add((string)value);
          return;
        }
        break;
      case 'W':
        if (name == "Website")
        {
          this.Website = (string)value;
          return;
        }
        break;
      case 'I':
        if (name == "ImageId")
        {
          // Nullable properties receive the value by unboxing to the exact underlying type, so
          // ImageId needs a boxed long and IsDeletable needs a boxed bool.
          this.ImageId = (long)value;
          return;
        }
        else if (name == "ImageUrl")
        {
          this.ImageUrl = (string)value;
          return;
        }
        else if (name == "ImportDate")
        {
          // A DateTime passed here is stored as given, not cloned as Clone does.
          this.ImportDate = (DateTime)value;
          return;
        }
        else if (name == "IsDeletable")
        {
          this.IsDeletable = (bool)value;
          return;
        }
        break;
      case 'M':
        if (name == "MediaUrls")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._MediaUrls.Add((string)value);
          return;
        }
        break;
      case 'S':
        if (name == "SourceIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._SourceIds.Add((string)value);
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
      var tgt = new BasicChannelMetadata();
      // Copies ChannelId only when set, so an unset ChannelId stays unset in the copy and still
      // fails Validate there.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.ChannelId = this.ChannelId;
      tgt.Name = this.Name;
      tgt.Description = this.Description;
      tgt.Band = this.Band;
      tgt.Frequency = this.Frequency;
      tgt.Location = this.Location;
      tgt.Website = this.Website;
      tgt.ImageId = this.ImageId;
      tgt.ImageUrl = this.ImageUrl;
      if (this._ImportDate != null)
        tgt.ImportDate = (DateTime)this.ImportDate.Clone();
      tgt.IsDeletable = this.IsDeletable;
      // Entries are appended to the copy's own empty lists. Strings are immutable, so sharing them
      // is enough.
      foreach (var item in this._Languages)
        tgt.Languages.Add(item);
      foreach (var item in this._MediaUrls)
        tgt.MediaUrls.Add(item);
      foreach (var item in this._SourceIds)
        tgt.SourceIds.Add(item);
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // ChannelId is written unconditionally, so an object that never had it assigned writes its
      // default value.
      writer.WriteField("ChannelId", this._ChannelId);
      if (this._Name != null)
        writer.WriteField("Name", this._Name);
      if (this._Description != null)
        writer.WriteField("Description", this._Description);
      if (this._Band != null)
        writer.WriteField("Band", this._Band);
      if (this._Frequency != null)
        writer.WriteField("Frequency", this._Frequency);
      if (this._Location != null)
        writer.WriteField("Location", this._Location);
      if (this._Website != null)
        writer.WriteField("Website", this._Website);
      if (this._ImageId.HasValue)
        writer.WriteField("ImageId", this._ImageId.Value);
      if (this._ImageUrl != null)
        writer.WriteField("ImageUrl", this._ImageUrl);
      if (this._ImportDate != null)
        writer.WriteObject("ImportDate", this._ImportDate);
      if (this._IsDeletable.HasValue)
        writer.WriteField("IsDeletable", this._IsDeletable.Value);
      // Each list is framed by BeginArray and EndArray and written even when empty, with every
      // element written under the list's own name.
      writer.BeginArray("Languages");
      foreach (var item in this._Languages)
        writer.WriteField("Languages", item);
      writer.EndArray("Languages");
      writer.BeginArray("MediaUrls");
      foreach (var item in this._MediaUrls)
        writer.WriteField("MediaUrls", item);
      writer.EndArray("MediaUrls");
      writer.BeginArray("SourceIds");
      foreach (var item in this._SourceIds)
        writer.WriteField("SourceIds", item);
      writer.EndArray("SourceIds");
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // Replaces any existing ImportDate with a new empty one and returns it, so the reader fills
      // the object that is already attached.
      if (name == "ImportDate")
      {
        this._ImportDate = new DateTime();
        return this._ImportDate;
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // Only the first problem is reported, because a missing ChannelId throws before ImportDate
      // is checked. For prefix "Channel", a nested error carries the path "Channel/ImportDate".
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/ChannelId is missing", prefix));
      if (this._ImportDate != null)
        this._ImportDate.Validate(prefix + "/ImportDate");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // ChannelId returns to its default but bit 0x01 stays set, so Validate still passes after
      // Clear.
      this._ChannelId = default(System.Sooid);
      this._Name = null;
      this._Description = null;
      this._Band = null;
      this._Frequency = null;
      this._Location = null;
      this._Website = null;
      this._ImageId = default(Nullable<long>);
      this._ImageUrl = null;
      // With ImportDate set to null, it is left out of Serialize and skipped by Validate and
      // HasUnknownFields after Clear.
      this._ImportDate = null;
      this._IsDeletable = default(Nullable<bool>);
      // The lists are emptied in place, so a reference obtained earlier from Languages, MediaUrls
      // or SourceIds sees the change.
      this._Languages.Clear();
      this._MediaUrls.Clear();
      this._SourceIds.Clear();
    }
  }
}
