namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// The item_type values that play analytics report; "mix" is what IsFromMix looks for.
    /// </summary>
    public static class AnalyticsIds
    {
        public const string Album = "album";
        public const string Track = "track";
        public const string Performer = "performer";
        public const string Composer = "composer";
        public const string Work = "work";
        public const string Performance = "performance";
        public const string Playlist = "playlist";
        public const string FolderItem = "folder_item";
        public const string Mix = "mix";
        public const string MixItem = "mix_item";
    }

    /// <summary>
    /// Keys of the analytics properties that travel with a playback spec.
    /// </summary>
    public static class ViewProps
    {
        public const string ItemType = "item_type";
        public const string PlaylistType = "playlist_type";
    }

    /// <summary>
    /// Recent entry types; "play" is what the mobile sync reads back.
    /// </summary>
    public static class ReportActions
    {
        public const string Play = "play";
    }
}
