using System;
using System.Collections.Generic;
using QuameRio;
using Zendazo;
using Zendazo.Runtime;
using Xunit;
using Scope = Zendazo.Runtime.Scope;

// The binding assembly of these tests is the test assembly: the runtime finds an object's members
// on the TypeAdapter_* class named after its type, as in the generated bindings.
public static class TypeAdapter_Zalsabex_Tests_ZendazoRuntime_Album
{
    public static Value property_get_title(Binding binding, object obj)
    {
        return binding.MakeDynamic(((Zalsabex.Tests.ZendazoRuntime.Album)obj).Title);
    }

    public static void subscribe(Binding binding, object obj)
    {
        ((Zalsabex.Tests.ZendazoRuntime.Album)obj).Changed += binding.Handler1;
    }

    public static void unsubscribe(Binding binding, object obj)
    {
        ((Zalsabex.Tests.ZendazoRuntime.Album)obj).Changed -= binding.Handler1;
    }
}

namespace Zalsabex.Tests.ZendazoRuntime
{
    // Some generated adapters stand in a namespace; the runtime finds them by their simple name.
    public static class TypeAdapter_Zalsabex_Tests_ZendazoRuntime_Disc
    {
        public static Value property_get_number(Binding binding, object obj)
        {
            return binding.MakeDynamic(((Disc)obj).Number);
        }
    }

    public class Disc
    {
        public int Number;
    }

    public class Album
    {
        string _title;
        public event Action<object> Changed;
        public string Title { get => _title; set { _title = value; Changed?.Invoke(this); } }
        public int Listeners => Changed?.GetInvocationList().Length ?? 0;
    }

    public class LabelView : IZendazoPropertyHost
    {
        public StringZendazoProperty Text = new StringZendazoProperty("");
        public int DirtyCalls;
        public void Dirty() { DirtyCalls++; }

        [ZendazoProperty("text")]
        public object _texteq { set { Text.Set(this, value); } }
    }

    public class ZendazoRuntimeTests
    {
        static BrooContext Context(Broox b)
        {
            return new BrooContext(b.Build(), Array.Empty<string>(), typeof(ZendazoRuntimeTests).Assembly);
        }

        /// <summary>
        /// The global script binds a view's text to `model.title + "!"`; the view follows the model.
        /// </summary>
        [Fact]
        public void BoundProperty_FollowsTheModel()
        {
            var b = new Broox();
            var eq = b.Code(a => a.Load("model").Member("title").String("!").Binary(BinaryOp.Add).Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("model", "label"));
            b.Dir("_global", "code", b.Code(a => a.Load("label").Op(OpCode.MakeEquation, eq).Op(OpCode.SetProperty, b.Str("text")).Op(OpCode.Pop)));
            var cx = Context(b);
            var album = new Album { Title = "Kind of Blue" };
            var view = new LabelView();
            cx.GlobalScope.Set("model", album);
            cx.GlobalScope.Set("label", view);
            cx.GlobalScope.Run();

            Assert.True(view.Text.IfDirtyDoClean());
            Assert.Equal("Kind of Blue!", view.Text.Value);
            Assert.Equal(1, album.Listeners);

            album.Title = "Blue Train";
            Assert.Equal(2, view.DirtyCalls);
            Assert.True(view.Text.IfDirtyDoClean());
            Assert.Equal("Blue Train!", view.Text.Value);
        }

        /// <summary>
        /// With the core library as the binding assembly, scripts reach the global libraries and
        /// the runtime's own maps through the generated adapters: `math.pow(x, 2)` and
        /// `{"a": x}["a"]`.
        /// </summary>
        [Fact]
        public void Script_UsesTheGeneratedAdapters()
        {
            var b = new Broox();
            var pow = b.Code(s => s.Load("math").Member("pow").Load("x").Number(2).Op(OpCode.Call, 2, 0, 0).Op(OpCode.Return));
            var map = b.Code(s => s.String("a").Load("x").Op(OpCode.MakeMap, 1).String("a").Op(OpCode.GetSubscript).Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("x"));
            b.Dir("_global", "code", b.Code(s => { }));
            var cx = new BrooContext(b.Build(), Array.Empty<string>(), typeof(BrooContext).Assembly);
            cx.GlobalScope.Set("x", 3);
            var scope = ((GlobalScope)cx.GlobalScope).Scope;

            var eq = new Equation(cx, scope, cx.Loader.GetCode(pow));
            Assert.Equal(9, eq.GetNumberValue());
            Assert.Equal(3, new Equation(cx, scope, cx.Loader.GetCode(map)).GetNumberValue());
            cx.GlobalScope.Set("x", 4);
            Assert.Equal(16, eq.GetNumberValue());
        }

