/*
 * Holds three required values: a Guid BrokerId, a long TrackId and a long Timestamp, kept as a
 * message that a reader fills by name. Each setter marks its own bit in _setFlag0, and Validate
 * throws unless all three bits are set, because the fields hold defaults even when never assigned.
 * There are no known nested fields, so every MakeObjectField call and every unmatched SetField
 * name goes to a lazily created DynamicMessage. Serialize writes that store after the three fixed
 * fields.
 */
using System;

using Messaging;
using System;

namespace MusicDb
{
  public class TrackSyncData : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    Guid _BrokerId;
    long _TrackId;
    long _Timestamp;
    /// <summary>
    /// Bit 0x01 marks BrokerId, 0x02 TrackId and 0x04 Timestamp. After only BrokerId and Timestamp
    /// are set the value is 0x05, and Validate stops at the TrackId check.
    /// </summary>
    uint _setFlag0;

    public TrackSyncData()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly TrackSyncData Instance = new TrackSyncData();
    }

    public static TrackSyncData Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// With no nested messages, only this object's own unknown-field store can make this true.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null);

    public Guid BrokerId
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

    public long TrackId
    {
      get
      {
        return this._TrackId;
      }
      set
      {
        this._setFlag0 |= 0x02;
        this._TrackId = value;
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
      // An empty name throws IndexOutOfRangeException here. A boxed int for TrackId or Timestamp
      // throws InvalidCastException, since unboxing needs an exact long.
      switch (name[0])
      {
      case 'B':
        if (name == "BrokerId")
        {
          this.BrokerId = (Guid)value;
          return;
        }
        break;
      case 'T':
        if (name == "TrackId")
        {
          this.TrackId = (long)value;
          return;
        }
        else if (name == "Timestamp")
        {
          this.Timestamp = (long)value;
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
      var tgt = new TrackSyncData();
      tgt.BrokerId = this.BrokerId;
      tgt.TrackId = this.TrackId;
      tgt.Timestamp = this.Timestamp;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // All three values are written unconditionally, so an unset field goes out as its default,
      // such as an all-zero Guid or 0.
      writer.WriteField("BrokerId", this._BrokerId);
      writer.WriteField("TrackId", this._TrackId);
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

    /// <summary>
    /// Checks run in field order and only the first missing field is reported.
    /// </summary>
    public void Validate(string prefix)
    {
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/BrokerId is missing", prefix));
      if ((this._setFlag0 & 0x02) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/TrackId is missing", prefix));
      if ((this._setFlag0 & 0x04) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Timestamp is missing", prefix));
    }

    public void Clear() {
      this._BrokerId = default(Guid);
      this._TrackId = default(long);
      this._Timestamp = default(long);
    }
  }
}
