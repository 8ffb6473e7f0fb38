/*
 * Defines message classes for localized text and for album, track and performer metadata. Each can
 * be filled field by field by a reader, written through an IMessageWriter, deep-copied, checked
 * for required fields and reset. A reader calls SetField for scalar values and single list
 * elements, and MakeObjectField for nested messages, which the owner creates, attaches and returns
 * to be filled. A name a class does not handle goes to a lazily created DynamicMessage, which
 * Clone copies and Serialize writes after the known fields. Validate walks the tree and extends a
 * path prefix at each level so a missing required field is reported with its location. AlbumData,
 * TrackData and PerformerData each hold a LiteMetadata as an optional Dependencies child, and
 * LocalizedText also has a fixed-order binary form through BinaryMessageUtils.
 */
using Messaging;
namespace Eldelin.Msg.Metadata {
/// <summary>
/// Text with a language list, a sort key and a native flag. Validate requires Text and IsNative,
/// SortKey may be null and is then left out of writer output, and Languages may be empty.
/// </summary>
public class LocalizedText : Messaging.IBinaryMessage, IMessage, System.ICloneable, Messaging.IReportsUnknownFields
{
    /// <summary>
    /// Holds fields this class does not handle. It stays null until the first unknown name arrives,
    /// so its mere presence is what HasUnknownFields reports.
    /// </summary>
    private Messaging.DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0 (value 1) records that IsNative has gone through its setter, because a bool field
    /// alone cannot tell an assigned false from a value never received. Validate reads this bit.
    /// </summary>
    private uint _setFlag0;
    private System.Collections.Generic.List<string> _Languages = new System.Collections.Generic.List<string>();
    private string _Text;
    private string _SortKey;
    private bool _IsNative;

    public LocalizedText()
    {
    }

    public virtual int TypeId => (int) 40;

    public virtual int SchemaId => (int) 2;

    /// <summary>
    /// Returns the single instance built by Singleton's static constructor. Every caller gets the
    /// same mutable object, so changes made through it are seen by every user of Empty.
    /// </summary>
    public static LocalizedText Empty => LocalizedText.Singleton.Instance;

    public string MessageTypeName => this.GetType().FullName;

    public bool HasUnknownFields
    {
      get
      {
        if (this._dynamicmessage != null)
          return true;
        return false;
      }
    }

    /// <summary>
    /// The getter hands out the live list, so Add through it changes this message, and Clone fills
    /// its copy that way. The setter copies the given sequence into a new list, so later changes to
    /// the caller's collection do not reach this message; the List constructor throws
    /// ArgumentNullException on null.
    /// </summary>
    public System.Collections.Generic.IList<string> Languages
    {
      get => (System.Collections.Generic.IList<string>) this._Languages;
      set => this._Languages = new System.Collections.Generic.List<string>((System.Collections.Generic.IEnumerable<string>) value);
    }

    public string Text
    {
      get => this._Text;
      set => this._Text = value;
    }

    public string SortKey
    {
      get => this._SortKey;
      set => this._SortKey = value;
    }

    public bool IsNative
    {
      get => this._IsNative;
      set
      {
        this._IsNative = value;
        // Setting the flag here means every path that assigns IsNative, including SetField and
        // Deserialize, satisfies the check in Validate, even when the value assigned is false.
        this._setFlag0 |= 1U;
      }
    }

    /// <summary>
    /// Writes the four fields in fixed order: Languages, Text, SortKey as an optional string, then
    /// IsNative. Deserialize must read in exactly this order, and unknown fields held in
    /// _dynamicmessage have no place in this binary form.
    /// </summary>
    public virtual void Serialize(System.IO.Stream s)
    {
      Messaging.BinaryMessageUtils.WriteStringArray(this.Languages, s);
      Messaging.BinaryMessageUtils.WriteString(this.Text, s);
      Messaging.BinaryMessageUtils.WriteOptionalString(this.SortKey, s);
      Messaging.BinaryMessageUtils.WriteBoolean(this.IsNative, s);
    }

    /// <summary>
    /// Reads from r starting at pos, mirroring the order Serialize writes. pos is passed by
    /// reference to each read in turn, so the four reads share one cursor into r. Languages is
    /// assigned through its setter, which replaces the list rather than appending to it.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
      this.Languages = Messaging.BinaryMessageUtils.ReadStringArray(r, ref pos);
      this.Text = Messaging.BinaryMessageUtils.ReadString(r, ref pos);
      this.SortKey = Messaging.BinaryMessageUtils.ReadOptionalString(r, ref pos);
      this.IsNative = Messaging.BinaryMessageUtils.ReadBoolean(r, ref pos);
    }

    public override string ToString()
    {
      return Messaging.StringMessageWriter.MessageToStringForLog((IMessage) this);
    }

