using System;
using System.Reflection;
using QuameRio;
using Zendazo;
using Zalsabex.Tests.Client.QuameRioBinding;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class BoxPanelTests
    {
        /// <summary>
        /// A vertical panel 300 high shares its height between three Fill children; the first may
        /// be at most 50 high, so the 250 it leaves goes to the other two.
        /// </summary>
        [Fact]
        public void VerticalPanel_FillChildBelowItsShare_LeavesTheRestToTheOthers()
        {
            var b = new Zalsabex.Tests.ZendazoRuntime.Broox();
            b.Dir("_global", "scope", b.Scope());
            b.Dir("_global", "code", b.Code(a => { }));
            var cx = new BrooContext(b.Build(), Array.Empty<string>(), typeof(BoxPanelTests).Assembly);
            var engine = new Engine(null, DispatchProxy.Create<Window, TestWindow>());
            var lc = new LoadContext(engine, null, cx);
            var window = new WindowWidget(engine, lc) { Hidden = true };
            var panel = new VerticalBoxPanel(engine, lc, null);
            window.AddChild(panel, default(Padding), null, default(NullSize));
            var children = new StackPanel[3];
            for (int i = 0; i < 3; i++) {
                children[i] = new StackPanel(engine, lc);
                panel.AddChild(children[i], null, null, null, new NullSize(LayoutSize.Fill, LayoutSize.Fill), null, null);
            }
            children[0].__maxsizeprop = new SizeF(0, 50);
            window.Visible = true;

            panel.Measure(Mezz.Exactly(200), Mezz.Exactly(300), RectangleF.Empty);

            Assert.Equal(50f, children[0].MeasuredHeight);
            Assert.Equal(125f, children[1].MeasuredHeight);
            Assert.Equal(125f, children[2].MeasuredHeight);
        }
    }
}
