/*
 * Collects the static Schema value of seven model types into one array, so code needing every node
 * schema reads a single list rather than naming each type.
 */
namespace Sqlite.Declaration.Model;

using Sqlite.Declaration.Schema;

/// <summary>
/// All generated schemas.
/// </summary>
internal static class GeneratedNodes
{
    /// <summary>
    /// Entries follow the alphabetical order of type names; a new model type's Schema must be added
    /// here to appear.
    /// </summary>
    public static readonly global::Sqlite.Declaration.Schema.NodeSchema[] Schemas = new global::Sqlite.Declaration.Schema.NodeSchema[]
    {
        global::Sqlite.Declaration.Model.FileKeyData.Schema,
        global::Sqlite.Declaration.Model.LocalAlbum.Schema,
        global::Sqlite.Declaration.Model.LocalTrack.Schema,
        global::Sqlite.Declaration.Model.LocalTrackTags.Schema,
        global::Sqlite.Declaration.Model.MetadataAlbum.Schema,
        global::Sqlite.Declaration.Model.MetadataTrack.Schema,
        global::Sqlite.Declaration.Model.TrackOverlay.Schema
    };
}
