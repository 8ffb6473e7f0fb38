/*
 * Holds a catalog number as a message of three optional fields, SystemName, Number and IsPartial,
 * each left out of Serialize when null. SetField matches names by first letter and stores any
 * other name in a DynamicMessage created on demand. Serialize writes those stored fields after the
 * known ones. Clone copies the three values and clones that store, and Validate accepts every
 * state because no field is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public class CatalogNumber : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    string _SystemName;
    string _Number;
    /// <summary>
    /// Null means the flag was never given. It is then not written at all, which differs from
    /// writing false.
    /// </summary>
    Nullable<bool> _IsPartial;

    public CatalogNumber()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly CatalogNumber Instance = new CatalogNumber();
    }

    public static CatalogNumber Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public string SystemName
    {
      get
      {
        return this._SystemName;
      }
      set
      {
        this._SystemName = value;
      }
    }

    public string Number
    {
      get
      {
        return this._Number;
      }
      set
      {
        this._Number = value;
      }
    }

    public Nullable<bool> IsPartial
    {
      get
      {
        return this._IsPartial;
      }
      set
      {
        this._IsPartial = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      switch (name[0])
      {
      case 'S':
        if (name == "SystemName")
        {
          this.SystemName = (string)value;
          return;
        }
        break;
      case 'N':
        if (name == "Number")
        {
          this.Number = (string)value;
          return;
        }
        break;
      case 'I':
        if (name == "IsPartial")
        {
          // The cast unboxes to bool, so the value must be a boxed bool; null or another type
          // throws.
          this.IsPartial = (bool)value;
          return;
        }
        break;
      }
      // Only names that matched no case reach here. The store is created on the first such name
      // and kept afterwards, so HasUnknownFields stays true from then on.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new CatalogNumber();
      tgt.SystemName = this.SystemName;
      tgt.Number = this.Number;
      tgt.IsPartial = this.IsPartial;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      if (this._SystemName != null)
        writer.WriteField("SystemName", this._SystemName);
      if (this._Number != null)
        writer.WriteField("Number", this._Number);
      if (this._IsPartial.HasValue)
        writer.WriteField("IsPartial", this._IsPartial.Value);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // No object-valued field is known to this type, so every such request goes to the dynamic
      // store, which is created if needed.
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
      this._SystemName = null;
      this._Number = null;
      this._IsPartial = default(Nullable<bool>);
    }
  }
}
