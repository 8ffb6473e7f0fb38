/// <summary>
/// Exposes desktop client model objects to the Zendazo runtime through static adapter methods that
/// receive the runtime Binding as host and the model instance as an untyped self. Getters cast self
/// to the concrete model type, read a member and wrap it with host.MakeDynamic. Setters pass the
/// incoming Value through host.CoerceValue to the member's CLR type before assigning it. Method
/// entries return reflection handles found by exact parameter signature, without calling them. For
/// browser types, subscribe and unsubscribe attach and detach the host's Handler1 on the model's
/// Changed event, so each subscribe should be paired with an unsubscribe on the same host.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformerTypesFocusUnit {
  /// <summary>
  /// The index is coerced to a nullable PerformerType rather than a plain one, so subscript_get's
  /// parameter type allows a null key. The target type here has to match that parameter exactly, or
  /// the subscript_get call will not compile.
  /// </summary>
  public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding host, object self, Zendazo.Runtime.Value index)
    => host.MakeDynamic(((Zalsabex.Client.Models.PerformerTypesFocusUnit)self).subscript_get((System.Nullable<Zalsabex.Broker.Api.PerformerType>)host.CoerceValue(index, typeof(System.Nullable<Zalsabex.Broker.Api.PerformerType>))));
}

/// <summary>
/// Adapts SetFocusUnit closed over PerformerType, with two read-only properties and three mutators
/// found by reflection, each taking one PerformerType. Every cast and typeof fixes that generic
/// argument, so a SetFocusUnit over any other element type fails the cast with
/// InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_SetFocusUnit_bt_1l_Zalsabex_Broker_Api_PerformerType_l {
  /// <summary>
  /// The list comes from a GetAll call on each read, so the host gets whatever GetAll returns at
  /// that moment; nothing is cached in the adapter.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_list(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.PerformerType>)self).GetAll());
  
  /// <summary>
  /// Reads property_count directly; values only flow outward here, so no coercion step is involved.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.PerformerType>)self).property_count);
  
  /// <summary>
  /// Searches public and non-public instance methods named method_add with exactly one
  /// PerformerType parameter. Overloads with any other parameter list are ignored, and if none
  /// matches, GetMethod returns null, which becomes the array's single element.
  /// </summary>
  public static System.Reflection.MethodBase[] method_add() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.PerformerType>).GetMethod("method_add", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerType) }, null) };

  
  /// <summary>
  /// Same lookup rule as method_add: the single-element array holds the method_toggle overload
  /// taking one PerformerType, or null when no such overload exists.
  /// </summary>
  public static System.Reflection.MethodBase[] method_toggle() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.PerformerType>).GetMethod("method_toggle", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerType) }, null) };

  
  /// <summary>
  /// Resolves method_remove with the same flags and one-PerformerType signature. The three mutator
  /// lookups differ only by name, so a change to the parameter type has to be made in all three.
  /// </summary>
  public static System.Reflection.MethodBase[] method_remove() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.SetFocusUnit<Zalsabex.Broker.Api.PerformerType>).GetMethod("method_remove", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerType) }, null) };

  
}

/// <summary>
/// Every member here casts self to YearFocusUnit rather than to a type named like this adapter. It
/// therefore accepts any object that is a YearFocusUnit or derives from it, and anything else
/// throws InvalidCastException at the cast.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ActiveYearFocusUnit {
  /// <summary>
  /// Min is read and wrapped as it is. No comparison with Max happens here, so any ordering between
  /// the two bounds is left to YearFocusUnit.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_min(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.YearFocusUnit)self).Min);
  
  /// <summary>
  /// Upper-bound counterpart of the Min getter, with the same cast and wrapping.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_max(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.YearFocusUnit)self).Max);
  
  /// <summary>
  /// CoerceValue returns object, and the (int) cast unboxes it. That succeeds only when the
  /// returned object is a boxed int; a boxed long or double throws InvalidCastException even if its
  /// value would fit.
  /// </summary>
  public static void property_set_min(Zendazo.Runtime.Binding host, object self, Zendazo.Runtime.Value value)
    => ((Zalsabex.Client.Models.YearFocusUnit)self).Min = (int)host.CoerceValue(value, typeof(int));
  
  /// <summary>
  /// Assigns Max through the same coercion and unboxing as the Min setter. Min and Max are set by
  /// separate calls, so between those calls the pair holds whichever value the host sent first.
  /// </summary>
  public static void property_set_max(Zendazo.Runtime.Binding host, object self, Zendazo.Runtime.Value value)
    => ((Zalsabex.Client.Models.YearFocusUnit)self).Max = (int)host.CoerceValue(value, typeof(int));
  
}

