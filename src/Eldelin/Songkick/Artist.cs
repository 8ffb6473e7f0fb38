/*
 * Maps one artist JSON object into a plain Artist. FromJSON decodes text through
 * SongkickUtils.Decode and hands the result to FromJSONObj. The performance and list parsers call
 * FromJSONObj directly with objects that are already decoded.
 */
using System;

using Base;

namespace Eldelin.Songkick
{
    public class Artist
    {
        public int    Id   { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public DateTime? LastTourDate { get; set; }

        public override string ToString()
        {
            return string.Format("{{ Id = {0}, Name = {1}, Url = {2}, LastTourDate = {3} }}", Id, Name, Url, LastTourDate);
        }

        public Artist() { }

        public static Artist FromJSON(string json)
        {
            return FromJSONObj(SongkickUtils.Decode(json));
        }

        /// <summary>
        /// The nullable LastTourDate comes from the onTourUntil key through GetOptDateTime, while
        /// id, displayName and uri use the plain readers.
        /// </summary>
        public static Artist FromJSONObj(object obj)
        {
            return new Artist()
            {
                Id          = SongkickUtils.GetInt(obj, "id"),
                Name        = SongkickUtils.GetString(obj, "displayName"),
                Url         = SongkickUtils.GetString(obj, "uri"),
                LastTourDate= SongkickUtils.GetOptDateTime(obj, "onTourUntil"),
            };
        }
    }
}
