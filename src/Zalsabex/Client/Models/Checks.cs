/*
 * Provides a check for whether a list holds local media, plus extension methods that read the
 * favourite and banned flags stored per profile for tracks, albums and performers.
 */
namespace Zalsabex.Client.Models
{
	using System.Collections.Generic;
	using System.Linq;

	using Zalsabex.Broker.Api;

	public class Checks
	{
		public Checks( Zalsabex.Client.RootBase root ) { }

		/// <summary>
		/// Returns true when the list holds at least one item from a local source. Null and empty
		/// lists give false, and any object that is neither a PlaylistItem list nor a TrackLite
		/// list throws.
		/// </summary>
		public bool constmethod_can_xls( object o )
		{
			if( o == null ) return false;

			if( o is IList<PlaylistItem> )
			{
				return ( o as IList<PlaylistItem> ).Any( x => x.Track.Source == MediaSource.Local );
			}
			if( o is IList<TrackLite> )
			{
				return ( o as IList<TrackLite> ).Any( x => x.Source == MediaSource.Local );
			}

			throw new System.Exception( string.Format( "Unknown Type {0}", o.GetType() ) );
		}
	}
}

namespace Zalsabex.Client.Models
{
	using System.Collections.Generic;

	using Zalsabex.Broker.Api;

	internal static class MigrationExtensions
	{
		/// <summary>
		/// Each helper indexes the item's per-profile flag by the current profile of the global
		/// root's active broker account, so that broker and its account must already be set.
		/// </summary>
		public static bool GetIsFavorite( this Track track )
		{
			return track.IsFavorite[Zalsabex.Client.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
		}

		public static bool GetIsBanned( this Track track )
		{
			return track.IsBanned[Zalsabex.Client.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
		}

		public static bool GetIsFavorite( this Album album )
		{
			return album.IsFavorite[Zalsabex.Client.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
		}

		public static bool GetIsBanned( this Album album )
		{
			return album.IsBanned[Zalsabex.Client.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
		}

		public static bool GetIsFavorite( this Performer performer )
		{
			return performer.IsFavorite[Zalsabex.Client.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
		}

		public static bool GetIsBanned( this Performer performer )
		{
			return performer.IsBanned[Zalsabex.Client.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
		}
	}
}
