/*
 * Carries one performance's id and, optionally, its work through the Messaging reader and writer.
 * A reader pushes scalar values through SetField and asks MakeObjectField for the nested work to
 * fill, and Serialize writes them back. Names it doesn't know are kept in a lazily created
 * DynamicMessage, so they survive a round trip.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace TransportDb
{
  /// <summary>
  /// A performance as a transport item records it, with its work.
  /// </summary>
  public class PerformanceMetadata : IMessage, IReportsUnknownFields
  {
    /// <summary>
    /// Stays null until the first unknown field name arrives. Its being non-null is all
    /// HasUnknownFields reports, and Clear drops it.
    /// </summary>
    DynamicMessage _dynamicmessage;
    long _PerformanceId;
    WorkMetadata _Work;

    public PerformanceMetadata()
    {
    }

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => this._dynamicmessage != null;

    public long PerformanceId
    {
      get { return this._PerformanceId; }
      set { this._PerformanceId = value; }
    }

    public WorkMetadata Work
    {
      get { return this._Work; }
      set { this._Work = value; }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      if (name == "PerformanceId")
      {
        // Unboxing needs the exact type, so a boxed int such as 5 throws InvalidCastException here
        // rather than widening to long.
        this.PerformanceId = (long)value;
        return;
      }
      else if (name == "Work")
      {
        this.Work = (WorkMetadata)value;
        return;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      this._dynamicmessage.SetField(name, value);
    }

    public void Serialize(IMessageWriter writer)
    {
      // The id is written even when zero, so a reader sees 0 rather than a missing field, while
      // Work is skipped whenever it is null.
      writer.WriteField("PerformanceId", this._PerformanceId);
      if (this._Work != null)
        writer.WriteObject("Work", this._Work);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      if (name == "Work")
      {
        this._Work = new WorkMetadata();
        return this._Work;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      if (this._Work != null)
        this._Work.Validate(prefix + "/Work");
    }

    public void Clear()
    {
      this._PerformanceId = default(long);
      this._Work = default(WorkMetadata);
      this._dynamicmessage = null;
    }
  }
}
