/// <summary>
/// Adapter for a file-browser Drive, exposing read-only state and navigation methods. There are no
/// setters, so scripts cannot assign these properties.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_FileBrowser_Drive
{
    /// <summary>
    /// Each getter takes self as an untyped object and casts it to the file-browser Drive model, so
    /// passing any other object throws InvalidCastException before the binding is reached.
    /// </summary>
    public static global::Zendazo.Runtime.Value property_get_type(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // The cast to DriveType fixes the compile-time type that MakeDynamic receives, so the
        // overload chosen and the value's script-side type come from this cast rather than from
        // whatever Type is declared as in the model.
        return binding.MakeDynamic((global::Zalsabex.Broker.Api.DriveType)((global::Zalsabex.Client.Models.FileBrowser.Drive)self).Type);
    }
    public static global::Zendazo.Runtime.Value property_get_is_loading(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // IsLoading is read fresh on every script access, so the result reflects the model's state
        // at that moment rather than a cached copy in the adapter.
        return binding.MakeDynamic((global::System.Boolean)((global::Zalsabex.Client.Models.FileBrowser.Drive)self).IsLoading);
    }
    public static global::Zendazo.Runtime.Value property_get_has_default(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // Like the other boolean getters, the explicit Boolean cast makes MakeDynamic receive a
        // plain bool.
        return binding.MakeDynamic((global::System.Boolean)((global::Zalsabex.Client.Models.FileBrowser.Drive)self).HasDefault);
    }
    public static global::Zendazo.Runtime.Value property_get_files(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // Files is exposed with its static type set to ListDataSource of FileSystemEntry, so
        // scripts see the list data source type rather than a plain array or list.
        return binding.MakeDynamic((global::QuameRio.ListDataSource<global::Zalsabex.Broker.Api.FileSystemEntry>)((global::Zalsabex.Client.Models.FileBrowser.Drive)self).Files);
    }
    public static global::Zendazo.Runtime.Value property_get_error_loading(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // ErrorLoading is passed through as a string, with whatever value the model holds,
        // including null.
        return binding.MakeDynamic((global::System.String)((global::Zalsabex.Client.Models.FileBrowser.Drive)self).ErrorLoading);
    }
    public static global::Zendazo.Runtime.Value property_get_drive(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // The script name "drive" maps to BrokerDrive, the broker-side drive, not to this model
        // object.
        return binding.MakeDynamic((global::Zalsabex.Broker.Api.Drive)((global::Zalsabex.Client.Models.FileBrowser.Drive)self).BrokerDrive);
    }
    public static global::Zendazo.Runtime.Value property_get_current_directory(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // Unlike the other getters, CurrentDirectory is passed without a cast, so MakeDynamic
        // receives it at whatever type the model declares; changing that declaration changes what
        // scripts see without any edit here.
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.FileBrowser.Drive)self).CurrentDirectory);
    }
    public static global::Zendazo.Runtime.Value property_get_at_restricted_access(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // AtRestrictedAccess and AtHome are both passed as plain booleans in the same way as
        // IsLoading.
        return binding.MakeDynamic((global::System.Boolean)((global::Zalsabex.Client.Models.FileBrowser.Drive)self).AtRestrictedAccess);
    }
    public static global::Zendazo.Runtime.Value property_get_at_home(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        return binding.MakeDynamic((global::System.Boolean)((global::Zalsabex.Client.Models.FileBrowser.Drive)self).AtHome);
    }
    /// <summary>
    /// Navigation and refresh methods are handed back as MethodBase for the runtime to invoke, so
    /// their signatures here must track the model's.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_refresh()
    {
        // Each method_ function builds a one-slot array, so exactly one model method is bound per
        // script name and overloads with other signatures are not offered.
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // Public, NonPublic and Instance together let the lookup find Refresh whatever its access
        // level, but never a static one; the empty Type array matches only a parameterless
        // overload, and GetMethod returns null when none matches.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.Drive).GetMethod("Refresh", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { }, null);
        return methods;
    }
    public static global::System.Reflection.MethodBase[] method_new_folder()
    {
        // Same one-slot pattern as method_refresh; only the two-parameter overload described below
        // is bound.
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // NewFolder takes a name and a callback receiving a string and the created
        // FileSystemEntry, so results arrive asynchronously through that callback.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.Drive).GetMethod("NewFolder", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[]
                                                                                                                                                                              {
            typeof(global::System.String),
            typeof(global::System.Action<global::System.String, global::Zalsabex.Broker.Api.FileSystemEntry>)
        }, null);
        // If NewFolder's parameter list no longer matches both types exactly, GetMethod finds
        // nothing and slot 0 holds null.
        return methods;
    }
    public static global::System.Reflection.MethodBase[] method_init()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // Init is looked up with an empty parameter list, so an Init overload that takes arguments
        // would not be picked up.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.Drive).GetMethod("Init", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { }, null);
        return methods;
    }
    public static global::System.Reflection.MethodBase[] method_cd_up()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // CdUp takes an Int32 argument. The lookup fails if the model changes that parameter type.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.Drive).GetMethod("CdUp", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::System.Int32) }, null);
        // The returned array holds only the Int32 overload of CdUp.
        return methods;
    }
    public static global::System.Reflection.MethodBase[] method_cd_root()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // CdRoot is bound by name with no parameters, using the same binding flags as the other
        // navigation lookups.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.Drive).GetMethod("CdRoot", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { }, null);
        return methods;
    }
    public static global::System.Reflection.MethodBase[] method_cd_default()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // CdDefault is likewise parameterless; has_default reads HasDefault as a separate property
        // and does not affect this lookup.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.Drive).GetMethod("CdDefault", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { }, null);
        return methods;
    }
    public static global::System.Reflection.MethodBase[] method_cd()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // Cd takes a FileSystemEntry, so scripts navigate by entry rather than by path string.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.FileBrowser.Drive).GetMethod("Cd", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Broker.Api.FileSystemEntry) }, null);
        // The returned array holds only the FileSystemEntry overload of Cd; overloads with other
        // parameter types are not offered to scripts.
        return methods;
    }
}
