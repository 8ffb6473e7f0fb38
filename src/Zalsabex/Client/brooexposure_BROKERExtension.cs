/*
 * Exposes an API extension's identity, service and status fields, and adds authorize, pair,
 * deauthorize and settings calls that forward to the extension. Each call is asynchronous: the
 * extension reports through a callback. These wrappers turn its result into what the exposed side
 * takes, either a status name or a settings wrapper.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeProperty("needs_pairing", "NeedsPairing")]
[ExposeProperty("needs_authorization", "NeedsAuthorization")]
[ExposeProperty("unauthorized_services", "UnauthorizedServices")]
[ExposeProperty("is_enabled", "IsEnabled")]
[ExposeProperty("is_incompatible", "IsIncompatible")]
[ExposeProperty("missing_services", "MissingServices")]
[ExposeProperty("required_services", "RequiredServices")]
[ExposeProperty("optional_services", "OptionalServices")]
[ExposeProperty("provided_services", "ProvidedServices")]
[ExposeProperty("extension_id", "ExtensionId")]
[ExposeProperty("display_name", "DisplayName")]
[ExposeProperty("display_version", "DisplayVersion")]
[ExposeProperty("publisher", "Publisher")]
[ExposeProperty("email", "Email")]
[ExposeProperty("website", "Website")]
[ExposeProperty("ip_address", "IPAddress")]
[ExposeProperty("token", "Token")]
[ExposeProperty("supports_settings", "SupportsSettings")]
[ExposeProperty("status_message", "StatusMessage")]
[ExposeProperty("status_is_error", "StatusIsError")]
[Extension(typeof(Zalsabex.Broker.Api.ZalsabexApiExtension))]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public static class brooexposure_BROKERExtension {
	/// <summary>
	/// The callback receives the result status as its string name, as it also does for pair and
	/// deauthorize.
	/// </summary>
	public static void method_authorize(Zalsabex.Broker.Api.ZalsabexApiExtension o, Action<string> cb) { o.Authorize(result=>cb(result.Status.ToString())); }
	public static void method_pair(Zalsabex.Broker.Api.ZalsabexApiExtension o, Action<string> cb) { o.Pair(result=>cb(result.Status.ToString())); }
	public static void method_deauthorize(Zalsabex.Broker.Api.ZalsabexApiExtension o, Action<string> cb) { o.Deauthorize(result=>cb(result.Status.ToString())); }
	/// <summary>
	/// On failure, resultcb gets null and invalidatedcb goes unused. On success, invalidatedcb is
	/// handed, with the settings value, to a new BrooZalsabexApiSettings.
	/// </summary>
	public static void method_get_settings(Zalsabex.Broker.Api.ZalsabexApiExtension o, Action<BrooZalsabexApiSettings> resultcb, Action invalidatedcb) { o.GetSettings(result=>resultcb(result.IsSuccess ? new BrooZalsabexApiSettings(result.Value, invalidatedcb) : null)); }
} // static class

} // namespace
