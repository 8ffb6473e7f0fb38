using System;
using System.Reflection;
using QuameRio;
using Xunit;
using Zalsabex.Tests.Client.QuameRioBinding;

namespace Zalsabex.Tests.Client
{
    public class DrooSurfaceTests
    {
        static unsafe uint Pixel(DrooSurface s, int x, int y)
        {
            s.Surface.Flush();
            var row = (byte*)s.Surface.DataPtr + y * s.Surface.Stride;
            return ((uint*)row)[x];
        }

        /// <summary>
        /// A script's drawing reaches the surface's pixels: a colour source parsed by the load
        /// context fills the path, and Clear replaces every pixel with the current source (here
        /// transparent) instead of blending over them.
        /// </summary>
        [Fact]
        public void FillWithAColour_SetsThePixelsInsideThePath_AndClearEmptiesThem()
        {
            var engine = new Engine(null, DispatchProxy.Create<Window, TestWindow>());
            var lc = new LoadContext(engine, null, null);
            var s = new DrooSurface(lc, 10, 4);
            try
            {
                s.SetSource("#ff0000");
                s.Rectangle(0, 0, 5, 4);
                s.Fill();

                Assert.Equal(0xFFFF0000u, Pixel(s, 2, 2));
                Assert.Equal(0u, Pixel(s, 7, 2));

                s.SetSource("#00000000");
                s.Clear();
                Assert.Equal(0u, Pixel(s, 2, 2));
            }
            finally
            {
                s.Destroy();
            }
        }
    }
}
