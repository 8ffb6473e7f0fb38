using System;
using System.Reflection;
using QuameRio;
using Zendazo;
using Zendazo.Runtime;
using Xunit;

// The binding assembly of this test is the test assembly: the runtime finds the model's members on
// the TypeAdapter_* class named after its type, as in the generated bindings.
public static class TypeAdapter_Zalsabex_Tests_Client_QuameRioBinding_Track
{
    public static Value property_get_favorite(Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Tests.Client.QuameRioBinding.Track)obj).Favorite);
    }

    public static void subscribe(Binding binding, object obj)
    {
        ((Zalsabex.Tests.Client.QuameRioBinding.Track)obj).Changed += binding.Handler1;
    }

    public static void unsubscribe(Binding binding, object obj)
    {
        ((Zalsabex.Tests.Client.QuameRioBinding.Track)obj).Changed -= binding.Handler1;
    }
}

namespace Zalsabex.Tests.Client.QuameRioBinding
{
    public class Track
    {
        bool _favorite;
        public event Action<object> Changed;
        public bool Favorite { get => _favorite; set { _favorite = value; Changed?.Invoke(this); } }
    }

    /// <summary>The window the engine draws into: no native window here, one device pixel a unit.</summary>
    public class TestWindow : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "get_ScaleFactor") return 1f;
            var t = method.ReturnType;
            return t != typeof(void) && t.IsValueType ? Activator.CreateInstance(t) : null;
        }
    }

    public class QuameRioBindingTests
    {
        /// <summary>
        /// A script binds a widget's "checked" to `model.favorite`. The engine's update pass brings
        /// the shown widget up to date, and again after the model changes.
        /// </summary>
        [Fact]
        public void WidgetBoundToAModel_FollowsIt_OnTheEnginesUpdate()
        {
            var b = new Zalsabex.Tests.ZendazoRuntime.Broox();
            var eq = b.Code(a => a.Load("model").Member("favorite").Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("model", "view"));
            b.Dir("_global", "code", b.Code(a => a.Load("view").Op(OpCode.MakeEquation, eq).Op(OpCode.SetProperty, b.Str("checked")).Op(OpCode.Pop)));
            var cx = new BrooContext(b.Build(), Array.Empty<string>(), typeof(QuameRioBindingTests).Assembly);

            var engine = new Engine(null, DispatchProxy.Create<Window, TestWindow>());
            var lc = new LoadContext(engine, null, cx);
            var window = new WindowWidget(engine, lc) { Hidden = true };
            var view = new StackPanel(engine, lc);
            window.AddChild(view, default(Padding), null, default(NullSize));
            window.Visible = true;

            var track = new Track { Favorite = true };
            cx.GlobalScope.Set("model", track);
            cx.GlobalScope.Set("view", view);
            cx.GlobalScope.Run();

            Assert.False(view.Checked);
            engine.Update();
            Assert.True(view.Checked);

            track.Favorite = false;
            Assert.True(view.Checked);
            engine.Update();
            Assert.False(view.Checked);
        }

        /// <summary>
        /// A script empties a dynamic list by setting its data back to null: the engine's update
        /// takes the change instead of throwing while it rebuilds the rows.
        /// </summary>
        [Fact]
        public void DynamicList_DataSetBackToNull_IsTakenOnTheEnginesUpdate()
        {
            var b = new Zalsabex.Tests.ZendazoRuntime.Broox();
            b.Dir("_global", "scope", b.Scope());
            b.Dir("_global", "code", b.Code(a => { }));
            var cx = new BrooContext(b.Build(), Array.Empty<string>(), typeof(QuameRioBindingTests).Assembly);

            var engine = new Engine(null, DispatchProxy.Create<Window, TestWindow>());
            var lc = new LoadContext(engine, null, cx);
            var window = new WindowWidget(engine, lc) { Hidden = true };
            var list = new DynamicList(engine, lc, cx.GlobalScope);
            window.AddChild(list, default(Padding), null, default(NullSize));
            window.Visible = true;
            list._datasourceeq = new ZendazoDataSourceWithType("album", new ListDataSource<string> { "Kind of Blue" });
            engine.Update();

            list._datasourceeq = null;
            Assert.Null(Record.Exception(() => engine.Update()));
        }
    }
}
