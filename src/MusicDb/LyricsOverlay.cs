/*
 * Holds the user's lyrics for one lyrics id as a message: a required LyricsId, an optional
 * Timestamp, Text, Author and Publisher, plus any fields the class does not know. A reader sets
 * values by name through SetField, Validate then requires that LyricsId was assigned, and
 * Serialize writes only the fields that hold a value. The _setFlag0 bit, set only by the LyricsId
 * setter, is what Clone and Validate read. Having no nested message fields, MakeObjectField always
 * hands objects to the unknown fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// The user's lyrics for one track's lyrics id.
  /// </summary>
  public class LyricsOverlay : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Unknown fields, created on first use; null means none were seen, and that is all
    /// HasUnknownFields checks.
    /// </summary>
    DynamicMessage _dynamicmessage;
    System.Sooid _LyricsId;
    Nullable<long> _Timestamp;
    string _Text;
    string _Author;
    string _Publisher;
    /// <summary>
    /// One bit per required field (LyricsId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public LyricsOverlay()
    {
    }

    class Singleton
    {
      static Singleton() { }
      /// <summary>
      /// Built on first access through the static constructor; Empty always returns this one shared
      /// instance.
      /// </summary>
      internal static readonly LyricsOverlay Instance = new LyricsOverlay();
    }

    public static LyricsOverlay Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public System.Sooid LyricsId
    {
      get
      {
        return this._LyricsId;
      }
      set
      {
        this._setFlag0 |= 0x01;
        this._LyricsId = value;
      }
    }

    public Nullable<long> Timestamp
    {
      get
      {
        return this._Timestamp;
      }
      set
      {
        this._Timestamp = value;
      }
    }

    public string Text
    {
      get
      {
        return this._Text;
      }
      set
      {
        this._Text = value;
      }
    }

    public string Author
    {
      get
      {
        return this._Author;
      }
      set
      {
        this._Author = value;
      }
    }

    public string Publisher
    {
      get
      {
        return this._Publisher;
      }
      set
      {
        this._Publisher = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Names are grouped by first character. 'T' covers both Timestamp and Text, so each is then
      // compared in full, and an unmatched name falls through to the unknown fields.
      switch (name[0])
      {
      case 'L':
        if (name == "LyricsId")
        {
          this.LyricsId = (System.Sooid)value;
          return;
        }
        break;
      case 'T':
        if (name == "Timestamp")
        {
          // The value must be a boxed long, since this cast unboxes it; a string or any other type
          // throws InvalidCastException.
          this.Timestamp = (long)value;
          return;
        }
        else if (name == "Text")
        {
          this.Text = (string)value;
          return;
        }
        break;
      case 'A':
        if (name == "Author")
        {
          this.Author = (string)value;
          return;
        }
        break;
      case 'P':
        if (name == "Publisher")
        {
          this.Publisher = (string)value;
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
      var tgt = new LyricsOverlay();
      // Copies LyricsId only when its flag is set, so an unset id still fails Validate on the
      // clone.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.LyricsId = this.LyricsId;
      // Strings are immutable, so copying the references gives an independent clone.
      tgt.Timestamp = this.Timestamp;
      tgt.Text = this.Text;
      tgt.Author = this.Author;
      tgt.Publisher = this.Publisher;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // LyricsId is always written, even if never assigned. Text, Author and Publisher are skipped
      // when null, and unknown fields go last.
      writer.WriteField("LyricsId", this._LyricsId);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._Text != null)
        writer.WriteField("Text", this._Text);
      if (this._Author != null)
        writer.WriteField("Author", this._Author);
      if (this._Publisher != null)
        writer.WriteField("Publisher", this._Publisher);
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
      // For example, prefix "/Overlays" throws "Non-nullable field /Overlays/LyricsId is missing".
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/LyricsId is missing", prefix));
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._LyricsId = default(System.Sooid);
      this._Timestamp = default(Nullable<long>);
      this._Text = null;
      this._Author = null;
      this._Publisher = null;
    }
  }
}