        /// <summary>
        /// Through the generated list adapter: `xs.map(f).order_by(cmp)` gives a new list and leaves
        /// xs as it was; `xs.insert(0, 4)` changes xs and tells the equation that read it; a host
        /// IList&lt;int&gt; parameter, or a list of a browser's elements, takes the list through the
        /// generated helper. A seed gives one order; popping an empty list gives undefined and
        /// changes nothing.
        /// </summary>
        [Fact]
        public void ScriptList_Methods()
        {
            var b = new Broox();
            var f = b.Function("f", new[] { "x" }, s => s.Load("x").Number(10).Binary(BinaryOp.Mul).Op(OpCode.Return));
            var cmp = b.Function("cmp", new[] { "a", "b" }, s => s.Load("b").Load("a").Binary(BinaryOp.Sub).Op(OpCode.Return));
            var mapped = b.Code(s => s.Load("xs").Member("map").Op(OpCode.MakeFunction, f).Op(OpCode.Call, 1, 0)
                .Member("order_by").Op(OpCode.MakeFunction, cmp).Op(OpCode.Call, 1, 0).Op(OpCode.Return));
            var insert = b.Code(s => s.Load("xs").Member("insert").Number(0).Number(4).Op(OpCode.Call, 2, 0, 0).Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("xs"));
            b.Dir("_global", "code", b.Code(s => { }));
            var cx = new BrooContext(b.Build(), Array.Empty<string>(), typeof(BrooContext).Assembly);
            var xs = new ZendazoList(new[] { Value.Make(2), Value.Make(3), Value.Make(1) });
            cx.GlobalScope.Set("xs", xs);
            var scope = ((GlobalScope)cx.GlobalScope).Scope;
            var eq = new Equation(cx, scope, cx.Loader.GetCode(mapped));
            int calls = 0;
            eq.Connect(_ => calls++);
            string Items(object list) => string.Join(",", ((ZendazoList)list).Select(v => v.GetNumber()));

            Assert.Equal("30,20,10", Items(eq.GetObjectValue()));
            Assert.Equal("2,3,1", Items(xs));
            new Interpreter(cx).Run(scope, cx.Loader.GetCode(insert), ArgList.Empty, "insert");
            Assert.Equal(1, calls);
            Assert.Equal("40,30,20,10", Items(eq.GetObjectValue()));

            var ints = (System.Collections.Generic.IList<int>)cx.Binding.CoerceValue(Value.Make(xs), typeof(System.Collections.Generic.IList<int>));
            Assert.Equal(4, ints[0]);
            var works = cx.Binding.CoerceValue(Value.Make(xs), typeof(System.Collections.Generic.IList<Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.PerformerWorkFocus>.Element>));
            Assert.IsAssignableFrom<System.Collections.Generic.IList<Zalsabex.Client.Models.Browser<Zalsabex.Broker.Api.WorkLite, Zalsabex.Client.Models.PerformerWorkFocus>.Element>>(works);

            Assert.Equal(Items(xs.constmethod_randomized_seed(7)), Items(xs.constmethod_randomized_seed(7)));
            var empty = new ZendazoList();
            empty.Changed += _ => calls++;
            Assert.True(empty.method_pop().IsUndefined);
            Assert.Equal(1, calls);
        }

        class ListView : IZendazoPropertyHost
        {
            public DataSourceZendazoProperty Data = new DataSourceZendazoProperty(null);
            public void Dirty() { }
        }

