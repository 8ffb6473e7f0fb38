/// <summary>
/// Exposes members of client models and broker API objects to the Zendazo binding runtime, with one
/// static adapter class per exposed type. Each entry point receives the Binding and the target as a
/// plain object and casts the target to its concrete type. It then does one of three things: wraps
/// a member's value with binding.MakeDynamic, converts an incoming Value with binding.CoerceValue
/// before assigning it, or returns reflection handles for methods the engine may call. Several
/// getters, calls and subscriptions go through static brooexposure_BROKER helper classes instead of
/// the model's own members. Each subscribe has a matching unsubscribe that must be given the same
/// binding so the two calls line up.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Credits {
    /// <summary>
    /// The cast of self throws InvalidCastException if the engine hands this adapter an object that
    /// is not a Credits, so each adapter class works only for the type it names. The same holds for
    /// every getter, setter and subscription in this document.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_production_by_role(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.Credits)self);
        return binding.MakeDynamic(target.ProductionByRole);
    }
    public static Zendazo.Runtime.Value property_get_musical_by_role(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.Credits)self);
        return binding.MakeDynamic(target.MusicalByRole);
    }
    public static Zendazo.Runtime.Value property_get_all_by_performer(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.Credits)self);
        return binding.MakeDynamic(target.AllByPerformer);
    }
    /// <summary>
    /// CoerceValue is asked for a List&lt;CreditByRole&gt;, and its result is then cast back with a
    /// reference cast. That cast lets null through, so the engine can clear the list. Any other
    /// returned type throws InvalidCastException before the property is touched, leaving the old
    /// list in place.
    /// </summary>
    public static void property_set_production_by_role(Zendazo.Runtime.Binding binding, object self, Zendazo.Runtime.Value value) {
        var target = ((global::Zalsabex.Client.Models.Credits)self);
        target.ProductionByRole = ((System.Collections.Generic.List<Zalsabex.Client.Models.CreditByRole>)binding.CoerceValue(value, typeof(System.Collections.Generic.List<Zalsabex.Client.Models.CreditByRole>)));
    }
    public static void property_set_musical_by_role(Zendazo.Runtime.Binding binding, object self, Zendazo.Runtime.Value value) {
        var target = ((global::Zalsabex.Client.Models.Credits)self);
        target.MusicalByRole = ((System.Collections.Generic.List<Zalsabex.Client.Models.CreditByRole>)binding.CoerceValue(value, typeof(System.Collections.Generic.List<Zalsabex.Client.Models.CreditByRole>)));
    }
    /// <summary>
    /// The requested type is List&lt;CreditByPerformer&gt;, not the CreditByRole list used by the
    /// two setters above. The type passed to CoerceValue and the cast must both match the
    /// property's element type, or every assignment from the engine throws.
    /// </summary>
    public static void property_set_all_by_performer(Zendazo.Runtime.Binding binding, object self, Zendazo.Runtime.Value value) {
        var target = ((global::Zalsabex.Client.Models.Credits)self);
        target.AllByPerformer = ((System.Collections.Generic.List<Zalsabex.Client.Models.CreditByPerformer>)binding.CoerceValue(value, typeof(System.Collections.Generic.List<Zalsabex.Client.Models.CreditByPerformer>)));
    }
    /// <summary>
    /// Looks up IsInterestingWithRespectToTrack by exact signature: an instance method, public or
    /// not, taking one TrackLite. Type.GetMethod returns null when nothing matches. Renaming the
    /// method or changing its parameter type therefore leaves a null in the one-element array
    /// instead of failing here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_is_interesting_with_respect_to_track() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.Credits).GetMethod("IsInterestingWithRespectToTrack", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.TrackLite) }, null);
        return methods;
    }
}
/// <summary>
/// Track has only getters here, so the engine can read these five members but gets no way to assign
/// them through this adapter, and there is no subscribe pair for change notifications.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Track {
    public static Zendazo.Runtime.Value property_get_playlists(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Track)self);
        return binding.MakeDynamic(target.Playlists);
    }
    public static Zendazo.Runtime.Value property_get_performance_details(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Track)self);
        return binding.MakeDynamic(target.PerformanceDetails);
    }
    public static Zendazo.Runtime.Value property_get_media_title(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Track)self);
        return binding.MakeDynamic(target.MediaTitle);
    }
    public static Zendazo.Runtime.Value property_get_lossy_bit_rate(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Track)self);
        return binding.MakeDynamic(target.LossyBitRate);
    }
    public static Zendazo.Runtime.Value property_get_is_track_hidden(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Track)self);
        return binding.MakeDynamic(target.IsTrackHidden);
    }
}
public static class TypeAdapter_Zalsabex_Broker_Api_Performance {
    /// <summary>
    /// The credits, date2, date1, date and location values are not read from Performance members.
    /// They come from static functions on brooexposure_BROKERPerformance that take the Performance,
    /// so changing what the engine sees for them means editing that helper, not this adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_credits(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Performance)self);
        return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERPerformance.property_get_credits(target));
    }
    public static Zendazo.Runtime.Value property_get_date2(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Performance)self);
        return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERPerformance.property_get_date2(target));
    }
    public static Zendazo.Runtime.Value property_get_date1(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Performance)self);
        return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERPerformance.property_get_date1(target));
    }
    public static Zendazo.Runtime.Value property_get_date(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Performance)self);
        return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERPerformance.property_get_date(target));
    }
    public static Zendazo.Runtime.Value property_get_location(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Performance)self);
        return binding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERPerformance.property_get_location(target));
    }
    /// <summary>
    /// Unlike the five helper-backed getters above, tracks and popularity read members of
    /// Performance directly.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_tracks(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Performance)self);
        return binding.MakeDynamic(target.Tracks);
    }
    public static Zendazo.Runtime.Value property_get_popularity(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Performance)self);
        return binding.MakeDynamic(target.Popularity);
    }
    /// <summary>
    /// Change tracking for Performance is handled entirely by the helper class. This adapter only
    /// forwards the target together with the binding's _cx, and unsubscribe below forwards the same
    /// pair, so both calls need the same binding for their arguments to match.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Performance)self);
        global::Zalsabex.Client.Models.brooexposure_BROKERPerformance.Subscribe(target, binding._cx);
    }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Performance)self);
        global::Zalsabex.Client.Models.brooexposure_BROKERPerformance.Unsubscribe(target, binding._cx);
    }
}
/// <summary>
/// Each engine-facing name maps to a member on DiscRulerMark itself that carries a property_
/// prefix, for example has_image to property_has_image. There are no setters, so marks are
/// read-only to the engine.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DiscRulerMark {
    public static Zendazo.Runtime.Value property_get_has_image(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.DiscRulerMark)self);
        return binding.MakeDynamic(target.property_has_image);
    }
    public static Zendazo.Runtime.Value property_get_image(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.DiscRulerMark)self);
        return binding.MakeDynamic(target.property_image);
    }
    public static Zendazo.Runtime.Value property_get_row_index(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.DiscRulerMark)self);
        return binding.MakeDynamic(target.property_row_index);
    }
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.DiscRulerMark)self);
        return binding.MakeDynamic(target.property_title);
    }
    public static Zendazo.Runtime.Value property_get_year(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.DiscRulerMark)self);
        return binding.MakeDynamic(target.property_year);
    }
    public static Zendazo.Runtime.Value property_get_media_number(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.DiscRulerMark)self);
        return binding.MakeDynamic(target.property_media_number);
    }
}
public static class TypeAdapter_Zalsabex_Client_Models_GenreFocus {
    /// <summary>
    /// GenreFocus is the one type in this document whose engine-facing names all match its members
    /// directly and which has both getters and setters for all six values.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_text_filter_language(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        return binding.MakeDynamic(target.TextFilterLanguage);
    }
    public static Zendazo.Runtime.Value property_get_text_filter(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        return binding.MakeDynamic(target.TextFilter);
    }
    public static Zendazo.Runtime.Value property_get_require_in_use(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        return binding.MakeDynamic(target.RequireInUse);
    }
    public static Zendazo.Runtime.Value property_get_require_directly_in_use(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        return binding.MakeDynamic(target.RequireDirectlyInUse);
    }
    public static Zendazo.Runtime.Value property_get_maximum_level(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        return binding.MakeDynamic(target.MaximumLevel);
    }
    public static Zendazo.Runtime.Value property_get_limit_to_parent(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        return binding.MakeDynamic(target.LimitToParent);
    }
    /// <summary>
    /// Strings are coerced to string and then cast by reference. A null from CoerceValue passes
    /// through, so the language filter can be cleared.
    /// </summary>
    public static void property_set_text_filter_language(Zendazo.Runtime.Binding binding, object self, Zendazo.Runtime.Value value) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        target.TextFilterLanguage = ((string)binding.CoerceValue(value, typeof(string)));
    }
    public static void property_set_text_filter(Zendazo.Runtime.Binding binding, object self, Zendazo.Runtime.Value value) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        target.TextFilter = ((string)binding.CoerceValue(value, typeof(string)));
    }
    /// <summary>
    /// Unboxing to bool? accepts either a boxed bool or null, so the engine can set RequireInUse
    /// back to unset. A boxed value of any other type, such as an int 1, throws
    /// InvalidCastException, so CoerceValue must produce exactly a bool or null.
    /// </summary>
    public static void property_set_require_in_use(Zendazo.Runtime.Binding binding, object self, Zendazo.Runtime.Value value) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        target.RequireInUse = ((System.Nullable<System.Boolean>)binding.CoerceValue(value, typeof(System.Nullable<System.Boolean>)));
    }
    public static void property_set_require_directly_in_use(Zendazo.Runtime.Binding binding, object self, Zendazo.Runtime.Value value) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        target.RequireDirectlyInUse = ((System.Nullable<System.Boolean>)binding.CoerceValue(value, typeof(System.Nullable<System.Boolean>)));
    }
    /// <summary>
    /// The same unboxing rule applies with Int32: a boxed long 3 throws here even though 3 fits, so
    /// the coerced value has to be an int or null.
    /// </summary>
    public static void property_set_maximum_level(Zendazo.Runtime.Binding binding, object self, Zendazo.Runtime.Value value) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        target.MaximumLevel = ((System.Nullable<System.Int32>)binding.CoerceValue(value, typeof(System.Nullable<System.Int32>)));
    }
    /// <summary>
    /// LimitToParent is coerced as a plain string, not a nullable value type, so null simply passes
    /// through the reference cast.
    /// </summary>
    public static void property_set_limit_to_parent(Zendazo.Runtime.Binding binding, object self, Zendazo.Runtime.Value value) {
        var target = ((global::Zalsabex.Client.Models.GenreFocus)self);
        target.LimitToParent = ((string)binding.CoerceValue(value, typeof(string)));
    }
    /// <summary>
    /// Looks up an instance method literally named method_clone with an empty parameter list on
    /// GenreFocus. The model must declare a parameterless method with that exact name, because an
    /// overload with parameters would not match.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clone() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.GenreFocus).GetMethod("method_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
        return methods;
    }
}
public static class TypeAdapter_Zalsabex_Client_Models_AllAlbumFocusStats {
    public static Zendazo.Runtime.Value property_get_years(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.AllAlbumFocusStats)self);
        return binding.MakeDynamic(target.Years);
    }
    /// <summary>
    /// Seq is read through the closed generic type AllFocusStats&lt;AlbumQueryInfo&gt; rather than
    /// AllAlbumFocusStats. This getter therefore accepts any object of that generic type, while the
    /// other getters in this class require an AllAlbumFocusStats.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_seq(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.AllFocusStats<global::Zalsabex.Broker.Api.AlbumQueryInfo>)self);
        return binding.MakeDynamic(target.Seq);
    }
    public static Zendazo.Runtime.Value property_get_peak_year_count(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.AllAlbumFocusStats)self);
        return binding.MakeDynamic(target.PeakYearCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_loudness_range_count(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.AllAlbumFocusStats)self);
        return binding.MakeDynamic(target.PeakLoudnessRangeCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_genre_count(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.AllAlbumFocusStats)self);
        return binding.MakeDynamic(target.PeakGenreCount);
    }
    public static Zendazo.Runtime.Value property_get_loudness_ranges(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.AllAlbumFocusStats)self);
        return binding.MakeDynamic(target.LoudnessRanges);
    }
    public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Client.Models.AllAlbumFocusStats)self);
        return binding.MakeDynamic(target.Genres);
    }
    /// <summary>
    /// Refresh is looked up on AllFocusStats&lt;AlbumQueryInfo&gt; with the NonPublic flag, so it
    /// is found there even when not public. Reflection does not return private methods of a base
    /// class when queried through a derived type, so the type used for the lookup matters.
    /// </summary>
    public static System.Reflection.MethodBase[] method_refresh() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.Models.AllFocusStats<global::Zalsabex.Broker.Api.AlbumQueryInfo>).GetMethod("Refresh", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
        return methods;
    }
}
/// <summary>
/// Both bodies are empty, so subscribing or unsubscribing through this adapter attaches nothing,
/// and the engine receives no change notifications from it.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AllFocusStats_bt_1l_Zalsabex_Broker_Api_AlbumQueryInfo_l {
    public static void subscribe(Zendazo.Runtime.Binding binding, object self) {
    }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object self) {
    }
}
public static class TypeAdapter_Zalsabex_Broker_Api_RemoteBroker {
    /// <summary>
    /// The is_connected, is_hidden and last_seen values come from static functions on
    /// brooexposure_BROKERRemoteBroker. Every other getter in this class reads the RemoteBroker
    /// member directly.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_connected(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERRemoteBroker.property_get_is_connected(target));
    }
    public static Zendazo.Runtime.Value property_get_is_hidden(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERRemoteBroker.property_get_is_hidden(target));
    }
    public static Zendazo.Runtime.Value property_get_last_seen(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERRemoteBroker.property_get_last_seen(target));
    }
    public static Zendazo.Runtime.Value property_get_updates(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.Updates);
    }
    public static Zendazo.Runtime.Value property_get_protocol_version(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.ProtocolVersion);
    }
    public static Zendazo.Runtime.Value property_get_protocol_hash(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.ProtocolHash);
    }
    public static Zendazo.Runtime.Value property_get_os_version(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.OSVersion);
    }
    public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.Name);
    }
    public static Zendazo.Runtime.Value property_get_is_resuming_connection(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.IsResumingConnection);
    }
    public static Zendazo.Runtime.Value property_get_is_internet_discovery(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.IsInternetDiscovery);
    }
    public static Zendazo.Runtime.Value property_get_ip_address(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.IPAddress);
    }
    public static Zendazo.Runtime.Value property_get_invalid_version_reason(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.InvalidVersionReason);
    }
    public static Zendazo.Runtime.Value property_get_display_version(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.DisplayVersion);
    }
    public static Zendazo.Runtime.Value property_get_device_type(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.DeviceType);
    }
    public static Zendazo.Runtime.Value property_get_device_class(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.DeviceClass);
    }
    public static Zendazo.Runtime.Value property_get_connection_status(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.ConnectionStatus);
    }
    public static Zendazo.Runtime.Value property_get_broker_id(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.BrokerId);
    }
    public static Zendazo.Runtime.Value property_get_broker(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.Broker);
    }
    public static Zendazo.Runtime.Value property_get_branch_name(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        return binding.MakeDynamic(target.BranchName);
    }
    /// <summary>
    /// Resolves the parameterless instance method DisableResumeOnNextDisconnect. Type.GetMethod
    /// returns null if it is renamed or given parameters, which leaves a null in the one-element
    /// array.
    /// </summary>
    public static System.Reflection.MethodBase[] method_disable_resume_on_next_disconnect() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Broker.Api.RemoteBroker).GetMethod("DisableResumeOnNextDisconnect", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
        return methods;
    }
    /// <summary>
    /// Builds an Action&lt;RemoteBroker&gt; bound to this binding instance whose body is
    /// Binding.Handler1(object). CreateDelegate accepts the object parameter because RemoteBroker
    /// is a reference type assignable to object, so each Changed raise calls Handler1 with the
    /// broker. If Handler1(object) cannot be found, GetMethod yields null and CreateDelegate
    /// throws, so subscription fails at once.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        target.Changed += (System.Action<global::Zalsabex.Broker.Api.RemoteBroker>)System.Delegate.CreateDelegate(typeof(System.Action<global::Zalsabex.Broker.Api.RemoteBroker>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// This creates a fresh delegate rather than reusing a stored one. Removal still works because
    /// delegates compare equal when their target and method match, so -= removes the handler that
    /// subscribe added for this same binding. Passing a different Binding instance removes nothing
    /// and leaves the earlier handler attached.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.RemoteBroker)self);
        target.Changed -= (System.Action<global::Zalsabex.Broker.Api.RemoteBroker>)System.Delegate.CreateDelegate(typeof(System.Action<global::Zalsabex.Broker.Api.RemoteBroker>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
public static class TypeAdapter_Zalsabex_Broker_Api_Broker {
    /// <summary>
    /// The is_remote and is_local values are computed by static functions on
    /// brooexposure_BROKERBroker. The remaining getters read Broker members directly.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_remote(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERBroker.property_get_is_remote(target));
    }
    public static Zendazo.Runtime.Value property_get_is_local(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(global::Zalsabex.Client.brooexposure_BROKERBroker.property_get_is_local(target));
    }
    public static Zendazo.Runtime.Value property_get_vendor_software_display_version(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.VendorSoftwareDisplayVersion);
    }
    public static Zendazo.Runtime.Value property_get_updates(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Updates);
    }
    public static Zendazo.Runtime.Value property_get_transport(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Transport);
    }
    public static Zendazo.Runtime.Value property_get_tidal(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Tidal);
    }
    public static Zendazo.Runtime.Value property_get_songkick(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Songkick);
    }
    public static Zendazo.Runtime.Value property_get_sharing(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Sharing);
    }
    public static Zendazo.Runtime.Value property_get_settings(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Settings);
    }
    /// <summary>
    /// The engine-facing name differs from the member ZalsabexOSDisplayVersion. Renaming the method
    /// changes what the engine must ask for, and renaming the member changes only this line.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_roonos_display_version(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.ZalsabexOSDisplayVersion);
    }
    /// <summary>
    /// Engine-facing name differs from the member ZalsabexApi; the same renaming rule as above
    /// applies.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_roonapi(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.ZalsabexApi);
    }
    public static Zendazo.Runtime.Value property_get_radio(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Radio);
    }
    public static Zendazo.Runtime.Value property_get_qobuz(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Qobuz);
    }
    public static Zendazo.Runtime.Value property_get_platform(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Platform);
    }
    public static Zendazo.Runtime.Value property_get_zenvenex(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Zenvenex);
    }
    public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Name);
    }
    public static Zendazo.Runtime.Value property_get_mobile(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Mobile);
    }
    public static Zendazo.Runtime.Value property_get_machine_id(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.MachineId);
    }
    public static Zendazo.Runtime.Value property_get_locations(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Locations);
    }
    public static Zendazo.Runtime.Value property_get_load_status(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.LoadStatus);
    }
    public static Zendazo.Runtime.Value property_get_library(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Library);
    }
    public static Zendazo.Runtime.Value property_get_kkbox(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.KKBox);
    }
    /// <summary>
    /// The engine-facing name is_64_bit maps to the member Is64Bit, so the digits stay separated in
    /// the method name while the member keeps them joined.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_64_bit(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Is64Bit);
    }
    public static Zendazo.Runtime.Value property_get_hardware_vendor(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.HardwareVendor);
    }
    public static Zendazo.Runtime.Value property_get_hardware_serial_number(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.HardwareSerialNumber);
    }
    public static Zendazo.Runtime.Value property_get_hardware_model(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.HardwareModel);
    }
    public static Zendazo.Runtime.Value property_get_firmware_display_version(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.FirmwareDisplayVersion);
    }
    public static Zendazo.Runtime.Value property_get_dropbox(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Dropbox);
    }
    public static Zendazo.Runtime.Value property_get_client_data(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.ClientData);
    }
    public static Zendazo.Runtime.Value property_get_broker_id(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.BrokerId);
    }
    /// <summary>
    /// The method name bgwork is the name the engine asks for, while the member read is
    /// BackgroundWork.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_bgwork(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.BackgroundWork);
    }
    public static Zendazo.Runtime.Value property_get_backups(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Backups);
    }
    public static Zendazo.Runtime.Value property_get_app_type(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.AppType);
    }
    public static Zendazo.Runtime.Value property_get_accounts(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        return binding.MakeDynamic(target.Accounts);
    }
    /// <summary>
    /// Unlike Relaunch, GCCollect and Exit below, this call and the two migration calls resolve
    /// static methods on brooexposure_BROKERBroker whose first parameter is the Broker. Invoking
    /// the returned MethodBase takes the broker as its first argument and no instance.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_remote_local_timezone() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.brooexposure_BROKERBroker).GetMethod("method_set_remote_local_timezone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Broker) }, null);
        return methods;
    }
    /// <summary>
    /// The lookup demands exactly the parameters (Broker, Action&lt;string&gt;). A helper overload
    /// with any other callback type would not be found, and the array would hold null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_decline_sqlite_migration() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.brooexposure_BROKERBroker).GetMethod("method_decline_sqlite_migration", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Broker), typeof(System.Action<System.String>) }, null);
        return methods;
    }
    /// <summary>
    /// This uses the same (Broker, Action&lt;string&gt;) signature as the decline lookup. If one
    /// helper's callback type changes, only that lookup starts returning null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_accept_sqlite_migration() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Client.brooexposure_BROKERBroker).GetMethod("method_accept_sqlite_migration", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(global::Zalsabex.Broker.Api.Broker), typeof(System.Action<System.String>) }, null);
        return methods;
    }
    /// <summary>
    /// Relaunch, GCCollect and Exit are resolved as parameterless instance methods on Broker
    /// itself, with public and non-public members both searched.
    /// </summary>
    public static System.Reflection.MethodBase[] method_relaunch() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Broker.Api.Broker).GetMethod("Relaunch", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
        return methods;
    }
    public static System.Reflection.MethodBase[] method_gc_collect() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Broker.Api.Broker).GetMethod("GCCollect", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
        return methods;
    }
    public static System.Reflection.MethodBase[] method_exit() {
        System.Reflection.MethodBase[] methods = new System.Reflection.MethodBase[1];
        methods[0] = typeof(global::Zalsabex.Broker.Api.Broker).GetMethod("Exit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {  }, null);
        return methods;
    }
    /// <summary>
    /// Uses the same pattern as the RemoteBroker subscription. A single Handler1(object) on Binding
    /// serves both broker types because its parameter is object, and the delegate is bound to this
    /// specific binding instance.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        target.Changed += (System.Action<global::Zalsabex.Broker.Api.Broker>)System.Delegate.CreateDelegate(typeof(System.Action<global::Zalsabex.Broker.Api.Broker>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal relies on delegate equality of the binding target and the Handler1 method. Calling
    /// this with the binding that subscribed detaches it, while any other binding leaves the
    /// subscription in place.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object self) {
        var target = ((global::Zalsabex.Broker.Api.Broker)self);
        target.Changed -= (System.Action<global::Zalsabex.Broker.Api.Broker>)System.Delegate.CreateDelegate(typeof(System.Action<global::Zalsabex.Broker.Api.Broker>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
