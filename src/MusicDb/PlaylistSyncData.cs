/*
 * Holds three required values, a Guid, a Sooid and a long timestamp, as a message that readers
 * fill by name through SetField and that is written through Serialize. Each setter records a bit
 * in _setFlag0. Clone copies only the flagged fields, and Validate throws unless all three bits
 * are set. Names it does not recognize are kept in a DynamicMessage, created on first need, so
 * they survive Clone and Serialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// Which server's copy of a playlist this one follows.
  /// </summary>
  public class PlaylistSyncData : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Null until SetField or MakeObjectField receives a name not modelled here; HasUnknownFields
    /// tests exactly this null.
    /// </summary>
    DynamicMessage _dynamicmessage;
    System.Guid _BrokerId;
    System.Sooid _PlaylistId;
    long _Timestamp;
    /// <summary>
    /// One bit per required field (BrokerId, PlaylistId, Timestamp), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public PlaylistSyncData()
    {
    }

    class Singleton
    {
      /// <summary>
      /// The explicit static constructor stops the type being marked beforefieldinit, so Instance
      /// is built only when Singleton is first touched, which is the first read of Empty.
      /// </summary>
      static Singleton() { }
      internal static readonly PlaylistSyncData Instance = new PlaylistSyncData();
    }

    /// <summary>
    /// Every read returns the same instance; none of its flags are set, so Validate on it throws
    /// for BrokerId.
    /// </summary>
    public static PlaylistSyncData Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public System.Guid BrokerId
    {
      get
      {
        return this._BrokerId;
      }
      set
      {
        this._setFlag0 |= 0x01;
        this._BrokerId = value;
      }
    }

    public System.Sooid PlaylistId
    {
      get
      {
        return this._PlaylistId;
      }
      set
      {
        this._setFlag0 |= 0x02;
        this._PlaylistId = value;
      }
    }

    public long Timestamp
    {
      get
      {
        return this._Timestamp;
      }
      set
      {
        this._setFlag0 |= 0x04;
        this._Timestamp = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // The first character picks the case before the full name is compared; a null name throws
      // NullReferenceException and an empty one IndexOutOfRangeException here.
      switch (name[0])
      {
      case 'B':
        if (name == "BrokerId")
        {
          // Unboxing needs the exact boxed type, so a value of any other type throws
          // InvalidCastException instead of being converted.
          this.BrokerId = (System.Guid)value;
          return;
        }
        break;
      case 'P':
        if (name == "PlaylistId")
        {
          this.PlaylistId = (System.Sooid)value;
          return;
        }
        break;
      case 'T':
        if (name == "Timestamp")
        {
          this.Timestamp = (long)value;
          return;
        }
        break;
      }
      // Names whose first letter matched a case but whose full text did not also land here; for
      // example "Broker" breaks out of case 'B' and is stored as an unknown field.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new PlaylistSyncData();
      // Copying through the setters only for flagged fields gives the clone the same _setFlag0;
      // with only BrokerId set (0x01), the clone also fails Validate on PlaylistId.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.BrokerId = this.BrokerId;
      if ((this._setFlag0 & 0x02) != 0)
        tgt.PlaylistId = this.PlaylistId;
      if ((this._setFlag0 & 0x04) != 0)
        tgt.Timestamp = this.Timestamp;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // All three fields are written unconditionally, so an unset field goes out as its default
      // value; only Validate tells it apart.
      writer.WriteField("BrokerId", this._BrokerId);
      writer.WriteField("PlaylistId", this._PlaylistId);
      writer.WriteField("Timestamp", this._Timestamp);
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
      // The checks run in bit order, so the first missing field is the one reported; for example,
      // _setFlag0 = 0x05 passes BrokerId and throws for PlaylistId.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/BrokerId is missing", prefix));
      if ((this._setFlag0 & 0x02) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/PlaylistId is missing", prefix));
      if ((this._setFlag0 & 0x04) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Timestamp is missing", prefix));
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._BrokerId = default(System.Guid);
      this._PlaylistId = default(System.Sooid);
      this._Timestamp = default(long);
    }
  }
}
