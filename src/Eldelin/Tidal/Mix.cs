/*
 * Flattens a mix JSON object into a Mix. It reads the scalar fields, builds an artist list with
 * Artist.Parse, and takes the width, height and URL of three image sizes from the nested mixImages
 * object under the keys S, M and L.
 */
namespace Eldelin.Tidal {
    using System.Collections.Generic;
    using Zalsabex.JSONExtensions;


    public class Mix {
        public string MixId { get; set; }
        public int MixNumber { get; set; }
        public string Title { get; set; }
        public string MixType { get; set; }
        public IList<Artist> Artists { get; set; }
        public int? SmallImageWidth { get; set; }
        public int? SmallImageHeight { get; set; }
        public string SmallImageUrl { get; set; }
        public int? MediumImageWidth { get; set; }
        public int? MediumImageHeight { get; set; }
        public string MediumImageUrl { get; set; }
        public int? LargeImageWidth { get; set; }
        public int? LargeImageHeight { get; set; }
        public string LargeImageUrl { get; set; }
        public object OriginalJson { get; set; }

        /// <summary>
        /// The private constructor leaves Parse as the only way to create a Mix, so every instance
        /// comes from a JSON object.
        /// </summary>
        private Mix() { }

        public static Mix Parse(object o) {
            return new Mix {
                OriginalJson        = o,
                MixId               = o.GetString("id"),
                Title               = o.GetString("title"),
                MixNumber           = o.GetInt("mixNumber"),
                MixType             = o.GetString("type"),
                Artists             = o.GetList("artists", Artist.Parse),
                SmallImageWidth     = o.GetOptObject("mixImages")?.GetOptObject("S")?.GetOptInt("width"),
                SmallImageHeight    = o.GetOptObject("mixImages")?.GetOptObject("S")?.GetOptInt("height"),
                SmallImageUrl       = o.GetOptObject("mixImages")?.GetOptObject("S")?.GetOptString("url"),
                MediumImageWidth    = o.GetOptObject("mixImages")?.GetOptObject("M")?.GetOptInt("width"),
                MediumImageHeight   = o.GetOptObject("mixImages")?.GetOptObject("M")?.GetOptInt("height"),
                MediumImageUrl      = o.GetOptObject("mixImages")?.GetOptObject("M")?.GetOptString("url"),
                LargeImageWidth     = o.GetOptObject("mixImages")?.GetOptObject("L")?.GetOptInt("width"),
                LargeImageHeight    = o.GetOptObject("mixImages")?.GetOptObject("L")?.GetOptInt("height"),
                LargeImageUrl       = o.GetOptObject("mixImages")?.GetOptObject("L")?.GetOptString("url")
            };
        }
    }
}
