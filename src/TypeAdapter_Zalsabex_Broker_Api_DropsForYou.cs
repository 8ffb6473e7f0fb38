/// <summary>
/// Exposes the broker DropsForYou object to the Zendazo runtime with a matched getter and setter
/// for each of six properties: Tracks, Headline, Count, ClumpLabel, ClumpKind and ClumpCount.
/// Getters wrap the property value with binding.MakeDynamic. Setters convert the incoming runtime
/// Value with binding.CoerceValue to the property's declared type, then cast and assign it. Every
/// member first casts the untyped target to DropsForYou.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DropsForYou
{
	/// <summary>
	/// Returns the Tracks list through MakeDynamic. The remaining getters follow the same pattern.
	/// </summary>
	public static Zendazo.Runtime.Value property_get_tracks( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.DropsForYou)target). Tracks );
	public static Zendazo.Runtime.Value property_get_headline( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.DropsForYou)target). Headline );
	public static Zendazo.Runtime.Value property_get_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.DropsForYou)target). Count );
	public static Zendazo.Runtime.Value property_get_clump_label( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.DropsForYou)target). ClumpLabel );
	public static Zendazo.Runtime.Value property_get_clump_kind( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.DropsForYou)target). ClumpKind );
	public static Zendazo.Runtime.Value property_get_clump_count( Zendazo.Runtime.Binding binding, object target ) 
		=> binding. MakeDynamic( ((Zalsabex.Broker.Api.DropsForYou)target). ClumpCount );
	
	/// <summary>
	/// Coerces the value to IList&lt;DropGapTrack&gt; before assigning it. A coerced result of
	/// another type throws InvalidCastException, and Tracks is not changed.
	/// </summary>
	public static void property_set_tracks( Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value )
		=> ((Zalsabex.Broker.Api.DropsForYou)target). Tracks = (System.Collections.Generic.IList<Zalsabex.Broker.Api.DropGapTrack>)binding. CoerceValue( value, typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.DropGapTrack>));
	/// <summary>
	/// Coerces the value to String; the ClumpLabel and ClumpKind setters below do the same.
	/// </summary>
	public static void property_set_headline( Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value )
		=> ((Zalsabex.Broker.Api.DropsForYou)target). Headline = (System.String)binding. CoerceValue( value, typeof(System.String));
	/// <summary>
	/// Unboxes the coerced value as Int32. A null or non-Int32 result throws instead of setting
	/// Count.
	/// </summary>
	public static void property_set_count( Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value )
		=> ((Zalsabex.Broker.Api.DropsForYou)target). Count = (System.Int32)binding. CoerceValue( value, typeof(System.Int32));
	public static void property_set_clump_label( Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value )
		=> ((Zalsabex.Broker.Api.DropsForYou)target). ClumpLabel = (System.String)binding. CoerceValue( value, typeof(System.String));
	public static void property_set_clump_kind( Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value )
		=> ((Zalsabex.Broker.Api.DropsForYou)target). ClumpKind = (System.String)binding. CoerceValue( value, typeof(System.String));
	/// <summary>
	/// ClumpCount uses the same Int32 coercion and unboxing as Count.
	/// </summary>
	public static void property_set_clump_count( Zendazo.Runtime.Binding binding, object target, Zendazo.Runtime.Value value )
		=> ((Zalsabex.Broker.Api.DropsForYou)target). ClumpCount = (System.Int32)binding. CoerceValue( value, typeof(System.Int32));
	
}
