/*
 * Maps AutocompleteParameters fields to exposed names, and adds a setter that takes a whole
 * profile but stores only its ProfileId on the parameters.
 */
using System.Diagnostics.CodeAnalysis;

using Base;
using Zalsabex.Broker.Api;

using Zendazo;

namespace Zalsabex.Client {
[ExposeProperty("include_hidden", "IncludeHidden")]
[ExposeProperty("terms", "Terms")]
[ExposeProperty("max_count", "MaxCount")]
[Extension(typeof(Zalsabex.Broker.Api.AutocompleteParameters))]
public static class brooexposure_BROKERAutocompleteParameters {
	public static void property_set_profile(Zalsabex.Broker.Api.AutocompleteParameters o, Zalsabex.Broker.Api.Profile p) {o.ProfileId = p.ProfileId; }
} // static class

} // namespace
