namespace Zalsabex.Metadata
{
    //
    // DO NOT REMOVE!
    //
    // All of these enum values correspond to enum values in
    // the metadata responses and DESKTOP-1201 explicitly marked them
    // as __numbered for a reason__ so we can safely version said
    // enums and send them to older clients upthe chain.
    //
    // Adding new values is acceptable as it's already compatible
    // with older release candidates.
    //

    //
    // Enums compatible with with proto enums:
    // metadata-service/src/eldelin/msg/metadata.proto
    //

    //
    // Search type flags compatible with proto enums:
    // metadata-service/src/eldelin/msg/metadataservice.proto
    //
    [System.FlagsAttribute]
    public enum TidalAutocompleteType
    {
        Tracks = (1 << 0),
        Albums = (1 << 1),
        Artists = (1 << 2),
        Playlists = (1 << 3),
    }

    //
    // Direct translation of Metadata.ResponseStatus
    // MUST remain compatible
    //
    public enum ResponseStatus
    {
        Success = 0,
        Unavailable = 1,
        InvalidProtocolVersion = 2,
        InvalidCredentials = 3,
        UnknownError = 4,
    }

    /// <summary>
    /// Zero is Invalid, so an unset value never reads as Success.
    /// </summary>
    public enum MetadataStatus
    {
        Invalid = 0,
        Success = 1,
        MoodsDataUnavailable = 2,
        ConnectionFailure = 3,
        UnknownFailure = 4,
    }
}
