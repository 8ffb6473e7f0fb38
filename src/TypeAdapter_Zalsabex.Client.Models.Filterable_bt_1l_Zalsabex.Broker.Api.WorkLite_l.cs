/*
 * Exposes a Filterable<WorkLite> to the Zendazo runtime. Getters cast the untyped receiver and
 * wrap Items and CanInvert through binding.MakeDynamic. The method entries return reflected
 * MethodBase arrays for IsSelected, IsRequired, Select, Invert, Deselect and Clear.
 * subscribe/unsubscribe connect Binding.Handler1 to the Changed event. Only IsSelected and
 * IsRequired have both method_ and constmethod_ entries; the other four have only a method_ entry.
 */
using System;

using Zendazo.Runtime;

using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Client_Models_Filterable_bt_1l_Zalsabex_Broker_Api_WorkLite_l
{
    /// <summary>
    /// A receiver that is not a Filterable&lt;WorkLite&gt; makes the cast throw
    /// InvalidCastException, and a null receiver throws NullReferenceException.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_items(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>)this_).Items);
    }
    /// <summary>
    /// CanInvert is only read here; nothing in this adapter checks it when the Invert entry is
    /// resolved.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_can_invert(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>)this_).CanInvert);
    }
    /// <summary>
    /// The lookup needs exactly one WorkLite parameter. If GetMethod finds nothing, its null is
    /// returned inside the one-element array.
    /// </summary>
    public static System.Reflection.MethodBase[] method_is_selected() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>).GetMethod("IsSelected", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.WorkLite) }, null) };
    }
    /// <summary>
    /// Resolves the same IsSelected(WorkLite) member as method_is_selected, repeating the
    /// reflection lookup on each call.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_is_selected() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>).GetMethod("IsSelected", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.WorkLite) }, null) };
    }
    /// <summary>
    /// IsRequired is matched with the same single-WorkLite signature and has a constmethod_ twin
    /// below.
    /// </summary>
    public static System.Reflection.MethodBase[] method_is_required() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>).GetMethod("IsRequired", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.WorkLite) }, null) };
    }
    public static System.Reflection.MethodBase[] constmethod_is_required() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>).GetMethod("IsRequired", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.WorkLite) }, null) };
    }
    /// <summary>
    /// Select, Invert and Deselect are each matched only with one WorkLite parameter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_select() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>).GetMethod("Select", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.WorkLite) }, null) };
    }
    /// <summary>
    /// Because Invert is looked up with a WorkLite parameter, an Invert overload with no parameters
    /// would not be matched.
    /// </summary>
    public static System.Reflection.MethodBase[] method_invert() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>).GetMethod("Invert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.WorkLite) }, null) };
    }
    public static System.Reflection.MethodBase[] method_deselect() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>).GetMethod("Deselect", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Broker.Api.WorkLite) }, null) };
    }
    /// <summary>
    /// Clear is matched only as a parameterless method, because of the empty Type array.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>).GetMethod("Clear", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] {  }, null) };
    }
    /// <summary>
    /// The delegate is bound to this binding instance around Handler1(object). If Handler1 is
    /// missing, CreateDelegate throws ArgumentNullException.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object this_) {
        ((Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>)this_).Changed += (System.Action<Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// An equal delegate is rebuilt for removal, so each unsubscribe cancels one prior subscribe.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object this_) {
        ((Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>)this_).Changed -= (System.Action<Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.Filterable<Zalsabex.Broker.Api.WorkLite>>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
    }
}
