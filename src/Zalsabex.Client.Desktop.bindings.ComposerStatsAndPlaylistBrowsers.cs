/// <summary>
/// Exposes four client model types to the Zendazo runtime through static adapter classes that hold
/// no fields and no shared state. Property getters take a Binding and an untyped instance, cast the
/// instance to the concrete model type, read one member, box it to object and wrap it with
/// Binding.MakeDynamic to produce a runtime Value. Method resolvers take no arguments and use
/// reflection to return a one-element MethodBase array describing the model method the runtime
/// should call. The performer browser adapter also has subscribe and unsubscribe, which attach and
/// detach the binding's Handler1 on the browser's Changed event; detaching needs the same binding
/// that was used to attach.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ComposerFocusStats {
    /// <summary>
    /// Casts to FocusStats&lt;PerformerQueryInfo&gt; rather than ComposerFocusStats, so the
    /// instance must be that type or derive from it, or an InvalidCastException is thrown. A null
    /// instance throws NullReferenceException. The value is read on every call and nothing is
    /// cached, so the runtime always sees the current Seq.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_seq(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)arg1).Seq);
    }
    /// <summary>
    /// Same shape as the other ComposerFocusStats getters: cast, read, box to object, wrap. A
    /// value-type property is boxed before MakeDynamic sees it, and a reference-type property is
    /// passed as the object it refers to.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_periods(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).Periods);
    }
    /// <summary>
    /// This and the four getters below each read one Peak*Count member of ComposerFocusStats. Each
    /// one does its own cast, so the runtime may call them in any order.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_peak_period_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).PeakPeriodCount);
    }
    /// <summary>
    /// Reads PeakGenreCount, following the same cast-read-wrap path as PeakPeriodCount.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_peak_genre_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).PeakGenreCount);
    }
    /// <summary>
    /// Reads PeakDeathPlaceCount. The cast fails for any object that is not a ComposerFocusStats.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_peak_death_place_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).PeakDeathPlaceCount);
    }
    /// <summary>
    /// Reads PeakCountryCount from the same instance type.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_peak_country_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).PeakCountryCount);
    }
    /// <summary>
    /// Reads PeakBirthPlaceCount, which completes the group of peak counters.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_peak_birth_place_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).PeakBirthPlaceCount);
    }
    /// <summary>
    /// Reads Locations. Whatever object the property holds at call time is handed to MakeDynamic
    /// unchanged apart from the object cast.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_locations(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).Locations);
    }
    /// <summary>
    /// Like Seq, LoadingFirst and the Loading and IsLoaded getters below go through the
    /// FocusStats&lt;PerformerQueryInfo&gt; cast. The three loading flags are read by separate
    /// calls, so the runtime may observe them at different moments.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_loading_first(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)arg1).LoadingFirst);
    }
    /// <summary>
    /// Reads Loading through the generic FocusStats cast.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_loading(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)arg1).Loading);
    }
    /// <summary>
    /// Reads IsLoaded through the generic FocusStats cast.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_loaded(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)arg1).IsLoaded);
    }
    /// <summary>
    /// Reads the Genres property. It differs from the GetGenres method resolved below, which takes
    /// a string argument.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).Genres);
    }
    /// <summary>
    /// Reads DeathPlaces. GetDeathPlaces, resolved further down, is the variant that takes a string
    /// and a callback.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_death_places(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).DeathPlaces);
    }
    /// <summary>
    /// Reads Countries. Compare GetCountries below, which delivers its results through a callback.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_countries(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).Countries);
    }
    /// <summary>
    /// Reads BirthPlaces, the last ComposerFocusStats property exposed here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_birth_places(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerFocusStats)arg1).BirthPlaces);
    }
    /// <summary>
    /// Resolves the instance method HasSubgenres(string). Because the flags include NonPublic, a
    /// private or internal method also matches. The parameter list must match exactly. If nothing
    /// matches, GetMethod returns null and the array holds a null element instead of throwing. A
    /// new array is built and reflection runs on each call.
    /// </summary>
    public static System.Reflection.MethodBase[] method_has_subgenres() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("HasSubgenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves exactly the same HasSubgenres(string) method as method_has_subgenres, but returns a
    /// separate array instance, so changing one result does not affect the other.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_has_subgenres() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("HasSubgenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves GetSubgenres with two string parameters. An overload with one string would not be
    /// picked because the Type[] must match in count and order.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_subgenres() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetSubgenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(string) }, null);
        return @as;
    }
    /// <summary>
    /// Same lookup as method_get_subgenres, returned in its own array.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_subgenres() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetSubgenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(string) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves GetGenres(string). The public, non-public and instance flags let the lookup reach
    /// members of any accessibility.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_genres() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetGenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
        return @as;
    }
    /// <summary>
    /// Duplicate of the GetGenres lookup under the constmethod name.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_genres() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetGenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves GetGenreCount(string). The lookup is on ComposerFocusStats, so the returned
    /// MethodBase must be invoked on an instance of that type.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_genre_count() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetGenreCount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
        return @as;
    }
    /// <summary>
    /// Same GetGenreCount(string) lookup, returned in a fresh array.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_genre_count() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetGenreCount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string) }, null);
        return @as;
    }
    /// <summary>
    /// Looks up Unload on FocusStats&lt;PerformerQueryInfo&gt; instead of ComposerFocusStats. The
    /// empty Type[] restricts the match to a parameterless overload. There is no constmethod
    /// counterpart for Unload or Load.
    /// </summary>
    public static System.Reflection.MethodBase[] method_unload() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>).GetMethod("Unload", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Resolves the parameterless Load on the same generic FocusStats type as Unload.
    /// </summary>
    public static System.Reflection.MethodBase[] method_load() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>).GetMethod("Load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Resolves GetDeathPlaces(string, Action&lt;string,
    /// IList&lt;HistogramItem&lt;string&gt;&gt;&gt;). The delegate type is part of the match, so an
    /// overload taking a different callback type is not returned. The callback receives a string
    /// and a list of histogram items.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_death_places() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetDeathPlaces", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves GetCountries with the same string-plus-callback signature as GetDeathPlaces.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_countries() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetCountries", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>) }, null);
        return @as;
    }
    /// <summary>
    /// The runtime name composer_tags maps to the model method GetTags. Its callback list holds
    /// HistogramItem&lt;TagLite&gt; instead of HistogramItem&lt;string&gt;, so the Type[] here
    /// differs from the neighbouring place and country lookups.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_composer_tags() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetTags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves GetBirthPlaces with the string and HistogramItem&lt;string&gt; callback signature.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_birth_places() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.ComposerFocusStats).GetMethod("GetBirthPlaces", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>) }, null);
        return @as;
    }
}
/// <summary>
/// Adapter for Browser&lt;PerformerLite, PerformerFocus, Browser&lt;PerformerLite,
/// PerformerFocus&gt;.Element&gt;. Every member casts to or reflects on that exact closed generic
/// type, so a browser with other type arguments fails the cast or lookup.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_PerformerLite_c_Zalsabex_Client_Models_PerformerFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_PerformerLite_c_Zalsabex_Client_Models_PerformerFocus_l_l {
    /// <summary>
    /// Reads the member property_focus directly from the browser. The runtime name focus maps to a
    /// member whose own name already carries the property_ prefix.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_focus(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>)arg1).property_focus);
    }
    /// <summary>
    /// Reads property_items with the same cast-read-wrap path as focus.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>)arg1).property_items);
    }
    /// <summary>
    /// Resolves a Browser member literally named constmethod_get_all_items, found by string on the
    /// browser type itself, with no parameters. Both this method and constmethod_get_all_items
    /// below return that same method.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_all_items() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Same lookup as method_get_all_items, returned in a separate array.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_all_items() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Resolves method_get_selected_items on the browser, taking an
    /// Action&lt;IList&lt;PerformerLite&gt;&gt;, so selected items come back through the callback.
    /// Unlike the other browser lookups, this one has no constmethod twin.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_selected_items() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>).GetMethod("method_get_selected_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves the parameterless browser member constmethod_get_selected_elements. The method_ and
    /// constmethod_ adapter entries resolve the same member.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_selected_elements() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Duplicate of the selected-elements lookup in its own array.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_selected_elements() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Builds a DataSourceChangedDelegate bound to arg0 as target and to Binding's Handler1(object)
    /// method, then adds it to the browser's Changed event. The cast through object is needed
    /// because CreateDelegate returns a plain Delegate. If Handler1 is not found, CreateDelegate
    /// throws ArgumentNullException. If its signature does not fit the delegate type, it throws
    /// ArgumentException. Each call adds another handler, so subscribing twice with the same
    /// binding makes Handler1 run twice per change.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>)arg1).Changed += (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Creates a fresh delegate with the same target and method as subscribe and removes it from
    /// Changed. Delegates compare equal by target and method, so this new instance matches the one
    /// subscribe added, provided arg0 is the same binding. Removing once cancels one subscribe
    /// call.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>)arg1).Changed -= (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