/// <summary>
/// Same four accessors and the same YearFocusUnit cast as the adapter above, so both adapters read
/// and write identical members. A change to the bound members needs repeating in both.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AliveYearFocusUnit {
  /// <summary>
  /// Wraps YearFocusUnit.Min for the host, exactly as the other year adapter does.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_min(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.YearFocusUnit)self).Min);
  
  /// <summary>
  /// Wraps YearFocusUnit.Max through the same cast as the other accessors.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_max(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.YearFocusUnit)self).Max);
  
  /// <summary>
  /// Unboxes the coerced value as int before assigning it; any non-int result from CoerceValue
  /// throws at this cast.
  /// </summary>
  public static void property_set_min(Zendazo.Runtime.Binding host, object self, Zendazo.Runtime.Value value)
    => ((Zalsabex.Client.Models.YearFocusUnit)self).Min = (int)host.CoerceValue(value, typeof(int));
  
  /// <summary>
  /// Same coercion path as the Min setter, applied to the upper bound.
  /// </summary>
  public static void property_set_max(Zendazo.Runtime.Binding host, object self, Zendazo.Runtime.Value value)
    => ((Zalsabex.Client.Models.YearFocusUnit)self).Max = (int)host.CoerceValue(value, typeof(int));
  
}

/// <summary>
/// Adapts the artist browser with three read-only loading properties, one reflective method handle
/// and Changed event wiring. Each getter reads the model at call time, so the host sees the
/// browser's state as of that read.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualZenvenexArtistBrowserGeneric {
  /// <summary>
  /// The count is a separate model property from LoadedItems, so the host can read it without
  /// asking for the item collection.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_loaded_items_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualZenvenexArtistBrowserGeneric)self).LoadedItemsCount);
  
  /// <summary>
  /// Passes the LoadedItems object to MakeDynamic on every read; the adapter does no copying of its
  /// own.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_loaded_items(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualZenvenexArtistBrowserGeneric)self).LoadedItems);
  
  /// <summary>
  /// CanLoadMore is only read here. Nothing in the adapter checks it before TriggerLoadMore is
  /// resolved or invoked.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_can_load_more(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualZenvenexArtistBrowserGeneric)self).CanLoadMore);
  
  /// <summary>
  /// The empty Type array restricts the lookup to the parameterless TriggerLoadMore. The CLR name
  /// is PascalCase, unlike the method_-prefixed names resolved elsewhere, so the host-facing name
  /// and the looked-up name differ.
  /// </summary>
  public static System.Reflection.MethodBase[] method_trigger_load_more() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualZenvenexArtistBrowserGeneric).GetMethod("TriggerLoadMore", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };

  
  /// <summary>
  /// Builds an Action&lt;VirtualBrowserBase&gt; bound to the host over its Handler1(object).
  /// Delegate binding allows a parameter type less derived than the delegate's, so a handler taking
  /// object fits. A new delegate is made on each call, so calling subscribe twice attaches Handler1
  /// twice, and the host sees every Changed raise twice.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding host, object self)
    => ((Zalsabex.Client.Models.VirtualZenvenexArtistBrowserGeneric)self).Changed += (System.Action<Zalsabex.Client.Models.VirtualBrowserBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>), host, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  
  /// <summary>
  /// Removal works even though a fresh delegate is created, because .NET delegates compare equal
  /// when their target and method match. The -= operator removes one matching entry, so two
  /// subscribes need two unsubscribes. Without an earlier subscribe, the removal has no effect.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding host, object self)
    => ((Zalsabex.Client.Models.VirtualZenvenexArtistBrowserGeneric)self).Changed -= (System.Action<Zalsabex.Client.Models.VirtualBrowserBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>), host, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  
}

