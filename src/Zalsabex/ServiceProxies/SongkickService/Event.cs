/*
 * Builds one event from a decoded JSON object, handing the venue, location and performance list to
 * their own FromJSONObj parsers, then adjusting the name and end date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Zalsabex.JSONExtensions.Extensions;

namespace Zalsabex.ServiceProxies.SongkickService
{
	public class Event
	{
		#region Properties

		public int Id { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public string Url { get; set; }
		public DateTime Date { get; set; }
		public DateTime? EndDate { get; set; }
		public Venue Venue { get; set; }
		public Location Location { get; set; }
		public List<Performance> Performances { get; set; }
		public bool Canceled { get; set; }

		#endregion

		#region API

		public override string ToString()
		{
			return $"{{ Id = {Id}, Name = {Name}, Type = {Type}, Url = {Url}, Date = {Date}, EndDate = {(EndDate == null ? "NULL" : EndDate.Value.ToString())}, Venue = {Venue}, Location = {Location}, Performances = {{{string.Join(",", Performances)}}}, Canceled = {Canceled} }}";
		}

		public static Event FromJSONObj(object obj)
		{
			// The start object supplies Date: its datetime value is preferred, and the date value
			// is read only when that optional read yields null.
			var start = obj.GetObject("start");
			// Canceled is true only for the exact status string cancelled; any other spelling or
			// casing leaves it false.
			var ev = new Event
			{
				Id = obj.GetInt("id"),
				Name = obj.GetString("displayName"),
				Type = obj.GetString("type"),
				Url = obj.GetString("uri"),

				Date = start.GetOptDateTime("datetime") ?? start.GetDateTime("date"),
				Venue = obj.GetObject("venue", Venue.FromJSONObj),
				Location = obj.GetObject("location", Location.FromJSONObj),
				Performances = obj.GetList("performance", Performance.FromJSONObj).ToList(),
				Canceled = obj.GetString("status") == "cancelled"
			};

			// Clears Name when it repeats the first performance's artist: for Name "Foo at Bar
			// Hall" and artist "Foo", Contains matches (case-sensitively) and Name becomes null;
			// blank artist names are skipped.
			if (ev.Performances.Count > 0 &&
				ev.Performances[0].Artist != null &&
				!string.IsNullOrWhiteSpace(ev.Performances[0].Artist.Name) &&
				ev.Name.Contains(ev.Performances[0].Artist.Name))
			{
				ev.Name = null;
			}

			// EndDate stays null unless an end object is present; it is then read like Date,
			// datetime first.
			var end = obj.GetOptObject("end");
			if (end != null)
				ev.EndDate = end.GetOptDateTime("datetime") ?? end.GetDateTime("date");

			return ev;
		}

		#endregion
	}
}
