using System.Reflection;
using QuameRio;
using Zendazo;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class QuameRioLayoutSizeTests
    {
        [Fact]
        public void GridFitClosest_SnapsFixedSidesButKeepsTheFillAndAutoMarkers()
        {
            var fitted = LayoutSize.New(LayoutSize.Fill, 10.2f).GridFitClosest(1.5f);
            Assert.Equal(LayoutSize.Fill, fitted.Width);
            Assert.Equal(10f, fitted.Height);

            Assert.Equal(LayoutSize.Auto, LayoutSize.New(LayoutSize.Auto, 0).GridFitClosest(1.5f).Width);
        }

        class Host : IZendazoPropertyHost
        {
            public int Dirtied;
            public void Dirty() => Dirtied++;
        }

        [Fact]
        public void SizeProperty_ASideLeftOutKeepsTheDefaultAndTheSameSizeIsNoChange()
        {
            var host = new Host();
            var prop = new LayoutSizeZendazoProperty(LayoutSize.Fill, LayoutSize.Fill);

            prop.Set(host, new NullSize(40f, null));
            Assert.Equal(40f, prop.Value.Width);
            Assert.Equal(LayoutSize.Fill, prop.Value.Height);
            Assert.Equal(1, host.Dirtied);

            prop.Set(host, new NullSize(40f, null));
            prop.Set(host, null);
            Assert.Equal(1, host.Dirtied);
        }

        [Fact]
        public void Window_WithASizeAndLocation_IsMeasuredAndPlacedOnTheEnginesUpdate()
        {
            var b = new Zalsabex.Tests.ZendazoRuntime.Broox();
            b.Dir("_global", "scope", b.Scope());
            b.Dir("_global", "code", b.Code(a => { }));
            var cx = new BrooContext(b.Build(), System.Array.Empty<string>(), typeof(QuameRioLayoutSizeTests).Assembly);
            var engine = new Engine(null, DispatchProxy.Create<Window, QuameRioBinding.TestWindow>());
            var window = new WindowWidget(engine, new LoadContext(engine, null, cx)) { Hidden = true };
            window.Visible = true;
            window.__sizeprop = new SizeF(100f, 50f);
            window.method_set_location(3f, 4f);

            engine.Update();
            Assert.Equal(new SizeF(100f, 50f), window.Size);
            Assert.Equal(new PointF(3f, 4f), window.Location);
        }
    }
}
