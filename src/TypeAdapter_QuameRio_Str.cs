/*
 * Gives scripts the value of a QuameRio.Str through property_value. Both get_value entry points
 * reflect the same instance constmethod_get_value(object) overload.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
public static class TypeAdapter_QuameRio_Str
{
    public static Value property_get_value(Binding binding, object boxedThis)
    {
        return binding.MakeDynamic(((QuameRio.Str)boxedThis).property_value);
    }
    /// <summary>
    /// Resolves to constmethod_get_value rather than to a method named method_get_value, exactly as
    /// the const variant below does.
    /// </summary>
    public static MethodBase[] method_get_value()
    {
	Type typeof_this = typeof(QuameRio.Str);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("constmethod_get_value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null);
	return methods;
    }
    public static MethodBase[] constmethod_get_value()
    {
	Type typeof_this = typeof(QuameRio.Str);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("constmethod_get_value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null);
	return methods;
    }
}
