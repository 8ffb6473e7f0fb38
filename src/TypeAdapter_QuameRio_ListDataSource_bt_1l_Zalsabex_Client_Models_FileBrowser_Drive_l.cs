/// <summary>
/// Connects a ListDataSource of Drive items to a Zendazo scripting binding. The count and indexed
/// reads cast the untyped self to ListDataSource&lt;Drive&gt;, call the list, and wrap the result
/// with binding.MakeDynamic. Index lookups are handed back as reflected MethodBase arrays, and
/// change notifications reach the binding's Handler1 through subscribe and unsubscribe, which must
/// be paired on the same binding. Passing any other object as self throws InvalidCastException.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_FileBrowser_Drive_l
{
    public static global::Zendazo.Runtime.Value property_get_count(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        // The count is read at call time and boxed as an int, and nothing is cached, so a read
        // after the list changes gives the new count.
        return binding.MakeDynamic((global::System.Int32)((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FileBrowser.Drive>)self).property_count);
    }
    /// <summary>
    /// Resolves the instance member constmethod_index_of that takes exactly one Drive, public or
    /// not. GetMethod leaves null in the single slot when nothing matches and throws
    /// AmbiguousMatchException when several members match.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_index_of()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FileBrowser.Drive>).GetMethod("constmethod_index_of", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Client.Models.FileBrowser.Drive) }, null);
        return methods;
    }
    /// <summary>
    /// Builds a new one-element array on each call, so no caller shares the array with another
    /// caller.
    /// </summary>
    public static global::System.Reflection.MethodBase[] constmethod_index_of()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FileBrowser.Drive>).GetMethod("constmethod_index_of", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::Zalsabex.Client.Models.FileBrowser.Drive) }, null);
        return methods;
    }
    public static global::Zendazo.Runtime.Value subscript_get(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        // The argument is coerced to Int32 and then unboxed, which throws InvalidCastException
        // unless the coerced object is a boxed int. For example, with arg0 holding 2, the result
        // of the list's subscript_get(2) is cast to Drive and wrapped.
        return binding.MakeDynamic((global::Zalsabex.Client.Models.FileBrowser.Drive)((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FileBrowser.Drive>)self).subscript_get((global::System.Int32)binding.CoerceValue(arg0, typeof(global::System.Int32))));
    }
    /// <summary>
    /// Binds Handler1(object) on this binding instance into a DataSourceChangedDelegate and adds it
    /// to Changed. CreateDelegate throws if Handler1 is not found or its signature cannot bind to
    /// that delegate type.
    /// </summary>
    public static void subscribe(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FileBrowser.Drive>)self).Changed += (global::System.DataSourceChangedDelegate)global::System.Delegate.CreateDelegate(typeof(global::System.DataSourceChangedDelegate), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::System.Object) }, null));
    }
    /// <summary>
    /// A freshly built delegate still removes the one added by subscribe, because delegates with
    /// the same target and method compare equal. Two subscribe calls on one binding therefore need
    /// two unsubscribe calls.
    /// </summary>
    public static void unsubscribe(
        global::Zendazo.Runtime.Binding binding,
        object self
    )
    {
        ((global::QuameRio.ListDataSource<global::Zalsabex.Client.Models.FileBrowser.Drive>)self).Changed -= (global::System.DataSourceChangedDelegate)global::System.Delegate.CreateDelegate(typeof(global::System.DataSourceChangedDelegate), binding, typeof(global::Zendazo.Runtime.Binding).GetMethod("Handler1", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::System.Object) }, null));
    }
}
