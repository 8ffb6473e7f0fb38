/*
 * Drives WinWebViewHost against a bare Form and reads the form's Controls to see where a view is
 * parented. Show returns true only when it brings back a kept view, and Hide takes the view off
 * the form. A view is kept for reuse only when it was shown with a name and the Persistent policy.
 */
using Rectangle = System.Drawing.Rectangle;
using System.Windows.Forms;
using QuameRio;
using QuameRio.WebView;
using Xunit;

namespace Zalsabex.Tests.Client
{
    public class WinWebViewHostTests
    {
        static readonly Rectangle Bounds = new Rectangle(10, 20, 300, 200);

        [Fact]
        public void Show_ReusesAHiddenPersistentNamedView_AndParentsItAtTheFront()
        {
            var form = new Form();
            var host = new WinWebViewHost(form);

            // The first Show has to create the view, so it returns false; the loop then leaves the
            // form's last control, the new view, in first.
            Assert.False(host.Show(Bounds, "https://one.example/", null, null, "bits", WebViewPolicy.Persistent));
            Control first = null;
            foreach (Control c in form.Controls)
                first = c;
            host.Hide();
            Assert.Equal(0, form.Controls.Count);

            // The kept view comes back (its url is ignored) at the new bounds, in front.
            var bounds = new Rectangle(0, 0, 50, 40);
            Assert.True(host.Show(bounds, "https://two.example/", null, null, "bits", WebViewPolicy.Persistent));
            Assert.Equal(1, form.Controls.Count);
            // Index 0 in a Controls collection is the front of the z-order, so the reused view is
            // drawn above any sibling.
            Assert.Equal(0, form.Controls.GetChildIndex(first));
            Assert.Equal(bounds, first.Bounds);
            Assert.True(first.Visible);
        }

        [Fact]
        public void Show_DoesNotKeepEphemeralOrUnnamedViews()
        {
            var form = new Form();
            var host = new WinWebViewHost(form);

            host.Show(Bounds, "https://one.example/", null, null, "page", WebViewPolicy.Ephemeral);
            host.Hide();
            // The Ephemeral view was dropped at Hide, so the same name now gets a new view and
            // Show reports false.
            Assert.False(host.Show(Bounds, "https://one.example/", null, null, "page", WebViewPolicy.Persistent));
            host.Hide();

            host.Show(Bounds, "https://one.example/", null, null, null, WebViewPolicy.Persistent);
            host.Hide();
            // Without a name the Persistent view has no key to be found by, so it is not reused
            // either.
            Assert.False(host.Show(Bounds, "https://one.example/", null, null, null, WebViewPolicy.Persistent));
            // The view is current but not ready (no WebView2 runtime here): no url to report.
            host.Show(Bounds, "https://one.example/", null, null, "page", WebViewPolicy.Persistent);
            Assert.Null(host.CurrentUrl("page"));
        }
    }
}
