/// <summary>
/// Exposes members of several client model types to Zendazo.Runtime bindings through static adapter
/// classes, one per model type. Each property getter takes a Binding and the target as a plain
/// object, casts the object to the model type that declares the member, and passes the member's
/// value to Binding.MakeDynamic, which returns the Zendazo.Runtime.Value. Each method entry finds
/// the model's instance method by reflection with an exact parameter-type list and returns it as a
/// one-element MethodBase array, and the caller does the invoking. The Browser adapter also adds
/// the Binding's Handler1 method to the browser's Changed event and removes it again, so
/// unsubscribe with the same Binding and target undoes what subscribe attached.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformerFocusStats {
    /// <summary>
    /// Seq is read through a cast to FocusStats&lt;PerformerQueryInfo&gt;, not PerformerFocusStats,
    /// so one target object must be castable to both types used in this class. An object of any
    /// other type throws InvalidCastException, and a null arg1 fails with NullReferenceException at
    /// the member access, before MakeDynamic is reached.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_seq(Zendazo.Runtime.Binding arg0, object arg1) {
        // The (object) cast boxes Seq if it is a value type, so MakeDynamic always receives an
        // object reference whatever the member's declared type.
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)arg1).Seq);
    }
    /// <summary>
    /// PerformerTypes and the other performer-specific members below are read through a
    /// PerformerFocusStats cast. The object read from the model goes straight to MakeDynamic, and
    /// this adapter makes no copy of it.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_performer_types(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).PerformerTypes);
    }
    /// <summary>
    /// The Peak getters each read one member and differ only in which member they read. A new
    /// statistic needs its own getter of the same shape, cast to the type that declares the member.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_peak_performer_type_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).PeakPerformerTypeCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_genre_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).PeakGenreCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_death_place_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).PeakDeathPlaceCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_country_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).PeakCountryCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_birth_place_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).PeakBirthPlaceCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_album_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).PeakAlbumCount);
    }
    public static Zendazo.Runtime.Value property_get_locations(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).Locations);
    }
    /// <summary>
    /// LoadingFirst, Loading and IsLoaded come through the FocusStats&lt;PerformerQueryInfo&gt;
    /// cast, like Seq. That is the same type whose Load and Unload methods are resolved further
    /// down.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_loading_first(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)arg1).LoadingFirst);
    }
    public static Zendazo.Runtime.Value property_get_loading(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)arg1).Loading);
    }
    public static Zendazo.Runtime.Value property_get_is_loaded(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>)arg1).IsLoaded);
    }
    public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).Genres);
    }
    public static Zendazo.Runtime.Value property_get_death_places(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).DeathPlaces);
    }
    public static Zendazo.Runtime.Value property_get_countries(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).Countries);
    }
    public static Zendazo.Runtime.Value property_get_birth_places(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).BirthPlaces);
    }
    public static Zendazo.Runtime.Value property_get_album_counts(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.PerformerFocusStats)arg1).AlbumCounts);
    }
    /// <summary>
    /// Finds HasSubgenres(string) and returns it alone in a new array. The flags match public or
    /// non-public instance methods only, so a static HasSubgenres would not be found. If no method
    /// has exactly one string parameter, GetMethod returns null and the array holds one null entry
    /// rather than being empty.
    /// </summary>
    public static System.Reflection.MethodBase[] method_has_subgenres() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        // The Type[] picks the overload. With a null binder argument the default binder is used,
        // so an overload taking, for example, (string, string) is not picked here.
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("HasSubgenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string)
                    }, null);
        // Each call builds a new array and runs the reflection lookup again. A caller that keeps
        // the array owns it and can change it without affecting later calls.
        return gs0;
    }
    /// <summary>
    /// Runs the same lookup as method_has_subgenres, so both entries resolve to the same
    /// HasSubgenres(string) member.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_has_subgenres() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("HasSubgenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string)
                    }, null);
        return gs0;
    }
    /// <summary>
    /// GetSubgenres is matched with two string parameters. A one-argument overload does not fit
    /// this signature and would leave the entry null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_subgenres() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetSubgenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(string)
                    }, null);
        return gs0;
    }
    /// <summary>
    /// Same lookup as method_get_subgenres, returning the same two-string GetSubgenres member.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_subgenres() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetSubgenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(string)
                    }, null);
        return gs0;
    }
    /// <summary>
    /// GetGenres(string) and GetGenreCount(string) below follow the same single-string pattern, and
    /// each of their const entries repeats its lookup unchanged.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_genres() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetGenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string)
                    }, null);
        return gs0;
    }
    public static System.Reflection.MethodBase[] constmethod_get_genres() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetGenres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string)
                    }, null);
        return gs0;
    }
    /// <summary>
    /// Only locates GetGenreCount; how the count is computed stays inside the model method that the
    /// caller later invokes.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_genre_count() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetGenreCount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string)
                    }, null);
        return gs0;
    }
    public static System.Reflection.MethodBase[] constmethod_get_genre_count() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetGenreCount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string)
                    }, null);
        return gs0;
    }
    /// <summary>
    /// Unload is looked up on FocusStats&lt;PerformerQueryInfo&gt;, the type used for Seq and the
    /// loading flags, not on PerformerFocusStats. The empty Type[] limits the match to a
    /// parameterless Unload.
    /// </summary>
    public static System.Reflection.MethodBase[] method_unload() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>).GetMethod("Unload", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                    }, null);
        return gs0;
    }
    /// <summary>
    /// Load is resolved the same way. Nothing in these adapters orders Load and Unload calls; the
    /// code that invokes the returned methods decides the sequence.
    /// </summary>
    public static System.Reflection.MethodBase[] method_load() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.PerformerQueryInfo>).GetMethod("Load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                    }, null);
        return gs0;
    }
    /// <summary>
    /// The entry is named for performer tags but resolves a method called GetTags, so the string
    /// literal must keep matching the model's method name if either side is renamed.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_performer_tags() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        // The Type[] must match GetTags exactly, including the TagLite element type inside the
        // callback's HistogramItem list, or the lookup returns null.
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetTags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>>)
                    }, null);
        return gs0;
    }
    /// <summary>
    /// GetDeathPlaces, GetCountries and GetBirthPlaces all share the signature (string,
    /// Action&lt;string, IList&lt;HistogramItem&lt;string&gt;&gt;&gt;), so these three lookups
    /// differ only in the method name.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_death_places() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetDeathPlaces", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>)
                    }, null);
        return gs0;
    }
    public static System.Reflection.MethodBase[] method_get_countries() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetCountries", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>)
                    }, null);
        return gs0;
    }
    public static System.Reflection.MethodBase[] method_get_birth_places() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.PerformerFocusStats).GetMethod("GetBirthPlaces", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>)
                    }, null);
        return gs0;
    }
}
/// <summary>
/// Exposes a single member of WorkBrowser, its property_stats.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_WorkBrowser {
    /// <summary>
    /// The getter reads property_stats by direct member access, so renaming that member breaks
    /// compilation here rather than failing at bind time.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_stats(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkBrowser)arg1).property_stats);
    }
}
/// <summary>
/// Adapts WorkFocusStats the same way as the performer adapter. Work-specific members go through a
/// WorkFocusStats cast, while Seq, the loading flags, Load and Unload go through
/// FocusStats&lt;WorkQueryInfo&gt;.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_WorkFocusStats {
    public static Zendazo.Runtime.Value property_get_tags(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).Tags);
    }
    /// <summary>
    /// Seq here is read through FocusStats&lt;WorkQueryInfo&gt;. A target that is not also of that
    /// type fails the cast with InvalidCastException, even if it works with the performer adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_seq(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.WorkQueryInfo>)arg1).Seq);
    }
    public static Zendazo.Runtime.Value property_get_periods(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).Periods);
    }
    public static Zendazo.Runtime.Value property_get_performance_counts(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).PerformanceCounts);
    }
    public static Zendazo.Runtime.Value property_get_peak_tag_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).PeakTagCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_period_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).PeakPeriodCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_performance_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).PeakPerformanceCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_form_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).PeakFormCount);
    }
    public static Zendazo.Runtime.Value property_get_peak_composer_count(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).PeakComposerCount);
    }
    /// <summary>
    /// Locations is read through WorkFocusStats here, while the performer adapter reads it through
    /// PerformerFocusStats. The two getters therefore reach different members despite sharing a
    /// binding name.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_locations(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).Locations);
    }
    public static Zendazo.Runtime.Value property_get_loading_first(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.WorkQueryInfo>)arg1).LoadingFirst);
    }
    public static Zendazo.Runtime.Value property_get_loading(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.WorkQueryInfo>)arg1).Loading);
    }
    public static Zendazo.Runtime.Value property_get_is_loaded(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.WorkQueryInfo>)arg1).IsLoaded);
    }
    public static Zendazo.Runtime.Value property_get_instrumentations(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).Instrumentations);
    }
    public static Zendazo.Runtime.Value property_get_forms(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).Forms);
    }
    public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.WorkFocusStats)arg1).Composers);
    }
    /// <summary>
    /// Unload and Load are looked up on FocusStats&lt;WorkQueryInfo&gt;, each with an empty
    /// parameter list, mirroring the performer pair.
    /// </summary>
    public static System.Reflection.MethodBase[] method_unload() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.WorkQueryInfo>).GetMethod("Unload", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                    }, null);
        return gs0;
    }
    public static System.Reflection.MethodBase[] method_load() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.WorkQueryInfo>).GetMethod("Load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                    }, null);
        return gs0;
    }
    /// <summary>
    /// Uses the same callback type as the performer GetTags entry, Action&lt;string,
    /// IList&lt;HistogramItem&lt;TagLite&gt;&gt;&gt;, but resolves the method on WorkFocusStats.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_tags() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.WorkFocusStats).GetMethod("GetTags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>>)
                    }, null);
        return gs0;
    }
    /// <summary>
    /// GetInstrumentations and GetForms below both take a string and a callback over
    /// HistogramItem&lt;string&gt; lists.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_instrumentations() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.WorkFocusStats).GetMethod("GetInstrumentations", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>)
                    }, null);
        return gs0;
    }
    public static System.Reflection.MethodBase[] method_get_forms() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.WorkFocusStats).GetMethod("GetForms", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>>)
                    }, null);
        return gs0;
    }
    /// <summary>
    /// GetComposers differs from the other callback lookups because its histogram items are
    /// PerformerLite rather than string or TagLite. The Type[] must name
    /// HistogramItem&lt;PerformerLite&gt; for the match to succeed.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_composers() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.WorkFocusStats).GetMethod("GetComposers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(string), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>>)
                    }, null);
        return gs0;
    }
}
/// <summary>
/// Adapts the closed type Browser&lt;WorkLite, WorkFocus, Browser&lt;WorkLite,
/// WorkFocus&gt;.Element&gt;, which every member below casts its target to and whose type arguments
/// the class name spells out.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Browser_bt_3l_Zalsabex_Broker_Api_WorkLite_c_Zalsabex_Client_Models_WorkFocus_c_Zalsabex_Client_Models_Browser_bt_2_p_Elementl_Zalsabex_Broker_Api_WorkLite_c_Zalsabex_Client_Models_WorkFocus_l_l {
    /// <summary>
    /// Reads property_focus by direct access, so this compiles only while that member is visible
    /// from here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_focus(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>)arg1).property_focus);
    }
    /// <summary>
    /// Reads property_items the same way; the collection reference goes to MakeDynamic without
    /// copying.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>)arg1).property_items);
    }
    /// <summary>
    /// Resolves a member named constmethod_get_all_items on the browser, not one named
    /// method_get_all_items. This entry and the const entry below therefore return the same
    /// parameterless method.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_all_items() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                    }, null);
        return gs0;
    }
    public static System.Reflection.MethodBase[] constmethod_get_all_items() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>).GetMethod("constmethod_get_all_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                    }, null);
        return gs0;
    }
    /// <summary>
    /// Unlike the other browser entries, this lookup targets method_get_selected_items. That
    /// browser method's only parameter is an Action taking IList&lt;WorkLite&gt;, and the Type[]
    /// must name that callback type exactly.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_selected_items() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>).GetMethod("method_get_selected_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkLite>>)
                    }, null);
        return gs0;
    }
    /// <summary>
    /// Resolves the parameterless constmethod_get_selected_elements, and the const entry below
    /// repeats the same lookup.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_selected_elements() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                    }, null);
        return gs0;
    }
    public static System.Reflection.MethodBase[] constmethod_get_selected_elements() {
        System.Reflection.MethodBase[] gs0 = new System.Reflection.MethodBase[1];
        gs0[0] = (System.Reflection.MethodBase)typeof(Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>).GetMethod("constmethod_get_selected_elements", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                    }, null);
        return gs0;
    }
    /// <summary>
    /// CreateDelegate builds a DataSourceChangedDelegate bound to the arg0 instance and its
    /// Handler1(object) method, so raising Changed calls Handler1 on that particular Binding. If
    /// Handler1 is not found, the lookup yields null and CreateDelegate throws
    /// ArgumentNullException. A Handler1 whose signature does not fit the delegate makes it throw
    /// ArgumentException. Calling subscribe twice adds the handler twice.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>)arg1).Changed += (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(object)
                    }, null));
    }
    /// <summary>
    /// Builds a fresh delegate from the same Binding and method instead of keeping the one from
    /// subscribe. Removal still works because delegates compare equal when target and method match,
    /// so one matching subscription is removed per call. Unsubscribing a Binding that was never
    /// subscribed leaves the event unchanged and raises no error.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) {
        ((Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus, Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>)arg1).Changed -= (System.DataSourceChangedDelegate)(object)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {
                        typeof(object)
                    }, null));
    }
}
/// <summary>
/// Exposes ComposerBrowser's property_stats, in parallel with the WorkBrowser adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ComposerBrowser {
    /// <summary>
    /// The cast accepts only a ComposerBrowser target, and whatever property_stats holds, including
    /// null, is handed to MakeDynamic as an object.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_stats(Zendazo.Runtime.Binding arg0, object arg1) {
        return arg0.MakeDynamic((object)((Zalsabex.Client.Models.ComposerBrowser)arg1).property_stats);
    }
}
