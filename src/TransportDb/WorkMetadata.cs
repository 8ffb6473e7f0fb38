/*
 * Holds a work's id, title and composers for the Messaging reader and writer. Composers are
 * PerformerMetadata objects: a reader adds them one at a time through MakeObjectField and fills
 * them afterwards, and Serialize writes them back as an array of nested objects. Unknown names are
 * kept in a lazily created DynamicMessage.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace TransportDb
{
  /// <summary>
  /// A work as a transport item records it, with its composers.
  /// </summary>
  public class WorkMetadata : IMessage, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    long _WorkId;
    string _Title;
    IList<PerformerMetadata> _Composers = new List<PerformerMetadata>();

    public WorkMetadata()
    {
    }

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => this._dynamicmessage != null;

    public long WorkId
    {
      get { return this._WorkId; }
      set { this._WorkId = value; }
    }

    public string Title
    {
      get { return this._Title; }
      set { this._Title = value; }
    }

    public IList<PerformerMetadata> Composers
    {
      get { return this._Composers; }
      set { this._Composers = value; }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      if (name == "WorkId")
      {
        this.WorkId = (long)value;
        return;
      }
      else if (name == "Title")
      {
        this.Title = (string)value;
        return;
      }
      else if (name == "Composers")
      {
        // This branch takes an already built PerformerMetadata, whereas MakeObjectField creates
        // one. Both append, so a composer supplied both ways appears twice.
        this._Composers.Add((PerformerMetadata)value);
        return;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      this._dynamicmessage.SetField(name, value);
    }

    public void Serialize(IMessageWriter writer)
    {
      writer.WriteField("WorkId", this._WorkId);
      if (this._Title != null)
        writer.WriteField("Title", this._Title);
      writer.BeginArray("Composers");
      foreach (var item in this._Composers)
        writer.WriteObject("Composers", item);
      writer.EndArray("Composers");
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      if (name == "Composers")
      {
        // The new composer is appended before it is returned, so it stays in the list even if the
        // reader never fills it.
        var tmp = new PerformerMetadata();
        this._Composers.Add(tmp);
        return tmp;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // Each composer is checked under the same path. Reached from PerformanceMetadata with prefix
      // "", that path is "/Work/Composers", with no index to tell composers apart.
      foreach (var item in this._Composers)
        item.Validate(prefix + "/Composers");
    }

    public void Clear()
    {
      this._WorkId = default(long);
      this._Title = default(string);
      this._Composers.Clear();
      this._dynamicmessage = null;
    }
  }
}
