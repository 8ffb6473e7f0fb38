/*
 * Exposes a Root to the Zendazo runtime. Its protocol getters delegate to static helpers on
 * Zalsabex.Client.brooexposure_BROKERRoot, and TestRemoteCoreConnection is located by reflection.
 */
using System;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_Root {

	public static Zendazo.Runtime.Value property_get_protocol_hash(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERRoot.property_get_protocol_hash((Zalsabex.Broker.Api.Root)that));
	}

	public static Zendazo.Runtime.Value property_get_protocol_version(Zendazo.Runtime.Binding binding,  object that) {
		return binding.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERRoot.property_get_protocol_version((Zalsabex.Broker.Api.Root)that));
	}

	/// <summary>
	/// Returns a one-element array. GetMethod matches an instance method of any visibility that
	/// takes a single string, and yields null inside the array if none matches.
	/// </summary>
	public static System.Reflection.MethodBase[] method_test_remote_core_connection() {
		return new System.Reflection.MethodBase[] {
			(System.Reflection.MethodBase)typeof(Zalsabex.Broker.Api.Root).GetMethod("TestRemoteCoreConnection", System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance, null,  new Type[] {typeof(string)}, null)
		};
	}

}
