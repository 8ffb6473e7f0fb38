/*
 * Exposes a ConvolutionItem to a Binding scope in three ways. Its FilterName is read through
 * scope.MakeDynamic. Its upload-filter and clear operations are found by reflection as static
 * methods of brooexposure_BROKERConvolutionItem. Its Changed event can be connected to and
 * detached from the scope's Handler1 method. Each subscribe needs a matching unsubscribe with the
 * same scope and item to detach the handler.
 */
using System;
using Zalsabex.Broker.Api;
using System;
using Zalsabex.Client.Models;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_ConvolutionItem
{

public static Value property_get_filter_name(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.ConvolutionItem) _this).FilterName);
}
/// <summary>
/// GetMethod matches the parameter list exactly: the item, an object and a callback taking the
/// parse result. If the name or types differ it returns null, and the one-element array then holds
/// null.
/// </summary>
public static System.Reflection.MethodBase[] method_upload_filter() { 
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERConvolutionItem).GetMethod("method_upload_filter", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.ConvolutionItem), typeof (System.Object), typeof (System.Action<Zalsabex.Broker.Api.ConvolutionFilterParseResult>)}, null)}; }

public static System.Reflection.MethodBase[] method_clear() { 
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERConvolutionItem).GetMethod("method_clear", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.ConvolutionItem), typeof (System.Action<string>)}, null)}; }

/// <summary>
/// The delegate is bound to the scope instance, so Handler1 receives the changed item as its object
/// argument; calling this twice adds the handler twice.
/// </summary>
public static void subscribe(Binding scope, object _this)
{
((Zalsabex.Broker.Api.ConvolutionItem) _this).Changed += (Action<Zalsabex.Broker.Api.ConvolutionItem> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.ConvolutionItem>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

/// <summary>
/// Removal works because a newly built delegate with the same target scope and method compares
/// equal to the added one; if none was added, nothing changes.
/// </summary>
public static void unsubscribe(Zendazo.Runtime.Binding scope, object _this)
{
((Zalsabex.Broker.Api.ConvolutionItem) _this).Changed -= (Action<Zalsabex.Broker.Api.ConvolutionItem> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.ConvolutionItem>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

}
