/*
 * Holds one optional Format string as a message that a reader fills by name through SetField and
 * MakeObjectField, and that Serialize writes back through an IMessageWriter. Any field name other
 * than Format goes to a DynamicMessage created on demand, so unknown fields survive a read, clone
 * and write round trip. Clone copies Format and clones that store. Validate has nothing to check
 * because no field is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public class AuxFileDocumentProperties : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    string _Format;

    public AuxFileDocumentProperties()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly AuxFileDocumentProperties Instance = new AuxFileDocumentProperties();
    }

    /// <summary>
    /// Returns one shared instance, created the first time Empty is read, because the nested class
    /// has an explicit static constructor.
    /// </summary>
    public static AuxFileDocumentProperties Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public string Format
    {
      get
      {
        return this._Format;
      }
      set
      {
        this._Format = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Dispatches on the first letter before comparing the whole name. An empty name throws here,
      // and a name that matches no case falls through to the unknown-field store.
      switch (name[0])
      {
      case 'F':
        if (name == "Format")
        {
          this.Format = (string)value;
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
      var tgt = new AuxFileDocumentProperties();
      tgt.Format = this.Format;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      if (this._Format != null)
        writer.WriteField("Format", this._Format);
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
      this._Format = null;
    }
  }
}
