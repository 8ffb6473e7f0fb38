/*
 * A plain holder for the width, height and URL of a small, a medium and a large image, with no
 * parsing logic of its own.
 */
namespace Eldelin.Tidal {
    public class MixImage {
        public int? SmallWidth { get; set; }
        public int? SmallHeight { get; set; }
        public string SmallUrl { get; set; }
        public int? MediumWidth { get; set; }
        public int? MediumHeight { get; set; }
        public string MediumUrl { get; set; }
        public int? LargeWidth { get; set; }
        public int? LargeHeight { get; set; }
        public string LargeUrl { get; set; }
    }
}
