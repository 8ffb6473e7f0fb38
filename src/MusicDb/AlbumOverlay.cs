/*
 * Holds a set of optional album fields, most paired with a nullable ClearBase or PreferLocal flag,
 * and many lists kept as Add and Remove pairs. Serialize always writes AlbumId and writes other
 * fields only when they hold a value, one field per list element. SetField and MakeObjectField
 * take fields back by name, replacing single values and appending list elements, and keep
 * unmatched names in a DynamicMessage made on first use. AlbumId is the one required field,
 * tracked by a set bit that Validate checks and Clone carries over. Clone deep-copies nested
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// TrackOverlay.
  /// </summary>
  public class AlbumOverlay : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Made on the first field name that SetField or MakeObjectField doesn't recognise, and never
    /// set back to null by this class. Serialize writes its fields after all the known ones, so an
    /// unknown field that was read in is written out again, and its presence alone makes
    /// HasUnknownFields true.
    /// </summary>
    DynamicMessage _dynamicmessage;
    /// <summary>
    /// The only non-nullable scalar field; its default value can't tell assigned from unassigned,
    /// which is what the bit in _setFlag0 is for.
    /// </summary>
    System.Sooid _AlbumId;
    /// <summary>
    /// Nullable fields use null for absent: Serialize skips them, SetField fills them, and Clone
    /// and Clear carry the null over or restore it.
    /// </summary>
    Nullable<long> _Timestamp;
    Nullable<bool> _ClearBaseMetadataAlbumId;
    Nullable<System.Sooid> _MetadataAlbumId;
    string _Title;
    Nullable<bool> _PreferLocalTitle;
    string _PerformedBy;
    Nullable<bool> _PreferLocalPerformedBy;
    Nullable<bool> _ClearBaseLastFirstPerformedBySortKey;
    string _LastFirstPerformedBySortKey;
    Nullable<bool> _ClearBaseMainPerformerIds;
    /// <summary>
    /// List fields start empty and never become null afterwards, because the setters store a copy
    /// and Clear empties them in place; Serialize, Clone and Validate therefore iterate them
    /// without null checks.
    /// </summary>
    IList<System.Sooid> _AddMainPerformerIds = new List<System.Sooid>();
    IList<System.Sooid> _RemoveMainPerformerIds = new List<System.Sooid>();
    Nullable<bool> _ClearBaseType;
    Nullable<Eldelin.Msg.Metadata.AlbumType> _Type;
    Nullable<bool> _ClearBaseOriginalReleaseDate;
    /// <summary>
    /// DateTime here is the aliased message type, not System.DateTime. It is a reference that stays
    /// null until assigned or until MakeObjectField makes one during a read, and it is written,
    /// cloned and validated as a nested message.
    /// </summary>
    DateTime _OriginalReleaseDate;
    Nullable<bool> _PreferLocalOriginalReleaseDate;
    Nullable<bool> _ClearBaseReleaseDate;
    DateTime _ReleaseDate;
    Nullable<bool> _PreferLocalReleaseDate;
    Nullable<bool> _ClearBaseRecordingStartDate;
    DateTime _RecordingStartDate;
    Nullable<bool> _ClearBaseRecordingEndDate;
    DateTime _RecordingEndDate;
    Nullable<bool> _ClearBaseCountry;
    string _Country;
    Nullable<bool> _PreferLocalCountry;
    Nullable<bool> _ClearBaseCatalogNumber;
    string _CatalogNumber;
    Nullable<bool> _PreferLocalCatalogNumber;
    Nullable<bool> _ClearBaseProductCode;
    string _ProductCode;
    Nullable<bool> _PreferLocalProductCode;
    Nullable<bool> _ClearBaseVersion;
    string _Version;
    Nullable<bool> _ClearBaseLabels;
    IList<string> _AddLabels = new List<string>();
    IList<string> _RemoveLabels = new List<string>();
    Nullable<bool> _PreferLocalLabels;
    Nullable<bool> _ClearBaseGenres;
    IList<string> _AddGenres = new List<string>();
    IList<string> _RemoveGenres = new List<string>();
    Nullable<bool> _ClearBaseCredits;
    IList<Eldelin.Msg.Metadata.Credit> _AddCredits = new List<Eldelin.Msg.Metadata.Credit>();
    IList<Eldelin.Msg.Metadata.Credit> _RemoveCredits = new List<Eldelin.Msg.Metadata.Credit>();
    Nullable<bool> _ClearBaseRelationships;
    IList<Eldelin.Msg.Metadata.AlbumRelationship> _AddRelationships = new List<Eldelin.Msg.Metadata.AlbumRelationship>();
    IList<Eldelin.Msg.Metadata.AlbumRelationship> _RemoveRelationships = new List<Eldelin.Msg.Metadata.AlbumRelationship>();
    Nullable<bool> _ClearBaseImageIds;
    IList<long> _AddImageIds = new List<long>();
    IList<long> _RemoveImageIds = new List<long>();
    Nullable<bool> _ClearBaseMainImageId;
    Nullable<long> _MainImageId;
    Nullable<bool> _ClearBasePreferLocalMainImage;
    Nullable<bool> _PreferLocalMainImage;
    Nullable<bool> _ClearBaseReview;
    /// <summary>
    /// A nested message like the date fields: when not null it is written through WriteObject,
    /// cloned, validated and checked for unknown fields.
    /// </summary>
    Eldelin.Msg.Metadata.Review _Review;
    Nullable<bool> _ClearBaseRating;
    Nullable<int> _Rating;
    Nullable<bool> _ClearBaseIsPick;
    Nullable<bool> _IsPick;
    Nullable<bool> _ClearBaseIsLive;
    Nullable<bool> _IsLive;
    Nullable<bool> _ClearBaseIsCompilation;
    Nullable<bool> _IsCompilation;
    Nullable<bool> _ClearBaseIsBootleg;
    Nullable<bool> _IsBootleg;
    Nullable<bool> _ClearBaseContainsExplicitContent;
    Nullable<bool> _ContainsExplicitContent;
    Nullable<bool> _ClearBasePerformanceGrouping;
    Nullable<bool> _PreferLocalPerformanceGrouping;
    Nullable<bool> _ClearBaseDuplicateOf;
    Nullable<System.Sooid> _DuplicateOf;
    Nullable<bool> _IsUserHidden;
    /// <summary>
    /// Each disc is a nested DiscOverlay; during a read, MakeObjectField appends an empty one for
    /// each Discs field, and the reader then fills it.
    /// </summary>
    IList<DiscOverlay> _Discs = new List<DiscOverlay>();
    IList<string> _Tags = new List<string>();
    /// <summary>
    /// One bit per required field (AlbumId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// Leaves every nullable field null, every list empty and the AlbumId bit clear, so Validate
    /// throws on a new instance until AlbumId is assigned.
    /// </summary>
    public AlbumOverlay()
    {
    }

    class Singleton
    {
      /// <summary>
      /// The explicit static constructor keeps the runtime from marking the type beforefieldinit,
      /// so the shared instance is built on first use of Empty.
      /// </summary>
      static Singleton() { }
      internal static readonly AlbumOverlay Instance = new AlbumOverlay();
    }

    /// <summary>
    /// Every caller gets the same mutable instance, so a field set on it is seen by every other
    /// user of Empty.
    /// </summary>
    public static AlbumOverlay Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True when unknown fields are kept here or anywhere below: the dynamic message, any non-null
    /// date or Review, or any element of the credit, relationship and disc lists. &amp;&amp; binds
    /// tighter than ||, so each null check guards only its own field. Example: a disc holding one
    /// unknown field makes the album report true even though this level has none. The trailing
    /// false only closes the chain.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._OriginalReleaseDate != null) && this._OriginalReleaseDate.HasUnknownFields ||
          (this._ReleaseDate != null) && this._ReleaseDate.HasUnknownFields ||
          (this._RecordingStartDate != null) && this._RecordingStartDate.HasUnknownFields ||
          (this._RecordingEndDate != null) && this._RecordingEndDate.HasUnknownFields ||
          (this._Review != null) && this._Review.HasUnknownFields ||
          this._AddCredits.Any(x => x.HasUnknownFields) ||
          this._RemoveCredits.Any(x => x.HasUnknownFields) ||
          this._AddRelationships.Any(x => x.HasUnknownFields) ||
          this._RemoveRelationships.Any(x => x.HasUnknownFields) ||
          this._Discs.Any(x => x.HasUnknownFields) ||
      false;

    /// <summary>
    /// Returns the default Sooid when never assigned; only the setter marks the field present.
    /// </summary>
    public System.Sooid AlbumId
    {
      get
      {
        return this._AlbumId;
      }
      set
      {
        // Bit 0x01 stands for AlbumId, and Validate and Clone test it. SetField goes through this
        // setter, so an AlbumId that was read in sets the bit too.
        this._setFlag0 |= 0x01;
        this._AlbumId = value;
      }
    }

    /// <summary>
    /// Written as a Long field when it has a value; SetField unboxes it with (long), so a boxed int
    /// would throw InvalidCastException.
    /// </summary>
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

    /// <summary>
    /// Stored and written independently of MetadataAlbumId; nothing in this class reads a ClearBase
    /// or PreferLocal flag to change another field.
    /// </summary>
    public Nullable<bool> ClearBaseMetadataAlbumId
    {
      get
      {
        return this._ClearBaseMetadataAlbumId;
      }
      set
      {
        this._ClearBaseMetadataAlbumId = value;
      }
    }

    public Nullable<System.Sooid> MetadataAlbumId
    {
      get
      {
        return this._MetadataAlbumId;
      }
      set
      {
        this._MetadataAlbumId = value;
      }
    }

    /// <summary>
    /// A null Title is left out by Serialize; an empty string is not null, so it is written and
    /// read back.
    /// </summary>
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

    public string PerformedBy
    {
      get
      {
        return this._PerformedBy;
      }
      set
      {
        this._PerformedBy = value;
      }
    }

    public Nullable<bool> PreferLocalPerformedBy
    {
      get
      {
        return this._PreferLocalPerformedBy;
      }
      set
      {
        this._PreferLocalPerformedBy = value;
      }
    }

    public Nullable<bool> ClearBaseLastFirstPerformedBySortKey
    {
      get
      {
        return this._ClearBaseLastFirstPerformedBySortKey;
      }
      set
      {
        this._ClearBaseLastFirstPerformedBySortKey = value;
      }
    }

    public string LastFirstPerformedBySortKey
    {
      get
      {
        return this._LastFirstPerformedBySortKey;
      }
      set
      {
        this._LastFirstPerformedBySortKey = value;
      }
    }

    public Nullable<bool> ClearBaseMainPerformerIds
    {
      get
      {
        return this._ClearBaseMainPerformerIds;
      }
      set
      {
        this._ClearBaseMainPerformerIds = value;
      }
    }

    /// <summary>
    /// The getter returns the live list, so items added through it are serialized, cloned and
    /// cleared along with the message.
    /// </summary>
    public IList<System.Sooid> AddMainPerformerIds
    {
      get
      {
        return this._AddMainPerformerIds;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddMainPerformerIds = new List<System.Sooid>(value);
      }
    }

    public IList<System.Sooid> RemoveMainPerformerIds
    {
      get
      {
        return this._RemoveMainPerformerIds;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveMainPerformerIds = new List<System.Sooid>(value);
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

    /// <summary>
    /// Kept as the enum but written as its name string, so it travels as a String field and is
    /// parsed back in SetField.
    /// </summary>
    public Nullable<Eldelin.Msg.Metadata.AlbumType> Type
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

    public Nullable<bool> ClearBaseOriginalReleaseDate
    {
      get
      {
        return this._ClearBaseOriginalReleaseDate;
      }
      set
      {
        this._ClearBaseOriginalReleaseDate = value;
      }
    }

    /// <summary>
    /// May be set to null, which Serialize, Clone and Validate all skip. The getter hands out the
    /// stored instance, so changes made to it show in this message.
    /// </summary>
    public DateTime OriginalReleaseDate
    {
      get
      {
        return this._OriginalReleaseDate;
      }
      set
      {
        this._OriginalReleaseDate = value;
      }
    }

    public Nullable<bool> PreferLocalOriginalReleaseDate
    {
      get
      {
        return this._PreferLocalOriginalReleaseDate;
      }
      set
      {
        this._PreferLocalOriginalReleaseDate = value;
      }
    }

    public Nullable<bool> ClearBaseReleaseDate
    {
      get
      {
        return this._ClearBaseReleaseDate;
      }
      set
      {
        this._ClearBaseReleaseDate = value;
      }
    }

    public DateTime ReleaseDate
    {
      get
      {
        return this._ReleaseDate;
      }
      set
      {
        this._ReleaseDate = value;
      }
    }

    public Nullable<bool> PreferLocalReleaseDate
    {
      get
      {
        return this._PreferLocalReleaseDate;
      }
      set
      {
        this._PreferLocalReleaseDate = value;
      }
    }

    public Nullable<bool> ClearBaseRecordingStartDate
    {
      get
      {
        return this._ClearBaseRecordingStartDate;
      }
      set
      {
        this._ClearBaseRecordingStartDate = value;
      }
    }

    public DateTime RecordingStartDate
    {
      get
      {
        return this._RecordingStartDate;
      }
      set
      {
        this._RecordingStartDate = value;
      }
    }

    public Nullable<bool> ClearBaseRecordingEndDate
    {
      get
      {
        return this._ClearBaseRecordingEndDate;
      }
      set
      {
        this._ClearBaseRecordingEndDate = value;
      }
    }

    public DateTime RecordingEndDate
    {
      get
      {
        return this._RecordingEndDate;
      }
      set
      {
        this._RecordingEndDate = value;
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

    public Nullable<bool> PreferLocalCountry
    {
      get
      {
        return this._PreferLocalCountry;
      }
      set
      {
        this._PreferLocalCountry = value;
      }
    }

    public Nullable<bool> ClearBaseCatalogNumber
    {
      get
      {
        return this._ClearBaseCatalogNumber;
      }
      set
      {
        this._ClearBaseCatalogNumber = value;
      }
    }

    public string CatalogNumber
    {
      get
      {
        return this._CatalogNumber;
      }
      set
      {
        this._CatalogNumber = value;
      }
    }

    public Nullable<bool> PreferLocalCatalogNumber
    {
      get
      {
        return this._PreferLocalCatalogNumber;
      }
      set
      {
        this._PreferLocalCatalogNumber = value;
      }
    }

    public Nullable<bool> ClearBaseProductCode
    {
      get
      {
        return this._ClearBaseProductCode;
      }
      set
      {
        this._ClearBaseProductCode = value;
      }
    }

    public string ProductCode
    {
      get
      {
        return this._ProductCode;
      }
      set
      {
        this._ProductCode = value;
      }
    }

    public Nullable<bool> PreferLocalProductCode
    {
      get
      {
        return this._PreferLocalProductCode;
      }
      set
      {
        this._PreferLocalProductCode = value;
      }
    }

    public Nullable<bool> ClearBaseVersion
    {
      get
      {
        return this._ClearBaseVersion;
      }
      set
      {
        this._ClearBaseVersion = value;
      }
    }

    public string Version
    {
      get
      {
        return this._Version;
      }
      set
      {
        this._Version = value;
      }
    }

    public Nullable<bool> ClearBaseLabels
    {
      get
      {
        return this._ClearBaseLabels;
      }
      set
      {
        this._ClearBaseLabels = value;
      }
    }

    public IList<string> AddLabels
    {
      get
      {
        return this._AddLabels;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddLabels = new List<string>(value);
      }
    }

    public IList<string> RemoveLabels
    {
      get
      {
        return this._RemoveLabels;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveLabels = new List<string>(value);
      }
    }

    public Nullable<bool> PreferLocalLabels
    {
      get
      {
        return this._PreferLocalLabels;
      }
      set
      {
        this._PreferLocalLabels = value;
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

    /// <summary>
    /// Clone, Validate and HasUnknownFields call members on each element without a null check, so a
    /// null credit added here makes them throw NullReferenceException.
    /// </summary>
    public IList<Eldelin.Msg.Metadata.Credit> AddCredits
    {
      get
      {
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

    public IList<Eldelin.Msg.Metadata.AlbumRelationship> AddRelationships
    {
      get
      {
        return this._AddRelationships;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddRelationships = new List<Eldelin.Msg.Metadata.AlbumRelationship>(value);
      }
    }

    public IList<Eldelin.Msg.Metadata.AlbumRelationship> RemoveRelationships
    {
      get
      {
        return this._RemoveRelationships;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveRelationships = new List<Eldelin.Msg.Metadata.AlbumRelationship>(value);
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

    /// <summary>
    /// Image ids are plain longs, written as one Long field per element and unboxed with (long)
    /// when read back.
    /// </summary>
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

    /// <summary>
    /// A ClearBase flag for the PreferLocalMainImage flag itself rather than for a data field; it
    /// is stored, written and cloned like the rest.
    /// </summary>
    public Nullable<bool> ClearBasePreferLocalMainImage
    {
      get
      {
        return this._ClearBasePreferLocalMainImage;
      }
      set
      {
        this._ClearBasePreferLocalMainImage = value;
      }
    }

    public Nullable<bool> PreferLocalMainImage
    {
      get
      {
        return this._PreferLocalMainImage;
      }
      set
      {
        this._PreferLocalMainImage = value;
      }
    }

    public Nullable<bool> ClearBaseReview
    {
      get
      {
        return this._ClearBaseReview;
      }
      set
      {
        this._ClearBaseReview = value;
      }
    }

    public Eldelin.Msg.Metadata.Review Review
    {
      get
      {
        return this._Review;
      }
      set
      {
        this._Review = value;
      }
    }

    public Nullable<bool> ClearBaseRating
    {
      get
      {
        return this._ClearBaseRating;
      }
      set
      {
        this._ClearBaseRating = value;
      }
    }

    /// <summary>
    /// Written as an Int field; SetField unboxes with (int), so the boxed value must be exactly an
    /// int.
    /// </summary>
    public Nullable<int> Rating
    {
      get
      {
        return this._Rating;
      }
      set
      {
        this._Rating = value;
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

    public Nullable<bool> ClearBaseIsCompilation
    {
      get
      {
        return this._ClearBaseIsCompilation;
      }
      set
      {
        this._ClearBaseIsCompilation = value;
      }
    }

    public Nullable<bool> IsCompilation
    {
      get
      {
        return this._IsCompilation;
      }
      set
      {
        this._IsCompilation = value;
      }
    }

    public Nullable<bool> ClearBaseIsBootleg
    {
      get
      {
        return this._ClearBaseIsBootleg;
      }
      set
      {
        this._ClearBaseIsBootleg = value;
      }
    }

    public Nullable<bool> IsBootleg
    {
      get
      {
        return this._IsBootleg;
      }
      set
      {
        this._IsBootleg = value;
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

    public Nullable<bool> ClearBasePerformanceGrouping
    {
      get
      {
        return this._ClearBasePerformanceGrouping;
      }
      set
      {
        this._ClearBasePerformanceGrouping = value;
      }
    }

    public Nullable<bool> PreferLocalPerformanceGrouping
    {
      get
      {
        return this._PreferLocalPerformanceGrouping;
      }
      set
      {
        this._PreferLocalPerformanceGrouping = value;
      }
    }

    public Nullable<bool> ClearBaseDuplicateOf
    {
      get
      {
        return this._ClearBaseDuplicateOf;
      }
      set
      {
        this._ClearBaseDuplicateOf = value;
      }
    }

    public Nullable<System.Sooid> DuplicateOf
    {
      get
      {
        return this._DuplicateOf;
      }
      set
      {
        this._DuplicateOf = value;
      }
    }

    /// <summary>
    /// Unlike most flags here, it has no ClearBase partner; it is stored, cloned, written and
    /// cleared like the others.
    /// </summary>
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

    public IList<DiscOverlay> Discs
    {
      get
      {
        return this._Discs;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._Discs = new List<DiscOverlay>(value);
      }
    }

    /// <summary>
    /// Each tag is written as its own Tags field; a null tag goes out as a Null field and comes
    /// back as a null element.
    /// </summary>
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

    /// <summary>
    /// Called once per field by a reader such as BinaryFieldWriter.ReadFields. A single-valued
    /// field is replaced, so when a name repeats the last value wins. Each cast needs the exact
    /// type, so a value of the wrong type throws InvalidCastException rather than landing in the
    /// dynamic message.
    /// </summary>
    public void SetField(string name, object value)
    {
      // Branching on the first letter narrows the string comparisons; an empty name throws
      // IndexOutOfRangeException here and a null name throws NullReferenceException.
      switch (name[0])
      {
      case 'A':
        // Goes through the property setter rather than the field, so the AlbumId bit is set. Every
        // decode does this, because Serialize writes AlbumId even when it holds the default.
        if (name == "AlbumId")
        {
          this.AlbumId = (System.Sooid)value;
          return;
        }
        else if (name == "AddMainPerformerIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._AddMainPerformerIds.Add((System.Sooid)value);
          return;
        }
        else if (name == "AddLabels")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._AddLabels.Add((string)value);
          return;
        }
        else if (name == "AddGenres")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._AddGenres.Add((string)value);
          return;
        }
        else if (name == "AddCredits")
        {
          // BinaryFieldWriter.ReadFields fills credits through MakeObjectField, so this branch
          // sees only a Credit already built by whoever calls SetField.
          this._AddCredits.Add((Eldelin.Msg.Metadata.Credit)value);
          return;
        }
        else if (name == "AddRelationships")
        {
          this._AddRelationships.Add((Eldelin.Msg.Metadata.AlbumRelationship)value);
          return;
        }
        else if (name == "AddImageIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._AddImageIds.Add((long)value);
          return;
        }
        // A name starting with 'A' that matches none of these leaves the switch and is stored in
        // the dynamic message below; every other letter group works the same way.
        break;
      case 'T':
        if (name == "Timestamp")
        {
          this.Timestamp = (long)value;
          return;
        }
        else if (name == "Title")
        {
          this.Title = (string)value;
          return;
        }
        else if (name == "Type")
        {
          // The value arrives as the writer stored it, a name string when it came from this
          // class's Serialize. EnumHelper.SetFieldParse makes the nullable enum from it and
          // receives _dynamicmessage by reference, the same store the fallback below uses.
          this.Type = EnumHelper.SetFieldParse<Eldelin.Msg.Metadata.AlbumType>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "Tags")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._Tags.Add((string)value);
          return;
        }
        break;
      // Grouping is by first letter alone, so this group also holds Country, CatalogNumber and
      // ContainsExplicitContent; a new field must go under its own first letter, or its name falls
      // through to the dynamic message.
      case 'C':
        if (name == "ClearBaseMetadataAlbumId")
        {
          // (bool) unboxes, so a null value throws NullReferenceException; these flags can't be
          // set back to null through SetField.
          this.ClearBaseMetadataAlbumId = (bool)value;
          return;
        }
        else if (name == "ClearBaseLastFirstPerformedBySortKey")
        {
          this.ClearBaseLastFirstPerformedBySortKey = (bool)value;
          return;
        }
        else if (name == "ClearBaseMainPerformerIds")
        {
          this.ClearBaseMainPerformerIds = (bool)value;
          return;
        }
        else if (name == "ClearBaseType")
        {
          this.ClearBaseType = (bool)value;
          return;
        }
        else if (name == "ClearBaseOriginalReleaseDate")
        {
          this.ClearBaseOriginalReleaseDate = (bool)value;
          return;
        }
        else if (name == "ClearBaseReleaseDate")
        {
          this.ClearBaseReleaseDate = (bool)value;
          return;
        }
        else if (name == "ClearBaseRecordingStartDate")
        {
          this.ClearBaseRecordingStartDate = (bool)value;
          return;
        }
        else if (name == "ClearBaseRecordingEndDate")
        {
          this.ClearBaseRecordingEndDate = (bool)value;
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
        else if (name == "ClearBaseCatalogNumber")
        {
          this.ClearBaseCatalogNumber = (bool)value;
          return;
        }
        else if (name == "CatalogNumber")
        {
          this.CatalogNumber = (string)value;
          return;
        }
        else if (name == "ClearBaseProductCode")
        {
          this.ClearBaseProductCode = (bool)value;
          return;
        }
        else if (name == "ClearBaseVersion")
        {
          this.ClearBaseVersion = (bool)value;
          return;
        }
        else if (name == "ClearBaseLabels")
        {
          this.ClearBaseLabels = (bool)value;
          return;
        }
        else if (name == "ClearBaseGenres")
        {
          this.ClearBaseGenres = (bool)value;
          return;
        }
        else if (name == "ClearBaseCredits")
        {
          this.ClearBaseCredits = (bool)value;
          return;
        }
        else if (name == "ClearBaseRelationships")
        {
          this.ClearBaseRelationships = (bool)value;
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
        else if (name == "ClearBasePreferLocalMainImage")
        {
          this.ClearBasePreferLocalMainImage = (bool)value;
          return;
        }
        else if (name == "ClearBaseReview")
        {
          this.ClearBaseReview = (bool)value;
          return;
        }
        else if (name == "ClearBaseRating")
        {
          this.ClearBaseRating = (bool)value;
          return;
        }
        else if (name == "ClearBaseIsPick")
        {
          this.ClearBaseIsPick = (bool)value;
          return;
        }
        else if (name == "ClearBaseIsLive")
        {
          this.ClearBaseIsLive = (bool)value;
          return;
        }
        else if (name == "ClearBaseIsCompilation")
        {
          this.ClearBaseIsCompilation = (bool)value;
          return;
        }
        else if (name == "ClearBaseIsBootleg")
        {
          this.ClearBaseIsBootleg = (bool)value;
          return;
        }
        else if (name == "ClearBaseContainsExplicitContent")
        {
          this.ClearBaseContainsExplicitContent = (bool)value;
          return;
        }
        else if (name == "ContainsExplicitContent")
        {
          this.ContainsExplicitContent = (bool)value;
          return;
        }
        else if (name == "ClearBasePerformanceGrouping")
        {
          this.ClearBasePerformanceGrouping = (bool)value;
          return;
        }
        else if (name == "ClearBaseDuplicateOf")
        {
          this.ClearBaseDuplicateOf = (bool)value;
          return;
        }
        break;
      case 'M':
        if (name == "MetadataAlbumId")
        {
          this.MetadataAlbumId = (System.Sooid)value;
          return;
        }
        else if (name == "MainImageId")
        {
          this.MainImageId = (long)value;
          return;
        }
        break;
      // Holds PerformedBy and ProductCode alongside the PreferLocal flags; the full-name
      // comparisons tell them apart.
      case 'P':
        if (name == "PreferLocalTitle")
        {
          this.PreferLocalTitle = (bool)value;
          return;
        }
        else if (name == "PerformedBy")
        {
          this.PerformedBy = (string)value;
          return;
        }
        else if (name == "PreferLocalPerformedBy")
        {
          this.PreferLocalPerformedBy = (bool)value;
          return;
        }
        else if (name == "PreferLocalOriginalReleaseDate")
        {
          this.PreferLocalOriginalReleaseDate = (bool)value;
          return;
        }
        else if (name == "PreferLocalReleaseDate")
        {
          this.PreferLocalReleaseDate = (bool)value;
          return;
        }
        else if (name == "PreferLocalCountry")
        {
          this.PreferLocalCountry = (bool)value;
          return;
        }
        else if (name == "PreferLocalCatalogNumber")
        {
          this.PreferLocalCatalogNumber = (bool)value;
          return;
        }
        else if (name == "ProductCode")
        {
          this.ProductCode = (string)value;
          return;
        }
        else if (name == "PreferLocalProductCode")
        {
          this.PreferLocalProductCode = (bool)value;
          return;
        }
        else if (name == "PreferLocalLabels")
        {
          this.PreferLocalLabels = (bool)value;
          return;
        }
        else if (name == "PreferLocalMainImage")
        {
          this.PreferLocalMainImage = (bool)value;
          return;
        }
        else if (name == "PreferLocalPerformanceGrouping")
        {
          this.PreferLocalPerformanceGrouping = (bool)value;
          return;
        }
        break;
      case 'L':
        if (name == "LastFirstPerformedBySortKey")
        {
          this.LastFirstPerformedBySortKey = (string)value;
          return;
        }
        break;
      // Mixes the Remove lists, the two date messages, Review and Rating. Each Remove name appends
      // to its own list, independent of the matching Add list.
      case 'R':
        if (name == "RemoveMainPerformerIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._RemoveMainPerformerIds.Add((System.Sooid)value);
          return;
        }
        else if (name == "ReleaseDate")
        {
          // A reference cast, so a Null field sets ReleaseDate back to null. When
          // BinaryFieldWriter reads a nested date, it goes through MakeObjectField, and this
          // branch is not used.
          this.ReleaseDate = (DateTime)value;
          return;
        }
        else if (name == "RecordingStartDate")
        {
          this.RecordingStartDate = (DateTime)value;
          return;
        }
        else if (name == "RecordingEndDate")
        {
          this.RecordingEndDate = (DateTime)value;
          return;
        }
        else if (name == "RemoveLabels")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._RemoveLabels.Add((string)value);
          return;
        }
        else if (name == "RemoveGenres")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._RemoveGenres.Add((string)value);
          return;
        }
        else if (name == "RemoveCredits")
        {
          this._RemoveCredits.Add((Eldelin.Msg.Metadata.Credit)value);
          return;
        }
        else if (name == "RemoveRelationships")
        {
          this._RemoveRelationships.Add((Eldelin.Msg.Metadata.AlbumRelationship)value);
          return;
        }
        else if (name == "RemoveImageIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._RemoveImageIds.Add((long)value);
          return;
        }
        else if (name == "Review")
        {
          // As with the dates, this runs only for a Null field or a Review built by the caller;
          // ReadFields fills a nested Review through MakeObjectField.
          this.Review = (Eldelin.Msg.Metadata.Review)value;
          return;
        }
        else if (name == "Rating")
        {
          this.Rating = (int)value;
          return;
        }
        break;
      case 'O':
        if (name == "OriginalReleaseDate")
        {
          this.OriginalReleaseDate = (DateTime)value;
          return;
        }
        break;
      case 'V':
        if (name == "Version")
        {
          this.Version = (string)value;
          return;
        }
        break;
      // The Is flags; ContainsExplicitContent sits under 'C'. A false value still counts as
      // present, and unlike null it is written and read back.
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
        else if (name == "IsCompilation")
        {
          this.IsCompilation = (bool)value;
          return;
        }
        else if (name == "IsBootleg")
        {
          this.IsBootleg = (bool)value;
          return;
        }
        else if (name == "IsUserHidden")
        {
          this.IsUserHidden = (bool)value;
          return;
        }
        break;
      case 'D':
        if (name == "DuplicateOf")
        {
          this.DuplicateOf = (System.Sooid)value;
          return;
        }
        else if (name == "Discs")
        {
          // Appends a disc built by the caller; ReadFields adds discs through MakeObjectField,
          // which appends an empty DiscOverlay and then fills it.
          this._Discs.Add((DiscOverlay)value);
          return;
        }
        break;
      }
      // Every name not matched above ends here. Example: SetField("Mood", "calm") makes the
      // dynamic message on first use and stores the pair there; Serialize later writes it after
      // the known fields, and HasUnknownFields becomes true.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      // Builds the copy through its public setters, so the copy's _setFlag0 is set only by the
      // AlbumId setter. Nested messages are cloned, list contents are added to the copy's fresh
      // lists, and the unknown fields are cloned through DynamicMessage.Clone.
      var tgt = new AlbumOverlay();
      // Copying AlbumId only when its bit is set keeps an unassigned AlbumId unassigned in the
      // copy, so Validate fails on both alike.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.AlbumId = this.AlbumId;
      tgt.Timestamp = this.Timestamp;
      tgt.ClearBaseMetadataAlbumId = this.ClearBaseMetadataAlbumId;
      tgt.MetadataAlbumId = this.MetadataAlbumId;
      tgt.Title = this.Title;
      tgt.PreferLocalTitle = this.PreferLocalTitle;
      tgt.PerformedBy = this.PerformedBy;
      tgt.PreferLocalPerformedBy = this.PreferLocalPerformedBy;
      tgt.ClearBaseLastFirstPerformedBySortKey = this.ClearBaseLastFirstPerformedBySortKey;
      tgt.LastFirstPerformedBySortKey = this.LastFirstPerformedBySortKey;
      tgt.ClearBaseMainPerformerIds = this.ClearBaseMainPerformerIds;
      // Adds into the list that the copy's field initialiser made, instead of assigning through
      // the setter, which would copy the list a second time. Sooid is a value type, as its use in
      // Nullable shows, so each item is copied by value.
      foreach (var item in this._AddMainPerformerIds)
        tgt.AddMainPerformerIds.Add(item);
      foreach (var item in this._RemoveMainPerformerIds)
        tgt.RemoveMainPerformerIds.Add(item);
      tgt.ClearBaseType = this.ClearBaseType;
      tgt.Type = this.Type;
      tgt.ClearBaseOriginalReleaseDate = this.ClearBaseOriginalReleaseDate;
      // The null check avoids calling Clone on a missing date, and the clone keeps the copy's date
      // separate from this one.
      if (this._OriginalReleaseDate != null)
        tgt.OriginalReleaseDate = (DateTime)this.OriginalReleaseDate.Clone();
      tgt.PreferLocalOriginalReleaseDate = this.PreferLocalOriginalReleaseDate;
      tgt.ClearBaseReleaseDate = this.ClearBaseReleaseDate;
      if (this._ReleaseDate != null)
        tgt.ReleaseDate = (DateTime)this.ReleaseDate.Clone();
      tgt.PreferLocalReleaseDate = this.PreferLocalReleaseDate;
      tgt.ClearBaseRecordingStartDate = this.ClearBaseRecordingStartDate;
      if (this._RecordingStartDate != null)
        tgt.RecordingStartDate = (DateTime)this.RecordingStartDate.Clone();
      tgt.ClearBaseRecordingEndDate = this.ClearBaseRecordingEndDate;
      if (this._RecordingEndDate != null)
        tgt.RecordingEndDate = (DateTime)this.RecordingEndDate.Clone();
      tgt.ClearBaseCountry = this.ClearBaseCountry;
      tgt.Country = this.Country;
      tgt.PreferLocalCountry = this.PreferLocalCountry;
      tgt.ClearBaseCatalogNumber = this.ClearBaseCatalogNumber;
      tgt.CatalogNumber = this.CatalogNumber;
      tgt.PreferLocalCatalogNumber = this.PreferLocalCatalogNumber;
      tgt.ClearBaseProductCode = this.ClearBaseProductCode;
      tgt.ProductCode = this.ProductCode;
      tgt.PreferLocalProductCode = this.PreferLocalProductCode;
      tgt.ClearBaseVersion = this.ClearBaseVersion;
      tgt.Version = this.Version;
      tgt.ClearBaseLabels = this.ClearBaseLabels;
      foreach (var item in this._AddLabels)
        tgt.AddLabels.Add(item);
      foreach (var item in this._RemoveLabels)
        tgt.RemoveLabels.Add(item);
      tgt.PreferLocalLabels = this.PreferLocalLabels;
      tgt.ClearBaseGenres = this.ClearBaseGenres;
      foreach (var item in this._AddGenres)
        tgt.AddGenres.Add(item);
      foreach (var item in this._RemoveGenres)
        tgt.RemoveGenres.Add(item);
      tgt.ClearBaseCredits = this.ClearBaseCredits;
      // Credits and relationships are messages, so each element is cloned; the strings and ids in
      // the other lists are added as they are.
      foreach (var item in this._AddCredits)
        tgt.AddCredits.Add((Eldelin.Msg.Metadata.Credit)item.Clone());
      foreach (var item in this._RemoveCredits)
        tgt.RemoveCredits.Add((Eldelin.Msg.Metadata.Credit)item.Clone());
      tgt.ClearBaseRelationships = this.ClearBaseRelationships;
      foreach (var item in this._AddRelationships)
        tgt.AddRelationships.Add((Eldelin.Msg.Metadata.AlbumRelationship)item.Clone());
      foreach (var item in this._RemoveRelationships)
        tgt.RemoveRelationships.Add((Eldelin.Msg.Metadata.AlbumRelationship)item.Clone());
      tgt.ClearBaseImageIds = this.ClearBaseImageIds;
      foreach (var item in this._AddImageIds)
        tgt.AddImageIds.Add(item);
      foreach (var item in this._RemoveImageIds)
        tgt.RemoveImageIds.Add(item);
      tgt.ClearBaseMainImageId = this.ClearBaseMainImageId;
      tgt.MainImageId = this.MainImageId;
      tgt.ClearBasePreferLocalMainImage = this.ClearBasePreferLocalMainImage;
      tgt.PreferLocalMainImage = this.PreferLocalMainImage;
      tgt.ClearBaseReview = this.ClearBaseReview;
      if (this._Review != null)
        tgt.Review = (Eldelin.Msg.Metadata.Review)this.Review.Clone();
      tgt.ClearBaseRating = this.ClearBaseRating;
      tgt.Rating = this.Rating;
      tgt.ClearBaseIsPick = this.ClearBaseIsPick;
      tgt.IsPick = this.IsPick;
      tgt.ClearBaseIsLive = this.ClearBaseIsLive;
      tgt.IsLive = this.IsLive;
      tgt.ClearBaseIsCompilation = this.ClearBaseIsCompilation;
      tgt.IsCompilation = this.IsCompilation;
      tgt.ClearBaseIsBootleg = this.ClearBaseIsBootleg;
      tgt.IsBootleg = this.IsBootleg;
      tgt.ClearBaseContainsExplicitContent = this.ClearBaseContainsExplicitContent;
      tgt.ContainsExplicitContent = this.ContainsExplicitContent;
      tgt.ClearBasePerformanceGrouping = this.ClearBasePerformanceGrouping;
      tgt.PreferLocalPerformanceGrouping = this.PreferLocalPerformanceGrouping;
      tgt.ClearBaseDuplicateOf = this.ClearBaseDuplicateOf;
      tgt.DuplicateOf = this.DuplicateOf;
      tgt.IsUserHidden = this.IsUserHidden;
      // Each disc is cloned through DiscOverlay.Clone, so the copy's discs are separate instances.
      foreach (var item in this._Discs)
        tgt.Discs.Add((DiscOverlay)item.Clone());
      foreach (var item in this._Tags)
        tgt.Tags.Add(item);
      // Unknown fields are cloned too, so the copy carries them and writes them out again.
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    /// <summary>
    /// Writes through whichever IMessageWriter it is given, such as BinaryFieldWriter for bytes or
    /// StringMessageWriter for log text. The field order here is the order of the log line; the
    /// binary reader matches fields by name and doesn't depend on it.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      // Written unconditionally, as the default Sooid when never assigned.
      writer.WriteField("AlbumId", this._AlbumId);
      // Optional values are written only when present, so an absent field produces no bytes and
      // stays null when read back.
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._ClearBaseMetadataAlbumId.HasValue)
        writer.WriteField("ClearBaseMetadataAlbumId", this._ClearBaseMetadataAlbumId.Value);
      if (this._MetadataAlbumId.HasValue)
        writer.WriteField("MetadataAlbumId", this._MetadataAlbumId.Value);
      if (this._Title != null)
        writer.WriteField("Title", this._Title);
      if (this._PreferLocalTitle.HasValue)
        writer.WriteField("PreferLocalTitle", this._PreferLocalTitle.Value);
      if (this._PerformedBy != null)
        writer.WriteField("PerformedBy", this._PerformedBy);
      if (this._PreferLocalPerformedBy.HasValue)
        writer.WriteField("PreferLocalPerformedBy", this._PreferLocalPerformedBy.Value);
      if (this._ClearBaseLastFirstPerformedBySortKey.HasValue)
        writer.WriteField("ClearBaseLastFirstPerformedBySortKey", this._ClearBaseLastFirstPerformedBySortKey.Value);
      if (this._LastFirstPerformedBySortKey != null)
        writer.WriteField("LastFirstPerformedBySortKey", this._LastFirstPerformedBySortKey);
      if (this._ClearBaseMainPerformerIds.HasValue)
        writer.WriteField("ClearBaseMainPerformerIds", this._ClearBaseMainPerformerIds.Value);
      // BeginArray and EndArray bracket the elements for writers that mark arrays; each element is
      // its own field named after the list, which ReadFields hands back as separate SetField
      // calls.
      writer.BeginArray("AddMainPerformerIds");
      foreach (var item in this._AddMainPerformerIds)
        writer.WriteField("AddMainPerformerIds", item);
      writer.EndArray("AddMainPerformerIds");
      writer.BeginArray("RemoveMainPerformerIds");
      foreach (var item in this._RemoveMainPerformerIds)
        writer.WriteField("RemoveMainPerformerIds", item);
      writer.EndArray("RemoveMainPerformerIds");
      if (this._ClearBaseType.HasValue)
        writer.WriteField("ClearBaseType", this._ClearBaseType.Value);
      // Written as the enum's name rather than its number, and skipped when that name is
      // "Messaging_Unknown", so a value with that name reads back as absent.
      if (this._Type.HasValue && this._Type.Value.ToString() != "Messaging_Unknown")
        writer.WriteField("Type", this._Type.Value.ToString());
      if (this._ClearBaseOriginalReleaseDate.HasValue)
        writer.WriteField("ClearBaseOriginalReleaseDate", this._ClearBaseOriginalReleaseDate.Value);
      // WriteObject rather than WriteField, so the binary writer emits an Object field with the
      // date's type name and an End byte, and the log writer nests the date in braces.
      if (this._OriginalReleaseDate != null)
        writer.WriteObject("OriginalReleaseDate", this._OriginalReleaseDate);
      if (this._PreferLocalOriginalReleaseDate.HasValue)
        writer.WriteField("PreferLocalOriginalReleaseDate", this._PreferLocalOriginalReleaseDate.Value);
      if (this._ClearBaseReleaseDate.HasValue)
        writer.WriteField("ClearBaseReleaseDate", this._ClearBaseReleaseDate.Value);
      if (this._ReleaseDate != null)
        writer.WriteObject("ReleaseDate", this._ReleaseDate);
      if (this._PreferLocalReleaseDate.HasValue)
        writer.WriteField("PreferLocalReleaseDate", this._PreferLocalReleaseDate.Value);
      if (this._ClearBaseRecordingStartDate.HasValue)
        writer.WriteField("ClearBaseRecordingStartDate", this._ClearBaseRecordingStartDate.Value);
      if (this._RecordingStartDate != null)
        writer.WriteObject("RecordingStartDate", this._RecordingStartDate);
      if (this._ClearBaseRecordingEndDate.HasValue)
        writer.WriteField("ClearBaseRecordingEndDate", this._ClearBaseRecordingEndDate.Value);
      if (this._RecordingEndDate != null)
        writer.WriteObject("RecordingEndDate", this._RecordingEndDate);
      if (this._ClearBaseCountry.HasValue)
        writer.WriteField("ClearBaseCountry", this._ClearBaseCountry.Value);
      if (this._Country != null)
        writer.WriteField("Country", this._Country);
      if (this._PreferLocalCountry.HasValue)
        writer.WriteField("PreferLocalCountry", this._PreferLocalCountry.Value);
      if (this._ClearBaseCatalogNumber.HasValue)
        writer.WriteField("ClearBaseCatalogNumber", this._ClearBaseCatalogNumber.Value);
      if (this._CatalogNumber != null)
        writer.WriteField("CatalogNumber", this._CatalogNumber);
      if (this._PreferLocalCatalogNumber.HasValue)
        writer.WriteField("PreferLocalCatalogNumber", this._PreferLocalCatalogNumber.Value);
      if (this._ClearBaseProductCode.HasValue)
        writer.WriteField("ClearBaseProductCode", this._ClearBaseProductCode.Value);
      if (this._ProductCode != null)
        writer.WriteField("ProductCode", this._ProductCode);
      if (this._PreferLocalProductCode.HasValue)
        writer.WriteField("PreferLocalProductCode", this._PreferLocalProductCode.Value);
      if (this._ClearBaseVersion.HasValue)
        writer.WriteField("ClearBaseVersion", this._ClearBaseVersion.Value);
      if (this._Version != null)
        writer.WriteField("Version", this._Version);
      if (this._ClearBaseLabels.HasValue)
        writer.WriteField("ClearBaseLabels", this._ClearBaseLabels.Value);
      writer.BeginArray("AddLabels");
      foreach (var item in this._AddLabels)
        writer.WriteField("AddLabels", item);
      writer.EndArray("AddLabels");
      writer.BeginArray("RemoveLabels");
      foreach (var item in this._RemoveLabels)
        writer.WriteField("RemoveLabels", item);
      writer.EndArray("RemoveLabels");
      if (this._PreferLocalLabels.HasValue)
        writer.WriteField("PreferLocalLabels", this._PreferLocalLabels.Value);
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
      if (this._ClearBaseCredits.HasValue)
        writer.WriteField("ClearBaseCredits", this._ClearBaseCredits.Value);
      // One WriteObject per element, which ReadFields turns into one MakeObjectField("AddCredits")
      // call per element.
      writer.BeginArray("AddCredits");
      foreach (var item in this._AddCredits)
        writer.WriteObject("AddCredits", item);
      writer.EndArray("AddCredits");
      writer.BeginArray("RemoveCredits");
      foreach (var item in this._RemoveCredits)
        writer.WriteObject("RemoveCredits", item);
      writer.EndArray("RemoveCredits");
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
      if (this._ClearBasePreferLocalMainImage.HasValue)
        writer.WriteField("ClearBasePreferLocalMainImage", this._ClearBasePreferLocalMainImage.Value);
      if (this._PreferLocalMainImage.HasValue)
        writer.WriteField("PreferLocalMainImage", this._PreferLocalMainImage.Value);
      if (this._ClearBaseReview.HasValue)
        writer.WriteField("ClearBaseReview", this._ClearBaseReview.Value);
      if (this._Review != null)
        writer.WriteObject("Review", this._Review);
      if (this._ClearBaseRating.HasValue)
        writer.WriteField("ClearBaseRating", this._ClearBaseRating.Value);
      if (this._Rating.HasValue)
        writer.WriteField("Rating", this._Rating.Value);
      if (this._ClearBaseIsPick.HasValue)
        writer.WriteField("ClearBaseIsPick", this._ClearBaseIsPick.Value);
      if (this._IsPick.HasValue)
        writer.WriteField("IsPick", this._IsPick.Value);
      if (this._ClearBaseIsLive.HasValue)
        writer.WriteField("ClearBaseIsLive", this._ClearBaseIsLive.Value);
      if (this._IsLive.HasValue)
        writer.WriteField("IsLive", this._IsLive.Value);
      if (this._ClearBaseIsCompilation.HasValue)
        writer.WriteField("ClearBaseIsCompilation", this._ClearBaseIsCompilation.Value);
      if (this._IsCompilation.HasValue)
        writer.WriteField("IsCompilation", this._IsCompilation.Value);
      if (this._ClearBaseIsBootleg.HasValue)
        writer.WriteField("ClearBaseIsBootleg", this._ClearBaseIsBootleg.Value);
      if (this._IsBootleg.HasValue)
        writer.WriteField("IsBootleg", this._IsBootleg.Value);
      if (this._ClearBaseContainsExplicitContent.HasValue)
        writer.WriteField("ClearBaseContainsExplicitContent", this._ClearBaseContainsExplicitContent.Value);
      if (this._ContainsExplicitContent.HasValue)
        writer.WriteField("ContainsExplicitContent", this._ContainsExplicitContent.Value);
      if (this._ClearBasePerformanceGrouping.HasValue)
        writer.WriteField("ClearBasePerformanceGrouping", this._ClearBasePerformanceGrouping.Value);
      if (this._PreferLocalPerformanceGrouping.HasValue)
        writer.WriteField("PreferLocalPerformanceGrouping", this._PreferLocalPerformanceGrouping.Value);
      if (this._ClearBaseDuplicateOf.HasValue)
        writer.WriteField("ClearBaseDuplicateOf", this._ClearBaseDuplicateOf.Value);
      if (this._DuplicateOf.HasValue)
        writer.WriteField("DuplicateOf", this._DuplicateOf.Value);
      if (this._IsUserHidden.HasValue)
        writer.WriteField("IsUserHidden", this._IsUserHidden.Value);
      // Each disc goes through WriteObject and so through DiscOverlay.Serialize with this same
      // writer.
      writer.BeginArray("Discs");
      foreach (var item in this._Discs)
        writer.WriteObject("Discs", item);
      writer.EndArray("Discs");
      writer.BeginArray("Tags");
      foreach (var item in this._Tags)
        writer.WriteField("Tags", item);
      writer.EndArray("Tags");
      // Unknown fields go last and through the same writer, so they come out in the same format as
      // the known ones.
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Called by the reader when a nested message field starts, and returns the instance to fill. A
    /// single field is replaced by a fresh instance, so when a name repeats only the last one is
    /// kept; a list field gains a fresh element on each call.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (name == "OriginalReleaseDate")
      {
        // Assigned before it is returned, so the reader fills the object this message already
        // holds.
        this._OriginalReleaseDate = new DateTime();
        return this._OriginalReleaseDate;
      }
      if (name == "ReleaseDate")
      {
        this._ReleaseDate = new DateTime();
        return this._ReleaseDate;
      }
      if (name == "RecordingStartDate")
      {
        this._RecordingStartDate = new DateTime();
        return this._RecordingStartDate;
      }
      if (name == "RecordingEndDate")
      {
        this._RecordingEndDate = new DateTime();
        return this._RecordingEndDate;
      }
      if (name == "AddCredits")
      {
        // Added to the list before the reader fills it, so list order follows the order the
        // elements were written; an exception while filling leaves a partly filled element in the
        // list.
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
      if (name == "AddRelationships")
      {
        var tmp = new Eldelin.Msg.Metadata.AlbumRelationship();
        this._AddRelationships.Add(tmp);
        return tmp;
      }
      if (name == "RemoveRelationships")
      {
        var tmp = new Eldelin.Msg.Metadata.AlbumRelationship();
        this._RemoveRelationships.Add(tmp);
        return tmp;
      }
      if (name == "Review")
      {
        this._Review = new Eldelin.Msg.Metadata.Review();
        return this._Review;
      }
      if (name == "Discs")
      {
        var tmp = new DiscOverlay();
        this._Discs.Add(tmp);
        return tmp;
      }
      // Unmatched names go to the dynamic message, which is made here if this is the first unknown
      // field. Whatever it returns goes back to the reader; a null return makes ReadFields create
      // the type by name and pass it to SetField.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Throws FormatException on the first problem and names it by a slash path. Example:
    /// Validate("/album") on an instance whose AlbumId was never assigned throws "Non-nullable
    /// field /album/AlbumId is missing"; a failing credit is reported under /album/AddCredits.
    /// </summary>
    public void Validate(string prefix)
    {
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/AlbumId is missing", prefix));
      if (this._OriginalReleaseDate != null)
        this._OriginalReleaseDate.Validate(prefix + "/OriginalReleaseDate");
      if (this._ReleaseDate != null)
        this._ReleaseDate.Validate(prefix + "/ReleaseDate");
      if (this._RecordingStartDate != null)
        this._RecordingStartDate.Validate(prefix + "/RecordingStartDate");
      if (this._RecordingEndDate != null)
        this._RecordingEndDate.Validate(prefix + "/RecordingEndDate");
      // All list elements get the same path with no index, so the message doesn't say which credit
      // failed.
      foreach (var item in this._AddCredits)
        item.Validate(prefix + "/AddCredits");
      foreach (var item in this._RemoveCredits)
        item.Validate(prefix + "/RemoveCredits");
      foreach (var item in this._AddRelationships)
        item.Validate(prefix + "/AddRelationships");
      foreach (var item in this._RemoveRelationships)
        item.Validate(prefix + "/RemoveRelationships");
      if (this._Review != null)
        this._Review.Validate(prefix + "/Review");
      foreach (var item in this._Discs)
        item.Validate(prefix + "/Discs");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // AlbumId goes back to its default but its bit stays set, so Validate still passes after
      // Clear if AlbumId was ever assigned.
      this._AlbumId = default(System.Sooid);
      this._Timestamp = default(Nullable<long>);
      this._ClearBaseMetadataAlbumId = default(Nullable<bool>);
      this._MetadataAlbumId = default(Nullable<System.Sooid>);
      this._Title = null;
      this._PreferLocalTitle = default(Nullable<bool>);
      this._PerformedBy = null;
      this._PreferLocalPerformedBy = default(Nullable<bool>);
      this._ClearBaseLastFirstPerformedBySortKey = default(Nullable<bool>);
      this._LastFirstPerformedBySortKey = null;
      this._ClearBaseMainPerformerIds = default(Nullable<bool>);
      // Lists are emptied in place rather than replaced, so a list obtained earlier from a getter
      // is emptied too.
      this._AddMainPerformerIds.Clear();
      this._RemoveMainPerformerIds.Clear();
      this._ClearBaseType = default(Nullable<bool>);
      this._Type = default(Nullable<Eldelin.Msg.Metadata.AlbumType>);
      this._ClearBaseOriginalReleaseDate = default(Nullable<bool>);
      // Nested messages are dropped, not cleared, so anyone still holding the old date keeps its
      // contents.
      this._OriginalReleaseDate = null;
      this._PreferLocalOriginalReleaseDate = default(Nullable<bool>);
      this._ClearBaseReleaseDate = default(Nullable<bool>);
      this._ReleaseDate = null;
      this._PreferLocalReleaseDate = default(Nullable<bool>);
      this._ClearBaseRecordingStartDate = default(Nullable<bool>);
      this._RecordingStartDate = null;
      this._ClearBaseRecordingEndDate = default(Nullable<bool>);
      this._RecordingEndDate = null;
      this._ClearBaseCountry = default(Nullable<bool>);
      this._Country = null;
      this._PreferLocalCountry = default(Nullable<bool>);
      this._ClearBaseCatalogNumber = default(Nullable<bool>);
      this._CatalogNumber = null;
      this._PreferLocalCatalogNumber = default(Nullable<bool>);
      this._ClearBaseProductCode = default(Nullable<bool>);
      this._ProductCode = null;
      this._PreferLocalProductCode = default(Nullable<bool>);
      this._ClearBaseVersion = default(Nullable<bool>);
      this._Version = null;
      this._ClearBaseLabels = default(Nullable<bool>);
      this._AddLabels.Clear();
      this._RemoveLabels.Clear();
      this._PreferLocalLabels = default(Nullable<bool>);
      this._ClearBaseGenres = default(Nullable<bool>);
      this._AddGenres.Clear();
      this._RemoveGenres.Clear();
      this._ClearBaseCredits = default(Nullable<bool>);
      this._AddCredits.Clear();
      this._RemoveCredits.Clear();
      this._ClearBaseRelationships = default(Nullable<bool>);
      this._AddRelationships.Clear();
      this._RemoveRelationships.Clear();
      this._ClearBaseImageIds = default(Nullable<bool>);
      this._AddImageIds.Clear();
      this._RemoveImageIds.Clear();
      this._ClearBaseMainImageId = default(Nullable<bool>);
      this._MainImageId = default(Nullable<long>);
      this._ClearBasePreferLocalMainImage = default(Nullable<bool>);
      this._PreferLocalMainImage = default(Nullable<bool>);
      this._ClearBaseReview = default(Nullable<bool>);
      this._Review = null;
      this._ClearBaseRating = default(Nullable<bool>);
      this._Rating = default(Nullable<int>);
      this._ClearBaseIsPick = default(Nullable<bool>);
      this._IsPick = default(Nullable<bool>);
      this._ClearBaseIsLive = default(Nullable<bool>);
      this._IsLive = default(Nullable<bool>);
      this._ClearBaseIsCompilation = default(Nullable<bool>);
      this._IsCompilation = default(Nullable<bool>);
      this._ClearBaseIsBootleg = default(Nullable<bool>);
      this._IsBootleg = default(Nullable<bool>);
      this._ClearBaseContainsExplicitContent = default(Nullable<bool>);
      this._ContainsExplicitContent = default(Nullable<bool>);
      this._ClearBasePerformanceGrouping = default(Nullable<bool>);
      this._PreferLocalPerformanceGrouping = default(Nullable<bool>);
      this._ClearBaseDuplicateOf = default(Nullable<bool>);
      this._DuplicateOf = default(Nullable<System.Sooid>);
      this._IsUserHidden = default(Nullable<bool>);
      this._Discs.Clear();
      this._Tags.Clear();
    }
  }
}
