/*
 * Stores a custom playlist folder in a PlaylistDb built over a database in a fresh temporary
 * directory, reads it back by its id, and then disposes the store, releases the database and
 * deletes the directory.
 */
using System;
using Xunit;

namespace Zalsabex.Tests.Music
{
    public class PlaylistDbTests
    {
        // A stored folder is found again by its id, as the upgrade of an older folder record needs.
        [Fact]
        public void TryGetValue_OfStoredFolder_FindsTheFolder()
        {
            // The GUID in the folder name gives each run its own database directory, so no run can
            // read another's records.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "playlistdb-" + Guid.NewGuid().ToString("N"));
            var db = new Zalsabex.Broker.Database(dir);
            var playlists = new Zalsabex.Broker.Music.PlaylistDb(null, db);
            try
            {
                var id = new Sooid(10, Guid.NewGuid());
                playlists.Put(new MusicDb.PlaylistFolder
                    { PlaylistFolderId = id, PlaylistFolderType = MusicDb.PlaylistFolderType.Custom, Name = "Road trips", ModificationTime = 7 });

                Assert.True(playlists.TryGetValue(id, out MusicDb.PlaylistFolder folder));
                Assert.Equal((id, "Road trips"), (folder.PlaylistFolderId, folder.Name));
            }
            finally
            {
                playlists.Dispose();
                db.Release();
                System.IO.Directory.Delete(dir, true);
            }
        }
    }
}
