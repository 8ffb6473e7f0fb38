/*
 * Exposes a cancel-handler args object: scripts can read the object itself and reach the reset
 * method declared on this args type.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_InputWidget_p_cancelhandlerargs
{
	public static Zendazo.Runtime.Value property_get_self(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget.cancelhandlerargs)r).property_self);
	}
	public static MethodBase[] method_reset()
	{
		return new MethodBase[] { typeof(QuameRio.InputWidget.cancelhandlerargs).GetMethod("method_reset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
}
