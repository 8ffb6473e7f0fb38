/*
 * Holds a performer's id and name for the Messaging reader and writer. Known names go to typed
 * fields; any other name goes to a lazily created DynamicMessage, which Serialize appends after
 * them.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace TransportDb
{
  /// <summary>
  /// A performer as a transport item records it.
  /// </summary>
  public class PerformerMetadata : IMessage, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    long _PerformerId;
    string _Name;

    public PerformerMetadata()
    {
    }

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => this._dynamicmessage != null;

    public long PerformerId
    {
      get { return this._PerformerId; }
      set { this._PerformerId = value; }
    }

    public string Name
    {
      get { return this._Name; }
      set { this._Name = value; }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      if (name == "PerformerId")
      {
        this.PerformerId = (long)value;
        return;
      }
      else if (name == "Name")
      {
        // A null value is stored as null and then left out by Serialize; a non-string throws
        // InvalidCastException.
        this.Name = (string)value;
        return;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      this._dynamicmessage.SetField(name, value);
    }

    public void Serialize(IMessageWriter writer)
    {
      writer.WriteField("PerformerId", this._PerformerId);
      if (this._Name != null)
        writer.WriteField("Name", this._Name);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// No field here is an object, so every nested object name is treated as unknown and created
    /// inside the DynamicMessage, which also makes HasUnknownFields true.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// There is nothing to check, though WorkMetadata calls this for each composer.
    /// </summary>
    public void Validate(string prefix)
    {
    }

    public void Clear()
    {
      this._PerformerId = default(long);
      this._Name = default(string);
      this._dynamicmessage = null;
    }
  }
}
