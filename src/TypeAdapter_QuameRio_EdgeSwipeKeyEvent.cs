/*
 * Static getters that cast the untyped target to EdgeSwipeKeyEvent and return its Position,
 * FromEdge or Distance wrapped by the binding's MakeDynamic.
 */
using QuameRio;
using Zendazo.Runtime;

public static class TypeAdapter_QuameRio_EdgeSwipeKeyEvent
{
	public static Value property_get_position(Binding binding, object target) {
		// A target of any other type fails the cast with InvalidCastException.
		return binding.MakeDynamic(((global::QuameRio.EdgeSwipeKeyEvent)target).Position);
	}
	public static Value property_get_from_edge(Binding binding, object target) {
		return binding.MakeDynamic(((global::QuameRio.EdgeSwipeKeyEvent)target).FromEdge);
	}
	public static Value property_get_distance(Binding binding, object target) {
		return binding.MakeDynamic(((global::QuameRio.EdgeSwipeKeyEvent)target).Distance);
	}
}
