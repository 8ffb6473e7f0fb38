/*
 * Defines the ByVal request and result shapes for tag queries, tag creation and editing, entity
 * mappings and library metadata edits. Several areas come in pairs: an *Info class describes
 * current values using Lite objects and *Info wrappers, and a matching edit class carries the
 * requested changes. The edit class often names other entities by long id or Base object instead
 * of Lite. Many constructors pre-fill lists and wrappers so callers can set or add to them without
 * null checks. WorkEdit and PerformanceEdit draw their ids from static per-class counters at
 * construction.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Sort settings for a tag item query, kept in their own object so TagItemQueryCriteria can
    /// hold one and Clone can produce an independent copy for variations.
    /// </summary>
    [ByVal]
    public sealed class TagItemQueryOrdering
    {
        public TagItemOrdering Ordering { get; set; }
        public OrderingDirection Direction { get; set; }
        public bool OrderByLastFirstName { get; set; }
        public bool OrderComposersByLastFirstName { get; set; }
        public AlbumDatePreference AlbumDatePreference { get; set; }
        public string VariousArtistsSortKey { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: value-typed properties are duplicated and
        /// reference-typed ones, such as VariousArtistsSortKey, point at the same object. Because
        /// strings are immutable, reassigning a property on the copy never alters the original. The
        /// cast is needed because MemberwiseClone returns object.
        /// </summary>
        public TagItemQueryOrdering Clone()
        {
            return (TagItemQueryOrdering)MemberwiseClone();
        }
    }

    [ByVal]
    public sealed class TagItemQueryCriteria
    {
        /// <summary>
        /// Ordering starts as a fresh default instance so a caller can set sort fields directly on
        /// criteria.Ordering. UiLanguage, LanguagePreferences and TextFilter stay null until
        /// assigned.
        /// </summary>
        public TagItemQueryCriteria()
        {
            Ordering = new TagItemQueryOrdering();
        }

        public string UiLanguage { get; set; }
        public IList<string> LanguagePreferences { get; set; }
        public TagItemQueryOrdering Ordering { get; set; }
        public string TextFilter { get; set; }
    }

    /// <summary>
    /// Holds one query criteria object per item kind, each defaulting to null. Composers reuse
    /// PerformerQueryCriteria, so PerformerCriteria and ComposerCriteria share a type and differ
    /// only by the property that holds them.
    /// </summary>
    [ByVal]
    public sealed class SmartTagCriteria
    {
        public AlbumQueryCriteria AlbumCriteria { get; set; }
        public TrackQueryCriteria TrackCriteria { get; set; }
        public PerformerQueryCriteria PerformerCriteria { get; set; }
        public WorkQueryCriteria WorkCriteria { get; set; }
        public PerformerQueryCriteria ComposerCriteria { get; set; }
    }

    /// <summary>
    /// Each Clear flag is a separate bool beside its value (Profile, Description, Image). This lets
    /// one message carry a null value and a clear request as distinct states. Smart and explicit
    /// edits sit in two sub-objects that both default to null.
    /// </summary>
    [ByVal]
    public sealed class EditTagParameters
    {
        /// <summary>
        /// Leaves every property at its default: strings and objects null, flags false.
        /// </summary>
        public EditTagParameters()
        {
        }

        public string Name { get; set; }
        public bool AllowDuplicateName { get; set; }
        public bool ClearProfile { get; set; }
        public Profile Profile { get; set; }
        public bool ClearDescription { get; set; }
        public string Description { get; set; }
        public bool ClearImage { get; set; }
        public Image Image { get; set; }
        public EditSmartTagParameters EditSmartTag { get; set; }
        public EditExplicitTagParameters EditExplicitTag { get; set; }
    }

    [ByVal]
    public sealed class EditSmartTagParameters
    {
        public SmartTagCriteria Criteria { get; set; }
    }

    /// <summary>
    /// Describes changes to an explicit tag's contents as one Clear flag plus an Add list and a
    /// Remove list for each of eight item kinds. Composers use PerformerBase, the same element type
    /// as performers.
    /// </summary>
    [ByVal]
    public sealed class EditExplicitTagParameters
    {
        /// <summary>
        /// All sixteen lists start empty rather than null, so a caller only fills the kinds it
        /// changes. Code reading them can iterate without null checks unless a list was replaced
        /// with null through its public setter.
        /// </summary>
        public EditExplicitTagParameters()
        {
            AddAlbums = new List<AlbumBase>();
            RemoveAlbums = new List<AlbumBase>();
            AddTracks = new List<TrackBase>();
            RemoveTracks = new List<TrackBase>();
            AddWorks = new List<WorkBase>();
            RemoveWorks = new List<WorkBase>();
            AddPerformers = new List<PerformerBase>();
            RemovePerformers = new List<PerformerBase>();
            AddComposers = new List<PerformerBase>();
            RemoveComposers = new List<PerformerBase>();

            AddGenres = new List<GenreLite>();
            RemoveGenres = new List<GenreLite>();
            AddPlaylists = new List<Playlist>();
            RemovePlaylists = new List<Playlist>();
            AddTags = new List<TagBase>();
            RemoveTags = new List<TagBase>();
        }

        /// <summary>
        /// The Clear flags default to false and are independent of the lists, so a request may set
        /// ClearAlbums and still supply AddAlbums entries in the same message.
        /// </summary>
        public bool ClearAlbums { get; set; }
        public IList<AlbumBase> RemoveAlbums { get; set; }
        public IList<AlbumBase> AddAlbums { get; set; }

        public bool ClearTracks { get; set; }
        public IList<TrackBase> AddTracks { get; set; }
        public IList<TrackBase> RemoveTracks { get; set; }

        public bool ClearWorks { get; set; }
        public IList<WorkBase> AddWorks { get; set; }
        public IList<WorkBase> RemoveWorks { get; set; }

        public bool ClearPerformers { get; set; }
        public IList<PerformerBase> AddPerformers { get; set; }
        public IList<PerformerBase> RemovePerformers { get; set; }

        public bool ClearComposers { get; set; }
        public IList<PerformerBase> AddComposers { get; set; }
        public IList<PerformerBase> RemoveComposers { get; set; }

        public bool ClearGenres { get; set; }
        public IList<GenreLite> AddGenres { get; set; }
        public IList<GenreLite> RemoveGenres { get; set; }

        public bool ClearPlaylists { get; set; }
        public IList<Playlist> AddPlaylists { get; set; }
        public IList<Playlist> RemovePlaylists { get; set; }

        public bool ClearTags { get; set; }
        public IList<TagBase> AddTags { get; set; }
        public IList<TagBase> RemoveTags { get; set; }
    }

    /// <summary>
    /// Creation parameters; unlike EditTagParameters there are no Clear flags, since every value
    /// here is simply present or null.
    /// </summary>
    [ByVal]
    public sealed class CreateTagParameters
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Image Image { get; set; }
        public Profile Profile { get; set; }

        public bool AllowDuplicateName { get; set; }
        public SmartTagCriteria Criteria { get; set; }
        /// <summary>
        /// Nullable, so leaving TagId unset is a state distinct from every Sooid value.
        /// </summary>
        public Sooid? TagId { get; set; }
    }

    /// <summary>
    /// NewTag and DuplicatedTag are separate fields, so a result can carry either one, both or
    /// neither.
    /// </summary>
    [ByVal]
    public sealed class CreateTagResult
    {
        public TagLite NewTag { get; set; }
        public TagLite DuplicatedTag { get; set; }
    }

    [ByVal]
    public sealed class EditTagResult
    {
        public TagLite DuplicatedTag { get; set; }
    }

    /// <summary>
    /// Lists the albums whose edit info is wanted, plus language preferences. Both lists default to
    /// null because no constructor fills them.
    /// </summary>
    [ByVal]
    public sealed class AlbumEditInfoParameters
    {
        public IList<AlbumBase> Albums { get; set; }
        public IList<string> LanguagePreferences { get; set; }
    }

    [ByVal]
    public sealed class PerformerEditInfoParameters
    {
        public IList<PerformerBase> Performers { get; set; }
        public IList<string> LanguagePreferences { get; set; }
    }

    /// <summary>
    /// Display form of a mapping: both ends are PerformerLite. The edit form, PerformerMapping,
    /// holds PerformerBase instead.
    /// </summary>
    [ByVal]
    public sealed class PerformerMappingInfo
    {
        public PerformerLite SourcePerformer { get; set; }
        public PerformerLite TargetPerformer { get; set; }
    }

    [ByVal]
    public sealed class PerformerMapping
    {
        public PerformerBase SourcePerformer { get; set; }
        public PerformerBase TargetPerformer { get; set; }
    }

    /// <summary>
    /// The constructor starts Mappings as an empty list, so an info object with no mappings has
    /// zero entries rather than null.
    /// </summary>
    [ByVal]
    public sealed class PerformerMappingEditInfo
    {
        public PerformerMappingEditInfo()
        {
            Mappings = new List<PerformerMappingInfo>();
        }

        public IList<PerformerMappingInfo> Mappings { get; set; }
    }

    /// <summary>
    /// RemoveMappings names only the source performer, whereas AddMappings needs a full source and
    /// target pair. Both lists start empty.
    /// </summary>
    [ByVal]
    public sealed class PerformerMappingEdit
    {
        public PerformerMappingEdit()
        {
            RemoveMappings = new List<PerformerBase>();
            AddMappings = new List<PerformerMapping>();
        }

        public IList<PerformerBase> RemoveMappings { get; set; }
        public IList<PerformerMapping> AddMappings { get; set; }
    }

    /// <summary>
    /// Same shape as the performer mapping types, with WorkLite on the display side and WorkBase in
    /// WorkMapping.
    /// </summary>
    [ByVal]
    public sealed class WorkMappingInfo
    {
        public WorkLite SourceWork { get; set; }
        public WorkLite TargetWork { get; set; }
    }

    [ByVal]
    public sealed class WorkMapping
    {
        public WorkBase SourceWork { get; set; }
        public WorkBase TargetWork { get; set; }
    }

    [ByVal]
    public sealed class WorkMappingEditInfo
    {
        public WorkMappingEditInfo()
        {
            Mappings = new List<WorkMappingInfo>();
        }

        public IList<WorkMappingInfo> Mappings { get; set; }
    }

    /// <summary>
    /// As with performers, removal is keyed by the source work alone while additions carry both
    /// ends. Both lists start empty.
    /// </summary>
    [ByVal]
    public sealed class WorkMappingEdit
    {
        public WorkMappingEdit()
        {
            RemoveMappings = new List<WorkBase>();
            AddMappings = new List<WorkMapping>();
        }

        public IList<WorkBase> RemoveMappings { get; set; }
        public IList<WorkMapping> AddMappings { get; set; }
    }


    /// <summary>
    /// Display form of a genre mapping; IsEdited is an extra flag that the string-based
    /// GenreMapping does not carry.
    /// </summary>
    [ByVal]
    public sealed class GenreMappingInfo
    {
        public GenreLite LocalGenre { get; set; }
        public GenreLite Genre { get; set; }
        public bool IsEdited { get; set; }
    }

    /// <summary>
    /// Unlike performer and work mappings, genres map by plain strings on both ends.
    /// </summary>
    [ByVal]
    public sealed class GenreMapping
    {
        public string LocalGenre { get; set; }
        public string Genre { get; set; }
    }

    [ByVal]
    public sealed class GenreMappingEditInfo
    {
        public GenreMappingEditInfo()
        {
            Mappings = new List<GenreMappingInfo>();
        }

        public IList<GenreMappingInfo> Mappings { get; set; }
    }

    /// <summary>
    /// RemoveMappings here takes whole GenreMapping pairs, not only the source as in the performer
    /// and work edit types. Both lists start empty.
    /// </summary>
    [ByVal]
    public sealed class GenreMappingEdit
    {
        public GenreMappingEdit()
        {
            AddMappings = new List<GenreMapping>();
            RemoveMappings = new List<GenreMapping>();
        }

        public IList<GenreMapping> AddMappings { get; set; }
        public IList<GenreMapping> RemoveMappings { get; set; }
    }

    /// <summary>
    /// Bundles edits for six entity kinds into one request. The constructor fills every list with
    /// an empty one, so kinds with no changes stay empty rather than null.
    /// </summary>
    [ByVal]
    public sealed class LibraryEdit
    {
        public LibraryEdit()
        {
            Tracks = new List<TrackEdit>();
            Albums = new List<AlbumEdit>();
            Performers = new List<PerformerEdit>();
            Works = new List<WorkEdit>();
            Performances = new List<PerformanceEdit>();
            Genres = new List<GenreEdit>();
        }

        public IList<PerformerEdit> Performers { get; set; }
        public IList<AlbumEdit> Albums { get; set; }
        public IList<TrackEdit> Tracks { get; set; }
        public IList<WorkEdit> Works { get; set; }
        public IList<PerformanceEdit> Performances { get; set; }
        public IList<GenreEdit> Genres { get; set; }
    }

    /// <summary>
    /// Current genre values for editing. The constructor creates both wrappers, so Parent and
    /// Description are non-null on a new instance while Genre stays null.
    /// </summary>
    [ByVal]
    public sealed class GenreEditInfo
    {
        public GenreEditInfo()
        {
            Parent = new EditOptionalRefInfo<GenreLite>();
            Description = new EditOptionalRefInfo<String>();
        }

        public GenreLite Genre { get; set; }
        public EditOptionalRefInfo<GenreLite> Parent { get; set; }
        public EditOptionalRefInfo<String> Description { get; set; }
    }

    /// <summary>
    /// Names the genre being edited by string, whereas GenreEditInfo holds a GenreLite. Parent
    /// still refers to a GenreLite, not an id.
    /// </summary>
    [ByVal]
    public sealed class GenreEdit
    {
        public GenreEdit()
        {
            Parent = new EditOptionalRef<GenreLite>();
            Description = new EditOptionalRef<String>();
        }

        public String Genre { get; set; }
        public EditOptionalRef<GenreLite> Parent { get; set; }
        public EditOptionalRef<String> Description { get; set; }
        public Boolean ClearMetadataEdits { get; set; }
    }

    /// <summary>
    /// Current work values for editing. Composers appear here as PerformerLite objects but as long
    /// ids in WorkEdit.
    /// </summary>
    [ByVal]
    public sealed class WorkEditInfo
    {
        public WorkEditInfo()
        {
            Composers = new EditListInfo<PerformerLite>();
            Title = new EditRequiredRefInfo<String>();
            Type = new EditOptionalRefInfo<string>();
            Period = new EditOptionalRefInfo<string>();
            Form = new EditOptionalRefInfo<string>();
            CompositionStartDate = new EditOptionalRefInfo<NullDate>();
            CompositionEndDate = new EditOptionalRefInfo<NullDate>();
            CatalogNumbers = new EditListInfo<CatalogNumber>();
            Instrumentation = new EditOptionalRefInfo<Instrumentation>();
        }

        public WorkLite Work { get; set; }
        public EditListInfo<PerformerLite> Composers { get; set; }
        public EditRequiredRefInfo<String> Title { get; set; }
        public EditOptionalRefInfo<string> Type { get; set; }
        public EditOptionalRefInfo<string> Period { get; set; }
        public EditOptionalRefInfo<string> Form { get; set; }
        public EditOptionalRefInfo<NullDate> CompositionStartDate { get; set; }
        public EditOptionalRefInfo<NullDate> CompositionEndDate { get; set; }
        public EditOptionalRefInfo<Description> Description { get; set; }
        public EditListInfo<CatalogNumber> CatalogNumbers { get; set; }
        public EditOptionalRefInfo<Instrumentation> Instrumentation { get; set; }
    }

    /// <summary>
    /// Changes for one work. It gets a generated WorkId at construction, and composers are referred
    /// to by long id.
    /// </summary>
    [ByVal]
    public sealed class WorkEdit
    {
        /// <summary>
        /// Static, so one counter is shared by every WorkEdit in the process and keeps rising
        /// across instances. Nothing here resets it.
        /// </summary>
        private static long __workidgen = 1;

        public WorkEdit()
        {
            // Post-increment hands out 1, 2, 3 and so on. The shift then moves that count above
            // the low 8 bits and the OR puts 32 into the low byte. The first instance gets (1 <<
            // 8) | 32 = 288 and the second (2 << 8) | 32 = 544. Counts above 2^55 - 1 would shift
            // bits into the sign bit.
            var workId = __workidgen++;
            WorkId = (workId << 8) | 32L;
            Composers = new EditList<long>();
            Title = new EditRequiredRef<String>();
            Type = new EditOptionalRef<string>();
            Period = new EditOptionalRef<string>();
            Form = new EditOptionalRef<string>();
            CompositionStartDate = new EditOptionalRef<NullDate>();
            CompositionEndDate = new EditOptionalRef<NullDate>();
            Description = new EditOptionalRef<Description>();
            CatalogNumbers = new EditList<CatalogNumber>();
            Instrumentation = new EditOptionalRef<Instrumentation>();
        }

        /// <summary>
        /// Public setter, so the generated id can be replaced after construction.
        /// </summary>
        public long WorkId { get; set; }
        /// <summary>
        /// Composer changes are expressed as performer ids, not PerformerLite objects as in
        /// WorkEditInfo.
        /// </summary>
        public EditList<long> Composers { get; set; }
        public EditRequiredRef<String> Title { get; set; }
        public EditOptionalRef<string> Type { get; set; }
        public EditOptionalRef<string> Period { get; set; }
        public EditOptionalRef<string> Form { get; set; }
        public EditOptionalRef<NullDate> CompositionStartDate { get; set; }
        public EditOptionalRef<NullDate> CompositionEndDate { get; set; }
        public EditOptionalRef<Description> Description { get; set; }
        public EditList<CatalogNumber> CatalogNumbers { get; set; }
        public EditOptionalRef<Instrumentation> Instrumentation { get; set; }
        public Boolean ClearMetadataEdits { get; set; }
    }

    [ByVal]
    public sealed class PerformanceEditInfo
    {
        public PerformanceEditInfo()
        {
            Work = new EditRequiredRefInfo<WorkLite>();
        }

        public PerformanceLite Performance { get; set; }
        public EditRequiredRefInfo<WorkLite> Work { get; set; }
    }

    [ByVal]
    public sealed class PerformanceEdit
    {
        /// <summary>
        /// A static counter separate from the WorkEdit one. Because the low byte here is 33 and in
        /// WorkEdit it is 32, a PerformanceId never equals a WorkId even when both counters hold
        /// the same number.
        /// </summary>
        private static long __performanceidgen = 1;

        public PerformanceEdit()
        {
            var pfId = __performanceidgen++;
            // The same packing as WorkEdit with 33 in the low byte. The first instance gets (1 <<
            // 8) | 33 = 289 and the second (2 << 8) | 33 = 545.
            PerformanceId = (pfId << 8) | 33L;
            // The target work is given as a long id inside EditRequiredVal, whereas
            // PerformanceEditInfo shows it as a WorkLite.
            Work = new EditRequiredVal<long>();
        }

        public long PerformanceId { get; set; }
        public EditRequiredVal<long> Work { get; set; }
        public Boolean ClearMetadataEdits { get; set; }
    }

    /// <summary>
    /// Val wrappers hold the long, int, bool and DateTime fields, and Ref wrappers hold string,
    /// NullDate and PerformanceLite. FileCreationTime and FileModificationTime are plain nullable
    /// values outside any wrapper.
    /// </summary>
    [ByVal]
    public sealed class TrackEditInfo
    {
        /// <summary>
        /// Every wrapper is created up front, so only Track and the two file times start null.
        /// </summary>
        public TrackEditInfo()
        {
            AlbumId = new EditRequiredValInfo<long>();
            MetadataTrackId = new EditOptionalValInfo<long>();
            Performance = new EditOptionalRefInfo<PerformanceLite>();
            Title = new EditRequiredRefInfo<string>();
            TrackNumber = new EditRequiredValInfo<int>();
            MediaNumber = new EditRequiredValInfo<int>();
            ImportDate = new EditRequiredValInfo<DateTime>();

            IsPick = new EditOptionalValInfo<bool>();
            ContainsExplicitContent = new EditOptionalValInfo<bool>();
            Credits = new EditListInfo<Credit>();
            IsUserHidden = new EditOptionalValInfo<bool>();
            IsLive = new EditOptionalValInfo<bool>();
            PerformanceLocation = new EditOptionalRefInfo<string>();
            PerformanceStartDate = new EditOptionalRefInfo<NullDate>();
            PerformanceEndDate = new EditOptionalRefInfo<NullDate>();
        }

        public TrackLite Track { get; set; }
        public EditRequiredValInfo<long> AlbumId { get; set; }
        public EditOptionalValInfo<long> MetadataTrackId { get; set; }
        public EditOptionalRefInfo<PerformanceLite> Performance { get; set; }
        public EditRequiredRefInfo<string> Title { get; set; }
        public EditRequiredValInfo<int> TrackNumber { get; set; }
        public EditRequiredValInfo<int> MediaNumber { get; set; }
        public EditOptionalValInfo<bool> IsPick { get; set; }
        public EditOptionalValInfo<bool> ContainsExplicitContent { get; set; }
        public EditListInfo<Credit> Credits { get; set; }
        public EditRequiredValInfo<DateTime> ImportDate { get; set; }
        public EditOptionalValInfo<bool> IsUserHidden { get; set; }
        public EditOptionalValInfo<bool> IsLive { get; set; }
        public EditOptionalRefInfo<string> PerformanceLocation { get; set; }
        public EditOptionalRefInfo<NullDate> PerformanceStartDate { get; set; }
        public EditOptionalRefInfo<NullDate> PerformanceEndDate { get; set; }
        public DateTime? FileCreationTime { get; set; }
        public DateTime? FileModificationTime { get; set; }
    }

    /// <summary>
    /// Changes for one track. Unlike WorkEdit and PerformanceEdit, TrackId is not generated here
    /// and stays 0 until assigned. Performance is a long id and Credits holds CreditEdit entries,
    /// where TrackEditInfo uses PerformanceLite and Credit.
    /// </summary>
    [ByVal]
    public sealed class TrackEdit
    {
        /// <summary>
        /// Creates every wrapper; TracksFromAlbumId and TrackId are left at null and 0.
        /// </summary>
        public TrackEdit()
        {
            AlbumId = new EditRequiredVal<long>();
            MetadataTrackId = new EditOptionalVal<long>();
            Performance = new EditOptionalVal<long>();
            Title = new EditRequiredRef<string>();
            TrackNumber = new EditRequiredVal<int>();
            MediaNumber = new EditRequiredVal<int>();
            ImportDate = new EditRequiredVal<DateTime>();
            IsPick = new EditOptionalVal<bool>();
            ContainsExplicitContent = new EditOptionalVal<bool>();
            Credits = new EditList<CreditEdit>();
            IsUserHidden = new EditOptionalVal<bool>();
            IsLive = new EditOptionalVal<bool>();
            PerformanceLocation = new EditOptionalRef<string>();
            PerformanceStartDate = new EditOptionalRef<NullDate>();
            PerformanceEndDate = new EditOptionalRef<NullDate>();
        }

        /// <summary>
        /// Nullable, so an unset value is distinct from every album id, including 0.
        /// </summary>
        public long? TracksFromAlbumId { get; set; }
        public long TrackId { get; set; }
        public EditRequiredVal<long> AlbumId { get; set; }
        public EditOptionalVal<long> MetadataTrackId { get; set; }
        public EditOptionalVal<long> Performance { get; set; }
        public EditRequiredRef<String> Title { get; set; }
        public EditRequiredVal<int> TrackNumber { get; set; }
        public EditRequiredVal<int> MediaNumber { get; set; }
        public EditRequiredVal<DateTime> ImportDate { get; set; }
        public EditOptionalVal<bool> IsPick { get; set; }
        public EditOptionalVal<bool> ContainsExplicitContent { get; set; }
        public EditList<CreditEdit> Credits { get; set; }
        public EditOptionalVal<bool> IsUserHidden { get; set; }
        public EditOptionalVal<bool> IsLive { get; set; }
        public EditOptionalRef<string> PerformanceLocation { get; set; }
        public EditOptionalRef<NullDate> PerformanceStartDate { get; set; }
        public EditOptionalRef<NullDate> PerformanceEndDate { get; set; }
        public Boolean ClearMetadataEdits { get; set; }
        /// <summary>
        /// These two flags are separate from the ImportDate wrapper. Both default to false, and
        /// nothing here prevents setting both, or setting one alongside an ImportDate value.
        /// </summary>
        public Boolean SetImportDateToFileModificationTime { get; set; }
        public Boolean SetImportDateToFileCreationTime { get; set; }
    }

    /// <summary>
    /// Display form of a relationship, holding the related album as AlbumLite.
    /// </summary>
    [ByVal]
    public sealed class AlbumRelationship
    {
        public AlbumLite Album { get; set; }
        public AlbumRelationshipType RelationshipType { get; set; }
    }

    /// <summary>
    /// Edit form of AlbumRelationship: the related album is named by long id instead of an
    /// AlbumLite.
    /// </summary>
    [ByVal]
    public sealed class AlbumRelationshipEdit
    {
        public long Album { get; set; }
        public AlbumRelationshipType RelationshipType { get; set; }
    }

    /// <summary>
    /// Current album values for editing, one info wrapper per field. Discs is a plain list of
    /// DiscEditInfo rather than a wrapper.
    /// </summary>
    [ByVal]
    public sealed class AlbumEditInfo
    {
        /// <summary>
        /// Every wrapper and the Discs list are created here, so Album is the only property that
        /// starts null.
        /// </summary>
        public AlbumEditInfo()
        {
            MetadataAlbumId = new EditOptionalValInfo<long>();
            Title = new EditRequiredRefInfo<String>();
            OriginalReleaseDate = new EditOptionalRefInfo<NullDate>();
            ReleaseDate = new EditOptionalRefInfo<NullDate>();
            RecordingStartDate = new EditOptionalRefInfo<NullDate>();
            RecordingEndDate = new EditOptionalRefInfo<NullDate>();
            MainPerformers = new EditListInfo<PerformerLite>();
            PerformedBy = new EditRequiredRefInfo<String>();
            Credits = new EditListInfo<Credit>();
            ContainsExplicitContent = new EditOptionalValInfo<bool>();
            IsCompilation = new EditOptionalValInfo<bool>();
            IsLive = new EditOptionalValInfo<bool>();
            IsBootleg = new EditOptionalValInfo<bool>();
            IsPick = new EditOptionalValInfo<bool>();
            // Type is an AlbumType inside a Val wrapper, like the int and bool fields, while
            // dates, strings, images and related albums use Ref wrappers.
            Type = new EditOptionalValInfo<AlbumType>();
            Rating = new EditOptionalValInfo<int>();
            Genres = new EditListInfo<string>();
            Labels = new EditListInfo<string>();
            Images = new EditListInfo<Image>();
            MainImage = new EditOptionalRefInfo<Image>();
            Relationships = new EditListInfo<AlbumRelationship>();
            IsUserHidden = new EditOptionalValInfo<bool>();
            Version = new EditOptionalRefInfo<string>();
            DuplicateOf = new EditOptionalRefInfo<AlbumLite>();
            Country = new EditOptionalRefInfo<string>();
            CatalogNumber = new EditOptionalRefInfo<string>();
            ProductCode = new EditOptionalRefInfo<string>();
            PerformanceGrouping = new EditOptionalRefInfo<PerformanceGrouping>();
            Discs = new List<DiscEditInfo>();
        }

        public AlbumLite Album { get; set; }
        public EditOptionalValInfo<long> MetadataAlbumId { get; set; }
        public EditRequiredRefInfo<String> Title { get; set; }
        public EditOptionalRefInfo<NullDate> OriginalReleaseDate { get; set; }
        public EditOptionalRefInfo<NullDate> RecordingStartDate { get; set; }
        public EditOptionalRefInfo<NullDate> RecordingEndDate { get; set; }
        public EditOptionalRefInfo<NullDate> ReleaseDate { get; set; }
        public EditListInfo<PerformerLite> MainPerformers { get; set; }
        public EditRequiredRefInfo<String> PerformedBy { get; set; }
        public EditListInfo<Credit> Credits { get; set; }
        public EditOptionalValInfo<bool> ContainsExplicitContent { get; set; }
        public EditOptionalValInfo<bool> IsCompilation { get; set; }
        public EditOptionalValInfo<bool> IsLive { get; set; }
        public EditOptionalValInfo<bool> IsBootleg { get; set; }
        public EditOptionalValInfo<bool> IsPick { get; set; }
        public EditOptionalValInfo<AlbumType> Type { get; set; }
        public EditOptionalValInfo<int> Rating { get; set; }
        public EditListInfo<string> Genres { get; set; }
        public EditListInfo<string> Labels { get; set; }
        public EditListInfo<Image> Images { get; set; }
        public EditOptionalRefInfo<Image> MainImage { get; set; }
        public EditListInfo<AlbumRelationship> Relationships { get; set; }
        public EditOptionalValInfo<bool> IsUserHidden { get; set; }
        public EditOptionalRefInfo<string> Version { get; set; }
        public EditOptionalRefInfo<AlbumLite> DuplicateOf { get; set; }
        public EditOptionalRefInfo<String> Country { get; set; }
        public EditOptionalRefInfo<String> CatalogNumber { get; set; }
        public EditOptionalRefInfo<String> ProductCode { get; set; }
        public EditOptionalRefInfo<PerformanceGrouping> PerformanceGrouping { get; set; }
        public IList<DiscEditInfo> Discs { get; set; }
    }
}
