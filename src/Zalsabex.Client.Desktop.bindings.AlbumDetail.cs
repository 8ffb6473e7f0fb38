/*
 * Connects model objects to the Zendazo binding runtime through static adapter classes, each
 * adapting exactly one concrete type or generic instantiation. Getters cast the untyped receiver
 * to that type and wrap one member's value with Binding.MakeDynamic. Setters convert an incoming
 * Value with Binding.CoerceValue to the member's declared type and then assign it. Methods are not
 * invoked here: each method_ or constmethod_ entry finds the target instance method by name and
 * exact parameter list through reflection, and returns it in a one-element MethodBase array. For
 * types with a Changed event, subscribe and unsubscribe add or remove a delegate that routes the
 * event to the binding's Handler1.
 */
using System;
using System.Reflection;
using Zendazo;
using Zendazo.Runtime;
using QuameRio;

/// <summary>
/// Adapts AlbumDetail. The getters cover the per-group selections and their modes, the text filter
/// and the three require flags, and the track, album and credit data. Setters exist only for the
/// seven group modes, TextFilter, the three require flags and is_classical. Works, Producers,
/// Discs, the counts, album and credits therefore have no setter here and are read-only to the
/// binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumDetail
{
    /// <summary>
    /// Every getter follows this shape. A receiver of any other type throws InvalidCastException at
    /// the cast. A null receiver passes the cast and then throws NullReferenceException when the
    /// member is read. The bound name is the member name in snake_case with a property_get_ prefix,
    /// so WorksMode is exposed as works_mode.
    /// </summary>
    public static Value property_get_works_mode(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).WorksMode);
    }
    public static Value property_get_works(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).Works);
    }
    public static Value property_get_text_filter(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).TextFilter);
    }
    public static Value property_get_require_is_pick(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).RequireIsPick);
    }
    public static Value property_get_require_is_live(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).RequireIsLive);
    }
    public static Value property_get_require_is_favorite(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).RequireIsFavorite);
    }
    public static Value property_get_producers_mode(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).ProducersMode);
    }
    public static Value property_get_producers(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).Producers);
    }
    public static Value property_get_performers_mode(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).PerformersMode);
    }
    public static Value property_get_performers(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).Performers);
    }
    public static Value property_get_people_mode(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).PeopleMode);
    }
    public static Value property_get_people(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).People);
    }
    public static Value property_get_ensembles_mode(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).EnsemblesMode);
    }
    public static Value property_get_ensembles(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).Ensembles);
    }
    /// <summary>
    /// Discs is the one filter group here that has no matching _mode getter or setter, unlike
    /// works, producers, performers, people, ensembles, conductors and composers.
    /// </summary>
    public static Value property_get_discs(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).Discs);
    }
    public static Value property_get_conductors_mode(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).ConductorsMode);
    }
    public static Value property_get_conductors(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).Conductors);
    }
    public static Value property_get_composers_mode(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).ComposersMode);
    }
    public static Value property_get_composers(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).Composers);
    }
    /// <summary>
    /// From here on the getters read members whose own names carry a property_ prefix, and the
    /// bound name drops it. For example, property_get_focused_tracks reads property_focused_tracks.
    /// Renaming either side breaks the link at compile time, not at run time.
    /// </summary>
    public static Value property_get_focused_tracks(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_focused_tracks);
    }
    public static Value property_get_focused_track_count(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_focused_track_count);
    }
    public static Value property_get_total_track_count(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_total_track_count);
    }
    public static Value property_get_filter_info(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_filter_info);
    }
    public static Value property_get_is_loaded(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_is_loaded);
    }
    public static Value property_get_deleted(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_deleted);
    }
    public static Value property_get_album(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_album);
    }
    public static Value property_get_credits_summary(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_credits_summary);
    }
    public static Value property_get_credits(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_credits);
    }
    public static Value property_get_track_listing(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_track_listing);
    }
    /// <summary>
    /// is_classical is the only property_-prefixed member in this class that also has a setter
    /// (property_set_is_classical below). The other property_ members can only be read through the
    /// binding.
    /// </summary>
    public static Value property_get_is_classical(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail)receiver).property_is_classical);
    }
    /// <summary>
    /// Every setter follows this shape. CoerceValue is asked for the exact target type, and its
    /// object result is then cast to that type. If the result is not of that type, the cast throws
    /// InvalidCastException. For value types such as CriteriaMode or bool, a null result throws
    /// NullReferenceException during unboxing.
    /// </summary>
    public static void property_set_works_mode(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).WorksMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// The target here is string, a reference type, so a null result from CoerceValue passes the
    /// cast and is stored in TextFilter as null.
    /// </summary>
    public static void property_set_text_filter(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).TextFilter = (string)binding.CoerceValue(value, typeof(string));
    }
    /// <summary>
    /// This unboxes to bool, so CoerceValue must return a boxed bool. The same holds for the live
    /// and favorite flags and for is_classical.
    /// </summary>
    public static void property_set_require_is_pick(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).RequireIsPick = (bool)binding.CoerceValue(value, typeof(bool));
    }
    public static void property_set_require_is_live(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).RequireIsLive = (bool)binding.CoerceValue(value, typeof(bool));
    }
    public static void property_set_require_is_favorite(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).RequireIsFavorite = (bool)binding.CoerceValue(value, typeof(bool));
    }
    public static void property_set_producers_mode(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).ProducersMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_performers_mode(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).PerformersMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_people_mode(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).PeopleMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_ensembles_mode(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).EnsemblesMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_conductors_mode(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).ConductorsMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_composers_mode(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).ComposersMode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    /// <summary>
    /// This writes the property_is_classical member directly, which matches the getter above, so a
    /// value written here reads back through property_get_is_classical.
    /// </summary>
    public static void property_set_is_classical(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Client.Models.AlbumDetail)receiver).property_is_classical = (bool)binding.CoerceValue(value, typeof(bool));
    }
    /// <summary>
    /// Every method lookup follows this shape. Public | NonPublic | Instance lets GetMethod find
    /// public or private instance methods, but never static ones. The Type[] must match the
    /// parameter list exactly, which picks out a single overload. If nothing matches, GetMethod
    /// returns null, and that null is stored in M[0] without any error here. Each call builds a new
    /// array.
    /// </summary>
    public static MethodBase[] method_translatework()
    {
        MethodBase[] M = new MethodBase[1];
        // Only an overload with exactly one parameter of type WorkBase matches. A WorkBase-derived
        // parameter type would not match.
        M[0] = typeof(Zalsabex.Client.Models.AlbumDetail).GetMethod("method_translatework", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.WorkBase)}, null);
        return M;
    }
    public static MethodBase[] method_translateperformer()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(Zalsabex.Client.Models.AlbumDetail).GetMethod("method_translateperformer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.PerformerBase)}, null);
        return M;
    }
    public static MethodBase[] method_reload()
    {
        MethodBase[] M = new MethodBase[1];
        // An empty Type[] matches only the parameterless overload of method_reload. An overload
        // that takes arguments would be skipped.
        M[0] = typeof(Zalsabex.Client.Models.AlbumDetail).GetMethod("method_reload", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return M;
    }
    public static MethodBase[] method_discard()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(Zalsabex.Client.Models.AlbumDetail).GetMethod("method_discard", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return M;
    }
    public static MethodBase[] method_get_albums()
    {
        MethodBase[] M = new MethodBase[1];
        // All six parameter types must appear in this order: Album, GetAlbumsMode,
        // AlbumDatePreference, AlbumOrdering, OrderingDirection, then Action<object>. Reordering
        // or retyping any parameter on the model makes this lookup return null.
        M[0] = typeof(Zalsabex.Client.Models.AlbumDetail).GetMethod("method_get_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.Album), typeof(Zalsabex.Broker.Api.GetAlbumsMode), typeof(Zalsabex.Broker.Api.AlbumDatePreference), typeof(Zalsabex.Broker.Api.AlbumOrdering), typeof(Zalsabex.Broker.Api.OrderingDirection), typeof(Action<object>)}, null);
        return M;
    }
    public static MethodBase[] method_load()
    {
        MethodBase[] M = new MethodBase[1];
        // This matches the overload taking AlbumBase, bool, Action<string, string> and
        // Action<AlbumBase>, in that order. Any change to that list on the model leaves M[0] null.
        M[0] = typeof(Zalsabex.Client.Models.AlbumDetail).GetMethod("method_load", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.AlbumBase), typeof(bool), typeof(Action<string, string>), typeof(Action<Zalsabex.Broker.Api.AlbumBase>)}, null);
        return M;
    }
    public static MethodBase[] method_register_lazy_handler()
    {
        MethodBase[] M = new MethodBase[1];
        // This needs a single parameter of type Action exactly, not a generic Action<T>.
        M[0] = typeof(Zalsabex.Client.Models.AlbumDetail).GetMethod("method_register_lazy_handler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Action)}, null);
        return M;
    }
}

