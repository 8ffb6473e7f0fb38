/*
 * Exposes a set of client and broker model types to a script runtime through static adapter
 * classes, one per concrete type, each used together with a Binding. Property getters cast the
 * untyped target object to the concrete type and wrap the member value with Binding.MakeDynamic.
 * Setters pass the incoming Value through Binding.CoerceValue toward the member's declared type
 * and assign the cast result. Method entries invoke nothing: they return a one-element MethodBase
 * array found by reflection with an exact parameter list, and whoever consumes the array makes the
 * call. Types with change notifications also get subscribe and unsubscribe, which attach or detach
 * a delegate bound to the binding's Handler1 method on the object's Changed event, so the two must
 * be called in pairs with the same binding and object.
 */
using System;
using Zendazo.Runtime;
using Zalsabex;
using System.Reflection;
using Zalsabex.Core;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.Client.Models;
using Zalsabex.Client;

/// <summary>
/// Holds only an initialization hook; it registers nothing itself, and none of the adapter classes
/// below refer to it.
/// </summary>
public class BrooBindings {
    /// <summary>
    /// Writes a single line to the console and returns; calling it more than once just repeats the
    /// message.
    /// </summary>
    static public void Init() {
        System.Console.WriteLine("Initializing Broo Bindings");

    }

}
/// <summary>
/// Maps the script-facing names head and tail onto Start and End of NullDateRange; no setters are
/// defined, so the range is read-only from the script side.
/// </summary>
public static class TypeAdapter_Zalsabex_NullDateRange {
    /// <summary>
    /// The cast throws InvalidCastException when it is not a NullDateRange, and every other adapter
    /// in this file casts it to its own type the same way.
    /// </summary>
    public static Value property_get_tail(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.NullDateRange) it).End);
    }
    /// <summary>
    /// Reads the live Start value on every call; nothing is cached, so later changes to the range
    /// show up on the next read.
    /// </summary>
    public static Value property_get_head(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.NullDateRange) it).Start);
    }
}
/// <summary>
/// Adapter for the String instantiation of FocusStrings. The Playlist adapter below mirrors it
/// member for member and differs only in the element type used in casts and reflection lookups, so
/// a change to one usually needs the same change in the other.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_FocusStrings_bt_1l_System_String_l {
    /// <summary>
    /// count and formatted_list come from members that the target type itself names with a
    /// property_ prefix, so the adapter adds no logic beyond the cast and the wrap.
    /// </summary>
    public static Value property_get_count(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Client.FocusStrings<System.String>) it).property_count);
    }
    public static Value property_get_formatted_list(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Client.FocusStrings<System.String>) it).property_formatted_list);
    }
    /// <summary>
    /// GetMethod with an empty Type array matches only a parameterless method; if none exists,
    /// GetMethod returns null and the array holds a single null entry.
    /// </summary>
    public static MethodBase[] method_clear() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<System.String>).GetMethod("method_clear", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{}, null)
            };
        return methods;
    }
    /// <summary>
    /// The parameter list must match exactly, and for this instantiation remove takes one String.
    /// </summary>
    public static MethodBase[] method_remove() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<System.String>).GetMethod("method_remove", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.String)}, null)
            };
        return methods;
    }
    /// <summary>
    /// add takes the element plus a Nullable&lt;Boolean&gt;, so a lookup written with a plain bool
    /// would not find it; whoever invokes the method can pass null for that second argument.
    /// </summary>
    public static MethodBase[] method_add() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<System.String>).GetMethod("method_add", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.String),typeof(System.Nullable<System.Boolean>)}, null)
            };
        return methods;
    }
    /// <summary>
    /// This entry and the next resolve the same constmethod_formatted_list_with_regions member,
    /// with an Int32 and then a String parameter, so the script sees two names for one method.
    /// </summary>
    public static MethodBase[] method_formatted_list_with_regions() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<System.String>).GetMethod("constmethod_formatted_list_with_regions", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Int32),typeof(System.String)}, null)
            };
        return methods;
    }
    /// <summary>
    /// Same lookup as the entry above; each call repeats the reflection search instead of sharing a
    /// cached result.
    /// </summary>
    public static MethodBase[] constmethod_formatted_list_with_regions() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<System.String>).GetMethod("constmethod_formatted_list_with_regions", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Int32),typeof(System.String)}, null)
            };
        return methods;
    }
    /// <summary>
    /// Creates a delegate whose target is the binding and whose method is its Handler1(object),
    /// then adds it to Changed, so each change notification reaches the binding that subscribed.
    /// Subscribing twice with the same binding adds two entries, and Handler1 then runs twice per
    /// change.
    /// </summary>
    public static void subscribe(Binding binding, object it) {
        ((Zalsabex.Client.FocusStrings<System.String>) it).Changed += (DataSourceChangedDelegate) Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Object)}, null));
    }
    /// <summary>
    /// Builds a fresh delegate instead of reusing the one from subscribe. Removal still works
    /// because delegate equality compares target and method. The binding must therefore be the one
    /// used when subscribing, otherwise nothing is removed.
    /// </summary>
    public static void unsubscribe(Binding binding, object it) {
        ((Zalsabex.Client.FocusStrings<System.String>) it).Changed -= (DataSourceChangedDelegate) Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Object)}, null));
    }
}
/// <summary>
/// Adapter for the nested FItem of the String instantiation; unlike the list adapters it has
/// setters, so scripts can change plus_minus and item in place.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_FocusStrings_bt_1_p_FIteml_System_String_l {
    public static Value property_get_plus_minus(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Client.FocusStrings<System.String>.FItem) it).property_plus_minus);
    }
    public static Value property_get_item(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Client.FocusStrings<System.String>.FItem) it).property_item);
    }
    /// <summary>
    /// The binding decides in CoerceValue how a non-string Value is converted; the cast after it
    /// requires CoerceValue to return a string or null.
    /// </summary>
    public static void property_set_plus_minus(Binding binding, object it, Value value) {
        ((Zalsabex.Client.FocusStrings<System.String>.FItem) it).property_plus_minus = (System.String) binding.CoerceValue(value, typeof(System.String));
    }
    /// <summary>
    /// For this instantiation item is a String as well, so both setters coerce to the same type.
    /// </summary>
    public static void property_set_item(Binding binding, object it, Value value) {
        ((Zalsabex.Client.FocusStrings<System.String>.FItem) it).property_item = (System.String) binding.CoerceValue(value, typeof(System.String));
    }
}
/// <summary>
/// Same shape as the String adapter above, with Playlist as the element type in every cast and
/// lookup.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_FocusStrings_bt_1l_Zalsabex_Broker_Api_Playlist_l {
    public static Value property_get_count(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>) it).property_count);
    }
    public static Value property_get_formatted_list(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>) it).property_formatted_list);
    }
    public static MethodBase[] method_clear() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>).GetMethod("method_clear", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{}, null)
            };
        return methods;
    }
    /// <summary>
    /// remove and add look up Playlist parameters here, so a method on this instantiation that
    /// takes a String would not be matched.
    /// </summary>
    public static MethodBase[] method_remove() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>).GetMethod("method_remove", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist)}, null)
            };
        return methods;
    }
    public static MethodBase[] method_add() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>).GetMethod("method_add", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(Zalsabex.Broker.Api.Playlist),typeof(System.Nullable<System.Boolean>)}, null)
            };
        return methods;
    }
    /// <summary>
    /// As in the String adapter, this name and constmethod_formatted_list_with_regions resolve the
    /// same member, whose parameters stay Int32 and String whatever the element type.
    /// </summary>
    public static MethodBase[] method_formatted_list_with_regions() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>).GetMethod("constmethod_formatted_list_with_regions", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Int32),typeof(System.String)}, null)
            };
        return methods;
    }
    public static MethodBase[] constmethod_formatted_list_with_regions() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>).GetMethod("constmethod_formatted_list_with_regions", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Int32),typeof(System.String)}, null)
            };
        return methods;
    }
    /// <summary>
    /// Same Changed wiring as the String adapter, through DataSourceChangedDelegate and
    /// Handler1(object); the list's element type does not change the delegate.
    /// </summary>
    public static void subscribe(Binding binding, object it) {
        ((Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>) it).Changed += (DataSourceChangedDelegate) Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Object)}, null));
    }
    /// <summary>
    /// Must receive the same binding as the matching subscribe, or the equality-based removal will
    /// not find the handler.
    /// </summary>
    public static void unsubscribe(Binding binding, object it) {
        ((Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>) it).Changed -= (DataSourceChangedDelegate) Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Object)}, null));
    }
}
/// <summary>
/// Adapter for FItem of the Playlist instantiation; plus_minus stays a String while item is a
/// Playlist.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_FocusStrings_bt_1_p_FIteml_Zalsabex_Broker_Api_Playlist_l {
    public static Value property_get_plus_minus(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>.FItem) it).property_plus_minus);
    }
    public static Value property_get_item(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>.FItem) it).property_item);
    }
    public static void property_set_plus_minus(Binding binding, object it, Value value) {
        ((Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>.FItem) it).property_plus_minus = (System.String) binding.CoerceValue(value, typeof(System.String));
    }
    /// <summary>
    /// Coerces to Playlist rather than String, the one place this adapter differs from its String
    /// counterpart; the cast then requires CoerceValue to return a Playlist or null.
    /// </summary>
    public static void property_set_item(Binding binding, object it, Value value) {
        ((Zalsabex.Client.FocusStrings<Zalsabex.Broker.Api.Playlist>.FItem) it).property_item = (Zalsabex.Broker.Api.Playlist) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.Playlist));
    }
}
/// <summary>
/// Exposes genres read-only and offers discard, a script-side name that resolves to the
/// parameterless instance method Destroy.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ToplevelGenres {
    public static Value property_get_genres(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.ToplevelGenres) it).Genres);
    }
    public static MethodBase[] method_discard() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Broker.Api.ToplevelGenres).GetMethod("Destroy", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{}, null)
            };
        return methods;
    }
}
/// <summary>
/// Most getters here read a DiscoverResult member directly, while seq is computed by a static
/// helper on brooexposure_BROKERDiscoverResult. There are no setters, so scripts can only read the
/// result, discard it and follow its changes.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DiscoverResult {
    /// <summary>
    /// seq is not a member read: the DiscoverResult is passed to
    /// brooexposure_BROKERDiscoverResult.property_get_seq, and whatever that returns is wrapped.
    /// </summary>
    public static Value property_get_seq(Binding binding, object it) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERDiscoverResult.property_get_seq(((Zalsabex.Broker.Api.DiscoverResult) it)));
    }
    /// <summary>
    /// The remaining getters each read one member of the result on every call, with nothing cached
    /// between reads.
    /// </summary>
    public static Value property_get_works(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).Works);
    }
    public static Value property_get_track_collaborations(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).TrackCollaborations);
    }
    public static Value property_get_styles(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).Styles);
    }
    public static Value property_get_style_decades(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).StyleDecades);
    }
    public static Value property_get_recently_released_albums(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).RecentlyReleasedAlbums);
    }
    public static Value property_get_recently_imported_albums(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).RecentlyImportedAlbums);
    }
    public static Value property_get_main_performers(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).MainPerformers);
    }
    public static Value property_get_labels(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).Labels);
    }
    public static Value property_get_label_decades(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).LabelDecades);
    }
    public static Value property_get_hot_tracks(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).HotTracks);
    }
    public static Value property_get_decades(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).Decades);
    }
    public static Value property_get_collaborators(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).Collaborators);
    }
    public static Value property_get_blast_from_past_albums(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).BlastFromPastAlbums);
    }
    public static Value property_get_albums_released_in_the_past(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).AlbumsReleasedInThePast);
    }
    public static Value property_get_albums_from_much_played_style(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.DiscoverResult) it).AlbumsFromMuchPlayedStyle);
    }
    /// <summary>
    /// Unlike ToplevelGenres, discard here resolves a static method whose single parameter is the
    /// DiscoverResult, searched with BindingFlags.Static. Whoever invokes the MethodBase must pass
    /// the result as an argument rather than as the call target.
    /// </summary>
    public static MethodBase[] method_discard() {
        MethodBase[] methods = new MethodBase[1]
            {
                typeof(Zalsabex.Client.brooexposure_BROKERDiscoverResult).GetMethod("method_discard", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Static, null, new Type[]{typeof(Zalsabex.Broker.Api.DiscoverResult)}, null)
            };
        return methods;
    }
    /// <summary>
    /// Subscribing takes two steps: the helper's Subscribe receives the result together with the
    /// binding's _cx, then Handler1 is attached to Changed. Changed is an
    /// Action&lt;DiscoverResult&gt;, and binding it to Handler1(object) works because a delegate
    /// may bind a method whose reference-type parameter is more general.
    /// </summary>
    public static void subscribe(Binding binding, object it) {
        // Runs before the event hookup; unsubscribe undoes both steps in the same order, helper
        // first and then the event.
        Zalsabex.Client.brooexposure_BROKERDiscoverResult.Subscribe(((Zalsabex.Broker.Api.DiscoverResult) it), binding._cx);
        ((Zalsabex.Broker.Api.DiscoverResult) it).Changed += (System.Action<Zalsabex.Broker.Api.DiscoverResult>) Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.DiscoverResult>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Object)}, null));
    }
    /// <summary>
    /// Passes the same _cx to Unsubscribe and detaches a freshly created delegate, relying on
    /// delegate equality over target and method, so the binding must be the one used in subscribe.
    /// </summary>
    public static void unsubscribe(Binding binding, object it) {
        Zalsabex.Client.brooexposure_BROKERDiscoverResult.Unsubscribe(((Zalsabex.Broker.Api.DiscoverResult) it), binding._cx);
        ((Zalsabex.Broker.Api.DiscoverResult) it).Changed -= (System.Action<Zalsabex.Broker.Api.DiscoverResult>) Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.DiscoverResult>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new Type[]{typeof(System.Object)}, null));
    }
}
/// <summary>
/// FeaturedWork and the adapters after it wrap data records: each exposes getters with matching
/// setters and no method entries or event wiring.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedWork {
    public static Value property_get_work(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedWork) it).Work);
    }
    /// <summary>
    /// The type passed to CoerceValue and the cast type must stay in step; changing one without the
    /// other makes the cast fail.
    /// </summary>
    public static void property_set_work(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedWork) it).Work = (Zalsabex.Broker.Api.WorkLite) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.WorkLite));
    }
}
/// <summary>
/// Exposes a performer with two biography strings, each with its own getter and setter pair.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedPerformer {
    public static Value property_get_performer(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedPerformer) it).Performer);
    }
    public static Value property_get_classical_biography(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedPerformer) it).ClassicalBiography);
    }
    public static Value property_get_biography(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedPerformer) it).Biography);
    }
    /// <summary>
    /// Performer is coerced to PerformerLite, while the two biography setters below coerce to
    /// String.
    /// </summary>
    public static void property_set_performer(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedPerformer) it).Performer = (Zalsabex.Broker.Api.PerformerLite) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.PerformerLite));
    }
    public static void property_set_classical_biography(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedPerformer) it).ClassicalBiography = (System.String) binding.CoerceValue(value, typeof(System.String));
    }
    public static void property_set_biography(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedPerformer) it).Biography = (System.String) binding.CoerceValue(value, typeof(System.String));
    }
}
/// <summary>
/// Pairs a featured genre with a featured album; both setters coerce to the exact model types
/// FeaturedGenre and FeaturedAlbum.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedStyle {
    public static Value property_get_featured_genre(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedStyle) it).FeaturedGenre);
    }
    public static Value property_get_featured_album(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedStyle) it).FeaturedAlbum);
    }
    public static void property_set_featured_genre(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedStyle) it).FeaturedGenre = (Zalsabex.Broker.Api.FeaturedGenre) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedGenre));
    }
    public static void property_set_featured_album(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedStyle) it).FeaturedAlbum = (Zalsabex.Broker.Api.FeaturedAlbum) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedAlbum));
    }
}
/// <summary>
/// Decade is an Int32 member, so its setter asks CoerceValue for Int32 before the cast.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedDecade {
    public static Value property_get_featured_album(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedDecade) it).FeaturedAlbum);
    }
    public static Value property_get_decade(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedDecade) it).Decade);
    }
    public static void property_set_featured_album(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedDecade) it).FeaturedAlbum = (Zalsabex.Broker.Api.FeaturedAlbum) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedAlbum));
    }
    /// <summary>
    /// If CoerceValue returns its result as object, this cast is an unboxing that succeeds only for
    /// a boxed Int32, so a boxed long such as 1990L would throw.
    /// </summary>
    public static void property_set_decade(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedDecade) it).Decade = (System.Int32) binding.CoerceValue(value, typeof(System.Int32));
    }
}
/// <summary>
/// Performers is a DataList of PerformerLite, so the setter asks CoerceValue for that closed
/// generic type rather than for a general list.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TrackCollaboration {
    public static Value property_get_performers(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackCollaboration) it).Performers);
    }
    public static Value property_get_featured_track(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackCollaboration) it).FeaturedTrack);
    }
    public static void property_set_performers(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.TrackCollaboration) it).Performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>));
    }
    public static void property_set_featured_track(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.TrackCollaboration) it).FeaturedTrack = (Zalsabex.Broker.Api.FeaturedTrack) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedTrack));
    }
}
/// <summary>
/// Wraps a single TrackLite and is the type that TrackCollaboration.FeaturedTrack is set from.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedTrack {
    public static Value property_get_track(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedTrack) it).Track);
    }
    public static void property_set_track(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedTrack) it).Track = (Zalsabex.Broker.Api.TrackLite) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.TrackLite));
    }
}
/// <summary>
/// Label is a plain String here, paired with a FeaturedAlbum.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedLabel {
    public static Value property_get_label(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedLabel) it).Label);
    }
    public static Value property_get_featured_album(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedLabel) it).FeaturedAlbum);
    }
    public static void property_set_label(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedLabel) it).Label = (System.String) binding.CoerceValue(value, typeof(System.String));
    }
    public static void property_set_featured_album(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedLabel) it).FeaturedAlbum = (Zalsabex.Broker.Api.FeaturedAlbum) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedAlbum));
    }
}
/// <summary>
/// Style is exposed as a String name, unlike FeaturedStyle, which holds a FeaturedGenre object.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FromMuchPlayedStyle {
    public static Value property_get_style(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FromMuchPlayedStyle) it).Style);
    }
    public static Value property_get_featured_album(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FromMuchPlayedStyle) it).FeaturedAlbum);
    }
    public static void property_set_style(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FromMuchPlayedStyle) it).Style = (System.String) binding.CoerceValue(value, typeof(System.String));
    }
    public static void property_set_featured_album(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FromMuchPlayedStyle) it).FeaturedAlbum = (Zalsabex.Broker.Api.FeaturedAlbum) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedAlbum));
    }
}
/// <summary>
/// Period uses its own type, AlbumReleaseInThePastPeriod, which the binding must be able to produce
/// from a script value for the setter's cast to succeed.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AlbumReleaseInThePast {
    public static Value property_get_period(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AlbumReleaseInThePast) it).Period);
    }
    public static Value property_get_featured_album(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.AlbumReleaseInThePast) it).FeaturedAlbum);
    }
    public static void property_set_period(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.AlbumReleaseInThePast) it).Period = (Zalsabex.Broker.Api.AlbumReleaseInThePastPeriod) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.AlbumReleaseInThePastPeriod));
    }
    public static void property_set_featured_album(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.AlbumReleaseInThePast) it).FeaturedAlbum = (Zalsabex.Broker.Api.FeaturedAlbum) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedAlbum));
    }
}
/// <summary>
/// Combines the label and decade shapes: a String label, a FeaturedAlbum and an Int32 decade, each
/// readable and writable.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedLabelDecade {
    public static Value property_get_label(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedLabelDecade) it).Label);
    }
    public static Value property_get_featured_album(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedLabelDecade) it).FeaturedAlbum);
    }
    public static Value property_get_decade(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedLabelDecade) it).Decade);
    }
    public static void property_set_label(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedLabelDecade) it).Label = (System.String) binding.CoerceValue(value, typeof(System.String));
    }
    public static void property_set_featured_album(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedLabelDecade) it).FeaturedAlbum = (Zalsabex.Broker.Api.FeaturedAlbum) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedAlbum));
    }
    /// <summary>
    /// Same Int32 coercion and cast as FeaturedDecade.Decade, with the same unboxing requirement.
    /// </summary>
    public static void property_set_decade(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedLabelDecade) it).Decade = (System.Int32) binding.CoerceValue(value, typeof(System.Int32));
    }
}
/// <summary>
/// Genre-based counterpart of FeaturedLabelDecade, with a FeaturedGenre in place of the label
/// string.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FeaturedStyleDecade {
    public static Value property_get_featured_genre(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedStyleDecade) it).FeaturedGenre);
    }
    public static Value property_get_featured_album(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedStyleDecade) it).FeaturedAlbum);
    }
    public static Value property_get_decade(Binding binding, object it) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.FeaturedStyleDecade) it).Decade);
    }
    public static void property_set_featured_genre(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedStyleDecade) it).FeaturedGenre = (Zalsabex.Broker.Api.FeaturedGenre) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedGenre));
    }
    public static void property_set_featured_album(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedStyleDecade) it).FeaturedAlbum = (Zalsabex.Broker.Api.FeaturedAlbum) binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.FeaturedAlbum));
    }
    /// <summary>
    /// Like the other Int32 setters, it sends the script value through CoerceValue first, so
    /// scripts can pass any value the binding converts to an int.
    /// </summary>
    public static void property_set_decade(Binding binding, object it, Value value) {
        ((Zalsabex.Broker.Api.FeaturedStyleDecade) it).Decade = (System.Int32) binding.CoerceValue(value, typeof(System.Int32));
    }
}
