/*
 * Wraps a required or optional Image edit, passing the caller's canbase flag straight to Init.
 */
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class ImageEditUnit : EditRefUnit<Image>
	{
		public ImageEditUnit(bool canbase, EditRequiredRefInfo<Image> e)
		{
			Init(canbase, e);
		}

		public ImageEditUnit(bool canbase, EditOptionalRefInfo<Image> e)
		{
			Init(canbase, e);
		}
	}
}
