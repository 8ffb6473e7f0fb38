/*
 * Exposes remote access and network details, and adds port checks, port setting and display forms
 * of two addresses. All port text goes through one parser, so validation and setting accept
 * exactly the same inputs. A port is sent to the broker only after its text passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using Base;
using Utils = Base.Utils;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeProperty("is_supported", "IsSupported")]
[ExposeProperty("is_upnp_test_supported", "IsUpnpTestSupported")]
[ExposeProperty("current_port", "CurrentPort")]
[ExposeProperty("local_ip_address", "LocalIPAddress")]
[ExposeProperty("external_ip_address", "ExternalIPAddress")]
[ExposeProperty("router_external_ip_address", "RouterExternalIPAddress")]
[ExposeProperty("remote_access_status", "RemoteAccessStatus")]
[ExposeProperty("port_select_mode", "PortSelectMode")]
[ExposeProperty("reason_for_not_ready", "ReasonForNotReady")]
[ExposeProperty("tailscale_status", "TailscaleStatus")]
[Extension(typeof(Zalsabex.Broker.Api.Mobile))]
public static class brooexposure_BROKERMobile {
	private static readonly char[] _brackets = new[]{'[', ']'};

	public static void method_verify_port_forward(Zalsabex.Broker.Api.Mobile self, Action<string> cb) { self.VerifyPortForward(r=>cb(r.Status)); }

	/// <summary>
	/// Blank or null text succeeds with a null value, and 0 is accepted outside the range; other
	/// numbers must run from minval up to but not including maxval. With the port limits, "8080"
	/// gives 8080, "" gives null, and "80" and "65536" fail.
	/// </summary>
	private static bool TryParseInt(string rawvalue, int minval, int maxval, out int? value)
	{
		rawvalue = rawvalue == null ? "" : rawvalue.Trim();
		if (rawvalue == "")
		{
			value = null;
			return true;
		}
		int parsedvalue;
		if (Utils.TryParseInt(rawvalue, out parsedvalue))
		{
			if (parsedvalue == 0 || (parsedvalue >= minval && parsedvalue < maxval))
			{
				value = parsedvalue;
				return true;
			}
		}
		value = null;
		return false;
	}

	private const int MinCurrentPort = 1024;
	private const int MaxCurrentPort = 65536;

	public static bool method_validate_current_port(Zalsabex.Broker.Api.Mobile self, string s) { int? _; return TryParseInt(s, MinCurrentPort, MaxCurrentPort, out _); }
	public static void method_set_current_port(Zalsabex.Broker.Api.Mobile self, string port, Action<string> cb) {
		int? port_value;
		// Rejected text never reaches the broker; cb gets "InvalidArgument" directly.
		if (TryParseInt(port, MinCurrentPort, MaxCurrentPort, out port_value))
			self.SetCurrentPort(port_value, r=> {Log.WriteTrace("in set current port"); cb(r.Status); });
		else
			cb("InvalidArgument");
	}
	public static bool method_is_valid_port(Zalsabex.Broker.Api.Mobile self, string port) {
		int? _1;
		if (TryParseInt(port, MinCurrentPort, MaxCurrentPort, out _1))
				return true;
		return false;
	}
	/// <summary>
	/// Trims square brackets at both ends, so a bracketed IPv6 text loses its brackets.
	/// </summary>
	public static string property_get_external_ipv6_address(Zalsabex.Broker.Api.Mobile self) { return self.ExternalIPv6Address?.Trim(_brackets); }
	public static string property_get_physical_address(Zalsabex.Broker.Api.Mobile self) {
		if (self.PhysicalAddress == null)
			return null;
		// Cuts the text into two-character chunks and joins them with dashes, so "AABBCC" becomes
		// "AA-BB-CC".
		var split = new List<string>(Regex.Split(self.PhysicalAddress, "(?<=\\G.{2})", RegexOptions.Singleline)).Where(x => !string.IsNullOrEmpty(x)).ToList();
		return String.Join("-", split);
	}
} // static class

} // namespace
