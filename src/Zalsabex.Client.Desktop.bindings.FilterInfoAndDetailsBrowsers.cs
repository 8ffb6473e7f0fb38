/*
 * Lets a binding runtime read, write and observe three browser-model types and one filter-info
 * type through untyped entry points. Every method receives the runtime's Binding as b and the
 * target object as p0, and casts p0 to the concrete type before use. Getters wrap a property value
 * with b.MakeDynamic, and setters pass the incoming Value through b.CoerceValue before assigning
 * it. Event methods attach or detach a delegate bound to the Binding's Handler1 method. The
 * method_ members hand back reflection handles for the runtime to invoke itself instead of calling
 * the model.
 */
using System;

/// <summary>
/// Read-only adapter: it exposes getters only, so the runtime cannot change a
/// TrackBrowserFilterInfo through it. Passing any other type as p0 fails at the cast with
/// InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TrackBrowserFilterInfo {
/// <summary>
/// Unlike the direct property reads further down, works and the next five getters take their value
/// from a static helper on brooexposure_BROKERTrackBrowserFilterInfo. Changing what they expose
/// means changing that helper, not a property of TrackBrowserFilterInfo.
/// </summary>
public static Zendazo.Runtime.Value property_get_works(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_BROKERTrackBrowserFilterInfo.property_get_works((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0));
}

public static Zendazo.Runtime.Value property_get_performers(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_BROKERTrackBrowserFilterInfo.property_get_performers((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0));
}

public static Zendazo.Runtime.Value property_get_producers(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_BROKERTrackBrowserFilterInfo.property_get_producers((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0));
}

public static Zendazo.Runtime.Value property_get_ensembles(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_BROKERTrackBrowserFilterInfo.property_get_ensembles((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0));
}

public static Zendazo.Runtime.Value property_get_conductors(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_BROKERTrackBrowserFilterInfo.property_get_conductors((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0));
}

/// <summary>
/// Composers is the last of the six helper-backed getters. From sources onward, each getter reads a
/// property of the object directly.
/// </summary>
public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)Zalsabex.Client.Models.brooexposure_BROKERTrackBrowserFilterInfo.property_get_composers((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0));
}

/// <summary>
/// The (object) cast boxes the property when it is a value type, so MakeDynamic always receives an
/// object regardless of the property's declared type.
/// </summary>
public static Zendazo.Runtime.Value property_get_sources(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).Sources);
}

public static Zendazo.Runtime.Value property_get_roles(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).Roles);
}

public static Zendazo.Runtime.Value property_get_qualities(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).Qualities);
}

public static Zendazo.Runtime.Value property_get_periods(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).Periods);
}

public static Zendazo.Runtime.Value property_get_labels(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).Labels);
}

/// <summary>
/// The count getters return the property as stored and do no arithmetic. For example, played and
/// not-played counts are separate properties, and nothing here checks that they add up to anything.
/// </summary>
public static Zendazo.Runtime.Value property_get_is_played_count(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsPlayedCount);
}

public static Zendazo.Runtime.Value property_get_is_not_played_count(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsNotPlayedCount);
}

public static Zendazo.Runtime.Value property_get_is_not_live_count(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsNotLiveCount);
}

public static Zendazo.Runtime.Value property_get_is_not_in_library_count(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsNotInLibraryCount);
}

public static Zendazo.Runtime.Value property_get_is_not_complete_performance_count(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsNotCompletePerformanceCount);
}

public static Zendazo.Runtime.Value property_get_is_live_count(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsLiveCount);
}

public static Zendazo.Runtime.Value property_get_is_in_library_count(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsInLibraryCount);
}

/// <summary>
/// This is the only getter in the class without the Count suffix. It reads IsInLibrary, which is a
/// separate property from IsInLibraryCount read just above.
/// </summary>
public static Zendazo.Runtime.Value property_get_is_in_library(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsInLibrary);
}

public static Zendazo.Runtime.Value property_get_is_favorite_count(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsFavoriteCount);
}

public static Zendazo.Runtime.Value property_get_is_complete_performance_count(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).IsCompletePerformanceCount);
}

public static Zendazo.Runtime.Value property_get_instrumentations(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).Instrumentations);
}

public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).Genres);
}

/// <summary>
/// Genres and GenreObjects are separate properties read independently. A caller that wants both
/// must request both names.
/// </summary>
public static Zendazo.Runtime.Value property_get_genreobjects(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).GenreObjects);
}

