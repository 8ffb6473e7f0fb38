/*
 * Exposes members of several client model types to the Zendazo runtime through static adapter
 * classes, one class per model type. Getters read a property or field from the instance passed in,
 * box it as object and hand it to runtime.MakeDynamic. Setters turn an incoming Value into the
 * member's CLR type with runtime.CoerceValue, then cast and assign it. The method_ members return
 * reflection handles to a model method, and subscribe/unsubscribe attach or detach the Binding's
 * Handler1 on a model's Changed event. No adapter holds state: every call receives the runtime and
 * the target object, and casts that object to the model type.
 */
using Zendazo.Runtime;
using System.Reflection;

/// <summary>
/// Adapter for VirtualQueryElementWrapper: two read-only values plus hooking its Changed event to
/// the binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualQueryElementWrapper
{
    /// <summary>
    /// The value is boxed through the object cast, so a bool reaches MakeDynamic as an object. A
    /// thisref of any other type throws InvalidCastException before MakeDynamic runs.
    /// </summary>
    public static Value property_get_selected(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.VirtualQueryElementWrapper)thisref).IsSelected);
    }

    /// <summary>
    /// Passes Data to MakeDynamic exactly as the wrapper holds it.
    /// </summary>
    public static Value property_get_data(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.VirtualQueryElementWrapper)thisref).Data);
    }

    /// <summary>
    /// Looks up the instance method Handler1 on Binding that takes one object parameter, public or
    /// not. It binds that method to this runtime as an Action&lt;VirtualQueryElementWrapper&gt;,
    /// which works because a method taking object can serve a delegate whose parameter is the more
    /// specific wrapper type. If Binding has no such method, GetMethod returns null and
    /// CreateDelegate throws. Calling this twice with the same runtime adds the handler twice.
    /// </summary>
    public static void subscribe(Binding runtime, object thisref)
    {
        ((Zalsabex.Client.Models.VirtualQueryElementWrapper)thisref).Changed += (System.Action<Zalsabex.Client.Models.VirtualQueryElementWrapper>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualQueryElementWrapper>), runtime, typeof(Binding).GetMethod(
                                    "Handler1", 
                                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                                    , null
                                    , new[]{
                                        typeof(object)
                                    }
                                , null));
    }

    /// <summary>
    /// Builds a fresh delegate instead of reusing the one from subscribe. Removal still works
    /// because delegates compare equal when their target and method match. So passing the same
    /// runtime as in subscribe detaches one earlier attachment, and passing a different runtime
    /// leaves the event unchanged.
    /// </summary>
    public static void unsubscribe(Binding runtime, object thisref)
    {
        ((Zalsabex.Client.Models.VirtualQueryElementWrapper)thisref).Changed -= (System.Action<Zalsabex.Client.Models.VirtualQueryElementWrapper>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualQueryElementWrapper>), runtime, typeof(Binding).GetMethod(
                                    "Handler1", 
                                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                                    , null
                                    , new[]{
                                        typeof(object)
                                    }
                                , null));
    }
}

/// <summary>
/// Read-only adapter for AlphaNavResponse, exposing only its Items collection.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlphaNavResponse
{
    public static Value property_get_items(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AlphaNavResponse)thisref).Items);
    }
}

/// <summary>
/// Adapter for AlphaNavNode, with Name readable and writable.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlphaNavNode
{
    public static Value property_get_name(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AlphaNavNode)thisref).Name);
    }

    /// <summary>
    /// The runtime value is first converted to string by CoerceValue, and the result is then cast.
    /// If the coerced object is not a string, the cast throws, while a null result assigns null.
    /// </summary>
    public static void property_set_name(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.AlphaNavNode)thisref).Name = (string)runtime.CoerceValue(newvalue, typeof(string));
    }
}

/// <summary>
/// Adapter for AllComposerFocusStats. PeakGenreCount and Genres are read through the concrete type,
/// and Seq and Refresh go through AllFocusStats&lt;PerformerQueryInfo&gt;.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AllComposerFocusStats
{
    /// <summary>
    /// The cast targets the generic AllFocusStats&lt;PerformerQueryInfo&gt;, so this getter works
    /// only when thisref is an instance of that closed generic type. Any other instance throws
    /// InvalidCastException.
    /// </summary>
    public static Value property_get_seq(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllFocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)thisref).Seq);
    }

    public static Value property_get_peak_genre_count(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllComposerFocusStats)thisref).PeakGenreCount);
    }

    public static Value property_get_genres(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllComposerFocusStats)thisref).Genres);
    }

    /// <summary>
    /// Returns a one-element array with the parameterless instance Refresh declared on
    /// AllFocusStats&lt;PerformerQueryInfo&gt;, public or not. The empty Type[] picks the
    /// zero-argument overload, and if none exists GetMethod returns null, which ends up as the
    /// array's single element.
    /// </summary>
    public static MethodBase[] method_refresh()
    {
        return new[]
        {
            (MethodBase)(typeof(Zalsabex.Client.Models.AllFocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>).GetMethod(
                                            "Refresh", 
                                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                                            , null
                                            , new System.Type[]{
                                            }
                                        , null))
        };
    }
}

