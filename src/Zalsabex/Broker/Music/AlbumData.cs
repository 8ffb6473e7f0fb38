/*
 * Builds the merged view of an album from its local record, optional metadata and optional user
 * overlay, plus small value types for relationships and disc edits. The constructor runs in a
 * fixed order. First it picks country and catalog number from local or metadata values by
 * preference. Then it applies overlay edits, where each clear flag nulls the base value before any
 * overlay value replaces it. BaseData lazily builds and caches a second AlbumData from the same
 * local and metadata with no overlay, giving the unedited view.
 */
using System.Linq;
using Base;
using Eldelin.Msg.Metadata;

namespace Zalsabex.Broker.Music
{
public class AlbumRelationshipData {
  public AlbumRelationshipData(AlbumRelationship rel) {
    RelationshipType = rel.RelationshipType;
    AlbumId = TinySooid.Get(rel.AlbumId);
    FirstDisc = rel.FirstDisc;
    LastDisc = rel.LastDisc;
    Sequence = rel.Sequence;
    Basis = rel.Basis;
    Confidence = rel.Confidence;
    // The release id is converted only when present, so a missing id stays null.
    AuthoringReleaseId = rel.AuthoringReleaseId.HasValue ?
      TinySooid.Get(rel.AuthoringReleaseId.Value) :
      (long?)null;
  }
  public AlbumRelationshipType RelationshipType { get; private set; }
  public long AlbumId { get; private set; }
  public int? FirstDisc { get; private set; }
  public int? LastDisc { get; private set; }
  public int? Sequence { get; private set; }
  public AlbumRelationshipBasis? Basis { get; private set; }
  public int? Confidence { get; private set; }
  public long? AuthoringReleaseId { get; private set; }

  /// <summary>
  /// Equality uses only the related album and the relationship type, ignoring discs, sequence,
  /// basis, confidence and authoring release. The hash XORs the same two fields so it stays
  /// consistent with Equals.
  /// </summary>
  public override bool Equals(object o) {
    var x = o as AlbumRelationshipData;
    return x != null && x.AlbumId == AlbumId && x.RelationshipType == RelationshipType;
  }
  public override int GetHashCode() {
    return RelationshipType.GetHashCode() ^ AlbumId.GetHashCode();
  }
}
public class DiscOverlayData {
  /// <summary>
  /// Each edit counts when its clear flag is set or a replacement value is present, matching the
  /// clear-then-replace order AlbumData uses.
  /// </summary>
  public bool HasTitleEdit { get { return ClearBaseTitle || Title != null; } }
  public bool HasReleaseDateEdit { get { return ClearBaseReleaseDate || ReleaseDate.HasValue; } }
  public bool HasLinkEdit { get { return ClearBaseLink || LinkAlbumId.HasValue; } }
  public bool HasImageEdit { get { return ClearBaseImage || ImageId.HasValue; } }