/// <summary>
/// Album browser adapter with the same shape as the artist browser adapter, plus a sections method
/// resolved as a static helper rather than an instance method.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualZenvenexAlbumBrowserGeneric {
  /// <summary>
  /// Reads LoadedItemsCount on the album browser, independently of the item list below.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_loaded_items_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualZenvenexAlbumBrowserGeneric)self).LoadedItemsCount);
  
  /// <summary>
  /// Hands LoadedItems to MakeDynamic on each read, as the artist adapter does.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_loaded_items(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualZenvenexAlbumBrowserGeneric)self).LoadedItems);
  
  /// <summary>
  /// Read-only flag; the adapter does not consult it when TriggerLoadMore is resolved.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_can_load_more(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualZenvenexAlbumBrowserGeneric)self).CanLoadMore);
  
  /// <summary>
  /// Unlike the other methods, this one resolves a static helper on
  /// brooexposure_VirtualZenvenexAlbumBrowserGeneric, hence the Static flag. The helper takes the
  /// browser instance as an explicit first parameter, followed by an int. Both parameter types must
  /// match exactly for the lookup to succeed.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_sections() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_VirtualZenvenexAlbumBrowserGeneric).GetMethod("method_get_sections", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Client.Models.VirtualZenvenexAlbumBrowserGeneric), typeof(int) }, null) };

  
  /// <summary>
  /// Resolved exactly as in the artist adapter: the parameterless TriggerLoadMore, searched among
  /// public and non-public instance methods of the album browser type.
  /// </summary>
  public static System.Reflection.MethodBase[] method_trigger_load_more() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualZenvenexAlbumBrowserGeneric).GetMethod("TriggerLoadMore", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null) };

  
  /// <summary>
  /// Attaches host.Handler1 to the album browser's Changed event. The delegate type is
  /// Action&lt;VirtualBrowserBase&gt;, so the handler receives the browser typed as that base.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding host, object self)
    => ((Zalsabex.Client.Models.VirtualZenvenexAlbumBrowserGeneric)self).Changed += (System.Action<Zalsabex.Client.Models.VirtualBrowserBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>), host, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  
  /// <summary>
  /// Detaches one matching Handler1 delegate. Pair it with each subscribe on the same host;
  /// otherwise the browser's event keeps a reference to the host, which keeps receiving Changed.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding host, object self)
    => ((Zalsabex.Client.Models.VirtualZenvenexAlbumBrowserGeneric)self).Changed -= (System.Action<Zalsabex.Client.Models.VirtualBrowserBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>), host, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  
}

