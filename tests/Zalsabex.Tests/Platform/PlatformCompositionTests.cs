/*
 * Checks the platform composition. The CalriRioAccess facade resolves its seams to the Windows
 * implementations and hands back one instance each time. A bare container reports both an
 * unregistered seam and a self-resolving factory by throwing PlatformCompositionException.
 */
using Zalsabex.Platform;
using Xunit;

namespace Zalsabex.Tests.Platform
{
    public class PlatformCompositionTests
    {
        [Fact]
        public void Facade_ResolvesItsSeamsOnceFromTheDeclaredWiring()
        {
            IITunes itunes = CalriRioAccess.Itunes;

            Assert.IsType<CalriRio.Platform.Windows.WindowsITunes>(itunes);
            Assert.IsType<CalriRio.Platform.Windows.WindowsPowerState>(CalriRioAccess.PowerState);
            // A second read returns the very same object, so the seam is resolved once and not on
            // every access.
            Assert.Same(itunes, CalriRioAccess.Itunes);
        }

        [Fact]
        public void Container_NamesTheSeamThatNoRegistrationSupplies()
        {
            IContainer container = new ContainerBuilder().Build();

            var e = Assert.Throws<PlatformCompositionException>(() => container.Resolve<IPowerState>());
            Assert.Contains(typeof(IPowerState).FullName, e.Message);
        }

        [Fact]
        public void Container_RefusesAFactoryThatAsksForItsOwnRegistration()
        {
            // Declared null first so the factory lambda captures the variable and sees the built
            // container when it later runs.
            IContainer container = null;
            var builder = new ContainerBuilder();
            builder.RegisterSingleton(() => container.Resolve<CalriRio.Platform.Windows.WindowsITunes>());
            container = builder.Build();

            // Resolving runs the factory, which asks for the same type again. The container must
            // detect this and throw rather than recurse.
            Assert.Throws<PlatformCompositionException>(() => container.Resolve<CalriRio.Platform.Windows.WindowsITunes>());
        }
    }
}
