/*
 * Load phases numbered 0 to 4 by position; Initializing is the default.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum LoadState
	{
		Initializing,
		MigratingMusicDatabase,
		LoadingMusicDatabase,
		LoadingOther,
		Loaded,
	}
	#endregion
}
