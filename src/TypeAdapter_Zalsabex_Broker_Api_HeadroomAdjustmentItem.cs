/*
 * Gives a Binding scope read access to a HeadroomAdjustmentItem's gain settings and clipping
 * indicator. It finds the static setters for gain and clipping on
 * brooexposure_BROKERHeadroomAdjustmentItem by reflection, and attaches or detaches the scope's
 * Handler1 on the item's Changed event. Property values are only read here; changes go through the
 * resolved methods, each of which takes the item, the new value and a callback taking a string.
 */
using System;
using Zalsabex.Broker.Api;
using System;
using Zalsabex.Client.Models;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_HeadroomAdjustmentItem
{

/// <summary>
/// Every getter casts _this, so passing any other type throws InvalidCastException before
/// MakeDynamic is reached.
/// </summary>
public static Value property_get_supports_gain_db(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.HeadroomAdjustmentItem) _this).SupportsGainDb);
}

public static Value property_get_supports_clipping_indicator(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.HeadroomAdjustmentItem) _this).SupportsClippingIndicator);
}

/// <summary>
/// MinGainDb, MaxGainDb and GainDbStep are passed through unchanged; no range or step check happens
/// in this class.
/// </summary>
public static Value property_get_min_gain_db(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.HeadroomAdjustmentItem) _this).MinGainDb);
}

public static Value property_get_max_gain_db(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.HeadroomAdjustmentItem) _this).MaxGainDb);
}

public static Value property_get_gain_db_step(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.HeadroomAdjustmentItem) _this).GainDbStep);
}

public static Value property_get_gain_db(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.HeadroomAdjustmentItem) _this).GainDb);
}

public static Value property_get_clipping_indicator(Zendazo.Runtime.Binding scope, object _this)
{
return scope.MakeDynamic(((Zalsabex.Broker.Api.HeadroomAdjustmentItem) _this).ClippingIndicator);
}
/// <summary>
/// The parameter types must match exactly. The gain is looked up as System.Double, so an overload
/// taking float or decimal would not be found and the array would hold null.
/// </summary>
public static System.Reflection.MethodBase[] method_set_gain_db() { 
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERHeadroomAdjustmentItem).GetMethod("method_set_gain_db", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.HeadroomAdjustmentItem), typeof (System.Double), typeof (System.Action<string>)}, null)}; }

public static System.Reflection.MethodBase[] method_set_clipping_indicator() { 
return new System.Reflection.MethodBase[] {typeof (Zalsabex.Client.Models.brooexposure_BROKERHeadroomAdjustmentItem).GetMethod("method_set_clipping_indicator", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static , null, new Type[] { typeof (Zalsabex.Broker.Api.HeadroomAdjustmentItem), typeof (System.Boolean), typeof (System.Action<string>)}, null)}; }

/// <summary>
/// Handler1 is found on Binding by its single object parameter and bound to this scope; Action of
/// the item type can target it because the item is a reference type passed as object.
/// </summary>
public static void subscribe(Binding scope, object _this)
{
((Zalsabex.Broker.Api.HeadroomAdjustmentItem) _this).Changed += (Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

/// <summary>
/// Delegate equality compares target and method, so this new delegate removes one that subscribe
/// added earlier for the same scope.
/// </summary>
public static void unsubscribe(Zendazo.Runtime.Binding scope, object _this)
{
((Zalsabex.Broker.Api.HeadroomAdjustmentItem) _this).Changed -= (Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem> ) Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.HeadroomAdjustmentItem>), scope, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}

}
