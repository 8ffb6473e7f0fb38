using System;
using System.Collections.Generic;
using Messaging;

namespace TransportDb
{
  /// <summary>
  /// An album as a transport item records it, with its main performers.
  /// </summary>
  public class AlbumMetadata : IMessage, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    long _AlbumId;
    string _Title;
    IList<PerformerMetadata> _MainPerformers = new List<PerformerMetadata>();

    public AlbumMetadata()
    {
    }

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => this._dynamicmessage != null;

    public long AlbumId
    {
      get { return this._AlbumId; }
      set { this._AlbumId = value; }
    }

    public string Title
    {
      get { return this._Title; }
      set { this._Title = value; }
    }

    public IList<PerformerMetadata> MainPerformers
    {
      get { return this._MainPerformers; }
      set { this._MainPerformers = value; }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      if (name == "AlbumId")
      {
        this.AlbumId = (long)value;
        return;
      }
      else if (name == "Title")
      {
        this.Title = (string)value;
        return;
      }
      else if (name == "MainPerformers")
      {
        this._MainPerformers.Add((PerformerMetadata)value);
        return;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      this._dynamicmessage.SetField(name, value);
    }

    public void Serialize(IMessageWriter writer)
    {
      writer.WriteField("AlbumId", this._AlbumId);
      if (this._Title != null)
        writer.WriteField("Title", this._Title);
      writer.BeginArray("MainPerformers");
      foreach (var item in this._MainPerformers)
        writer.WriteObject("MainPerformers", item);
      writer.EndArray("MainPerformers");
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      if (name == "MainPerformers")
      {
        var tmp = new PerformerMetadata();
        this._MainPerformers.Add(tmp);
        return tmp;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      foreach (var item in this._MainPerformers)
        item.Validate(prefix + "/MainPerformers");
    }

    public void Clear()
    {
      this._AlbumId = default(long);
      this._Title = default(string);
      this._MainPerformers.Clear();
      this._dynamicmessage = null;
    }
  }
}
