/*
 * Builds the composer focus histograms in one shared instance. _Query asks the broker's library
 * for composer-only performer query info for the current profile. _Compute then turns the
 * resulting Stats into two sorted lists, Periods and Genres, each with its own peak count.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using System.Collections.Generic;

namespace Zalsabex.Client.Models
{
	public class AllComposerFocusStats : AllFocusStats<PerformerQueryInfo> {

		// ---- context

		static AllComposerFocusStats __instance;
		/// <summary>
		/// Created from RootBase.Instance on first access and reused afterwards.
		/// </summary>
		public static AllComposerFocusStats Instance {
			get {
				if(__instance==null) {
					__instance = new AllComposerFocusStats(RootBase.Instance);
				}
				return __instance;
			}
		}


		AllComposerFocusStats(RootBase root)
			:base(root)
		{
		}

		// ---- implementation

		protected override void _Query(ResultCallback<PerformerQueryInfo> cb)
		{
			// Limits the query to composers, passes the user's language preferences, and hands the
			// result straight to cb.
			_root.Broker.Library.GetPerformerQueryInfo(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				new PerformerQueryCriteria { RequireIsComposer=true, LanguagePreferences=RootBase.Instance.Localization.LanguagePreferences},
				cb);
		}


		protected override void _Compute()
		{
			_periods.Clear();
			// Starts at 1, not 0, so the peak stays at least 1 when there are no periods or every
			// count is zero.
			_peak_period_count = 1;

			int c = 0;

			foreach(var g in Stats.Periods) {
				// FocusCount and LibraryCount are both set from g.Count, so they are always equal
				// in these items.
				var him = new HistogramItem {
					FocusCount		= g.Count,
					Value			= g.Value,
					LibraryCount	= g.Count,
					IsPriority		= g.IsPriority,
				};
				_periods.Add(him);
				_peak_period_count = Math.Max(_peak_period_count, g.Count);
			}

			// a sort order and some filtering

			_periods = _periods
				.Where(hi => hi.FocusCount>0)
				.OrderByDescending(hi => hi.FocusCount)
				.ThenByDescending(hi => hi.IsPriority)
				.ThenBy(hi => hi.Value)
				.ToList();

			// indices

			c = 0;
			// Index is the position after filtering and sorting. For example, counts 5 (priority),
			// 5 and 3 get indices 0, 1 and 2, and zero counts have already been dropped.
			foreach(var hi in _periods) {
				hi.Index = c++;
			}

			_genres.Clear();
			_peak_genre_count = 1;

			c = 0;

			// Genres sort the same way, with ties broken by genre name, which requires each Value
			// to be a GenreLite.
			foreach(var g in Stats.ToplevelGenres) {
				var him = new HistogramItem {
					FocusCount		= g.Count,
					Value			= g.Value,
					LibraryCount	= g.Count,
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
			foreach(var hi in _genres) {
				hi.Index = c++;
			}
		}

		// ---- properties

		int _peak_period_count;
		public int PeakPeriodCount {
			get {
				return _peak_period_count;
			}
		}

		List<HistogramItem> _periods = new List<HistogramItem>();
		public List<HistogramItem> Periods {
			get {
				return _periods;
			}
		}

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
	} // end of class AllComposerFocusStats
} // end of namespace Zalsabex.Client.Models
