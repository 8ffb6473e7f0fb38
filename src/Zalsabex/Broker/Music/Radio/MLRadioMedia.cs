/*
 * Holds a media entry's track id and collection read from a JSON dictionary, and keeps that
 * dictionary so ToJson returns it unchanged.
 */
using Base;
using Zalsabex;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Music.Radio;

public sealed class MLRadioMedia
{
    public string TrackId { get; set; }
    public string Collection { get; set; }

    private object _json;

    MLRadioMedia()
    {
    }

    public object ToJson()
    {
        return _json;
    }

    public static MLRadioMedia FromJson(JDictionary json)
    {
        return new MLRadioMedia {_json = json, TrackId = json.GetString(key: "track_id"), Collection = json.GetString(key: "collection")};
    }
}
