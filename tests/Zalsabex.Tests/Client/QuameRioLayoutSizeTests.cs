/*
 * Covers four layout-size rules. Grid fitting snaps fixed sides but keeps the Fill and Auto
 * markers. A size property fills a side left out from its default and dirties its host only on a
 * real change. A window takes its size and location on the engine's Update. A vertical panel
 * splits its height among Fill children while honouring one child's maximum height. NewLoadContext
 * builds an empty script context and an engine, and the last two tests share it.
 */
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
            // The expected height of 10 matches rounding 10.2 × 1.5 = 15.3 to 15 whole units and
            // dividing that back by 1.5.
            var fitted = LayoutSize.New(LayoutSize.Fill, 10.2f).GridFitClosest(1.5f);
            Assert.Equal(LayoutSize.Fill, fitted.Width);
            Assert.Equal(10f, fitted.Height);

            Assert.Equal(LayoutSize.Auto, LayoutSize.New(LayoutSize.Auto, 0).GridFitClosest(1.5f).Width);
        }

        class Host : IZendazoPropertyHost
        {
            /// <summary>
            /// Counts Dirty calls, so the test can tell a real change from a no-op.
            /// </summary>
            public int Dirtied;
            public void Dirty() => Dirtied++;
        }

        [Fact]
        public void SizeProperty_ASideLeftOutKeepsTheDefaultAndTheSameSizeIsNoChange()
        {
            var host = new Host();
            // Both sides default to Fill.
            var prop = new LayoutSizeZendazoProperty(LayoutSize.Fill, LayoutSize.Fill);

            // The null height is left out, so it keeps the Fill default, while the width becomes
            // 40.
            prop.Set(host, new NullSize(40f, null));
            Assert.Equal(40f, prop.Value.Width);
            Assert.Equal(LayoutSize.Fill, prop.Value.Height);
            Assert.Equal(1, host.Dirtied);

            // Setting the same size again, and then null, causes no further Dirty call, so the
            // count stays at 1.
            prop.Set(host, new NullSize(40f, null));
            prop.Set(host, null);
            Assert.Equal(1, host.Dirtied);
        }

        static LoadContext NewLoadContext()
        {
            var b = new Zalsabex.Tests.ZendazoRuntime.Broox();
            b.Dir("_global", "scope", b.Scope());
            b.Dir("_global", "code", b.Code(a => { }));
            var cx = new BrooContext(b.Build(), System.Array.Empty<string>(), typeof(QuameRioLayoutSizeTests).Assembly);
            var engine = new Engine(null, DispatchProxy.Create<Window, QuameRioBinding.TestWindow>());
            return new LoadContext(engine, null, cx);
        }

        [Fact]
        public void Window_WithASizeAndLocation_IsMeasuredAndPlacedOnTheEnginesUpdate()
        {
            var lc = NewLoadContext();
            var engine = lc.Engine;
            var window = new WindowWidget(engine, lc) { Hidden = true };
            window.Visible = true;
            // The size and location are only requested here; Size and Location are read back after
            // engine.Update.
            window.__sizeprop = new SizeF(100f, 50f);
            window.method_set_location(3f, 4f);

            engine.Update();
            Assert.Equal(new SizeF(100f, 50f), window.Size);
            Assert.Equal(new PointF(3f, 4f), window.Location);
        }

        /// <summary>
        /// A vertical panel 300 high shares its height between three Fill children; the first may
        /// be at most 50 high, so the 250 it leaves goes to the other two.
        /// </summary>
        [Fact]
        public void VerticalPanel_FillChildBelowItsShare_LeavesTheRestToTheOthers()
        {
            var lc = NewLoadContext();
            var engine = lc.Engine;
            var window = new WindowWidget(engine, lc) { Hidden = true };
            var panel = new VerticalBoxPanel(engine, lc, null);
            window.AddChild(panel, default(Padding), null, default(NullSize));
            var children = new StackPanel[3];
            for (int i = 0; i < 3; i++) {
                children[i] = new StackPanel(engine, lc);
                panel.AddChild(children[i], null, null, null, new NullSize(LayoutSize.Fill, LayoutSize.Fill), null, null);
            }
            // Caps the first child's height at 50.
            children[0].__maxsizeprop = new SizeF(0, 50);
            window.Visible = true;

            // With a height of exactly 300, the first child takes 50; the remaining 250 is split
            // evenly, giving 125 to each of the other two.
            panel.Measure(Mezz.Exactly(200), Mezz.Exactly(300), RectangleF.Empty);

            Assert.Equal(50f, children[0].MeasuredHeight);
            Assert.Equal(125f, children[1].MeasuredHeight);
            Assert.Equal(125f, children[2].MeasuredHeight);
        }
    }
}