        /// <summary>
        /// A list made by a script (`["a", x]`) feeds a view's data source property: the view reads
        /// the items' host values and hears of the list's changes.
        /// </summary>
        [Fact]
        public void ScriptList_FeedsADataSourceProperty()
        {
            var b = new Broox();
            var list = b.Code(s => s.String("a").Load("x").Op(OpCode.MakeList, 2).Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("x"));
            b.Dir("_global", "code", b.Code(s => { }));
            var cx = Context(b);
            cx.GlobalScope.Set("x", 3);
            var view = new ListView();
            view.Data.Set(view, new Equation(cx, ((GlobalScope)cx.GlobalScope).Scope, cx.Loader.GetCode(list)));
            view.Data.IfDirtyDoClean();

            var ds = view.Data.Value;
            Assert.Equal(2, ds.Count);
            Assert.Equal("a", ds[0]);
            Assert.Equal(3.0, ds[1]);
            int changes = 0;
            ds.Changed += _ => changes++;
            ((ZendazoList)ds).method_push(Value.Make(4));
            Assert.Equal(1, changes);
            Assert.Equal(3, ds.Count);
        }

        /// <summary>
        /// A change reaches the equations that read the changed equation, once until they are read
        /// again; and an equation follows only what its last evaluation read.
        /// </summary>
        [Fact]
        public void Dirty_PropagatesOncePerChange_AndFollowsOnlyWhatWasRead()
        {
            var b = new Broox();
            // a = x ; eq = cond ? a : y  (each Load and the jump take two bytes: the else branch
            // starts at 7)
            var a = b.Code(s => s.Load("x").Op(OpCode.Return));
            var c = b.Code(s => s.Load("cond").Op(OpCode.JumpIfFalse, 7).Load("a").Op(OpCode.Return).Load("y").Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("x", "y", "cond", "a"));
            b.Dir("_global", "code", b.Code(s => s.Op(OpCode.MakeEquation, a).Store("a")));
            var cx = Context(b);
            var global = cx.GlobalScope;
            global.Set("x", 1);
            global.Set("y", 2);
            global.Set("cond", true);
            global.Run();

            var scope = ((GlobalScope)global).Scope;
            var eq = new Equation(cx, scope, cx.Loader.GetCode(c));
            int calls = 0;
            eq.Connect(_ => calls++);
            Assert.Equal(1, eq.GetNumberValue());

            global.Set("x", 10);
            global.Set("x", 11);
            Assert.Equal(1, calls);
            Assert.Equal(11, eq.GetNumberValue());

            global.Set("y", 20);
            Assert.Equal(1, calls);

            global.Set("cond", false);
            Assert.Equal(2, calls);
            Assert.Equal(20, eq.GetNumberValue());
            global.Set("x", 12);
            Assert.Equal(2, calls);
        }

        /// <summary>
        /// A scope reads through its parents, its declared names shadow theirs, an assignment goes
        /// to the scope that holds the name, and an unknown name fails.
        /// </summary>
        [Fact]
        public void Scope_LookupShadowingAndAssignment()
        {
            var b = new Broox();
            var inner = b.Scope("ctx");
            var loader = new BrooxLoader(b.Build(), Array.Empty<string>());
            var parent = new Scope(null, null, null, true);
            parent.Set("ctx", "outer");
            parent.Set("count", 1);
            var child = new Scope(null, parent, loader.GetScope(inner), false);

            Assert.True(child.Get("ctx").IsUndefined);
            Assert.Equal("outer", parent.Get("ctx").GetString());
            Assert.Equal(1, child.Get("count").GetNumber());

            child.Assign("count", Value.Make(2));
            Assert.Equal(2, parent.Get("count").GetNumber());
            child.Assign("fresh", Value.Make(3));
            Assert.Throws<BrooRuntimeException>(() => { parent.Get("fresh"); });
            Assert.Equal(3, child.Get("fresh").GetNumber());
        }

