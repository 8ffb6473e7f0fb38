/*
 * Plain data objects, each marked ByVal, that carry album, disc and performer edits. There are two
 * families. Request types (EditList, EditRequiredVal, EditRequiredRef, EditOptionalVal,
 * EditOptionalRef) hold only instructions: clear flags, a local-preference choice, and either an
 * edit value or add and remove lists. The matching Info types hold each layer's value (local,
 * metadata, base, edit), the resulting Value, and flags saying which layers are present.
 * AlbumEdit, DiscEdit and PerformerEdit are built from request types, and DiscEditInfo and
 * PerformerEditInfo from Info types; AlbumEdit and PerformerEdit take their ids from per-class
 * static counters when constructed.
 */
namespace Zalsabex.Broker.Api {
    using System.Collections.Generic;
    using Zalsabex.Broker.Remoting;

    /// <summary>
    /// Describes one disc for an edit view: its media number, track count and length, layered
    /// Title, ReleaseDate and Artwork values, and, when the disc is tied to a member album, that
    /// album's id, title, artist and year alongside the link source.
    /// </summary>
    [ByVal]
    public sealed class DiscEditInfo {
        /// <summary>
        /// Only the three layered fields are created here. Image, the member-album fields and
        /// LinkSource start as null, and the numeric fields start at zero.
        /// </summary>
        public DiscEditInfo() {
            Title = new EditOptionalRefInfo<string>();
            ReleaseDate = new EditOptionalRefInfo<NullDate>();
            Artwork = new EditOptionalRefInfo<Image>();
        }

        public int MediaNumber {
            get;
            set;
        }

        public int TrackCount {
            get;
            set;
        }

        public EditOptionalRefInfo<string> Title {
            get;
            set;
        }

        public EditOptionalRefInfo<NullDate> ReleaseDate {
            get;
            set;
        }

        public long? MemberAlbumId {
            get;
            set;
        }

        public DiscLinkSource? LinkSource {
            get;
            set;
        }

        /// <summary>
        /// Kept separately from LinkSource, so a link edit can be flagged whether or not a source
        /// value is present.
        /// </summary>
        public bool HasLinkEdit {
            get;
            set;
        }

        public EditOptionalRefInfo<Image> Artwork {
            get;
            set;
        }

        public int LengthSeconds {
            get;
            set;
        }

        /// <summary>
        /// Separate from the layered Artwork field. It is not set by the constructor, so it stays
        /// null until assigned.
        /// </summary>
        public Image Image {
            get;
            set;
        }

        public string MemberAlbumTitle {
            get;
            set;
        }

        public string MemberAlbumArtist {
            get;
            set;
        }

        public int? MemberAlbumYear {
            get;
            set;
        }
    }

    /// <summary>
    /// Two plain counts, track and performance, carried as the value of
    /// AlbumEdit.PerformanceGrouping through an EditOptionalRef.
    /// </summary>
    [ByVal]
    public sealed class PerformanceGrouping {
        public int TrackCount {
            get;
            set;
        }

        public int PerformanceCount {
            get;
            set;
        }
    }

