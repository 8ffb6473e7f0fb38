/*
 * Per-user browse options that round-trip through JSON. Serialize writes the encoded profile id
 * and three flags under their property names, and Deserialize reads the same four keys back.
 */
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using PribeNia;
using ICSharpCode.SharpZipLib.Zip;

namespace Zalsabex.Broker;

public class UContext
{
    public Sooid ProfileId { get; set; }
    public bool IncludeHidden { get; set; }
    public bool ArtistsSortByLastFirst { get; set; }
    public bool ComposersSortByLastFirst { get; set; }

    public static UContext Deserialize(string s)
    {
        var o = JSON.JsonDecode(s);
        return new UContext
        {
            ProfileId = Sooid.Decode(o.GetString("ProfileId")),
            IncludeHidden = o.GetBool("IncludeHidden"),
            ArtistsSortByLastFirst = o.GetBool("ArtistsSortByLastFirst"),
            ComposersSortByLastFirst = o.GetBool("ComposersSortByLastFirst"),
        };
    }

    public string Serialize()
    {
        var jd = new JDictionary();

        jd["ProfileId"] = ProfileId.Encode();
        jd["IncludeHidden"] = IncludeHidden;
        jd["ArtistsSortByLastFirst"] = ArtistsSortByLastFirst;
        jd["ComposersSortByLastFirst"] = ComposersSortByLastFirst;
        return JSON.JsonEncode(jd);
    }

    /// <summary>
    /// The defaults are no profile (Sooid.Empty), hidden items excluded, artists not sorted
    /// last-first and composers sorted last-first.
    /// </summary>
    public UContext()
    {
        ProfileId = Sooid.Empty;
        ArtistsSortByLastFirst = false;
        ComposersSortByLastFirst = true;
    }
}
