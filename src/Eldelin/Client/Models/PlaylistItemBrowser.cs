/*
 * Browses the items of one playlist by asking the playlist for them, with criteria from the
 * current focus and the current profile. It subscribes to the playlist's Deleted event on
 * construction and unsubscribes in Discard. A deletion sets the Deleted flag and raises a change
 * notification so observers can react.
 */
using Base;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
	public class PlaylistItemBrowser : Browser<PlaylistItem, PlaylistItemFocus>
	{
		private bool _deleted;
		private Playlist _pl;

		public PlaylistItemBrowser(RootBase root, Playlist pl) : base(root)
		{
			_pl = pl;
			HookBrokerReady();
			pl.Deleted += ev_playlist_deleted;
		}

		void ev_playlist_deleted(Playlist a)
		{
			_deleted = true;
			OnChanged();
		}

		public override void Discard()
		{
			base.Discard();
			// Without this unsubscribe, the playlist's event would keep a reference to this
			// browser.
			_pl.Deleted -= ev_playlist_deleted;
		}

		public PlaylistItemQueryCriteria ToQueryCriteria()
		{
			return Focus.ToQueryCriteria();
		}

		protected override Browser<PlaylistItem, PlaylistItemFocus>.QueryMethodDelegate QueryMethod
		{
			get
			{
				return cb => {
					if (!_root.BrokerReady) {
						cb(Status.NotLoggedIn);
						return;
					}
					_pl.GetItems(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), cb);
				};
			}
		}

		protected override PlaylistItemFocus CreateDefaultFocusRequest()
		{
			return new PlaylistItemFocus();
		}

		public bool Deleted { get { return _deleted; } }
	}
}
