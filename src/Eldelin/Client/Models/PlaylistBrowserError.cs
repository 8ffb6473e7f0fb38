/*
 * Error cases the playlist browser can report.
 */
namespace Eldelin.Client.Models
{
    public enum PlaylistBrowserError
    {
        MissingLibrary,
        FolderDeleted,
        KKBoxNotLoggedIn,
        QobuzNotLoggedIn,
        TidalNotLoggedIn
    }

}
