/*
 * Turns a decoded event object into an Event, building its Venue, Location and Performances with
 * those types' own FromJSONObj parsers. FromJSONObj fills the fields in one initializer, then
 * adjusts Name using the first performance, and last reads the optional end block. FromJSON only
 * decodes text before doing the same.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Base;

namespace Eldelin.Songkick
{
    public class Event
    {
        public int         Id          { get; set; }
        public string      Name        { get; set; }
        public string      Type        { get; set; }
        public string      Url         { get; set; }
        public DateTime    Date        { get; set; }
        public DateTime?   EndDate     { get; set; }
        public Venue       Venue       { get; set; }
        public Location    Location    { get; set; }
        public List<Performance> Performances { get; set; }
        /// <summary>
        /// True only when status equals the exact lowercase string cancelled; any other status
        /// value leaves it false.
        /// </summary>
        public bool            Canceled { get; set; }

        public override string ToString()
        {
            return string.Format(
                "{{ Id = {0}, Name = {1}, Type = {2}, Url = {3}, Date = {4}, EndDate = {5}, Venue = {6}, Location = {7}, Performances = {8}, Canceled = {9} }}",
                Id, Name, Type, Url, Date, EndDate == null ? "NULL" : EndDate.Value.ToString(), Venue, Location, "{" + string.Join(",", Performances) + "}", Canceled);
        }

        public Event() { }

        public static Event FromJSON(string json)
        {
            return FromJSONObj(SongkickUtils.Decode(json));
        }

        public static Event FromJSONObj(object obj)
        {
            // The start block is read once and used for Date: its datetime value when
            // GetOptDateTime yields one, otherwise its date value through the ?? fallback.
            var start = SongkickUtils.GetObject(obj, "start");
            Event e = new Event()
            {
                // NOTE:
                //   Some of this object's properties may be null - verify before using.
                Id          = SongkickUtils.GetInt    (obj,   "id"),
                Name        = SongkickUtils.GetString (obj,   "displayName"),
                Type        = SongkickUtils.GetString (obj,   "type"), // performance or festival
                Url         = SongkickUtils.GetString (obj,   "uri"),
                Date        = SongkickUtils.GetOptDateTime(start, "datetime") ?? SongkickUtils.GetDateTime(start,  "date"),
                Venue       = SongkickUtils.GetObject<Venue>    (obj,   "venue", Venue.FromJSONObj),
                Location    = SongkickUtils.GetObject<Location> (obj,   "location", Location.FromJSONObj),
                Performances= SongkickUtils.GetList<Performance>(obj,   "performance",   Performance.FromJSONObj),
                Canceled    = SongkickUtils.GetString(obj, "status") == "cancelled",
            };

            // A lot of the time songkick packs the name of the performer into the event name. Clear out the
            // event name if there is a matching performer.
            if (e.Performances.Count > 0 && e.Performances[0].Artist != null && !string.IsNullOrWhiteSpace(e.Performances[0].Artist.Name) && e.Name.IndexOf(e.Performances[0].Artist.Name) != -1)
            {
                // Only the first performance is checked, with a case-sensitive IndexOf. For artist
                // The Band and event name The Band at Town Hall, Name becomes null, while the same
                // words in other casing leave Name as it is.
                e.Name = null;
            }

            var endobj = SongkickUtils.GetObject(obj, "end");
            // EndDate stays null when there is no end block; otherwise it follows the same
            // datetime-then-date rule as Date.
            if (endobj != null) e.EndDate = SongkickUtils.GetOptDateTime(endobj, "datetime") ?? SongkickUtils.GetDateTime(endobj,  "date");

            return e;
        }
    }
}
