using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public class PlaylistSyncQueueItem : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    PlaylistSyncQueueOp _Op;
    IList<System.Sooid> _ItemsBeforeOp = new List<System.Sooid>();
    Nullable<int> _InsertIndex;
    IList<System.Sooid> _InsertItems = new List<System.Sooid>();
    IList<int> _RemoveIndices = new List<int>();
    /// <summary>
    /// One bit per required field (Op), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public PlaylistSyncQueueItem()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly PlaylistSyncQueueItem Instance = new PlaylistSyncQueueItem();
    }

    public static PlaylistSyncQueueItem Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public PlaylistSyncQueueOp Op
    {
      get
      {
        return this._Op;
      }
      set
      {
        this._setFlag0 |= 0x01;
        this._Op = value;
      }
    }

    public IList<System.Sooid> ItemsBeforeOp
    {
      get
      {
        return this._ItemsBeforeOp;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._ItemsBeforeOp = new List<System.Sooid>(value);
      }
    }

    public Nullable<int> InsertIndex
    {
      get
      {
        return this._InsertIndex;
      }
      set
      {
        this._InsertIndex = value;
      }
    }

    public IList<System.Sooid> InsertItems
    {
      get
      {
        return this._InsertItems;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._InsertItems = new List<System.Sooid>(value);
      }
    }

    public IList<int> RemoveIndices
    {
      get
      {
        return this._RemoveIndices;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveIndices = new List<int>(value);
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
      case 'O':
        if (name == "Op")
        {
          this.Op = EnumHelper.SetFieldParse<PlaylistSyncQueueOp>(name, value, ref this._dynamicmessage);
          return;
        }
        break;
      case 'I':
        if (name == "ItemsBeforeOp")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._ItemsBeforeOp.Add((System.Sooid)value);
          return;
        }
        else if (name == "InsertIndex")
        {
          this.InsertIndex = (int)value;
          return;
        }
        else if (name == "InsertItems")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._InsertItems.Add((System.Sooid)value);
          return;
        }
        break;
      case 'R':
        if (name == "RemoveIndices")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._RemoveIndices.Add((int)value);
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
      var tgt = new PlaylistSyncQueueItem();
      if ((this._setFlag0 & 0x01) != 0)
        tgt.Op = this.Op;
      foreach (var item in this._ItemsBeforeOp)
        tgt.ItemsBeforeOp.Add(item);
      tgt.InsertIndex = this.InsertIndex;
      foreach (var item in this._InsertItems)
        tgt.InsertItems.Add(item);
      foreach (var item in this._RemoveIndices)
        tgt.RemoveIndices.Add(item);
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      if (this._Op.ToString() != "Messaging_Unknown")
        writer.WriteField("Op", this._Op.ToString());
      writer.BeginArray("ItemsBeforeOp");
      foreach (var item in this._ItemsBeforeOp)
        writer.WriteField("ItemsBeforeOp", item);
      writer.EndArray("ItemsBeforeOp");
      if (this._InsertIndex.HasValue)
        writer.WriteField("InsertIndex", this._InsertIndex.Value);
      writer.BeginArray("InsertItems");
      foreach (var item in this._InsertItems)
        writer.WriteField("InsertItems", item);
      writer.EndArray("InsertItems");
      writer.BeginArray("RemoveIndices");
      foreach (var item in this._RemoveIndices)
        writer.WriteField("RemoveIndices", item);
      writer.EndArray("RemoveIndices");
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
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Op is missing", prefix));
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._Op = default(PlaylistSyncQueueOp);
      this._ItemsBeforeOp.Clear();
      this._InsertIndex = default(Nullable<int>);
      this._InsertItems.Clear();
      this._RemoveIndices.Clear();
    }
  }
}