/// <summary>
/// Adapts Filterable&lt;int&gt; with two read-only properties, method lookups and Changed event
/// wiring. Unlike AlbumDetail, the lookups here target plain member names such as IsSelected and
/// Select rather than method_-prefixed names.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Filterable_bt_1l_System_Int32_l
{
    public static Value property_get_items(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.Filterable<int>)receiver).Items);
    }
    public static Value property_get_can_invert(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.Filterable<int>)receiver).CanInvert);
    }
    public static MethodBase[] method_is_selected()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(Zalsabex.Client.Models.Filterable<int>).GetMethod("IsSelected", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(int)}, null);
        return M;
    }
    /// <summary>
    /// This resolves the same IsSelected(int) as method_is_selected, so both bound names yield the
    /// same MethodInfo. constmethod_is_required below pairs with method_is_required in the same
    /// way.
    /// </summary>
    public static MethodBase[] constmethod_is_selected()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(Zalsabex.Client.Models.Filterable<int>).GetMethod("IsSelected", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(int)}, null);
        return M;
    }
    public static MethodBase[] method_is_required()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(Zalsabex.Client.Models.Filterable<int>).GetMethod("IsRequired", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(int)}, null);
        return M;
    }
    public static MethodBase[] constmethod_is_required()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(Zalsabex.Client.Models.Filterable<int>).GetMethod("IsRequired", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(int)}, null);
        return M;
    }
    public static MethodBase[] method_select()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(Zalsabex.Client.Models.Filterable<int>).GetMethod("Select", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(int)}, null);
        return M;
    }
    public static MethodBase[] method_invert()
    {
        MethodBase[] M = new MethodBase[1];
        // Invert is looked up with an int parameter, so the parameterless Invert overload, if
        // present, is not what gets bound.
        M[0] = typeof(Zalsabex.Client.Models.Filterable<int>).GetMethod("Invert", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(int)}, null);
        return M;
    }
    public static MethodBase[] method_deselect()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(Zalsabex.Client.Models.Filterable<int>).GetMethod("Deselect", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(int)}, null);
        return M;
    }
    public static MethodBase[] method_clear()
    {
        MethodBase[] M = new MethodBase[1];
        // Clear is matched with an empty parameter list.
        M[0] = typeof(Zalsabex.Client.Models.Filterable<int>).GetMethod("Clear", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {}, null);
        return M;
    }
    /// <summary>
    /// This builds an Action&lt;Filterable&lt;int&gt;&gt; bound to this binding instance and its
    /// Handler1(object). The Filterable&lt;int&gt; argument can be passed to the object parameter
    /// because both are reference types. If Handler1(object) cannot be found, CreateDelegate
    /// receives null and throws ArgumentNullException.
    /// </summary>
    public static void subscribe(Binding binding, object receiver)
    {
        ((Zalsabex.Client.Models.Filterable<int>)receiver).Changed += (Action<Zalsabex.Client.Models.Filterable<int>>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.Filterable<int>>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
    }
    /// <summary>
    /// A new delegate is built here instead of reusing the one from subscribe. Removal still works
    /// because delegates compare equal when their target and method match. The same binding
    /// instance must therefore be passed, and each call removes one earlier subscription.
    /// </summary>
    public static void unsubscribe(Binding binding, object receiver)
    {
        ((Zalsabex.Client.Models.Filterable<int>)receiver).Changed -= (Action<Zalsabex.Client.Models.Filterable<int>>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Client.Models.Filterable<int>>), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
    }
}

