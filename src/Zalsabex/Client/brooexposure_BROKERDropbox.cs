/*
 * Exposes Dropbox login state and authentication members, and adds asynchronous calls that fetch
 * an authentication URL and submit an authorization code.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeProperty("login_status", "LoginStatus")]
[ExposeProperty("username", "Username")]
[ExposeProperty("authentication", "Authentication")]
[ExposeMethod("clear_authentication", "ClearAuthentication")]
[ExposeMethod("retry_authentication", "RetryAuthentication")]
[ExposeMethod("port_select_mode", "PortSelectMode")]
[Extension(typeof(Zalsabex.Broker.Api.Dropbox))]
public static class brooexposure_BROKERDropbox {
	/// <summary>
	/// A failed lookup gives the callback null instead of a URL, so callers test for null rather
	/// than read an error.
	/// </summary>
	public static void method_get_authentication_url(Zalsabex.Broker.Api.Dropbox o, Action<string> cb) { o.GetAuthenticationUrl(x => cb(x.IsSuccess ? x.Value : null)); }
	public static void method_authenticate(Zalsabex.Broker.Api.Dropbox o, string code, Action<string> cb) { o.Authenticate(code, result=> cb(result.Status.ToString())); }
} // static class

} // namespace
