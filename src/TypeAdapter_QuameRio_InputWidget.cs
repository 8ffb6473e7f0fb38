/*
 * Adapts InputWidget for scripts. Getters expose the changed flag, the value and the text. Setters
 * accept the empty text and the text, each converted to string through the binding. Lookups return
 * the reset, run-action, activate and deactivate methods by reflection. The text property has both
 * a getter and a setter, while the empty text has a setter only.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_InputWidget
{
	public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget)r).property_changed);
	}
	public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget)r).property_value);
	}
	public static Zendazo.Runtime.Value property_get_text(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget)r).property_text);
	}
	/// <summary>
	/// The script value is converted with CoerceValue to string before it is stored. The setter for
	/// the text property follows the same path.
	/// </summary>
	public static void property_set_empty_text(Zendazo.Runtime.Binding b, object r, Zendazo.Runtime.Value value)
	{
		((QuameRio.InputWidget)r).property_empty_text = (string)b.CoerceValue(value, typeof(string));
	}
	public static void property_set_text(Zendazo.Runtime.Binding b, object r, Zendazo.Runtime.Value value)
	{
		((QuameRio.InputWidget)r).property_text = (string)b.CoerceValue(value, typeof(string));
	}
	/// <summary>
	/// The reset method is matched only when it takes no parameters.
	/// </summary>
	public static MethodBase[] method_reset()
	{
		return new MethodBase[] { typeof(QuameRio.InputWidget).GetMethod("method_reset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
	/// <summary>
	/// This lookup returns a two-element array: the (bool, string) overload first, then the (bool)
	/// overload. Either slot holds null if that exact signature is not on InputWidget.
	/// </summary>
	public static MethodBase[] method_run_action()
	{
		return new MethodBase[] { typeof(QuameRio.InputWidget).GetMethod("method_run_action", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(bool), typeof(string) }, null), typeof(QuameRio.InputWidget).GetMethod("method_run_action", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(bool) }, null) };
	}
	public static MethodBase[] method_activate()
	{
		return new MethodBase[] { typeof(QuameRio.InputWidget).GetMethod("method_activate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
	public static MethodBase[] method_deactivate()
	{
		return new MethodBase[] { typeof(QuameRio.InputWidget).GetMethod("method_deactivate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
}