/// <summary>
/// Adapts ListDataSource of FilterableItem&lt;int&gt;. It exposes a read-only count, index lookup,
/// integer subscripting and the list's Changed event.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_FilterableItem_bt_1l_System_Int32_l_l
{
    public static Value property_get_count(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((ListDataSource<Zalsabex.Client.Models.FilterableItem<int>>)receiver).property_count);
    }
    public static MethodBase[] method_index_of()
    {
        MethodBase[] M = new MethodBase[1];
        // Both method_index_of and constmethod_index_of resolve the list's constmethod_index_of
        // taking one FilterableItem<int>, so the two bound names map to one method.
        M[0] = typeof(ListDataSource<Zalsabex.Client.Models.FilterableItem<int>>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Client.Models.FilterableItem<int>)}, null);
        return M;
    }
    public static MethodBase[] constmethod_index_of()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(ListDataSource<Zalsabex.Client.Models.FilterableItem<int>>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Client.Models.FilterableItem<int>)}, null);
        return M;
    }
    /// <summary>
    /// The key is coerced to int and unboxed, so a null or non-int result from CoerceValue throws
    /// before subscript_get runs. Any range checking is left to subscript_get.
    /// </summary>
    public static Value subscript_get(Binding binding, object receiver, Value key_value)
    {
        return binding.MakeDynamic(((ListDataSource<Zalsabex.Client.Models.FilterableItem<int>>)receiver).subscript_get((int)binding.CoerceValue(key_value, typeof(int))));
    }
    /// <summary>
    /// The event here uses DataSourceChangedDelegate rather than Action&lt;T&gt;, but it still
    /// binds to the same Handler1(object). List changes and Filterable changes therefore reach the
    /// same handler method on the binding.
    /// </summary>
    public static void subscribe(Binding binding, object receiver)
    {
        ((ListDataSource<Zalsabex.Client.Models.FilterableItem<int>>)receiver).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
    }
    /// <summary>
    /// This relies on the same equality rule as the other unsubscribe methods: the same binding
    /// must be passed for its delegate to be found and removed.
    /// </summary>
    public static void unsubscribe(Binding binding, object receiver)
    {
        ((ListDataSource<Zalsabex.Client.Models.FilterableItem<int>>)receiver).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
    }
}

