/*
 * Holds one performer record as a message with a required PerformerId, an optional Timestamp and
 * an optional LocalPerformerMetadata child. A reader fills it by name: SetField takes scalars, and
 * MakeObjectField creates the child. Any name neither recognizes goes to a DynamicMessage, so it
 * survives Clone and Serialize. Validate then checks the PerformerId bit in _setFlag0 and recurses
 * into the child, and Serialize writes unknown fields last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// A performer found in the local files' tags.
  /// </summary>
  public class LocalPerformer : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Store for names that SetField or MakeObjectField do not recognize. It stays null until the
    /// first such name arrives, and HasUnknownFields treats any non-null store as holding unknown
    /// data.
    /// </summary>
    DynamicMessage _dynamicmessage;
    System.Sooid _PerformerId;
    Nullable<long> _Timestamp;
    LocalPerformerMetadata _LocalMetadata;
    /// <summary>
    /// One bit per required field (PerformerId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public LocalPerformer()
    {
    }

    /// <summary>
    /// The explicit static constructor keeps the runtime from building Instance early, so the
    /// shared empty object is created on the first read of Empty.
    /// </summary>
    class Singleton
    {
      static Singleton() { }
      internal static readonly LocalPerformer Instance = new LocalPerformer();
    }

    public static LocalPerformer Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._LocalMetadata != null) && this._LocalMetadata.HasUnknownFields ||
      false;

    public System.Sooid PerformerId
    {
      get
      {
        return this._PerformerId;
      }
      set
      {
        this._setFlag0 |= 0x01;
        this._PerformerId = value;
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

    public LocalPerformerMetadata LocalMetadata
    {
      get
      {
        return this._LocalMetadata;
      }
      set
      {
        this._LocalMetadata = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Branching on the first letter limits string comparisons to names starting with it. An
      // empty name throws IndexOutOfRangeException here, and a null name throws
      // NullReferenceException.
      switch (name[0])
      {
      case 'P':
        if (name == "PerformerId")
        {
          this.PerformerId = (System.Sooid)value;
          return;
        }
        break;
      case 'T':
        if (name == "Timestamp")
        {
          // The cast unboxes exactly. A boxed int throws InvalidCastException, and a null value
          // throws NullReferenceException rather than clearing Timestamp.
          this.Timestamp = (long)value;
          return;
        }
        break;
      case 'L':
        if (name == "LocalMetadata")
        {
          this.LocalMetadata = (LocalPerformerMetadata)value;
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
      var tgt = new LocalPerformer();
      // PerformerId is copied only when its bit is set, which keeps the clone's flag equal to the
      // source's. An unconditional copy would mark it set and let Validate pass on the clone.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.PerformerId = this.PerformerId;
      tgt.Timestamp = this.Timestamp;
      if (this._LocalMetadata != null)
        tgt.LocalMetadata = (LocalPerformerMetadata)this.LocalMetadata.Clone();
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // PerformerId is written without checking its bit, so an unset value goes out as its
      // default.
      writer.WriteField("PerformerId", this._PerformerId);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._LocalMetadata != null)
        writer.WriteObject("LocalMetadata", this._LocalMetadata);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      if (name == "LocalMetadata")
      {
        this._LocalMetadata = new LocalPerformerMetadata();
        return this._LocalMetadata;
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/PerformerId is missing", prefix));
      if (this._LocalMetadata != null)
        this._LocalMetadata.Validate(prefix + "/LocalMetadata");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._PerformerId = default(System.Sooid);
      this._Timestamp = default(Nullable<long>);
      this._LocalMetadata = null;
    }
  }
}
