/*
 * Exposes a change-handler args object. Scripts can read the object itself and its text, and can
 * reach the reset method declared on this args type.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_InputWidget_p_changehandlerargs
{
	public static Zendazo.Runtime.Value property_get_self(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget.changehandlerargs)r).property_self);
	}
	public static Zendazo.Runtime.Value property_get_text(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget.changehandlerargs)r).property_text);
	}
	/// <summary>
	/// As with the other handler args, only a parameterless reset method on changehandlerargs is
	/// matched.
	/// </summary>
	public static MethodBase[] method_reset()
	{
		return new MethodBase[] { typeof(QuameRio.InputWidget.changehandlerargs).GetMethod("method_reset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
}