    /// <summary>
    /// One change request for an album. Every field except the id, Discs and ClearMetadataEdits is
    /// a request wrapper, so each property says independently whether and how it changes.
    /// Performers are referenced by long id in MainPerformers and Credits, not by object.
    /// </summary>
    [ByVal]
    public sealed class AlbumEdit {
        /// <summary>
        /// Every wrapper and the Discs list is created up front, so callers can set EditValue or
        /// append to AddValues without null checks. A request that touches nothing still carries
        /// empty wrappers for every field.
        /// </summary>
        public AlbumEdit() {
            // The post-increment takes the counter's current value and then advances it, so the
            // first AlbumEdit in a process uses 1, the next 2, and so on. The id is shifted left 8
            // bits and the DbType.Album value is ORed into the low byte. For example, id 1 becomes
            // 256 | tag and id 2 becomes 512 | tag. Every constructor call consumes a number, even
            // when AlbumId is overwritten later.
            var id = __albumidgen++;
            AlbumId = (id << 8) | ((long)DbType.Album);

            // Each wrapper class fixes what an edit may do: the Optional kinds add ClearBaseValue,
            // the Required kinds have none, and the Val kinds hold value types with a nullable
            // EditValue.
            MetadataAlbumId = new EditOptionalVal<long>();
            Title = new EditRequiredRef<string>();
            OriginalReleaseDate = new EditOptionalRef<NullDate>();
            ReleaseDate = new EditOptionalRef<NullDate>();
            RecordingStartDate = new EditOptionalRef<NullDate>();
            RecordingEndDate = new EditOptionalRef<NullDate>();
            // Holds performer ids (longs) to add or remove, in the same tagged form PerformerEdit
            // builds.
            MainPerformers = new EditList<long>();
            PerformedBy = new EditRequiredRef<string>();
            Credits = new EditList<CreditEdit>();
            ContainsExplicitContent = new EditOptionalVal<bool>();
            IsCompilation = new EditOptionalVal<bool>();
            IsLive = new EditOptionalVal<bool>();
            IsBootleg = new EditOptionalVal<bool>();
            IsPick = new EditOptionalVal<bool>();
            Type = new EditOptionalVal<AlbumType>();
            Rating = new EditOptionalVal<int>();
            Genres = new EditList<string>();
            Labels = new EditList<string>();
            Images = new EditList<Image>();
            MainImage = new EditOptionalRef<Image>();
            Relationships = new EditList<AlbumRelationshipEdit>();
            IsUserHidden = new EditOptionalVal<bool>();
            Version = new EditOptionalRef<string>();
            DuplicateOf = new EditOptionalRef<AlbumLite>();
            Country = new EditOptionalRef<string>();
            CatalogNumber = new EditOptionalRef<string>();
            ProductCode = new EditOptionalRef<string>();
            PerformanceGrouping = new EditOptionalRef<PerformanceGrouping>();

            // A plain list rather than an EditList, so disc edits are given one DiscEdit per disc,
            // not as add and remove sets.
            Discs = new List<DiscEdit>();
        }

        /// <summary>
        /// Set by the constructor to a counter-based id with the album DbType in the low 8 bits,
        /// and settable afterwards to target an existing album.
        /// </summary>
        public long AlbumId {
            get;
            set;
        }

        public EditOptionalVal<long> MetadataAlbumId {
            get;
            set;
        }

        public EditRequiredRef<string> Title {
            get;
            set;
        }

        public EditOptionalRef<NullDate> OriginalReleaseDate {
            get;
            set;
        }

        public EditOptionalRef<NullDate> ReleaseDate {
            get;
            set;
        }

        public EditOptionalRef<NullDate> RecordingStartDate {
            get;
            set;
        }

        public EditOptionalRef<NullDate> RecordingEndDate {
            get;
            set;
        }

        public EditList<long> MainPerformers {
            get;
            set;
        }

        public EditRequiredRef<string> PerformedBy {
            get;
            set;
        }

        public EditList<CreditEdit> Credits {
            get;
            set;
        }

        public EditOptionalVal<bool> ContainsExplicitContent {
            get;
            set;
        }

        public EditOptionalVal<bool> IsCompilation {
            get;
            set;
        }

        public EditOptionalVal<bool> IsLive {
            get;
            set;
        }

        public EditOptionalVal<bool> IsBootleg {
            get;
            set;
        }

        public EditOptionalVal<bool> IsPick {
            get;
            set;
        }

        public EditOptionalVal<AlbumType> Type {
            get;
            set;
        }

        public EditOptionalVal<int> Rating {
            get;
            set;
        }

        public EditList<string> Genres {
            get;
            set;
        }

        public EditList<string> Labels {
            get;
            set;
        }

        public EditList<Image> Images {
            get;
            set;
        }

        public EditOptionalRef<Image> MainImage {
            get;
            set;
        }

        public EditList<AlbumRelationshipEdit> Relationships {
            get;
            set;
        }

        public EditOptionalVal<bool> IsUserHidden {
            get;
            set;
        }

        public EditOptionalRef<string> Version {
            get;
            set;
        }

        public EditOptionalRef<AlbumLite> DuplicateOf {
            get;
            set;
        }

        public EditOptionalRef<string> Country {
            get;
            set;
        }

        public EditOptionalRef<string> CatalogNumber {
            get;
            set;
        }

        public EditOptionalRef<string> ProductCode {
            get;
            set;
        }

        public EditOptionalRef<PerformanceGrouping> PerformanceGrouping {
            get;
            set;
        }

        public IList<DiscEdit> Discs {
            get;
            set;
        }

        /// <summary>
        /// A single album-wide flag, distinct from the ClearEdits flag inside each wrapper.
        /// </summary>
        public bool ClearMetadataEdits {
            get;
            set;
        }

