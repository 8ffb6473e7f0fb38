/*
 * Converts a venue object into a Venue and delegates its metroArea key to MetroArea.FromJSONObj.
 */
using Base;

namespace Eldelin.Songkick
{
    public class Venue
    {
        public string Name      { get; set; }
        public string Url       { get; set; }
        public MetroArea MetroArea { get; set; }

        public override string ToString()
        {
            return string.Format("{{ Name = {0}, Url = {1}, MetroArea = {2} }}", Name, Url, MetroArea);
        }

        public Venue() { }

        public static Venue FromJSON(string json)
        {
            return FromJSONObj(SongkickUtils.Decode(json));
        }

        public static Venue FromJSONObj(object obj)
        {
            // Name is read with GetString, while uri and metroArea go through the GetOpt readers,
            // the same readers Location uses for its metro area.
            return new Venue()
            {
                Name        = SongkickUtils.GetString   (obj,  "displayName"),
                Url         = SongkickUtils.GetOptString(obj,  "uri"),
                MetroArea   = SongkickUtils.GetOptObject<MetroArea>(obj, "metroArea", MetroArea.FromJSONObj),
            };
        }
    }
}
