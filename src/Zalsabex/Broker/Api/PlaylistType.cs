using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	public enum PlaylistType
	{
		/// <summary>
		/// Values are explicit with gaps; keep them stable because the numbers identify playlist
		/// kinds.
		/// </summary>
		Invalid = 0,
		ITunes = 1,
		Eldelin = 5, // Eldelin hard coded this value to 5 at one point
		EldelinReadOnly = 6,
		IPod = 8,
		Tidal     = 10,
		File = 11,
		Qobuz     = 12,
		ZalsabexEditorial = 13,
		KKBox     = 14,
		Smart     = 15,
		Extension = 16,
		RecentlyPlayed = 17,
		LibraryFolder = 18,
		Favorites = 19
	}
}
