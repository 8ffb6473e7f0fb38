/*
 * Exposes any Status to scripts as its string form through a value property.
 */
using Base;
using Zendazo;
using Zalsabex;

namespace Zalsabex.Client
{
	[Extension(typeof(Status))]
	public static class brooexposure_Status
	{
		public static string property_get_value(Status s)
		{
			return s.ToString();
		}
    }
}
