/*
 * Categories spaced by hundreds; no member is 0, so default(LocationCategory) has no name.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum LocationCategory
	{
		WatchedFolder = 100,
		ITunes = 300,
		Service = 400,
		Other = 500,
	}
	#endregion
}
