/*
 * Exposes browser models and their filter info to the Zendazo runtime as static functions, one
 * class per model type, each named by a kind plus a snake_case property or method name. Getters
 * wrap the current property value with binding.MakeDynamic. Setters run the incoming Value through
 * binding.CoerceValue for the property's type and cast the result. The method_ and constmethod_
 * functions return reflection handles to model methods, and subscribe and unsubscribe attach and
 * detach the binding's Handler1(object) on a Changed event. Every function receives the model as
 * object and casts it first, so a wrong type fails before anything is read or written. Each
 * subscribe must later be matched by an unsubscribe with the same binding and object.
 */
using System;

using Zendazo.Runtime;

/// <summary>
/// This adapter exposes the browser's members to the interface layer. Every accessor casts obj and
/// throws InvalidCastException if the object is not a FilterableWorkTracksBrowser. Only the members
/// with a property_set_ method below are writable. Sources, Roles, Qualities, Producers,
/// Performers, Labels, Genres, GenreObjects, FilterInfo, Ensembles, Conductors, Composers and
/// Browser are read-only through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FilterableWorkTracksBrowser {
    /// <summary>
    /// TextFilter is read fresh on every call and wrapped, with nothing cached, so a value stored
    /// by property_set_text_filter shows up on the next read.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_text_filter(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.TextFilter);
    }
    /// <summary>
    /// Whatever Sources holds, including null, goes straight to MakeDynamic; how a null or a
    /// collection is wrapped is left to the binding.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_sources(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Sources);
    }
    /// <summary>
    /// RolesMode is a CriteriaMode enum value, boxed on its way into MakeDynamic;
    /// property_set_roles_mode expects a value it can cast back to that enum.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_roles_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.RolesMode);
    }
    /// <summary>
    /// Getter names follow the property names in snake_case, so Roles becomes roles and RolesMode
    /// becomes roles_mode.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_roles(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Roles);
    }
    /// <summary>
    /// The boolean is boxed before MakeDynamic; property_set_require_is_played writes the same flag
    /// back.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_require_is_played(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.RequireIsPlayed);
    }
    /// <summary>
    /// RequireIsLive has a matching setter below that accepts any Value the binding can coerce to
    /// Boolean.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_require_is_live(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.RequireIsLive);
    }
    public static Zendazo.Runtime.Value property_get_require_is_favorite(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.RequireIsFavorite);
    }
    /// <summary>
    /// Each word of RequireIsCompletePerformance is kept apart in the name
    /// require_is_complete_performance.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_require_is_complete_performance(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.RequireIsCompletePerformance);
    }
    /// <summary>
    /// RequireInLibrary and ExcludeInLibrary are separate properties with separate setters; this
    /// adapter reads and writes each one without looking at the other.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_require_in_library(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.RequireInLibrary);
    }
    /// <summary>
    /// Qualities is passed through unchanged, so its runtime type decides how MakeDynamic wraps it.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_qualities(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Qualities);
    }
    /// <summary>
    /// Like every *_mode getter here, this returns a CriteriaMode that has a setter of the same
    /// name.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_producers_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.ProducersMode);
    }
    public static Zendazo.Runtime.Value property_get_producers(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Producers);
    }
    public static Zendazo.Runtime.Value property_get_performers_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.PerformersMode);
    }
    public static Zendazo.Runtime.Value property_get_performers(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Performers);
    }
    /// <summary>
    /// OrderingIsAscending and Ordering are separate getters, so a caller that needs both makes two
    /// calls.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_ordering_is_ascending(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.OrderingIsAscending);
    }
    public static Zendazo.Runtime.Value property_get_ordering(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Ordering);
    }
    public static Zendazo.Runtime.Value property_get_labels_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.LabelsMode);
    }
    public static Zendazo.Runtime.Value property_get_labels(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Labels);
    }
    /// <summary>
    /// IncludeHidden is writable through property_set_include_hidden further down.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_include_hidden(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.IncludeHidden);
    }
    public static Zendazo.Runtime.Value property_get_genres_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.GenresMode);
    }
    public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Genres);
    }
    /// <summary>
    /// Unlike filter_info, this name joins GenreObjects into one word, genreobjects; anything that
    /// looks it up by name must use that spelling.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_genreobjects(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.GenreObjects);
    }
    public static Zendazo.Runtime.Value property_get_filter_info(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.FilterInfo);
    }
    public static Zendazo.Runtime.Value property_get_exclude_in_library(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.ExcludeInLibrary);
    }
    public static Zendazo.Runtime.Value property_get_ensembles_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.EnsemblesMode);
    }
    public static Zendazo.Runtime.Value property_get_ensembles(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Ensembles);
    }
    /// <summary>
    /// ConductorsMode and Conductors follow the same pairing as the other criteria: the mode has a
    /// setter and the list does not.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_conductors_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.ConductorsMode);
    }
    public static Zendazo.Runtime.Value property_get_conductors(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Conductors);
    }
    public static Zendazo.Runtime.Value property_get_composers_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.ComposersMode);
    }
    public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Composers);
    }
    /// <summary>
    /// Browser is the last getter here and is wrapped like any other value; the adapter does not
    /// reach into it.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_browser(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        return binding.MakeDynamic(actual.Browser);
    }

    /// <summary>
    /// Each setter first coerces the incoming value to the property's type and then casts the
    /// result. If the coerced object is not of that type, the cast throws and the property is left
    /// unchanged.
    /// </summary>
    public static void property_set_text_filter(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        // The cast to String accepts a null coercion result, so TextFilter can be set to null,
        // unlike the Boolean properties below.
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.TextFilter = (global::System.String) binding.CoerceValue(value, typeof(global::System.String));
    }
    public static void property_set_roles_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        // obj is cast before the value is coerced, so a wrong model type throws without calling
        // CoerceValue.
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        // The CriteriaMode cast fails for a coerced result that is not a boxed CriteriaMode or a
        // value of its underlying type.
        actual.RolesMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_require_is_played(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        // Unboxing to Boolean throws NullReferenceException if the coercion yields null, so a null
        // value can never clear this flag.
        actual.RequireIsPlayed = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    public static void property_set_require_is_live(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        // Example: if CoerceValue turns the incoming Value into a boxed true, the unboxing cast
        // yields true and RequireIsLive becomes true. A boxed Int32 1 throws InvalidCastException
        // instead, because unboxing needs the exact type.
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.RequireIsLive = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    public static void property_set_require_is_favorite(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        // The same unboxing rule holds here: the coerced object must be a boxed Boolean, or
        // RequireIsFavorite keeps its old value.
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.RequireIsFavorite = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    public static void property_set_require_is_complete_performance(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.RequireIsCompletePerformance = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    public static void property_set_require_in_library(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.RequireInLibrary = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    /// <summary>
    /// Unboxing to an enum does not check that the number names a defined member, so any value of
    /// the underlying type that CoerceValue returns is assigned as it is.
    /// </summary>
    public static void property_set_producers_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.ProducersMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_performers_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.PerformersMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// Reversing the sort direction changes this flag alone and leaves Ordering as it was.
    /// </summary>
    public static void property_set_ordering_is_ascending(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.OrderingIsAscending = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    /// <summary>
    /// Ordering is cast to String, so a null coercion result stores null.
    /// </summary>
    public static void property_set_ordering(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.Ordering = (global::System.String) binding.CoerceValue(value, typeof(global::System.String));
    }
    public static void property_set_labels_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.LabelsMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// IncludeHidden is set through a Boolean unbox, so a null or non-Boolean coercion result
    /// throws.
    /// </summary>
    public static void property_set_include_hidden(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.IncludeHidden = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    public static void property_set_genres_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.GenresMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// ExcludeInLibrary is written here independently of RequireInLibrary.
    /// </summary>
    public static void property_set_exclude_in_library(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.ExcludeInLibrary = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    public static void property_set_ensembles_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.EnsemblesMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_conductors_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.ConductorsMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// The last setter of the tracks browser, using the same CriteriaMode unboxing as the other
    /// mode setters.
    /// </summary>
    public static void property_set_composers_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        actual.ComposersMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }


    /// <summary>
    /// GetMethod matches public and non-public instance methods, but only the overload taking
    /// exactly one Int32. If no such overload exists, the array holds a null entry.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_get_sections() {
        // The null binder selects the default binder, and the trailing null passes no parameter
        // modifiers; a GetSections taking Int64 would not match this Int32 request.
        return new global::System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.FilterableWorkTracksBrowser).GetMethod("GetSections", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
            new global::System.Type[] { typeof(global::System.Int32) },
        null)
        };
    }
    /// <summary>
    /// This resolves the same GetSections(Int32) overload as method_get_sections. Any change to the
    /// lookup should be made in both.
    /// </summary>
    public static global::System.Reflection.MethodBase[] constmethod_get_sections() {
        // Each call runs the lookup again and returns a new one-element array, so a caller can
        // keep or change the array without affecting later calls.
        return new global::System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.FilterableWorkTracksBrowser).GetMethod("GetSections", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
            new global::System.Type[] { typeof(global::System.Int32) },
        null)
        };
    }

    /// <summary>
    /// The lookup matches only a Load overload whose single parameter is exactly System.Action. An
    /// overload taking Action&lt;T&gt; or other parameters would not be picked up.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_load() {
        // Because NonPublic is in the flags, a private or internal Load(Action) declared on this
        // class is found as well.
        return new global::System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.FilterableWorkTracksBrowser).GetMethod("Load", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
            new global::System.Type[] { typeof(global::System.Action) },
        null)
        };
    }
    /// <summary>
    /// The empty Type array selects the parameterless Discard overload only.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_discard() {
        // Without DeclaredOnly, a public parameterless Discard inherited from a base class also
        // matches, while a private one in a base class does not.
        return new global::System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.FilterableWorkTracksBrowser).GetMethod("Discard", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
            new global::System.Type[] {  },
        null)
        };
    }


    /// <summary>
    /// This wires the browser's Changed event to the binding's Handler1(object). CreateDelegate
    /// accepts the method because a FilterableWorkTracksBrowser argument can be passed as object.
    /// If Handler1(object) cannot be found, GetMethod returns null and CreateDelegate throws.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        // The cast comes first, so a wrong obj throws before Handler1 is looked up.
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
        // new[] { typeof(object) } picks the Handler1 overload with one object parameter, and
        // CreateDelegate binds it to binding. The event then keeps binding referenced until
        // unsubscribe removes the delegate.
        actual.Changed += (global::System.Action<global::Zalsabex.Client.Models.FilterableWorkTracksBrowser>) global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Client.Models.FilterableWorkTracksBrowser>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new [] { typeof(object) }, null));
    }
    /// <summary>
    /// A new delegate is built here rather than reusing the one from subscribe. Removal still works
    /// because delegates compare equal when they have the same target and method. Both calls must
    /// therefore use the same binding instance and the same Handler1 lookup.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        // As in subscribe, the cast and the Handler1 lookup are repeated here rather than shared.
        var actual = (global::Zalsabex.Client.Models.FilterableWorkTracksBrowser) obj;
    // For a plain event field, removing a delegate that was never added leaves the list as it was.
    // After two subscribe calls, one unsubscribe removes only one entry, so Handler1 keeps firing
    // once.
    actual.Changed -= (global::System.Action<global::Zalsabex.Client.Models.FilterableWorkTracksBrowser>) global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Client.Models.FilterableWorkTracksBrowser>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new [] { typeof(object) }, null));
    }
}
/// <summary>
/// This adapter covers only the closed generic GroupedDetailsBrowser type named in the class name,
/// and it exposes only change notices. Its properties and methods are not bound here.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_GroupedDetailsBrowser_bt_5l_Zalsabex_Broker_Api_WorkTracksBrowser_c_Zalsabex_Broker_Api_WorkTracksGroup_c_Zalsabex_Client_Models_WorkTracksGroup_c_Zalsabex_Broker_Api_TrackBrowserItem_c_Zalsabex_Client_Models_TrackBrowserItem_l {

    /// <summary>
    /// The cast succeeds only for that exact set of type arguments. A GroupedDetailsBrowser with
    /// other type arguments throws InvalidCastException.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        // The type arguments are written out in full in the cast, in the event's delegate type and
        // in the CreateDelegate target type, and all three must change together.
        var actual = (global::Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.WorkTracksBrowser, Zalsabex.Broker.Api.WorkTracksGroup, Zalsabex.Client.Models.WorkTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>) obj;
        // The Changed handler receives the browser as its argument, which Handler1 takes as
        // object; the binding stays referenced by the event until unsubscribe.
        actual.Changed += (global::System.Action<global::Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.WorkTracksBrowser, Zalsabex.Broker.Api.WorkTracksGroup, Zalsabex.Client.Models.WorkTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>>) global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.WorkTracksBrowser, Zalsabex.Broker.Api.WorkTracksGroup, Zalsabex.Client.Models.WorkTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new [] { typeof(object) }, null));
    }
    /// <summary>
    /// Unsubscribing depends on delegate equality by target and method, so the binding passed here
    /// must be the one that subscribed.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        // The cast runs before the removal, so a browser of another closed type throws and its
        // handlers stay as they were.
        var actual = (global::Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.WorkTracksBrowser, Zalsabex.Broker.Api.WorkTracksGroup, Zalsabex.Client.Models.WorkTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>) obj;
    // The rebuilt delegate has the same target and method as the one subscribe added, which is
    // what lets -= find it.
    actual.Changed -= (global::System.Action<global::Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.WorkTracksBrowser, Zalsabex.Broker.Api.WorkTracksGroup, Zalsabex.Client.Models.WorkTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>>) global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Client.Models.GroupedDetailsBrowser<Zalsabex.Broker.Api.WorkTracksBrowser, Zalsabex.Broker.Api.WorkTracksGroup, Zalsabex.Client.Models.WorkTracksGroup, Zalsabex.Broker.Api.TrackBrowserItem, Zalsabex.Client.Models.TrackBrowserItem>>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new [] { typeof(object) }, null));
    }
}
/// <summary>
/// This adapter follows the same rules for FilterablePerformerWorksBrowser. Periods,
/// Instrumentations, Forms, FilterInfo, CatalogNumberingSystems and Browser have getters only.
/// CatalogNumberingSystem, the singular form, is writable.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FilterablePerformerWorksBrowser {
    /// <summary>
    /// TextFilter is wrapped the same way as in the tracks browser adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_text_filter(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.TextFilter);
    }
    public static Zendazo.Runtime.Value property_get_require_is_favorite(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.RequireIsFavorite);
    }
    public static Zendazo.Runtime.Value property_get_require_in_library(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.RequireInLibrary);
    }
    /// <summary>
    /// PeriodsMode is the CriteriaMode applied to Periods; the mode is writable through
    /// property_set_periods_mode while the list has no setter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_periods_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.PeriodsMode);
    }
    public static Zendazo.Runtime.Value property_get_periods(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.Periods);
    }
    /// <summary>
    /// OrderingIsAscending is boxed as a Boolean; its setter expects a Boolean back.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_ordering_is_ascending(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.OrderingIsAscending);
    }
    public static Zendazo.Runtime.Value property_get_ordering(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.Ordering);
    }
    /// <summary>
    /// InstrumentationsMode pairs with the Instrumentations list in the same way PeriodsMode pairs
    /// with Periods.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_instrumentations_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.InstrumentationsMode);
    }
    public static Zendazo.Runtime.Value property_get_instrumentations(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.Instrumentations);
    }
    public static Zendazo.Runtime.Value property_get_forms_mode(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.FormsMode);
    }
    public static Zendazo.Runtime.Value property_get_forms(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.Forms);
    }
    public static Zendazo.Runtime.Value property_get_filter_info(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.FilterInfo);
    }
    public static Zendazo.Runtime.Value property_get_exclude_in_library(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.ExcludeInLibrary);
    }
    /// <summary>
    /// catalog_numbering_systems and catalog_numbering_system differ by one letter; using the wrong
    /// name reads the list instead of the selected string.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_catalog_numbering_systems(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.CatalogNumberingSystems);
    }
    /// <summary>
    /// Returns the selected system, which property_set_catalog_numbering_system below writes as a
    /// String.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_catalog_numbering_system(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.CatalogNumberingSystem);
    }
    public static Zendazo.Runtime.Value property_get_browser(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        return binding.MakeDynamic(actual.Browser);
    }

    /// <summary>
    /// A null coercion result is stored as null, because casting null to String succeeds.
    /// </summary>
    public static void property_set_text_filter(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        actual.TextFilter = (global::System.String) binding.CoerceValue(value, typeof(global::System.String));
    }
    /// <summary>
    /// Unboxing throws if CoerceValue returns anything other than a boxed Boolean, and
    /// RequireIsFavorite keeps its old value.
    /// </summary>
    public static void property_set_require_is_favorite(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        actual.RequireIsFavorite = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    public static void property_set_require_in_library(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        actual.RequireInLibrary = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    /// <summary>
    /// Unboxing to CriteriaMode accepts a boxed enum value or a boxed value of its underlying type.
    /// </summary>
    public static void property_set_periods_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        actual.PeriodsMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_ordering_is_ascending(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        actual.OrderingIsAscending = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    public static void property_set_ordering(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        // Ordering takes the coerced String as it is, so any text the binding produces is stored.
        actual.Ordering = (global::System.String) binding.CoerceValue(value, typeof(global::System.String));
    }
    public static void property_set_instrumentations_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        actual.InstrumentationsMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_forms_mode(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        actual.FormsMode = (global::Zalsabex.Broker.Api.CriteriaMode) binding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_exclude_in_library(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        actual.ExcludeInLibrary = (global::System.Boolean) binding.CoerceValue(value, typeof(global::System.Boolean));
    }
    /// <summary>
    /// This writes the selected system as a string, while the plural CatalogNumberingSystems stays
    /// read-only.
    /// </summary>
    public static void property_set_catalog_numbering_system(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value)
    {
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        actual.CatalogNumberingSystem = (global::System.String) binding.CoerceValue(value, typeof(global::System.String));
    }


    /// <summary>
    /// This uses the same exact-signature lookup as the tracks browser: GetSections(Int32), public
    /// or non-public. The array holds null if no such overload exists.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_get_sections() {
        // Takes the same arguments as the tracks browser lookup but runs against
        // FilterablePerformerWorksBrowser, so each class resolves its own GetSections.
        return new global::System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser).GetMethod("GetSections", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
            new global::System.Type[] { typeof(global::System.Int32) },
        null)
        };
    }
    /// <summary>
    /// This must stay in step with method_get_sections, since both resolve the same overload.
    /// </summary>
    public static global::System.Reflection.MethodBase[] constmethod_get_sections() {
        return new global::System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser).GetMethod("GetSections", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
            new global::System.Type[] { typeof(global::System.Int32) },
        null)
        };
    }

    /// <summary>
    /// Finds Load(Action) on FilterablePerformerWorksBrowser; a Load with any other parameter list
    /// is not returned, and the array then holds null.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_load() {
        return new global::System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser).GetMethod("Load", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
            new global::System.Type[] { typeof(global::System.Action) },
        null)
        };
    }
    /// <summary>
    /// The empty Type array matches a Discard with no parameters; the array holds null if there is
    /// none.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_discard() {
        return new global::System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser).GetMethod("Discard", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
            new global::System.Type[] {  },
        null)
        };
    }


    /// <summary>
    /// Handler1(object) receives the browser instance as the event argument.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        // obj is cast before Handler1 is looked up, so a wrong type throws first.
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
        // The event keeps binding reachable through the delegate's target until unsubscribe
        // removes it.
        actual.Changed += (global::System.Action<global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser>) global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new [] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal matches the subscribe delegate only when the same binding instance is given.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj)
    {
        // Removal happens only if this cast succeeds; a failing cast leaves the handler attached.
        var actual = (global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser) obj;
    // Two subscribe calls need two unsubscribe calls, since each -= on a plain event removes one
    // matching entry.
    actual.Changed -= (global::System.Action<global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser>) global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Client.Models.FilterablePerformerWorksBrowser>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new [] { typeof(object) }, null));
    }
}
/// <summary>
/// Filter info is exposed read-only, since no setters are defined. The cast throws
/// InvalidCastException for any other type.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_WorkBrowserFilterInfo {
    /// <summary>
    /// Each getter reads a WorkBrowserFilterInfo property at call time and passes it to MakeDynamic
    /// unchanged.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_periods(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Broker.Api.WorkBrowserFilterInfo) obj;
        return binding.MakeDynamic(actual.Periods);
    }
    /// <summary>
    /// IsNotInLibraryCount and IsInLibraryCount are read as separate properties; the adapter
    /// neither adds nor compares them.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_not_in_library_count(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Broker.Api.WorkBrowserFilterInfo) obj;
        return binding.MakeDynamic(actual.IsNotInLibraryCount);
    }
    public static Zendazo.Runtime.Value property_get_is_in_library_count(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Broker.Api.WorkBrowserFilterInfo) obj;
        return binding.MakeDynamic(actual.IsInLibraryCount);
    }
    /// <summary>
    /// IsInLibrary is its own property, read apart from the two library counts.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_in_library(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Broker.Api.WorkBrowserFilterInfo) obj;
        return binding.MakeDynamic(actual.IsInLibrary);
    }
    /// <summary>
    /// IsFavoriteCount is returned as the property gives it, with no counterpart count among these
    /// getters.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_favorite_count(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Broker.Api.WorkBrowserFilterInfo) obj;
        return binding.MakeDynamic(actual.IsFavoriteCount);
    }
    /// <summary>
    /// Instrumentations is wrapped as whatever object the property returns, null included.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_instrumentations(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Broker.Api.WorkBrowserFilterInfo) obj;
        return binding.MakeDynamic(actual.Instrumentations);
    }
    /// <summary>
    /// Forms is read the same way as Instrumentations.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_forms(Zendazo.Runtime.Binding binding, object obj) {
        var actual = (global::Zalsabex.Broker.Api.WorkBrowserFilterInfo) obj;
        return binding.MakeDynamic(actual.Forms);
    }

}
