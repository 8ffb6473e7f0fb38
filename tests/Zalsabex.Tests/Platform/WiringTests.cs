/*
 * Builds each program's container from its PlatformWiring and composes every facade that program
 * reaches, through the same static Create path the composition uses. A seam missing from a wiring
 * would show up as an exception or a null from Create. The programs need different facades, so the
 * lists shrink from the full seven down to two. No facade instance is reused across containers,
 * because each test composes from its own freshly built container.
 */
using LevelDb;
using Zalsabex.FileSystem;
using Zalsabex.Platform;
using Xunit;

namespace Zalsabex.Tests.Platform
{
    /// <summary>
    /// Each program's wiring builds its container, and every facade the program reaches is
    /// created from it the way the composition creates it.
    /// </summary>
    public class WiringTests
    {
        /// <summary>
        /// Calls T's static Create through the type parameter, which the IPlatformAccess&lt;T&gt;
        /// constraint allows, so one helper serves every facade type.
        /// </summary>
        static T Compose<T>(IContainer container) where T : PlatformAccessResolver<T>, IPlatformAccess<T>
            => T.Create(container);

        [Fact]
        public void TeldeVelWiring_SuppliesEveryFacade()
        {
            // TeldeVel and the client both wire the full set of seven facades.
            var c = new TeldeVel.PlatformWiring().CreateContainer();
            Assert.NotNull(Compose<PlatformToolsAccess>(c));
            Assert.NotNull(Compose<AppEnvironmentAccess>(c));
            Assert.NotNull(Compose<FileSystemAccess>(c));
            Assert.NotNull(Compose<LocalAudioAccess>(c));
            Assert.NotNull(Compose<NetworkAccess>(c));
            Assert.NotNull(Compose<CalriRioAccess>(c));
            Assert.NotNull(Compose<LevelDbAccess>(c));
        }

        [Fact]
        public void ClientWiring_SuppliesEveryFacade()
        {
            var c = new Zalsabex.PlatformWiring().CreateContainer();
            Assert.NotNull(Compose<PlatformToolsAccess>(c));
            Assert.NotNull(Compose<AppEnvironmentAccess>(c));
            Assert.NotNull(Compose<FileSystemAccess>(c));
            Assert.NotNull(Compose<LocalAudioAccess>(c));
            Assert.NotNull(Compose<NetworkAccess>(c));
            Assert.NotNull(Compose<CalriRioAccess>(c));
            Assert.NotNull(Compose<LevelDbAccess>(c));
        }

        [Fact]
        public void VelneNiaWiring_SuppliesItsFacades()
        {
            // VelneNia needs neither the file system nor local audio.
            var c = new VelneNia.PlatformWiring().CreateContainer();
            Assert.NotNull(Compose<PlatformToolsAccess>(c));
            Assert.NotNull(Compose<AppEnvironmentAccess>(c));
            Assert.NotNull(Compose<NetworkAccess>(c));
            Assert.NotNull(Compose<CalriRioAccess>(c));
            Assert.NotNull(Compose<LevelDbAccess>(c));
        }

        [Fact]
        public void RaldaVelWiring_SuppliesItsFacades()
        {
            // The global:: prefix makes RaldaVel resolve from the root namespace and not from any
            // nearer name.
            var c = new global::RaldaVel.PlatformWiring().CreateContainer();
            Assert.NotNull(Compose<AppEnvironmentAccess>(c));
            Assert.NotNull(Compose<NetworkAccess>(c));
            Assert.NotNull(Compose<LevelDbAccess>(c));
        }

        [Fact]
        public void TorrorelWiring_SuppliesItsFacades()
        {
            // Torrorel wires only the environment and network facades.
            var c = new torrorel.PlatformWiring().CreateContainer();
            Assert.NotNull(Compose<AppEnvironmentAccess>(c));
            Assert.NotNull(Compose<NetworkAccess>(c));
        }
    }
}
