/*
 * Holds an ordered list of PlaylistSyncQueueItem edits and a list of System.Sooid values, and
 * moves them through the messaging layer. A reader builds it by calling MakeObjectField for each
 * nested item and SetField for each list element. Any name it does not match goes into a
 * DynamicMessage that is created on first need, so unknown data survives Clone and Serialize.
 * Validate then walks the items, and each item throws if its Op was never assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// Playlist edits waiting to be sent to a streaming service.
  /// </summary>
  public class PlaylistSyncQueue : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    IList<PlaylistSyncQueueItem> _Items = new List<PlaylistSyncQueueItem>();
    IList<System.Sooid> _ServiceState = new List<System.Sooid>();

    public PlaylistSyncQueue()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly PlaylistSyncQueue Instance = new PlaylistSyncQueue();
    }

    /// <summary>
    /// Every call returns the same instance. It is built the first time Empty is read, because the
    /// nested class has an explicit static constructor. Changes made through it are seen by every
    /// other caller.
    /// </summary>
    public static PlaylistSyncQueue Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// ServiceState is not consulted, so only this object's own store and its items count.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          this._Items.Any(x => x.HasUnknownFields) ||
      false;

    public IList<PlaylistSyncQueueItem> Items
    {
      get
      {
        return this._Items;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._Items = new List<PlaylistSyncQueueItem>(value);
      }
    }

    public IList<System.Sooid> ServiceState
    {
      get
      {
        return this._ServiceState;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._ServiceState = new List<System.Sooid>(value);
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Switching on the first character narrows the string comparisons. An empty name throws
      // IndexOutOfRangeException here.
      switch (name[0])
      {
      case 'I':
        if (name == "Items")
        {
          this._Items.Add((PlaylistSyncQueueItem)value);
          return;
        }
        break;
      case 'S':
        if (name == "ServiceState")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._ServiceState.Add((System.Sooid)value);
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
      var tgt = new PlaylistSyncQueue();
      // Items are cloned one by one, so the copy shares no item objects with the source.
      foreach (var item in this._Items)
        tgt.Items.Add((PlaylistSyncQueueItem)item.Clone());
      foreach (var item in this._ServiceState)
        tgt.ServiceState.Add(item);
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Both arrays are written even when empty, and unknown fields follow after every known
      // field.
      writer.BeginArray("Items");
      foreach (var item in this._Items)
        writer.WriteObject("Items", item);
      writer.EndArray("Items");
      writer.BeginArray("ServiceState");
      foreach (var item in this._ServiceState)
        writer.WriteField("ServiceState", item);
      writer.EndArray("ServiceState");
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      if (name == "Items")
      {
        // The empty item is appended before it is returned, so the reader fills it in place inside
        // this list.
        var tmp = new PlaylistSyncQueueItem();
        this._Items.Add(tmp);
        return tmp;
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // Every item gets the same path, prefix plus "/Items", with no index. For prefix "Q", a
      // missing Op reads "Non-nullable field Q/Items/Op is missing".
      foreach (var item in this._Items)
        item.Validate(prefix + "/Items");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._Items.Clear();
      this._ServiceState.Clear();
    }
  }
}
