/*
 * Connects client model objects to a Zendazo binding through static methods that each take the
 * Binding and an untyped target. Getters cast the target to its model type, read one member and
 * wrap it with binding.MakeDynamic. Setters pass the incoming Value through binding.CoerceValue
 * with the member's declared type and assign the cast result. Method entries return reflected
 * MethodBase arrays for model methods, and subscribe/unsubscribe pairs attach or detach the
 * binding's own Handler1 on a Changed event. Every method casts target directly, so an object of
 * any other type throws InvalidCastException.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using Zendazo.Runtime;

/// <summary>
/// Read-write adapter for TagItemFocus with seven getters, seven setters of the same suffixes over
/// the same fields, and two method lookups. Every exposed value here is therefore both readable and
/// writable.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_TagItemFocus
{
    /// <summary>
    /// The binding arrives as a parameter rather than being stored, so one static method serves any
    /// Binding and target pair. The cast happens before anything else, so a wrong target type
    /// throws instead of producing a Value.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_sort_various_artists_by(Zendazo.Runtime.Binding binding, object target)
    {
        // The field is read at the moment of the call and handed to MakeDynamic, which builds the
        // returned Value from it.
        return binding.MakeDynamic(((Zalsabex.Client.Models.TagItemFocus)target).property_sort_various_artists_by);
    }

    /// <summary>
    /// Passes the AlbumDatePreference value as the enum itself; any turning of it into a
    /// binding-side form is left to MakeDynamic.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_date_order_mode(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TagItemFocus)target).property_date_order_mode);
    }

    /// <summary>
    /// This flag and order_by_last_name are separate fields; the adapter reads each on its own and
    /// enforces no rule between them.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_order_composers_by_last_name(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TagItemFocus)target).property_order_composers_by_last_name);
    }

    /// <summary>
    /// Read with no reference to the composer flag; the two booleans can hold any combination.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_order_by_last_name(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TagItemFocus)target).property_order_by_last_name);
    }

    /// <summary>
    /// Returns the OrderingDirection enum unchanged; the adapter does not map it to text or a
    /// number.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_direction(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TagItemFocus)target).property_direction);
    }

    /// <summary>
    /// A string field, so a null order is passed to MakeDynamic as null rather than replaced with
    /// an empty string.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_order(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TagItemFocus)target).property_order);
    }

    /// <summary>
    /// No trimming or case change is applied to the filter text on the way out.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_text_filter(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TagItemFocus)target).property_text_filter);
    }

    /// <summary>
    /// CoerceValue is asked for System.String and its object result is cast to string. A null
    /// result is stored as null; a non-string result throws InvalidCastException before the
    /// assignment, so the field keeps its old value.
    /// </summary>
    static public void property_set_sort_various_artists_by(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.TagItemFocus)target).property_sort_various_artists_by = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    /// <summary>
    /// The coerced result must unbox to AlbumDatePreference. A null result throws
    /// NullReferenceException on unboxing, and the field is left untouched because the assignment
    /// never runs.
    /// </summary>
    static public void property_set_date_order_mode(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.TagItemFocus)target).property_date_order_mode = (Zalsabex.Broker.Api.AlbumDatePreference)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.AlbumDatePreference));
    }

    /// <summary>
    /// Unlike the string setters, this field cannot take null: the cast unboxes, so CoerceValue
    /// must return a boxed Boolean. For example, a Value coerced to true stores true; a null or a
    /// boxed non-Boolean throws and leaves the old value.
    /// </summary>
    static public void property_set_order_composers_by_last_name(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.TagItemFocus)target).property_order_composers_by_last_name = (System.Boolean)binding.CoerceValue(value, typeof(System.Boolean));
    }

    /// <summary>
    /// Same unboxing rule as the composer flag; setting one flag never changes the other.
    /// </summary>
    static public void property_set_order_by_last_name(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.TagItemFocus)target).property_order_by_last_name = (System.Boolean)binding.CoerceValue(value, typeof(System.Boolean));
    }

    /// <summary>
    /// The coerced object must unbox to OrderingDirection; as with the other value-type setters, a
    /// null result throws before the field changes.
    /// </summary>
    static public void property_set_direction(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.TagItemFocus)target).property_direction = (Zalsabex.Broker.Api.OrderingDirection)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.OrderingDirection));
    }

    /// <summary>
    /// Stores whatever string CoerceValue yields, with no check that it names a known ordering.
    /// </summary>
    static public void property_set_order(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.TagItemFocus)target).property_order = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    /// <summary>
    /// The filter is stored as given; an empty or null result is kept as is.
    /// </summary>
    static public void property_set_text_filter(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.TagItemFocus)target).property_text_filter = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    /// <summary>
    /// Returns a one-element array describing the parameterless instance method_clone, public or
    /// not; static methods are excluded by the flags. If no such method exists, GetMethod returns
    /// null, so the array then holds a single null entry rather than being empty.
    /// </summary>
    static public System.Reflection.MethodBase[] method_clone()
    {
        // The empty Type array matches only the zero-parameter overload, so an overload that takes
        // arguments is never returned here.
        return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.TagItemFocus).GetMethod("method_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null) };
    }

    /// <summary>
    /// Matches only the overload that takes exactly one Action&lt;ZendazoMap&gt;. If that parameter
    /// type changes, the lookup yields a null entry.
    /// </summary>
    static public System.Reflection.MethodBase[] method_save_for_bookmark()
    {
        // The result has the same one-element shape as method_clone's; when no method matches, the
        // single element is null.
        return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.TagItemFocus).GetMethod("method_save_for_bookmark", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Action<Zendazo.Runtime.ZendazoMap>)}, null) };
    }

}

/// <summary>
/// Read-write adapter for PlaylistItemFocus built on the same pattern, with twelve getters and
/// twelve setters of matching suffixes. It shares five ordering fields with the TagItemFocus
/// adapter (date order mode, both last-name flags, direction, order), adds six string filters and
/// the require_duplicates flag, and has neither text_filter nor sort_various_artists_by.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PlaylistItemFocus
{
    /// <summary>
    /// Like the other getters, the cast targets PlaylistItemFocus exactly, so a TagItemFocus passed
    /// here throws even though both carry similar ordering fields.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_path_filter(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_path_filter);
    }

    /// <summary>
    /// The six filter getters each read one field; no filter is combined with another here.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_track_composer_filter(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_track_composer_filter);
    }

    static public Zendazo.Runtime.Value property_get_track_main_performer_filter(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_track_main_performer_filter);
    }

    static public Zendazo.Runtime.Value property_get_album_performed_by_filter(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_album_performed_by_filter);
    }

    static public Zendazo.Runtime.Value property_get_album_title_filter(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_album_title_filter);
    }

    static public Zendazo.Runtime.Value property_get_track_title_filter(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_track_title_filter);
    }

    /// <summary>
    /// A boolean field, wrapped by MakeDynamic from the value read at call time.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_require_duplicates(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_require_duplicates);
    }

    /// <summary>
    /// Same enum type as the TagItemFocus field, read from the PlaylistItemFocus instance.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_date_order_mode(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_date_order_mode);
    }

    static public Zendazo.Runtime.Value property_get_order_composers_by_last_name(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_order_composers_by_last_name);
    }

    static public Zendazo.Runtime.Value property_get_order_by_last_name(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_order_by_last_name);
    }

    /// <summary>
    /// Returns the OrderingDirection enum unchanged.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_direction(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_direction);
    }

    static public Zendazo.Runtime.Value property_get_order(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PlaylistItemFocus)target).property_order);
    }

    /// <summary>
    /// All six filter setters coerce to String, so a null result clears a filter to null; none of
    /// them trims or validates text.
    /// </summary>
    static public void property_set_path_filter(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_path_filter = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    /// <summary>
    /// A non-string coerced result throws InvalidCastException before assignment, leaving the
    /// previous filter in place.
    /// </summary>
    static public void property_set_track_composer_filter(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_track_composer_filter = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    static public void property_set_track_main_performer_filter(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_track_main_performer_filter = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    static public void property_set_album_performed_by_filter(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_album_performed_by_filter = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    static public void property_set_album_title_filter(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_album_title_filter = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    static public void property_set_track_title_filter(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_track_title_filter = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    /// <summary>
    /// Unboxes to Boolean, so CoerceValue must return true or false boxed; a null result throws
    /// NullReferenceException and the flag keeps its old value.
    /// </summary>
    static public void property_set_require_duplicates(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_require_duplicates = (System.Boolean)binding.CoerceValue(value, typeof(System.Boolean));
    }

    /// <summary>
    /// The coerced object must unbox to AlbumDatePreference; null throws before the field changes.
    /// </summary>
    static public void property_set_date_order_mode(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_date_order_mode = (Zalsabex.Broker.Api.AlbumDatePreference)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.AlbumDatePreference));
    }

    static public void property_set_order_composers_by_last_name(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_order_composers_by_last_name = (System.Boolean)binding.CoerceValue(value, typeof(System.Boolean));
    }

    static public void property_set_order_by_last_name(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_order_by_last_name = (System.Boolean)binding.CoerceValue(value, typeof(System.Boolean));
    }

    /// <summary>
    /// Unboxing to OrderingDirection means a null result throws rather than storing a default
    /// direction.
    /// </summary>
    static public void property_set_direction(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_direction = (Zalsabex.Broker.Api.OrderingDirection)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.OrderingDirection));
    }

    /// <summary>
    /// Any string from CoerceValue is stored, including null, with no check against known
    /// orderings.
    /// </summary>
    static public void property_set_order(Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.PlaylistItemFocus)target).property_order = (System.String)binding.CoerceValue(value, typeof(System.String));
    }

    /// <summary>
    /// Looked up on PlaylistItemFocus itself, so it is independent of the TagItemFocus lookup; a
    /// missing parameterless method yields one null element.
    /// </summary>
    static public System.Reflection.MethodBase[] method_clone()
    {
        return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.PlaylistItemFocus).GetMethod("method_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null) };
    }

    /// <summary>
    /// Finds only the instance overload taking a single Action&lt;ZendazoMap&gt;.
    /// </summary>
    static public System.Reflection.MethodBase[] method_save_for_bookmark()
    {
        return new System.Reflection.MethodBase[]{ typeof(Zalsabex.Client.Models.PlaylistItemFocus).GetMethod("method_save_for_bookmark", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Action<Zendazo.Runtime.ZendazoMap>)}, null) };
    }

}

/// <summary>
/// Read-only adapter: only getters exist, for Work and Count, so nothing in this class writes to
/// these items.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_WorkHistogramBrowserItem
{
    /// <summary>
    /// Reads the Work member and wraps it with MakeDynamic.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_work(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.WorkHistogramBrowserItem)target).Work);
    }

    /// <summary>
    /// Count is passed as read; no formatting or range check is applied here.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.WorkHistogramBrowserItem)target).Count);
    }

}

/// <summary>
/// Event adapter for DetailsBrowserItem closed over WorkHistogramBrowserItem and the broker's
/// HistogramBrowserItem of WorkLite. Its Changed event is typed on the first type argument, the
/// client-side item.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowserItem_bt_2l_Zalsabex_Client_Models_WorkHistogramBrowserItem_c_Zalsabex_Broker_Api_HistogramBrowserItem_bt_1l_Zalsabex_Broker_Api_WorkLite_l_l
{
    /// <summary>
    /// Builds an Action of the client item type bound to this binding instance over Binding's
    /// Handler1, which takes object. That binding succeeds only when the item type is a reference
    /// type, since a struct argument cannot be passed where object is expected without boxing. If
    /// Handler1(object) were absent, GetMethod would return null and CreateDelegate would throw.
    /// </summary>
    static public void subscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.WorkHistogramBrowserItem,Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>>)target).Changed += (System.Action<Zalsabex.Client.Models.WorkHistogramBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.WorkHistogramBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

    /// <summary>
    /// Creates a fresh delegate instead of reusing the one from subscribe; removal still finds it
    /// because delegates compare equal when their target and method match. The same binding
    /// instance passed to subscribe must therefore be passed here.
    /// </summary>
    static public void unsubscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.WorkHistogramBrowserItem,Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>>)target).Changed -= (System.Action<Zalsabex.Client.Models.WorkHistogramBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.WorkHistogramBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

}

/// <summary>
/// Read-only adapter exposing Performer and Count, parallel to the work histogram adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformerHistogramBrowserItem
{
    /// <summary>
    /// Reads the Performer member and wraps it with MakeDynamic.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_performer(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerHistogramBrowserItem)target).Performer);
    }

    /// <summary>
    /// Count is passed as read, with no range check.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerHistogramBrowserItem)target).Count);
    }

}

/// <summary>
/// Event adapter for the DetailsBrowserItem closed over PerformerHistogramBrowserItem and
/// HistogramBrowserItem of PerformerLite; the handler receives the client-side item.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowserItem_bt_2l_Zalsabex_Client_Models_PerformerHistogramBrowserItem_c_Zalsabex_Broker_Api_HistogramBrowserItem_bt_1l_Zalsabex_Broker_Api_PerformerLite_l_l
{
    /// <summary>
    /// Attaches Handler1 of this binding through a delegate of the client item type, as in the work
    /// histogram adapter.
    /// </summary>
    static public void subscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.PerformerHistogramBrowserItem,Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>>)target).Changed += (System.Action<Zalsabex.Client.Models.PerformerHistogramBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.PerformerHistogramBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

    /// <summary>
    /// Removes a newly built but equal delegate, so the binding passed must be the one used on
    /// subscribe.
    /// </summary>
    static public void unsubscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.PerformerHistogramBrowserItem,Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>>)target).Changed -= (System.Action<Zalsabex.Client.Models.PerformerHistogramBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.PerformerHistogramBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

}

/// <summary>
/// Read-only adapter exposing Work and SortKey; no setters exist.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_WorkBrowserItem
{
    static public Zendazo.Runtime.Value property_get_work(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.WorkBrowserItem)target).Work);
    }

    /// <summary>
    /// SortKey is returned as stored on the item; it is not computed here.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.WorkBrowserItem)target).SortKey);
    }

}

/// <summary>
/// Event adapter for the DetailsBrowserItem pairing the client WorkBrowserItem with the broker
/// WorkBrowserItem; the two share a simple name, and the cast names both namespaces.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowserItem_bt_2l_Zalsabex_Client_Models_WorkBrowserItem_c_Zalsabex_Broker_Api_WorkBrowserItem_l
{
    /// <summary>
    /// Subscribes Handler1 of this binding with a delegate typed on the client WorkBrowserItem.
    /// </summary>
    static public void subscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.WorkBrowserItem,Zalsabex.Broker.Api.WorkBrowserItem>)target).Changed += (System.Action<Zalsabex.Client.Models.WorkBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.WorkBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

    /// <summary>
    /// Removal relies on delegate equality of binding instance and Handler1, not on a stored
    /// reference.
    /// </summary>
    static public void unsubscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.WorkBrowserItem,Zalsabex.Broker.Api.WorkBrowserItem>)target).Changed -= (System.Action<Zalsabex.Client.Models.WorkBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.WorkBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

}

/// <summary>
/// Read-only adapter exposing Track, Sources and SortKey for the client TrackBrowserItem.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_TrackBrowserItem
{
    static public Zendazo.Runtime.Value property_get_track(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackBrowserItem)target).Track);
    }

    /// <summary>
    /// Sources is wrapped as read; whatever collection or value it holds goes to MakeDynamic
    /// unchanged.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_sources(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackBrowserItem)target).Sources);
    }

    static public Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackBrowserItem)target).SortKey);
    }

}

/// <summary>
/// Event adapter for the DetailsBrowserItem pairing the client and broker TrackBrowserItem types.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowserItem_bt_2l_Zalsabex_Client_Models_TrackBrowserItem_c_Zalsabex_Broker_Api_TrackBrowserItem_l
{
    /// <summary>
    /// Attaches Handler1 through a delegate typed on the client TrackBrowserItem.
    /// </summary>
    static public void subscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.TrackBrowserItem,Zalsabex.Broker.Api.TrackBrowserItem>)target).Changed += (System.Action<Zalsabex.Client.Models.TrackBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.TrackBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

    /// <summary>
    /// Detaches by building an equal delegate over the same binding and Handler1.
    /// </summary>
    static public void unsubscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.TrackBrowserItem,Zalsabex.Broker.Api.TrackBrowserItem>)target).Changed -= (System.Action<Zalsabex.Client.Models.TrackBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.TrackBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

}

/// <summary>
/// Read-only adapter exposing Type and CollaboratorName of a client PerformerAlbumsGroup.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformerAlbumsGroup
{
    /// <summary>
    /// Reads the model's own Type member, not the object's runtime type.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerAlbumsGroup)target).Type);
    }

    static public Zendazo.Runtime.Value property_get_collaborator_name(Zendazo.Runtime.Binding binding, object target)
    {
        // CollaboratorName is passed as read; a null name reaches MakeDynamic as null.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerAlbumsGroup)target).CollaboratorName);
    }

}

/// <summary>
/// Event adapter for a DetailsBrowser with four type arguments; here Changed sits on the browser
/// rather than on an item, and its handler type is the first type argument, PerformerAlbumsGroup.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowser_bt_4l_Zalsabex_Client_Models_PerformerAlbumsGroup_c_Zalsabex_Broker_Api_PerformerAlbumsGroup_c_Zalsabex_Broker_Api_AlbumBrowserItem_c_Zalsabex_Client_Models_AlbumBrowserItem_l
{
    /// <summary>
    /// The cast names all four type arguments, so a browser closed over any other combination
    /// throws InvalidCastException.
    /// </summary>
    static public void subscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.PerformerAlbumsGroup,Zalsabex.Broker.Api.PerformerAlbumsGroup,Zalsabex.Broker.Api.AlbumBrowserItem,Zalsabex.Client.Models.AlbumBrowserItem>)target).Changed += (System.Action<Zalsabex.Client.Models.PerformerAlbumsGroup>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.PerformerAlbumsGroup>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

    /// <summary>
    /// Detaches by building an equal delegate over the same binding and Handler1.
    /// </summary>
    static public void unsubscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.PerformerAlbumsGroup,Zalsabex.Broker.Api.PerformerAlbumsGroup,Zalsabex.Broker.Api.AlbumBrowserItem,Zalsabex.Client.Models.AlbumBrowserItem>)target).Changed -= (System.Action<Zalsabex.Client.Models.PerformerAlbumsGroup>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.PerformerAlbumsGroup>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

}

/// <summary>
/// Read-only adapter exposing Sources, SortKey and Album of the client AlbumBrowserItem.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumBrowserItem
{
    static public Zendazo.Runtime.Value property_get_sources(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumBrowserItem)target).Sources);
    }

    static public Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumBrowserItem)target).SortKey);
    }

    /// <summary>
    /// Album is read from the client item and wrapped as is.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_album(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumBrowserItem)target).Album);
    }

}

/// <summary>
/// Event adapter for the DetailsBrowserItem pairing client and broker AlbumBrowserItem types.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowserItem_bt_2l_Zalsabex_Client_Models_AlbumBrowserItem_c_Zalsabex_Broker_Api_AlbumBrowserItem_l
{
    /// <summary>
    /// Attaches Handler1 through a delegate typed on the client AlbumBrowserItem.
    /// </summary>
    static public void subscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.AlbumBrowserItem,Zalsabex.Broker.Api.AlbumBrowserItem>)target).Changed += (System.Action<Zalsabex.Client.Models.AlbumBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.AlbumBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

    /// <summary>
    /// Removal needs the same binding instance used on subscribe, since equality compares target
    /// and method.
    /// </summary>
    static public void unsubscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowserItem<Zalsabex.Client.Models.AlbumBrowserItem,Zalsabex.Broker.Api.AlbumBrowserItem>)target).Changed -= (System.Action<Zalsabex.Client.Models.AlbumBrowserItem>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.AlbumBrowserItem>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

}

/// <summary>
/// Casts to the IDetailsBrowserItem interface rather than a class, so any implementing item is
/// served by this one adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_IDetailsBrowserItem
{
    /// <summary>
    /// LoadState and the four Is* flags are separate members, each read by its own call, so values
    /// fetched through separate getter calls are not taken as one snapshot.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_load_state(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.IDetailsBrowserItem)target).LoadState);
    }

    static public Zendazo.Runtime.Value property_get_is_unloaded(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.IDetailsBrowserItem)target).IsUnloaded);
    }

    static public Zendazo.Runtime.Value property_get_is_loading(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.IDetailsBrowserItem)target).IsLoading);
    }

    static public Zendazo.Runtime.Value property_get_is_loaded(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.IDetailsBrowserItem)target).IsLoaded);
    }

    static public Zendazo.Runtime.Value property_get_is_failed(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.IDetailsBrowserItem)target).IsFailed);
    }

    /// <summary>
    /// Index is passed as read, with no bounds check here.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_index(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.IDetailsBrowserItem)target).Index);
    }

    /// <summary>
    /// Exposed under the name group but reads the Browser member; the getter's suffix and the
    /// member name differ.
    /// </summary>
    static public Zendazo.Runtime.Value property_get_group(Zendazo.Runtime.Binding binding, object target)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.IDetailsBrowserItem)target).Browser);
    }

}

/// <summary>
/// Event adapter for a DetailsBrowser grouping TrackBrowserItem entries under PerformerTracksGroup;
/// Changed is typed on that group type.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowser_bt_4l_Zalsabex_Client_Models_PerformerTracksGroup_c_Zalsabex_Broker_Api_PerformerTracksGroup_c_Zalsabex_Broker_Api_TrackBrowserItem_c_Zalsabex_Client_Models_TrackBrowserItem_l
{
    /// <summary>
    /// The cast requires exactly this closed type; the work-tracks browser uses the same item types
    /// but a different group, so it needs its own adapter.
    /// </summary>
    static public void subscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.PerformerTracksGroup,Zalsabex.Broker.Api.PerformerTracksGroup,Zalsabex.Broker.Api.TrackBrowserItem,Zalsabex.Client.Models.TrackBrowserItem>)target).Changed += (System.Action<Zalsabex.Client.Models.PerformerTracksGroup>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.PerformerTracksGroup>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

    /// <summary>
    /// Detaches by building an equal delegate over the same binding and Handler1.
    /// </summary>
    static public void unsubscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.PerformerTracksGroup,Zalsabex.Broker.Api.PerformerTracksGroup,Zalsabex.Broker.Api.TrackBrowserItem,Zalsabex.Client.Models.TrackBrowserItem>)target).Changed -= (System.Action<Zalsabex.Client.Models.PerformerTracksGroup>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.PerformerTracksGroup>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

}

/// <summary>
/// Event adapter for the DetailsBrowser grouping TrackBrowserItem entries under WorkTracksGroup;
/// Changed is typed on that group type.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DetailsBrowser_bt_4l_Zalsabex_Client_Models_WorkTracksGroup_c_Zalsabex_Broker_Api_WorkTracksGroup_c_Zalsabex_Broker_Api_TrackBrowserItem_c_Zalsabex_Client_Models_TrackBrowserItem_l
{
    /// <summary>
    /// Attaches Handler1 through a delegate typed on WorkTracksGroup, bound to this binding
    /// instance.
    /// </summary>
    static public void subscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.WorkTracksGroup,Zalsabex.Broker.Api.WorkTracksGroup,Zalsabex.Broker.Api.TrackBrowserItem,Zalsabex.Client.Models.TrackBrowserItem>)target).Changed += (System.Action<Zalsabex.Client.Models.WorkTracksGroup>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.WorkTracksGroup>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

    /// <summary>
    /// Removes the delegate by equality, so passing a different binding leaves the original handler
    /// attached.
    /// </summary>
    static public void unsubscribe(Zendazo.Runtime.Binding binding, object target)
    {
        ((Zalsabex.Client.Models.DetailsBrowser<Zalsabex.Client.Models.WorkTracksGroup,Zalsabex.Broker.Api.WorkTracksGroup,Zalsabex.Broker.Api.TrackBrowserItem,Zalsabex.Client.Models.TrackBrowserItem>)target).Changed -= (System.Action<Zalsabex.Client.Models.WorkTracksGroup>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.WorkTracksGroup>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null));
    }

}
