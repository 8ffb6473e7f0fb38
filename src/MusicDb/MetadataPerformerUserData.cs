/*
 * Carries one optional image id for a performer through the messaging layer. SetField maps the one
 * known name and puts every other name into a lazily created DynamicMessage. Serialize writes the
 * id only when it has a value and then writes the unknown fields, and Clone copies both.
 */
using System;

using Messaging;

namespace MusicDb
{
  /// <summary>
  /// What the library keeps beside a metadata performer: the image it chose.
  /// </summary>
  public class MetadataPerformerUserData : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    Nullable<long> _ImageId;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public Nullable<long> ImageId
    {
      get
      {
        return this._ImageId;
      }
      set
      {
        this._ImageId = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Only the exact, case-sensitive name ImageId is recognized. The cast unboxes, so the value
      // must be a boxed long.
      if (name == "ImageId")
      {
        this.ImageId = (long)value;
        return;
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
      var tgt = new MetadataPerformerUserData();
      tgt.ImageId = this.ImageId;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      if (this._ImageId.HasValue)
        writer.WriteField("ImageId", this._ImageId.Value);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// No object-valued field is known here, so every nested object the reader asks for goes into
    /// the unknown-field store.
    /// </summary>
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
    /// The unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._ImageId = default(Nullable<long>);
    }
  }
}
