/*
 * Wires an equation between an AttachedProperty model value and a StringZendazoProperty on a host.
 * Setting the property to an equation connects to it and marks the host dirty, and each later
 * model change for the bound album marks it dirty again. IfDirtyDoClean pulls the current value
 * and reports whether it actually changed. Setting a plain string replaces the equation, so model
 * changes stop reaching the host.
 */
using System;
using QuameRio;
using Zalsabex.Client;
using Zendazo;
using Xunit;

namespace Zalsabex.Tests.Client
{
    /// <summary>
    /// A view's bound property (a Zendazo property holder on an IZendazoPropertyHost) bound to a
    /// client model value. The equation stands for the script expression `model.title`: it reads
    /// the model and reports its changes, as the script runtime's equations do.
    /// </summary>
    public class ZendazoBindingTests
    {
        class Album { }

        /// <summary>
        /// Forwards the model's Changed events for one album to whatever handlers the property
        /// connected, and ignores other albums. Only string and object reads are answered; the
        /// number and boolean reads throw, so a string property that asked for them would fail the
        /// test.
        /// </summary>
        class TitleEquation : IEquation
        {
            readonly AttachedProperty<Album, string> _titles;
            readonly Album _album;
            ValueChangedDelegate _handlers;

            public TitleEquation(AttachedProperty<Album, string> titles, Album album)
            {
                _titles = titles;
                _album = album;
                // Until Connect adds a handler, _handlers is null and the ?. turns a model change
                // into a no-op.
                _titles.Changed += a => { if (a == _album) _handlers?.Invoke(this); };
            }

            public bool Connect(ValueChangedDelegate h) { _handlers += h; return true; }
            public void Disconnect(ValueChangedDelegate h) { _handlers -= h; }
            public string GetStringValue() => _titles.Get(_album);
            public double GetNumberValue() => throw new NotSupportedException();
            public bool GetBooleanValue() => throw new NotSupportedException();
            public object GetObjectValue() => _titles.Get(_album);
        }

        /// <summary>
        /// Counts Dirty calls so a test can tell how often the bound property notified its host.
        /// </summary>
        class LabelView : IZendazoPropertyHost
        {
            public StringZendazoProperty Text = new StringZendazoProperty("");
            public int DirtyCalls;
            public void Dirty() { DirtyCalls++; }
        }

        [Fact]
        public void BoundText_FollowsTheModel()
        {
            var titles = new AttachedProperty<Album, string>(_ => "Kind of Blue");
            var album = new Album();
            var view = new LabelView();

            view.Text.Set(view, new TitleEquation(titles, album));
            // Binding marks the host dirty exactly once. The first clean reads "Kind of Blue" from
            // the default getter, and the second finds nothing pending.
            Assert.Equal(1, view.DirtyCalls);
            Assert.True(view.Text.IfDirtyDoClean());
            Assert.Equal("Kind of Blue", view.Text.Value);
            Assert.False(view.Text.IfDirtyDoClean());

            titles.Set(album, "Blue Train");
            // The change runs Changed, then the equation's handler, then the property, which calls
            // Dirty a second time.
            Assert.Equal(2, view.DirtyCalls);
            Assert.True(view.Text.IfDirtyDoClean());
            Assert.Equal("Blue Train", view.Text.Value);

            // The model reports a change, but the title is the same: the view sees no change.
            titles.Set(album, "Blue Train");
            Assert.False(view.Text.IfDirtyDoClean());
            Assert.Equal("Blue Train", view.Text.Value);
        }

        [Fact]
        public void SettingAFixedValue_UnbindsTheModel()
        {
            var titles = new AttachedProperty<Album, string>(_ => "Kind of Blue");
            var album = new Album();
            var view = new LabelView();
            view.Text.Set(view, new TitleEquation(titles, album));
            view.Text.IfDirtyDoClean();

            view.Text.Set(view, "Fixed");
            Assert.True(view.Text.IfDirtyDoClean());
            Assert.Equal("Fixed", view.Text.Value);

            var calls = view.DirtyCalls;
            titles.Set(album, "Blue Train");
            // The fixed value disconnected the equation, so the model change neither reaches Dirty
            // nor leaves the property dirty.
            Assert.Equal(calls, view.DirtyCalls);
            Assert.False(view.Text.IfDirtyDoClean());
            Assert.Equal("Fixed", view.Text.Value);
        }
    }
}
