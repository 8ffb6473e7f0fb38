/*
 * Holds the tag-derived metadata of one local track as a message that a reader fills by name and a
 * writer emits. Scalar and string values arrive through SetField. The nested Credit, DateTime and
 * ReplayGainData messages are created empty by MakeObjectField and handed back for the reader to
 * fill. No field here is required, so Validate only descends into whichever nested messages are
 * present. Names not handled go to a lazily created DynamicMessage, which Serialize writes last.
 * HasUnknownFields reports that store together with the unknown fields of every nested message.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Messaging;
using Eldelin.Msg.Common;
using System;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public class LocalTrackMetadata : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Created only when SetField or MakeObjectField meets a name not handled below; once it
    /// exists, HasUnknownFields returns true without looking at the nested messages.
    /// </summary>
    DynamicMessage _dynamicmessage;
    string _Title;
    Nullable<Boolean> _IsTitleReal;
    Nullable<Int32> _MediaNumber;
    Nullable<Int32> _TrackNumber;
    /// <summary>
    /// Each entry is a nested message. Entries are appended one per element, either ready-made
    /// through SetField or empty through MakeObjectField.
    /// </summary>
    List<Eldelin.Msg.Metadata.Credit> _Credits = new List<Eldelin.Msg.Metadata.Credit>();
    Nullable<Int32> _MQASampleRate;
    string _WorkTag;
    string _PartTag;
    string _SectionTag;
    string _WorkIdTag;
    /// <summary>
    /// DateTime here is the message type from Eldelin.Msg.Common brought in by the using alias, not
    /// System.DateTime. These fields are therefore references that stay null until assigned or
    /// created by MakeObjectField.
    /// </summary>
    DateTime _ImportDateTag;
    ReplayGainData _ReplayGainData;
    DateTime _PerformanceStartDate;
    DateTime _PerformanceEndDate;
    string _PerformanceLocation;
    Nullable<Boolean> _IsLive;
    string _Lyrics;
    string _LRC;
    /// <summary>
    /// Filled one string per SetField call named UserTags, in arrival order.
    /// </summary>
    List<string> _UserTags = new List<string>();
    string _AlbumTitleTag;
    DateTime _ReleaseDateTag;
    string _DiscSubtitleTag;

    public LocalTrackMetadata()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly LocalTrackMetadata Instance = new LocalTrackMetadata();
    }

    public static LocalTrackMetadata Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// Evaluates left to right and stops at the first source that reports unknown fields: this
    /// object's own store, then any credit, then each non-null nested message in turn. An empty
    /// credit list and null nested fields contribute false.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      Enumerable.Any(this._Credits, e => e.HasUnknownFields) ||
          (this._ImportDateTag != null) && this._ImportDateTag.HasUnknownFields ||
          (this._ReplayGainData != null) && this._ReplayGainData.HasUnknownFields ||
          (this._PerformanceStartDate != null) && this._PerformanceStartDate.HasUnknownFields ||
          (this._PerformanceEndDate != null) && this._PerformanceEndDate.HasUnknownFields ||
          (this._ReleaseDateTag != null) && this._ReleaseDateTag.HasUnknownFields ||
      false;

    public string Title
    {
      get
      {
        return this._Title;
      }
      set
      {
        this._Title = value;
      }
    }

    public Nullable<Boolean> IsTitleReal
    {
      get
      {
        return this._IsTitleReal;
      }
      set
      {
        this._IsTitleReal = value;
      }
    }

    public Nullable<Int32> MediaNumber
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

    public Nullable<Int32> TrackNumber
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

    public IList<Eldelin.Msg.Metadata.Credit> Credits
    {
      get
      {
        return this._Credits;
      }
      set
      {
        // The setter copies the sequence into a new list, so the caller's collection can change
        // afterwards without affecting this one. The getter returns the live list, which SetField
        // and MakeObjectField also append to.
        this._Credits = new List<Eldelin.Msg.Metadata.Credit>(value);
      }
    }

    public Nullable<Int32> MQASampleRate
    {
      get
      {
        return this._MQASampleRate;
      }
      set
      {
        this._MQASampleRate = value;
      }
    }

    public string WorkTag
    {
      get
      {
        return this._WorkTag;
      }
      set
      {
        this._WorkTag = value;
      }
    }

    public string PartTag
    {
      get
      {
        return this._PartTag;
      }
      set
      {
        this._PartTag = value;
      }
    }

    public string SectionTag
    {
      get
      {
        return this._SectionTag;
      }
      set
      {
        this._SectionTag = value;
      }
    }

    public string WorkIdTag
    {
      get
      {
        return this._WorkIdTag;
      }
      set
      {
        this._WorkIdTag = value;
      }
    }

    public DateTime ImportDateTag
    {
      get
      {
        return this._ImportDateTag;
      }
      set
      {
        this._ImportDateTag = value;
      }
    }

    public ReplayGainData ReplayGainData
    {
      get
      {
        return this._ReplayGainData;
      }
      set
      {
        this._ReplayGainData = value;
      }
    }

    public DateTime PerformanceStartDate
    {
      get
      {
        return this._PerformanceStartDate;
      }
      set
      {
        this._PerformanceStartDate = value;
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

    public Nullable<Boolean> IsLive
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

    public string Lyrics
    {
      get
      {
        return this._Lyrics;
      }
      set
      {
        this._Lyrics = value;
      }
    }

    public string LRC
    {
      get
      {
        return this._LRC;
      }
      set
      {
        this._LRC = value;
      }
    }

    public IList<string> UserTags
    {
      get
      {
        return this._UserTags;
      }
      set
      {
        // Copies the given tags into a new list; the getter returns the live list that SetField
        // appends to.
        this._UserTags = new List<string>(value);
      }
    }

    public string AlbumTitleTag
    {
      get
      {
        return this._AlbumTitleTag;
      }
      set
      {
        this._AlbumTitleTag = value;
      }
    }

    public DateTime ReleaseDateTag
    {
      get
      {
        return this._ReleaseDateTag;
      }
      set
      {
        this._ReleaseDateTag = value;
      }
    }

    public string DiscSubtitleTag
    {
      get
      {
        return this._DiscSubtitleTag;
      }
      set
      {
        this._DiscSubtitleTag = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// Switches on the first character so that only the names sharing it are compared; for example
    /// 'P' selects among four names. An empty name throws IndexOutOfRangeException. Values are
    /// unboxed to the exact field type, so a boxed long passed for TrackNumber throws
    /// InvalidCastException.
    /// </summary>
    public void SetField(string name, object value)
    {
      switch (name[0])
      {
      case 'T':
        if (name == "Title")
        {
          this.Title = (string)value;
          return;
        }
        else if (name == "TrackNumber")
        {
          this.TrackNumber = (Int32)value;
          return;
        }
        break;
      case 'I':
        if (name == "IsTitleReal")
        {
          this.IsTitleReal = (Boolean)value;
          return;
        }
        else if (name == "ImportDateTag")
        {
          this.ImportDateTag = (DateTime)value;
          return;
        }
        else if (name == "IsLive")
        {
          this.IsLive = (Boolean)value;
          return;
        }
        break;
      case 'M':
        if (name == "MediaNumber")
        {
          this.MediaNumber = (Int32)value;
          return;
        }
        else if (name == "MQASampleRate")
        {
          this.MQASampleRate = (Int32)value;
          return;
        }
        break;
      case 'C':
        if (name == "Credits")
        {
          // Appends rather than replaces, because a repeated field arrives once per element; two
          // calls named Credits leave two entries.
          this._Credits.Add((Eldelin.Msg.Metadata.Credit)value);
          return;
        }
        break;
      case 'W':
        if (name == "WorkTag")
        {
          this.WorkTag = (string)value;
          return;
        }
        else if (name == "WorkIdTag")
        {
          this.WorkIdTag = (string)value;
          return;
        }
        break;
      case 'P':
        if (name == "PartTag")
        {
          this.PartTag = (string)value;
          return;
        }
        else if (name == "PerformanceStartDate")
        {
          this.PerformanceStartDate = (DateTime)value;
          return;
        }
        else if (name == "PerformanceEndDate")
        {
          this.PerformanceEndDate = (DateTime)value;
          return;
        }
        else if (name == "PerformanceLocation")
        {
          this.PerformanceLocation = (string)value;
          return;
        }
        break;
      case 'S':
        if (name == "SectionTag")
        {
          this.SectionTag = (string)value;
          return;
        }
        break;
      case 'R':
        if (name == "ReplayGainData")
        {
          this.ReplayGainData = (ReplayGainData)value;
          return;
        }
        else if (name == "ReleaseDateTag")
        {
          this.ReleaseDateTag = (DateTime)value;
          return;
        }
        break;
      case 'L':
        if (name == "Lyrics")
        {
          this.Lyrics = (string)value;
          return;
        }
        else if (name == "LRC")
        {
          this.LRC = (string)value;
          return;
        }
        break;
      case 'U':
        if (name == "UserTags")
        {
          // Appends, since each tag of the repeated UserTags field arrives in its own call.
          this._UserTags.Add((string)value);
          return;
        }
        break;
      case 'A':
        if (name == "AlbumTitleTag")
        {
          this.AlbumTitleTag = (string)value;
          return;
        }
        break;
      case 'D':
        if (name == "DiscSubtitleTag")
        {
          this.DiscSubtitleTag = (string)value;
          return;
        }
        break;
      }
      // Reached by every name not matched above, even when its first letter matches a case, and
      // stored as an unknown field rather than rejected.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      // Strings and nullable values are assigned directly, while every nested message is cloned,
      // so editing the copy's credits, dates or gain data leaves this object unchanged.
      var tgt = new LocalTrackMetadata();
      tgt.Title = this.Title;
      tgt.IsTitleReal = this.IsTitleReal;
      tgt.MediaNumber = this.MediaNumber;
      tgt.TrackNumber = this.TrackNumber;
      // Each credit is cloned into the copy's own list, which starts empty, so the copy keeps the
      // same order and count.
      foreach (var item in this._Credits)
        tgt.Credits.Add((Eldelin.Msg.Metadata.Credit)item.Clone());
      tgt.MQASampleRate = this.MQASampleRate;
      tgt.WorkTag = this.WorkTag;
      tgt.PartTag = this.PartTag;
      tgt.SectionTag = this.SectionTag;
      tgt.WorkIdTag = this.WorkIdTag;
      // The null checks keep absent optional messages absent in the copy instead of calling Clone
      // on null.
      if (this._ImportDateTag != null)
        tgt.ImportDateTag = (DateTime)this.ImportDateTag.Clone();
      if (this._ReplayGainData != null)
        tgt.ReplayGainData = (ReplayGainData)this.ReplayGainData.Clone();
      if (this._PerformanceStartDate != null)
        tgt.PerformanceStartDate = (DateTime)this.PerformanceStartDate.Clone();
      if (this._PerformanceEndDate != null)
        tgt.PerformanceEndDate = (DateTime)this.PerformanceEndDate.Clone();
      tgt.PerformanceLocation = this.PerformanceLocation;
      tgt.IsLive = this.IsLive;
      tgt.Lyrics = this.Lyrics;
      tgt.LRC = this.LRC;
      foreach (var item in this._UserTags)
        tgt.UserTags.Add(item);
      tgt.AlbumTitleTag = this.AlbumTitleTag;
      if (this._ReleaseDateTag != null)
        tgt.ReleaseDateTag = (DateTime)this.ReleaseDateTag.Clone();
      tgt.DiscSubtitleTag = this.DiscSubtitleTag;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    /// <summary>
    /// Optional values are written only when non-null or holding a value, in declaration order,
    /// with unknown fields last so that known fields precede them in the output.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      if (this._Title != null)
        writer.WriteField("Title", this._Title);
      if (this._IsTitleReal.HasValue)
        writer.WriteField("IsTitleReal", this._IsTitleReal.Value);
      if (this._MediaNumber.HasValue)
        writer.WriteField("MediaNumber", this._MediaNumber.Value);
      if (this._TrackNumber.HasValue)
        writer.WriteField("TrackNumber", this._TrackNumber.Value);
      // Both arrays are always bracketed by BeginArray and EndArray, so an empty list still
      // produces the array markers with nothing between them.
      writer.BeginArray("Credits");
      foreach (var item in this._Credits)
        writer.WriteObject("Credits", item);
      writer.EndArray("Credits");
      if (this._MQASampleRate.HasValue)
        writer.WriteField("MQASampleRate", this._MQASampleRate.Value);
      if (this._WorkTag != null)
        writer.WriteField("WorkTag", this._WorkTag);
      if (this._PartTag != null)
        writer.WriteField("PartTag", this._PartTag);
      if (this._SectionTag != null)
        writer.WriteField("SectionTag", this._SectionTag);
      if (this._WorkIdTag != null)
        writer.WriteField("WorkIdTag", this._WorkIdTag);
      if (this._ImportDateTag != null)
        writer.WriteObject("ImportDateTag", this._ImportDateTag);
      if (this._ReplayGainData != null)
        writer.WriteObject("ReplayGainData", this._ReplayGainData);
      if (this._PerformanceStartDate != null)
        writer.WriteObject("PerformanceStartDate", this._PerformanceStartDate);
      if (this._PerformanceEndDate != null)
        writer.WriteObject("PerformanceEndDate", this._PerformanceEndDate);
      if (this._PerformanceLocation != null)
        writer.WriteField("PerformanceLocation", this._PerformanceLocation);
      if (this._IsLive.HasValue)
        writer.WriteField("IsLive", this._IsLive.Value);
      if (this._Lyrics != null)
        writer.WriteField("Lyrics", this._Lyrics);
      if (this._LRC != null)
        writer.WriteField("LRC", this._LRC);
      writer.BeginArray("UserTags");
      foreach (var item in this._UserTags)
        writer.WriteField("UserTags", item);
      writer.EndArray("UserTags");
      if (this._AlbumTitleTag != null)
        writer.WriteField("AlbumTitleTag", this._AlbumTitleTag);
      if (this._ReleaseDateTag != null)
        writer.WriteObject("ReleaseDateTag", this._ReleaseDateTag);
      if (this._DiscSubtitleTag != null)
        writer.WriteField("DiscSubtitleTag", this._DiscSubtitleTag);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Returns an empty nested message that the reader fills in place. Credits grows by one element
    /// per call, while each single-valued field is replaced by a fresh instance, discarding any
    /// earlier one. Unmatched names get a child from the unknown-field store.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      // Each call adds a distinct element, so a reader building two credits calls this twice and
      // fills two separate instances.
      if (name == "Credits")
      {
        var tmp = new Eldelin.Msg.Metadata.Credit();
        this._Credits.Add(tmp);
        return tmp;
      }
      if (name == "ImportDateTag")
      {
        this._ImportDateTag = new DateTime();
        return this._ImportDateTag;
      }
      if (name == "ReplayGainData")
      {
        this._ReplayGainData = new ReplayGainData();
        return this._ReplayGainData;
      }
      if (name == "PerformanceStartDate")
      {
        this._PerformanceStartDate = new DateTime();
        return this._PerformanceStartDate;
      }
      if (name == "PerformanceEndDate")
      {
        this._PerformanceEndDate = new DateTime();
        return this._PerformanceEndDate;
      }
      if (name == "ReleaseDateTag")
      {
        this._ReleaseDateTag = new DateTime();
        return this._ReleaseDateTag;
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Throws only if a nested message's own Validate throws; this object has no required field of
    /// its own.
    /// </summary>
    public void Validate(string prefix)
    {
      // Counts credits to build each element's path. With prefix "/Track", the third credit is
      // validated under "/Track[2]/Credits".
      int index = 0;
      foreach (var item in this._Credits)
      {
        item.Validate(prefix + "[" + index + "]/Credits");
        ++index;
      }
      // Absent optional messages are skipped, so a null date or gain record never causes a
      // failure.
      if (this._ImportDateTag != null)
        this._ImportDateTag.Validate(prefix + "/ImportDateTag");
      if (this._ReplayGainData != null)
        this._ReplayGainData.Validate(prefix + "/ReplayGainData");
      if (this._PerformanceStartDate != null)
        this._PerformanceStartDate.Validate(prefix + "/PerformanceStartDate");
      if (this._PerformanceEndDate != null)
        this._PerformanceEndDate.Validate(prefix + "/PerformanceEndDate");
      if (this._ReleaseDateTag != null)
        this._ReleaseDateTag.Validate(prefix + "/ReleaseDateTag");
    }

    /// <summary>
    /// Both lists are emptied in place, so references obtained earlier from Credits or UserTags
    /// also see them empty. Nested messages are dropped by setting them to null rather than
    /// cleared.
    /// </summary>
    public void Clear() {
      this._Title = null;
      this._IsTitleReal = default(Nullable<Boolean>);
      this._MediaNumber = default(Nullable<Int32>);
      this._TrackNumber = default(Nullable<Int32>);
      this._Credits.Clear();
      this._MQASampleRate = default(Nullable<Int32>);
      this._WorkTag = null;
      this._PartTag = null;
      this._SectionTag = null;
      this._WorkIdTag = null;
      this._ImportDateTag = null;
      this._ReplayGainData = null;
      this._PerformanceStartDate = null;
      this._PerformanceEndDate = null;
      this._PerformanceLocation = null;
      this._IsLive = default(Nullable<Boolean>);
      this._Lyrics = null;
      this._LRC = null;
      this._UserTags.Clear();
      this._AlbumTitleTag = null;
      this._ReleaseDateTag = null;
      this._DiscSubtitleTag = null;
    }
  }
}
