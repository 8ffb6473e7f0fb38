/*
 * Browses the items of one playlist by asking that playlist for them with criteria built from the
 * focus. It listens for the playlist's deletion, records it in Deleted and reports a change.
 * Discard removes that subscription.
 */
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
public class PlaylistItemBrowser : Browser<PlaylistItem, PlaylistItemFocus>
{
	private bool				 _deleted;
	private Playlist	 _pl;

	public PlaylistItemBrowser(RootBase root, Playlist pl) : base(root) {
		_pl	    = pl;

		HookBrokerReady();
		pl.Deleted += ev_playlist_deleted;
	}

	private void ev_playlist_deleted(Playlist a)
	{
		// The flag is set before OnChanged, so anything reacting to the change already sees
		// Deleted as true.
		_deleted	= true;
		OnChanged();
	}

	public override void Discard()
	{
		base.Discard();
		// Unsubscribing here stops a discarded browser from being called when the playlist is
		// deleted.
		_pl.Deleted -= ev_playlist_deleted;
	}

	public PlaylistItemQueryCriteria ToQueryCriteria()
	{
		return Focus.ToQueryCriteria();
	}

	protected override QueryMethodDelegate QueryMethod
	{
		get { return cb => {
			if (!_root.BrokerReady) {
				cb(Status.NotLoggedIn);
				return;
			}
			_pl.GetItems(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ToQueryCriteria(),
				cb
				);
		};}
	}

	protected override PlaylistItemFocus CreateDefaultFocusRequest() { return new PlaylistItemFocus { }; }

	public bool Deleted { get { return _deleted; } }
}
}