        /// <summary>
        /// Shared by all AlbumEdit instances and independent of the performer counter. Because it
        /// starts at 1, the part above the tag byte of a generated id is never zero.
        /// </summary>
        private static long __albumidgen = 1L;
    }

    /// <summary>
    /// Per-disc edit request, identified by MediaNumber rather than an id. Its Title, ReleaseDate
    /// and Image wrappers are created in the constructor, while LinkEdit and MemberAlbumId start
    /// empty.
    /// </summary>
    [ByVal]
    public sealed class DiscEdit {
        public DiscEdit() {
            Title = new EditOptionalRef<string>();
            ReleaseDate = new EditOptionalRef<NullDate>();
            Image = new EditOptionalRef<Image>();
        }

        public int MediaNumber {
            get;
            set;
        }

        public EditOptionalRef<string> Title {
            get;
            set;
        }

        public EditOptionalRef<NullDate> ReleaseDate {
            get;
            set;
        }

        public EditOptionalRef<Image> Image {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a disc edit can leave the link out entirely.
        /// </summary>
        public DiscLinkEdit? LinkEdit {
            get;
            set;
        }

        public long? MemberAlbumId {
            get;
            set;
        }
    }

    /// <summary>
    /// One credit in an album edit: a performer id (long) paired with a free-text role string.
    /// </summary>
    [ByVal]
    public sealed class CreditEdit {
        public long Performer {
            get;
            set;
        }

        public string Role {
            get;
            set;
        }
    }

    /// <summary>
    /// The read-side form of a performer relationship, carrying a PerformerLite object; it is the
    /// type PerformerEditInfo lists.
    /// </summary>
    [ByVal]
    public sealed class PerformerRelationship {
        public PerformerLite Performer {
            get;
            set;
        }

        public PerformerRelationshipType RelationshipType {
            get;
            set;
        }
    }

    /// <summary>
    /// The request-side counterpart of PerformerRelationship, carrying only the performer id as a
    /// long; it is the type PerformerEdit adds and removes.
    /// </summary>
    [ByVal]
    public sealed class PerformerRelationshipEdit {
        public long Performer {
            get;
            set;
        }

        public PerformerRelationshipType RelationshipType {
            get;
            set;
        }
    }

    /// <summary>
    /// Layered view of a performer for editing. It pairs the PerformerLite with an Info object per
    /// field, each showing the local, metadata, base, edit and resulting value. It mirrors
    /// PerformerEdit field by field, except that relationships hold PerformerRelationship objects
    /// instead of ids.
    /// </summary>
    [ByVal]
    public sealed class PerformerEditInfo {
        /// <summary>
        /// Every layered field is created here, but Performer itself stays null until assigned.
        /// </summary>
        public PerformerEditInfo() {
            IsClassicalComposer = new EditOptionalValInfo<bool>();
            Type = new EditOptionalValInfo<PerformerType>();
            Rating = new EditOptionalValInfo<int>();
            Name = new EditRequiredRefInfo<string>();
            LastFirstName = new EditOptionalRefInfo<string>();
            BirthPlace = new EditOptionalRefInfo<string>();
            DeathPlace = new EditOptionalRefInfo<string>();
            Country = new EditOptionalRefInfo<string>();
            BirthDate = new EditOptionalRefInfo<NullDate>();
            DeathDate = new EditOptionalRefInfo<NullDate>();
            YearsActive = new EditOptionalRefInfo<YearRange>();
            Images = new EditListInfo<Image>();
            MainImage = new EditOptionalRefInfo<Image>();
            Relationships = new EditListInfo<PerformerRelationship>();
            RelatedUrls = new EditListInfo<RelatedUrl>();
            Genres = new EditListInfo<string>();
            AlsoKnownAs = new EditListInfo<string>();
        }

        public PerformerLite Performer {
            get;
            set;
        }

        public EditOptionalValInfo<bool> IsClassicalComposer {
            get;
            set;
        }

        public EditOptionalValInfo<PerformerType> Type {
            get;
            set;
        }

        public EditOptionalValInfo<int> Rating {
            get;
            set;
        }

        public EditRequiredRefInfo<string> Name {
            get;
            set;
        }

        public EditOptionalRefInfo<string> LastFirstName {
            get;
            set;
        }

        public EditOptionalRefInfo<string> BirthPlace {
            get;
            set;
        }

        public EditOptionalRefInfo<string> DeathPlace {
            get;
            set;
        }

