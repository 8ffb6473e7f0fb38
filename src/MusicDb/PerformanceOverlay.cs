/*
 * Records one user edit to a performance: a required performance id plus an optional timestamp and
 * work id, exchanged with the messaging layer. A reader fills the object through SetField, and any
 * unrecognized name lands in a lazily created DynamicMessage. Validate must run afterwards,
 * because it is the only step that notices a missing PerformanceId. The setter, Clone and Validate
 * all use _setFlag0 to tell an assigned id from a default one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// The user's edits to one performance.
  /// </summary>
  public class PerformanceOverlay : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    System.Sooid _PerformanceId;
    Nullable<long> _Timestamp;
    Nullable<System.Sooid> _WorkId;
    /// <summary>
    /// One bit per required field (PerformanceId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public PerformanceOverlay()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly PerformanceOverlay Instance = new PerformanceOverlay();
    }

    public static PerformanceOverlay Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public System.Sooid PerformanceId
    {
      get
      {
        return this._PerformanceId;
      }
      set
      {
        // Marks the id as assigned even when the value equals the default, so an explicitly set
        // default id still passes Validate.
        this._setFlag0 |= 0x01;
        this._PerformanceId = value;
      }
    }

    public Nullable<long> Timestamp
    {
      get
      {
        return this._Timestamp;
      }
      set
      {
        this._Timestamp = value;
      }
    }

    public Nullable<System.Sooid> WorkId
    {
      get
      {
        return this._WorkId;
      }
      set
      {
        this._WorkId = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Each initial has one candidate name. Any mismatch, including a name that differs only in
      // case, falls through to the unknown-field store.
      switch (name[0])
      {
      case 'P':
        if (name == "PerformanceId")
        {
          this.PerformanceId = (System.Sooid)value;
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
      case 'W':
        if (name == "WorkId")
        {
          this.WorkId = (System.Sooid)value;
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
      var tgt = new PerformanceOverlay();
      // The flag is copied only through the setter, so a clone of an overlay whose id was never
      // set fails Validate just as the source does.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.PerformanceId = this.PerformanceId;
      tgt.Timestamp = this.Timestamp;
      tgt.WorkId = this.WorkId;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Written every time, with the default value if it was never assigned, because the field has
      // no HasValue to test; only Validate tells the two apart.
      writer.WriteField("PerformanceId", this._PerformanceId);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._WorkId.HasValue)
        writer.WriteField("WorkId", this._WorkId.Value);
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
      // The prefix is the enclosing path, so an overlay nested under Parent reports
      // Parent/PerformanceId.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/PerformanceId is missing", prefix));
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._PerformanceId = default(System.Sooid);
      this._Timestamp = default(Nullable<long>);
      this._WorkId = default(Nullable<System.Sooid>);
    }
  }
}
