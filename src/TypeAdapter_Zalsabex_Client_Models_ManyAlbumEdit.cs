/// <summary>
/// Exposes a ManyAlbumEdit model to a Zendazo binding through two reflected actions and
/// string-typed named and indexed accessors. The action methods return one-element MethodBase
/// arrays naming the model's own method_discard and method_save members for the caller to invoke.
/// The accessors cast self to ManyAlbumEdit, convert incoming Values to string with
/// binding.CoerceValue, and wrap string results with MakeDynamic.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_ManyAlbumEdit
{
    public static global::System.Reflection.MethodBase[] method_discard()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // The empty Type array matches only a parameterless method_discard on the model.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.ManyAlbumEdit).GetMethod("method_discard", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { }, null);
        return methods;
    }
    public static global::System.Reflection.MethodBase[] method_save()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // The lookup needs method_save to take exactly IList<AlbumBase>; with no such instance
        // member, the single slot is null.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.ManyAlbumEdit).GetMethod("method_save", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.AlbumBase>) }, null);
        return methods;
    }
    public static global::Zendazo.Runtime.Value property_get(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::System.String name
    )
    {
        // The name is passed to the model as the raw string given, without coercion.
        return binding.MakeDynamic((global::System.String)((global::Zalsabex.Client.Models.ManyAlbumEdit)self).property_get(name));
    }
    /// <summary>
    /// Only the value goes through CoerceValue; the name reaches the model's property_set
    /// unchanged.
    /// </summary>
    public static void property_set(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::System.String name,
        global::Zendazo.Runtime.Value arg0
    )
    {
        ((global::Zalsabex.Client.Models.ManyAlbumEdit)self).property_set(name, (global::System.String)binding.CoerceValue(arg0, typeof(global::System.String)));
    }
    public static global::Zendazo.Runtime.Value subscript_get(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        // The key arrives as a runtime Value and is converted to string before the model looks it
        // up.
        return binding.MakeDynamic((global::System.String)((global::Zalsabex.Client.Models.ManyAlbumEdit)self).subscript_get((global::System.String)binding.CoerceValue(arg0, typeof(global::System.String))));
    }
    /// <summary>
    /// Key and value are each coerced to string before the model's subscript_set is called, so if
    /// either conversion fails, that call never happens.
    /// </summary>
    public static void subscript_set(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0,
        global::Zendazo.Runtime.Value arg1
    )
    {
        ((global::Zalsabex.Client.Models.ManyAlbumEdit)self).subscript_set((global::System.String)binding.CoerceValue(arg0, typeof(global::System.String)), (global::System.String)binding.CoerceValue(arg1, typeof(global::System.String)));
    }
}
