using System.IO;
using System.Runtime.CompilerServices;
using Xunit;
using Zalsabex.Client;

namespace Zalsabex.Tests.Client
{
    public class RootDesktopTests
    {
        // The drop rule reads no window or engine state, so the shell is taken without running
        // its constructor.
        sealed class Desk : RootDesktop
        {
            Desk() : base(null, null, null, null) { }
        }

        [Fact]
        public void DragDropIsOk_TakesExistingPathsAndAppOrWebUrls()
        {
            var desk = (RootDesktop)RuntimeHelpers.GetUninitializedObject(typeof(Desk));
            var dir = Directory.CreateTempSubdirectory().FullName;
            var exe = Path.Combine(dir, "setup.exe");
            File.WriteAllText(exe, "");

            Assert.True(desk.ev_dragdrop_is_ok(new[] { dir }));
            Assert.True(desk.ev_dragdrop_is_ok(new[] { "Zalsabex://album/12" }));
            Assert.True(desk.ev_dragdrop_is_ok(new[] { "ftp://host/a.flac", "https://host/a.flac" }));
            Assert.False(desk.ev_dragdrop_is_ok(new[] { "ftp://host/a.flac", Path.Combine(dir, "gone.flac") }));
            // A lone program is refused even though it exists; beside another path it is taken.
            Assert.False(desk.ev_dragdrop_is_ok(new[] { exe }));
            Assert.True(desk.ev_dragdrop_is_ok(new[] { exe, dir }));

            // While a file given at startup waits to play, nothing is taken.
            RootDesktop.StartupPlayFile = "waiting.flac";
            try
            {
                Assert.False(desk.ev_dragdrop_is_ok(new[] { dir }));
            }
            finally
            {
                RootDesktop.StartupPlayFile = null;
                Directory.Delete(dir, true);
            }
        }
    }
}
