/// <summary>
/// Routes a Zendazo binding's calls to a RevertPerformerEdit model. The discard and save lookups
/// hand back single-element MethodBase arrays that name the model's method_discard and method_save,
/// and the property and subscript accessors trade plain strings with the model. Every accessor
/// casts self to RevertPerformerEdit and coerces incoming Values with binding.CoerceValue before
/// calling the model.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_RevertPerformerEdit
{
    public static global::System.Reflection.MethodBase[] method_discard()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // The empty parameter list restricts the match to a method_discard that takes no
        // arguments.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.RevertPerformerEdit).GetMethod("method_discard", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { }, null);
        return methods;
    }
    public static global::System.Reflection.MethodBase[] method_save()
    {
        global::System.Reflection.MethodBase[] methods = new global::System.Reflection.MethodBase[1];
        // This lookup expects method_save to take exactly IList<PerformerBase>; a different
        // signature yields a null entry.
        methods[0] = (global::System.Reflection.MethodBase)typeof(global::Zalsabex.Client.Models.RevertPerformerEdit).GetMethod("method_save", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerBase>) }, null);
        return methods;
    }
    public static global::Zendazo.Runtime.Value property_get(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::System.String name
    )
    {
        // The string name is forwarded as received; only the model's answer is wrapped with
        // MakeDynamic.
        return binding.MakeDynamic((global::System.String)((global::Zalsabex.Client.Models.RevertPerformerEdit)self).property_get(name));
    }
    /// <summary>
    /// Only arg0 is coerced to string, and the call to the model happens after that conversion
    /// succeeds.
    /// </summary>
    public static void property_set(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::System.String name,
        global::Zendazo.Runtime.Value arg0
    )
    {
        ((global::Zalsabex.Client.Models.RevertPerformerEdit)self).property_set(name, (global::System.String)binding.CoerceValue(arg0, typeof(global::System.String)));
    }
    public static global::Zendazo.Runtime.Value subscript_get(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0
    )
    {
        // Unlike the named getter, this one takes its key as a Value and coerces it to string
        // first.
        return binding.MakeDynamic((global::System.String)((global::Zalsabex.Client.Models.RevertPerformerEdit)self).subscript_get((global::System.String)binding.CoerceValue(arg0, typeof(global::System.String))));
    }
    /// <summary>
    /// Key and value are coerced in order, and the model's subscript_set is called only after both
    /// have become strings.
    /// </summary>
    public static void subscript_set(
        global::Zendazo.Runtime.Binding binding,
        object self,
        global::Zendazo.Runtime.Value arg0,
        global::Zendazo.Runtime.Value arg1
    )
    {
        ((global::Zalsabex.Client.Models.RevertPerformerEdit)self).subscript_set((global::System.String)binding.CoerceValue(arg0, typeof(global::System.String)), (global::System.String)binding.CoerceValue(arg1, typeof(global::System.String)));
    }
}
