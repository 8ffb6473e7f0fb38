/*
 * Holds the cover state kept for one album in three optional fields and moves it to and from the
 * messaging layer. A reader passes each incoming field to SetField or MakeObjectField. Names the
 * class does not know go into a DynamicMessage that is created on first need. Serialize writes the
 * fields that have values and then those unknown ones. Clone copies every field and deep-copies
 * the unknown-field store, and Validate checks nothing because no field is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// What the library keeps beside a metadata album: the cover it chose or that none was found.
  /// </summary>
  public class MetadataAlbumUserData : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Created only when SetField or MakeObjectField meets a name this class does not know. While
    /// it is null, HasUnknownFields is false and Serialize writes only the three known fields.
    /// </summary>
    DynamicMessage _dynamicmessage;
    Nullable<long> _CoverId;
    Nullable<bool> _CoverNotFound;
    Nullable<long> _CoverFailureTimestamp;

    public MetadataAlbumUserData()
    {
    }

    /// <summary>
    /// The empty static constructor stops the runtime from building Instance before the nested
    /// class is first touched, so the shared object is created on the first read of Empty.
    /// </summary>
    class Singleton
    {
      static Singleton() { }
      internal static readonly MetadataAlbumUserData Instance = new MetadataAlbumUserData();
    }

    /// <summary>
    /// Every caller gets the same object, so a field set on it is seen by everyone who reads Empty.
    /// </summary>
    public static MetadataAlbumUserData Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public Nullable<long> CoverId
    {
      get
      {
        return this._CoverId;
      }
      set
      {
        this._CoverId = value;
      }
    }

    public Nullable<bool> CoverNotFound
    {
      get
      {
        return this._CoverNotFound;
      }
      set
      {
        this._CoverNotFound = value;
      }
    }

    public Nullable<long> CoverFailureTimestamp
    {
      get
      {
        return this._CoverFailureTimestamp;
      }
      set
      {
        this._CoverFailureTimestamp = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Dispatches on the first letter and then compares whole names, so an empty name throws
      // IndexOutOfRangeException. Each cast unboxes, so a boxed int for CoverId throws
      // InvalidCastException instead of being widened.
      switch (name[0])
      {
      case 'C':
        if (name == "CoverId")
        {
          this.CoverId = (long)value;
          return;
        }
        else if (name == "CoverNotFound")
        {
          this.CoverNotFound = (bool)value;
          return;
        }
        else if (name == "CoverFailureTimestamp")
        {
          this.CoverFailureTimestamp = (long)value;
          return;
        }
        break;
      }
      // Reached by a name beginning with C that matches none of the three, and by every other
      // initial; the value is stored as an unknown field.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new MetadataAlbumUserData();
      tgt.CoverId = this.CoverId;
      tgt.CoverNotFound = this.CoverNotFound;
      tgt.CoverFailureTimestamp = this.CoverFailureTimestamp;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // A field without a value is left out rather than written as null, so it stays unset after a
      // write and read.
      if (this._CoverId.HasValue)
        writer.WriteField("CoverId", this._CoverId.Value);
      if (this._CoverNotFound.HasValue)
        writer.WriteField("CoverNotFound", this._CoverNotFound.Value);
      if (this._CoverFailureTimestamp.HasValue)
        writer.WriteField("CoverFailureTimestamp", this._CoverFailureTimestamp.Value);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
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
      this._CoverId = default(Nullable<long>);
      this._CoverNotFound = default(Nullable<bool>);
      this._CoverFailureTimestamp = default(Nullable<long>);
    }
  }
}
