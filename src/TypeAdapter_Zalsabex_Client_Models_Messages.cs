/*
 * Adapts the Messages model for scripts. Count is read through MakeDynamic, and dismiss_all is
 * resolved by reflection to the parameterless DismissAll method. subscribe and unsubscribe attach
 * or detach the binding's Handler1 on the model's Changed event, using DataSourceChangedDelegate,
 * the same delegate type the list data source adapters use.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client.Models;
public static class TypeAdapter_Zalsabex_Client_Models_Messages
{
    public static Value property_get_count(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.Messages)boxedThis).Count);
    }
    /// <summary>
    /// The reflected name is DismissAll rather than a method_ or constmethod_ prefixed name, and
    /// the empty Type array allows only its parameterless form.
    /// </summary>
    public static MethodBase[] method_dismiss_all()
    {
	Type typeof_this = typeof(Zalsabex.Client.Models.Messages);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("DismissAll", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
	return methods;
    }
    public static void subscribe(Binding binding, object boxedThis)
    {
        ((Zalsabex.Client.Models.Messages)boxedThis).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal relies on delegate equality by target and method, so it detaches only the handler
    /// added for this same binding.
    /// </summary>
    public static void unsubscribe(Binding binding, object boxedThis)
    {
        ((Zalsabex.Client.Models.Messages)boxedThis).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), binding, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    }
}
