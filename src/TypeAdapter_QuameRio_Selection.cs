/*
 * Exposes a QuameRio.Selection to scripts. The first, type and count values are read and wrapped
 * by binding.MakeDynamic. remove, add and clear are resolved by reflection into MethodBase arrays
 * that the runtime chooses from when a script calls them. No setters or event hooks exist, so
 * scripts cannot assign these properties.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using QuameRio;
public static class TypeAdapter_QuameRio_Selection
{
    public static Value property_get_first(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.Selection)boxedThis).property_first);
    }
    public static Value property_get_type(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.Selection)boxedThis).property_type);
    }
    public static Value property_get_count(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.Selection)boxedThis).property_count);
    }
    /// <summary>
    /// Offers a single candidate: the instance method_remove that takes one object.
    /// </summary>
    public static MethodBase[] method_remove()
    {
	Type typeof_this = typeof(QuameRio.Selection);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("method_remove", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null);
	return methods;
    }
    /// <summary>
    /// Lists two overloads, method_add(object) and method_add(object, string), so either call shape
    /// has a candidate. A slot stays null if its overload is missing.
    /// </summary>
    public static MethodBase[] method_add()
    {
	Type typeof_this = typeof(QuameRio.Selection);
	MethodBase[] methods = new MethodBase[2];
	methods[0] = typeof_this.GetMethod("method_add", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null);
	methods[1] = typeof_this.GetMethod("method_add", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object), typeof(string) }, null);
	return methods;
    }
    public static MethodBase[] method_clear()
    {
	Type typeof_this = typeof(QuameRio.Selection);
	MethodBase[] methods = new MethodBase[1];
	// The empty Type array matches only a parameterless method_clear.
	methods[0] = typeof_this.GetMethod("method_clear", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null);
	return methods;
    }
}
