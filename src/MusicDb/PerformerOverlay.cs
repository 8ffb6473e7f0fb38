/*
 * Holds the full set of user edits to one performer and converts it to and from the messaging
 * layer. Most values come in pairs: a nullable ClearBase flag sits beside a single value, or
 * beside an Add and a Remove list, and Serialize writes each flag just before its values. A reader
 * fills the object through SetField for scalars and list elements and through MakeObjectField for
 * nested messages. It then calls Validate, which requires PerformerId and recurses into every
 * nested message. Clone deep-copies nested messages and gives the copy its own lists, and unknown
 * names go to a lazily created DynamicMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// The user's edits to one performer.
  /// </summary>
  public class PerformerOverlay : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Stores fields whose names match nothing below. It is created on the first unknown SetField
    /// or MakeObjectField call and written last by Serialize, so unknown data survives a read and
    /// write.
    /// </summary>
    DynamicMessage _dynamicmessage;
    System.Sooid _PerformerId;
    Nullable<long> _Timestamp;
    string _Name;
    Nullable<bool> _ClearBaseLastFirstName;
    string _LastFirstName;
    Nullable<bool> _ClearBaseType;
    Nullable<Eldelin.Msg.Metadata.PerformerType> _Type;
    Nullable<bool> _ClearBaseAlsoKnownAs;
    /// <summary>
    /// List fields start as empty lists and no shown path sets them to null. Setters copy, Clear
    /// empties them in place, and SetField and MakeObjectField append, so callers can add to a
    /// getter's result directly.
    /// </summary>
    IList<string> _AddAlsoKnownAs = new List<string>();
    IList<string> _RemoveAlsoKnownAs = new List<string>();
    Nullable<bool> _ClearBaseBirthDate;
    /// <summary>
    /// Nested message fields, this date and the two biographies among them, stay null until
    /// MakeObjectField or a setter fills them. Null means absent, and Serialize, Clone and Validate
    /// all skip them.
    /// </summary>
    DateTime _BirthDate;
    Nullable<bool> _ClearBaseBirthPlace;
    string _BirthPlace;
    Nullable<bool> _ClearBaseDeathDate;
    DateTime _DeathDate;
    Nullable<bool> _ClearBaseDeathPlace;
    string _DeathPlace;
    Nullable<bool> _ClearBaseCountry;
    string _Country;
    Nullable<bool> _ClearBaseYearsActive;
    /// <summary>
    /// YearsActive is the only object list with no Add and Remove pair; it is one plain list beside
    /// its ClearBase flag.
    /// </summary>
    IList<Eldelin.Msg.Metadata.YearRange> _YearsActive = new List<Eldelin.Msg.Metadata.YearRange>();
    Nullable<bool> _ClearBaseGenres;
    IList<string> _AddGenres = new List<string>();
    IList<string> _RemoveGenres = new List<string>();
    Nullable<bool> _ClearBaseBiography;
    Eldelin.Msg.Metadata.Biography _Biography;
    Nullable<bool> _ClearBaseClassicalBiography;
    Eldelin.Msg.Metadata.Biography _ClassicalBiography;
    Nullable<bool> _ClearBaseImageIds;
    IList<long> _AddImageIds = new List<long>();
    IList<long> _RemoveImageIds = new List<long>();
    Nullable<bool> _ClearBaseMainImageId;
    Nullable<long> _MainImageId;
    Nullable<bool> _ClearBaseRelatedUrls;
    IList<Eldelin.Msg.Metadata.RelatedUrl> _AddRelatedUrls = new List<Eldelin.Msg.Metadata.RelatedUrl>();
    IList<Eldelin.Msg.Metadata.RelatedUrl> _RemoveRelatedUrls = new List<Eldelin.Msg.Metadata.RelatedUrl>();
    Nullable<bool> _ClearBaseRelationships;
    IList<Eldelin.Msg.Metadata.PerformerRelationship> _AddRelationships = new List<Eldelin.Msg.Metadata.PerformerRelationship>();
    IList<Eldelin.Msg.Metadata.PerformerRelationship> _RemoveRelationships = new List<Eldelin.Msg.Metadata.PerformerRelationship>();
    /// <summary>
    /// These last three fields have no ClearBase companion, and Tags is a single list with no
    /// Remove counterpart.
    /// </summary>
    Nullable<bool> _IsClassicalComposer;
    Nullable<System.Sooid> _PerformerMapping;
    IList<string> _Tags = new List<string>();
    /// <summary>
    /// One bit per required field (PerformerId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public PerformerOverlay()
    {
    }

    /// <summary>
    /// The empty static constructor stops the runtime from building Instance before the nested
    /// class is first touched, so the shared object is created on the first read of Empty.
    /// </summary>
    class Singleton
    {
      static Singleton() { }
      internal static readonly PerformerOverlay Instance = new PerformerOverlay();
    }

    /// <summary>
    /// Every caller gets the same object, so a field or list element set on it is seen by everyone
    /// who reads Empty.
    /// </summary>
    public static PerformerOverlay Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True when this object or any nested message holds unknown fields. The string and long lists
    /// are not checked because their elements carry no fields of their own. Evaluation stops at the
    /// first true term, and the trailing false only closes the chain.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._BirthDate != null) && this._BirthDate.HasUnknownFields ||
          (this._DeathDate != null) && this._DeathDate.HasUnknownFields ||
          (this._Biography != null) && this._Biography.HasUnknownFields ||
          (this._ClassicalBiography != null) && this._ClassicalBiography.HasUnknownFields ||
          this._YearsActive.Any(x => x.HasUnknownFields) ||
          this._AddRelatedUrls.Any(x => x.HasUnknownFields) ||
          this._RemoveRelatedUrls.Any(x => x.HasUnknownFields) ||
          this._AddRelationships.Any(x => x.HasUnknownFields) ||
          this._RemoveRelationships.Any(x => x.HasUnknownFields) ||
      false;

    public System.Sooid PerformerId
    {
      get
      {
        return this._PerformerId;
      }
      set
      {
        // Marks the id as assigned even when the value equals the default, so Validate accepts an
        // explicitly set default id.
        this._setFlag0 |= 0x01;
        this._PerformerId = value;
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

    public string Name
    {
      get
      {
        return this._Name;
      }
      set
      {
        this._Name = value;
      }
    }

    public Nullable<bool> ClearBaseLastFirstName
    {
      get
      {
        return this._ClearBaseLastFirstName;
      }
      set
      {
        this._ClearBaseLastFirstName = value;
      }
    }

    public string LastFirstName
    {
      get
      {
        return this._LastFirstName;
      }
      set
      {
        this._LastFirstName = value;
      }
    }

    public Nullable<bool> ClearBaseType
    {
      get
      {
        return this._ClearBaseType;
      }
      set
      {
        this._ClearBaseType = value;
      }
    }

    public Nullable<Eldelin.Msg.Metadata.PerformerType> Type
    {
      get
      {
        return this._Type;
      }
      set
      {
        this._Type = value;
      }
    }

    public Nullable<bool> ClearBaseAlsoKnownAs
    {
      get
      {
        return this._ClearBaseAlsoKnownAs;
      }
      set
      {
        this._ClearBaseAlsoKnownAs = value;
      }
    }

    /// <summary>
    /// Returns the live list, not a copy, so adding to the result changes this object and shows up
    /// in Serialize.
    /// </summary>
    public IList<string> AddAlsoKnownAs
    {
      get
      {
        return this._AddAlsoKnownAs;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddAlsoKnownAs = new List<string>(value);
      }
    }

    public IList<string> RemoveAlsoKnownAs
    {
      get
      {
        return this._RemoveAlsoKnownAs;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveAlsoKnownAs = new List<string>(value);
      }
    }

    public Nullable<bool> ClearBaseBirthDate
    {
      get
      {
        return this._ClearBaseBirthDate;
      }
      set
      {
        this._ClearBaseBirthDate = value;
      }
    }

    /// <summary>
    /// The setter stores the reference as given; only Clone makes an independent copy of the date.
    /// </summary>
    public DateTime BirthDate
    {
      get
      {
        return this._BirthDate;
      }
      set
      {
        this._BirthDate = value;
      }
    }

    public Nullable<bool> ClearBaseBirthPlace
    {
      get
      {
        return this._ClearBaseBirthPlace;
      }
      set
      {
        this._ClearBaseBirthPlace = value;
      }
    }

    public string BirthPlace
    {
      get
      {
        return this._BirthPlace;
      }
      set
      {
        this._BirthPlace = value;
      }
    }

    public Nullable<bool> ClearBaseDeathDate
    {
      get
      {
        return this._ClearBaseDeathDate;
      }
      set
      {
        this._ClearBaseDeathDate = value;
      }
    }

    public DateTime DeathDate
    {
      get
      {
        return this._DeathDate;
      }
      set
      {
        this._DeathDate = value;
      }
    }

    public Nullable<bool> ClearBaseDeathPlace
    {
      get
      {
        return this._ClearBaseDeathPlace;
      }
      set
      {
        this._ClearBaseDeathPlace = value;
      }
    }

    public string DeathPlace
    {
      get
      {
        return this._DeathPlace;
      }
      set
      {
        this._DeathPlace = value;
      }
    }

    public Nullable<bool> ClearBaseCountry
    {
      get
      {
        return this._ClearBaseCountry;
      }
      set
      {
        this._ClearBaseCountry = value;
      }
    }

    public string Country
    {
      get
      {
        return this._Country;
      }
      set
      {
        this._Country = value;
      }
    }

    public Nullable<bool> ClearBaseYearsActive
    {
      get
      {
        return this._ClearBaseYearsActive;
      }
      set
      {
        this._ClearBaseYearsActive = value;
      }
    }

    public IList<Eldelin.Msg.Metadata.YearRange> YearsActive
    {
      get
      {
        return this._YearsActive;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._YearsActive = new List<Eldelin.Msg.Metadata.YearRange>(value);
      }
    }

    public Nullable<bool> ClearBaseGenres
    {
      get
      {
        return this._ClearBaseGenres;
      }
      set
      {
        this._ClearBaseGenres = value;
      }
    }

    public IList<string> AddGenres
    {
      get
      {
        return this._AddGenres;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddGenres = new List<string>(value);
      }
    }

    public IList<string> RemoveGenres
    {
      get
      {
        return this._RemoveGenres;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveGenres = new List<string>(value);
      }
    }

    public Nullable<bool> ClearBaseBiography
    {
      get
      {
        return this._ClearBaseBiography;
      }
      set
      {
        this._ClearBaseBiography = value;
      }
    }

    public Eldelin.Msg.Metadata.Biography Biography
    {
      get
      {
        return this._Biography;
      }
      set
      {
        this._Biography = value;
      }
    }

    public Nullable<bool> ClearBaseClassicalBiography
    {
      get
      {
        return this._ClearBaseClassicalBiography;
      }
      set
      {
        this._ClearBaseClassicalBiography = value;
      }
    }

    public Eldelin.Msg.Metadata.Biography ClassicalBiography
    {
      get
      {
        return this._ClassicalBiography;
      }
      set
      {
        this._ClassicalBiography = value;
      }
    }

    public Nullable<bool> ClearBaseImageIds
    {
      get
      {
        return this._ClearBaseImageIds;
      }
      set
      {
        this._ClearBaseImageIds = value;
      }
    }

    public IList<long> AddImageIds
    {
      get
      {
        return this._AddImageIds;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddImageIds = new List<long>(value);
      }
    }

    public IList<long> RemoveImageIds
    {
      get
      {
        return this._RemoveImageIds;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveImageIds = new List<long>(value);
      }
    }

    public Nullable<bool> ClearBaseMainImageId
    {
      get
      {
        return this._ClearBaseMainImageId;
      }
      set
      {
        this._ClearBaseMainImageId = value;
      }
    }

    public Nullable<long> MainImageId
    {
      get
      {
        return this._MainImageId;
      }
      set
      {
        this._MainImageId = value;
      }
    }

    public Nullable<bool> ClearBaseRelatedUrls
    {
      get
      {
        return this._ClearBaseRelatedUrls;
      }
      set
      {
        this._ClearBaseRelatedUrls = value;
      }
    }

    public IList<Eldelin.Msg.Metadata.RelatedUrl> AddRelatedUrls
    {
      get
      {
        return this._AddRelatedUrls;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddRelatedUrls = new List<Eldelin.Msg.Metadata.RelatedUrl>(value);
      }
    }

    public IList<Eldelin.Msg.Metadata.RelatedUrl> RemoveRelatedUrls
    {
      get
      {
        return this._RemoveRelatedUrls;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveRelatedUrls = new List<Eldelin.Msg.Metadata.RelatedUrl>(value);
      }
    }

    public Nullable<bool> ClearBaseRelationships
    {
      get
      {
        return this._ClearBaseRelationships;
      }
      set
      {
        this._ClearBaseRelationships = value;
      }
    }

    public IList<Eldelin.Msg.Metadata.PerformerRelationship> AddRelationships
    {
      get
      {
        return this._AddRelationships;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddRelationships = new List<Eldelin.Msg.Metadata.PerformerRelationship>(value);
      }
    }

    public IList<Eldelin.Msg.Metadata.PerformerRelationship> RemoveRelationships
    {
      get
      {
        return this._RemoveRelationships;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveRelationships = new List<Eldelin.Msg.Metadata.PerformerRelationship>(value);
      }
    }

    public Nullable<bool> IsClassicalComposer
    {
      get
      {
        return this._IsClassicalComposer;
      }
      set
      {
        this._IsClassicalComposer = value;
      }
    }

    public Nullable<System.Sooid> PerformerMapping
    {
      get
      {
        return this._PerformerMapping;
      }
      set
      {
        this._PerformerMapping = value;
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
      // Dispatches on the first letter and then compares full names, so a new field must go under
      // the case of its own initial. Country and ClassicalBiography sit in case 'C' among the
      // ClearBase flags, and Timestamp, Type and Tags share case 'T'. An empty name throws
      // IndexOutOfRangeException, and each cast unboxes, so a boxed int for a long field throws
      // InvalidCastException.
      switch (name[0])
      {
      case 'P':
        if (name == "PerformerId")
        {
          this.PerformerId = (System.Sooid)value;
          return;
        }
        else if (name == "PerformerMapping")
        {
          this.PerformerMapping = (System.Sooid)value;
          return;
        }
        break;
      case 'T':
        if (name == "Timestamp")
        {
          this.Timestamp = (long)value;
          return;
        }
        else if (name == "Type")
        {
          // Parsing is handed to EnumHelper, which receives the unknown-field store by reference.
          this.Type = EnumHelper.SetFieldParse<Eldelin.Msg.Metadata.PerformerType>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "Tags")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._Tags.Add((string)value);
          return;
        }
        break;
      case 'N':
        if (name == "Name")
        {
          this.Name = (string)value;
          return;
        }
        break;
      case 'C':
        if (name == "ClearBaseLastFirstName")
        {
          this.ClearBaseLastFirstName = (bool)value;
          return;
        }
        else if (name == "ClearBaseType")
        {
          this.ClearBaseType = (bool)value;
          return;
        }
        else if (name == "ClearBaseAlsoKnownAs")
        {
          this.ClearBaseAlsoKnownAs = (bool)value;
          return;
        }
        else if (name == "ClearBaseBirthDate")
        {
          this.ClearBaseBirthDate = (bool)value;
          return;
        }
        else if (name == "ClearBaseBirthPlace")
        {
          this.ClearBaseBirthPlace = (bool)value;
          return;
        }
        else if (name == "ClearBaseDeathDate")
        {
          this.ClearBaseDeathDate = (bool)value;
          return;
        }
        else if (name == "ClearBaseDeathPlace")
        {
          this.ClearBaseDeathPlace = (bool)value;
          return;
        }
        else if (name == "ClearBaseCountry")
        {
          this.ClearBaseCountry = (bool)value;
          return;
        }
        else if (name == "Country")
        {
          this.Country = (string)value;
          return;
        }
        else if (name == "ClearBaseYearsActive")
        {
          this.ClearBaseYearsActive = (bool)value;
          return;
        }
        else if (name == "ClearBaseGenres")
        {
          this.ClearBaseGenres = (bool)value;
          return;
        }
        else if (name == "ClearBaseBiography")
        {
          this.ClearBaseBiography = (bool)value;
          return;
        }
        else if (name == "ClearBaseClassicalBiography")
        {
          this.ClearBaseClassicalBiography = (bool)value;
          return;
        }
        else if (name == "ClassicalBiography")
        {
          // Assigning here replaces any instance MakeObjectField created earlier for the same
          // name.
          this.ClassicalBiography = (Eldelin.Msg.Metadata.Biography)value;
          return;
        }
        else if (name == "ClearBaseImageIds")
        {
          this.ClearBaseImageIds = (bool)value;
          return;
        }
        else if (name == "ClearBaseMainImageId")
        {
          this.ClearBaseMainImageId = (bool)value;
          return;
        }
        else if (name == "ClearBaseRelatedUrls")
        {
          this.ClearBaseRelatedUrls = (bool)value;
          return;
        }
        else if (name == "ClearBaseRelationships")
        {
          this.ClearBaseRelationships = (bool)value;
          return;
        }
        break;
      case 'L':
        if (name == "LastFirstName")
        {
          this.LastFirstName = (string)value;
          return;
        }
        break;
      case 'A':
        if (name == "AddAlsoKnownAs")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._AddAlsoKnownAs.Add((string)value);
          return;
        }
        else if (name == "AddGenres")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._AddGenres.Add((string)value);
          return;
        }
        else if (name == "AddImageIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._AddImageIds.Add((long)value);
          return;
        }
        else if (name == "AddRelatedUrls")
        {
          // Object list elements arrive either here, already built, or through MakeObjectField,
          // which appends an empty element. Both paths add to the same list, so mixing them keeps
          // arrival order.
          this._AddRelatedUrls.Add((Eldelin.Msg.Metadata.RelatedUrl)value);
          return;
        }
        else if (name == "AddRelationships")
        {
          this._AddRelationships.Add((Eldelin.Msg.Metadata.PerformerRelationship)value);
          return;
        }
        break;
      case 'R':
        if (name == "RemoveAlsoKnownAs")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._RemoveAlsoKnownAs.Add((string)value);
          return;
        }
        else if (name == "RemoveGenres")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._RemoveGenres.Add((string)value);
          return;
        }
        else if (name == "RemoveImageIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._RemoveImageIds.Add((long)value);
          return;
        }
        else if (name == "RemoveRelatedUrls")
        {
          this._RemoveRelatedUrls.Add((Eldelin.Msg.Metadata.RelatedUrl)value);
          return;
        }
        else if (name == "RemoveRelationships")
        {
          this._RemoveRelationships.Add((Eldelin.Msg.Metadata.PerformerRelationship)value);
          return;
        }
        break;
      case 'B':
        if (name == "BirthDate")
        {
          // The cast expects the aliased message DateTime, not System.DateTime; a boxed
          // System.DateTime throws InvalidCastException because casting from object applies no
          // conversion.
          this.BirthDate = (DateTime)value;
          return;
        }
        else if (name == "BirthPlace")
        {
          this.BirthPlace = (string)value;
          return;
        }
        else if (name == "Biography")
        {
          this.Biography = (Eldelin.Msg.Metadata.Biography)value;
          return;
        }
        break;
      case 'D':
        if (name == "DeathDate")
        {
          this.DeathDate = (DateTime)value;
          return;
        }
        else if (name == "DeathPlace")
        {
          this.DeathPlace = (string)value;
          return;
        }
        break;
      case 'Y':
        if (name == "YearsActive")
        {
          // YearsActive has no Add or Remove prefix, so each element simply appends to the one
          // list.
          this._YearsActive.Add((Eldelin.Msg.Metadata.YearRange)value);
          return;
        }
        break;
      case 'M':
        if (name == "MainImageId")
        {
          this.MainImageId = (long)value;
          return;
        }
        break;
      case 'I':
        if (name == "IsClassicalComposer")
        {
          this.IsClassicalComposer = (bool)value;
          return;
        }
        break;
      }
      // Reached for any name not matched above, including a known name in different case. The
      // value is stored unchanged, without a cast.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new PerformerOverlay();
      // The flag travels only through the setter, so a clone of an overlay with no PerformerId
      // fails Validate just as the source does.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.PerformerId = this.PerformerId;
      tgt.Timestamp = this.Timestamp;
      tgt.Name = this.Name;
      tgt.ClearBaseLastFirstName = this.ClearBaseLastFirstName;
      tgt.LastFirstName = this.LastFirstName;
      tgt.ClearBaseType = this.ClearBaseType;
      tgt.Type = this.Type;
      tgt.ClearBaseAlsoKnownAs = this.ClearBaseAlsoKnownAs;
      // The target's lists were created by its constructor, so items are appended through its
      // getters. Strings and longs are copied as they are, while message elements below are cloned
      // one by one.
      foreach (var item in this._AddAlsoKnownAs)
        tgt.AddAlsoKnownAs.Add(item);
      foreach (var item in this._RemoveAlsoKnownAs)
        tgt.RemoveAlsoKnownAs.Add(item);
      tgt.ClearBaseBirthDate = this.ClearBaseBirthDate;
      // Nested messages are cloned, so later edits to the copy do not reach the source, and a null
      // one stays null in the target.
      if (this._BirthDate != null)
        tgt.BirthDate = (DateTime)this.BirthDate.Clone();
      tgt.ClearBaseBirthPlace = this.ClearBaseBirthPlace;
      tgt.BirthPlace = this.BirthPlace;
      tgt.ClearBaseDeathDate = this.ClearBaseDeathDate;
      if (this._DeathDate != null)
        tgt.DeathDate = (DateTime)this.DeathDate.Clone();
      tgt.ClearBaseDeathPlace = this.ClearBaseDeathPlace;
      tgt.DeathPlace = this.DeathPlace;
      tgt.ClearBaseCountry = this.ClearBaseCountry;
      tgt.Country = this.Country;
      tgt.ClearBaseYearsActive = this.ClearBaseYearsActive;
      // Each YearRange is cloned, so the two objects never share a range instance; the same holds
      // for the URL and relationship lists below.
      foreach (var item in this._YearsActive)
        tgt.YearsActive.Add((Eldelin.Msg.Metadata.YearRange)item.Clone());
      tgt.ClearBaseGenres = this.ClearBaseGenres;
      foreach (var item in this._AddGenres)
        tgt.AddGenres.Add(item);
      foreach (var item in this._RemoveGenres)
        tgt.RemoveGenres.Add(item);
      tgt.ClearBaseBiography = this.ClearBaseBiography;
      if (this._Biography != null)
        tgt.Biography = (Eldelin.Msg.Metadata.Biography)this.Biography.Clone();
      tgt.ClearBaseClassicalBiography = this.ClearBaseClassicalBiography;
      if (this._ClassicalBiography != null)
        tgt.ClassicalBiography = (Eldelin.Msg.Metadata.Biography)this.ClassicalBiography.Clone();
      tgt.ClearBaseImageIds = this.ClearBaseImageIds;
      foreach (var item in this._AddImageIds)
        tgt.AddImageIds.Add(item);
      foreach (var item in this._RemoveImageIds)
        tgt.RemoveImageIds.Add(item);
      tgt.ClearBaseMainImageId = this.ClearBaseMainImageId;
      tgt.MainImageId = this.MainImageId;
      tgt.ClearBaseRelatedUrls = this.ClearBaseRelatedUrls;
      foreach (var item in this._AddRelatedUrls)
        tgt.AddRelatedUrls.Add((Eldelin.Msg.Metadata.RelatedUrl)item.Clone());
      foreach (var item in this._RemoveRelatedUrls)
        tgt.RemoveRelatedUrls.Add((Eldelin.Msg.Metadata.RelatedUrl)item.Clone());
      tgt.ClearBaseRelationships = this.ClearBaseRelationships;
      foreach (var item in this._AddRelationships)
        tgt.AddRelationships.Add((Eldelin.Msg.Metadata.PerformerRelationship)item.Clone());
      foreach (var item in this._RemoveRelationships)
        tgt.RemoveRelationships.Add((Eldelin.Msg.Metadata.PerformerRelationship)item.Clone());
      tgt.IsClassicalComposer = this.IsClassicalComposer;
      tgt.PerformerMapping = this.PerformerMapping;
      foreach (var item in this._Tags)
        tgt.Tags.Add(item);
      // The unknown-field store is cloned last; when the source has none, the target's also stays
      // null.
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Always written, with the default id if it was never assigned; Validate, not Serialize,
      // rejects that case.
      writer.WriteField("PerformerId", this._PerformerId);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._Name != null)
        writer.WriteField("Name", this._Name);
      if (this._ClearBaseLastFirstName.HasValue)
        writer.WriteField("ClearBaseLastFirstName", this._ClearBaseLastFirstName.Value);
      if (this._LastFirstName != null)
        writer.WriteField("LastFirstName", this._LastFirstName);
      if (this._ClearBaseType.HasValue)
        writer.WriteField("ClearBaseType", this._ClearBaseType.Value);
      // The enum is written by name rather than by number, and a value named Messaging_Unknown is
      // left out, so a reader sees Type as absent.
      if (this._Type.HasValue && this._Type.Value.ToString() != "Messaging_Unknown")
        writer.WriteField("Type", this._Type.Value.ToString());
      if (this._ClearBaseAlsoKnownAs.HasValue)
        writer.WriteField("ClearBaseAlsoKnownAs", this._ClearBaseAlsoKnownAs.Value);
      // Arrays are always wrapped in BeginArray and EndArray, even when empty, while scalars and
      // nested objects are left out when null. Each element is written under the array's own name.
      writer.BeginArray("AddAlsoKnownAs");
      foreach (var item in this._AddAlsoKnownAs)
        writer.WriteField("AddAlsoKnownAs", item);
      writer.EndArray("AddAlsoKnownAs");
      writer.BeginArray("RemoveAlsoKnownAs");
      foreach (var item in this._RemoveAlsoKnownAs)
        writer.WriteField("RemoveAlsoKnownAs", item);
      writer.EndArray("RemoveAlsoKnownAs");
      if (this._ClearBaseBirthDate.HasValue)
        writer.WriteField("ClearBaseBirthDate", this._ClearBaseBirthDate.Value);
      if (this._BirthDate != null)
        writer.WriteObject("BirthDate", this._BirthDate);
      if (this._ClearBaseBirthPlace.HasValue)
        writer.WriteField("ClearBaseBirthPlace", this._ClearBaseBirthPlace.Value);
      if (this._BirthPlace != null)
        writer.WriteField("BirthPlace", this._BirthPlace);
      if (this._ClearBaseDeathDate.HasValue)
        writer.WriteField("ClearBaseDeathDate", this._ClearBaseDeathDate.Value);
      if (this._DeathDate != null)
        writer.WriteObject("DeathDate", this._DeathDate);
      if (this._ClearBaseDeathPlace.HasValue)
        writer.WriteField("ClearBaseDeathPlace", this._ClearBaseDeathPlace.Value);
      if (this._DeathPlace != null)
        writer.WriteField("DeathPlace", this._DeathPlace);
      if (this._ClearBaseCountry.HasValue)
        writer.WriteField("ClearBaseCountry", this._ClearBaseCountry.Value);
      if (this._Country != null)
        writer.WriteField("Country", this._Country);
      if (this._ClearBaseYearsActive.HasValue)
        writer.WriteField("ClearBaseYearsActive", this._ClearBaseYearsActive.Value);
      // Each range is a nested message, so elements go through WriteObject rather than WriteField.
      writer.BeginArray("YearsActive");
      foreach (var item in this._YearsActive)
        writer.WriteObject("YearsActive", item);
      writer.EndArray("YearsActive");
      if (this._ClearBaseGenres.HasValue)
        writer.WriteField("ClearBaseGenres", this._ClearBaseGenres.Value);
      writer.BeginArray("AddGenres");
      foreach (var item in this._AddGenres)
        writer.WriteField("AddGenres", item);
      writer.EndArray("AddGenres");
      writer.BeginArray("RemoveGenres");
      foreach (var item in this._RemoveGenres)
        writer.WriteField("RemoveGenres", item);
      writer.EndArray("RemoveGenres");
      if (this._ClearBaseBiography.HasValue)
        writer.WriteField("ClearBaseBiography", this._ClearBaseBiography.Value);
      if (this._Biography != null)
        writer.WriteObject("Biography", this._Biography);
      if (this._ClearBaseClassicalBiography.HasValue)
        writer.WriteField("ClearBaseClassicalBiography", this._ClearBaseClassicalBiography.Value);
      if (this._ClassicalBiography != null)
        writer.WriteObject("ClassicalBiography", this._ClassicalBiography);
      if (this._ClearBaseImageIds.HasValue)
        writer.WriteField("ClearBaseImageIds", this._ClearBaseImageIds.Value);
      writer.BeginArray("AddImageIds");
      foreach (var item in this._AddImageIds)
        writer.WriteField("AddImageIds", item);
      writer.EndArray("AddImageIds");
      writer.BeginArray("RemoveImageIds");
      foreach (var item in this._RemoveImageIds)
        writer.WriteField("RemoveImageIds", item);
      writer.EndArray("RemoveImageIds");
      if (this._ClearBaseMainImageId.HasValue)
        writer.WriteField("ClearBaseMainImageId", this._ClearBaseMainImageId.Value);
      if (this._MainImageId.HasValue)
        writer.WriteField("MainImageId", this._MainImageId.Value);
      if (this._ClearBaseRelatedUrls.HasValue)
        writer.WriteField("ClearBaseRelatedUrls", this._ClearBaseRelatedUrls.Value);
      writer.BeginArray("AddRelatedUrls");
      foreach (var item in this._AddRelatedUrls)
        writer.WriteObject("AddRelatedUrls", item);
      writer.EndArray("AddRelatedUrls");
      writer.BeginArray("RemoveRelatedUrls");
      foreach (var item in this._RemoveRelatedUrls)
        writer.WriteObject("RemoveRelatedUrls", item);
      writer.EndArray("RemoveRelatedUrls");
      if (this._ClearBaseRelationships.HasValue)
        writer.WriteField("ClearBaseRelationships", this._ClearBaseRelationships.Value);
      writer.BeginArray("AddRelationships");
      foreach (var item in this._AddRelationships)
        writer.WriteObject("AddRelationships", item);
      writer.EndArray("AddRelationships");
      writer.BeginArray("RemoveRelationships");
      foreach (var item in this._RemoveRelationships)
        writer.WriteObject("RemoveRelationships", item);
      writer.EndArray("RemoveRelationships");
      if (this._IsClassicalComposer.HasValue)
        writer.WriteField("IsClassicalComposer", this._IsClassicalComposer.Value);
      if (this._PerformerMapping.HasValue)
        writer.WriteField("PerformerMapping", this._PerformerMapping.Value);
      // Tags is written as an array even when empty, matching the other lists.
      writer.BeginArray("Tags");
      foreach (var item in this._Tags)
        writer.WriteField("Tags", item);
      writer.EndArray("Tags");
      // Unknown fields come after all known ones.
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // For a single nested field, each call replaces what was there with a fresh empty object and
      // returns it for the reader to fill, so a second BirthDate discards the first.
      if (name == "BirthDate")
      {
        this._BirthDate = new DateTime();
        return this._BirthDate;
      }
      if (name == "DeathDate")
      {
        this._DeathDate = new DateTime();
        return this._DeathDate;
      }
      // For list fields a new empty element is appended and returned, so three calls produce three
      // elements in call order.
      if (name == "YearsActive")
      {
        var tmp = new Eldelin.Msg.Metadata.YearRange();
        this._YearsActive.Add(tmp);
        return tmp;
      }
      if (name == "Biography")
      {
        this._Biography = new Eldelin.Msg.Metadata.Biography();
        return this._Biography;
      }
      if (name == "ClassicalBiography")
      {
        this._ClassicalBiography = new Eldelin.Msg.Metadata.Biography();
        return this._ClassicalBiography;
      }
      if (name == "AddRelatedUrls")
      {
        var tmp = new Eldelin.Msg.Metadata.RelatedUrl();
        this._AddRelatedUrls.Add(tmp);
        return tmp;
      }
      if (name == "RemoveRelatedUrls")
      {
        var tmp = new Eldelin.Msg.Metadata.RelatedUrl();
        this._RemoveRelatedUrls.Add(tmp);
        return tmp;
      }
      if (name == "AddRelationships")
      {
        var tmp = new Eldelin.Msg.Metadata.PerformerRelationship();
        this._AddRelationships.Add(tmp);
        return tmp;
      }
      if (name == "RemoveRelationships")
      {
        var tmp = new Eldelin.Msg.Metadata.PerformerRelationship();
        this._RemoveRelationships.Add(tmp);
        return tmp;
      }
      // Unmatched names, including the string and long lists such as AddAlsoKnownAs, are routed to
      // the unknown-field store.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // A missing id is reported first, and nested messages are checked only once it is present.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/PerformerId is missing", prefix));
      if (this._BirthDate != null)
        this._BirthDate.Validate(prefix + "/BirthDate");
      if (this._DeathDate != null)
        this._DeathDate.Validate(prefix + "/DeathDate");
      // All elements of a list share one path such as prefix/YearsActive, so the message does not
      // show which index failed; the first element that throws stops the loop.
      foreach (var item in this._YearsActive)
        item.Validate(prefix + "/YearsActive");
      if (this._Biography != null)
        this._Biography.Validate(prefix + "/Biography");
      if (this._ClassicalBiography != null)
        this._ClassicalBiography.Validate(prefix + "/ClassicalBiography");
      foreach (var item in this._AddRelatedUrls)
        item.Validate(prefix + "/AddRelatedUrls");
      foreach (var item in this._RemoveRelatedUrls)
        item.Validate(prefix + "/RemoveRelatedUrls");
      foreach (var item in this._AddRelationships)
        item.Validate(prefix + "/AddRelationships");
      foreach (var item in this._RemoveRelationships)
        item.Validate(prefix + "/RemoveRelationships");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // Strings, nullables and nested messages go back to null, while lists are emptied in place
      // so lists already taken from the getters stay attached to this object. Because _setFlag0
      // survives, Validate still passes after Clear if PerformerId had been set, even though the
      // id is now the default.
      this._PerformerId = default(System.Sooid);
      this._Timestamp = default(Nullable<long>);
      this._Name = null;
      this._ClearBaseLastFirstName = default(Nullable<bool>);
      this._LastFirstName = null;
      this._ClearBaseType = default(Nullable<bool>);
      this._Type = default(Nullable<Eldelin.Msg.Metadata.PerformerType>);
      this._ClearBaseAlsoKnownAs = default(Nullable<bool>);
      this._AddAlsoKnownAs.Clear();
      this._RemoveAlsoKnownAs.Clear();
      this._ClearBaseBirthDate = default(Nullable<bool>);
      this._BirthDate = null;
      this._ClearBaseBirthPlace = default(Nullable<bool>);
      this._BirthPlace = null;
      this._ClearBaseDeathDate = default(Nullable<bool>);
      this._DeathDate = null;
      this._ClearBaseDeathPlace = default(Nullable<bool>);
      this._DeathPlace = null;
      this._ClearBaseCountry = default(Nullable<bool>);
      this._Country = null;
      this._ClearBaseYearsActive = default(Nullable<bool>);
      this._YearsActive.Clear();
      this._ClearBaseGenres = default(Nullable<bool>);
      this._AddGenres.Clear();
      this._RemoveGenres.Clear();
      this._ClearBaseBiography = default(Nullable<bool>);
      this._Biography = null;
      this._ClearBaseClassicalBiography = default(Nullable<bool>);
      this._ClassicalBiography = null;
      this._ClearBaseImageIds = default(Nullable<bool>);
      this._AddImageIds.Clear();
      this._RemoveImageIds.Clear();
      this._ClearBaseMainImageId = default(Nullable<bool>);
      this._MainImageId = default(Nullable<long>);
      this._ClearBaseRelatedUrls = default(Nullable<bool>);
      this._AddRelatedUrls.Clear();
      this._RemoveRelatedUrls.Clear();
      this._ClearBaseRelationships = default(Nullable<bool>);
      this._AddRelationships.Clear();
      this._RemoveRelationships.Clear();
      this._IsClassicalComposer = default(Nullable<bool>);
      this._PerformerMapping = default(Nullable<System.Sooid>);
      this._Tags.Clear();
    }
  }
}
