/*
 * Wraps a required or optional GenreLite edit as an edit unit; both constructors pass false as
 * Init's first argument.
 */
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class GenreEditUnit : EditRefUnit<GenreLite>
	{
		public GenreEditUnit(EditRequiredRefInfo<GenreLite> e)
		{
			Init(false, e);
		}

		public GenreEditUnit(EditOptionalRefInfo<GenreLite> e)
		{
			Init(false, e);
		}
	}
}
