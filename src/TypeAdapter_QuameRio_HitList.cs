/*
 * Resolves HitList's has_widget method by reflection for the runtime, and both entries return the
 * same one-element array.
 */
using System;
using System.Reflection;
using QuameRio;
using Zendazo.Runtime;

public static class TypeAdapter_QuameRio_HitList
{
	public static MethodBase[] method_has_widget() {
		// The lookup requires an instance method taking exactly one Widget; GetMethod returns null
		// when none matches, which leaves a null element in the array.
		return(new MethodBase[] {typeof(HitList).GetMethod("constmethod_has_widget", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(QuameRio.Widget)}, null)});;
	}
	public static MethodBase[] constmethod_has_widget() {
		return(new MethodBase[] {typeof(HitList).GetMethod("constmethod_has_widget", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(QuameRio.Widget)}, null)});;
	}
}
