/*
 * Declares, through attributes, three AutoCompleteParameters properties exposed under snake_case
 * names, plus a profile setter.
 */
using Zendazo;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;

namespace Eldelin.Client
{
	[Extension(typeof(AutoCompleteParameters))]
	[ExposeProperty("include_hidden", "IncludeHidden")]
	[ExposeProperty("terms", "Terms")]
	[ExposeProperty("max_count", "MaxCount")]
	public static class brooexposure_BROKERAutoCompleteParameters
	{
		#region BrooNet internals

		public static void property_set_profile(AutoCompleteParameters o, Profile p)
		{
			// Only the profile's id is stored on the parameters; the rest of the Profile object is
			// not kept.
			o.ProfileId = p.ProfileId;
		}

		#endregion
	}
}