/// <summary>
/// Folder browser adapter. It mostly exposes read-only selection summaries, plus three writable
/// members that set what is being browsed and two reflective methods that collect tracks through
/// callbacks. Every getter reads the model property at call time, and nothing is cached here.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualFolderItemBrowser {
  /// <summary>
  /// Folder and file counts are separate properties. Their sum is not exposed, so a host that wants
  /// a total adds the two itself.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_folder_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_folder_count);
  
  public static Zendazo.Runtime.Value property_get_file_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_file_count);
  
  /// <summary>
  /// Only the recursive count is a property; the selected tracks themselves come from
  /// method_get_selected_tracks_recursive, which passes them to a callback.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selected_track_count_recursive(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selected_track_count_recursive);
  
  /// <summary>
  /// The contains_ flags and the count getters below are independent model properties. The adapter
  /// derives none of them from another, so a flag and a related count agree only as far as the
  /// model keeps them in step.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_contains_skipped_files(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_contains_skipped_files);
  
  public static Zendazo.Runtime.Value property_get_selection_contains_aux_files(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_contains_aux_files);
  
  public static Zendazo.Runtime.Value property_get_selection_contains_folders(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_contains_folders);
  
  public static Zendazo.Runtime.Value property_get_selection_contains_tracks(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_contains_tracks);
  
  /// <summary>
  /// The same selection_tags member also exists on the history browser adapter; each adapter reads
  /// it from its own model type.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_tags(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_tags);
  
  /// <summary>
  /// Identified and playable counts exist on this adapter only, not on the history adapter below.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_is_identified_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_is_identified_count);
  
  public static Zendazo.Runtime.Value property_get_selection_is_playable_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_is_playable_count);
  
  /// <summary>
  /// Hidden and not-hidden are read as two separate model properties. The adapter does no
  /// arithmetic, so a host needs both reads to get both numbers.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_not_is_hidden_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_not_is_hidden_count);
  
  public static Zendazo.Runtime.Value property_get_selection_is_hidden_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_is_hidden_count);
  
  public static Zendazo.Runtime.Value property_get_selection_is_banned_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_is_banned_count);
  
  public static Zendazo.Runtime.Value property_get_selection_is_favorite_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_is_favorite_count);
  
  /// <summary>
  /// Exportable and editable are counts, while supports_export and supports_add_to_library below
  /// are separate flags read from their own properties.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_exportable_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_exportable_count);
  
  public static Zendazo.Runtime.Value property_get_selection_editable_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_editable_count);
  
  /// <summary>
  /// Support flags are passed through as the model reports them, with no combination with the
  /// counts above.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_supports_add_to_library(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_supports_add_to_library);
  
  public static Zendazo.Runtime.Value property_get_selection_supports_export(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_supports_export);
  
  /// <summary>
  /// Local and library presence are two independent flags, so a mixed selection is visible only by
  /// reading both.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_contains_local_items(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_contains_local_items);
  
  public static Zendazo.Runtime.Value property_get_selection_contains_library_items(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_selection_contains_library_items);
  
  /// <summary>
  /// location_id, relative_path and folder are readable here and writable through the setters
  /// below. Each setter writes one member, so changing location and path takes two calls, and the
  /// model sees them one at a time.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_location_id(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_location_id);
  
  public static Zendazo.Runtime.Value property_get_relative_path(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_relative_path);
  
  public static Zendazo.Runtime.Value property_get_folder(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_folder);
  
  /// <summary>
  /// Coerces to string and then casts. A null result passes the cast as null, while any non-string
  /// object from CoerceValue throws InvalidCastException.
  /// </summary>
  public static void property_set_location_id(Zendazo.Runtime.Binding host, object self, Zendazo.Runtime.Value value)
    => ((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_location_id = (string)host.CoerceValue(value, typeof(string));
  
  /// <summary>
  /// Same string coercion as location_id. This setter is independent of the location setter, so the
  /// host chooses the order of the two calls.
  /// </summary>
  public static void property_set_relative_path(Zendazo.Runtime.Binding host, object self, Zendazo.Runtime.Value value)
    => ((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_relative_path = (string)host.CoerceValue(value, typeof(string));
  
  /// <summary>
  /// Folder is a reference type from the broker API. The cast accepts null or a Folder, including a
  /// subclass, and throws for any other object CoerceValue returns.
  /// </summary>
  public static void property_set_folder(Zendazo.Runtime.Binding host, object self, Zendazo.Runtime.Value value)
    => ((Zalsabex.Client.Models.VirtualFolderItemBrowser)self).property_folder = (Zalsabex.Broker.Api.Folder)host.CoerceValue(value, typeof(Zalsabex.Broker.Api.Folder));
  
  /// <summary>
  /// The model method receives an Action&lt;IList&lt;TrackBase&gt;&gt; callback instead of
  /// returning tracks. The lookup must name exactly that delegate type, because a callback over a
  /// different list type is a distinct parameter type and would not match.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_selected_tracks_recursive() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualFolderItemBrowser).GetMethod("method_get_selected_tracks_recursive", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase>>) }, null) };

  
  /// <summary>
  /// Uses the same callback parameter type as the selected-tracks lookup, so a change to that
  /// callback type must be made in both lookups.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_tracks_recursive() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualFolderItemBrowser).GetMethod("method_get_tracks_recursive", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase>>) }, null) };

  
}

/// <summary>
/// Adapts VirtualBrowser closed over FolderItem, FolderItem, FolderItemFocus and
/// VirtualFolderItemQuery. Every cast and typeof repeats these four arguments, so a browser built
/// with any other combination fails the cast.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualBrowser_bt_4l_Zalsabex_Broker_Api_FolderItem_c_Zalsabex_Broker_Api_FolderItem_c_Zalsabex_Client_Models_FolderItemFocus_c_Zalsabex_Broker_Api_VirtualFolderItemQuery_l {
  /// <summary>
  /// Focus is exposed read-only. There is no setter in this adapter, so the host cannot replace the
  /// focus object through it.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_focus(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.FolderItem, Zalsabex.Broker.Api.FolderItem, Zalsabex.Client.Models.FolderItemFocus, Zalsabex.Broker.Api.VirtualFolderItemQuery>)self).property_focus);
  
  /// <summary>
  /// The parameter is Action&lt;VirtualBrowserBase&gt;, the same delegate type used for the Changed
  /// wiring. Naming any other delegate type makes the lookup yield null.
  /// </summary>
  public static System.Reflection.MethodBase[] method_unregister_on_refresh() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.FolderItem, Zalsabex.Broker.Api.FolderItem, Zalsabex.Client.Models.FolderItemFocus, Zalsabex.Broker.Api.VirtualFolderItemQuery>).GetMethod("method_unregister_on_refresh", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>) }, null) };

  
  /// <summary>
  /// Resolved with the same signature and flags as the unregister lookup; the two differ only by
  /// name.
  /// </summary>
  public static System.Reflection.MethodBase[] method_register_on_refresh() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.FolderItem, Zalsabex.Broker.Api.FolderItem, Zalsabex.Client.Models.FolderItemFocus, Zalsabex.Broker.Api.VirtualFolderItemQuery>).GetMethod("method_register_on_refresh", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>) }, null) };

  
  /// <summary>
  /// Selected items are delivered through an Action&lt;IList&lt;FolderItem&gt;&gt; callback. The
  /// element type in the lookup has to match the model method's declared parameter exactly.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_selected_items() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.FolderItem, Zalsabex.Broker.Api.FolderItem, Zalsabex.Client.Models.FolderItemFocus, Zalsabex.Broker.Api.VirtualFolderItemQuery>).GetMethod("method_get_selected_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.FolderItem>>) }, null) };

  
  /// <summary>
  /// Same Changed wiring as the Zenvenex browsers: the host's Handler1 is bound to the folder browser's
  /// Changed event.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding host, object self)
    => ((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.FolderItem, Zalsabex.Broker.Api.FolderItem, Zalsabex.Client.Models.FolderItemFocus, Zalsabex.Broker.Api.VirtualFolderItemQuery>)self).Changed += (System.Action<Zalsabex.Client.Models.VirtualBrowserBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>), host, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  
  /// <summary>
  /// Removes one Handler1 delegate bound to this host. Delegate equality compares target and
  /// method, so the freshly created delegate matches the one subscribe added.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding host, object self)
    => ((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.FolderItem, Zalsabex.Broker.Api.FolderItem, Zalsabex.Client.Models.FolderItemFocus, Zalsabex.Broker.Api.VirtualFolderItemQuery>)self).Changed -= (System.Action<Zalsabex.Client.Models.VirtualBrowserBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>), host, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  
}

