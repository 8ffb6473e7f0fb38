using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
	#region Interfaces
	/// <summary>
	/// Marks an object that can be a profile's favorite. The favorite state itself is read through
	/// each type's own IsFavorite and FavoriteCount.
	/// </summary>
	public interface FavoriteLite
	{
	}
	#endregion
}
