/*
 * Adapts Bit for the runtime. Getters wrap Name and IsSet through MakeDynamic, and the method
 * entries resolve static helpers on the brooexposure_Bit class. Subscribe and unsubscribe attach
 * and detach the binding's Handler1 on the Bit's Changed event. Removal only works when it is
 * given the same binding instance that was used to subscribe.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.BitsManagement;
using BrooExposure = Zalsabex.Client.RootBase.brooexposure_Bit;
using RonStatic = Zalsabex.BitsManagement.Bit;
using RonValue = Zalsabex.BitsManagement.Bit;

public static class TypeAdapter_Zalsabex_BitsManagement_Bit
{
	public static Value property_get_name(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).Name);
	}
	public static Value property_get_is_set(Binding binding, object target) {
		return binding.MakeDynamic(((RonValue)target).IsSet);
	}
	/// <summary>
	/// The helper is static and takes the Bit plus an Action&lt;Bit&gt; callback; the signature
	/// must match exactly or the array holds null.
	/// </summary>
	public static MethodBase[] method_on_changed() {
		return(new MethodBase[] {typeof(BrooExposure).GetMethod("method_on_changed", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(RonValue), typeof(System.Action<RonValue>)}, null)});;
	}
	public static MethodBase[] method_get() {
		// Both get entries resolve to constmethod_get(Bit, object), so the method and const forms
		// share one implementation.
		return(new MethodBase[] {typeof(BrooExposure).GetMethod("constmethod_get", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(RonValue), typeof(object)}, null)});;
	}
	public static MethodBase[] constmethod_get() {
		return(new MethodBase[] {typeof(BrooExposure).GetMethod("constmethod_get", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] {typeof(RonValue), typeof(object)}, null)});;
	}
	/// <summary>
	/// The delegate is closed over this binding and bound to its instance Handler1, which is looked
	/// up as taking a single object parameter.
	/// </summary>
	public static void subscribe(Binding binding, object target) {
		((RonValue)target).Changed+=(System.Action<RonValue>)Delegate.CreateDelegate(typeof(System.Action<RonValue>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object)}, null));
	}
	/// <summary>
	/// A new delegate over the same binding and method compares equal to the one added in
	/// subscribe, so -= removes it; with a different binding instance nothing is removed.
	/// </summary>
	public static void unsubscribe(Binding binding, object target) {
		((RonValue)target).Changed-=(System.Action<RonValue>)Delegate.CreateDelegate(typeof(System.Action<RonValue>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object)}, null));
	}
}
