/*
 * Maps a locale tag to one of a fixed set of lowercase language names. A single static method
 * tests the tag against an ordered list of case-sensitive prefixes and returns the name for the
 * first match, or "english" when nothing matches. Several tags without their own entry map onto
 * another language's name, such as "af" to "dutch", "eu" and "gl" to "spanish", and "be", "ka",
 * "tt" and "uk" to "russian". No state is kept, so calls need no particular order.
 */
using System;

namespace Zalsabex;

/// <summary>
/// Holds only the static method below and has no instance members.
/// </summary>
public class Translations
{
    /// <summary>
    /// Translates a BCP 47 locale tag to the Broo language identifier
    /// (e.g. "en" or "en-US" -> "english"). Falls back to "english" for
    /// unrecognized locales.
    /// </summary>
    public static string TranslateLocaleToBrooLang(string locale)
    {
        // Checks run top to bottom and the first prefix that matches returns, so order decides
        // overlapping cases. Ordinal comparison is case-sensitive: "DE-de" matches no check and
        // gets "english". A null locale throws NullReferenceException here.
        if (locale.StartsWith("af", StringComparison.Ordinal))
            return "dutch";
        if (locale.StartsWith("eu", StringComparison.Ordinal))
            return "spanish";
        if (locale.StartsWith("be", StringComparison.Ordinal))
            return "russian";
        if (locale.StartsWith("ka", StringComparison.Ordinal))
            return "russian";
        if (locale.StartsWith("bg", StringComparison.Ordinal))
            return "bulgarian";
        if (locale.StartsWith("ca", StringComparison.Ordinal))
            return "catalan";
        if (locale.StartsWith("hr", StringComparison.Ordinal))
            return "croatian";
        if (locale.StartsWith("cs", StringComparison.Ordinal))
            return "czech";
        if (locale.StartsWith("da", StringComparison.Ordinal))
            return "danish";
        if (locale.StartsWith("nl", StringComparison.Ordinal))
            return "dutch";
        if (locale.StartsWith("en", StringComparison.Ordinal))
            return "english";
        if (locale.StartsWith("et", StringComparison.Ordinal))
            return "estonian";
        if (locale.StartsWith("fi", StringComparison.Ordinal))
            return "finnish";
        if (locale.StartsWith("fr", StringComparison.Ordinal))
            return "french";
        if (locale.StartsWith("gl", StringComparison.Ordinal))
            return "spanish";
        if (locale.StartsWith("de", StringComparison.Ordinal))
            return "german";
        if (locale.StartsWith("el", StringComparison.Ordinal))
            return "greek";
        if (locale.StartsWith("hu", StringComparison.Ordinal))
            return "hungarian";
        if (locale.StartsWith("it", StringComparison.Ordinal))
            return "italian";
        if (locale.StartsWith("lv", StringComparison.Ordinal))
            return "latvian";
        if (locale.StartsWith("lt", StringComparison.Ordinal))
            return "lithuanian";
        // These four checks all give "norwegian". A bare "nn" matches none of them, since "nn-NO"
        // needs the region, so it falls through to "english".
        if (locale.StartsWith("nb-NO", StringComparison.Ordinal))
            return "norwegian";
        if (locale.StartsWith("nn-NO", StringComparison.Ordinal))
            return "norwegian";
        if (locale.StartsWith("no", StringComparison.Ordinal))
            return "norwegian";
        if (locale.StartsWith("nb", StringComparison.Ordinal))
            return "norwegian";
        if (locale.StartsWith("pl", StringComparison.Ordinal))
            return "polish";
        // This must stay above the plain "pt" check, because "pt-BR" also starts with "pt". A
        // lowercase "pt-br" misses it and gets "portuguese".
        if (locale.StartsWith("pt-BR", StringComparison.Ordinal))
            return "brazilian";
        if (locale.StartsWith("pt", StringComparison.Ordinal))
            return "portuguese";
        if (locale.StartsWith("ro", StringComparison.Ordinal))
            return "romanian";
        if (locale.StartsWith("ru", StringComparison.Ordinal))
            return "russian";
        if (locale.StartsWith("sr", StringComparison.Ordinal))
            return "serbian";
        if (locale.StartsWith("sk", StringComparison.Ordinal))
            return "slovakian";
        if (locale.StartsWith("sl", StringComparison.Ordinal))
            return "slovenian";
        if (locale.StartsWith("es", StringComparison.Ordinal))
            return "spanish";
        if (locale.StartsWith("sv", StringComparison.Ordinal))
            return "swedish";
        if (locale.StartsWith("tt", StringComparison.Ordinal))
            return "russian";
        if (locale.StartsWith("tr", StringComparison.Ordinal))
            return "turkish";
        if (locale.StartsWith("uk", StringComparison.Ordinal))
            return "russian";
        // Only "zh-TW" yields "chinese_traditional". Tags such as "zh-HK" or "zh-Hant" reach the
        // plain "zh" check and get "chinese_simplified".
        if (locale.StartsWith("zh-CN", StringComparison.Ordinal))
            return "chinese_simplified";
        if (locale.StartsWith("zh-TW", StringComparison.Ordinal))
            return "chinese_traditional";
        if (locale.StartsWith("zh", StringComparison.Ordinal))
            return "chinese_simplified";

        // This is reached for the empty string, which starts with none of the prefixes, and for
        // any tag whose leading characters differ in case or spelling.
        return "english";
    }
}
