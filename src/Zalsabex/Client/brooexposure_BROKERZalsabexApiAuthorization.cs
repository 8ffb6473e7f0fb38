/*
 * Exposes a stored extension authorization's identity, services and last connection details. It
 * adds a deauthorize call that forwards to the authorization and reports the result status back as
 * its string name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeProperty("extension_id", "ExtensionId")]
[ExposeProperty("display_name", "DisplayName")]
[ExposeProperty("display_version", "DisplayVersion")]
[ExposeProperty("publisher", "Publisher")]
[ExposeProperty("email", "Email")]
[ExposeProperty("website", "Website")]
[ExposeProperty("services", "Services")]
[ExposeProperty("last_ip_address", "LastIPAddress")]
[ExposeProperty("last_connected", "LastConnected")]
[ExposeProperty("extension", "Extension")]

[Extension(typeof(Zalsabex.Broker.Api.ZalsabexApiAuthorization))]
public static class brooexposure_BROKERZalsabexApiAuthorization {
	/// <summary>
	/// The callback gets the status name, never the result object itself.
	/// </summary>
	public static void method_deauthorize(Zalsabex.Broker.Api.ZalsabexApiAuthorization auth, Action<string> cb) { auth.Deauthorize(result=>cb(result.Status.ToString())); }
} // static class

} // namespace
