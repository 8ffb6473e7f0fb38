/*
 * Lists the query parameter names treated as secret; AppUrlLogRedaction reads Names directly.
 */
namespace Base;

public static class SensitiveUrlParams
{
    /// <summary>
    /// Parameters that may hold secret material.
    /// </summary>
    public static readonly string[] Names =
    [
        "code", "state", "token", "access_token", "refresh_token", "id_token",
        "challenge", "verifier", "code_verifier", "code_challenge", "password",
    ];

    /// <summary>
    /// Matches ignoring case, so "Access_Token" counts; null or empty names never match.
    /// </summary>
    public static bool IsSensitive(string? name)
    {
        if (string.IsNullOrEmpty(name)) return false;
        foreach (var n in Names)
            if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }
}
