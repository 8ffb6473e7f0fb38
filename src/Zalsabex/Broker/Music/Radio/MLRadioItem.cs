/*
 * Parses one radio item, given either as a list of track dictionaries or as a single track
 * dictionary, into Tracks, and keeps the source object so ToJson returns it unchanged; instances
 * come only from FromJson.
 */
using Base;
using Zalsabex;

namespace Zalsabex.Broker.Music.Radio;

public sealed class MLRadioItem
{
    public IList<MLRadioTrack> Tracks { get; set; }

    private object _json;

    MLRadioItem()
    {
    }

    public object ToJson()
    {
        return _json;
    }

    public static MLRadioItem FromJson(object json)
    {
        if (json is JList jl) return new MLRadioItem {_json = json, Tracks = jl.Select(x => MLRadioTrack.FromJson(json: (JDictionary)x)).ToList()};

        return new MLRadioItem {_json = json, Tracks = new List<MLRadioTrack> {MLRadioTrack.FromJson(json: (JDictionary)json)}};
    }
}
