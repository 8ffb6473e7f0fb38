/*
 * Subscription hooks for FlickableBase whose bodies are empty, so binding to it attaches and
 * detaches no event handlers.
 */
using QuameRio;
using Zendazo.Runtime;
using RonStatic = @QuameRio.FlickableBase;
using RonValue = @QuameRio.FlickableBase;

public static class TypeAdapter_QuameRio_FlickableBase
{
	public static void subscribe(Binding binding, object target) {
	}
	public static void unsubscribe(Binding binding, object target) {
	}
}
