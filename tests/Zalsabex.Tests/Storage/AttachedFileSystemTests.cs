/*
 * Runs the user-scoped file-system service against a fresh temporary root. The test makes nested
 * directories, then puts, lists, probes, moves, reads back and removes a file. It also checks the
 * status returned for a duplicate put and for missing targets. Every handle comes from GetDir or
 * MkDir and is passed back into later calls. Dispose deletes the whole root recursively.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.FileSystem;
using Xunit;

namespace Zalsabex.Tests.Storage
{
    public class AttachedFileSystemTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "attached-fs-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The service is taken from the provider with Use("user"), and a new one is made for each
        /// test instance.
        /// </summary>
        private readonly IFileSystemService _fs = new AttachedFileSystemProvider().Use("user");

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public async Task FilesArePutListedReadMovedAndRemoved()
        {
            var ct = CancellationToken.None;
            // A single MkDir call with the relative path "Music/Album" makes both levels, and its
            // Value is the handle for the inner directory.
            var made = await _fs.MkDir(_fs.GetDir(_root), "Music/Album", ct);
            Assert.True(made.IsSuccess);

            Assert.True((await _fs.PutFile(new MemoryStream(Encoding.UTF8.GetBytes("flac bytes")), made.Value, "01 Track.flac", false, ct)).IsSuccess);
            var listed = (await _fs.LsDir(made.Value, ct)).Value;
            // The size of 10 is the UTF-8 byte length of "flac bytes".
            Assert.Equal(("01 Track.flac", 10L), (listed.Single().Name, listed.Single().Size));
            // A file entry has a null Directory. The listing of Music below expects the Album
            // entry to have a non-null one, and that is how files and directories are told apart.
            Assert.Null(listed.Single().Directory);

            var music = _fs.GetDir(_fs.GetDir(_root), "Music");
            Assert.NotNull((await _fs.LsDir(music, ct)).Value.Single().Directory);
            // Exists takes a path relative to the handle, and it may pass through a subdirectory.
            Assert.Equal(FileSystemEntryType.File, (await _fs.Exists(music, "Album/01 Track.flac", ct)).Value);

            // Move changes both the directory and the name in one call.
            Assert.True((await _fs.Move(made.Value, "01 Track.flac", music, "moved.flac", ct)).IsSuccess);
            var copy = new MemoryStream();
            Assert.True((await _fs.GetFile(music, "moved.flac", copy, ct)).IsSuccess);
            Assert.Equal("flac bytes", Encoding.UTF8.GetString(copy.ToArray()));

            Assert.True((await _fs.RmFile(music, "moved.flac", ct)).IsSuccess);
            // The check is made on the real disk under _root, not through the service.
            Assert.False(File.Exists(Path.Combine(_root, "Music", "moved.flac")));
        }

        [Fact]
        public async Task MissingAndExistingTargetsGiveTheirStatus()
        {
            var ct = CancellationToken.None;
            // This MkDir overload takes an absolute path with no parent handle.
            var root = (await _fs.MkDir(_root, ct)).Value;
            Assert.True((await _fs.PutFile(new MemoryStream(new byte[] { 1 }), root, "a.flac", false, ct)).IsSuccess);

            // A second put with overwrite false returns Duplicate rather than replacing. With
            // overwrite true the next put succeeds, and the length of 2 shows the file was
            // replaced, not appended to.
            Assert.Equal(Status.Duplicate, (await _fs.PutFile(new MemoryStream(new byte[] { 2 }), root, "a.flac", false, ct)).Status);
            Assert.True((await _fs.PutFile(new MemoryStream(new byte[] { 2, 3 }), root, "a.flac", true, ct)).IsSuccess);
            Assert.Equal(2, new FileInfo(Path.Combine(_root, "a.flac")).Length);

            Assert.Equal(Status.NotFound, (await _fs.RmFile(root, "none.flac", ct)).Status);
            Assert.Equal(Status.NotFound, (await _fs.Exists(root, "none", ct)).Status);
            // GetDir returns a handle for a directory that does not exist, and the NotFound only
            // shows up when LsDir is called on it.
            Assert.Equal(Status.NotFound, (await _fs.LsDir(_fs.GetDir(root, "none"), ct)).Status);
        }
    }
}
