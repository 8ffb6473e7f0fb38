/*
 * Wraps a required or optional string edit as an edit unit, passing false to Init either way.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public class StringEditUnit : EditRefUnit<string>
	{
		public StringEditUnit(EditRequiredRefInfo<string> e)
		{
			Init(false, e);
		}

		public StringEditUnit(EditOptionalRefInfo<string> e)
		{
			Init(false, e);
		}
	}
}
