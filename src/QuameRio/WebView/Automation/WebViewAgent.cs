using System;
using Newtonsoft.Json.Linq;

namespace QuameRio.WebView.Automation;

/// <summary>Strict narrowing helpers: each returns the token's value only when it is a
/// JSON value of exactly that type, and null otherwise.</summary>
internal static class Shape
{
    /// <summary>
    /// Each helper returns null for a missing token, a JSON null, or a value of any other type. Num
    /// accepts integers and floats, so 3 and 3.0 both give 3.0.
    /// </summary>
    public static string Str(JToken? t) =>
        t is JValue v && v.Type == JTokenType.String ? (string)v! : null!;

    public static bool? Bool(JToken? t) =>
        t is JValue v && v.Type == JTokenType.Boolean ? (bool?)v : null;

    public static double? Num(JToken? t) =>
        t is JValue v && (v.Type == JTokenType.Integer || v.Type == JTokenType.Float)
            ? (double?)v
            : null;
}

/// <summary>
/// Composes the boot script that installs the automation agent in a surface, either in the
/// page world or in an isolated world. The host supplies the JavaScript that posts a
/// message out and, optionally, the code that hooks up inbound messages, so this class has
/// no dependency on any concrete backend.
/// </summary>
public static class WebViewAgentBoot
{
	/// <summary>
	/// Names of the two hooks the agent uses: the one that installs the inbound receive
	/// closure, and the one that posts a message to the host.
	/// </summary>
	public const string InstallInboundHook = "__zalsabexAutomationInstallInbound";
	public const string PostHook = "__zalsabexAutomationPost";

	/// <summary>Two boots from the same inputs: the plain one and the catch-up one.</summary>
	public static (string page, string catchUp) ComposePair(
		string? postExpression,
		string? agentJs,
		World world,
		string? receiveHook = null)
		=> (
			Compose(postExpression, agentJs, world, receiveHook),
			Compose(postExpression, agentJs, world, receiveHook, catchUp: true));

	/// <param name="catchUp">Passed to the agent as its catch-up flag.</param>
	public static string Compose(
		string? postExpression,
		string? agentJs,
		World world,
		string? receiveHook = null,
		bool catchUp = false)
	{
		// Both inputs are checked before anything is composed, so a bad host fails here rather
		// than inside the page.
		if (string.IsNullOrEmpty(postExpression))
			throw new ArgumentException("a host with no way to post cannot run the agent",
				nameof(postExpression));
		if (string.IsNullOrEmpty(agentJs))
			throw new ArgumentException("there is no agent to boot", nameof(agentJs));

		// The host's receive hook, if any, becomes the body of the inbound installer.
		var install = "function (RECEIVE) { "
			+ (string.IsNullOrEmpty(receiveHook) ? "" : receiveHook)
			+ " }";

		// The agent runs inside a function with four parameters. POST runs the host's post
		// expression on a message j. INSTALL_INBOUND is the installer built above. CATCH_UP is the
		// flag for this boot. WALK_DEPTH is fixed at 60. Both window flags are true only in the
		// page world. Each flag is set inside try, so a failed assignment does not stop the agent
		// from loading.
		return
			"(function (POST, INSTALL_INBOUND, CATCH_UP, WALK_DEPTH) {\n"
			+ "try { window.__zalsabexAutomationHooksConsole = "
			+ (world == World.Page ? "true" : "false") + "; } catch (e) { }\n"
			+ "try { window.__zalsabexAutomationPageWorld = "
			+ (world == World.Page ? "true" : "false") + "; } catch (e) { }\n"
			+ agentJs + "\n"
			+ "}(function (j) { " + postExpression + " }, "
			+ install + ", "
			+ (catchUp ? "true" : "false") + ", "
			+ 60 + "));\n";
	}

	/// <summary>
	/// Page-world console forwarding: sets the page's console post hook from the host's post
	/// expression, then runs the console script.
	/// </summary>
	public static string ComposePageConsole(string? postExpression, string? consoleJs)
	{
		if (string.IsNullOrEmpty(postExpression))
			throw new ArgumentException("a host with no way to post cannot forward a console",
				nameof(postExpression));
		if (string.IsNullOrEmpty(consoleJs))
			throw new ArgumentException("there is no console script to boot", nameof(consoleJs));
		// The hook assignment is wrapped in try, so the console script still runs if the
		// assignment throws.
		return
			"try { window.__zalsabexConsolePost = function (j) { " + postExpression + " }; } catch (e) { }\n"
			+ consoleJs;
	}

	public enum World { Page, Isolated }

}
