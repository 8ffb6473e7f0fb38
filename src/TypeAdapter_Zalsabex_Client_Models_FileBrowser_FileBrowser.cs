/// <summary>
/// Adapts a FileBrowser model for a Zendazo scripting binding. Getters read the extension lists,
/// the Drives list source and the boolean switches and wrap them with binding.MakeDynamic. Setters
/// coerce the incoming Value to the property's CLR type and cast it before assigning, so a failed
/// conversion throws before the model changes. IsEntrySelectable, RemoveShare, Discard and AddShare
/// are returned as reflected MethodBase arrays for the caller to invoke. The model's Changed event
/// is forwarded to the binding by a subscribe and unsubscribe pair that must use the same binding.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FileBrowser_FileBrowser
{
    public static global::Zendazo.Runtime.Value property_get_excluded_file_extensions(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // The adapter hands the model's IList reference straight to MakeDynamic and makes no copy
        // of its own; the allowed-extensions getter works the same way.
        return binding.MakeDynamic((global::System.Collections.Generic.IList<global::System.String>)((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).ExcludedFileExtensions);
    }
    public static global::Zendazo.Runtime.Value property_get_enable_shares(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // Each boolean switch is read at call time and boxed, and the other enable getters below
        // follow the same pattern.
        return binding.MakeDynamic((global::System.Boolean)((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).EnableShares);
    }
    public static global::Zendazo.Runtime.Value property_get_enable_remote(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        return binding.MakeDynamic((global::System.Boolean)((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).EnableRemote);
    }
    public static global::Zendazo.Runtime.Value property_get_enable_local(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        return binding.MakeDynamic((global::System.Boolean)((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).EnableLocal);
    }
    public static global::Zendazo.Runtime.Value property_get_enable_dropbox(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        return binding.MakeDynamic((global::System.Boolean)((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).EnableDropbox);
    }
    public static global::Zendazo.Runtime.Value property_get_drives(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // Returns the Drives list source object itself; the ListDataSource<Drive> adapter handles
        // that type's count, indexing and Changed event.
        return binding.MakeDynamic((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FileBrowser.Drive>)((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).Drives);
    }
    public static global::Zendazo.Runtime.Value property_get_choose_directory(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        return binding.MakeDynamic((global::System.Boolean)((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).ChooseDirectory);
    }
    public static global::Zendazo.Runtime.Value property_get_allowed_file_extensions(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        return binding.MakeDynamic((global::System.Collections.Generic.IList<global::System.String>)((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).AllowedFileExtensions);
    }
    /// <summary>
    /// The Value is coerced to IList&lt;string&gt; and cast before the assignment. If the coerced
    /// object is some other type, InvalidCastException is thrown and the previous list stays in
    /// place.
    /// </summary>
    public static void property_set_excluded_file_extensions(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        ((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).ExcludedFileExtensions = (global::System.Collections.Generic.IList<global::System.String>)binding.CoerceValue(arg0, typeof(global::System.Collections.Generic.IList<global::System.String>));
    }
    /// <summary>
    /// The coerced object is unboxed to bool, so it must be a boxed Boolean. A null result throws
    /// NullReferenceException, and EnableShares keeps its old value.
    /// </summary>
    public static void property_set_enable_shares(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        ((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).EnableShares = (global::System.Boolean)binding.CoerceValue(arg0, typeof(global::System.Boolean));
    }
    /// <summary>
    /// Uses the same coercion and unboxing as the shares setter, so an exception here leaves
    /// EnableRemote unchanged.
    /// </summary>
    public static void property_set_enable_remote(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        ((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).EnableRemote = (global::System.Boolean)binding.CoerceValue(arg0, typeof(global::System.Boolean));
    }
    /// <summary>
    /// EnableLocal is written only after the coercion and unboxing succeed.
    /// </summary>
    public static void property_set_enable_local(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        ((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).EnableLocal = (global::System.Boolean)binding.CoerceValue(arg0, typeof(global::System.Boolean));
    }
    /// <summary>
    /// EnableDropbox is likewise assigned only once the Value has become a boxed Boolean.
    /// </summary>
    public static void property_set_enable_dropbox(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        ((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).EnableDropbox = (global::System.Boolean)binding.CoerceValue(arg0, typeof(global::System.Boolean));
    }
    /// <summary>
    /// ChooseDirectory follows the same rule: the conversion runs first, then the single
    /// assignment.
    /// </summary>
    public static void property_set_choose_directory(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        ((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).ChooseDirectory = (global::System.Boolean)binding.CoerceValue(arg0, typeof(global::System.Boolean));
    }
    /// <summary>
    /// Mirrors the excluded-extensions setter: the coerced object must be an IList&lt;string&gt;,
    /// or the assignment never happens.
    /// </summary>
    public static void property_set_allowed_file_extensions(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        ((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).AllowedFileExtensions = (global::System.Collections.Generic.IList<global::System.String>)binding.CoerceValue(arg0, typeof(global::System.Collections.Generic.IList<global::System.String>));
    }
    /// <summary>
    /// Matches IsEntrySelectable by name, by instance binding and by a single FileSystemEntry
    /// parameter. If no member fits, the one array slot holds null.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_is_entry_selectable()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.FileBrowser).GetMethod("IsEntrySelectable", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.FileSystemEntry) }, null);
        return methods;
    }
    /// <summary>
    /// Resolves the same member as method_is_entry_selectable but builds its own array, so the two
    /// methods share no storage.
    /// </summary>
    public static global::System.Reflection.MethodBase[] constmethod_is_entry_selectable()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.FileBrowser).GetMethod("IsEntrySelectable", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.FileSystemEntry) }, null);
        return methods;
    }
    /// <summary>
    /// RemoveShare must take exactly one Drive for this lookup to succeed.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_remove_share()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.FileBrowser).GetMethod("RemoveShare", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Client.Models.FileBrowser.Drive) }, null);
        return methods;
    }
    /// <summary>
    /// The empty Type array restricts the match to a parameterless Discard.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_discard()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.FileBrowser).GetMethod("Discard", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { }, null);
        return methods;
    }
    public static global::System.Reflection.MethodBase[] method_add_share()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // AddShare is matched on its full parameter list: four strings followed by an
        // Action<string, Drive>, in that order. Changing the count, order or type of any parameter
        // on the model makes this slot null.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.FileBrowser).GetMethod("AddShare", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[]
                                                                                                                                                                            {
            typeof(global::System.String),
            typeof(global::System.String),
            typeof(global::System.String),
            typeof(global::System.String),
            typeof(global::System.Action<global::System.String, global::Zalsabex.Client.Models.FileBrowser.Drive>)
        }, null);
        return methods;
    }
    /// <summary>
    /// Handler1 takes object while Changed is an Action&lt;FileBrowser&gt;. CreateDelegate accepts
    /// this because a reference-type parameter may be wider than the delegate's, so Handler1
    /// receives the FileBrowser argument passed when the event fires.
    /// </summary>
    public static void subscribe(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        ((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).Changed += (global::System.Action<global::Zalsabex.Client.Models.FileBrowser.FileBrowser>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Client.Models.FileBrowser.FileBrowser>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::System.Object) }, null));
    }
    /// <summary>
    /// Removal works with a newly created delegate because delegates built for the same binding and
    /// Handler1 compare equal. Each subscribe needs its own unsubscribe to detach fully.
    /// </summary>
    public static void unsubscribe(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        ((global::Zalsabex.Client.Models.FileBrowser.FileBrowser)self).Changed -= (global::System.Action<global::Zalsabex.Client.Models.FileBrowser.FileBrowser>)global::System.Delegate.CreateDelegate(typeof(global::System.Action<global::Zalsabex.Client.Models.FileBrowser.FileBrowser>), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::System.Object) }, null));
    }
}
