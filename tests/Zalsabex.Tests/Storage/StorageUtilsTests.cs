/*
 * Checks that reading a playlist from a caller's stream resolves each relative line against the
 * playlist file's folder and leaves the stream readable afterwards.
 */
using System.IO;
using System.Text;
using Zalsabex.Storage;
using Xunit;

namespace Zalsabex.Tests.Storage
{
    public class StorageUtilsTests
    {
        [Fact]
        public void GetPlaylistInfoLeavesTheCallersStreamOpen()
        {
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes("a.flac\nb.flac\n"));

            var info = StorageUtils.GetPlaylistInfo("/music/list.m3u", stream);

            Assert.Equal(new[] { "/music/a.flac", "/music/b.flac" }, info.Tracks);
            Assert.True(stream.CanRead);
        }
    }
}
