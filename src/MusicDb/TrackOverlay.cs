/*
 * Holds a set of per-track changes as a message. It has one required Sooid, TrackId, guarded by a
 * bit in _setFlag0, and many optional values whose null state means absent. It also carries credit
 * lists to add and to remove, three nested date messages and a list of string tags. A reader calls
 * SetField for scalar values and list elements and MakeObjectField for nested messages, then calls
 * Validate. Serialize writes back only the values that are present, Clone deep-copies the lists
 * and nested messages, and names it does not recognize go into a DynamicMessage created on first
 * need.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// file or metadata and PreferLocalX prefers the file's own value; null means no instruction.
  /// </summary>
  public class TrackOverlay : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Null until SetField or MakeObjectField meets a name not listed here; HasUnknownFields, Clone
    /// and Serialize all test it for null before use.
    /// </summary>
    DynamicMessage _dynamicmessage;
    System.Sooid _TrackId;
    /// <summary>
    /// Optional values use Nullable so that null, rather than a default such as 0 or false, marks
    /// them absent; Serialize skips every one that has no value.
    /// </summary>
    Nullable<long> _Timestamp;
    Nullable<System.Guid> _ClumpIdOverride;
    Nullable<bool> _ClearBaseMetadataTrackId;
    Nullable<System.Sooid> _MetadataTrackId;
    Nullable<System.Sooid> _SourceMetadataAlbumId;
    Nullable<bool> _ClearBasePerformanceId;
    Nullable<System.Sooid> _PerformanceId;
    /// <summary>
    /// Reference-typed optional fields, the strings and the nested date messages, use null for
    /// absent in the same way.
    /// </summary>
    string _Title;
    Nullable<bool> _PreferLocalTitle;
    Nullable<bool> _PreferLocalTrackNumber;
    Nullable<int> _TrackNumber;
    Nullable<bool> _PreferLocalMediaNumber;
    Nullable<int> _MediaNumber;
    Nullable<bool> _ClearBaseIsPick;
    Nullable<bool> _IsPick;
    Nullable<bool> _ClearBaseContainsExplicitContent;
    Nullable<bool> _ContainsExplicitContent;
    Nullable<bool> _ClearBaseIsLive;
    Nullable<bool> _IsLive;
    Nullable<bool> _PreferLocalIsLive;
    Nullable<bool> _ClearBaseCredits;
    /// <summary>
    /// The lists start empty and never become null, because the setter throws on null before
    /// assigning; Serialize, Clone, Validate and HasUnknownFields therefore iterate them without
    /// checks.
    /// </summary>
    IList<Eldelin.Msg.Metadata.Credit> _AddCredits = new List<Eldelin.Msg.Metadata.Credit>();
    IList<Eldelin.Msg.Metadata.Credit> _RemoveCredits = new List<Eldelin.Msg.Metadata.Credit>();
    Nullable<bool> _ClearBaseLyrics;
    Nullable<bool> _PreferLocalLyrics;
    Nullable<bool> _ClearBaseLRC;
    Nullable<bool> _PreferLocalLRC;
    Nullable<bool> _ClearBasePerformanceLocation;
    string _PerformanceLocation;
    Nullable<bool> _PreferLocalPerformanceLocation;
    Nullable<bool> _ClearBasePerformanceStartDate;
    /// <summary>
    /// Nested date messages are created by MakeObjectField or assigned whole; Clone, Serialize,
    /// Validate and HasUnknownFields all skip them when null.
    /// </summary>
    DateTime _PerformanceStartDate;
    Nullable<bool> _PreferLocalPerformanceStartDate;
    Nullable<bool> _ClearBasePerformanceEndDate;
    DateTime _PerformanceEndDate;
    Nullable<bool> _PreferLocalPerformanceEndDate;
    Nullable<bool> _IsUserHidden;
    Nullable<System.Sooid> _ZalsabexMemberAlbumId;
    DateTime _ImportDate;
    /// <summary>
    /// Tags holds plain strings, so unlike the credit lists it has no nested validation or
    /// unknown-field check.
    /// </summary>
    IList<string> _Tags = new List<string>();
    /// <summary>
    /// One bit per required field (TrackId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public TrackOverlay()
    {
    }

    class Singleton
    {
      /// <summary>
      /// The empty static constructor delays building Instance until Singleton is first used, and
      /// only Empty uses it.
      /// </summary>
      static Singleton() { }
      internal static readonly TrackOverlay Instance = new TrackOverlay();
    }

    /// <summary>
    /// Every read returns the one shared instance; its TrackId flag is clear, so Validate on it
    /// throws.
    /// </summary>
    public static TrackOverlay Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// Also true when a nested date or credit reports unknown fields, so unknown data at any depth
    /// below this message is detected.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._PerformanceStartDate != null) && this._PerformanceStartDate.HasUnknownFields ||
          (this._PerformanceEndDate != null) && this._PerformanceEndDate.HasUnknownFields ||
          (this._ImportDate != null) && this._ImportDate.HasUnknownFields ||
          this._AddCredits.Any(x => x.HasUnknownFields) ||
          this._RemoveCredits.Any(x => x.HasUnknownFields) ||
      false;

    public System.Sooid TrackId
    {
      get
      {
        return this._TrackId;
      }
      set
      {
        // Only TrackId is flagged, because it is the one field Validate requires and its field
        // type is not nullable, so absence cannot be shown any other way.
        this._setFlag0 |= 0x01;
        this._TrackId = value;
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
        // Unlike TrackId, this setter sets no flag; presence is read from HasValue instead.
        this._Timestamp = value;
      }
    }

    public Nullable<System.Guid> ClumpIdOverride
    {
      get
      {
        return this._ClumpIdOverride;
      }
      set
      {
        this._ClumpIdOverride = value;
      }
    }

    public Nullable<bool> ClearBaseMetadataTrackId
    {
      get
      {
        return this._ClearBaseMetadataTrackId;
      }
      set
      {
        this._ClearBaseMetadataTrackId = value;
      }
    }

    public Nullable<System.Sooid> MetadataTrackId
    {
      get
      {
        return this._MetadataTrackId;
      }
      set
      {
        this._MetadataTrackId = value;
      }
    }

    public Nullable<System.Sooid> SourceMetadataAlbumId
    {
      get
      {
        return this._SourceMetadataAlbumId;
      }
      set
      {
        this._SourceMetadataAlbumId = value;
      }
    }

    public Nullable<bool> ClearBasePerformanceId
    {
      get
      {
        return this._ClearBasePerformanceId;
      }
      set
      {
        this._ClearBasePerformanceId = value;
      }
    }

    public Nullable<System.Sooid> PerformanceId
    {
      get
      {
        return this._PerformanceId;
      }
      set
      {
        this._PerformanceId = value;
      }
    }

    public string Title
    {
      get
      {
        return this._Title;
      }
      set
      {
        // Serialize treats a null title as absent, so assigning null removes the title from the
        // output.
        this._Title = value;
      }
    }

    public Nullable<bool> PreferLocalTitle
    {
      get
      {
        return this._PreferLocalTitle;
      }
      set
      {
        this._PreferLocalTitle = value;
      }
    }

    public Nullable<bool> PreferLocalTrackNumber
    {
      get
      {
        return this._PreferLocalTrackNumber;
      }
      set
      {
        this._PreferLocalTrackNumber = value;
      }
    }

    public Nullable<int> TrackNumber
    {
      get
      {
        return this._TrackNumber;
      }
      set
      {
        this._TrackNumber = value;
      }
    }

    public Nullable<bool> PreferLocalMediaNumber
    {
      get
      {
        return this._PreferLocalMediaNumber;
      }
      set
      {
        this._PreferLocalMediaNumber = value;
      }
    }

    public Nullable<int> MediaNumber
    {
      get
      {
        return this._MediaNumber;
      }
      set
      {
        this._MediaNumber = value;
      }
    }

    public Nullable<bool> ClearBaseIsPick
    {
      get
      {
        return this._ClearBaseIsPick;
      }
      set
      {
        this._ClearBaseIsPick = value;
      }
    }

    public Nullable<bool> IsPick
    {
      get
      {
        return this._IsPick;
      }
      set
      {
        this._IsPick = value;
      }
    }

    public Nullable<bool> ClearBaseContainsExplicitContent
    {
      get
      {
        return this._ClearBaseContainsExplicitContent;
      }
      set
      {
        this._ClearBaseContainsExplicitContent = value;
      }
    }

    public Nullable<bool> ContainsExplicitContent
    {
      get
      {
        return this._ContainsExplicitContent;
      }
      set
      {
        this._ContainsExplicitContent = value;
      }
    }

    public Nullable<bool> ClearBaseIsLive
    {
      get
      {
        return this._ClearBaseIsLive;
      }
      set
      {
        this._ClearBaseIsLive = value;
      }
    }

    public Nullable<bool> IsLive
    {
      get
      {
        return this._IsLive;
      }
      set
      {
        this._IsLive = value;
      }
    }

    public Nullable<bool> PreferLocalIsLive
    {
      get
      {
        return this._PreferLocalIsLive;
      }
      set
      {
        this._PreferLocalIsLive = value;
      }
    }

    public Nullable<bool> ClearBaseCredits
    {
      get
      {
        return this._ClearBaseCredits;
      }
      set
      {
        this._ClearBaseCredits = value;
      }
    }

    public IList<Eldelin.Msg.Metadata.Credit> AddCredits
    {
      get
      {
        // Returns the live list, so callers may add or remove credits directly and Serialize sees
        // the change.
        return this._AddCredits;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddCredits = new List<Eldelin.Msg.Metadata.Credit>(value);
      }
    }

    public IList<Eldelin.Msg.Metadata.Credit> RemoveCredits
    {
      get
      {
        return this._RemoveCredits;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveCredits = new List<Eldelin.Msg.Metadata.Credit>(value);
      }
    }

    public Nullable<bool> ClearBaseLyrics
    {
      get
      {
        return this._ClearBaseLyrics;
      }
      set
      {
        this._ClearBaseLyrics = value;
      }
    }

    public Nullable<bool> PreferLocalLyrics
    {
      get
      {
        return this._PreferLocalLyrics;
      }
      set
      {
        this._PreferLocalLyrics = value;
      }
    }

    public Nullable<bool> ClearBaseLRC
    {
      get
      {
        return this._ClearBaseLRC;
      }
      set
      {
        this._ClearBaseLRC = value;
      }
    }

    public Nullable<bool> PreferLocalLRC
    {
      get
      {
        return this._PreferLocalLRC;
      }
      set
      {
        this._PreferLocalLRC = value;
      }
    }

    public Nullable<bool> ClearBasePerformanceLocation
    {
      get
      {
        return this._ClearBasePerformanceLocation;
      }
      set
      {
        this._ClearBasePerformanceLocation = value;
      }
    }

    public string PerformanceLocation
    {
      get
      {
        return this._PerformanceLocation;
      }
      set
      {
        this._PerformanceLocation = value;
      }
    }

    public Nullable<bool> PreferLocalPerformanceLocation
    {
      get
      {
        return this._PreferLocalPerformanceLocation;
      }
      set
      {
        this._PreferLocalPerformanceLocation = value;
      }
    }

    public Nullable<bool> ClearBasePerformanceStartDate
    {
      get
      {
        return this._ClearBasePerformanceStartDate;
      }
      set
      {
        this._ClearBasePerformanceStartDate = value;
      }
    }

    public DateTime PerformanceStartDate
    {
      get
      {
        // Returns the stored object itself, so changes made through it alter this overlay; only
        // Clone gives an independent copy.
        return this._PerformanceStartDate;
      }
      set
      {
        // Accepts null, which clears the date and makes Serialize and Validate skip it.
        this._PerformanceStartDate = value;
      }
    }

    public Nullable<bool> PreferLocalPerformanceStartDate
    {
      get
      {
        return this._PreferLocalPerformanceStartDate;
      }
      set
      {
        this._PreferLocalPerformanceStartDate = value;
      }
    }

    public Nullable<bool> ClearBasePerformanceEndDate
    {
      get
      {
        return this._ClearBasePerformanceEndDate;
      }
      set
      {
        this._ClearBasePerformanceEndDate = value;
      }
    }

    public DateTime PerformanceEndDate
    {
      get
      {
        return this._PerformanceEndDate;
      }
      set
      {
        this._PerformanceEndDate = value;
      }
    }

    public Nullable<bool> PreferLocalPerformanceEndDate
    {
      get
      {
        return this._PreferLocalPerformanceEndDate;
      }
      set
      {
        this._PreferLocalPerformanceEndDate = value;
      }
    }

    public Nullable<bool> IsUserHidden
    {
      get
      {
        return this._IsUserHidden;
      }
      set
      {
        this._IsUserHidden = value;
      }
    }

    public Nullable<System.Sooid> ZalsabexMemberAlbumId
    {
      get
      {
        return this._ZalsabexMemberAlbumId;
      }
      set
      {
        this._ZalsabexMemberAlbumId = value;
      }
    }

    public DateTime ImportDate
    {
      get
      {
        return this._ImportDate;
      }
      set
      {
        this._ImportDate = value;
      }
    }

    public IList<string> Tags
    {
      get
      {
        return this._Tags;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._Tags = new List<string>(value);
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // The first character picks the case and the exact name then chooses the property; a null
      // name throws NullReferenceException and an empty one IndexOutOfRangeException before any
      // matching.
      switch (name[0])
      {
      case 'T':
        if (name == "TrackId")
        {
          this.TrackId = (System.Sooid)value;
          return;
        }
        else if (name == "Timestamp")
        {
          // The boxed value must be a long, since unboxing does not widen, so a boxed int throws
          // InvalidCastException; the result then converts implicitly to Nullable<long>.
          this.Timestamp = (long)value;
          return;
        }
        else if (name == "Title")
        {
          this.Title = (string)value;
          return;
        }
        else if (name == "TrackNumber")
        {
          // A boxed int unboxes and converts implicitly to Nullable<int>; a null value throws
          // NullReferenceException here, so absence is expressed by not calling SetField for this
          // name.
          this.TrackNumber = (int)value;
          return;
        }
        else if (name == "Tags")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._Tags.Add((string)value);
          return;
        }
        break;
      case 'C':
        if (name == "ClumpIdOverride")
        {
          this.ClumpIdOverride = (System.Guid)value;
          return;
        }
        else if (name == "ClearBaseMetadataTrackId")
        {
          this.ClearBaseMetadataTrackId = (bool)value;
          return;
        }
        else if (name == "ClearBasePerformanceId")
        {
          this.ClearBasePerformanceId = (bool)value;
          return;
        }
        else if (name == "ClearBaseIsPick")
        {
          this.ClearBaseIsPick = (bool)value;
          return;
        }
        else if (name == "ClearBaseContainsExplicitContent")
        {
          this.ClearBaseContainsExplicitContent = (bool)value;
          return;
        }
        else if (name == "ContainsExplicitContent")
        {
          // ContainsExplicitContent also starts with C, so it is matched in this case alongside
          // the ClearBase names.
          this.ContainsExplicitContent = (bool)value;
          return;
        }
        else if (name == "ClearBaseIsLive")
        {
          this.ClearBaseIsLive = (bool)value;
          return;
        }
        else if (name == "ClearBaseCredits")
        {
          this.ClearBaseCredits = (bool)value;
          return;
        }
        else if (name == "ClearBaseLyrics")
        {
          this.ClearBaseLyrics = (bool)value;
          return;
        }
        else if (name == "ClearBaseLRC")
        {
          this.ClearBaseLRC = (bool)value;
          return;
        }
        else if (name == "ClearBasePerformanceLocation")
        {
          this.ClearBasePerformanceLocation = (bool)value;
          return;
        }
        else if (name == "ClearBasePerformanceStartDate")
        {
          this.ClearBasePerformanceStartDate = (bool)value;
          return;
        }
        else if (name == "ClearBasePerformanceEndDate")
        {
          this.ClearBasePerformanceEndDate = (bool)value;
          return;
        }
        break;
      case 'M':
        if (name == "MetadataTrackId")
        {
          this.MetadataTrackId = (System.Sooid)value;
          return;
        }
        else if (name == "MediaNumber")
        {
          this.MediaNumber = (int)value;
          return;
        }
        break;
      case 'S':
        if (name == "SourceMetadataAlbumId")
        {
          this.SourceMetadataAlbumId = (System.Sooid)value;
          return;
        }
        break;
      case 'P':
        if (name == "PerformanceId")
        {
          this.PerformanceId = (System.Sooid)value;
          return;
        }
        else if (name == "PreferLocalTitle")
        {
          this.PreferLocalTitle = (bool)value;
          return;
        }
        else if (name == "PreferLocalTrackNumber")
        {
          this.PreferLocalTrackNumber = (bool)value;
          return;
        }
        else if (name == "PreferLocalMediaNumber")
        {
          this.PreferLocalMediaNumber = (bool)value;
          return;
        }
        else if (name == "PreferLocalIsLive")
        {
          this.PreferLocalIsLive = (bool)value;
          return;
        }
        else if (name == "PreferLocalLyrics")
        {
          this.PreferLocalLyrics = (bool)value;
          return;
        }
        else if (name == "PreferLocalLRC")
        {
          this.PreferLocalLRC = (bool)value;
          return;
        }
        else if (name == "PerformanceLocation")
        {
          // PerformanceLocation and the two date names share case 'P' with the PreferLocal names;
          // a null string is stored and then treated as absent.
          this.PerformanceLocation = (string)value;
          return;
        }
        else if (name == "PreferLocalPerformanceLocation")
        {
          this.PreferLocalPerformanceLocation = (bool)value;
          return;
        }
        else if (name == "PerformanceStartDate")
        {
          // The cast also succeeds for null, so a date can be cleared through SetField; a value of
          // any other type throws InvalidCastException.
          this.PerformanceStartDate = (DateTime)value;
          return;
        }
        else if (name == "PreferLocalPerformanceStartDate")
        {
          this.PreferLocalPerformanceStartDate = (bool)value;
          return;
        }
        else if (name == "PerformanceEndDate")
        {
          this.PerformanceEndDate = (DateTime)value;
          return;
        }
        else if (name == "PreferLocalPerformanceEndDate")
        {
          this.PreferLocalPerformanceEndDate = (bool)value;
          return;
        }
        break;
      case 'I':
        if (name == "IsPick")
        {
          this.IsPick = (bool)value;
          return;
        }
        else if (name == "IsLive")
        {
          this.IsLive = (bool)value;
          return;
        }
        else if (name == "IsUserHidden")
        {
          this.IsUserHidden = (bool)value;
          return;
        }
        else if (name == "ImportDate")
        {
          // ImportDate shares case 'I' with the boolean flags but takes a date object, which may
          // also be null.
          this.ImportDate = (DateTime)value;
          return;
        }
        break;
      case 'A':
        if (name == "AddCredits")
        {
          // Each call appends one credit, so a list of N credits arrives as N calls; the credit is
          // stored as given, not copied.
          this._AddCredits.Add((Eldelin.Msg.Metadata.Credit)value);
          return;
        }
        break;
      case 'R':
        if (name == "RemoveCredits")
        {
          // Appends one element per call in the same way as AddCredits, into the separate removal
          // list.
          this._RemoveCredits.Add((Eldelin.Msg.Metadata.Credit)value);
          return;
        }
        break;
      case 'Z':
        if (name == "ZalsabexMemberAlbumId")
        {
          this.ZalsabexMemberAlbumId = (System.Sooid)value;
          return;
        }
        break;
      }
      // Reached for any name not matched above, including names whose first letter matched a case
      // but whose full text did not, such as "Track" in case 'T'.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      // The value is passed on without a cast, so unknown fields keep whatever type the reader
      // supplied.
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new TrackOverlay();
      // Only TrackId is gated on its flag, so the clone's _setFlag0 matches this one; optional
      // fields are copied as they stand, null included.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.TrackId = this.TrackId;
      // Nullable values copy by value and strings are immutable, so plain assignment through the
      // setters already gives an independent copy.
      tgt.Timestamp = this.Timestamp;
      tgt.ClumpIdOverride = this.ClumpIdOverride;
      tgt.ClearBaseMetadataTrackId = this.ClearBaseMetadataTrackId;
      tgt.MetadataTrackId = this.MetadataTrackId;
      tgt.SourceMetadataAlbumId = this.SourceMetadataAlbumId;
      tgt.ClearBasePerformanceId = this.ClearBasePerformanceId;
      tgt.PerformanceId = this.PerformanceId;
      tgt.Title = this.Title;
      tgt.PreferLocalTitle = this.PreferLocalTitle;
      tgt.PreferLocalTrackNumber = this.PreferLocalTrackNumber;
      tgt.TrackNumber = this.TrackNumber;
      tgt.PreferLocalMediaNumber = this.PreferLocalMediaNumber;
      tgt.MediaNumber = this.MediaNumber;
      tgt.ClearBaseIsPick = this.ClearBaseIsPick;
      tgt.IsPick = this.IsPick;
      tgt.ClearBaseContainsExplicitContent = this.ClearBaseContainsExplicitContent;
      tgt.ContainsExplicitContent = this.ContainsExplicitContent;
      tgt.ClearBaseIsLive = this.ClearBaseIsLive;
      tgt.IsLive = this.IsLive;
      tgt.PreferLocalIsLive = this.PreferLocalIsLive;
      tgt.ClearBaseCredits = this.ClearBaseCredits;
      // Each credit is cloned rather than shared, so later edits to one overlay's credits do not
      // reach the other; tgt.AddCredits is the empty list its constructor made.
      foreach (var item in this._AddCredits)
        tgt.AddCredits.Add((Eldelin.Msg.Metadata.Credit)item.Clone());
      foreach (var item in this._RemoveCredits)
        tgt.RemoveCredits.Add((Eldelin.Msg.Metadata.Credit)item.Clone());
      tgt.ClearBaseLyrics = this.ClearBaseLyrics;
      tgt.PreferLocalLyrics = this.PreferLocalLyrics;
      tgt.ClearBaseLRC = this.ClearBaseLRC;
      tgt.PreferLocalLRC = this.PreferLocalLRC;
      tgt.ClearBasePerformanceLocation = this.ClearBasePerformanceLocation;
      tgt.PerformanceLocation = this.PerformanceLocation;
      tgt.PreferLocalPerformanceLocation = this.PreferLocalPerformanceLocation;
      tgt.ClearBasePerformanceStartDate = this.ClearBasePerformanceStartDate;
      // The null check avoids calling Clone on an absent date; in that case the clone's field
      // simply stays null.
      if (this._PerformanceStartDate != null)
        tgt.PerformanceStartDate = (DateTime)this.PerformanceStartDate.Clone();
      tgt.PreferLocalPerformanceStartDate = this.PreferLocalPerformanceStartDate;
      tgt.ClearBasePerformanceEndDate = this.ClearBasePerformanceEndDate;
      if (this._PerformanceEndDate != null)
        tgt.PerformanceEndDate = (DateTime)this.PerformanceEndDate.Clone();
      tgt.PreferLocalPerformanceEndDate = this.PreferLocalPerformanceEndDate;
      tgt.IsUserHidden = this.IsUserHidden;
      tgt.ZalsabexMemberAlbumId = this.ZalsabexMemberAlbumId;
      if (this._ImportDate != null)
        tgt.ImportDate = (DateTime)this.ImportDate.Clone();
      // Copying the string references is enough to give the clone its own independent list,
      // because strings are immutable.
      foreach (var item in this._Tags)
        tgt.Tags.Add(item);
      // Unknown fields are cloned too, so a copy keeps data that this class does not model.
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // TrackId is written even when it was never set; only Validate rejects that case.
      writer.WriteField("TrackId", this._TrackId);
      // Each optional value is written only when present, so a null leaves nothing in the output
      // and reads back as null.
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._ClumpIdOverride.HasValue)
        writer.WriteField("ClumpIdOverride", this._ClumpIdOverride.Value);
      if (this._ClearBaseMetadataTrackId.HasValue)
        writer.WriteField("ClearBaseMetadataTrackId", this._ClearBaseMetadataTrackId.Value);
      if (this._MetadataTrackId.HasValue)
        writer.WriteField("MetadataTrackId", this._MetadataTrackId.Value);
      if (this._SourceMetadataAlbumId.HasValue)
        writer.WriteField("SourceMetadataAlbumId", this._SourceMetadataAlbumId.Value);
      if (this._ClearBasePerformanceId.HasValue)
        writer.WriteField("ClearBasePerformanceId", this._ClearBasePerformanceId.Value);
      if (this._PerformanceId.HasValue)
        writer.WriteField("PerformanceId", this._PerformanceId.Value);
      if (this._Title != null)
        writer.WriteField("Title", this._Title);
      if (this._PreferLocalTitle.HasValue)
        writer.WriteField("PreferLocalTitle", this._PreferLocalTitle.Value);
      if (this._PreferLocalTrackNumber.HasValue)
        writer.WriteField("PreferLocalTrackNumber", this._PreferLocalTrackNumber.Value);
      if (this._TrackNumber.HasValue)
        writer.WriteField("TrackNumber", this._TrackNumber.Value);
      if (this._PreferLocalMediaNumber.HasValue)
        writer.WriteField("PreferLocalMediaNumber", this._PreferLocalMediaNumber.Value);
      if (this._MediaNumber.HasValue)
        writer.WriteField("MediaNumber", this._MediaNumber.Value);
      if (this._ClearBaseIsPick.HasValue)
        writer.WriteField("ClearBaseIsPick", this._ClearBaseIsPick.Value);
      if (this._IsPick.HasValue)
        writer.WriteField("IsPick", this._IsPick.Value);
      if (this._ClearBaseContainsExplicitContent.HasValue)
        writer.WriteField("ClearBaseContainsExplicitContent", this._ClearBaseContainsExplicitContent.Value);
      if (this._ContainsExplicitContent.HasValue)
        writer.WriteField("ContainsExplicitContent", this._ContainsExplicitContent.Value);
      if (this._ClearBaseIsLive.HasValue)
        writer.WriteField("ClearBaseIsLive", this._ClearBaseIsLive.Value);
      if (this._IsLive.HasValue)
        writer.WriteField("IsLive", this._IsLive.Value);
      if (this._PreferLocalIsLive.HasValue)
        writer.WriteField("PreferLocalIsLive", this._PreferLocalIsLive.Value);
      if (this._ClearBaseCredits.HasValue)
        writer.WriteField("ClearBaseCredits", this._ClearBaseCredits.Value);
      // List fields are always bracketed by BeginArray and EndArray, so an empty list still
      // produces an empty array; each element is written under the array's own name.
      writer.BeginArray("AddCredits");
      foreach (var item in this._AddCredits)
        writer.WriteObject("AddCredits", item);
      writer.EndArray("AddCredits");
      writer.BeginArray("RemoveCredits");
      foreach (var item in this._RemoveCredits)
        writer.WriteObject("RemoveCredits", item);
      writer.EndArray("RemoveCredits");
      if (this._ClearBaseLyrics.HasValue)
        writer.WriteField("ClearBaseLyrics", this._ClearBaseLyrics.Value);
      if (this._PreferLocalLyrics.HasValue)
        writer.WriteField("PreferLocalLyrics", this._PreferLocalLyrics.Value);
      if (this._ClearBaseLRC.HasValue)
        writer.WriteField("ClearBaseLRC", this._ClearBaseLRC.Value);
      if (this._PreferLocalLRC.HasValue)
        writer.WriteField("PreferLocalLRC", this._PreferLocalLRC.Value);
      if (this._ClearBasePerformanceLocation.HasValue)
        writer.WriteField("ClearBasePerformanceLocation", this._ClearBasePerformanceLocation.Value);
      if (this._PerformanceLocation != null)
        writer.WriteField("PerformanceLocation", this._PerformanceLocation);
      if (this._PreferLocalPerformanceLocation.HasValue)
        writer.WriteField("PreferLocalPerformanceLocation", this._PreferLocalPerformanceLocation.Value);
      if (this._ClearBasePerformanceStartDate.HasValue)
        writer.WriteField("ClearBasePerformanceStartDate", this._ClearBasePerformanceStartDate.Value);
      // Nested dates are written as objects through WriteObject, which matches MakeObjectField on
      // the reading side.
      if (this._PerformanceStartDate != null)
        writer.WriteObject("PerformanceStartDate", this._PerformanceStartDate);
      if (this._PreferLocalPerformanceStartDate.HasValue)
        writer.WriteField("PreferLocalPerformanceStartDate", this._PreferLocalPerformanceStartDate.Value);
      if (this._ClearBasePerformanceEndDate.HasValue)
        writer.WriteField("ClearBasePerformanceEndDate", this._ClearBasePerformanceEndDate.Value);
      if (this._PerformanceEndDate != null)
        writer.WriteObject("PerformanceEndDate", this._PerformanceEndDate);
      if (this._PreferLocalPerformanceEndDate.HasValue)
        writer.WriteField("PreferLocalPerformanceEndDate", this._PreferLocalPerformanceEndDate.Value);
      if (this._IsUserHidden.HasValue)
        writer.WriteField("IsUserHidden", this._IsUserHidden.Value);
      if (this._ZalsabexMemberAlbumId.HasValue)
        writer.WriteField("ZalsabexMemberAlbumId", this._ZalsabexMemberAlbumId.Value);
      if (this._ImportDate != null)
        writer.WriteObject("ImportDate", this._ImportDate);
      // Tags are written with WriteField, one string each, whereas credits go through WriteObject
      // because each credit is a nested message.
      writer.BeginArray("Tags");
      foreach (var item in this._Tags)
        writer.WriteField("Tags", item);
      writer.EndArray("Tags");
      // Unknown fields are written last, after every modelled field.
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // Credit names append a fresh Credit and return it for the reader to fill, so each call adds
      // one list element; three calls for "AddCredits" leave three credits.
      if (name == "AddCredits")
      {
        var tmp = new Eldelin.Msg.Metadata.Credit();
        this._AddCredits.Add(tmp);
        return tmp;
      }
      if (name == "RemoveCredits")
      {
        var tmp = new Eldelin.Msg.Metadata.Credit();
        this._RemoveCredits.Add(tmp);
        return tmp;
      }
      if (name == "PerformanceStartDate")
      {
        // Date names replace any existing object with a new empty one, so a second call for the
        // same name discards the first date.
        this._PerformanceStartDate = new DateTime();
        return this._PerformanceStartDate;
      }
      if (name == "PerformanceEndDate")
      {
        this._PerformanceEndDate = new DateTime();
        return this._PerformanceEndDate;
      }
      if (name == "ImportDate")
      {
        this._ImportDate = new DateTime();
        return this._ImportDate;
      }
      // Any other name becomes a nested object in the dynamic message, which is created on first
      // need.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // TrackId is the only required field; every other field may be absent.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/TrackId is missing", prefix));
      // Nested messages are validated with the path extended, so prefix "Root" becomes
      // "Root/AddCredits"; the elements are not indexed, so all credits share that path.
      foreach (var item in this._AddCredits)
        item.Validate(prefix + "/AddCredits");
      foreach (var item in this._RemoveCredits)
        item.Validate(prefix + "/RemoveCredits");
      // Absent dates are skipped, because they are optional.
      if (this._PerformanceStartDate != null)
        this._PerformanceStartDate.Validate(prefix + "/PerformanceStartDate");
      if (this._PerformanceEndDate != null)
        this._PerformanceEndDate.Validate(prefix + "/PerformanceEndDate");
      if (this._ImportDate != null)
        this._ImportDate.Validate(prefix + "/ImportDate");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      this._TrackId = default(System.Sooid);
      // Optional values return to null, meaning absent, rather than to 0 or false.
      this._Timestamp = default(Nullable<long>);
      this._ClumpIdOverride = default(Nullable<System.Guid>);
      this._ClearBaseMetadataTrackId = default(Nullable<bool>);
      this._MetadataTrackId = default(Nullable<System.Sooid>);
      this._SourceMetadataAlbumId = default(Nullable<System.Sooid>);
      this._ClearBasePerformanceId = default(Nullable<bool>);
      this._PerformanceId = default(Nullable<System.Sooid>);
      this._Title = null;
      this._PreferLocalTitle = default(Nullable<bool>);
      this._PreferLocalTrackNumber = default(Nullable<bool>);
      this._TrackNumber = default(Nullable<int>);
      this._PreferLocalMediaNumber = default(Nullable<bool>);
      this._MediaNumber = default(Nullable<int>);
      this._ClearBaseIsPick = default(Nullable<bool>);
      this._IsPick = default(Nullable<bool>);
      this._ClearBaseContainsExplicitContent = default(Nullable<bool>);
      this._ContainsExplicitContent = default(Nullable<bool>);
      this._ClearBaseIsLive = default(Nullable<bool>);
      this._IsLive = default(Nullable<bool>);
      this._PreferLocalIsLive = default(Nullable<bool>);
      this._ClearBaseCredits = default(Nullable<bool>);
      // The lists are emptied in place rather than replaced, so a reference obtained earlier from
      // AddCredits, RemoveCredits or Tags also sees them empty.
      this._AddCredits.Clear();
      this._RemoveCredits.Clear();
      this._ClearBaseLyrics = default(Nullable<bool>);
      this._PreferLocalLyrics = default(Nullable<bool>);
      this._ClearBaseLRC = default(Nullable<bool>);
      this._PreferLocalLRC = default(Nullable<bool>);
      this._ClearBasePerformanceLocation = default(Nullable<bool>);
      this._PerformanceLocation = null;
      this._PreferLocalPerformanceLocation = default(Nullable<bool>);
      this._ClearBasePerformanceStartDate = default(Nullable<bool>);
      // The dates become null, meaning absent, rather than new empty objects, so Serialize and
      // Validate skip them afterwards.
      this._PerformanceStartDate = null;
      this._PreferLocalPerformanceStartDate = default(Nullable<bool>);
      this._ClearBasePerformanceEndDate = default(Nullable<bool>);
      this._PerformanceEndDate = null;
      this._PreferLocalPerformanceEndDate = default(Nullable<bool>);
      this._IsUserHidden = default(Nullable<bool>);
      this._ZalsabexMemberAlbumId = default(Nullable<System.Sooid>);
      this._ImportDate = null;
      this._Tags.Clear();
    }
  }
}
