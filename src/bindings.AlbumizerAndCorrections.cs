/// <summary>
/// Static adapter classes expose members of several model types to a scripting binding layer
/// through three shapes of entry point, and none of them keeps state of its own. A property getter
/// casts the untyped instance to its model type, reads one member and hands it to
/// binding.MakeDynamic. A setter first passes the incoming value through binding.CoerceValue with
/// the member's declared type and then casts the result, so a coercion that produces some other
/// runtime type fails at the cast with InvalidCastException. Method entries return one-element
/// MethodBase arrays found by reflection against an exact parameter-type list. Subscribe and
/// unsubscribe pairs attach and detach the binding's Handler1 on a model's Changed event.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MatchingEdition {
    /// <summary>
    /// The instance cast is unchecked, so passing an object that is not a MatchingEdition throws
    /// InvalidCastException, and a null instance gets through the cast but fails on the member
    /// read.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_tracks(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Broker.Api.MatchingEdition)instance).Tracks);
    /// <summary>
    /// The cast to the interface is a reference conversion: a null from CoerceValue is stored as
    /// null, and an object that does not implement IList&lt;TrackLite&gt; throws before the
    /// property is touched.
    /// </summary>
    public static void property_set_tracks(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Broker.Api.MatchingEdition)instance).Tracks = (System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>)binding.CoerceValue(value, typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>)); }
    public static Zendazo.Runtime.Value property_get_release_title(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Broker.Api.MatchingEdition)instance).ReleaseTitle);
    /// <summary>
    /// A null coerced value becomes a null title, because casting null to string succeeds.
    /// </summary>
    public static void property_set_release_title(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Broker.Api.MatchingEdition)instance).ReleaseTitle = (string)binding.CoerceValue(value, typeof(string)); }
    public static Zendazo.Runtime.Value property_get_release_media_format(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Broker.Api.MatchingEdition)instance).ReleaseMediaFormat);
    /// <summary>
    /// Casting to the nullable enum turns a null coercion result into "no format" rather than
    /// throwing, unlike the plain value-type setters below.
    /// </summary>
    public static void property_set_release_media_format(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Broker.Api.MatchingEdition)instance).ReleaseMediaFormat = (System.Nullable<Zalsabex.Broker.Api.ReleaseMediaFormat>)binding.CoerceValue(value, typeof(System.Nullable<Zalsabex.Broker.Api.ReleaseMediaFormat>)); }
    public static Zendazo.Runtime.Value property_get_release_labels(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Broker.Api.MatchingEdition)instance).ReleaseLabels);
    public static void property_set_release_labels(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Broker.Api.MatchingEdition)instance).ReleaseLabels = (System.Collections.Generic.IList<string>)binding.CoerceValue(value, typeof(System.Collections.Generic.IList<string>)); }
    public static Zendazo.Runtime.Value property_get_release_date(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Broker.Api.MatchingEdition)instance).ReleaseDate);
    /// <summary>
    /// The assignment takes whatever CoerceValue produced for the NullDate type, and the cast fails
    /// if that object is of another runtime type.
    /// </summary>
    public static void property_set_release_date(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Broker.Api.MatchingEdition)instance).ReleaseDate = (Zalsabex.NullDate)binding.CoerceValue(value, typeof(Zalsabex.NullDate)); }
    public static Zendazo.Runtime.Value property_get_confidence(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Broker.Api.MatchingEdition)instance).Confidence);
    /// <summary>
    /// Unboxing to int needs CoerceValue to return a boxed int exactly. For example, a script
    /// number 85 must come back as boxed int 85, because a boxed long or double 85 throws
    /// InvalidCastException and a null throws NullReferenceException.
    /// </summary>
    public static void property_set_confidence(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Broker.Api.MatchingEdition)instance).Confidence = (int)binding.CoerceValue(value, typeof(int)); }
    public static Zendazo.Runtime.Value property_get_album(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Broker.Api.MatchingEdition)instance).Album);
    /// <summary>
    /// The Album reference is replaced as coerced, and null is accepted by the cast.
    /// </summary>
    public static void property_set_album(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Broker.Api.MatchingEdition)instance).Album = (Zalsabex.Broker.Api.AlbumLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.AlbumLite)); }
}
/// <summary>
/// Read-only view of a confirmation file: every entry is a getter over a member named property_*,
/// and no setter is declared, so these values cannot be written through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ConfirmationFile {
    public static Zendazo.Runtime.Value property_get_source(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationFile)instance).property_source);
    public static Zendazo.Runtime.Value property_get_file_tags(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationFile)instance).property_file_tags);
    /// <summary>
    /// The length member's runtime type decides which dynamic value MakeDynamic builds, since the
    /// adapter does no conversion of its own.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_length(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationFile)instance).property_length);
    /// <summary>
    /// Track and media numbers are read separately, so a caller that needs both makes two reads
    /// against the same instance.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_tracknumber(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationFile)instance).property_tracknumber);
    public static Zendazo.Runtime.Value property_get_medianumber(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationFile)instance).property_medianumber);
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationFile)instance).property_title);
    public static Zendazo.Runtime.Value property_get_filename(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationFile)instance).property_filename);
    public static Zendazo.Runtime.Value property_get_path(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationFile)instance).property_path);
    /// <summary>
    /// Exists is read each time it is asked for; the adapter keeps no cached copy.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_exists(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.ConfirmationFile)instance).property_exists);
}
/// <summary>
/// Exposes only the albums collection of an alternative-albums result, read-only, as the object
/// handed to the find-alternatives callbacks.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlternativeAlbums {
    public static Zendazo.Runtime.Value property_get_albums(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlternativeAlbums)instance).property_albums);
}
/// <summary>
/// Correction publishes methods only. Each entry looks up an instance method by the same name as
/// the entry and returns it as a one-element array, with no properties or events.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_Correction {
    /// <summary>
    /// The lookup uses Public, NonPublic and Instance flags, the default binder and an exact
    /// Type[]. It therefore finds a private method but never a static one, and if no method of that
    /// name takes exactly one TrackLite, GetMethod returns null and the array holds that null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_wrap_merge_track() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_wrap_merge_track", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TrackLite) }, null) };
    /// <summary>
    /// The parameter types must match the declared ones exactly. A method declared with
    /// List&lt;AlbumBase&gt; instead of IList&lt;AlbumBase&gt;, or with a callback of a different
    /// generic shape, would not be found by this Type[].
    /// </summary>
    public static System.Reflection.MethodBase[] method_fix_clumping() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_fix_clumping", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase>), typeof(System.Action<string, System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>, Zalsabex.Client.Models.ClumpingBrowser, string>) }, null) };
    /// <summary>
    /// The first parameter is looked up as long, so a method taking int here would not match, since
    /// exact-type lookup does no numeric widening.
    /// </summary>
    public static System.Reflection.MethodBase[] method_confirm_alternative() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_confirm_alternative", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(long), typeof(Zalsabex.Broker.Api.AlbumLite), typeof(System.Action<string, Zalsabex.Client.Models.ConfirmationAlbum>) }, null) };
    /// <summary>
    /// The two string parameters plus a callback receiving an AlternativeAlbums separate this
    /// lookup from find_alternatives, which takes an AlbumBase and a three-argument callback.
    /// </summary>
    public static System.Reflection.MethodBase[] method_find_alternatives_with_hint() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_find_alternatives_with_hint", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(string), typeof(System.Action<string, Zalsabex.Client.Models.AlternativeAlbums>) }, null) };
    /// <summary>
    /// The callback is expected to carry a string, an Album and the AlternativeAlbums, in that
    /// order, matching the generic arguments listed here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_find_alternatives() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_find_alternatives", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumBase), typeof(System.Action<string, Zalsabex.Broker.Api.Album, Zalsabex.Client.Models.AlternativeAlbums>) }, null) };
    /// <summary>
    /// Tag hints come back through a two-string callback rather than a return value, so the
    /// reflected method's result is delivered asynchronously to the caller's Action.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_tag_hints() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_get_tag_hints", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.AlbumBase), typeof(System.Action<string, string>) }, null) };
    /// <summary>
    /// Disable and re-enable share the same signature, an Album plus a single-string callback. Only
    /// the name tells them apart, so renaming either method on Correction breaks its lookup.
    /// </summary>
    public static System.Reflection.MethodBase[] method_disable_enhanced_metadata() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_disable_enhanced_metadata", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Album), typeof(System.Action<string>) }, null) };
    public static System.Reflection.MethodBase[] method_reenable_enhanced_metadata() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_reenable_enhanced_metadata", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Album), typeof(System.Action<string>) }, null) };
    /// <summary>
    /// The query form reports its answer through the bool argument of the callback, with the string
    /// argument in first position.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_is_enhanced_metadata_disabled() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_get_is_enhanced_metadata_disabled", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.Album), typeof(System.Action<string, bool>) }, null) };
    /// <summary>
    /// An empty Type[] matches only a parameterless overload, so any parameter added to the method
    /// would make this lookup return a null entry.
    /// </summary>
    public static System.Reflection.MethodBase[] method_new_albumizer_session() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Correction).GetMethod("method_new_albumizer_session", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
}
/// <summary>
/// Merge wrapper adapter: track number and media number are read-write nullable ints, while the
/// wrapped track is read-only.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_TrackWrapForMerge {
    public static Zendazo.Runtime.Value property_get_track_number(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.TrackWrapForMerge)instance).property_track_number);
    /// <summary>
    /// A null coercion result becomes an empty number and a boxed int 3 becomes 3. Any other boxed
    /// numeric type throws at the Nullable&lt;int&gt; unbox.
    /// </summary>
    public static void property_set_track_number(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.TrackWrapForMerge)instance).property_track_number = (System.Nullable<int>)binding.CoerceValue(value, typeof(System.Nullable<int>)); }
    public static Zendazo.Runtime.Value property_get_media_number(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.TrackWrapForMerge)instance).property_media_number);
    /// <summary>
    /// Same unboxing rule as the track number: media number accepts null or a boxed int only.
    /// </summary>
    public static void property_set_media_number(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.TrackWrapForMerge)instance).property_media_number = (System.Nullable<int>)binding.CoerceValue(value, typeof(System.Nullable<int>)); }
    /// <summary>
    /// No setter pairs with this getter, so the wrapped track cannot be swapped through the
    /// binding.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.TrackWrapForMerge)instance).property_track);
}
/// <summary>
/// The session adapter is the widest in the file, with many getters, two setters (current disc and
/// the all-selected flag), a set of PascalCase method lookups and a Changed subscription that lets
/// the binding react to session edits.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumizerSession {
    public static Zendazo.Runtime.Value property_get_track_count(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).TrackCount);
    public static Zendazo.Runtime.Value property_get_tidal_track_count(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).TidalTrackCount);
    public static Zendazo.Runtime.Value property_get_supports_file_search(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).SupportsFileSearch);
    /// <summary>
    /// The selected discs member is handed to MakeDynamic as is, so a script sees the same object
    /// the session holds, not a snapshot.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_selected_discs(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).SelectedDiscs);
    /// <summary>
    /// The script name selected_disc_count maps to SelectedDiscsCount, with a plural that differs
    /// from the exposed name, so both sides must be renamed together.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_selected_disc_count(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).SelectedDiscsCount);
    public static Zendazo.Runtime.Value property_get_qobuz_track_count(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).QobuzTrackCount);
    public static Zendazo.Runtime.Value property_get_max_media_number(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).MaxMediaNumber);
    public static Zendazo.Runtime.Value property_get_is_edited(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).IsEdited);
    /// <summary>
    /// The exposed name has_duplicates reads HasDuplicateTracks.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_has_duplicates(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).HasDuplicateTracks);
    public static Zendazo.Runtime.Value property_get_discs(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).Discs);
    public static Zendazo.Runtime.Value property_get_disc_count(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).DiscCount);
    public static Zendazo.Runtime.Value property_get_did_reorder_tracks(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).DidReorderTracks);
    public static Zendazo.Runtime.Value property_get_did_reorder_discs(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).DidReorderDiscs);
    /// <summary>
    /// did_reorder_any is read as its own member, not combined here from the track and disc reorder
    /// flags.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_did_reorder_any(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).DidReorderAny);
    public static Zendazo.Runtime.Value property_get_current_disc(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).CurrentDisc);
    /// <summary>
    /// The cast accepts null, so a script can clear the current disc if the session's setter allows
    /// it. A non-disc object throws InvalidCastException.
    /// </summary>
    public static void property_set_current_disc(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.AlbumizerSession)instance).CurrentDisc = (Zalsabex.Client.Models.AlbumizerDisc)binding.CoerceValue(value, typeof(Zalsabex.Client.Models.AlbumizerDisc)); }
    public static Zendazo.Runtime.Value property_get_common_directory_prefix(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).CommonDirectoryPrefix);
    public static Zendazo.Runtime.Value property_get_can_sort_discs(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).CanSortDiscs);
    public static Zendazo.Runtime.Value property_get_can_renumber_discs(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).CanRenumberDiscs);
    public static Zendazo.Runtime.Value property_get_all_discs_selected(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((Zalsabex.Client.Models.AlbumizerSession)instance).AllDiscsSelected);
    /// <summary>
    /// Unboxing to bool means a null coercion result throws NullReferenceException and a non-bool
    /// box throws InvalidCastException.
    /// </summary>
    public static void property_set_all_discs_selected(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.AlbumizerSession)instance).AllDiscsSelected = (bool)binding.CoerceValue(value, typeof(bool)); }
    /// <summary>
    /// Unlike Correction, the session entries reflect PascalCase member names such as SortDiscs, so
    /// each script name and C# name pair is spelled out by hand here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_sort_discs() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("SortDiscs", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    public static System.Reflection.MethodBase[] method_sort_all() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("SortAll", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    /// <summary>
    /// SelectToggle is matched on a disc plus a bool, in that order.
    /// </summary>
    public static System.Reflection.MethodBase[] method_select_toggle() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("SelectToggle", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Client.Models.AlbumizerDisc), typeof(bool) }, null) };
    public static System.Reflection.MethodBase[] method_revert() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("Revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    public static System.Reflection.MethodBase[] method_renumber_discs() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("RenumberDiscs", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    /// <summary>
    /// Remove tracks and remove discs differ only in the element type of the IList parameter, which
    /// keeps the two lookups apart.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_tracks() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("RemoveTracks", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Client.Models.AlbumizerTrack>) }, null) };
    public static System.Reflection.MethodBase[] method_remove_discs() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("RemoveDiscs", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Client.Models.AlbumizerDisc>) }, null) };
    /// <summary>
    /// The int parameter is the target disc argument. The Type[] demands int exactly, so a long
    /// parameter would not be found.
    /// </summary>
    public static System.Reflection.MethodBase[] method_move_tracks_to_disc() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("MoveTracksToDisc", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Client.Models.AlbumizerTrack>), typeof(int) }, null) };
    public static System.Reflection.MethodBase[] method_move_discs_to_disc() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("MoveDiscsToDisc", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Client.Models.AlbumizerDisc>), typeof(int) }, null) };
    /// <summary>
    /// Two int parameters: MoveDisc is matched on an (int, int) signature and nothing else.
    /// </summary>
    public static System.Reflection.MethodBase[] method_move_disc() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("MoveDisc", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(int), typeof(int) }, null) };
    /// <summary>
    /// FileSearch returns its results through a callback carrying a ListDataSource of
    /// FileSearchResult, after a string and an int argument.
    /// </summary>
    public static System.Reflection.MethodBase[] method_file_search() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("FileSearch", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(string), typeof(int), typeof(System.Action<string, QuameRio.ListDataSource<Zalsabex.Broker.Api.FileSearchResult>>) }, null) };
    public static System.Reflection.MethodBase[] method_discard() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("Discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    /// <summary>
    /// Commit reports through a callback carrying a string and the resulting AlbumBase rather than
    /// returning a value.
    /// </summary>
    public static System.Reflection.MethodBase[] method_commit() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("Commit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<string, Zalsabex.Broker.Api.AlbumBase>) }, null) };
    public static System.Reflection.MethodBase[] method_auto_remove_duplicates() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("AutoRemoveDuplicates", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };
    /// <summary>
    /// The first parameter is typed Nullable&lt;int&gt;. A plain int parameter would not match, so
    /// the nullable must stay in the method's declaration.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_tracks() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("AddTracks", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Nullable<int>), typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase>), typeof(System.Action<string>) }, null) };
    public static System.Reflection.MethodBase[] method_add_albums() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.AlbumizerSession).GetMethod("AddAlbums", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase>), typeof(System.Action<string>) }, null) };
    /// <summary>
    /// CreateDelegate binds Handler1(object) on this binding as an Action&lt;AlbumizerSession&gt;.
    /// That works because the session argument is a reference type assignable to object. If
    /// Handler1 is not found, CreateDelegate throws rather than adding a null handler, and
    /// subscribing twice adds two handlers.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object instance) { ((Zalsabex.Client.Models.AlbumizerSession)instance).Changed += (System.Action<Zalsabex.Client.Models.AlbumizerSession>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.AlbumizerSession>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null)); }
    /// <summary>
    /// A fresh delegate is built for removal. Delegate equality compares target and method, so this
    /// removes the handler only when given the same binding instance used in subscribe, and each
    /// call removes one added handler.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object instance) { ((Zalsabex.Client.Models.AlbumizerSession)instance).Changed -= (System.Action<Zalsabex.Client.Models.AlbumizerSession>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.AlbumizerSession>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null)); }
}
/// <summary>
/// Adapter for the closed generic ListDataSource&lt;AlbumizerDisc&gt;, whose class name encodes the
/// type argument. It exposes the count, index lookup, integer subscript and change notification.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_AlbumizerDisc_l {
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object instance) => binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerDisc>)instance).property_count);
    /// <summary>
    /// Both method_index_of and constmethod_index_of resolve the same constmethod_index_of member,
    /// so the two script names reach one method.
    /// </summary>
    public static System.Reflection.MethodBase[] method_index_of() => new System.Reflection.MethodBase[] { typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerDisc>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Client.Models.AlbumizerDisc) }, null) };
    public static System.Reflection.MethodBase[] constmethod_index_of() => new System.Reflection.MethodBase[] { typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerDisc>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Client.Models.AlbumizerDisc) }, null) };
    /// <summary>
    /// The key is coerced to int and unboxed before indexing, so a null key throws
    /// NullReferenceException. Whatever subscript_get returns for that int is wrapped by
    /// MakeDynamic.
    /// </summary>
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value key) => binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerDisc>)instance).subscript_get((int)binding.CoerceValue(key, typeof(int))));
    /// <summary>
    /// Handler1 is bound as a DataSourceChangedDelegate. CreateDelegate throws ArgumentException if
    /// that delegate's signature cannot be served by a method taking one object parameter.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object instance) { ((QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerDisc>)instance).Changed += (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null)); }
    /// <summary>
    /// As with the session, removal relies on delegate equality of target and method, so it only
    /// detaches when called with the same binding that subscribed.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object instance) { ((QuameRio.ListDataSource<Zalsabex.Client.Models.AlbumizerDisc>)instance).Changed -= (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null)); }
}
