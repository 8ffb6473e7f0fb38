/*
 * Builds a Mix from either of two JSON shapes. Parse reads mixImages as an object keyed S, M and
 * L. ParseFromFeed reads the title from titleTextInfo and reads mixImages as an array of entries
 * tagged SMALL, MEDIUM or LARGE. Both store the source JSON in OriginalJson, and any image size
 * they do not find leaves its three fields null. The private constructor leaves these two methods
 * as the only way to create an instance.
 */
using System.Collections.Generic;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Tidal;

public class Mix
{
    public string MixId { get; set; }
    public int MixNumber { get; set; }
    public string Title { get; set; }
    public string MixType { get; set; }
    public IList<Artist> Artists { get; set; }

    public int? SmallImageWidth { get; set; }
    public int? SmallImageHeight { get; set; }
    public string SmallImageUrl { get; set; }

    public int? MediumImageWidth { get; set; }
    public int? MediumImageHeight { get; set; }
    public string MediumImageUrl { get; set; }

    public int? LargeImageWidth { get; set; }
    public int? LargeImageHeight { get; set; }
    public string LargeImageUrl { get; set; }

    /// <summary>
    /// The object passed to Parse or ParseFromFeed, stored as given without conversion.
    /// </summary>
    public object OriginalJson { get; set; }

    private Mix() { }

    public static Mix Parse(object o)
    {
        var r = new Mix
        {
            OriginalJson = o,
            MixId = o.GetString("id"),
            Title = o.GetString("title"),
            MixNumber = o.GetInt("mixNumber"),
            MixType = o.GetString("type"),
        };

        // Artists are parsed with Artist.Parse in array order. The feed shape uses
        // Artist.ParseFromFeed instead.
        r.Artists = o.GetList("artists", Artist.Parse);

        // Each image field repeats the null-conditional chain. When GetOptObject yields null for
        // mixImages or for the size key, that field stays null and the next one is still tried.
        r.SmallImageWidth = o.GetOptObject("mixImages")?.GetOptObject("S")?.GetOptInt("width");
        r.SmallImageHeight = o.GetOptObject("mixImages")?.GetOptObject("S")?.GetOptInt("height");
        r.SmallImageUrl = o.GetOptObject("mixImages")?.GetOptObject("S")?.GetOptString("url");

        r.MediumImageWidth = o.GetOptObject("mixImages")?.GetOptObject("M")?.GetOptInt("width");
        r.MediumImageHeight = o.GetOptObject("mixImages")?.GetOptObject("M")?.GetOptInt("height");
        r.MediumImageUrl = o.GetOptObject("mixImages")?.GetOptObject("M")?.GetOptString("url");

        r.LargeImageWidth = o.GetOptObject("mixImages")?.GetOptObject("L")?.GetOptInt("width");
        r.LargeImageHeight = o.GetOptObject("mixImages")?.GetOptObject("L")?.GetOptInt("height");
        r.LargeImageUrl = o.GetOptObject("mixImages")?.GetOptObject("L")?.GetOptString("url");

        return r;
    }

    // Feed format: { "data": { "mixType": "TRACK_MIX", "id": "...", "title": "...", "titleTextInfo": { "text": "..." }, "mixImages": [ { "size": "SMALL", "width": 320, ... }, ...
    public static Mix ParseFromFeed(object o)
    {
        var r = new Mix
        {
            OriginalJson = o,
            MixId = o.GetString("id"),
            Title = o.GetOptObject("titleTextInfo")?.GetOptString("text"),
            MixNumber = o.GetOptInt("mixNumber").GetValueOrDefault(),
            MixType = o.GetString("type"),
        };

        r.Artists = o.GetList("artists", Artist.ParseFromFeed);

        foreach (var img in o.GetOptList("mixImages"))
        {
            // Sizes are matched case-sensitively, and entries with any other size are ignored.
            // When a size appears twice, the later entry overwrites the earlier one.
            var size = img.GetOptString("size");
            if (size == "SMALL")
            {
                r.SmallImageWidth = img.GetOptInt("width");
                r.SmallImageHeight = img.GetOptInt("height");
                r.SmallImageUrl = img.GetOptString("url");
            }
            else if (size == "MEDIUM")
            {
                r.MediumImageWidth = img.GetOptInt("width");
                r.MediumImageHeight = img.GetOptInt("height");
                r.MediumImageUrl = img.GetOptString("url");
            }
            else if (size == "LARGE")
            {
                r.LargeImageWidth = img.GetOptInt("width");
                r.LargeImageHeight = img.GetOptInt("height");
                r.LargeImageUrl = img.GetOptString("url");
            }
        }

        return r;
    }
}