        public EditOptionalRefInfo<string> Country {
            get;
            set;
        }

        public EditOptionalRefInfo<NullDate> BirthDate {
            get;
            set;
        }

        public EditOptionalRefInfo<NullDate> DeathDate {
            get;
            set;
        }

        public EditOptionalRefInfo<YearRange> YearsActive {
            get;
            set;
        }

        public EditListInfo<Image> Images {
            get;
            set;
        }

        public EditOptionalRefInfo<Image> MainImage {
            get;
            set;
        }

        public EditListInfo<PerformerRelationship> Relationships {
            get;
            set;
        }

        public EditListInfo<RelatedUrl> RelatedUrls {
            get;
            set;
        }

        public EditListInfo<string> Genres {
            get;
            set;
        }

        public EditListInfo<string> AlsoKnownAs {
            get;
            set;
        }
    }

    /// <summary>
    /// Change request for one performer. It follows the AlbumEdit pattern: a generated tagged id,
    /// one request wrapper per field, and an overall ClearMetadataEdits flag.
    /// </summary>
    [ByVal]
    public sealed class PerformerEdit {
        public PerformerEdit() {
            // Uses its own counter starting at 1 and ORs in DbType.Performer, so the first
            // PerformerEdit gets (1 << 8) | tag, which is 256 | tag. Album and performer ids can
            // share the upper part and differ only in the tag byte.
            var id = __performeridgen++;
            PerformerId = (id << 8) | ((long)DbType.Performer);

            IsClassicalComposer = new EditOptionalVal<bool>();
            Type = new EditOptionalVal<PerformerType>();
            Rating = new EditOptionalVal<int>();
            Name = new EditRequiredRef<string>();
            LastFirstName = new EditOptionalRef<string>();
            BirthPlace = new EditOptionalRef<string>();
            DeathPlace = new EditOptionalRef<string>();
            Country = new EditOptionalRef<string>();
            BirthDate = new EditOptionalRef<NullDate>();
            DeathDate = new EditOptionalRef<NullDate>();
            YearsActive = new EditOptionalRef<YearRange>();
            Images = new EditList<Image>();
            MainImage = new EditOptionalRef<Image>();
            Relationships = new EditList<PerformerRelationshipEdit>();
            RelatedUrls = new EditList<RelatedUrl>();
            Genres = new EditList<string>();
            AlsoKnownAs = new EditList<string>();
        }

        public long PerformerId {
            get;
            set;
        }

        public EditOptionalVal<bool> IsClassicalComposer {
            get;
            set;
        }

        public EditOptionalVal<PerformerType> Type {
            get;
            set;
        }

        public EditOptionalVal<int> Rating {
            get;
            set;
        }

        public EditRequiredRef<string> Name {
            get;
            set;
        }

        public EditOptionalRef<string> LastFirstName {
            get;
            set;
        }

        public EditOptionalRef<string> BirthPlace {
            get;
            set;
        }

        public EditOptionalRef<string> DeathPlace {
            get;
            set;
        }

        public EditOptionalRef<string> Country {
            get;
            set;
        }

        public EditOptionalRef<NullDate> BirthDate {
            get;
            set;
        }

        public EditOptionalRef<NullDate> DeathDate {
            get;
            set;
        }

        public EditOptionalRef<YearRange> YearsActive {
            get;
            set;
        }

        public EditList<Image> Images {
            get;
            set;
        }

        public EditOptionalRef<Image> MainImage {
            get;
            set;
        }

        public EditList<PerformerRelationshipEdit> Relationships {
            get;
            set;
        }

        public EditList<RelatedUrl> RelatedUrls {
            get;
            set;
        }

        public EditList<string> Genres {
            get;
            set;
        }

        public EditList<string> AlsoKnownAs {
            get;
            set;
        }

        public bool ClearMetadataEdits {
            get;
            set;
        }

        /// <summary>
        /// Shared by all PerformerEdit instances. It is advanced once per constructor call.
        /// </summary>
        private static long __performeridgen = 1L;
    }

    /// <summary>
    /// A pending delete: the action to take together with the track and album involved. The empty
    /// constructor leaves all three at their defaults.
    /// </summary>
    [ByVal]
    public sealed class DeletePreview {
        public DeletePreview() { }

        public DeleteAction Action {
            get;
            set;
        }

        public TrackLite Track {
            get;
            set;
        }

        public AlbumLite Album {
            get;
            set;
        }
    }

