/*
 * Exposes properties of data objects from the Zalsabex.Broker.Api namespace to the Zendazo runtime
 * through static getter and setter methods grouped per type. Each getter casts the untyped self to
 * the concrete type, reads one property, and wraps the result with binding.MakeDynamic into a
 * Value. Each setter casts self, asks binding.CoerceValue for an object of the property's declared
 * type, casts that object and assigns it. The methods keep no state of their own and touch only
 * the object passed as self. Method names pair a snake_case form with the PascalCase property,
 * such as local_genre with LocalGenre.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zendazo.Runtime;
using System.Diagnostics.CodeAnalysis;
using Zalsabex;
using Zalsabex.Broker.Api;

/// <summary>
/// Adapter for GenreMapping with a getter and a setter for each of two string properties,
/// local_genre for LocalGenre and genre for Genre. No other member of GenreMapping is reachable
/// through this class.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_GenreMapping
{
    /// <summary>
    /// Every getter in this file follows this shape: cast, read, wrap. For example, calling it with
    /// a GenreMapping whose LocalGenre holds some text reads that string and returns whatever Value
    /// MakeDynamic builds from it. Calling it with a PerformerMapping as self throws at the cast
    /// before any property is read.
    /// </summary>
    public static Value property_get_local_genre(Binding binding, object self) {
        // The direct cast requires self to be a GenreMapping or a subtype; any other object throws
        // InvalidCastException, and a null self ends in a NullReferenceException.
        GenreMapping dotnetSelf = (GenreMapping)self;
        return binding.MakeDynamic(dotnetSelf.LocalGenre);
    }
    public static Value property_get_genre(Binding binding, object self) {
        GenreMapping dotnetSelf = (GenreMapping)self;
        return binding.MakeDynamic(dotnetSelf.Genre);
    }
    /// <summary>
    /// Every setter in this file follows this order: cast self, coerce the value, then assign.
    /// Because self is cast first, a wrong self type fails before CoerceValue runs. If coercion
    /// throws, LocalGenre keeps its previous value.
    /// </summary>
    public static void property_set_local_genre(Binding binding, object self, Value value) {
        GenreMapping dotnetSelf = (GenreMapping)self;
        // A reference-type cast lets null through, so if CoerceValue returns null, LocalGenre is
        // set to null.
        dotnetSelf.LocalGenre = (String)binding.CoerceValue(value, typeof(String));
    }
    /// <summary>
    /// Setting Genre leaves LocalGenre untouched; nothing here checks the two strings against each
    /// other.
    /// </summary>
    public static void property_set_genre(Binding binding, object self, Value value) {
        GenreMapping dotnetSelf = (GenreMapping)self;
        dotnetSelf.Genre = (String)binding.CoerceValue(value, typeof(String));
    }
}

/// <summary>
/// Adapter for PerformerMapping with a source and a target performer, both typed PerformerBase when
/// set.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformerMapping
{
    /// <summary>
    /// Getters for target and source are independent reads, so the order in which they are called
    /// does not change either result.
    /// </summary>
    public static Value property_get_target_performer(Binding binding, object self) {
        PerformerMapping dotnetSelf = (PerformerMapping)self;
        return binding.MakeDynamic(dotnetSelf.TargetPerformer);
    }
    public static Value property_get_source_performer(Binding binding, object self) {
        PerformerMapping dotnetSelf = (PerformerMapping)self;
        return binding.MakeDynamic(dotnetSelf.SourcePerformer);
    }
    public static void property_set_target_performer(Binding binding, object self, Value value) {
        PerformerMapping dotnetSelf = (PerformerMapping)self;
        // The object CoerceValue returns must be a PerformerBase or derived from it, otherwise the
        // cast throws and TargetPerformer is left as it was.
        dotnetSelf.TargetPerformer = (Zalsabex.Broker.Api.PerformerBase)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.PerformerBase));
    }
    public static void property_set_source_performer(Binding binding, object self, Value value) {
        PerformerMapping dotnetSelf = (PerformerMapping)self;
        // Mirrors the target setter. Assigning the same performer to both sides is not rejected
        // here.
        dotnetSelf.SourcePerformer = (Zalsabex.Broker.Api.PerformerBase)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.PerformerBase));
    }
}

/// <summary>
/// Adapter for PerformerMappingInfo. It uses the same property names as PerformerMapping, but its
/// setters request PerformerLite. The same script value set through the two adapters is therefore
/// coerced to different target types.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformerMappingInfo
{
    public static Value property_get_target_performer(Binding binding, object self) {
        PerformerMappingInfo dotnetSelf = (PerformerMappingInfo)self;
        return binding.MakeDynamic(dotnetSelf.TargetPerformer);
    }
    public static Value property_get_source_performer(Binding binding, object self) {
        PerformerMappingInfo dotnetSelf = (PerformerMappingInfo)self;
        return binding.MakeDynamic(dotnetSelf.SourcePerformer);
    }
    public static void property_set_target_performer(Binding binding, object self, Value value) {
        PerformerMappingInfo dotnetSelf = (PerformerMappingInfo)self;
        // Coerces to PerformerLite rather than PerformerBase; an object that CoerceValue can only
        // produce as PerformerBase would fail this cast.
        dotnetSelf.TargetPerformer = (Zalsabex.Broker.Api.PerformerLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.PerformerLite));
    }
    public static void property_set_source_performer(Binding binding, object self, Value value) {
        PerformerMappingInfo dotnetSelf = (PerformerMappingInfo)self;
        // Same rule as the target setter: the coerced object must be a PerformerLite, otherwise
        // the cast throws before SourcePerformer changes.
        dotnetSelf.SourcePerformer = (Zalsabex.Broker.Api.PerformerLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.PerformerLite));
    }
}

/// <summary>
/// Adapter for PerformerMappingEditInfo, whose only exposed property is the Mappings list of
/// PerformerMappingInfo items.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformerMappingEditInfo
{
    public static Value property_get_mappings(Binding binding, object self) {
        PerformerMappingEditInfo dotnetSelf = (PerformerMappingEditInfo)self;
        // Whatever Mappings holds, including null, is passed to MakeDynamic as it is.
        return binding.MakeDynamic(dotnetSelf.Mappings);
    }
    public static void property_set_mappings(Binding binding, object self, Value value) {
        PerformerMappingEditInfo dotnetSelf = (PerformerMappingEditInfo)self;
        // The cast accepts any implementation of IList<PerformerMappingInfo>. The setter swaps the
        // whole list reference and offers no way to add or remove single entries.
        dotnetSelf.Mappings = (IList<PerformerMappingInfo>)binding.CoerceValue(value, typeof(IList<PerformerMappingInfo>));
    }
}

/// <summary>
/// Adapter for WorkMapping, shaped like the PerformerMapping adapter but with WorkBase for both the
/// source and target work.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_WorkMapping
{
    public static Value property_get_target_work(Binding binding, object self) {
        WorkMapping dotnetSelf = (WorkMapping)self;
        // Reads TargetWork with no null check, so an unset work reaches MakeDynamic as it stands.
        return binding.MakeDynamic(dotnetSelf.TargetWork);
    }
    public static Value property_get_source_work(Binding binding, object self) {
        WorkMapping dotnetSelf = (WorkMapping)self;
        return binding.MakeDynamic(dotnetSelf.SourceWork);
    }
    public static void property_set_target_work(Binding binding, object self, Value value) {
        WorkMapping dotnetSelf = (WorkMapping)self;
        // The coerced object must be a WorkBase or a subtype, otherwise the cast throws and
        // TargetWork is unchanged.
        dotnetSelf.TargetWork = (Zalsabex.Broker.Api.WorkBase)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.WorkBase));
    }
    public static void property_set_source_work(Binding binding, object self, Value value) {
        WorkMapping dotnetSelf = (WorkMapping)self;
        // Source and target are set separately; a caller wanting a complete mapping must call both
        // setters.
        dotnetSelf.SourceWork = (Zalsabex.Broker.Api.WorkBase)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.WorkBase));
    }
}

/// <summary>
/// Adapter for WorkMappingInfo. It uses the same names as WorkMapping, but its setters request
/// WorkLite.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_WorkMappingInfo
{
    public static Value property_get_target_work(Binding binding, object self) {
        WorkMappingInfo dotnetSelf = (WorkMappingInfo)self;
        return binding.MakeDynamic(dotnetSelf.TargetWork);
    }
    public static Value property_get_source_work(Binding binding, object self) {
        WorkMappingInfo dotnetSelf = (WorkMappingInfo)self;
        return binding.MakeDynamic(dotnetSelf.SourceWork);
    }
    public static void property_set_target_work(Binding binding, object self, Value value) {
        WorkMappingInfo dotnetSelf = (WorkMappingInfo)self;
        // Coerces to WorkLite; an object that is only a WorkBase would fail this cast.
        dotnetSelf.TargetWork = (Zalsabex.Broker.Api.WorkLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.WorkLite));
    }
    public static void property_set_source_work(Binding binding, object self, Value value) {
        WorkMappingInfo dotnetSelf = (WorkMappingInfo)self;
        // Same rule as the target setter above, applied to SourceWork.
        dotnetSelf.SourceWork = (Zalsabex.Broker.Api.WorkLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.WorkLite));
    }
}

/// <summary>
/// Adapter for WorkMappingEditInfo, which exposes one list of WorkMappingInfo entries.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_WorkMappingEditInfo
{
    public static Value property_get_mappings(Binding binding, object self) {
        WorkMappingEditInfo dotnetSelf = (WorkMappingEditInfo)self;
        // The list is wrapped as returned by the Mappings property.
        return binding.MakeDynamic(dotnetSelf.Mappings);
    }
    public static void property_set_mappings(Binding binding, object self, Value value) {
        WorkMappingEditInfo dotnetSelf = (WorkMappingEditInfo)self;
        // Replaces the list reference as a whole. The elements must already be WorkMappingInfo
        // objects as far as the interface cast is concerned.
        dotnetSelf.Mappings = (IList<WorkMappingInfo>)binding.CoerceValue(value, typeof(IList<WorkMappingInfo>));
    }
}

/// <summary>
/// Adapter for QobuzGenre, with a display name and an identifier.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_QobuzGenre
{
    public static Value property_get_name(Binding binding, object self) {
        QobuzGenre dotnetSelf = (QobuzGenre)self;
        return binding.MakeDynamic(dotnetSelf.Name);
    }
    public static Value property_get_genre_id(Binding binding, object self) {
        QobuzGenre dotnetSelf = (QobuzGenre)self;
        // GenreId is read as a string, so the script receives text rather than a number.
        return binding.MakeDynamic(dotnetSelf.GenreId);
    }
    public static void property_set_name(Binding binding, object self, Value value) {
        QobuzGenre dotnetSelf = (QobuzGenre)self;
        dotnetSelf.Name = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_genre_id(Binding binding, object self, Value value) {
        QobuzGenre dotnetSelf = (QobuzGenre)self;
        // GenreId is coerced to String rather than to a numeric type, so a numeric script value is
        // accepted only if CoerceValue turns it into text.
        dotnetSelf.GenreId = (String)binding.CoerceValue(value, typeof(String));
    }
}

/// <summary>
/// Adapter for TidalCollection: two strings and an Int32 album count.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TidalCollection
{
    public static Value property_get_tidal_collection_id(Binding binding, object self) {
        TidalCollection dotnetSelf = (TidalCollection)self;
        return binding.MakeDynamic(dotnetSelf.TidalCollectionId);
    }
    public static Value property_get_name(Binding binding, object self) {
        TidalCollection dotnetSelf = (TidalCollection)self;
        return binding.MakeDynamic(dotnetSelf.Name);
    }
    public static Value property_get_album_count(Binding binding, object self) {
        TidalCollection dotnetSelf = (TidalCollection)self;
        // AlbumCount is an Int32 and goes through MakeDynamic like the string properties.
        return binding.MakeDynamic(dotnetSelf.AlbumCount);
    }
    public static void property_set_tidal_collection_id(Binding binding, object self, Value value) {
        TidalCollection dotnetSelf = (TidalCollection)self;
        dotnetSelf.TidalCollectionId = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_name(Binding binding, object self, Value value) {
        TidalCollection dotnetSelf = (TidalCollection)self;
        dotnetSelf.Name = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_album_count(Binding binding, object self, Value value) {
        TidalCollection dotnetSelf = (TidalCollection)self;
        // Unboxing requires the object from CoerceValue to be exactly a boxed Int32. A boxed Int64
        // or a null result throws at this cast, so range and type conversion depend entirely on
        // CoerceValue.
        dotnetSelf.AlbumCount = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
}

/// <summary>
/// Adapter for the closed type PartialList&lt;PerformerLite&gt;. Each closed PartialList needs its
/// own class because self is cast to one specific construction; passing a
/// PartialList&lt;AlbumLite&gt; here throws.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PartialList_bt_1l_Zalsabex_Broker_Api_PerformerLite_l
{
    /// <summary>
    /// TotalCount, Offset and Items are read independently. Nothing here checks that Offset plus
    /// the number of Items stays within TotalCount.
    /// </summary>
    public static Value property_get_total_count(Binding binding, object self) {
        PartialList<PerformerLite> dotnetSelf = (PartialList<PerformerLite>)self;
        return binding.MakeDynamic(dotnetSelf.TotalCount);
    }
    public static Value property_get_offset(Binding binding, object self) {
        PartialList<PerformerLite> dotnetSelf = (PartialList<PerformerLite>)self;
        return binding.MakeDynamic(dotnetSelf.Offset);
    }
    public static Value property_get_items(Binding binding, object self) {
        PartialList<PerformerLite> dotnetSelf = (PartialList<PerformerLite>)self;
        return binding.MakeDynamic(dotnetSelf.Items);
    }
    public static void property_set_total_count(Binding binding, object self, Value value) {
        PartialList<PerformerLite> dotnetSelf = (PartialList<PerformerLite>)self;
        // If CoerceValue yields 50 for a list whose Items hold 10 entries, TotalCount becomes 50
        // anyway, because no bound is checked.
        dotnetSelf.TotalCount = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_offset(Binding binding, object self, Value value) {
        PartialList<PerformerLite> dotnetSelf = (PartialList<PerformerLite>)self;
        // Offset is stored without a range check; a negative Int32 coming out of CoerceValue is
        // assigned as it is.
        dotnetSelf.Offset = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_items(Binding binding, object self, Value value) {
        PartialList<PerformerLite> dotnetSelf = (PartialList<PerformerLite>)self;
        // Replaces Items wholesale. TotalCount and Offset are not updated to match the new list.
        dotnetSelf.Items = (IList<PerformerLite>)binding.CoerceValue(value, typeof(IList<PerformerLite>));
    }
}

/// <summary>
/// Same paged-list shape as the PerformerLite adapter, closed over AlbumLite.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PartialList_bt_1l_Zalsabex_Broker_Api_AlbumLite_l
{
    public static Value property_get_total_count(Binding binding, object self) {
        PartialList<AlbumLite> dotnetSelf = (PartialList<AlbumLite>)self;
        return binding.MakeDynamic(dotnetSelf.TotalCount);
    }
    public static Value property_get_offset(Binding binding, object self) {
        PartialList<AlbumLite> dotnetSelf = (PartialList<AlbumLite>)self;
        return binding.MakeDynamic(dotnetSelf.Offset);
    }
    public static Value property_get_items(Binding binding, object self) {
        PartialList<AlbumLite> dotnetSelf = (PartialList<AlbumLite>)self;
        return binding.MakeDynamic(dotnetSelf.Items);
    }
    public static void property_set_total_count(Binding binding, object self, Value value) {
        PartialList<AlbumLite> dotnetSelf = (PartialList<AlbumLite>)self;
        // Like the other count setters, this needs a boxed Int32 from CoerceValue or the unboxing
        // cast throws.
        dotnetSelf.TotalCount = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_offset(Binding binding, object self, Value value) {
        PartialList<AlbumLite> dotnetSelf = (PartialList<AlbumLite>)self;
        dotnetSelf.Offset = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_items(Binding binding, object self, Value value) {
        PartialList<AlbumLite> dotnetSelf = (PartialList<AlbumLite>)self;
        // The list must implement IList<AlbumLite>; a list of another element type fails the cast.
        dotnetSelf.Items = (IList<AlbumLite>)binding.CoerceValue(value, typeof(IList<AlbumLite>));
    }
}

/// <summary>
/// Same paged-list shape, closed over TrackLite.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PartialList_bt_1l_Zalsabex_Broker_Api_TrackLite_l
{
    public static Value property_get_total_count(Binding binding, object self) {
        PartialList<TrackLite> dotnetSelf = (PartialList<TrackLite>)self;
        return binding.MakeDynamic(dotnetSelf.TotalCount);
    }
    public static Value property_get_offset(Binding binding, object self) {
        PartialList<TrackLite> dotnetSelf = (PartialList<TrackLite>)self;
        return binding.MakeDynamic(dotnetSelf.Offset);
    }
    public static Value property_get_items(Binding binding, object self) {
        PartialList<TrackLite> dotnetSelf = (PartialList<TrackLite>)self;
        // Items is wrapped directly, so an empty page reaches the runtime as an empty list and an
        // unset one as null.
        return binding.MakeDynamic(dotnetSelf.Items);
    }
    public static void property_set_total_count(Binding binding, object self, Value value) {
        PartialList<TrackLite> dotnetSelf = (PartialList<TrackLite>)self;
        dotnetSelf.TotalCount = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_offset(Binding binding, object self, Value value) {
        PartialList<TrackLite> dotnetSelf = (PartialList<TrackLite>)self;
        dotnetSelf.Offset = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_items(Binding binding, object self, Value value) {
        PartialList<TrackLite> dotnetSelf = (PartialList<TrackLite>)self;
        // Swapping Items leaves Offset and TotalCount at their previous values.
        dotnetSelf.Items = (IList<TrackLite>)binding.CoerceValue(value, typeof(IList<TrackLite>));
    }
}

/// <summary>
/// Same paged-list shape, closed over Playlist.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PartialList_bt_1l_Zalsabex_Broker_Api_Playlist_l
{
    public static Value property_get_total_count(Binding binding, object self) {
        PartialList<Playlist> dotnetSelf = (PartialList<Playlist>)self;
        return binding.MakeDynamic(dotnetSelf.TotalCount);
    }
    public static Value property_get_offset(Binding binding, object self) {
        PartialList<Playlist> dotnetSelf = (PartialList<Playlist>)self;
        return binding.MakeDynamic(dotnetSelf.Offset);
    }
    public static Value property_get_items(Binding binding, object self) {
        PartialList<Playlist> dotnetSelf = (PartialList<Playlist>)self;
        // Reads Items only; paging metadata is fetched through the separate offset and total_count
        // getters.
        return binding.MakeDynamic(dotnetSelf.Items);
    }
    public static void property_set_total_count(Binding binding, object self, Value value) {
        PartialList<Playlist> dotnetSelf = (PartialList<Playlist>)self;
        dotnetSelf.TotalCount = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_offset(Binding binding, object self, Value value) {
        PartialList<Playlist> dotnetSelf = (PartialList<Playlist>)self;
        dotnetSelf.Offset = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_items(Binding binding, object self, Value value) {
        PartialList<Playlist> dotnetSelf = (PartialList<Playlist>)self;
        // The list must implement IList<Playlist>; otherwise the cast throws before Items changes.
        dotnetSelf.Items = (IList<Playlist>)binding.CoerceValue(value, typeof(IList<Playlist>));
    }
}

/// <summary>
/// Same paged-list shape, closed over ZenvenexArtist.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PartialList_bt_1l_Zalsabex_Broker_Api_ZenvenexArtist_l
{
    /// <summary>
    /// The cast targets PartialList&lt;ZenvenexArtist&gt; exactly, so a page of another element
    /// type throws here.
    /// </summary>
    public static Value property_get_total_count(Binding binding, object self) {
        PartialList<ZenvenexArtist> dotnetSelf = (PartialList<ZenvenexArtist>)self;
        return binding.MakeDynamic(dotnetSelf.TotalCount);
    }
    public static Value property_get_offset(Binding binding, object self) {
        PartialList<ZenvenexArtist> dotnetSelf = (PartialList<ZenvenexArtist>)self;
        return binding.MakeDynamic(dotnetSelf.Offset);
    }
    public static Value property_get_items(Binding binding, object self) {
        PartialList<ZenvenexArtist> dotnetSelf = (PartialList<ZenvenexArtist>)self;
        // Each item is a ZenvenexArtist, whose own properties are reached through the
        // ZenvenexArtist adapter that follows.
        return binding.MakeDynamic(dotnetSelf.Items);
    }
    public static void property_set_total_count(Binding binding, object self, Value value) {
        PartialList<ZenvenexArtist> dotnetSelf = (PartialList<ZenvenexArtist>)self;
        dotnetSelf.TotalCount = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_offset(Binding binding, object self, Value value) {
        PartialList<ZenvenexArtist> dotnetSelf = (PartialList<ZenvenexArtist>)self;
        dotnetSelf.Offset = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_items(Binding binding, object self, Value value) {
        PartialList<ZenvenexArtist> dotnetSelf = (PartialList<ZenvenexArtist>)self;
        // Assigning Items does not recompute TotalCount or Offset.
        dotnetSelf.Items = (IList<ZenvenexArtist>)binding.CoerceValue(value, typeof(IList<ZenvenexArtist>));
    }
}

/// <summary>
/// Adapter for ZenvenexArtist. It reads values from two sources: name, photo and avatar come from a
/// static helper in Zalsabex.Client, and the rest come from properties on the object. Only the
/// properties have setters here.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ZenvenexArtist
{
    public static Value property_get_name(Binding binding, object self) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // The name is not read from a property on the artist. The artist is passed to
        // brooexposure_BROKERZenvenexArtist.property_get_name and its result is wrapped. There is
        // no name setter, so name is read-only through this adapter.
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERZenvenexArtist.property_get_name(dotnetSelf));
    }
    public static Value property_get_photo(Binding binding, object self) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // Photo comes from the same static helper and likewise has no setter in this adapter.
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERZenvenexArtist.property_get_photo(dotnetSelf));
    }
    public static Value property_get_avatar(Binding binding, object self) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // Avatar follows the same pattern as name and photo: a helper call, no setter.
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERZenvenexArtist.property_get_avatar(dotnetSelf));
    }
    public static Value property_get_num_shows(Binding binding, object self) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // NumShows and NumAlbums are separate Int32 counters with matching setters below.
        return binding.MakeDynamic(dotnetSelf.NumShows);
    }
    public static Value property_get_num_albums(Binding binding, object self) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        return binding.MakeDynamic(dotnetSelf.NumAlbums);
    }
    public static Value property_get_artist_name(Binding binding, object self) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // ArtistName is a plain property, separate from the helper-supplied name above.
        return binding.MakeDynamic(dotnetSelf.ArtistName);
    }
    public static Value property_get_artist_id(Binding binding, object self) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // ArtistId is an Int64, unlike the Int32 ids in the venue and event adapters.
        return binding.MakeDynamic(dotnetSelf.ArtistId);
    }
    public static Value property_get_artist(Binding binding, object self) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        return binding.MakeDynamic(dotnetSelf.Artist);
    }
    public static void property_set_num_shows(Binding binding, object self, Value value) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // Requires a boxed Int32 from CoerceValue; no lower bound is enforced, so a negative count
        // is stored.
        dotnetSelf.NumShows = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_num_albums(Binding binding, object self, Value value) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        dotnetSelf.NumAlbums = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_artist_name(Binding binding, object self, Value value) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // Setting ArtistName does not affect the value returned by the name getter, which comes
        // from the helper.
        dotnetSelf.ArtistName = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_artist_id(Binding binding, object self, Value value) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // Unboxing needs exactly a boxed Int64 here. A boxed Int32 from CoerceValue would throw,
        // so the requested type typeof(Int64) must match the cast.
        dotnetSelf.ArtistId = (Int64)binding.CoerceValue(value, typeof(Int64));
    }
    public static void property_set_artist(Binding binding, object self, Value value) {
        ZenvenexArtist dotnetSelf = (ZenvenexArtist)self;
        // Artist is a nested PerformerLite. Setting it does not update ArtistName or ArtistId, and
        // those setters do not update Artist.
        dotnetSelf.Artist = (Zalsabex.Broker.Api.PerformerLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.PerformerLite));
    }
}

/// <summary>
/// Adapter for ZenvenexVenue, with a string name and an Int32 id.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ZenvenexVenue
{
    public static Value property_get_name(Binding binding, object self) {
        ZenvenexVenue dotnetSelf = (ZenvenexVenue)self;
        return binding.MakeDynamic(dotnetSelf.Name);
    }
    public static Value property_get_id(Binding binding, object self) {
        ZenvenexVenue dotnetSelf = (ZenvenexVenue)self;
        return binding.MakeDynamic(dotnetSelf.Id);
    }
    public static void property_set_name(Binding binding, object self, Value value) {
        ZenvenexVenue dotnetSelf = (ZenvenexVenue)self;
        dotnetSelf.Name = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_id(Binding binding, object self, Value value) {
        ZenvenexVenue dotnetSelf = (ZenvenexVenue)self;
        // Id is unboxed as Int32, so a value coerced to any other numeric type would fail this
        // cast.
        dotnetSelf.Id = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
}

/// <summary>
/// Adapter for ZenvenexSong, which exposes a single Title string.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ZenvenexSong
{
    public static Value property_get_title(Binding binding, object self) {
        ZenvenexSong dotnetSelf = (ZenvenexSong)self;
        return binding.MakeDynamic(dotnetSelf.Title);
    }
    public static void property_set_title(Binding binding, object self, Value value) {
        ZenvenexSong dotnetSelf = (ZenvenexSong)self;
        // A null result from CoerceValue is stored as a null Title.
        dotnetSelf.Title = (String)binding.CoerceValue(value, typeof(String));
    }
}

/// <summary>
/// Adapter for ZenvenexDecade: a list of Int32 years and a text label.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ZenvenexDecade
{
    public static Value property_get_years(Binding binding, object self) {
        ZenvenexDecade dotnetSelf = (ZenvenexDecade)self;
        // Years is returned as held; nothing here requires the years to fall within one decade.
        return binding.MakeDynamic(dotnetSelf.Years);
    }
    public static Value property_get_decade_text(Binding binding, object self) {
        ZenvenexDecade dotnetSelf = (ZenvenexDecade)self;
        return binding.MakeDynamic(dotnetSelf.DecadeText);
    }
    public static void property_set_years(Binding binding, object self, Value value) {
        ZenvenexDecade dotnetSelf = (ZenvenexDecade)self;
        // Replaces the whole Years list and leaves DecadeText unchanged, so the two can disagree
        // after a set.
        dotnetSelf.Years = (IList<Int32>)binding.CoerceValue(value, typeof(IList<Int32>));
    }
    public static void property_set_decade_text(Binding binding, object self, Value value) {
        ZenvenexDecade dotnetSelf = (ZenvenexDecade)self;
        // DecadeText is set independently of Years.
        dotnetSelf.DecadeText = (String)binding.CoerceValue(value, typeof(String));
    }
}

/// <summary>
/// Adapter for SongkickEvent, the largest in this file, covering ten properties of string, Int32,
/// NullDate, Boolean and string-list types.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SongkickEvent
{
    public static Value property_get_venue(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        return binding.MakeDynamic(dotnetSelf.Venue);
    }
    public static Value property_get_url(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        return binding.MakeDynamic(dotnetSelf.Url);
    }
    public static Value property_get_type(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        return binding.MakeDynamic(dotnetSelf.Type);
    }
    public static Value property_get_name(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        return binding.MakeDynamic(dotnetSelf.Name);
    }
    public static Value property_get_location(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        return binding.MakeDynamic(dotnetSelf.Location);
    }
    public static Value property_get_id(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        return binding.MakeDynamic(dotnetSelf.Id);
    }
    public static Value property_get_end_date(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        // EndDate and Date are NullDate values and pass through MakeDynamic like every other type.
        return binding.MakeDynamic(dotnetSelf.EndDate);
    }
    public static Value property_get_date(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        return binding.MakeDynamic(dotnetSelf.Date);
    }
    public static Value property_get_canceled(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        // Canceled is a Boolean, wrapped like the other values.
        return binding.MakeDynamic(dotnetSelf.Canceled);
    }
    public static Value property_get_artists(Binding binding, object self) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        // Artists is a list of plain strings, not ZenvenexArtist or PerformerLite objects.
        return binding.MakeDynamic(dotnetSelf.Artists);
    }
    public static void property_set_venue(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        dotnetSelf.Venue = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_url(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        dotnetSelf.Url = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_type(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        dotnetSelf.Type = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_name(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        dotnetSelf.Name = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_location(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        dotnetSelf.Location = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_id(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        // Id is unboxed as Int32, so CoerceValue must return exactly a boxed Int32.
        dotnetSelf.Id = (Int32)binding.CoerceValue(value, typeof(Int32));
    }
    public static void property_set_end_date(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        // The cast expects the object from CoerceValue to be a NullDate; anything else fails the
        // cast. Date and EndDate are set separately, and nothing orders them.
        dotnetSelf.EndDate = (NullDate)binding.CoerceValue(value, typeof(NullDate));
    }
    public static void property_set_date(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        // Mirrors the EndDate setter; setting Date leaves EndDate as it was.
        dotnetSelf.Date = (NullDate)binding.CoerceValue(value, typeof(NullDate));
    }
    public static void property_set_canceled(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        // Unboxing needs exactly a boxed Boolean; a null from CoerceValue throws here.
        dotnetSelf.Canceled = (Boolean)binding.CoerceValue(value, typeof(Boolean));
    }
    public static void property_set_artists(Binding binding, object self, Value value) {
        SongkickEvent dotnetSelf = (SongkickEvent)self;
        // Replaces the artist name list as a whole.
        dotnetSelf.Artists = (IList<String>)binding.CoerceValue(value, typeof(IList<String>));
    }
}

/// <summary>
/// Adapter for BumpMachine, with two string properties for machine name and machine id.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_BumpMachine
{
    public static Value property_get_machine_name(Binding binding, object self) {
        BumpMachine dotnetSelf = (BumpMachine)self;
        return binding.MakeDynamic(dotnetSelf.MachineName);
    }
    public static Value property_get_machine_id(Binding binding, object self) {
        BumpMachine dotnetSelf = (BumpMachine)self;
        // MachineId is exposed as a string.
        return binding.MakeDynamic(dotnetSelf.MachineId);
    }
    public static void property_set_machine_name(Binding binding, object self, Value value) {
        BumpMachine dotnetSelf = (BumpMachine)self;
        dotnetSelf.MachineName = (String)binding.CoerceValue(value, typeof(String));
    }
    public static void property_set_machine_id(Binding binding, object self, Value value) {
        BumpMachine dotnetSelf = (BumpMachine)self;
        // MachineId is coerced to String, so a numeric script value depends on CoerceValue
        // producing text.
        dotnetSelf.MachineId = (String)binding.CoerceValue(value, typeof(String));
    }
}

/// <summary>
/// Adapter for CreateTagResult, which holds two TagLite slots, NewTag and DuplicatedTag.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_CreateTagResult
{
    public static Value property_get_new_tag(Binding binding, object self) {
        CreateTagResult dotnetSelf = (CreateTagResult)self;
        return binding.MakeDynamic(dotnetSelf.NewTag);
    }
    public static Value property_get_duplicated_tag(Binding binding, object self) {
        CreateTagResult dotnetSelf = (CreateTagResult)self;
        // DuplicatedTag is read the same way as NewTag; this adapter reads both and does not check
        // which one is set.
        return binding.MakeDynamic(dotnetSelf.DuplicatedTag);
    }
    public static void property_set_new_tag(Binding binding, object self, Value value) {
        CreateTagResult dotnetSelf = (CreateTagResult)self;
        // Stores whatever TagLite CoerceValue produces. Nothing here keeps NewTag and
        // DuplicatedTag from both being set.
        dotnetSelf.NewTag = (TagLite)binding.CoerceValue(value, typeof(TagLite));
    }
    public static void property_set_duplicated_tag(Binding binding, object self, Value value) {
        CreateTagResult dotnetSelf = (CreateTagResult)self;
        // The cast needs a TagLite or a subtype. A null result passes the cast and clears
        // DuplicatedTag.
        dotnetSelf.DuplicatedTag = (TagLite)binding.CoerceValue(value, typeof(TagLite));
    }
}
