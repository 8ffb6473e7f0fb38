/*
 * Exposes the Mappings list of a GenreMappingEditInfo to the Zendazo runtime: reads wrap the list
 * with binding.MakeDynamic, and writes coerce the incoming Value to IList<GenreMappingInfo> and
 * assign it as the whole list.
 */
using System.Collections;
using System.Collections.Generic;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_GenreMappingEditInfo {

	public static Zendazo.Runtime.Value property_get_mappings(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)((Zalsabex.Broker.Api.GenreMappingEditInfo)that).Mappings);
	}

	public static void property_set_mappings(Zendazo.Runtime.Binding binding,  object that,  Zendazo.Runtime.Value value) {
		((Zalsabex.Broker.Api.GenreMappingEditInfo)that).Mappings = (System.Collections.Generic.IList<Zalsabex.Broker.Api.GenreMappingInfo>)binding.CoerceValue(value, typeof(System.Collections.Generic.IList<Zalsabex.Broker.Api.GenreMappingInfo>));
	}

}