/// <summary>
/// Adapter for PlaylistImprover. It has no subscribe or unsubscribe members, and one of its method
/// lookups targets a different type than the rest.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PlaylistImprover {
    /// <summary>
    /// Reads Type. Like every getter here, it throws on a null instance or on an object that is not
    /// a PlaylistImprover.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistImprover)arg1).Type);
    }
    /// <summary>
    /// Reads TotalCount. It is read independently of SelectedCount, so the two values come from
    /// separate calls.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_total_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistImprover)arg1).TotalCount);
    }
    /// <summary>
    /// Reads SelectedCount through its own cast.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_selected_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistImprover)arg1).SelectedCount);
    }
    /// <summary>
    /// Reads Selected and passes whatever object the property returns to MakeDynamic.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_selected(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistImprover)arg1).Selected);
    }
    /// <summary>
    /// Reads IsLoading on the improver.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_loading(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistImprover)arg1).IsLoading);
    }
    /// <summary>
    /// Reads Helper on the improver.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_helper(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistImprover)arg1).Helper);
    }
    /// <summary>
    /// Reads HasChanges on the improver.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_has_changes(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistImprover)arg1).HasChanges);
    }
    /// <summary>
    /// Reads CurImprover on the improver.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_cur_improver(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistImprover)arg1).CurImprover);
    }
    /// <summary>
    /// Unlike the other lookups, this one searches brooexposure_PlaylistImprover with the Static
    /// flag. The improver is therefore an explicit first parameter of type PlaylistImprover,
    /// followed by an object, and callers must pass the instance as an argument, not as the
    /// invocation target.
    /// </summary>
    public static System.Reflection.MethodBase[] method_can_be_improved() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.brooexposure_PlaylistImprover).GetMethod("method_can_be_improved", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.PlaylistImprover), typeof(object) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves SelectAll(bool). The bool is part of the match, so a parameterless SelectAll would
    /// not be found.
    /// </summary>
    public static System.Reflection.MethodBase[] method_select_all() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistImprover).GetMethod("SelectAll", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(bool) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves Select(PlaylistItem). This method and the three lookups after Refresh each take a
    /// single PlaylistItem.
    /// </summary>
    public static System.Reflection.MethodBase[] method_select() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistImprover).GetMethod("Select", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PlaylistItem) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves Refresh(string, Action&lt;ImproverRefreshStatus&gt;). The callback type is named
    /// without a namespace, so it resolves from the global namespace of this file.
    /// </summary>
    public static System.Reflection.MethodBase[] method_refresh() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistImprover).GetMethod("Refresh", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(System.Action<ImproverRefreshStatus>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves IsSelected(PlaylistItem) as an instance method.
    /// </summary>
    public static System.Reflection.MethodBase[] method_is_selected() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistImprover).GetMethod("IsSelected", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PlaylistItem) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves GetSelectedItem(PlaylistItem) as an instance method.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_selected_item() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistImprover).GetMethod("GetSelectedItem", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PlaylistItem) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves GetImprovedPlaylistItem(PlaylistItem) as an instance method.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_improved_playlist_item() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistImprover).GetMethod("GetImprovedPlaylistItem", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PlaylistItem) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves the parameterless Discard on PlaylistImprover. PlaylistBrowser has its own Discard,
    /// which is looked up separately below.
    /// </summary>
    public static System.Reflection.MethodBase[] method_discard() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistImprover).GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Resolves Commit(Action&lt;string&gt;). Its only parameter is a callback receiving a string.
    /// </summary>
    public static System.Reflection.MethodBase[] method_commit() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistImprover).GetMethod("Commit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<string>) }, null);
        return @as;
    }
}
/// <summary>
/// Adapter for PlaylistBrowser. It covers eight property getters and a set of instance method
/// lookups, most of which take folder or playlist arguments and a callback.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PlaylistBrowser {
    /// <summary>
    /// Reads RootDirectory. Like the other getters, it casts to PlaylistBrowser and throws on a
    /// null or wrongly typed instance.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_root_directory(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistBrowser)arg1).RootDirectory);
    }
    /// <summary>
    /// Reads Playlists at call time.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_playlists(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistBrowser)arg1).Playlists);
    }
    /// <summary>
    /// Reads IsParentRoot. It is a separate property from AtRoot, which is read below.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_parent_root(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistBrowser)arg1).IsParentRoot);
    }
    /// <summary>
    /// Reads IsLoading on the browser.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_loading(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistBrowser)arg1).IsLoading);
    }
    /// <summary>
    /// Reads ErrorLoading on the browser.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_error_loading(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistBrowser)arg1).ErrorLoading);
    }
    /// <summary>
    /// Reads CurrentDirectory on the browser.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_current_directory(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistBrowser)arg1).CurrentDirectory);
    }
    /// <summary>
    /// Reads Children on the browser.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_children(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistBrowser)arg1).Children);
    }
    /// <summary>
    /// Reads AtRoot on the browser.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_at_root(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PlaylistBrowser)arg1).AtRoot);
    }
    /// <summary>
    /// Resolves RenameFolder(string, PlaylistFolder, Action&lt;string&gt;). The string comes first
    /// and the folder second, and the Type[] must follow that order.
    /// </summary>
    public static System.Reflection.MethodBase[] method_rename_folder() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("RenameFolder", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(Zalsabex.Broker.Api.PlaylistFolder), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves the parameterless Refresh on PlaylistBrowser. It differs from
    /// PlaylistImprover.Refresh, which takes a string and a status callback.
    /// </summary>
    public static System.Reflection.MethodBase[] method_refresh() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("Refresh", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Resolves NewFolder(string, PlaylistFolder, Action&lt;string, PlaylistFolder&gt;). Its
    /// callback also carries a PlaylistFolder, unlike RenameFolder's string-only callback.
    /// </summary>
    public static System.Reflection.MethodBase[] method_new_folder() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("NewFolder", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(Zalsabex.Broker.Api.PlaylistFolder), typeof(System.Action<string, Zalsabex.Broker.Api.PlaylistFolder>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves MovePlaylistIfTranslatableOrCopy(Playlist, PlaylistFolder, callback). The callback
    /// receives a string, a Playlist and an int?, so the Nullable&lt;int&gt; in the Type[] must
    /// match exactly for the lookup to succeed.
    /// </summary>
    public static System.Reflection.MethodBase[] method_move_playlist_if_translatable_or_copy() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("MovePlaylistIfTranslatableOrCopy", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.PlaylistFolder), typeof(System.Action<string, Zalsabex.Broker.Api.Playlist, System.Nullable<int>>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves MovePlaylist(Playlist, PlaylistFolder, Action&lt;string&gt;). It shares the first
    /// two parameter types with the method above but has a simpler callback.
    /// </summary>
    public static System.Reflection.MethodBase[] method_move_playlist() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("MovePlaylist", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.PlaylistFolder), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves MoveFolder, whose first two parameters are both PlaylistFolder, followed by an
    /// Action&lt;string&gt;.
    /// </summary>
    public static System.Reflection.MethodBase[] method_move_folder() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("MoveFolder", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PlaylistFolder), typeof(Zalsabex.Broker.Api.PlaylistFolder), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves the parameterless Discard on PlaylistBrowser.
    /// </summary>
    public static System.Reflection.MethodBase[] method_discard() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Resolves DeleteFolder(PlaylistFolder, Action&lt;string&gt;).
    /// </summary>
    public static System.Reflection.MethodBase[] method_delete_folder() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("DeleteFolder", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PlaylistFolder), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves the parameterless CdUp.
    /// </summary>
    public static System.Reflection.MethodBase[] method_cd_up() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("CdUp", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Resolves the parameterless CdRoot.
    /// </summary>
    public static System.Reflection.MethodBase[] method_cd_root() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("CdRoot", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
        return @as;
    }
    /// <summary>
    /// Resolves CdByFolderId(System.Sooid, Action&lt;string&gt;). The identifier type must be
    /// exactly System.Sooid for the lookup to match.
    /// </summary>
    public static System.Reflection.MethodBase[] method_cd_by_folder_id() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("CdByFolderId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Sooid), typeof(System.Action<string>) }, null);
        return @as;
    }
    /// <summary>
    /// Resolves Cd(PlaylistFolder). Unlike CdByFolderId, it takes no callback, so it is matched on
    /// the folder parameter alone.
    /// </summary>
    public static System.Reflection.MethodBase[] method_cd() {
        System.Reflection.MethodBase[] @as = new System.Reflection.MethodBase[1];
        @as[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PlaylistBrowser).GetMethod("Cd", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PlaylistFolder) }, null);
        return @as;
    }
}
