/*
 * Exercises the client's export and import helpers against real temporary folders. LocalFolder
 * stands in for a share mount by returning an attached file-system provider and directory for its
 * path. The tests cover three cases: playlist export replacing an existing m3u while keeping the
 * old file under a dated name; the export journal recording a moved track and cleaning up its old
 * file and folder; and the import routing and retry rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Xunit;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using Zalsabex.FileSystem;
using Zalsabex.Media;
using Zalsabex.Storage;

namespace Zalsabex.Tests.Client
{
    public class ExportImportTests
    {
        /// <summary>An export target on the local disk, the way a share mount hands its path over.</summary>
        sealed class LocalFolder : FileSystemEntry, IHackAttachedFSEntry
        {
            readonly string _path;
            public LocalFolder(string path) { _path = path; }
            /// <summary>
            /// The provider is opened with Use("export") and asked for the directory at _path; the
            /// path itself is returned alongside both.
            /// </summary>
            public Tuple<IFileSystemProvider, IFileSystemDir, string> GetAttachedFSPath()
            {
                var provider = new AttachedFileSystemProvider();
                return Tuple.Create<IFileSystemProvider, IFileSystemDir, string>(provider, provider.Use("export").GetDir(_path), _path);
            }
            /// <summary>
            /// The remaining members give fixed answers for a writable, visible, non-root directory
            /// with no drive.
            /// </summary>
            public Zalsabex.Broker.Api.Drive Drive => null;
            public string DisplayPath => _path;
            public string Name => Path.GetFileName(_path);
            public long Size => 0;
            public bool IsDirectory => true;
            public bool IsRoot => false;
            public bool IsHidden => false;
            public bool IsReadOnly => false;
            public bool IsRestrictedAccess => false;
            public void GetParent(ResultCallback<FileSystemEntry> cb_result) { }
            public event Action<FileSystemEntry> Changed { add { } remove { } }
        }

        /// <summary>
        /// Each test gets a fresh folder under the system temp path, named with a new GUID so that
        /// runs do not collide; each test deletes its folder at the end.
        /// </summary>
        static string NewTempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "export-test-" + Guid.NewGuid())).FullName;

        [Fact]
        public async Task ExportGroup_WithAPlaylist_WritesItsM3uAndKeepsTheEarlierOneUnderADatedName()
        {
            var root = NewTempDir();
            Directory.CreateDirectory(Path.Combine(root, "Playlists"));
            // A playlist file with the same name already exists there, holding one line.
            File.WriteAllText(Path.Combine(root, "Playlists", "Road Mix.m3u"), "../old.flac\n");

            var group = new ExportGroup(new LocalFolder(root), false, Guid.NewGuid());
            // The playlist has an empty id and no tracks.
            group.AddItems(new[] { new ExportPlaylist(group, "Road Mix", Sooid.Empty, new List<ExportTrack>()) });
            await group.Spin();

            Assert.Equal((string)Base.Status.Success, group.Status);
            Assert.Equal((1, 1, 0), (group.PlaylistCount, group.CompletedPlaylistCount, group.FailedPlaylistCount));
            var files = Directory.GetFiles(Path.Combine(root, "Playlists")).Select(Path.GetFileName).ToArray();
            Assert.Equal(2, files.Length);
            // The new m3u has no content because the playlist has no tracks.
            Assert.Equal("", File.ReadAllText(Path.Combine(root, "Playlists", "Road Mix.m3u")));
            var kept = files.Single(f => f != "Road Mix.m3u");
            // The earlier file keeps its content under a name made of the playlist name followed
            // by the current year.
            Assert.StartsWith("Road Mix " + DateTime.Now.Year, kept);
            Assert.Equal("../old.flac\n", File.ReadAllText(Path.Combine(root, "Playlists", kept)));
            Directory.Delete(root, true);
        }

        [Fact]
        public async Task ExportJournal_TrackMovedToANewPath_OldFileAndItsEmptyFolderGo()
        {
            var root = NewTempDir();
            var fs = new AttachedFileSystem();
            var rootdir = fs.GetDir(root);
            var contents = new ExportDirectoryContents();
            // Init reads whatever journal the root holds; here the folder is new and empty.
            await contents.Init(fs, rootdir, CancellationToken.None);

            // The tag hash does not depend on the order the tags were added in.
            var a = new Zalsabex.Media.Tags(); a.Add("artist", "Ann"); a.Add("genre", "Jazz"); a.Add("genre", "Rock");
            var b = new Zalsabex.Media.Tags(); b.Add("genre", "Rock"); b.Add("artist", "Ann"); b.Add("genre", "Jazz");
            var hash = ExportUtils.HashTags(a);
            Assert.Equal(hash, ExportUtils.HashTags(b));

            var id = new Sooid((byte)1, 42L);
            Directory.CreateDirectory(Path.Combine(root, "Ann", "Old"));
            File.WriteAllText(Path.Combine(root, "Ann", "Old", "01 Song.flac"), "x");
            // The first entry records the file at the old path, which exists on disk.
            Assert.True((await contents.AddToJournal(fs, rootdir, id, Zalsabex.Broker.Api.FileFormat.Flac, hash, "Ann/Old/01 Song.flac", default)).IsSuccess);
            // The same id and format recorded at a new path makes the old path stale.
            Assert.True((await contents.AddToJournal(fs, rootdir, id, Zalsabex.Broker.Api.FileFormat.Flac, hash, "Ann/New/01 Song.flac", default)).IsSuccess);
            // CleanUp removes the stale file and then its folder Ann/Old, now empty.
            await contents.CleanUp(fs, rootdir, default);

            Assert.False(Directory.Exists(Path.Combine(root, "Ann", "Old")));
            // The lookup gives only the latest entry: the new path with the same hash.
            Assert.True(contents.LookupTrack(id, Zalsabex.Broker.Api.FileFormat.Flac, out var h, out var p));
            Assert.Equal((hash, "Ann/New/01 Song.flac"), (h, p));
            // The journal is the single file in the root whose name starts with a dot and ends in
            // "journal".
            var lines = File.ReadAllLines(Directory.GetFiles(root, ".*journal").Single());
            // The first line ends in 1, and each later line ends in the path it recorded, oldest
            // first.
            Assert.Equal(new[] { "1", "Ann/Old/01 Song.flac", "Ann/New/01 Song.flac" }, lines.Select(l => l.Split('|').Last()));
            // Before the path, an entry holds the encoded id, the format as 1 and the tag hash in
            // Base64, joined by '|'.
            Assert.Equal(Sooid.Encode(id) + "|1|" + Convert.ToBase64String(hash.ToByteArray()), lines[2].Substring(0, lines[2].LastIndexOf('|')));
            Directory.Delete(root, true);
        }

        [Fact]
        public void ImportRules_FilesAreRoutedByTypeAndAFailingGroupIsRetriedThenAbandoned()
        {
            // Route chains the three steps a path goes through: the file type from its name, the
            // media type used for import, and the handling for that media type.
            ImportFileHandling Route(string path) => ImportFileClassifier.Classify(ImportFileClassifier.MediaTypeForImport(StorageUtils.GetFileType(path)));
            Assert.Equal(ImportFileHandling.AudioWithEmbeddedCover, Route("/music/01 Song.flac"));
            Assert.Equal(ImportFileHandling.ImageWithDimensions, Route("/music/cover.png"));
            // A bitmap is imported under the JPEG media type.
            Assert.Equal(MediaFileType.Image_Jpeg, ImportFileClassifier.MediaTypeForImport(StorageUtils.GetFileType("/music/scan.bmp")));
            // A file that is neither audio nor an image is added as it is.
            Assert.Equal(ImportFileHandling.PlainAdd, Route("/music/booklet.pdf"));

            // Two of four files were counted before the transaction failed.
            var progress = new ImportProgressCounter();
            // Four files are queued, and two are counted complete before the failure.
            progress.Enqueue(4);
            progress.Complete(2);
            var first = ImportRetryPolicy.Decide(1, 4, 2);
            // Applying the first retry takes back the two counted files, so Completed returns to 0
            // before the group runs again, and the retry waits 1000 ms.
            first.ApplyTo(progress);
            Assert.Equal((ImportRetryOutcome.Retry, 1000, 0), (first.Outcome, first.DelayMs, progress.Completed));
            // At the third attempt the delay is 4000 ms, up from 1000 ms at the first.
            Assert.Equal((ImportRetryOutcome.Retry, 4000), (ImportRetryPolicy.Decide(3, 4, 0).Outcome, ImportRetryPolicy.Decide(3, 4, 0).DelayMs));
            // Attempt 4 of 4 is abandoned, and applying that decision leaves the counter settled.
            var last = ImportRetryPolicy.Decide(4, 4, 0);
            last.ApplyTo(progress);
            Assert.Equal(ImportRetryOutcome.Abandon, last.Outcome);
            Assert.True(progress.IsSettled);
        }
    }
}
