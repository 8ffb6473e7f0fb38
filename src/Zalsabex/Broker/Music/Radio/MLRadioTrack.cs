/*
 * Parses one track dictionary into its ids, its list of media entries, and its audit and metadata
 * dictionaries, and keeps the source so ToJson returns it unchanged; instances come only from
 * FromJson.
 */
using Base;
using Zalsabex;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Music.Radio;

public sealed class MLRadioTrack
{
    public string TrackId { get; set; }
    public string RecordingId { get; set; }
    public IList<MLRadioMedia> Media { get; set; }
    public JDictionary Metadata { get; set; }
    public JDictionary Audit { get; set; }

    private object _json;

    MLRadioTrack()
    {
    }

    public object ToJson()
    {
        return _json;
    }

    public static MLRadioTrack FromJson(JDictionary json)
    {
        // Each media element must be a JDictionary, or the cast throws InvalidCastException; the
        // audit and metadata casts let null through but throw on any other non-dictionary value.
        return new MLRadioTrack
               {
                   _json = json,
                   TrackId = json.GetString(key: "track_id"),
                   RecordingId = json.GetOptString(key: "recording_id"),
                   Media = json.GetList(key: "media").Select(x => MLRadioMedia.FromJson(json: (JDictionary)x)).ToList(),
                   Audit = (JDictionary)json.GetOptObject(key: "audit"),
                   Metadata = (JDictionary)json.GetOptObject(key: "metadata")
               };
    }
}
