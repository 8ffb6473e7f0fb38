/*
 * Location kinds whose hundreds mostly match LocationCategory values, for example Tidal 406 lies
 * in Service's 400 range.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum LocationType
	{
		Folder = 104,
		DefaultMusicFolder = 105,
		CIFSShare = 106,
		AppFolder = 203,
		ITunes = 301,
		Tidal = 406,
		Qobuz = 407,
		KKBox = 409,
		Zenvenex = 410,
		Internet = 501,
		MetadataService = 502,
		Offline = 503,
		MigrationStorage = 504,
	}
	#endregion
}
