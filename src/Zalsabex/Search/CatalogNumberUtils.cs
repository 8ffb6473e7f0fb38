namespace Zalsabex.Search;

using System.Text;

public static class CatalogNumberUtils
{
    /// <summary>
    /// Parse the input string for catalog numbers and convert all catalog
    /// numbers into a normalized form. The normalized form is
    /// systemname_number in lowercase (e.g. bwv_346). This allows indexing
    /// engines to search for all catalog numbers, whether they typed "bwv 346"
    /// or "bwv346", "bwv#346", "bwv_346", "bwv.346" etc.
    /// </summary>
    /// <param name="input">The string to search for catalog numbers.</param>
    /// <returns>The given string with catalog numbers normalized.</returns>
    public static string NormalizeCatalogNumbers(string input, CatalogNumberParseContext? context = null)
    {
        // Null, empty or all-whitespace input comes back unchanged and is never parsed.
        if (string.IsNullOrWhiteSpace(input))
            return input;
        // The lowercased copy must keep the same length as input, because the ranges returned are
        // used as indexes into the original string.
        var catalogNumbers = parser.Parse(input.ToLowerInvariant(), context);
        var sb = new StringBuilder();
        for (int i = 0; i < input.Length; ++i)
        {
            var match = false;
            foreach (var catalogNumber in catalogNumbers)
            {
                // The test excludes End, because End is one past the match, so the character at End
                // is kept.
                if (catalogNumber.Range.Start <= i && i < catalogNumber.Range.End)
                {
                    match = true;

                    // Append the entire range as a single token eg bwv_1078
                    // from bwv # 1078
                    var replaced = catalogNumber.SystemName.ToLowerInvariant() + "_" + catalogNumber.Number.ToLowerInvariant();
                    sb.Append(replaced);

                    // Jumps to the last character of the match, and the loop's ++i then moves to
                    // End; with "bwv 346 x" the match is 0..7, output "bwv_346" and resumes at
                    // the space at index 7.
                    i = catalogNumber.Range.End - 1;
                }
            }
            if (!match)
                sb.Append(input[i]);
        }
        return sb.ToString();
    }
    /// <summary>
    /// One shared parser, built once when the class is first used, so the composer tables load a
    /// single time.
    /// </summary>
    static CatalogNumberParser parser = new CatalogNumberParser();
}



public struct CatalogNumberData
{
    public string SystemName { get; set; }
    public string Number { get; set; }
    public Range Range { get; set; }
    /// <summary>
    /// No separator here, unlike the "system_number" token built in NormalizeCatalogNumbers.
    /// </summary>
    public string NormalizedForm => SystemName + Number;
}

public struct Range
{
    public int Start { get; set; }
    public int End { get; set; }
    public bool IsInRangeIncl(int index)
    {
        // Both bounds are inclusive.
        return Start <= index && index <= End;
    }
}
