/*
 * Reads a metro area object into MetroArea, which both Location and Venue use for their metroArea
 * key. FromJSON decodes text before parsing.
 */
using Base;

namespace Eldelin.Songkick
{
    public class MetroArea
    {
        public int? Id   { get; set; }
        public string Name { get; set; }
        public string Url  { get; set; }

        public override string ToString()
        {
            return string.Format("{{ Id = {0}, Name = {1}, Url = {2} }}", Id, Name, Url);
        }

        public MetroArea() { }

        public static MetroArea FromJSON(string json)
        {
            return FromJSONObj(SongkickUtils.Decode(json));
        }

        public static MetroArea FromJSONObj(object obj)
        {
            // Id is int? so it can hold the nullable GetOptInt result; displayName and uri also go
            // through the GetOpt readers.
            return new MetroArea()
            {
                Id   = SongkickUtils.GetOptInt(obj, "id"),
                Name = SongkickUtils.GetOptString(obj, "displayName"),
                Url  = SongkickUtils.GetOptString(obj, "uri"),
            };
        }
    }
}
