/*
 * Exposes a Folder's favorite and ban state to templates with optimistic updates. A setter records
 * the requested state in a per-folder, per-profile overlay, notifies at once, and sends the change
 * to the library. The getters prefer a pending overlay entry over the folder's stored flags until
 * the matching reply clears it.
 */
using System;
using System.Collections.Generic;
using QuameRio;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
	[Extension(typeof(Folder))]
	[ExposeProperty("parent", "Parent")]
	public static class brooexposure_BROKERFolder
	{
		/// <summary>
		/// Per (Folder, profile) the most recent local set/clear, keyed to a generation so a reply to a superseded request is ignored.
		/// </summary>
		private static AttachedProperty<Folder, Dictionary<Profile, Tuple<FavoriteBanState, int>>> FavoriteOrBanOverlayProperty = new AttachedProperty<Folder, Dictionary<Profile, Tuple<FavoriteBanState, int>>>((p) => { return new Dictionary<Profile, Tuple<FavoriteBanState, int>>(); });

		/// <summary>
		/// Shared by both setters and by all folders, so every request gets a fresh number to
		/// compare against in its reply.
		/// </summary>
		private static int _favban_seq;

		/// <summary>
		/// Sets the favorite status.
		/// </summary>
		public static void method_set_is_favorite(Folder o, bool value, Action<string> cb)
		{
			var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
			var overlay = FavoriteOrBanOverlayProperty.Get(o);
			var state = value ? FavoriteBanState.Favorite : FavoriteBanState.None;
			var seq = ++_favban_seq;
			// Favorite and ban share one overlay entry, so a ban request replaces a pending
			// favorite request and the other way round. While a ban is pending, is_favorite reads
			// false.
			overlay[profile] = Tuple.Create(state, seq);
			RootBase.Instance.NotifyChanged(o);
			RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, state, (res) => {
				var entry = overlay.GetValueOrDefault(profile);
				// A reply whose seq no longer matches belongs to a superseded request and is
				// dropped without calling cb. For example, setting true (seq 5) and then false
				// (seq 6) means the reply for 5 is ignored and the reply for 6 clears the overlay.
				if(entry == null || entry.Item2 != seq)
					return;

				overlay.Remove(profile);
				RootBase.Instance.NotifyChanged(o);
				cb((string)res.Status);
			});
		}

		public static void method_set_is_banned(Folder o, bool value, Action<string> cb)
		{
			var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
			var overlay = FavoriteOrBanOverlayProperty.Get(o);
			var state = value ? FavoriteBanState.Ban : FavoriteBanState.None;
			var seq = ++_favban_seq;
			overlay[profile] = Tuple.Create(state, seq);
			RootBase.Instance.NotifyChanged(o);
			RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, state, (res) => {
				var entry = overlay.GetValueOrDefault(profile);
				if(entry == null || entry.Item2 != seq)
					return;

				overlay.Remove(profile);
				RootBase.Instance.NotifyChanged(o);
				cb((string)res.Status);
			});
		}

		public static bool property_get_is_favorite(Folder o)
		{
			if(RootBase.Instance.Broker == null)
				return false;

			var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
			if(profile == null)
				return false;

			var overlay = FavoriteOrBanOverlayProperty.Get(o);
			Tuple<FavoriteBanState, int> pending;
			if(overlay.TryGetValue(profile, out pending))
				return pending.Item1 == FavoriteBanState.Favorite;

			// With nothing pending, the stored per-profile flag answers.
			return o.IsFavorite[profile];
		}

		public static bool property_get_is_banned(Folder o)
		{
			if(RootBase.Instance.Broker == null)
				return false;

			var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
			if(profile == null)
				return false;

			var overlay = FavoriteOrBanOverlayProperty.Get(o);
			Tuple<FavoriteBanState, int> pending;
			if(overlay.TryGetValue(profile, out pending))
				return pending.Item1 == FavoriteBanState.Ban;

			return o.IsBanned[profile];
		}

		public static ImageSpec property_get_image(Folder o)
		{
			if(o.Image == null)
				return null;

			return RootBase.Instance.ImageHelper.GetImageSpec(o.Image, 256, null);
		}
	}
}
