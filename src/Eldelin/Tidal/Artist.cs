/*
 * Builds an Artist from a JSON object for Album.Parse and Mix.Parse. The id and name keys use
 * GetString, url and picture use GetOptString, and the source object is kept in OriginalJson.
 */
namespace Eldelin.Tidal {
    using Zalsabex.JSONExtensions;

    public class Artist {
        public string ArtistId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string? Picture { get; set; }
        public object OriginalJson { get; set; }

        public static Artist Parse(object o) {
            return new Artist {
                OriginalJson = o, 
                ArtistId    = o.GetString("id"),
                Name        = o.GetString("name"),
                Url         = o.GetOptString("url"),
                Picture     = o.GetOptString("picture"),
            };
        }
    }
}