public static Zendazo.Runtime.Value property_get_forms(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Broker.Api.TrackBrowserFilterInfo)p0).Forms);
}
}
/// <summary>
/// Event-only adapter for one closed DetailsBrowser type; its four type arguments are spelled out
/// in the class name. The Changed event of this type carries a WorkHistogramBrowser, not the
/// DetailsBrowser itself, so the delegate type below must be Action of WorkHistogramBrowser to
/// match the event exactly.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowser_bt_4l_Zalsabex_Client_Models_WorkHistogramBrowser_c_Zalsabex_Broker_Api_WorkHistogramBrowser_c_Zalsabex_Broker_Api_HistogramBrowserItem_bt_1l_Zalsabex_Broker_Api_WorkLite_l_c_Zalsabex_Client_Models_WorkHistogramBrowserItem_l {
/// <summary>
/// GetMethod looks up an instance method named Handler1 on Binding, public or not, that takes a
/// single object parameter. CreateDelegate binds it to b as an Action of the event's argument type,
/// which works because a reference-type argument can be passed where object is expected. If no such
/// Handler1 exists, GetMethod yields null and CreateDelegate throws ArgumentNullException.
/// </summary>
public static void subscribe(Zendazo.Runtime.Binding b, object p0) {
    ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.WorkHistogramBrowser, Zalsabex.Broker.Api.WorkHistogramBrowser, Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>, Zalsabex.Client.Models.WorkHistogramBrowserItem>)p0).Changed += (Action<Zalsabex.Client.Models.WorkHistogramBrowser>)System.Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.WorkHistogramBrowser>), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

/// <summary>
/// Builds a new delegate instead of keeping the one from subscribe. Removal still matches because
/// delegate equality compares target and method, so it only detaches the handler that was attached
/// with this same Binding instance b.
/// </summary>
public static void unsubscribe(Zendazo.Runtime.Binding b, object p0) {
    ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.WorkHistogramBrowser, Zalsabex.Broker.Api.WorkHistogramBrowser, Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>, Zalsabex.Client.Models.WorkHistogramBrowserItem>)p0).Changed -= (Action<Zalsabex.Client.Models.WorkHistogramBrowser>)System.Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.WorkHistogramBrowser>), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}
}
/// <summary>
/// Event-only adapter for one closed GroupedDetailsBrowser type with five type arguments. Here the
/// Changed event passes the browser itself, so the delegate type is Action of that full closed
/// generic type.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_GroupedDetailsBrowser_bt_5l_Zalsabex_Broker_Api_PerformerTracksBrowser_c_Zalsabex_Broker_Api_PerformerTracksGroup_c_Zalsabex_Client_Models_PerformerTracksGroup_c_Zalsabex_Broker_Api_TrackBrowserItem_c_Zalsabex_Client_Models_TrackBrowserItem_l {
/// <summary>
/// Uses the same Handler1 lookup and binding as the other subscribe methods, but casts the delegate
/// to Action of this GroupedDetailsBrowser type. The cast type must equal the event's handler type
/// or the += will not compile.
/// </summary>
public static void subscribe(Zendazo.Runtime.Binding b, object p0) {
    ((Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerTracksBrowser, Zalsabex.Broker.Api.PerformerTracksGroup, Zalsabex.Client.Models.PerformerTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>)p0).Changed += (Action<Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerTracksBrowser, Zalsabex.Broker.Api.PerformerTracksGroup, Zalsabex.Client.Models.PerformerTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>>)System.Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerTracksBrowser, Zalsabex.Broker.Api.PerformerTracksGroup, Zalsabex.Client.Models.PerformerTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>>), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

/// <summary>
/// The removal matches the delegate added by subscribe only when it is called with the same Binding
/// instance.
/// </summary>
public static void unsubscribe(Zendazo.Runtime.Binding b, object p0) {
    ((Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerTracksBrowser, Zalsabex.Broker.Api.PerformerTracksGroup, Zalsabex.Client.Models.PerformerTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>)p0).Changed -= (Action<Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerTracksBrowser, Zalsabex.Broker.Api.PerformerTracksGroup, Zalsabex.Client.Models.PerformerTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>>)System.Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.PerformerTracksBrowser, Zalsabex.Broker.Api.PerformerTracksGroup, Zalsabex.Client.Models.PerformerTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>>), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}
}
/// <summary>
/// Full adapter for FilterablePerformerAlbumsBrowser: getters, setters, method handles and Changed
/// subscription. Collection-like properties such as Roles, Performers or Genres have getters only
/// here, while the text filter, ordering, CriteriaMode switches and boolean flags are also
/// writable. The runtime can therefore change how each criterion list is applied, but not the lists
/// themselves.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FilterablePerformerAlbumsBrowser {
/// <summary>
/// TextFilter is returned as the string is held, null included. MakeDynamic decides how null is
/// represented to the runtime.
/// </summary>
public static Zendazo.Runtime.Value property_get_text_filter(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).TextFilter);
}

