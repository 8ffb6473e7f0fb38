/*
 * Exposes the arguments of an InputWidget action handler to scripts. The object itself, whether
 * the action came from the keyboard, whether the input was submitted, and the text are read
 * through MakeDynamic. The args object's own reset method is also looked up.
 */
using System;
using System.Reflection;

public static class TypeAdapter_QuameRio_InputWidget_p_actionhandlerargs
{
	public static Zendazo.Runtime.Value property_get_self(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget.actionhandlerargs)r).property_self);
	}
	public static Zendazo.Runtime.Value property_get_by_keyboard(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget.actionhandlerargs)r).property_by_keyboard);
	}
	public static Zendazo.Runtime.Value property_get_submitted(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget.actionhandlerargs)r).property_submitted);
	}
	public static Zendazo.Runtime.Value property_get_text(Zendazo.Runtime.Binding b, object r)
	{
		return b.MakeDynamic(((QuameRio.InputWidget.actionhandlerargs)r).property_text);
	}
	/// <summary>
	/// The reset method is looked up on the nested actionhandlerargs type, not on InputWidget, so a
	/// script reset through this adapter acts on the args object.
	/// </summary>
	public static MethodBase[] method_reset()
	{
		return new MethodBase[] { typeof(QuameRio.InputWidget.actionhandlerargs).GetMethod("method_reset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {  }, null) };
	}
}
