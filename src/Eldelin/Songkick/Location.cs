/*
 * Builds a Location from a decoded location object, with an optional nested MetroArea parsed by
 * MetroArea.FromJSONObj.
 */
using Base;

namespace Eldelin.Songkick
{
    public class Location
    {
        public string Name      { get; set; }
        public double? Latitude  { get; set; }
        public double? Longitude { get; set; }
        public MetroArea MetroArea { get; set; }

        public override string ToString()
        {
            return string.Format("{{ Name = {0}, Latitude = {1}, Longitude = {2}, MetroArea = {3} }}", Name, Latitude, Longitude, MetroArea);
        }

        public Location() { }

        public static Location FromJSON(string json)
        {
            return FromJSONObj(SongkickUtils.Decode(json));
        }

        public static Location FromJSONObj(object obj)
        {
            // Name takes city directly when GetOptString gives a string; otherwise city is read as
            // an object and its displayName is used. Latitude and Longitude are nullable, so a
            // null from GetOptDouble stays distinct from a coordinate of zero.
            return new Location()
            {
                Name        = SongkickUtils.GetOptString(obj, "city") ?? SongkickUtils.GetString(SongkickUtils.GetObject(obj, "city"), "displayName"),
                Latitude    = SongkickUtils.GetOptDouble (obj, "lat"),
                Longitude   = SongkickUtils.GetOptDouble (obj, "lng"),
                MetroArea   = SongkickUtils.GetOptObject<MetroArea>(obj, "metroArea", MetroArea.FromJSONObj),
            };
        }
    }
}