public static Zendazo.Runtime.Value property_get_sources(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Sources);
}

/// <summary>
/// Each criteria list with a _mode counterpart, such as roles and roles_mode, is exposed as two
/// independent values. Reading one does not read the other.
/// </summary>
public static Zendazo.Runtime.Value property_get_roles_mode(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RolesMode);
}

public static Zendazo.Runtime.Value property_get_roles(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Roles);
}

public static Zendazo.Runtime.Value property_get_require_is_played(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RequireIsPlayed);
}

public static Zendazo.Runtime.Value property_get_require_is_live(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RequireIsLive);
}

public static Zendazo.Runtime.Value property_get_require_is_favorite(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RequireIsFavorite);
}

public static Zendazo.Runtime.Value property_get_require_in_library(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RequireInLibrary);
}

public static Zendazo.Runtime.Value property_get_qualities(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Qualities);
}

public static Zendazo.Runtime.Value property_get_producers_mode(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).ProducersMode);
}

public static Zendazo.Runtime.Value property_get_producers(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Producers);
}

public static Zendazo.Runtime.Value property_get_performers_mode(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).PerformersMode);
}

public static Zendazo.Runtime.Value property_get_performers(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Performers);
}

/// <summary>
/// Ordering and OrderingIsAscending are separate properties. A sort needs both: the string selects
/// the ordering and the flag its direction.
/// </summary>
public static Zendazo.Runtime.Value property_get_ordering_is_ascending(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).OrderingIsAscending);
}

public static Zendazo.Runtime.Value property_get_ordering(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Ordering);
}

public static Zendazo.Runtime.Value property_get_labels_mode(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).LabelsMode);
}

public static Zendazo.Runtime.Value property_get_labels(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Labels);
}

/// <summary>
/// IncludeHidden is returned as stored. Its setter below is the only way the runtime can change it
/// through this adapter.
/// </summary>
public static Zendazo.Runtime.Value property_get_include_hidden(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).IncludeHidden);
}

public static Zendazo.Runtime.Value property_get_groups(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Groups);
}

public static Zendazo.Runtime.Value property_get_genres_mode(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).GenresMode);
}

public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Genres);
}

public static Zendazo.Runtime.Value property_get_genreobjects(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).GenreObjects);
}

/// <summary>
/// FilterInfo is handed to MakeDynamic as an object without being converted. Its own members are
/// reached only if the runtime has an adapter for its runtime type.
/// </summary>
public static Zendazo.Runtime.Value property_get_filter_info(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).FilterInfo);
}

public static Zendazo.Runtime.Value property_get_exclude_in_library(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).ExcludeInLibrary);
}

public static Zendazo.Runtime.Value property_get_ensembles_mode(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).EnsemblesMode);
}

public static Zendazo.Runtime.Value property_get_ensembles(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Ensembles);
}

public static Zendazo.Runtime.Value property_get_disable_equivalence_based_duplicate_handling(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).DisableEquivalenceBasedDuplicateHandling);
}

public static Zendazo.Runtime.Value property_get_conductors_mode(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).ConductorsMode);
}

public static Zendazo.Runtime.Value property_get_conductors(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Conductors);
}

public static Zendazo.Runtime.Value property_get_composers_mode(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).ComposersMode);
}

public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Composers);
}