/// <summary>
/// Adapter for AllPerformerFocusStats. Like the composer adapter, it reads Seq and looks up Refresh
/// through AllFocusStats&lt;PerformerQueryInfo&gt;, and reads the peak count and genres from the
/// concrete type.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AllPerformerFocusStats
{
    /// <summary>
    /// Needs thisref to be an AllFocusStats&lt;PerformerQueryInfo&gt;, or the cast throws
    /// InvalidCastException.
    /// </summary>
    public static Value property_get_seq(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllFocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)thisref).Seq);
    }

    public static Value property_get_peak_genre_count(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllPerformerFocusStats)thisref).PeakGenreCount);
    }

    public static Value property_get_genres(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllPerformerFocusStats)thisref).Genres);
    }

    /// <summary>
    /// The lookup uses typeof only and never touches an instance, so the returned MethodBase is the
    /// same for every object of the type.
    /// </summary>
    public static MethodBase[] method_refresh()
    {
        return new[]
        {
            (MethodBase)(typeof(Zalsabex.Client.Models.AllFocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>).GetMethod(
                                            "Refresh", 
                                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                                            , null
                                            , new System.Type[]{
                                            }
                                        , null))
        };
    }
}

/// <summary>
/// Event hooks for AllFocusStats&lt;PerformerQueryInfo&gt; that have empty bodies, so a subscribe
/// or unsubscribe call here attaches and detaches nothing.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AllFocusStats_bt_1l_Zalsabex_Broker_Api_PerformerQueryInfo_l
{
    public static void subscribe(Binding runtime, object thisref){}

    public static void unsubscribe(Binding runtime, object thisref){}
}

/// <summary>
/// Adapter for AllTrackFocusStats, with read-only access to year, loudness-range and genre data and
/// their peak counts.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AllTrackFocusStats
{
    public static Value property_get_years(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllTrackFocusStats)thisref).Years);
    }

    /// <summary>
    /// Seq is read through AllFocusStats&lt;TrackQueryInfo&gt;, so thisref must be an instance of
    /// that closed generic type, or the cast throws InvalidCastException.
    /// </summary>
    public static Value property_get_seq(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllFocusStats<Zalsabex.Broker.Api.TrackQueryInfo>)thisref).Seq);
    }

    public static Value property_get_peak_year_count(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllTrackFocusStats)thisref).PeakYearCount);
    }

    public static Value property_get_peak_loudness_range_count(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllTrackFocusStats)thisref).PeakLoudnessRangeCount);
    }

    public static Value property_get_peak_genre_count(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllTrackFocusStats)thisref).PeakGenreCount);
    }

    public static Value property_get_loudness_ranges(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllTrackFocusStats)thisref).LoudnessRanges);
    }

    public static Value property_get_genres(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.AllTrackFocusStats)thisref).Genres);
    }

    /// <summary>
    /// Returns the zero-parameter instance Refresh of AllFocusStats&lt;TrackQueryInfo&gt; as a
    /// one-element array. If that type has no such method, the element is null.
    /// </summary>
    public static MethodBase[] method_refresh()
    {
        return new[]
        {
            (MethodBase)(typeof(Zalsabex.Client.Models.AllFocusStats<Zalsabex.Broker.Api.TrackQueryInfo>).GetMethod(
                                            "Refresh", 
                                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                                            , null
                                            , new System.Type[]{
                                            }
                                        , null))
        };
    }
}

/// <summary>
/// No-op event hooks for AllFocusStats&lt;TrackQueryInfo&gt;: calls succeed but register no
/// handler.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AllFocusStats_bt_1l_Zalsabex_Broker_Api_TrackQueryInfo_l
{
    public static void subscribe(Binding runtime, object thisref){}

    public static void unsubscribe(Binding runtime, object thisref){}
}

/// <summary>
/// No-op event hooks for AllFocusStats&lt;WorkQueryInfo&gt;, with the same empty behavior as the
/// two adapters above.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AllFocusStats_bt_1l_Zalsabex_Broker_Api_WorkQueryInfo_l
{
    public static void subscribe(Binding runtime, object thisref){}

    public static void unsubscribe(Binding runtime, object thisref){}
}

