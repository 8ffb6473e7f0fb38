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

/// <summary>
/// The tags of one music file that name and place it: who, which album, which track.
/// </summary>
public class MusicTags
{
    public string Title { get; set; }
    public string Artist { get; set; }
    public string AlbumArtist { get; set; }
    public string Album { get; set; }
    public int? TrackNumber { get; set; }
    public int? MediaNumber { get; set; }
    public int? MediaCount { get; set; }
}
}
