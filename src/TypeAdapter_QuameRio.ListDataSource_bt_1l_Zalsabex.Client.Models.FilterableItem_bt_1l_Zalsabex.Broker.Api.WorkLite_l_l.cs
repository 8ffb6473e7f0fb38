/*
 * Adapts a QuameRio ListDataSource of FilterableItem<WorkLite> for the Zendazo runtime. The getter
 * and indexer cast the untyped receiver to that concrete list type and pass the result through
 * binding.MakeDynamic. The method entries return reflected MethodBase arrays rather than invoking
 * anything. subscribe and unsubscribe attach Binding.Handler1 to the source's Changed event and
 * detach it again. Nothing is cached, so every call repeats its cast or its reflection lookup.
 */
using System;

using QuameRio;
using Zendazo.Runtime;

using Zalsabex.Broker.Api;

public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Client_Models_FilterableItem_bt_1l_Zalsabex_Broker_Api_WorkLite_l_l
{
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>>)this_).property_count);
    }
    /// <summary>
    /// This entry and constmethod_index_of below resolve the same member: constmethod_index_of,
    /// taking one FilterableItem&lt;WorkLite&gt;. GetMethod returns null when nothing matches, so
    /// the single element can be null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_index_of() {
        return new System.Reflection.MethodBase[] { typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>) }, null) };
    }
    public static System.Reflection.MethodBase[] constmethod_index_of() {
        return new System.Reflection.MethodBase[] { typeof(QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>>).GetMethod("constmethod_index_of", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>) }, null) };
    }
    /// <summary>
    /// The index is coerced toward Int32 and then unboxed with (int), so CoerceValue must produce a
    /// boxed int. No range check is made here.
    /// </summary>
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, object this_, Zendazo.Runtime.Value index_) {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>>)this_).subscript_get((int)binding.CoerceValue(index_, typeof(Int32))));
    }
    /// <summary>
    /// The delegate is bound to this binding instance around Handler1(object). If Handler1 is not
    /// found, GetMethod yields null and Delegate.CreateDelegate throws ArgumentNullException. Two
    /// subscribe calls add the handler twice.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object this_) {
        ((QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>>)this_).Changed += (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal relies on delegate equality. A new delegate with the same binding target and
    /// Handler1 method equals the one subscribe added, so one unsubscribe undoes one subscribe.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object this_) {
        ((QuameRio.ListDataSource<Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>>)this_).Changed -= (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(object) }, null));
    }
}