    /// <summary>
    /// Pairs the preview that was acted on with the resulting status.
    /// </summary>
    [ByVal]
    public sealed class DeleteResult {
        public DeletePreview Preview {
            get;
            set;
        }

        public DeleteStatus Status {
            get;
            set;
        }
    }

    /// <summary>
    /// Layered list view. LocalValues, MetadataValues and BaseValues are the source layers,
    /// AddValues and RemoveValues are the edit layer, and Values is the resulting list. The
    /// Has*Layer flags record which layers exist, since an empty list alone cannot tell a missing
    /// layer from an empty one.
    /// </summary>
    [ByVal]
    public sealed class EditListInfo<T> {
        /// <summary>
        /// All six lists start empty and non-null. The bool flags start false and PreferLocalValues
        /// starts null.
        /// </summary>
        public EditListInfo() {
            LocalValues = new List<T>();
            MetadataValues = new List<T>();
            BaseValues = new List<T>();
            AddValues = new List<T>();
            RemoveValues = new List<T>();
            Values = new List<T>();
        }

        public IList<T> LocalValues {
            get;
            set;
        }

        public IList<T> MetadataValues {
            get;
            set;
        }

        public IList<T> BaseValues {
            get;
            set;
        }

        public bool ClearBaseValues {
            get;
            set;
        }

        /// <summary>
        /// BasePreferLocalValues is a plain bool, while PreferLocalValues is nullable so it can be
        /// absent as well as true or false.
        /// </summary>
        public bool BasePreferLocalValues {
            get;
            set;
        }

        public bool? PreferLocalValues {
            get;
            set;
        }

        public IList<T> AddValues {
            get;
            set;
        }

        public IList<T> RemoveValues {
            get;
            set;
        }

        public IList<T> Values {
            get;
            set;
        }

        public bool HasLocalLayer {
            get;
            set;
        }

        public bool HasMetadataLayer {
            get;
            set;
        }

        public bool HasEditLayer {
            get;
            set;
        }
    }

    /// <summary>
    /// Layered view of a required value-type field. BaseValue and Value are non-nullable T, unlike
    /// the nullable local, metadata and edit layers. There is no ClearBaseValue flag here.
    /// </summary>
    [ByVal]
    public sealed class EditRequiredValInfo<T> where T : struct {
        public T? LocalValue {
            get;
            set;
        }

        public T? MetadataValue {
            get;
            set;
        }

        /// <summary>
        /// Non-nullable, unlike the optional variant. A value type with no constructor starts at
        /// default(T), for example 0 for int.
        /// </summary>
        public T BaseValue {
            get;
            set;
        }

        public bool BasePreferLocalValue {
            get;
            set;
        }

        public bool? PreferLocalValue {
            get;
            set;
        }

        public T? EditValue {
            get;
            set;
        }

        public T Value {
            get;
            set;
        }

        public bool HasLocalLayer {
            get;
            set;
        }

        public bool HasMetadataLayer {
            get;
            set;
        }

        public bool HasEditLayer {
            get;
            set;
        }
    }

    /// <summary>
    /// Reference-type counterpart of EditRequiredValInfo, with no ClearBaseValue. With no
    /// constructor, every layer starts null and every flag starts false.
    /// </summary>
    [ByVal]
    public sealed class EditRequiredRefInfo<T> where T : class {
        public T LocalValue {
            get;
            set;
        }

        public T MetadataValue {
            get;
            set;
        }

        public T BaseValue {
            get;
            set;
        }

        public bool BasePreferLocalValue {
            get;
            set;
        }

        public bool? PreferLocalValue {
            get;
            set;
        }

        public T EditValue {
            get;
            set;
        }

        public T Value {
            get;
            set;
        }

        public bool HasLocalLayer {
            get;
            set;
        }

        public bool HasMetadataLayer {
            get;
            set;
        }

        public bool HasEditLayer {
            get;
            set;
        }
    }

    /// <summary>
    /// Layered view of an optional value-type field. Every layer including Value is T?, so null can
    /// represent an absent value. ClearBaseValue records whether the base value is cleared.
    /// </summary>
    [ByVal]
    public sealed class EditOptionalValInfo<T> where T : struct {
        public T? LocalValue {
            get;
            set;
        }

        public T? MetadataValue {
            get;
            set;
        }

        public T? BaseValue {
            get;
            set;
        }

        public bool ClearBaseValue {
            get;
            set;
        }

