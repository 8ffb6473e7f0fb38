/*
 * Exposes ClientData's Data, Put and Delete, and adds key lookup and an entry count over its Data
 * map.
 */
using System.Diagnostics.CodeAnalysis;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeMethod("put", "Put")]
[ExposeMethod("delete", "Delete")]
[ExposeProperty("data", "Data")]
[Extension(typeof(Zalsabex.Broker.Api.ClientData))]
public static class brooexposure_BROKERBrokerClientData {
	/// <summary>
	/// A missing key yields null instead of throwing.
	/// </summary>
	public static object subscript_get(Zalsabex.Broker.Api.ClientData cd, string key) {
		string v;
		if(cd.Data.TryGetValue(key, out v))
			return v;
		return null;
	}

	public static int property_get_count(Zalsabex.Broker.Api.ClientData cd) { return cd.Data.Count; }
} // static class

} // namespace