    /// <summary>
    /// A reader calls this once per incoming value. The first character is a cheap filter before
    /// the full comparison, so an empty name throws IndexOutOfRangeException at name[0]. A value of
    /// the wrong type fails at the cast.
    /// </summary>
    public void SetField(string name, object value)
    {
      char ch = name[0];
      if ('L' == ch && name == "Languages")
      {
        string obj = (string) value;
        // Languages arrives one element per call, so each call appends. Calls with "en" and then
        // "fr" leave a list of two.
        this._Languages.Add(obj);
      }
      else if ('T' == ch && name == "Text")
      {
        string str = (string) value;
        this.Text = str;
      }
      else if ('S' == ch && name == "SortKey")
      {
        string str = (string) value;
        this.SortKey = str;
      }
      else if ('I' == ch && name == "IsNative")
      {
        bool flag = (bool) value;
        this.IsNative = flag;
      }
      else
      {
        // Any other name goes to the lazily created DynamicMessage, including a known name with
        // different case such as "languages", whose 'l' fails the first check. From then on
        // HasUnknownFields returns true.
        if (this._dynamicmessage == null)
          this._dynamicmessage = new Messaging.DynamicMessage();
        this._dynamicmessage.SetField(name, value);
      }
    }

    /// <summary>
    /// The copy shares no list or unknown-field storage with this instance. Languages is copied
    /// element by element into the new instance's own list, the scalars go through the setters, and
    /// the DynamicMessage is cloned when present.
    /// </summary>
    public object Clone()
    {
      LocalizedText localizedText = new LocalizedText();
      System.Collections.Generic.IEnumerator<string> enumerator = this._Languages.GetEnumerator();
      while (enumerator.MoveNext())
        localizedText.Languages.Add(enumerator.Current);
      localizedText.Text = this.Text;
      localizedText.SortKey = this.SortKey;
      localizedText.IsNative = this.IsNative;
      if (this._dynamicmessage != null)
        localizedText._dynamicmessage = (Messaging.DynamicMessage) (object) this._dynamicmessage.Clone();
      return (object) localizedText;
    }

    /// <summary>
    /// Languages is written as an array, with each element written under the array's own name. Text
    /// is written even when null, SortKey only when set, IsNative always, and unknown fields last.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.BeginArray("Languages");
      System.Collections.Generic.IEnumerator<string> enumerator = this._Languages.GetEnumerator();
      while (enumerator.MoveNext())
        writer.WriteField("Languages", enumerator.Current);
      writer.EndArray("Languages");
      writer.WriteField("Text", this._Text);
      if (this._SortKey != null)
        writer.WriteField("SortKey", this._SortKey);
      writer.WriteField("IsNative", this._IsNative);
      if (this._dynamicmessage == null)
        return;
      this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// LocalizedText has no nested message fields, so any requested object field is treated as
    /// unknown and created inside the DynamicMessage.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (this._dynamicmessage == null)
        this._dynamicmessage = new Messaging.DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// prefix is this message's path within its parent; with prefix "/Title", a missing Text gives
    /// "Non-nullable field /Title/Text is missing". Text is checked first, so when both fields are
    /// missing only the Text error is thrown.
    /// </summary>
    public void Validate(string prefix)
    {
      if (this._Text == null)
        throw new System.FormatException(string.Format("Non-nullable field {0}/Text is missing", (object) prefix));
      if (((int) this._setFlag0 & 1) == 0)
        throw new System.FormatException(string.Format("Non-nullable field {0}/IsNative is missing", (object) prefix));
    }

    /// <summary>
    /// Resets the four declared fields. The Languages list is emptied in place, so references
    /// obtained earlier from the getter also see an empty list.
    /// </summary>
    public void Clear()
    {
      this._Languages.Clear();
      this._Text = (string) null;
      this._SortKey = (string) null;
      this._IsNative = false;
    }

    /// <summary>
    /// Holds the instance behind Empty. The static constructor runs once, before the first access
    /// to Instance, so the shared object is created only once.
    /// </summary>
    internal class Singleton
    {
      public static LocalizedText Instance;

      private Singleton()
      {
      }

      static Singleton()
      {
        LocalizedText.Singleton.Instance = new LocalizedText();
      }
    }
}

/// <summary>
/// Five independent lists of lightweight album, track, performer, performance and work messages,
/// with no required fields of its own. The lists are never null, because they start empty and each
/// setter copies into a new list.
/// </summary>
public class LiteMetadata : IMessage, System.ICloneable, Messaging.IReportsUnknownFields
{
    private Messaging.DynamicMessage _dynamicmessage;
    private System.Collections.Generic.List<AlbumLite> _Albums = new System.Collections.Generic.List<AlbumLite>();
    private System.Collections.Generic.List<TrackLite> _Tracks = new System.Collections.Generic.List<TrackLite>();
    private System.Collections.Generic.List<PerformerLite> _Performers = new System.Collections.Generic.List<PerformerLite>();
    private System.Collections.Generic.List<PerformanceLite> _Performances = new System.Collections.Generic.List<PerformanceLite>();
    private System.Collections.Generic.List<WorkLite> _Works = new System.Collections.Generic.List<WorkLite>();

