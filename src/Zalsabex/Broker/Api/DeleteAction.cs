/*
 * Ways a delete can go: removing a file, removing from a streaming service, or one of two
 * cannot-delete cases.
 */
namespace Zalsabex.Broker.Api
{
    public enum DeleteAction : int
    {
        DeleteFile = 0,
        ITunesTrackCantDelete = 1,
        NotFoundCantDelete = 2,
        RemoveFromTidal = 3,
        RemoveFromQobuz = 4,
        RemoveFromKKBox = 5,
    }
}