/// <summary>
/// Adapts FilterableItem&lt;int&gt; with two getters, state and item, and no setters, so the
/// binding cannot change an item's state directly through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FilterableItem_bt_1l_System_Int32_l
{
    public static Value property_get_state(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterableItem<int>)receiver).property_state);
    }
    public static Value property_get_item(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterableItem<int>)receiver).property_item);
    }
}

/// <summary>
/// Adapts the nested AlbumDetail.FilterInfo. Everything here is a getter: one member per filter
/// group plus three counts (is_pick, is_live, is_favorite) that pair with AlbumDetail's three
/// require flags. Nothing in this class can be written through the binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumDetail_p_FilterInfo
{
    public static Value property_get_works(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).Works);
    }
    public static Value property_get_producers(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).Producers);
    }
    public static Value property_get_performers(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).Performers);
    }
    public static Value property_get_people(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).People);
    }
    public static Value property_get_is_pick_count(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).IsPickCount);
    }
    public static Value property_get_is_live_count(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).IsLiveCount);
    }
    public static Value property_get_is_favorite_count(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).IsFavoriteCount);
    }
    public static Value property_get_ensembles(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).Ensembles);
    }
    public static Value property_get_discs(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).Discs);
    }
    public static Value property_get_conductors(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).Conductors);
    }
    public static Value property_get_composers(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumDetail.FilterInfo)receiver).Composers);
    }
}

/// <summary>
/// This has the same shape as the FilterableItem list adapter, applied to ListDataSource of
/// HistogramItem&lt;WorkLite&gt;. Its index lookup likewise targets constmethod_index_of from both
/// bound names, and its Changed event likewise goes to Handler1.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_WorkLite_l_l
{
    public static Value property_get_count(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>>)receiver).property_count);
    }
    public static MethodBase[] method_index_of()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>)}, null);
        return M;
    }
    public static MethodBase[] constmethod_index_of()
    {
        MethodBase[] M = new MethodBase[1];
        M[0] = typeof(ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>>).GetMethod("constmethod_index_of", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>)}, null);
        return M;
    }
    public static Value subscript_get(Binding binding, object receiver, Value key_value)
    {
        // An int key is required. The coerced value is unboxed to int before subscript_get is
        // called.
        return binding.MakeDynamic(((ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>>)receiver).subscript_get((int)binding.CoerceValue(key_value, typeof(int))));
    }
    public static void subscribe(Binding binding, object receiver)
    {
        ((ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>>)receiver).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
    }
    public static void unsubscribe(Binding binding, object receiver)
    {
        ((ListDataSource<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>>)receiver).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(object)}, null));
    }
}

/// <summary>
/// Adapts HistogramItem&lt;WorkLite&gt;. Besides AlbumDetail, it is the only adapter here that
/// accepts writes: both Value and Count have getters and setters.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_WorkLite_l
{
    public static Value property_get_value(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>)receiver).Value);
    }
    public static Value property_get_count(Binding binding, object receiver)
    {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>)receiver).Count);
    }
    /// <summary>
    /// CoerceValue is asked for WorkLite, and its result is cast to WorkLite. A result of any other
    /// type throws InvalidCastException.
    /// </summary>
    public static void property_set_value(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>)receiver).Value = (Zalsabex.Broker.Api.WorkLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.WorkLite));
    }
    /// <summary>
    /// Count is unboxed to int, so a null or non-int result from CoerceValue throws before anything
    /// is assigned.
    /// </summary>
    public static void property_set_count(Binding binding, object receiver, Value value)
    {
        ((Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.WorkLite>)receiver).Count = (int)binding.CoerceValue(value, typeof(int));
    }
}