    public LiteMetadata()
    {
    }

    public static LiteMetadata Empty => LiteMetadata.Singleton.Instance;

    public string MessageTypeName => this.GetType().FullName;

    /// <summary>
    /// Returns true if this message or any element in any of the five lists carries unknown fields.
    /// The search stops at the first hit, so its cost depends on where that hit is.
    /// </summary>
    public bool HasUnknownFields
    {
      get
      {
        if (this._dynamicmessage != null)
          return true;
        System.Collections.Generic.IEnumerator<AlbumLite> enumerator1 = this._Albums.GetEnumerator();
        while (enumerator1.MoveNext())
        {
          if (enumerator1.Current.HasUnknownFields)
            return true;
        }
        System.Collections.Generic.IEnumerator<TrackLite> enumerator2 = this._Tracks.GetEnumerator();
        while (enumerator2.MoveNext())
        {
          if (enumerator2.Current.HasUnknownFields)
            return true;
        }
        System.Collections.Generic.IEnumerator<PerformerLite> enumerator3 = this._Performers.GetEnumerator();
        while (enumerator3.MoveNext())
        {
          if (enumerator3.Current.HasUnknownFields)
            return true;
        }
        System.Collections.Generic.IEnumerator<PerformanceLite> enumerator4 = this._Performances.GetEnumerator();
        while (enumerator4.MoveNext())
        {
          if (enumerator4.Current.HasUnknownFields)
            return true;
        }
        System.Collections.Generic.IEnumerator<WorkLite> enumerator5 = this._Works.GetEnumerator();
        while (enumerator5.MoveNext())
        {
          if (enumerator5.Current.HasUnknownFields)
            return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Like all five list properties, the setter copies into a fresh list, while the getter returns
    /// the live list that SetField, MakeObjectField and Clone append to.
    /// </summary>
    public System.Collections.Generic.IList<AlbumLite> Albums
    {
      get => (System.Collections.Generic.IList<AlbumLite>) this._Albums;
      set => this._Albums = new System.Collections.Generic.List<AlbumLite>((System.Collections.Generic.IEnumerable<AlbumLite>) value);
    }

    public System.Collections.Generic.IList<TrackLite> Tracks
    {
      get => (System.Collections.Generic.IList<TrackLite>) this._Tracks;
      set => this._Tracks = new System.Collections.Generic.List<TrackLite>((System.Collections.Generic.IEnumerable<TrackLite>) value);
    }

    public System.Collections.Generic.IList<PerformerLite> Performers
    {
      get => (System.Collections.Generic.IList<PerformerLite>) this._Performers;
      set => this._Performers = new System.Collections.Generic.List<PerformerLite>((System.Collections.Generic.IEnumerable<PerformerLite>) value);
    }

    public System.Collections.Generic.IList<PerformanceLite> Performances
    {
      get => (System.Collections.Generic.IList<PerformanceLite>) this._Performances;
      set => this._Performances = new System.Collections.Generic.List<PerformanceLite>((System.Collections.Generic.IEnumerable<PerformanceLite>) value);
    }

    public System.Collections.Generic.IList<WorkLite> Works
    {
      get => (System.Collections.Generic.IList<WorkLite>) this._Works;
      set => this._Works = new System.Collections.Generic.List<WorkLite>((System.Collections.Generic.IEnumerable<WorkLite>) value);
    }

    public override string ToString()
    {
      return Messaging.StringMessageWriter.MessageToStringForLog((IMessage) this);
    }

    /// <summary>
    /// Each known name appends one element to its list. Performers and Performances share the first
    /// letter 'P', so only the full string comparison tells them apart.
    /// </summary>
    public void SetField(string name, object value)
    {
      char ch = name[0];
      if ('A' == ch && name == "Albums")
      {
        AlbumLite albumLite = (AlbumLite) value;
        this._Albums.Add(albumLite);
      }
      else if ('T' == ch && name == "Tracks")
      {
        TrackLite trackLite = (TrackLite) value;
        this._Tracks.Add(trackLite);
      }
      else if ('P' == ch && name == "Performers")
      {
        PerformerLite performerLite = (PerformerLite) value;
        this._Performers.Add(performerLite);
      }
      else if ('P' == ch && name == "Performances")
      {
        PerformanceLite performanceLite = (PerformanceLite) value;
        this._Performances.Add(performanceLite);
      }
      else if ('W' == ch && name == "Works")
      {
        WorkLite workLite = (WorkLite) value;
        this._Works.Add(workLite);
      }
      else
      {
        if (this._dynamicmessage == null)
          this._dynamicmessage = new Messaging.DynamicMessage();
        this._dynamicmessage.SetField(name, value);
      }
    }

    /// <summary>
    /// Deep copy: each element is cloned by its own Clone and cast back, so copy and original share
    /// no elements, and each list keeps its element order.
    /// </summary>
    public object Clone()
    {
      LiteMetadata liteMetadata = new LiteMetadata();
      System.Collections.Generic.IEnumerator<AlbumLite> enumerator1 = this._Albums.GetEnumerator();
      while (enumerator1.MoveNext())
        liteMetadata.Albums.Add((AlbumLite) enumerator1.Current.Clone());
      System.Collections.Generic.IEnumerator<TrackLite> enumerator2 = this._Tracks.GetEnumerator();
      while (enumerator2.MoveNext())
        liteMetadata.Tracks.Add((TrackLite) enumerator2.Current.Clone());
      System.Collections.Generic.IEnumerator<PerformerLite> enumerator3 = this._Performers.GetEnumerator();
      while (enumerator3.MoveNext())
        liteMetadata.Performers.Add((PerformerLite) enumerator3.Current.Clone());
      System.Collections.Generic.IEnumerator<PerformanceLite> enumerator4 = this._Performances.GetEnumerator();
      while (enumerator4.MoveNext())
        liteMetadata.Performances.Add((PerformanceLite) enumerator4.Current.Clone());
      System.Collections.Generic.IEnumerator<WorkLite> enumerator5 = this._Works.GetEnumerator();
      while (enumerator5.MoveNext())
        liteMetadata.Works.Add((WorkLite) enumerator5.Current.Clone());
      if (this._dynamicmessage != null)
        liteMetadata._dynamicmessage = (Messaging.DynamicMessage) (object) this._dynamicmessage.Clone();
      return (object) liteMetadata;
    }

    /// <summary>
    /// Every list is written as an array, even when empty, in the fixed order Albums, Tracks,
    /// Performers, Performances, Works, followed by any unknown fields.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.BeginArray("Albums");
      System.Collections.Generic.IEnumerator<AlbumLite> enumerator1 = this._Albums.GetEnumerator();
      while (enumerator1.MoveNext())
        writer.WriteObject("Albums", (IMessage) enumerator1.Current);
      writer.EndArray("Albums");
      writer.BeginArray("Tracks");
      System.Collections.Generic.IEnumerator<TrackLite> enumerator2 = this._Tracks.GetEnumerator();
      while (enumerator2.MoveNext())
        writer.WriteObject("Tracks", (IMessage) enumerator2.Current);
      writer.EndArray("Tracks");
      writer.BeginArray("Performers");
      System.Collections.Generic.IEnumerator<PerformerLite> enumerator3 = this._Performers.GetEnumerator();
      while (enumerator3.MoveNext())
        writer.WriteObject("Performers", (IMessage) enumerator3.Current);
      writer.EndArray("Performers");
      writer.BeginArray("Performances");
      System.Collections.Generic.IEnumerator<PerformanceLite> enumerator4 = this._Performances.GetEnumerator();
      while (enumerator4.MoveNext())
        writer.WriteObject("Performances", (IMessage) enumerator4.Current);
      writer.EndArray("Performances");
      writer.BeginArray("Works");
      System.Collections.Generic.IEnumerator<WorkLite> enumerator5 = this._Works.GetEnumerator();
      while (enumerator5.MoveNext())
        writer.WriteObject("Works", (IMessage) enumerator5.Current);
      writer.EndArray("Works");
      if (this._dynamicmessage == null)
        return;
      this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Called when a reader meets a nested object. A new empty element is appended to the matching
    /// list and returned, so the reader fills it in place; the element is already in the list
    /// before any of its fields are set. Names are compared in full here, with no first-character
    /// check.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (name == "Albums")
      {
        AlbumLite albumLite = new AlbumLite();
        this._Albums.Add(albumLite);
        return (IMessage) albumLite;
      }
      if (name == "Tracks")
      {
        TrackLite trackLite = new TrackLite();
        this._Tracks.Add(trackLite);
        return (IMessage) trackLite;
      }
      if (name == "Performers")
      {
        PerformerLite performerLite = new PerformerLite();
        this._Performers.Add(performerLite);
        return (IMessage) performerLite;
      }
      if (name == "Performances")
      {
        PerformanceLite performanceLite = new PerformanceLite();
        this._Performances.Add(performanceLite);
        return (IMessage) performanceLite;
      }
      if (name == "Works")
      {
        WorkLite workLite = new WorkLite();
        this._Works.Add(workLite);
        return (IMessage) workLite;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new Messaging.DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Each list has its own counter starting at zero, and each element is validated under prefix,
    /// the index in brackets, then the list name. With prefix "/Dependencies", the third track gets
    /// "/Dependencies[2]/Tracks". The first failing element throws and ends the walk.
    /// </summary>
    public void Validate(string prefix)
    {
      int num = 0;
      System.Collections.Generic.IEnumerator<AlbumLite> enumerator1 = this._Albums.GetEnumerator();
      while (enumerator1.MoveNext())
      {
        enumerator1.Current.Validate(prefix + "[" + (object) num + "]/Albums");
        ++num;
      }
      int num1 = 0;
      System.Collections.Generic.IEnumerator<TrackLite> enumerator2 = this._Tracks.GetEnumerator();
      while (enumerator2.MoveNext())
      {
        enumerator2.Current.Validate(prefix + "[" + (object) num1 + "]/Tracks");
        ++num1;
      }
      int num2 = 0;
      System.Collections.Generic.IEnumerator<PerformerLite> enumerator3 = this._Performers.GetEnumerator();
      while (enumerator3.MoveNext())
      {
        enumerator3.Current.Validate(prefix + "[" + (object) num2 + "]/Performers");
        ++num2;
      }
      int num3 = 0;
      System.Collections.Generic.IEnumerator<PerformanceLite> enumerator4 = this._Performances.GetEnumerator();
      while (enumerator4.MoveNext())
      {
        enumerator4.Current.Validate(prefix + "[" + (object) num3 + "]/Performances");
        ++num3;
      }
      int num4 = 0;
      System.Collections.Generic.IEnumerator<WorkLite> enumerator5 = this._Works.GetEnumerator();
      while (enumerator5.MoveNext())
      {
        enumerator5.Current.Validate(prefix + "[" + (object) num4 + "]/Works");
        ++num4;
      }
    }

    /// <summary>
    /// Empties the five lists in place and keeps the list objects themselves.
    /// </summary>
    public void Clear()
    {
      this._Albums.Clear();
      this._Tracks.Clear();
      this._Performers.Clear();
      this._Performances.Clear();
      this._Works.Clear();
    }

    /// <summary>
    /// Holds the shared instance returned by Empty, created once by the static constructor.
    /// </summary>
    internal class Singleton
    {
      public static LiteMetadata Instance;

      private Singleton()
      {
      }

      static Singleton()
      {
        LiteMetadata.Singleton.Instance = new LiteMetadata();
      }
    }
}

/// <summary>
/// One album with its tracks and performances, plus optional LiteMetadata of related items.
/// Validate requires Album, while Dependencies may be null.
/// </summary>
public class AlbumData : IMessage, System.ICloneable, Messaging.IReportsUnknownFields
{
    private Messaging.DynamicMessage _dynamicmessage;
    private Album _Album;
    private System.Collections.Generic.List<Track> _Tracks = new System.Collections.Generic.List<Track>();
    private System.Collections.Generic.List<Performance> _Performances = new System.Collections.Generic.List<Performance>();
    /// <summary>
    /// Optional: null means none was received, and Serialize then writes nothing for it.
    /// </summary>
    private LiteMetadata _Dependencies;

    public AlbumData()
    {
    }

    public static AlbumData Empty => AlbumData.Singleton.Instance;

    public string MessageTypeName => this.GetType().FullName;

    /// <summary>
    /// Checks this message, then Album, each track, each performance and finally Dependencies,
    /// returning true at the first one carrying unknown fields. A null Album or Dependencies counts
    /// as having none.
    /// </summary>
    public bool HasUnknownFields
    {
      get
      {
        if (this._dynamicmessage != null)
          return true;
        if (this._Album != null && this._Album.HasUnknownFields)
          return true;
        System.Collections.Generic.IEnumerator<Track> enumerator1 = this._Tracks.GetEnumerator();
        while (enumerator1.MoveNext())
        {
          if (enumerator1.Current.HasUnknownFields)
            return true;
        }
        System.Collections.Generic.IEnumerator<Performance> enumerator2 = this._Performances.GetEnumerator();
        while (enumerator2.MoveNext())
        {
          if (enumerator2.Current.HasUnknownFields)
            return true;
        }
        return this._Dependencies != null && this._Dependencies.HasUnknownFields;
      }
    }

    public Album Album
    {
      get => this._Album;
      set => this._Album = value;
    }

    public System.Collections.Generic.IList<Track> Tracks
    {
      get => (System.Collections.Generic.IList<Track>) this._Tracks;
      set => this._Tracks = new System.Collections.Generic.List<Track>((System.Collections.Generic.IEnumerable<Track>) value);
    }

    public System.Collections.Generic.IList<Performance> Performances
    {
      get => (System.Collections.Generic.IList<Performance>) this._Performances;
      set => this._Performances = new System.Collections.Generic.List<Performance>((System.Collections.Generic.IEnumerable<Performance>) value);
    }

    public LiteMetadata Dependencies
    {
      get => this._Dependencies;
      set => this._Dependencies = value;
    }

    public override string ToString()
    {
      return Messaging.StringMessageWriter.MessageToStringForLog((IMessage) this);
    }

    /// <summary>
    /// Album and Dependencies replace the current value, while Tracks and Performances append one
    /// element per call.
    /// </summary>
    public void SetField(string name, object value)
    {
      char ch = name[0];
      if ('A' == ch && name == "Album")
      {
        Album album = (Album) value;
        this.Album = album;
      }
      else if ('T' == ch && name == "Tracks")
      {
        Track track = (Track) value;
        this._Tracks.Add(track);
      }
      else if ('P' == ch && name == "Performances")
      {
        Performance performance = (Performance) value;
        this._Performances.Add(performance);
      }
      else if ('D' == ch && name == "Dependencies")
      {
        LiteMetadata liteMetadata = (LiteMetadata) value;
        this.Dependencies = liteMetadata;
      }
      else
      {
        if (this._dynamicmessage == null)
          this._dynamicmessage = new Messaging.DynamicMessage();
        this._dynamicmessage.SetField(name, value);
      }
    }

    /// <summary>
    /// Album is cloned without a null check, so Clone requires Album to be set and throws
    /// NullReferenceException otherwise. Dependencies is optional and is cloned only when present.
    /// </summary>
    public object Clone()
    {
      AlbumData albumData = new AlbumData();
      albumData.Album = (Album) this.Album.Clone();
      System.Collections.Generic.IEnumerator<Track> enumerator1 = this._Tracks.GetEnumerator();
      while (enumerator1.MoveNext())
        albumData.Tracks.Add((Track) enumerator1.Current.Clone());
      System.Collections.Generic.IEnumerator<Performance> enumerator2 = this._Performances.GetEnumerator();
      while (enumerator2.MoveNext())
        albumData.Performances.Add((Performance) enumerator2.Current.Clone());
      if (this._Dependencies != null)
        albumData.Dependencies = (LiteMetadata) this.Dependencies.Clone();
      if (this._dynamicmessage != null)
        albumData._dynamicmessage = (Messaging.DynamicMessage) (object) this._dynamicmessage.Clone();
      return (object) albumData;
    }

    /// <summary>
    /// Album is always handed to the writer, and Tracks and Performances are written as arrays even
    /// when empty. Dependencies is written only when set, so reading the output back leaves it null
    /// when it was absent.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.WriteObject("Album", (IMessage) this._Album);
      writer.BeginArray("Tracks");
      System.Collections.Generic.IEnumerator<Track> enumerator1 = this._Tracks.GetEnumerator();
      while (enumerator1.MoveNext())
        writer.WriteObject("Tracks", (IMessage) enumerator1.Current);
      writer.EndArray("Tracks");
      writer.BeginArray("Performances");
      System.Collections.Generic.IEnumerator<Performance> enumerator2 = this._Performances.GetEnumerator();
      while (enumerator2.MoveNext())
        writer.WriteObject("Performances", (IMessage) enumerator2.Current);
      writer.EndArray("Performances");
      if (this._Dependencies != null)
        writer.WriteObject("Dependencies", (IMessage) this._Dependencies);
      if (this._dynamicmessage == null)
        return;
      this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// The Album and Dependencies names replace any earlier child with a new empty one, dropping
    /// what it held, while the list names append a new element. Each result is returned for the
    /// reader to fill.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (name == "Album")
      {
        this._Album = new Album();
        return (IMessage) this._Album;
      }
      if (name == "Tracks")
      {
        Track track = new Track();
        this._Tracks.Add(track);
        return (IMessage) track;
      }
      if (name == "Performances")
      {
        Performance performance = new Performance();
        this._Performances.Add(performance);
        return (IMessage) performance;
      }
      if (name == "Dependencies")
      {
        this._Dependencies = new LiteMetadata();
        return (IMessage) this._Dependencies;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new Messaging.DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Album is checked and validated first, then the lists, then Dependencies only when present.
    /// With prefix "/Result", a missing album gives "Non-nullable field /Result/Album is missing",
    /// and the second track is validated under "/Result[1]/Tracks".
    /// </summary>
    public void Validate(string prefix)
    {
      if (this._Album == null)
        throw new System.FormatException(string.Format("Non-nullable field {0}/Album is missing", (object) prefix));
      this._Album.Validate(prefix + "/Album");
      int num1 = 0;
      System.Collections.Generic.IEnumerator<Track> enumerator1 = this._Tracks.GetEnumerator();
      while (enumerator1.MoveNext())
      {
        enumerator1.Current.Validate(prefix + "[" + (object) num1 + "]/Tracks");
        ++num1;
      }
      int num2 = 0;
      System.Collections.Generic.IEnumerator<Performance> enumerator2 = this._Performances.GetEnumerator();
      while (enumerator2.MoveNext())
      {
        enumerator2.Current.Validate(prefix + "[" + (object) num2 + "]/Performances");
        ++num2;
      }
      if (this._Dependencies == null)
        return;
      this._Dependencies.Validate(prefix + "/Dependencies");
    }

    /// <summary>
    /// Drops Album and Dependencies and empties both lists in place, so Validate fails until Album
    /// is set again.
    /// </summary>
    public void Clear()
    {
      this._Album = (Album) null;
      this._Tracks.Clear();
      this._Performances.Clear();
      this._Dependencies = (LiteMetadata) null;
    }

    /// <summary>
    /// Holds the shared instance returned by Empty, created once by the static constructor.
    /// </summary>
    internal class Singleton
    {
      public static AlbumData Instance;

      private Singleton()
      {
      }

      static Singleton()
      {
        AlbumData.Singleton.Instance = new AlbumData();
      }
    }
}

/// <summary>
/// A single Track with optional Dependencies, following AlbumData without the lists. Validate
/// requires Track.
/// </summary>
public class TrackData : IMessage, System.ICloneable, Messaging.IReportsUnknownFields
{
    private Messaging.DynamicMessage _dynamicmessage;
    private Track _Track;
    private LiteMetadata _Dependencies;

    public TrackData()
    {
    }

    public static TrackData Empty => TrackData.Singleton.Instance;

    public string MessageTypeName => this.GetType().FullName;

    /// <summary>
    /// Returns true when this message, Track or Dependencies carries unknown fields, checked in
    /// that order. A null child counts as having none.
    /// </summary>
    public bool HasUnknownFields
    {
      get
      {
        if (this._dynamicmessage != null)
          return true;
        if (this._Track != null && this._Track.HasUnknownFields)
          return true;
        return this._Dependencies != null && this._Dependencies.HasUnknownFields;
      }
    }

    public Track Track
    {
      get => this._Track;
      set => this._Track = value;
    }

    public LiteMetadata Dependencies
    {
      get => this._Dependencies;
      set => this._Dependencies = value;
    }

    public override string ToString()
    {
      return Messaging.StringMessageWriter.MessageToStringForLog((IMessage) this);
    }

    /// <summary>
    /// Both known names replace the current child, and any other name goes to the lazily created
    /// DynamicMessage.
    /// </summary>
    public void SetField(string name, object value)
    {
      char ch = name[0];
      if ('T' == ch && name == "Track")
      {
        Track track = (Track) value;
        this.Track = track;
      }
      else if ('D' == ch && name == "Dependencies")
      {
        LiteMetadata liteMetadata = (LiteMetadata) value;
        this.Dependencies = liteMetadata;
      }
      else
      {
        if (this._dynamicmessage == null)
          this._dynamicmessage = new Messaging.DynamicMessage();
        this._dynamicmessage.SetField(name, value);
      }
    }

    /// <summary>
    /// Track must be set, because it is cloned without a null check. Dependencies and unknown
    /// fields are copied only when present.
    /// </summary>
    public object Clone()
    {
      TrackData trackData = new TrackData();
      trackData.Track = (Track) this.Track.Clone();
      if (this._Dependencies != null)
        trackData.Dependencies = (LiteMetadata) this.Dependencies.Clone();
      if (this._dynamicmessage != null)
        trackData._dynamicmessage = (Messaging.DynamicMessage) (object) this._dynamicmessage.Clone();
      return (object) trackData;
    }

    /// <summary>
    /// Track is always handed to the writer, Dependencies only when set, and unknown fields last.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.WriteObject("Track", (IMessage) this._Track);
      if (this._Dependencies != null)
        writer.WriteObject("Dependencies", (IMessage) this._Dependencies);
      if (this._dynamicmessage == null)
        return;
      this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Each known name creates a fresh child, replacing the previous one, and returns it for the
    /// reader to fill.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (name == "Track")
      {
        this._Track = new Track();
        return (IMessage) this._Track;
      }
      if (name == "Dependencies")
      {
        this._Dependencies = new LiteMetadata();
        return (IMessage) this._Dependencies;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new Messaging.DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Track must be present and is validated under prefix + "/Track". Dependencies is validated
    /// under prefix + "/Dependencies" only when set.
    /// </summary>
    public void Validate(string prefix)
    {
      if (this._Track == null)
        throw new System.FormatException(string.Format("Non-nullable field {0}/Track is missing", (object) prefix));
      this._Track.Validate(prefix + "/Track");
      if (this._Dependencies == null)
        return;
      this._Dependencies.Validate(prefix + "/Dependencies");
    }

    /// <summary>
    /// Drops both children, so Validate fails until Track is set again.
    /// </summary>
    public void Clear()
    {
      this._Track = (Track) null;
      this._Dependencies = (LiteMetadata) null;
    }

    /// <summary>
    /// Holds the shared instance returned by Empty, created once by the static constructor.
    /// </summary>
    internal class Singleton
    {
      public static TrackData Instance;

      private Singleton()
      {
      }

      static Singleton()
      {
        TrackData.Singleton.Instance = new TrackData();
      }
    }
}

/// <summary>
/// A single Performer with optional Dependencies, following TrackData's layout. Validate requires
/// Performer.
/// </summary>
public class PerformerData : IMessage, System.ICloneable, Messaging.IReportsUnknownFields
{
    private Messaging.DynamicMessage _dynamicmessage;
    private Performer _Performer;
    private LiteMetadata _Dependencies;

    public PerformerData()
    {
    }

    public static PerformerData Empty => PerformerData.Singleton.Instance;

    public string MessageTypeName => this.GetType().FullName;

    /// <summary>
    /// Returns true when this message, Performer or Dependencies carries unknown fields, checked in
    /// that order. A null child counts as having none.
    /// </summary>
    public bool HasUnknownFields
    {
      get
      {
        if (this._dynamicmessage != null)
          return true;
        if (this._Performer != null && this._Performer.HasUnknownFields)
          return true;
        return this._Dependencies != null && this._Dependencies.HasUnknownFields;
      }
    }

    public Performer Performer
    {
      get => this._Performer;
      set => this._Performer = value;
    }

    public LiteMetadata Dependencies
    {
      get => this._Dependencies;
      set => this._Dependencies = value;
    }

    public override string ToString()
    {
      return Messaging.StringMessageWriter.MessageToStringForLog((IMessage) this);
    }

    /// <summary>
    /// Both known names replace the current child, and unknown names are kept in the
    /// DynamicMessage.
    /// </summary>
    public void SetField(string name, object value)
    {
      char ch = name[0];
      if ('P' == ch && name == "Performer")
      {
        Performer performer = (Performer) value;
        this.Performer = performer;
      }
      else if ('D' == ch && name == "Dependencies")
      {
        LiteMetadata liteMetadata = (LiteMetadata) value;
        this.Dependencies = liteMetadata;
      }
      else
      {
        if (this._dynamicmessage == null)
          this._dynamicmessage = new Messaging.DynamicMessage();
        this._dynamicmessage.SetField(name, value);
      }
    }

    /// <summary>
    /// Performer must be set, because it is cloned without a null check. Dependencies and unknown
    /// fields are copied only when present.
    /// </summary>
    public object Clone()
    {
      PerformerData performerData = new PerformerData();
      performerData.Performer = (Performer) this.Performer.Clone();
      if (this._Dependencies != null)
        performerData.Dependencies = (LiteMetadata) this.Dependencies.Clone();
      if (this._dynamicmessage != null)
        performerData._dynamicmessage = (Messaging.DynamicMessage) (object) this._dynamicmessage.Clone();
      return (object) performerData;
    }

    /// <summary>
    /// Performer is always handed to the writer, Dependencies only when set, and unknown fields
    /// last.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.WriteObject("Performer", (IMessage) this._Performer);
      if (this._Dependencies != null)
        writer.WriteObject("Dependencies", (IMessage) this._Dependencies);
      if (this._dynamicmessage == null)
        return;
      this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Each known name creates a fresh child, replacing the previous one, and returns it for the
    /// reader to fill.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (name == "Performer")
      {
        this._Performer = new Performer();
        return (IMessage) this._Performer;
      }
      if (name == "Dependencies")
      {
        this._Dependencies = new LiteMetadata();
        return (IMessage) this._Dependencies;
      }
      if (this._dynamicmessage == null)
        this._dynamicmessage = new Messaging.DynamicMessage();
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Performer must be present and is validated under prefix + "/Performer". Dependencies is
    /// validated under prefix + "/Dependencies" only when set.
    /// </summary>
    public void Validate(string prefix)
    {
      if (this._Performer == null)
        throw new System.FormatException(string.Format("Non-nullable field {0}/Performer is missing", (object) prefix));
      this._Performer.Validate(prefix + "/Performer");
      if (this._Dependencies == null)
        return;
      this._Dependencies.Validate(prefix + "/Dependencies");
    }

    /// <summary>
    /// Drops both children, so Validate fails until Performer is set again.
    /// </summary>
    public void Clear()
    {
      this._Performer = (Performer) null;
      this._Dependencies = (LiteMetadata) null;
    }

    /// <summary>
    /// Holds the shared instance returned by Empty, created once by the static constructor.
    /// </summary>
    internal class Singleton
    {
      public static PerformerData Instance;

      private Singleton()
      {
      }

      static Singleton()
      {
        PerformerData.Singleton.Instance = new PerformerData();
      }
    }
}
}