        public bool BasePreferLocalValue {
            get;
            set;
        }

        public bool? PreferLocalValue {
            get;
            set;
        }

        public T? EditValue {
            get;
            set;
        }

        public T? Value {
            get;
            set;
        }

        public bool HasLocalLayer {
            get;
            set;
        }

        public bool HasMetadataLayer {
            get;
            set;
        }

        public bool HasEditLayer {
            get;
            set;
        }
    }

    /// <summary>
    /// Reference-type counterpart of EditOptionalValInfo. With no constructor, all layers start
    /// null.
    /// </summary>
    [ByVal]
    public sealed class EditOptionalRefInfo<T> where T : class {
        public T LocalValue {
            get;
            set;
        }

        public T MetadataValue {
            get;
            set;
        }

        public T BaseValue {
            get;
            set;
        }

        public bool ClearBaseValue {
            get;
            set;
        }

        public bool BasePreferLocalValue {
            get;
            set;
        }

        public bool? PreferLocalValue {
            get;
            set;
        }

        public T EditValue {
            get;
            set;
        }

        public T Value {
            get;
            set;
        }

        public bool HasLocalLayer {
            get;
            set;
        }

        public bool HasMetadataLayer {
            get;
            set;
        }

        public bool HasEditLayer {
            get;
            set;
        }
    }

    /// <summary>
    /// List edit request: values to add and remove, an optional base clear, ClearEdits, and a
    /// local-preference choice with its own ClearPreferLocalValue flag. Only the two lists are
    /// created by the constructor, so both start empty rather than null.
    /// </summary>
    [ByVal]
    public sealed class EditList<T> {
        public EditList() {
            AddValues = new List<T>();
            RemoveValues = new List<T>();
        }

        /// <summary>
        /// Nullable here but a plain bool in EditListInfo, so a request can leave the base
        /// untouched by passing null, separate from an explicit false.
        /// </summary>
        public bool? ClearBaseValue {
            get;
            set;
        }

        public bool ClearEdits {
            get;
            set;
        }

        public bool? PreferLocalValue {
            get;
            set;
        }

        public bool ClearPreferLocalValue {
            get;
            set;
        }

        public IList<T> AddValues {
            get;
            set;
        }

        public IList<T> RemoveValues {
            get;
            set;
        }
    }

    /// <summary>
    /// Minimal request for a required value-type field. It has no ClearBaseValue, only ClearEdits,
    /// the preference fields and a nullable EditValue. With no constructor, EditValue starts null.
    /// </summary>
    [ByVal]
    public sealed class EditRequiredVal<T> where T : struct {
        public bool ClearEdits {
            get;
            set;
        }

        public bool? PreferLocalValue {
            get;
            set;
        }

        public bool ClearPreferLocalValue {
            get;
            set;
        }

        public T? EditValue {
            get;
            set;
        }
    }

    /// <summary>
    /// Reference-type counterpart of EditRequiredVal. EditValue starts null when the request does
    /// not set it.
    /// </summary>
    [ByVal]
    public sealed class EditRequiredRef<T> where T : class {
        public bool ClearEdits {
            get;
            set;
        }

        public bool? PreferLocalValue {
            get;
            set;
        }

        public bool ClearPreferLocalValue {
            get;
            set;
        }

        public T EditValue {
            get;
            set;
        }
    }

    /// <summary>
    /// Adds a nullable ClearBaseValue to the EditRequiredVal shape, which is what marks the field
    /// as optional.
    /// </summary>
    [ByVal]
    public sealed class EditOptionalVal<T> where T : struct {
        public bool? ClearBaseValue {
            get;
            set;
        }

        public bool ClearEdits {
            get;
            set;
        }

        public bool? PreferLocalValue {
            get;
            set;
        }

        public bool ClearPreferLocalValue {
            get;
            set;
        }

        public T? EditValue {
            get;
            set;
        }
    }

    /// <summary>
    /// Reference-type counterpart of EditOptionalVal. AlbumEdit and DiscEdit use it for strings,
    /// dates, images and other objects.
    /// </summary>
    [ByVal]
    public sealed class EditOptionalRef<T> where T : class {
        public bool? ClearBaseValue {
            get;
            set;
        }

        public bool ClearEdits {
            get;
            set;
        }

        public bool? PreferLocalValue {
            get;
            set;
        }

        public bool ClearPreferLocalValue {
            get;
            set;
        }

        public T EditValue {
            get;
            set;
        }
    }
}
