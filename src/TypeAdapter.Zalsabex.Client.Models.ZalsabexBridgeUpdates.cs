/*
 * Presents the bridge update state (mode, status, progress, current and available version) to the
 * UI and resolves the commands that act on it: set mode, check, download and install with or
 * without relaunch, and relaunch alone. The state getters are read-only, so the binding layer can
 * change the mode only through SetUpdateMode. A Binding attached through subscribe is notified
 * whenever the model raises Changed.
 */
using Zendazo.Runtime;

/// <summary>
/// Adapter giving the UI binding layer typed access to ZalsabexBridgeUpdates; every member casts
/// arg1 to the model type, so passing any other object throws InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ZalsabexBridgeUpdates
{
    public static Value property_get_update_mode( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.ZalsabexBridgeUpdates) arg1 ).UpdateMode );
    }
    public static Value property_get_status( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.ZalsabexBridgeUpdates) arg1 ).Status );
    }
    public static Value property_get_progress( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.ZalsabexBridgeUpdates) arg1 ).Progress );
    }
    public static Value property_get_current_version( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.ZalsabexBridgeUpdates) arg1 ).CurrentVersion );
    }
    public static Value property_get_available_version( Binding arg0, object arg1 )
    {
        return arg0.MakeDynamic( ( ( global::Zalsabex.Client.Models.ZalsabexBridgeUpdates) arg1 ).AvailableVersion );
    }
    public static System.Reflection.MethodBase[] method_set_update_mode()
    {
        // SetUpdateMode is matched exactly as (string, Action), so both arguments must be
        // supplied; no one-argument overload is returned.
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.ZalsabexBridgeUpdates).GetMethod("SetUpdateMode", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(string),typeof(System.Action) }, null ) };
    }
    public static System.Reflection.MethodBase[] method_relaunch()
    {
        // Relaunch, DownloadAndInstallAndRelaunch, DownloadAndInstall and CheckForUpdates are each
        // looked up with an empty Type array, which matches only their parameterless forms; a
        // missing one leaves a null element.
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.ZalsabexBridgeUpdates).GetMethod("Relaunch", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{  }, null ) };
    }
    public static System.Reflection.MethodBase[] method_download_and_install_and_relaunch()
    {
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.ZalsabexBridgeUpdates).GetMethod("DownloadAndInstallAndRelaunch", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{  }, null ) };
    }
    public static System.Reflection.MethodBase[] method_download_and_install()
    {
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.ZalsabexBridgeUpdates).GetMethod("DownloadAndInstall", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{  }, null ) };
    }
    public static System.Reflection.MethodBase[] method_check_for_updates()
    {
        return new System.Reflection.MethodBase[]{ typeof(global::Zalsabex.Client.Models.ZalsabexBridgeUpdates).GetMethod("CheckForUpdates", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{  }, null ) };
    }
    public static void subscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.ZalsabexBridgeUpdates) arg1 ).Changed += ( System.Action<global::Zalsabex.Client.Models.ZalsabexBridgeUpdates> )System.Delegate.CreateDelegate( typeof(System.Action<global::Zalsabex.Client.Models.ZalsabexBridgeUpdates>), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
    public static void unsubscribe( Binding arg0, object arg1 )
    {
        ( ( global::Zalsabex.Client.Models.ZalsabexBridgeUpdates) arg1 ).Changed -= ( System.Action<global::Zalsabex.Client.Models.ZalsabexBridgeUpdates> )System.Delegate.CreateDelegate( typeof(System.Action<global::Zalsabex.Client.Models.ZalsabexBridgeUpdates>), arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{ typeof(object) }, null ) );
    }
}
