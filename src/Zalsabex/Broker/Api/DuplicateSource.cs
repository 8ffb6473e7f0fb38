/*
 * Choices for the source of duplicates. Both is 3, which equals Playlist (1) plus Selection (2).
 */
namespace Zalsabex.Broker.Api
{
    public enum DuplicateSource : int
    {
        None = 0,
        Playlist = 1,
        Selection = 2,
        Both = 3,
    }
}
