/// <summary>
/// Lets a Zendazo runtime reach a set of client edit models: reading their properties, assigning a
/// few of them, and finding their instance methods. Each getter takes the runtime Binding and an
/// untyped target, casts the target to the concrete model type, reads one member and hands the
/// result to Binding.MakeDynamic, so every property type takes the same path back to the runtime.
/// Each setter first passes the incoming runtime Value through Binding.CoerceValue with the
/// member's declared type, then casts and assigns. Each method_ entry looks up one instance method
/// by its name string and exact parameter list through reflection and returns it in a new
/// one-element MethodBase array. The adapter classes hold no fields and share no state, so no call
/// depends on an earlier one and they can be called in any order.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DiscEditUnit {
    /// <summary>
    /// The getter pattern used by every property_get_ member below: arg1 is the model instance as
    /// an object, and the cast throws InvalidCastException if the runtime passes anything other
    /// than a DiscEditUnit. The value read is not converted here; the Binding decides how to wrap
    /// it, whether it is a flag, a string, a number or a nested model such as the identify session.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_identify_session(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_identify_session); }
    public static Zendazo.Runtime.Value property_get_display_year(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_display_year); }
    public static Zendazo.Runtime.Value property_get_display_title(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_display_title); }
    public static Zendazo.Runtime.Value property_get_has_image(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_has_image); }
    public static Zendazo.Runtime.Value property_get_imageobj(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_imageobj); }
    public static Zendazo.Runtime.Value property_get_has_linked_image(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_has_linked_image); }
    public static Zendazo.Runtime.Value property_get_linked_imageobj(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_linked_imageobj); }
    public static Zendazo.Runtime.Value property_get_linked_year(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_linked_year); }
    public static Zendazo.Runtime.Value property_get_linked_artist(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_linked_artist); }
    public static Zendazo.Runtime.Value property_get_linked_title(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_linked_title); }
    public static Zendazo.Runtime.Value property_get_link_is_mine(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_link_is_mine); }
    public static Zendazo.Runtime.Value property_get_link_changed(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_link_changed); }
    public static Zendazo.Runtime.Value property_get_is_identified(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_is_identified); }
    public static Zendazo.Runtime.Value property_get_member_album_id(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_member_album_id); }
    public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_is_valid); }
    public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_changed); }
    public static Zendazo.Runtime.Value property_get_artwork(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_artwork); }
    public static Zendazo.Runtime.Value property_get_release_date(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_release_date); }
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_title); }
    public static Zendazo.Runtime.Value property_get_album_title(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_album_title); }
    public static Zendazo.Runtime.Value property_get_disc_count(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_disc_count); }
    public static Zendazo.Runtime.Value property_get_length_seconds(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_length_seconds); }
    public static Zendazo.Runtime.Value property_get_track_count(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_track_count); }
    public static Zendazo.Runtime.Value property_get_media_number(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscEditUnit)arg1).property_media_number); }
    /// <summary>
    /// Builds a new array on every call, so two calls never return the same array instance and a
    /// caller can keep or change the one it gets. The single slot holds whatever the reflection
    /// lookup found.
    /// </summary>
    public static System.Reflection.MethodBase[] method_cancel() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // Public and NonPublic together let the lookup find the member whatever its access level,
        // and Instance leaves out static methods. The null binder selects the default binder and
        // the null modifiers array means no parameter modifiers. The empty Type array matches only
        // the parameterless overload. GetMethod matches names case-sensitively and returns null
        // when nothing fits, so renaming method_cancel on the model without changing this string
        // leaves r[0] null; the compiler does not catch it.
        r[0] = typeof(Zalsabex.Client.Models.DiscEditUnit).GetMethod("method_cancel", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    /// <summary>
    /// Same lookup shape as method_cancel; only the name string differs. It must match the model's
    /// member exactly, casing included, and still resolves only a parameterless instance overload.
    /// </summary>
    public static System.Reflection.MethodBase[] method_begin() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.DiscEditUnit).GetMethod("method_begin", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    /// <summary>
    /// Resolves the general revert, kept apart from the field-specific reverts below. Each of these
    /// is looked up by its own name, so a model with only the general method still leaves the
    /// specific slots null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_revert() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.DiscEditUnit).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    /// <summary>
    /// The year, artwork and title reverts each resolve a separate parameterless instance method.
    /// Adding a parameter to any of them on the model means the empty Type array no longer matches
    /// and the lookup returns null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_revert_year() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.DiscEditUnit).GetMethod("method_revert_year", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    public static System.Reflection.MethodBase[] method_revert_artwork() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.DiscEditUnit).GetMethod("method_revert_artwork", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    public static System.Reflection.MethodBase[] method_revert_title() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.DiscEditUnit).GetMethod("method_revert_title", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    /// <summary>
    /// Parameterless like the reverts. It is looked up independently of method_identify_as, so the
    /// two can be present or missing on the model separately.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_identification() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.DiscEditUnit).GetMethod("method_clear_identification", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    public static System.Reflection.MethodBase[] method_identify_as() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // The only DiscEditUnit lookup with a parameter: the Type array holds typeof(AlbumLite),
        // so GetMethod picks the instance overload whose single parameter is AlbumLite. For
        // example, if the model also had a parameterless method_identify_as, that one would not be
        // chosen here; and an overload taking a different type alone would give null.
        r[0] = typeof(Zalsabex.Client.Models.DiscEditUnit).GetMethod("method_identify_as", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumLite) }, null);
        return r;
    }
}
/// <summary>
/// Gives the runtime read access to fourteen identify-session members and write access to only two,
/// q_album and q_artist. Anything else the runtime tries to assign has no setter in this adapter.
/// The five method lookups follow the same reflection pattern as the DiscEditUnit adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DiscIdentifySession {
    /// <summary>
    /// Same getter shape as the DiscEditUnit adapter. A target that is not a DiscIdentifySession
    /// fails the cast before the member is read.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_use_tags(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_use_tags); }
    public static Zendazo.Runtime.Value property_get_q_album(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_q_album); }
    public static Zendazo.Runtime.Value property_get_q_artist(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_q_artist); }
    public static Zendazo.Runtime.Value property_get_no_results(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_no_results); }
    public static Zendazo.Runtime.Value property_get_no_suggestions(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_no_suggestions); }
    public static Zendazo.Runtime.Value property_get_search_failed(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_search_failed); }
    public static Zendazo.Runtime.Value property_get_showing_results(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_showing_results); }
    public static Zendazo.Runtime.Value property_get_searching(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_searching); }
    public static Zendazo.Runtime.Value property_get_suggest_failed(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_suggest_failed); }
    public static Zendazo.Runtime.Value property_get_suggested(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_suggested); }
    public static Zendazo.Runtime.Value property_get_suggesting(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_suggesting); }
    public static Zendazo.Runtime.Value property_get_results(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_results); }
    public static Zendazo.Runtime.Value property_get_suggestions(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_suggestions); }
    /// <summary>
    /// Reads the session's disc member. The Binding wraps the returned object like any other value,
    /// so the runtime can walk from a session back to its disc through this getter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_disc(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_disc); }
    /// <summary>
    /// Setter pattern: CoerceValue is asked for typeof(string), and its object result is then cast
    /// to string before assignment. Because the value reaches the model through normal member
    /// assignment, any logic the model runs on assignment runs here too. How CoerceValue treats a
    /// value that is not a string is decided by the Binding, not by this adapter.
    /// </summary>
    public static void property_set_q_album(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_q_album = ((string)arg0.CoerceValue(arg2, typeof(string))); }
    /// <summary>
    /// Identical in shape to the q_album setter; the two query fields can be assigned independently
    /// and in either order.
    /// </summary>
    public static void property_set_q_artist(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Client.Models.DiscIdentifySession)arg1).property_q_artist = ((string)arg0.CoerceValue(arg2, typeof(string))); }
    public static System.Reflection.MethodBase[] method_choose() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // Resolves the instance overload that takes one DiscCandidate. The runtime can therefore
        // pass an object it reached through the DiscCandidate adapter below straight back into
        // this method.
        r[0] = typeof(Zalsabex.Client.Models.DiscIdentifySession).GetMethod("method_choose", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Client.Models.DiscCandidate) }, null);
        return r;
    }
    public static System.Reflection.MethodBase[] method_suggest() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // Parameterless lookup; the name string is the only thing tying this entry to the model's
        // method.
        r[0] = typeof(Zalsabex.Client.Models.DiscIdentifySession).GetMethod("method_suggest", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    public static System.Reflection.MethodBase[] method_search() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // Resolved separately from method_suggest even though both take no arguments. Each entry
        // is independent, so one can resolve to null while the other succeeds.
        r[0] = typeof(Zalsabex.Client.Models.DiscIdentifySession).GetMethod("method_search", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    public static System.Reflection.MethodBase[] method_back_to_suggestions() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.DiscIdentifySession).GetMethod("method_back_to_suggestions", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    /// <summary>
    /// Parameterless; the Instance flag means a static method_toggle_tags on the model would not be
    /// found.
    /// </summary>
    public static System.Reflection.MethodBase[] method_toggle_tags() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.DiscIdentifySession).GetMethod("method_toggle_tags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
}
/// <summary>
/// Read-only view of a candidate: seven getters, no setters and no method lookups. The runtime can
/// inspect a candidate but cannot change it through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_DiscCandidate {
    /// <summary>
    /// Same cast-then-MakeDynamic shape. An object of any other type passed as arg1 throws at the
    /// cast instead of reaching the member.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_linked_elsewhere(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscCandidate)arg1).property_is_linked_elsewhere); }
    public static Zendazo.Runtime.Value property_get_has_image(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscCandidate)arg1).property_has_image); }
    public static Zendazo.Runtime.Value property_get_imageobj(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscCandidate)arg1).property_imageobj); }
    public static Zendazo.Runtime.Value property_get_year(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscCandidate)arg1).property_year); }
    public static Zendazo.Runtime.Value property_get_artist(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscCandidate)arg1).property_artist); }
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscCandidate)arg1).property_title); }
    public static Zendazo.Runtime.Value property_get_is_set(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.DiscCandidate)arg1).property_is_set); }
}
/// <summary>
/// Adapts only the closed generic EditRefUnit&lt;Image&gt;. An EditRefUnit with a different type
/// argument is a different runtime type, so passing one here fails the cast in every member.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditRefUnit_bt_1l_Zalsabex_Broker_Api_Image_l {
    /// <summary>
    /// Getter shape repeated for the reference edit unit; each has_ and value_ member is read
    /// directly with no check between them, so reading a value_ member does not consult the
    /// matching has_ flag.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_changed); }
    public static Zendazo.Runtime.Value property_get_preference(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_preference); }
    public static Zendazo.Runtime.Value property_get_has_final(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_has_final); }
    public static Zendazo.Runtime.Value property_get_has_edit(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_has_edit); }
    public static Zendazo.Runtime.Value property_get_has_meta(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_has_meta); }
    public static Zendazo.Runtime.Value property_get_has_base(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_has_base); }
    public static Zendazo.Runtime.Value property_get_has_file(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_has_file); }
    public static Zendazo.Runtime.Value property_get_value_final(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_value_final); }
    public static Zendazo.Runtime.Value property_get_value_edit(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_value_edit); }
    public static Zendazo.Runtime.Value property_get_value_meta(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_value_meta); }
    public static Zendazo.Runtime.Value property_get_value_file(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_value_file); }
    public static Zendazo.Runtime.Value property_get_value_base(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_value_base); }
    /// <summary>
    /// Coerces the incoming Value to EditUnitChoice and casts the result before assigning. Only
    /// preference and value_edit are writable through this adapter; the other value_ members and
    /// the has_ flags can only be read.
    /// </summary>
    public static void property_set_preference(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_preference = ((Zalsabex.Client.Models.EditUnitChoice)arg0.CoerceValue(arg2, typeof(Zalsabex.Client.Models.EditUnitChoice))); }
    /// <summary>
    /// Coerces to Broker.Api.Image, the same type the unit is closed over, so the edited value and
    /// the unit's type argument match. The value_ members other than value_edit have no setter
    /// here.
    /// </summary>
    public static void property_set_value_edit(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>)arg1).property_value_edit = ((Zalsabex.Broker.Api.Image)arg0.CoerceValue(arg2, typeof(Zalsabex.Broker.Api.Image))); }
    public static System.Reflection.MethodBase[] method_revert() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // typeof names the constructed type EditRefUnit<Image>, so the MethodBase found belongs to
        // that closed type rather than to the open generic definition. Invoking it requires an
        // EditRefUnit<Image> target.
        r[0] = typeof(Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.Image>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
}
/// <summary>
/// Eight getters and three method lookups, with no setters, so the runtime reads a work edit's
/// members but changes it only by calling its methods.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_WorkEdit {
    public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.WorkEdit)arg1).property_composers); }
    public static Zendazo.Runtime.Value property_get_composition_end_date(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.WorkEdit)arg1).property_composition_end_date); }
    public static Zendazo.Runtime.Value property_get_composition_start_date(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.WorkEdit)arg1).property_composition_start_date); }
    public static Zendazo.Runtime.Value property_get_form(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.WorkEdit)arg1).property_form); }
    public static Zendazo.Runtime.Value property_get_period(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.WorkEdit)arg1).property_period); }
    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.WorkEdit)arg1).property_type); }
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.WorkEdit)arg1).property_title); }
    public static Zendazo.Runtime.Value property_get_work(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.WorkEdit)arg1).property_work); }
    /// <summary>
    /// Parameterless lookup, following the same flag set as the other adapters.
    /// </summary>
    public static System.Reflection.MethodBase[] method_discard() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.WorkEdit).GetMethod("method_discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
    public static System.Reflection.MethodBase[] method_save() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // The single parameter is System.Action<string>, so the lookup matches only an overload
        // taking that exact delegate type. A method_save with no parameters or a different
        // delegate type is not returned.
        r[0] = typeof(Zalsabex.Client.Models.WorkEdit).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<string>) }, null);
        return r;
    }
    public static System.Reflection.MethodBase[] method_load() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // The Type array is ordered WorkBase then Action<string>, and parameter order is part of
        // the match. An overload declared as (Action<string>, WorkBase) would not be found, and
        // r[0] would be null.
        r[0] = typeof(Zalsabex.Client.Models.WorkEdit).GetMethod("method_load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.WorkBase), typeof(System.Action<string>) }, null);
        return r;
    }
}
/// <summary>
/// Only method lookups, no property accessors. A PerformersEditUnit's properties are not exposed
/// through this class.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformersEditUnit {
    public static System.Reflection.MethodBase[] method_create_fake() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // Matches the instance overload taking exactly one string parameter.
        r[0] = typeof(Zalsabex.Client.Models.PerformersEditUnit).GetMethod("method_create_fake", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
        return r;
    }
    public static System.Reflection.MethodBase[] method_add_value_edit() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // Takes one PerformerLite, the same type as the list unit adapter below is closed over.
        r[0] = typeof(Zalsabex.Client.Models.PerformersEditUnit).GetMethod("method_add_value_edit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return r;
    }
}
/// <summary>
/// Adapts the closed type EditListUnit&lt;PerformerLite&gt;. Unlike the EditRefUnit&lt;Image&gt;
/// adapter, value_edit here is read-only and only preference is writable. The list unit also
/// exposes value_adds and value_removes, which the reference unit adapter does not.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditListUnit_bt_1l_Zalsabex_Broker_Api_PerformerLite_l {
    public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_changed); }
    public static Zendazo.Runtime.Value property_get_preference(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_preference); }
    public static Zendazo.Runtime.Value property_get_has_edit(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_has_edit); }
    public static Zendazo.Runtime.Value property_get_has_base(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_has_base); }
    public static Zendazo.Runtime.Value property_get_has_meta(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_has_meta); }
    public static Zendazo.Runtime.Value property_get_has_file(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_has_file); }
    /// <summary>
    /// value_removes and value_adds are read as whole members and wrapped unchanged. This adapter
    /// offers no way to set them.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_value_removes(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_value_removes); }
    public static Zendazo.Runtime.Value property_get_value_adds(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_value_adds); }
    public static Zendazo.Runtime.Value property_get_value_edit(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_value_edit); }
    public static Zendazo.Runtime.Value property_get_value_base(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_value_base); }
    public static Zendazo.Runtime.Value property_get_value_meta(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_value_meta); }
    public static Zendazo.Runtime.Value property_get_value_file(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_value_file); }
    /// <summary>
    /// Same coercion path as the EditRefUnit preference setter: the Value is coerced to
    /// EditUnitChoice, cast, and assigned. It is the only member the runtime can assign through
    /// this adapter.
    /// </summary>
    public static void property_set_preference(Zendazo.Runtime.Binding arg0, object arg1, Zendazo.Runtime.Value arg2) { ((Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>)arg1).property_preference = ((Zalsabex.Client.Models.EditUnitChoice)arg0.CoerceValue(arg2, typeof(Zalsabex.Client.Models.EditUnitChoice))); }
    public static System.Reflection.MethodBase[] method_revert() {
        System.Reflection.MethodBase[] r;
        r = new System.Reflection.MethodBase[1];
        // Looked up on the closed type EditListUnit<PerformerLite>, so the resulting MethodBase is
        // distinct from the method_revert found for EditRefUnit<Image>, even though both share the
        // name and the empty parameter list.
        r[0] = typeof(Zalsabex.Client.Models.EditListUnit<Zalsabex.Broker.Api.PerformerLite>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return r;
    }
}