/// <summary>
/// Browser returns the object the filterable wrapper holds. Events on that inner object are not
/// covered by this class's subscribe.
/// </summary>
public static Zendazo.Runtime.Value property_get_browser(Zendazo.Runtime.Binding b, object p0) {
    return b.MakeDynamic((object)((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Browser);
}

/// <summary>
/// CoerceValue is asked for a string and the result is cast with a reference cast. A null result
/// therefore assigns null to TextFilter rather than failing here.
/// </summary>
public static void property_set_text_filter(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).TextFilter = (string)b.CoerceValue(value, typeof(string));
}

/// <summary>
/// Each mode setter coerces to CriteriaMode and then unboxes it. The unboxing cast throws when
/// CoerceValue returns null or a boxed value of an incompatible type, and the property is left
/// unchanged.
/// </summary>
public static void property_set_roles_mode(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RolesMode = (Zalsabex.Broker.Api.CriteriaMode)b.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
}

/// <summary>
/// The boolean setters unbox the coerced value to bool. A null result throws
/// NullReferenceException, and a value of another boxed type throws InvalidCastException, before
/// any assignment happens.
/// </summary>
public static void property_set_require_is_played(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RequireIsPlayed = (bool)b.CoerceValue(value, typeof(bool));
}

public static void property_set_require_is_live(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RequireIsLive = (bool)b.CoerceValue(value, typeof(bool));
}

public static void property_set_require_is_favorite(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RequireIsFavorite = (bool)b.CoerceValue(value, typeof(bool));
}

public static void property_set_require_in_library(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).RequireInLibrary = (bool)b.CoerceValue(value, typeof(bool));
}

public static void property_set_producers_mode(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).ProducersMode = (Zalsabex.Broker.Api.CriteriaMode)b.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
}

public static void property_set_performers_mode(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).PerformersMode = (Zalsabex.Broker.Api.CriteriaMode)b.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
}

/// <summary>
/// Setting only the direction keeps the current Ordering string. Changing both takes two separate
/// setter calls, and each assignment happens on its own.
/// </summary>
public static void property_set_ordering_is_ascending(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).OrderingIsAscending = (bool)b.CoerceValue(value, typeof(bool));
}

/// <summary>
/// Ordering is stored as whatever string CoerceValue returns. This adapter does not check it
/// against any set of allowed orderings.
/// </summary>
public static void property_set_ordering(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Ordering = (string)b.CoerceValue(value, typeof(string));
}

public static void property_set_labels_mode(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).LabelsMode = (Zalsabex.Broker.Api.CriteriaMode)b.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
}

public static void property_set_include_hidden(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).IncludeHidden = (bool)b.CoerceValue(value, typeof(bool));
}

public static void property_set_genres_mode(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).GenresMode = (Zalsabex.Broker.Api.CriteriaMode)b.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
}

/// <summary>
/// ExcludeInLibrary and RequireInLibrary are set independently. Nothing in this adapter stops both
/// from being true at once.
/// </summary>
public static void property_set_exclude_in_library(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).ExcludeInLibrary = (bool)b.CoerceValue(value, typeof(bool));
}

public static void property_set_ensembles_mode(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).EnsemblesMode = (Zalsabex.Broker.Api.CriteriaMode)b.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
}

/// <summary>
/// Like the other boolean setters, this only assigns the flag. Any effect on the results comes from
/// the model's own property setter, not from this adapter.
/// </summary>
public static void property_set_disable_equivalence_based_duplicate_handling(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).DisableEquivalenceBasedDuplicateHandling = (bool)b.CoerceValue(value, typeof(bool));
}

public static void property_set_conductors_mode(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).ConductorsMode = (Zalsabex.Broker.Api.CriteriaMode)b.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
}

public static void property_set_composers_mode(Zendazo.Runtime.Binding b, object p0, Zendazo.Runtime.Value value) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).ComposersMode = (Zalsabex.Broker.Api.CriteriaMode)b.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
}

/// <summary>
/// Returns a one-element array holding the Load overload that takes a single System.Action, public
/// or not. If no such overload exists, GetMethod returns null and the array's only element is null,
/// which the runtime then receives as is.
/// </summary>
public static System.Reflection.MethodBase[] method_load() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser).GetMethod("Load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(System.Action) }, null) };
}

/// <summary>
/// The empty Type array selects only a parameterless Discard. An overload that takes arguments
/// would not be matched.
/// </summary>
public static System.Reflection.MethodBase[] method_discard() {
    return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser).GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { }, null) };
}

/// <summary>
/// The handler type is Action of FilterablePerformerAlbumsBrowser, so Handler1 receives the browser
/// instance as its object argument whenever Changed is raised.
/// </summary>
public static void subscribe(Zendazo.Runtime.Binding b, object p0) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Changed += (Action<Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser>)System.Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser>), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

/// <summary>
/// Call this with the same Binding that was passed to subscribe. A different Binding instance
/// produces a delegate with a different target that removes nothing.
/// </summary>
public static void unsubscribe(Zendazo.Runtime.Binding b, object p0) {
    ((Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser)p0).Changed -= (Action<Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser>)System.Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.FilterablePerformerAlbumsBrowser>), b, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}
}
