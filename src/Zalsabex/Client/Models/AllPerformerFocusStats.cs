/*
 * Counterpart of the composer stats for main performers, also kept in one shared instance. _Query
 * requests performer query info limited to main performers and also passes the current UI language
 * tag. _Compute builds only the genre histogram and its peak count.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public class AllPerformerFocusStats : AllFocusStats<PerformerQueryInfo> {

		// ---- context

		static AllPerformerFocusStats __instance;
		public static AllPerformerFocusStats Instance {
			get {
				if(__instance==null) {
					__instance = new AllPerformerFocusStats(RootBase.Instance);
				}
				return __instance;
			}
		}


		/// <summary>
		/// Protected rather than private, so a subclass can call it.
		/// </summary>
		protected AllPerformerFocusStats(RootBase root)
			:base(root)
		{
		}

		// ---- implementation

		protected override void _Query(ResultCallback<PerformerQueryInfo> cb)
		{
			_root.Broker.Library.GetPerformerQueryInfo(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				new PerformerQueryCriteria { RequireIsMainPerformer=true, LanguagePreferences=RootBase.Instance.Localization.LanguagePreferences, UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag},
				cb);
		}

		protected override void _Compute()
		{
			_genres.Clear();
			// Stays at least 1 even with no genres or with all-zero counts.
			_peak_genre_count = 1;

			int c = 0;

			foreach(var g in Stats.ToplevelGenres) {
				var him = new HistogramItem {
					Value			= g.Value,
					LibraryCount	= g.Count,
					FocusCount		= g.Count,
					IsPriority		= g.IsPriority,
				};
				_genres.Add(him);
				_peak_genre_count = Math.Max(_peak_genre_count, g.Count);
			}

			// a sort order and some filtering

			_genres = _genres
				.Where(hi => hi.FocusCount>0)
				.OrderByDescending(hi => hi.FocusCount)
				.ThenByDescending(hi => hi.IsPriority)
				.ThenBy(hi => ((GenreLite)hi.Value).Name)
				.ToList();

			// indices

			c = 0;
			// Zero counts are dropped and items are sorted by count, then priority, then genre
			// name. Each item's Index is its position, starting at 0.
			foreach(var hi in _genres) {
				hi.Index = c++;
			}
		}

		// ---- properties

		int _peak_genre_count;
		public int PeakGenreCount {
			get {
				return _peak_genre_count;
			}
		}

		List<HistogramItem> _genres = new List<HistogramItem>();
		public List<HistogramItem> Genres {
			get {
				return _genres;
			}
		}

	} // end of class AllPerformerFocusStats
} // end of namespace Zalsabex.Client.Models
