/*
 * The static constructor loads the genre list once, lowercasing each line into a set, and
 * IsKnownGenre lowercases its argument the same way. A missing resource or a failed load is logged
 * and leaves the set empty, so every lookup returns false.
 */
namespace Zalsabex.Search.Utils;

using Base;
using static Zalsabex.AppEnvironment;

/// <summary>
/// Set of the genre names known to this build, loaded from the known_genres.txt
/// resource and compared case-insensitively.
/// </summary>
public static class KnownGenres
{
    private static readonly HashSet<string> KnownGenreSet;

    static KnownGenres()
    {
        try
        {
            var lines = AppEnvironment.ReadResourceLines("known_genres.txt");
            if (lines == null)
            {
                Log.WriteWarning("known_genres.txt is not present in this build's resources; treating every genre as unknown");
                KnownGenreSet = new HashSet<string>();
                return;
            }
            KnownGenreSet = lines.Select(x => x.ToLowerInvariant()).ToHashSet();
        }
        catch (Exception e)
        {
            Log.WriteException("Failed to load known genres", e);
            KnownGenreSet = new HashSet<string>();
        }
    }

    /// <summary>
    /// A null genre is looked up as the empty string.
    /// </summary>
    public static bool IsKnownGenre(string? genre) => KnownGenreSet.Contains(genre?.ToLowerInvariant() ?? string.Empty);
}