/// <summary>
/// History browser adapter with read-only selection summaries only: no setters, methods or event
/// wiring. Unlike the folder adapter, it has per-service is_all flags and no contains_folders,
/// contains_tracks, identified or playable members.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualHistoryBrowser {
  /// <summary>
  /// Read from VirtualHistoryBrowser; the folder adapter has its own member of the same name.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_tags(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_tags);
  
  /// <summary>
  /// The three is_all flags are separate model properties. The adapter does not combine them into
  /// one value, so the host reads each one individually.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_is_all_kkbox(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_is_all_kkbox);
  
  public static Zendazo.Runtime.Value property_get_selection_is_all_qobuz(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_is_all_qobuz);
  
  public static Zendazo.Runtime.Value property_get_selection_is_all_tidal(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_is_all_tidal);
  
  /// <summary>
  /// Same hidden and not-hidden pair as on the folder adapter; both values come from the model and
  /// are not computed here.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_not_is_hidden_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_not_is_hidden_count);
  
  public static Zendazo.Runtime.Value property_get_selection_is_hidden_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_is_hidden_count);
  
  public static Zendazo.Runtime.Value property_get_selection_is_banned_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_is_banned_count);
  
  public static Zendazo.Runtime.Value property_get_selection_is_favorite_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_is_favorite_count);
  
  /// <summary>
  /// Exportable and editable counts are passed through unchanged, independent of the support flags
  /// below.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_exportable_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_exportable_count);
  
  public static Zendazo.Runtime.Value property_get_selection_editable_count(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_editable_count);
  
  /// <summary>
  /// Support flags are read as the model reports them, with no link to the counts above in this
  /// adapter.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_supports_add_to_library(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_supports_add_to_library);
  
  public static Zendazo.Runtime.Value property_get_selection_supports_export(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_supports_export);
  
  /// <summary>
  /// Local and library presence are separate flags, read the same way as on the folder adapter.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_selection_contains_local_items(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_contains_local_items);
  
  public static Zendazo.Runtime.Value property_get_selection_contains_library_items(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualHistoryBrowser)self).property_selection_contains_library_items);
  
}

