namespace Eldelin.Metadata
{
    /// <summary>
    /// Origin of a piece of metadata; Munged means values derived locally rather than read from a
    /// provider.
    /// </summary>
    public enum MetadataSource
    {
        Munged, // what we calculated ourselves.
        FreeDb,
        MusicBrainz,
        PerformerName,
        SevenDigital,
        Gold, // our curated metadata
        Rovi,
        Gracenote,
        LyricFind, // lyricfind integration
        Tidal, // tidal integration
        Qobuz, // qobuz integration
        Discogs, // discogs integration
        Hiro,
        Zalsabex,
        KKBox,
    }
}