/// <summary>
/// Adapter for WorkPerformanceFocus. It maps script-side names onto the model's property_-prefixed
/// members, reading seven of them and writing all but jump_type.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_WorkPerformanceFocus
{
    /// <summary>
    /// jump_type has a getter but no setter in this adapter, so it can be read but not assigned
    /// through it.
    /// </summary>
    public static Value property_get_jump_type(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_jump_type);
    }

    public static Value property_get_text_filter(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_text_filter);
    }

    public static Value property_get_order(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_order);
    }

    public static Value property_get_date_order_mode(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_date_order_mode);
    }

    public static Value property_get_order_composers_by_last_name(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_order_composers_by_last_name);
    }

    public static Value property_get_order_by_last_name(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_order_by_last_name);
    }

    public static Value property_get_direction(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_direction);
    }

    /// <summary>
    /// The text filter is coerced to string before assignment. A non-string coerced result makes
    /// the cast throw, and the model is left unchanged.
    /// </summary>
    public static void property_set_text_filter(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_text_filter = (string)runtime.CoerceValue(newvalue, typeof(string));
    }

    public static void property_set_order(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_order = (string)runtime.CoerceValue(newvalue, typeof(string));
    }

    /// <summary>
    /// CoerceValue is asked for an AlbumDatePreference, and the returned object is unboxed to that
    /// enum. If the object is not that enum type, the unboxing throws InvalidCastException, so no
    /// assignment happens.
    /// </summary>
    public static void property_set_date_order_mode(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_date_order_mode = (Zalsabex.Broker.Api.AlbumDatePreference)runtime.CoerceValue(newvalue, typeof(Zalsabex.Broker.Api.AlbumDatePreference));
    }

    /// <summary>
    /// The value is unboxed to bool after coercion. A null or non-bool result throws before
    /// assignment.
    /// </summary>
    public static void property_set_order_composers_by_last_name(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_order_composers_by_last_name = (bool)runtime.CoerceValue(newvalue, typeof(bool));
    }

    public static void property_set_order_by_last_name(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_order_by_last_name = (bool)runtime.CoerceValue(newvalue, typeof(bool));
    }

    public static void property_set_direction(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.WorkPerformanceFocus)thisref).property_direction = (string)runtime.CoerceValue(newvalue, typeof(string));
    }

    /// <summary>
    /// Returns the zero-parameter instance method named method_clone declared on
    /// WorkPerformanceFocus, wrapped in a one-element array. A null element means the lookup found
    /// no such method.
    /// </summary>
    public static MethodBase[] method_clone()
    {
        return new[]
        {
            (MethodBase)(typeof(Zalsabex.Client.Models.WorkPerformanceFocus).GetMethod(
                                            "method_clone", 
                                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                                            , null
                                            , new System.Type[]{
                                            }
                                        , null))
        };
    }
}

/// <summary>
/// Adapter for PerformerWorkFocus. It has the same members as WorkPerformanceFocus plus
/// numbering_system, and no method entries.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformerWorkFocus
{
    public static Value property_get_jump_type(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_jump_type);
    }

    public static Value property_get_text_filter(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_text_filter);
    }

    /// <summary>
    /// numbering_system exists only on this focus type among those adapted here.
    /// </summary>
    public static Value property_get_numbering_system(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_numbering_system);
    }

    public static Value property_get_order(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_order);
    }

    public static Value property_get_date_order_mode(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_date_order_mode);
    }

    public static Value property_get_order_composers_by_last_name(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_order_composers_by_last_name);
    }

    public static Value property_get_order_by_last_name(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_order_by_last_name);
    }

    public static Value property_get_direction(Binding runtime, object thisref)
    {
        return runtime.MakeDynamic((object)((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_direction);
    }

    public static void property_set_text_filter(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_text_filter = (string)runtime.CoerceValue(newvalue, typeof(string));
    }

    /// <summary>
    /// Coerces to string and assigns. A coerced value that is not a string throws at the cast.
    /// </summary>
    public static void property_set_numbering_system(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_numbering_system = (string)runtime.CoerceValue(newvalue, typeof(string));
    }

    public static void property_set_order(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_order = (string)runtime.CoerceValue(newvalue, typeof(string));
    }

    /// <summary>
    /// The value is unboxed to the AlbumDatePreference enum after coercion, and any other type
    /// throws before the field changes.
    /// </summary>
    public static void property_set_date_order_mode(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_date_order_mode = (Zalsabex.Broker.Api.AlbumDatePreference)runtime.CoerceValue(newvalue, typeof(Zalsabex.Broker.Api.AlbumDatePreference));
    }

    public static void property_set_order_composers_by_last_name(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_order_composers_by_last_name = (bool)runtime.CoerceValue(newvalue, typeof(bool));
    }

    public static void property_set_order_by_last_name(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_order_by_last_name = (bool)runtime.CoerceValue(newvalue, typeof(bool));
    }

    /// <summary>
    /// direction is assigned as a plain string. Nothing here checks its content, so whatever text
    /// the coercion yields is stored.
    /// </summary>
    public static void property_set_direction(Binding runtime, object thisref, Value newvalue)
    {
        ((Zalsabex.Client.Models.PerformerWorkFocus)thisref).property_direction = (string)runtime.CoerceValue(newvalue, typeof(string));
    }
}