  public int MediaNumber;
  public bool ClearBaseTitle;
  public bool? PreferLocalTitle;
  public string Title;
  public bool ClearBaseReleaseDate;
  public bool? PreferLocalReleaseDate;
  public NullDateValue ReleaseDate;
  public bool ClearBaseLink;
  public long? LinkAlbumId;
  public bool ClearBaseImage;
  public long? ImageId;
  public bool? PreferLocalImage;
  /// <summary>
  /// Starts as an empty array, so readers need no null check unless another array is assigned.
  /// </summary>
  public long[] AnchorTrackIds = new long[0];
}

public readonly struct DiscLinkInfo
{
  public readonly long AlbumId;
  public readonly MusicDb.DiscLinkSource Source;
  public readonly int? Confidence;

  /// <summary>
  /// True only for the User source, whatever Confidence holds.
  /// </summary>
  public bool IsUserAsserted => Source == MusicDb.DiscLinkSource.User;

  public DiscLinkInfo(long albumid, MusicDb.DiscLinkSource source, int? confidence = null) {
    AlbumId = albumid;
    Source = source;
    Confidence = confidence;
  }
}


public readonly struct DiscMemberData
{
  public readonly string Title;
  public readonly string Artist;
  public readonly int? Year;
  public readonly NullDate Date;
  public readonly Image Image;

  public DiscMemberData(string title, string artist, int? year, NullDate date, Image image) {
    Title = title;
    Artist = artist;
    Year = year;
    Date = date;
    Image = image;
  }
}

public class AlbumData : AlbumLiteData
{
  AlbumData _basedata;
  public AlbumData BaseData {
    get {
      if (_basedata != null) {
        return _basedata;
      }
      // The null overlay makes this the pre-edit view; the result is cached in _basedata so later
      // reads reuse it.
      return _basedata = new AlbumData(_settings, _local, _metadata, null);
    }
  }
  MusicDb.LocalAlbum _local;
  public MusicDb.LocalAlbum Local {
    get { return _local; }
  }
  MusicDb.AlbumOverlay _overlay;
  public MusicDb.AlbumOverlay Overlay {
    get { return _overlay; }
  }
  Eldelin.Msg.Metadata.Album _metadata;
  public Eldelin.Msg.Metadata.Album Metadata {
    get { return _metadata; }
  }
  public long? MetadataAlbumId { get; private set; }
  public Api.Review Review { get; private set; }
  public System.Collections.Generic.IList<AlbumRelationshipData> Relationships { get; private set; }
  public string Country { get; private set; }
  public string CatalogNumber { get; private set; }
  LibrarySettings _settings;
  /// <summary>
  /// The local album must not be null, because its LocalMetadata is read unconditionally.
  /// </summary>
  public AlbumData(LibrarySettings settings, MusicDb.LocalAlbum local, Eldelin.Msg.Metadata.Album metadata, MusicDb.AlbumOverlay overlay)
    : base(settings, local, metadata, overlay)
  {
    _settings = settings;
    _local = local;
    _metadata = metadata;
    _overlay = overlay;
    // Without an overlay, local values win. With one, the overlay preference applies, falling back
    // to the library setting. For example, a null overlay preference with the setting false tries
    // metadata first and falls back to local.
    bool prefercat = overlay == null || (overlay.PreferLocalCatalogNumber ?? settings.AlbumPreferLocalCatalogNumber);
    bool prefercountry = overlay == null || (overlay.PreferLocalCountry ?? settings.AlbumPreferLocalCountry);
    string lcat = null;
    string lcountry = null;
    string mcat = null;
    string mcountry = null;
    if (local.LocalMetadata != null) {
      lcat = local.LocalMetadata.CatalogNumber;
      lcountry = local.LocalMetadata.Country;
    }
    if (metadata != null) {
      MetadataAlbumId = TinySooid.Get(_metadata.AlbumId);
      if (metadata.Review != null) {
        Review = metadata.Review.ToApi();
      }
      Relationships = metadata.Relationships.Select(x => new AlbumRelationshipData(x)).ToArray();
      mcat = metadata.ReleaseCatalogNumber;
      mcountry = metadata.ReleaseCountry;
    } else {
      Relationships = new AlbumRelationshipData[0];
    }
    // Whichever source is preferred falls back to the other when null. For example, if local is
    // preferred, local is null and metadata has a country, the metadata country is used.
    Country = (prefercountry ? (lcountry ?? mcountry) : (mcountry ?? lcountry));
    CatalogNumber = (prefercat ? (lcat ?? mcat) : (mcat ?? lcat));
    if (overlay != null) {
      // The clear runs before the replacement, so an overlay that clears and also supplies a
      // review ends with the supplied one.
      if (overlay.ClearBaseReview.GetValueOrDefault()) {
        Review = null;
      }
      if (overlay.Review != null) {
        Review = overlay.Review.ToApi();
      }

      if (overlay.ClearBaseCountry.GetValueOrDefault()) {
        Country = null;
      }
      if (overlay.Country != null) {
        Country = overlay.Country;
      }

      if (overlay.ClearBaseCatalogNumber.GetValueOrDefault()) {
        CatalogNumber = null;
      }
      if (overlay.CatalogNumber != null) {
        CatalogNumber = overlay.CatalogNumber;
      }

      if (overlay.ClearBaseRelationships.GetValueOrDefault()) {
        Relationships = new AlbumRelationshipData[0];
      }
      // The list is rebuilt only when there are adds or removes. Removals are filtered after
      // concatenation, so a relationship both added and removed is dropped. Distinct then keeps
      // the first of any entries equal by album and type.
      if (overlay.AddRelationships.Count + overlay.RemoveRelationships.Count > 0) {
        var adds = overlay.AddRelationships.Select(x => new AlbumRelationshipData(x));
        var rms = overlay.RemoveRelationships.Select(x => new AlbumRelationshipData(x)).ToSet();
        Relationships = Relationships.Concat(adds).Where(x => !rms.Contains(x)).Distinct().ToArray();
      }

      if (overlay.ClearBaseMetadataAlbumId.GetValueOrDefault()) {
        MetadataAlbumId = null;
      }
      if (overlay.MetadataAlbumId.HasValue) {
        MetadataAlbumId = TinySooid.Get(overlay.MetadataAlbumId.Value);
      }
    }
  }
}

}
