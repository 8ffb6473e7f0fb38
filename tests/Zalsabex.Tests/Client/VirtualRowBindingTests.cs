using System;
using QuameRio;
using Zalsabex.Tests.ZendazoRuntime;
using Zendazo;
using Zendazo.Runtime;
using Xunit;

namespace Zalsabex.Tests.Client
{
    /// <summary>
    /// A pooled row of a virtual list is rebound to another item: the script's `row.data`, read
    /// through the row context's generated adapter, follows it.
    /// </summary>
    public class VirtualRowBindingTests
    {
        [Fact]
        public void RowData_FollowsTheRebinding()
        {
            var b = new Broox();
            var data = b.Code(s => s.Load("row").Member("data").Op(OpCode.Return));
            b.Dir("_global", "scope", b.Scope("row"));
            b.Dir("_global", "code", b.Code(s => { }));
            var cx = new BrooContext(b.Build(), Array.Empty<string>(), typeof(BrooContext).Assembly);
            var row = new VListRowItemCtx(cx, 0, null) { Data = "Kind of Blue" };
            cx.GlobalScope.Set("row", row);
            var eq = new Equation(cx, ((GlobalScope)cx.GlobalScope).Scope, cx.Loader.GetCode(data));
            int changes = 0;
            eq.Connect(_ => changes++);
            Assert.Equal("Kind of Blue", eq.GetStringValue());

            row.Data = "Blue Train";
            Assert.Equal(1, changes);
            Assert.Equal("Blue Train", eq.GetStringValue());
        }
    }
}
