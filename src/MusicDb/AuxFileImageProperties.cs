/*
 * Describes an image file as a message with an optional Format and ImageId plus three required
 * integers: Width, Height and Bpp. Zero is a legal int, so the setters record each assignment in
 * bits 0x01, 0x02 and 0x04 of _setFlag0, and Validate throws a FormatException for the first bit
 * still clear. SetField routes known names to the setters and keeps other names in a
 * DynamicMessage, which Serialize writes after the known fields. Clone copies a required field
 * only when its bit is set, so the copy keeps the same set and unset state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public class AuxFileImageProperties : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    string _Format;
    int _Width;
    int _Height;
    int _Bpp;
    Nullable<long> _ImageId;
    /// <summary>
    /// One bit per required field (Width, Height, Bpp), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public AuxFileImageProperties()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly AuxFileImageProperties Instance = new AuxFileImageProperties();
    }

    public static AuxFileImageProperties Empty => Singleton.Instance;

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

    public int Width
    {
      get
      {
        return this._Width;
      }
      set
      {
        this._setFlag0 |= 0x01;
        this._Width = value;
      }
    }

    public int Height
    {
      get
      {
        return this._Height;
      }
      set
      {
        this._setFlag0 |= 0x02;
        this._Height = value;
      }
    }

    public int Bpp
    {
      get
      {
        return this._Bpp;
      }
      set
      {
        this._setFlag0 |= 0x04;
        this._Bpp = value;
      }
    }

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
      switch (name[0])
      {
      case 'F':
        if (name == "Format")
        {
          this.Format = (string)value;
          return;
        }
        break;
      case 'W':
        if (name == "Width")
        {
          this.Width = (int)value;
          return;
        }
        break;
      case 'H':
        if (name == "Height")
        {
          this.Height = (int)value;
          return;
        }
        break;
      case 'B':
        if (name == "Bpp")
        {
          this.Bpp = (int)value;
          return;
        }
        break;
      case 'I':
        if (name == "ImageId")
        {
          // The unboxing cast needs a boxed long; a boxed int here throws InvalidCastException.
          this.ImageId = (long)value;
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
      var tgt = new AuxFileImageProperties();
      tgt.Format = this.Format;
      // Guarding with the flag keeps an unset Width unset in the copy; assigning it
      // unconditionally would set bit 0x01 and let the copy pass Validate.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.Width = this.Width;
      if ((this._setFlag0 & 0x02) != 0)
        tgt.Height = this.Height;
      if ((this._setFlag0 & 0x04) != 0)
        tgt.Bpp = this.Bpp;
      tgt.ImageId = this.ImageId;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      if (this._Format != null)
        writer.WriteField("Format", this._Format);
      // Width, Height and Bpp are written every time, as 0 when never assigned. Format and
      // ImageId, by contrast, are left out when null.
      writer.WriteField("Width", this._Width);
      writer.WriteField("Height", this._Height);
      writer.WriteField("Bpp", this._Bpp);
      if (this._ImageId.HasValue)
        writer.WriteField("ImageId", this._ImageId.Value);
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
      // Checks run in field order and stop at the first gap. For example, with _setFlag0 = 0x05
      // and prefix "Image", Width passes and Height throws "Non-nullable field Image/Height is
      // missing", so Bpp is never reached.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Width is missing", prefix));
      if ((this._setFlag0 & 0x02) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Height is missing", prefix));
      if ((this._setFlag0 & 0x04) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Bpp is missing", prefix));
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._Format = null;
      // Values go back to their defaults while the bits in _setFlag0 stay set, so a cleared object
      // still passes Validate with zeros.
      this._Width = default(int);
      this._Height = default(int);
      this._Bpp = default(int);
      this._ImageId = default(Nullable<long>);
    }
  }
}
