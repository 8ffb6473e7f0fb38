using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using QuameRio;
using Zalsabex.Tests.Client.QuameRioBinding;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class DynamicImageLoaderTests
    {
        /// <summary>An image whose loads finish when the test calls them back.</summary>
        class HeldSpec : ImageSpec
        {
            public readonly List<Action<ImageSpecLoadResult>> Loads = new();
            public HeldSpec() : base(100) { }
            public override Stream GetImageStream(ImageLoadOptions opts = null) => throw new NotSupportedException();
            public override void GetImageData(Action<IntPtr, int> dataCb, ImageLoadOptions opts = null) => throw new NotSupportedException();
            public override void Load(IImageSpecHelper helper, Action<ImageSpecLoadResult> cb_result, ImageLoadOptions opts = null) => Loads.Add(cb_result);
        }

        static DynamicImage Image(ImageSpec spec, int memsize) =>
            new DynamicImage(spec, DispatchProxy.Create<DeviceTexture, TestWindow>(), 0, 0, 0, 0, memsize, 100, 100, 100, 100, false);

        /// <summary>
        /// The same picture is asked for with two options. The first load is shown and let go, so
        /// its large image waits in the cache over the memory limit; the second load finishes with
        /// the cached image, which its caller gets alive.
        /// </summary>
        [Fact]
        public void SecondLoadWithOtherOptions_GetsTheCachedImage_WhileMemoryIsOverTheLimit()
        {
            var loader = new Engine(null, DispatchProxy.Create<Window, TestWindow>()).DynamicImageLoader;
            var spec = new HeldSpec();
            DynamicImage first = null, second = null;
            loader.LoadImmediate(spec, r => first = r.Image);
            loader.LoadImmediate(spec, r => second = r.Image, new ImageLoadOptions { BodyIdleTimeoutMs = 5000 });
            Assert.Equal(2, spec.Loads.Count);

            spec.Loads[0](new ImageSpecLoadResult { Image = Image(spec, 300 * 1024 * 1024) });
            loader.ReleaseImmediate(first);
            spec.Loads[1](new ImageSpecLoadResult { Image = Image(spec, 1024) });

            Assert.Same(first, second);
            Assert.NotNull(second.Texture);
        }
    }
}