/// <summary>
/// Adapts VirtualBrowser closed over HistoryPlay, HistoryPlayBase, HistoryFocus and
/// VirtualHistoryPlayQuery. It has the same members as the folder instance of VirtualBrowser with
/// only the type arguments changed, so a change to the shared members needs repeating in the other.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_VirtualBrowser_bt_4l_Zalsabex_Broker_Api_HistoryPlay_c_Zalsabex_Broker_Api_HistoryPlayBase_c_Zalsabex_Client_Models_HistoryFocus_c_Zalsabex_Broker_Api_VirtualHistoryPlayQuery_l {
  /// <summary>
  /// Focus is read-only here as well; the cast repeats all four type arguments, and any other
  /// combination throws InvalidCastException.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_focus(Zendazo.Runtime.Binding host, object self)
    => host.MakeDynamic(((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.HistoryPlay, Zalsabex.Broker.Api.HistoryPlayBase, Zalsabex.Client.Models.HistoryFocus, Zalsabex.Broker.Api.VirtualHistoryPlayQuery>)self).property_focus);
  
  /// <summary>
  /// Looks up the unregister method with an Action&lt;VirtualBrowserBase&gt; parameter, the
  /// delegate type shared with the Changed wiring.
  /// </summary>
  public static System.Reflection.MethodBase[] method_unregister_on_refresh() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.HistoryPlay, Zalsabex.Broker.Api.HistoryPlayBase, Zalsabex.Client.Models.HistoryFocus, Zalsabex.Broker.Api.VirtualHistoryPlayQuery>).GetMethod("method_unregister_on_refresh", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>) }, null) };

  
  /// <summary>
  /// Same signature as the unregister lookup, differing only by method name.
  /// </summary>
  public static System.Reflection.MethodBase[] method_register_on_refresh() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.HistoryPlay, Zalsabex.Broker.Api.HistoryPlayBase, Zalsabex.Client.Models.HistoryFocus, Zalsabex.Broker.Api.VirtualHistoryPlayQuery>).GetMethod("method_register_on_refresh", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>) }, null) };

  
  /// <summary>
  /// Here the callback list holds HistoryPlayBase, not HistoryPlay. The lookup must name
  /// IList&lt;HistoryPlayBase&gt;, because IList&lt;T&gt; is invariant and a list of HistoryPlay is
  /// a different parameter type.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_selected_items() => new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.HistoryPlay, Zalsabex.Broker.Api.HistoryPlayBase, Zalsabex.Client.Models.HistoryFocus, Zalsabex.Broker.Api.VirtualHistoryPlayQuery>).GetMethod("method_get_selected_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(System.Action<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistoryPlayBase>>) }, null) };

  
  /// <summary>
  /// Binds host.Handler1(object) as an Action&lt;VirtualBrowserBase&gt; on this browser's Changed
  /// event. A repeated call adds a second handler entry.
  /// </summary>
  public static void subscribe(Zendazo.Runtime.Binding host, object self)
    => ((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.HistoryPlay, Zalsabex.Broker.Api.HistoryPlayBase, Zalsabex.Client.Models.HistoryFocus, Zalsabex.Broker.Api.VirtualHistoryPlayQuery>)self).Changed += (System.Action<Zalsabex.Client.Models.VirtualBrowserBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>), host, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  
  /// <summary>
  /// Removes one matching Handler1 entry. Each subscribe needs its own unsubscribe, or the browser
  /// keeps the host referenced through the event.
  /// </summary>
  public static void unsubscribe(Zendazo.Runtime.Binding host, object self)
    => ((Zalsabex.Client.Models.VirtualBrowser<Zalsabex.Broker.Api.HistoryPlay, Zalsabex.Broker.Api.HistoryPlayBase, Zalsabex.Client.Models.HistoryFocus, Zalsabex.Broker.Api.VirtualHistoryPlayQuery>)self).Changed -= (System.Action<Zalsabex.Client.Models.VirtualBrowserBase>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.VirtualBrowserBase>), host, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
  
}
