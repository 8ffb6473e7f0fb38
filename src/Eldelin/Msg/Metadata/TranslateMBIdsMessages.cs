/*
 * Defines the enums for music metadata kinds and three messages for translating IDs: one ID pair
 * with its collection, a response holding a single optional album ID, and a response holding a
 * list of ID pairs. Each message takes fields by name through SetField or MakeObjectField, and any
 * name it does not know goes into a DynamicMessage that is created on first use. That
 * DynamicMessage is written after the typed fields in Serialize, copied in Clone, and reported by
 * HasUnknownFields. Validate throws FormatException on the first required field that is missing,
 * and the list response passes an indexed path prefix down to each item.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace Eldelin.Msg.Metadata
{
  /// <summary>
  /// Every enum here relies on implicit numbering with Messaging_Unknown as its last message value,
  /// so that member's number equals the count of members before it; here Messaging_Unknown is 5.
  /// </summary>
  public enum AlbumRelationshipBasis
  {
    Provider,
    Isrc,
    Duration,
    IsrcAndDuration,
    Curated,
    Messaging_Unknown
  }

  public enum AlbumRelationshipType
  {
    SeeAlso,
    SimilarAlbum,
    WasInfluencedby,
    SoundsSimilar,
    WasInspiredBy,
    IsSequelTo,
    IsParodyOf,
    Contains,
    IsPartOf,
    Messaging_Unknown
  }

  public enum AlbumType
  {
    Main,
    Single,
    ExtendedPlay,
    Soundtrack,
    Other,
    Show,
    Compilation,
    Live,
    Studio,
    Bootleg,
    Messaging_Unknown
  }

  public enum CreditType
  {
    Unknown,
    Composer,
    Conductor,
    MainPerformer,
    Performer,
    Ensemble,
    Production,
    Publisher,
    Lyricist,
    Contributor,
    Supervisor,
    Speaker,
    Writer,
    Engineer,
    Producer,
    Other,
    Messaging_Unknown
  }

  public enum DateType
  {
    Range,
    Explicit,
    Messaging_Unknown
  }

  public enum FileFormat
  {
    Flac,
    Aac,
    Alac,
    Mp3,
    Wav,
    Ogg,
    Aiff,
    Wma,
    Dsf,
    Dff,
    Messaging_Unknown
  }

  public enum ImageFormat
  {
    Jpeg,
    Png,
    Gif,
    Bmp,
    Tiff,
    Messaging_Unknown
  }

  public enum ImageSource
  {
    Rovi,
    MusicBrainz,
    Tidal,
    Qobuz,
    Fanart,
    Hiro,
    KKBox,
    Messaging_Unknown
  }

  public enum ImageType
  {
    FrontCover,
    BackCover,
    PerformerImage,
    PerformerThumb,
    PerformerLogo,
    PerformerBackground,
    Messaging_Unknown
  }

  public enum MetadataObjectType
  {
    Track,
    Album,
    Performer,
    Work,
    Performance,
    Part,
    Lyrics,
    Recording,
    Messaging_Unknown
  }

  public enum PerformerGender
  {
    Male,
    Female,
    Both,
    Other,
    Messaging_Unknown
  }

  public enum PerformerRelationshipType
  {
    ArtistSimilarTo,
    ComposerSimiliarTo,
    SoundsSimilar,
    MemberOf,
    Founder,
    Influenced,
    Followed,
    CollaboratorWith,
    IsAssociatedWith,
    Conducted,
    StudiedWith,
    ArtistPerformedWorksBy,
    ArtistHasPerformedSongsBy,
    ArtistWorksPerformedBy,
    AlsoPerformedAs,
    RelativeOf,
    SiblingOf,
    ChildOf,
    ParentOf,
    GrandchildOf,
    GrandparentOf,
    MarriedTo,
    /// <summary>
    /// Implicit numbering makes this 22 and Soloist 23, so inserting a member anywhere above shifts
    /// every later value.
    /// </summary>
    Messaging_Unknown,
    // Kinds the radio weighs (RadioUtils) that no message carries yet; placed after
    // Messaging_Unknown so the numbers the messages carry keep their meaning.
    Soloist,
    Artist,
    Soundscape,
    IsCharacter
  }

  public enum PerformerType
  {
    Individual,
    Group,
    Messaging_Unknown
  }

  public enum ReleaseMediaFormat
  {
    CD,
    DigitalDownload,
    DVD,
    SACD,
    BluRay,
    Cassette,
    Vinyl,
    Other,
    Messaging_Unknown
  }

  public enum UrlType
  {
    AllMusic,
    Bandcamp,
    BBCMusic,
    Deezer,
    Discogs,
    Facebook,
    Flickr,
    Google,
    Grooveshark,
    IMDb,
    Instagram,
    LastFm,
    Myspace,
    OfficialWebsite,
    Orkut,
    Qobuz,
    Songkick,
    SoundCloud,
    Tidal,
    Twitter,
    Vimeo,
    Wikipedia,
    YouTube,
    Messaging_Unknown
  }

  public enum WorkMusicType
  {
    Pop,
    Classical,
    PopAndClassical,
    Messaging_Unknown
  }

  /// <summary>
  /// One ID pair with its collection name, where Id and TranslatedId are required and Collection
  /// must be non-null to pass Validate.
  /// </summary>
  public class TranslatedIdItem : IMessage, ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Stays null until SetField or MakeObjectField meets a name this class does not handle, so
    /// non-null means HasUnknownFields is true.
    /// </summary>
    Messaging.DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0x1 records that Id was assigned and bit 0x2 that TranslatedId was assigned. Sooid is a
    /// value type, so a default value cannot be told apart from a field that was never set;
    /// Collection is a reference and needs no bit, because null marks it missing.
    /// </summary>
    uint _setFlag0;
    internal class Singleton
    {
      private Singleton() { }
      static public TranslatedIdItem Instance = new TranslatedIdItem();
    }

    System.Sooid _Id;
    string _Collection;
    System.Sooid _TranslatedId;

    public TranslatedIdItem() { }
    /// <summary>
    /// Each call returns the same instance held by Singleton, so callers share one object.
    /// </summary>
    static public TranslatedIdItem Empty
    {
      get
      {
        return Singleton.Instance;
      }
    }

    public string MessageTypeName
    {
      get
      {
        return GetType().FullName;
      }
    }

    public bool HasUnknownFields
    {
      get
      {
        if (_dynamicmessage != null) { return true; }
        return false;
      }
    }

    public System.Sooid Id
    {
      get
      {
        return _Id;
      }
      set
      {
        _Id = value;
        _setFlag0 |= 0x1;
      }
    }

    public string Collection
    {
      get
      {
        return _Collection;
      }
      set
      {
        _Collection = value;
      }
    }

    public System.Sooid TranslatedId
    {
      get
      {
        return _TranslatedId;
      }
      set
      {
        _TranslatedId = value;
        _setFlag0 |= 0x2;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Switching on the first character narrows the exact string compare to one candidate. The
      // name must be non-empty, since name[0] on an empty string throws IndexOutOfRangeException.
      switch (name[0])
      {
        case 'I':
          if (name == "Id")
          {
            // Unboxing requires a boxed Sooid: a null value throws NullReferenceException and any
            // other type throws InvalidCastException.
            System.Sooid v = (System.Sooid)value;
            Id = v;
            return;
          }
          break;
        case 'C':
          if (name == "Collection")
          {
            string v = (string)value;
            Collection = v;
            return;
          }
          break;
        case 'T':
          if (name == "TranslatedId")
          {
            System.Sooid v = (System.Sooid)value;
            TranslatedId = v;
            return;
          }
          break;
      }

      // Names not matched above, including ones whose first letter matched but whose full name did
      // not, such as "Item", are kept so that Serialize can write them back out.
      if (_dynamicmessage == null)
      {
        _dynamicmessage = new DynamicMessage();
      }
      _dynamicmessage.SetField(name, value);
      return;
    }

    public object Clone()
    {
      // The fields are copied through the property setters, and the unknown fields are cloned
      // rather than shared, so edits to the copy's DynamicMessage leave the original untouched.
      TranslatedIdItem msg = new TranslatedIdItem();
      msg.Id = Id;
      msg.Collection = Collection;
      msg.TranslatedId = TranslatedId;
      if (_dynamicmessage != null)
      {
        msg._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
      }
      return msg;
    }

    /// <summary>
    /// All three typed fields are written on every call, even when they are unset or null, and any
    /// unknown fields follow them.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.WriteField("Id", _Id);
      writer.WriteField("Collection", _Collection);
      writer.WriteField("TranslatedId", _TranslatedId);
      if (_dynamicmessage != null)
      {
        _dynamicmessage.Serialize(writer);
      }
    }

    public IMessage MakeObjectField(string name)
    {
      if (_dynamicmessage == null)
      {
        _dynamicmessage = new DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }
    /// <summary>
    /// Checks run in the order Id, Collection, TranslatedId, and only the first failure is
    /// reported. With the prefix "/r[1]/Ids" the message reads "Non-nullable field /r[1]/Ids/Id is
    /// missing".
    /// </summary>
    public void Validate(string prefix)
    {
      if ((_setFlag0 & 0x1) == 0)
      {
        throw new FormatException(string.Format("Non-nullable field {0}/Id is missing", prefix));
      }
      if (_Collection == null)
      {
        throw new FormatException(string.Format("Non-nullable field {0}/Collection is missing", prefix));
      }
      if ((_setFlag0 & 0x2) == 0)
      {
        throw new FormatException(string.Format("Non-nullable field {0}/TranslatedId is missing", prefix));
      }
    }


    /// <summary>
    /// Resets the typed values to default Sooid and null.
    /// </summary>
    public void Clear()
    {
      _Id = new System.Sooid();
      _Collection = null;
      _TranslatedId = new System.Sooid();
    }
  }

  /// <summary>
  /// Response carrying at most one translated album ID, where null means no translation is present.
  /// </summary>
  public class TranslateAlbumIdResponse : IMessage, ICloneable, IReportsUnknownFields
  {
    Messaging.DynamicMessage _dynamicmessage;
    internal class Singleton
    {
      private Singleton() { }
      static public TranslateAlbumIdResponse Instance = new TranslateAlbumIdResponse();
    }

    /// <summary>
    /// Nullable, so "absent" is held as null rather than needing a set flag the way
    /// TranslatedIdItem does.
    /// </summary>
    System.Sooid? _TranslatedAlbumId;

    public TranslateAlbumIdResponse() { }
    static public TranslateAlbumIdResponse Empty
    {
      get
      {
        return Singleton.Instance;
      }
    }

    public string MessageTypeName
    {
      get
      {
        return GetType().FullName;
      }
    }

    public bool HasUnknownFields
    {
      get
      {
        if (_dynamicmessage != null) { return true; }
        return false;
      }
    }

    public System.Sooid? TranslatedAlbumId
    {
      get
      {
        return _TranslatedAlbumId;
      }
      set
      {
        _TranslatedAlbumId = value;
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
        case 'T':
          if (name == "TranslatedAlbumId")
          {
            // The cast is to the non-nullable Sooid, so SetField cannot set the ID back to null; a
            // null value throws NullReferenceException when it is unboxed.
            System.Sooid v = (System.Sooid)value;
            TranslatedAlbumId = v;
            return;
          }
          break;
      }

      if (_dynamicmessage == null)
      {
        _dynamicmessage = new DynamicMessage();
      }
      _dynamicmessage.SetField(name, value);
      return;
    }

    public object Clone()
    {
      // The null-conditional call leaves the copy's unknown fields null when the source has none.
      return new TranslateAlbumIdResponse
      {
        TranslatedAlbumId = TranslatedAlbumId,
        _dynamicmessage = (DynamicMessage)_dynamicmessage?.Clone()
      };
    }

    public void Serialize(IMessageWriter writer)
    {
      // A null ID writes no field at all, so readers see absence rather than an empty value.
      if (_TranslatedAlbumId != null)
        writer.WriteField("TranslatedAlbumId", _TranslatedAlbumId.Value);
      if (_dynamicmessage != null)
      {
        _dynamicmessage.Serialize(writer);
      }
    }

    public IMessage MakeObjectField(string name)
    {
      if (_dynamicmessage == null)
      {
        _dynamicmessage = new DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Has no required fields, so any state passes.
    /// </summary>
    public void Validate(string prefix)
    {
    }

    public void Clear()
    {
      _TranslatedAlbumId = null;
    }
  }

  /// <summary>
  /// Response carrying a list of ID pairs, where Validate, Clone and HasUnknownFields each walk
  /// every item.
  /// </summary>
  public class TranslateIdsResponse : IMessage, ICloneable, IReportsUnknownFields
  {
    Messaging.DynamicMessage _dynamicmessage;
    internal class Singleton
    {
      private Singleton() { }
      static public TranslateIdsResponse Instance = new TranslateIdsResponse();
    }

    /// <summary>
    /// Created at construction, so the list is never null and an empty response serializes as an
    /// empty array.
    /// </summary>
    List<TranslatedIdItem> _Ids = new List<TranslatedIdItem>();

    public TranslateIdsResponse() { }
    static public TranslateIdsResponse Empty
    {
      get
      {
        return Singleton.Instance;
      }
    }

    public string MessageTypeName
    {
      get
      {
        return GetType().FullName;
      }
    }

    public bool HasUnknownFields
    {
      get
      {
        if (_dynamicmessage != null) { return true; }
        // A nested item holding unknown fields also makes the whole response report them.
        foreach (TranslatedIdItem msg in _Ids)
        {
          if (msg.HasUnknownFields) { return true; }
        }
        return false;
      }
    }

    public IList<TranslatedIdItem> Ids
    {
      get
      {
        return _Ids;
      }
      set
      {
        // The setter copies the supplied items into a new list, so later changes to the caller's
        // collection do not reach this message, while the getter hands out the live list.
        _Ids = new List<TranslatedIdItem>(value);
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
        case 'I':
          if (name == "Ids")
          {
            TranslatedIdItem v = (TranslatedIdItem)value;
            // Each call appends one item, so repeated "Ids" fields build up the list in arrival
            // order.
            _Ids.Add(v);
            return;
          }
          break;
      }

      if (_dynamicmessage == null)
      {
        _dynamicmessage = new DynamicMessage();
      }
      _dynamicmessage.SetField(name, value);
      return;
    }

    public object Clone()
    {
      TranslateIdsResponse msg = new TranslateIdsResponse();
      // Items are cloned one by one, so the copy shares no TranslatedIdItem with the original.
      foreach (TranslatedIdItem i in _Ids)
      {
        msg.Ids.Add((TranslatedIdItem)i.Clone());
      }
      if (_dynamicmessage != null)
      {
        msg._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
      }
      return msg;
    }

    public void Serialize(IMessageWriter writer)
    {
      // The array markers are written even when the list is empty.
      writer.BeginArray("Ids");
      foreach (TranslatedIdItem i in _Ids)
      {
        writer.WriteObject("Ids", i);
      }
      writer.EndArray("Ids");
      if (_dynamicmessage != null)
      {
        _dynamicmessage.Serialize(writer);
      }
    }

    public IMessage MakeObjectField(string name)
    {
      // The new empty item is appended before the caller fills it, so it stays in the list even if
      // no fields are set on it afterwards.
      if (name == "Ids")
      {
        TranslatedIdItem i = new TranslatedIdItem();
        _Ids.Add(i);
        return i;
      }
      if (_dynamicmessage == null)
      {
        _dynamicmessage = new DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      int i_Ids = 0;
      foreach (TranslatedIdItem msg in _Ids)
      {
        // The index goes into the path: with the prefix "/r", the second item is checked under
        // "/r[1]/Ids".
        msg.Validate(prefix + "[" + i_Ids + "]/Ids");
        i_Ids++;
      }
    }

    public void Clear()
    {
      // Removes every item from the same list object, so references taken earlier from Ids see it
      // empty.
      _Ids.Clear();
    }
  }
}
