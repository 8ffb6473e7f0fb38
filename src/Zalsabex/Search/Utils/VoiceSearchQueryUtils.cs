/*
 * The media, artist and album names, the genre names and the mood names are joined into one
 * space-separated query, with blank or null parts skipped and each part trimmed. For example,
 * Adagio, null and "  Album " give Adagio Album.
 */
using System.Text;

namespace Zalsabex.Search.Utils;

public static class VoiceSearchQueryUtils
{
    public static string CreateFullVoiceQuery(string mediaName, string artistName, string albumTitle, string[] genreNames, string[] moodNames)
    {
        string Sanitize(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }
            return (name.Trim() + " ");
        }
        var sb = new StringBuilder();
        sb.Append(Sanitize(mediaName));
        sb.Append(Sanitize(artistName));
        sb.Append(Sanitize(albumTitle));
        sb.Append(Sanitize(string.Join(' ', genreNames ?? Array.Empty<string>())));
        sb.Append(string.Join(' ', moodNames ?? Array.Empty<string>()).Trim());
        return sb.ToString().Trim();
    }
}
