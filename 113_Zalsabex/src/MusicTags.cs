using Base;

namespace Zalsabex
{
    // This class exists to hyphenating long lines without completely ruining the formatting.
    public static class MusicTagDelimiters
    {
        public static readonly string[] SemiLine = new[] { ";", "\n" };
        public static readonly string[] SemiCommaLine = new[] { ";", ",", "\n" };
    }

public class MusicTagsSettings
{
    /// <summary>
    /// Artists split only on semicolons and newlines, while genres also split on commas, so an
    /// artist name containing a comma stays whole.
    /// </summary>
    public static readonly MusicTagsSettings Default = new MusicTagsSettings
    {
        ArtistDelimiters = MusicTagDelimiters.SemiLine,
        GenreDelimiters = MusicTagDelimiters.SemiCommaLine,
    };

    public string[] ArtistDelimiters { get; set; }
    public string[] GenreDelimiters { get; set; }
}
}
