/*
 * Exposes HomeResult's four collections under snake_case names and keeps a per-instance change
 * counter: Subscribe bumps it once and hooks Changed, each change bumps it and notifies the root,
 * and seq reads it.
 */
using System;
using Zendazo;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Client;

namespace Eldelin.Client
{
	[Extension(typeof(HomeResult))]
	[ExposeProperty("composers", "Composers")]
	[ExposeProperty("main_performers", "MainPerformers")]
	[ExposeProperty("recently_imported_albums", "RecentlyImportedAlbums")]
	[ExposeProperty("styles", "Styles")]
	public static class brooexposure_BROKERHomeResult
	{
		#region BrooNet internals

		public static void Subscribe(HomeResult dd, BrooContext cx)
		{
			// Runs the handler once right away, so a new subscriber starts with the counter
			// already bumped and a notification sent.
			ev_changed(dd);
			dd.Changed += ev_changed;
		}

		public static void Unsubscribe(HomeResult dd, BrooContext cx)
		{
			dd.Changed -= ev_changed;
		}

		/// <summary>
		/// The counter starts at 0 for each HomeResult; after Subscribe and then two Changed
		/// events, seq reads 3.
		/// </summary>
		static AttachedProperty<HomeResult, int> SeqProperty = new AttachedProperty<HomeResult, int>(dd => 0);

		static void ev_changed(HomeResult dd)
		{
			int seq = SeqProperty.Get(dd);
			SeqProperty.Set(dd, seq + 1);

			RootBase.Instance.NotifyChanged(dd);
		}

		public static int property_get_seq(HomeResult dd)
		{
			return SeqProperty.Get(dd);
		}

		public static void method_discard(HomeResult dd)
		{
			((IDisposable)dd).Dispose();
		}

		#endregion
	}
}