        /// <summary>
        /// An equation read while nothing observes it lets go of the objects it watches when the
        /// context releases unobserved equations.
        /// </summary>
        [Fact]
        public void UnobservedEquation_IsReleased()
        {
            var b = new Broox();
            var code = b.Code(s => s.Load("model").Member("title").Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("model"));
            b.Dir("_global", "code", b.Code(s => { }));
            var cx = Context(b);
            var album = new Album { Title = "Giant Steps" };
            cx.GlobalScope.Set("model", album);
            var eq = new Equation(cx, ((GlobalScope)cx.GlobalScope).Scope, cx.Loader.GetCode(code));

            Assert.Equal("Giant Steps", eq.GetStringValue());
            Assert.Equal(1, album.Listeners);
            cx.ReleaseUnobservedEquations();
            Assert.Equal(0, album.Listeners);
            Assert.Equal("Giant Steps", eq.GetStringValue());
        }

        [Fact]
        public void NamespacedAdapter_IsFound()
        {
            var b = new Broox();
            var code = b.Code(s => s.Load("disc").Member("number").Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("disc"));
            b.Dir("_global", "code", b.Code(s => { }));
            var cx = Context(b);
            cx.GlobalScope.Set("disc", new Disc { Number = 2 });
            Assert.Equal(2, new Equation(cx, ((GlobalScope)cx.GlobalScope).Scope, cx.Loader.GetCode(code)).GetNumberValue());
        }

        /// <summary>
        /// Through the generated file metadata adapter, `tags.file_media_number` is the media
        /// number taken from the filename, not the tag's.
        /// </summary>
        [Fact]
        public void FileMediaNumber_IsTheFilenames()
        {
            var b = new Broox();
            var code = b.Code(s => s.Load("tags").Member("file_media_number").Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("tags"));
            b.Dir("_global", "code", b.Code(s => { }));
            var cx = new BrooContext(b.Build(), Array.Empty<string>(), typeof(BrooContext).Assembly);
            cx.GlobalScope.Set("tags", new Zalsabex.Broker.Api.FileMetadata { MediaNumber = 1, MediaNumberFromFilename = 2 });
            Assert.Equal(2, new Equation(cx, ((GlobalScope)cx.GlobalScope).Scope, cx.Loader.GetCode(code)).GetNumberValue());
        }

        /// <summary>
        /// + joins when either side is a string and adds otherwise; == compares loosely.
        /// </summary>
        [Fact]
        public void Operators_AddJoinsStrings_EqualityIsLoose()
        {
            Assert.Equal("12", Interpreter.Binary(BinaryOp.Add, Value.Make("1"), Value.Make(2)).GetString());
            Assert.Equal(3, Interpreter.Binary(BinaryOp.Add, Value.Make(1), Value.Make(2)).GetNumber());
            Assert.True(Interpreter.Binary(BinaryOp.Eq, Value.Make("1"), Value.Make(1)).GetBoolean());
            Assert.True(Interpreter.Binary(BinaryOp.Lt, Value.Make("9"), Value.Make(10)).GetBoolean());
        }

        /// <summary>
        /// A number that is none (0 / 0) joins a string by its name.
        /// </summary>
        [Fact]
        public void Join_NotANumber_GivesItsName()
        {
            var ratio = Interpreter.Binary(BinaryOp.Div, Value.Make(0), Value.Make(0));
            Assert.Equal("ratio NaN", Interpreter.Binary(BinaryOp.Add, Value.Make("ratio "), ratio).GetString());
        }

        /// <summary>
        /// A script list of maps read as a list of dictionaries: each map converts to a dictionary
        /// that looks its keys up through the list's binding.
        /// </summary>
        [Fact]
        public void ListOfMaps_ReadAsDictionaries_FindsTheirEntries()
        {
            var binding = new Binding(null, typeof(ZendazoRuntimeTests).Assembly);
            var map = new ZendazoMap(new[] { "genre" }, new[] { Value.Make("Jazz") });
            var list = new IList_Adapter<IDictionary<string, string>>(binding, new ZendazoList(new[] { binding.MakeDynamic(map) }));
            Assert.Equal("Jazz", list[0]["genre"]);
        }
    }
}
