/*
 * Structured voice search request: the profile, the assistant, the media, artist and album names,
 * genre and mood lists, media type, sort order, result count and UI language. ToString renders all
 * of it on one line.
 */
#region Using directives

using Base;
using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class VoiceSearchParameters
{
    public Sooid ProfileId { get; set; }
    public bool IncludeHiddenItems { get; set; }
    public string Assistant { get; set; }
    public string MediaName { get; set; }
    public string ArtistName { get; set; }
    public string AlbumName { get; set; }
    public DataList<string> GenreNames { get; set; }
    public DataList<string> MoodNames { get; set; }
    public string MediaType { get; set; }
    public string SortOrder { get; set; }
    public int ResultCount { get; set; }
    public string UiLanguage { get; set; }

    /// <summary>
    /// Each field is written as Name: value in declaration order, and null strings print as empty.
    /// Lists are joined with ", ", so GenreNames [Jazz, Blues] becomes "GenreNames: Jazz, Blues".
    /// </summary>
    public override string ToString()
    {
        // A null GenreNames or MoodNames list is printed as empty.
        return $"ProfileId: {ProfileId}, " +
               $"IncludeHiddenItems: {IncludeHiddenItems}, " +
               $"Assistant: {Assistant}, " +
               $"MediaName: {MediaName}, " +
               $"ArtistName: {ArtistName}, " +
               $"AlbumName: {AlbumName}, " +
               $"GenreNames: {(GenreNames == null ? "" : string.Join(", ", GenreNames))}, " +
               $"MoodNames: {(MoodNames == null ? "" : string.Join(", ", MoodNames))}, " +
               $"MediaType: {MediaType}, " +
               $"SortOrder: {SortOrder}, " +
               $"ResultCount: {ResultCount} " +
               $"UiLanguage: {UiLanguage}";
    }
}
