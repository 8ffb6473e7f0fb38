/*
 * Adds derived values to Performance for the Zendazo layer: a credit list built from the work's
 * composers and the tracks' credits, plus location and date strings built from the tracks.
 * Subscribe runs the change handler once and then attaches it to Changed. Each change clears the
 * cached credits and notifies RootBase, so the next read rebuilds them. Unsubscribe must detach
 * the same handler. The location and date getters keep no cache and recompute from the tracks on
 * every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	[Zendazo.Extension(typeof(Performance))]
	[Zendazo.ExposeProperty("notes",                   "Notes")]
	[Zendazo.ExposeProperty("tracks",                  "Tracks")]
	[Zendazo.ExposeProperty("popularity",              "Popularity")]
	public static class brooexposure_BROKERPerformance
	{
		/// <summary>
		/// Per-performance cache of the credits list; the factory yields null, which
		/// property_get_credits reads as not built yet.
		/// </summary>
		static AttachedProperty<Performance, ListDataSource<Credit>> CreditsProperty = new (performance => null);

		public static void Subscribe(Performance performance, Zendazo.BrooContext cx)
		{
			// Running the handler before attaching it clears any cache left from earlier and sends
			// one notification for the current state.
			ev_changed(performance);
			performance.Changed += ev_changed;
		}

		public static void Unsubscribe(Performance performance, Zendazo.BrooContext cx)
		{
			performance.Changed -= ev_changed;
		}

        private static void ev_changed(PerformanceLite performancelite)
        {
            var performance = (performancelite as Performance);
            // Setting null forces property_get_credits to rebuild from the current Work and Tracks
            // instead of returning an outdated list.
            CreditsProperty.Set(performance, null);
            RootBase.Instance.NotifyChanged(performance);
        }

		public static IList<Credit> property_get_credits(Performance performance)
		{
			var credits = CreditsProperty.Get(performance);
			if (credits == null)
			{
				// Composers become Composer credits, except the unknown-composer placeholder, and
				// every track's credits are appended. Distinct uses Credit's own equality, and the
				// list is sorted by credit type and then by performer name.
				CreditsProperty.Set(performance, credits = performance.Work.Composers.Select(p => new Credit(p, "Composer", CreditType.Composer)).Where(x => x.Performer.IsUnknownComposer == false)
																		.Concat(performance.Tracks.SelectMany(t => t.Credits))
																		.Distinct()
																		.OrderBy(x => x.Type)
																		.ThenBy(x => x.Performer.Name)
																		.ToListDataSource());
			}
			return credits;
		}

		public static string property_get_location(Performance perf)
		{
			var result = new List<string>();
			// Keeps the order in which each location first appears; for tracks with "A", null, "A"
			// and "B" the result is "A, B".
			foreach (var track in perf.Tracks)
			{
				if (track.PerformanceLocation != null)
				{
					var x = track.PerformanceLocation;
					if (result.Contains(x) == false)
					{
						result.Add(x);
					}
				}
			}
			// Null rather than an empty string when no track has a location.
			return result.Count == 0 ? null : String.Join(", ", result);
		}

		public static string property_get_date(Performance perf)
		{
			// The earliest start and the latest end over all tracks; the Any checks give null when
			// no track has that date.
			var startdates = perf.Tracks.Where(x => x.PerformanceStartDate != null).Select(x => x.PerformanceStartDate);
			var firstdate  = startdates.Any() ? startdates.Min() : null;
			var enddates   = perf.Tracks.Where(x => x.PerformanceEndDate != null).Select(x => x.PerformanceEndDate);
			var lastdate   = enddates.Any() ? enddates.Max() : null;

			// Equal dates, or only one date present, give a single formatted date; both absent
			// gives null.
			if ((firstdate != null) && (lastdate != null) && (firstdate == lastdate))
			{
				return firstdate.ToWordShortMonthString();
			}
			if ((firstdate != null) && (lastdate == null))
			{
				return firstdate.ToWordShortMonthString();
			}
			if ((firstdate == null) && (lastdate != null))
			{
				return lastdate.ToWordShortMonthString();
			}
			if ((firstdate == null) && (lastdate == null))
			{
				return null;
			}
			// Only reached when both dates exist and differ, giving "first - last".
			return firstdate.ToWordShortMonthString() + " - " + lastdate.ToWordShortMonthString();
		}

		/// <summary>
		/// Same cases as property_get_date, except that for two different dates it returns only the
		/// start. Together with property_get_date2 it splits a range into two parts.
		/// </summary>
		public static string property_get_date1(Performance perf)
		{
			var startdates = perf.Tracks.Where(x => x.PerformanceStartDate != null).Select(x => x.PerformanceStartDate);
			var firstdate  = startdates.Any() ? startdates.Min() : null;
			var enddates   = perf.Tracks.Where(x => x.PerformanceEndDate != null).Select(x => x.PerformanceEndDate);
			var lastdate   = enddates.Any() ? enddates.Max() : null;

			if ((firstdate != null) && (lastdate != null) && (firstdate == lastdate))
			{
				return firstdate.ToWordShortMonthString();
			}
			if ((firstdate != null) && (lastdate == null))
			{
				return firstdate.ToWordShortMonthString();
			}
			if ((firstdate == null) && (lastdate != null))
			{
				return lastdate.ToWordShortMonthString();
			}
			if ((firstdate == null) && (lastdate == null))
			{
				return null;
			}
			// Both dates exist and differ.
			return firstdate.ToWordShortMonthString();
		}

		/// <summary>
		/// Non-null only when both dates exist and differ, in which case it returns the formatted
		/// last end date.
		/// </summary>
		public static string property_get_date2(Performance perf)
		{
			var startdates = perf.Tracks.Where(x => x.PerformanceStartDate != null).Select(x => x.PerformanceStartDate);
			var firstdate  = startdates.Any() ? startdates.Min() : null;
			var enddates   = perf.Tracks.Where(x => x.PerformanceEndDate != null).Select(x => x.PerformanceEndDate);
			var lastdate   = enddates.Any() ? enddates.Max() : null;

			if ((firstdate != null) && (lastdate != null) && (firstdate == lastdate))
			{
				return null;
			}
			if ((firstdate != null) && (lastdate == null))
			{
				return null;
			}
			if ((firstdate == null) && (lastdate != null))
			{
				return null;
			}
			if ((firstdate == null) && (lastdate == null))
			{
				return null;
			}
			return lastdate.ToWordShortMonthString();
		}

	}
}
