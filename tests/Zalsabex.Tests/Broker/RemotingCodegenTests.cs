/*
 * Runs the remoting code generator on small interfaces and checks pieces of the C# text it writes:
 * the adapter, descriptor and proxy of a reference type, and the event ids of a query type. Each
 * test builds a reflection environment, makes a reference type from a .NET type and asserts
 * substrings of the output, so the spacing and naming of the generated text must match exactly.
 */
using System;
using System.Collections.Generic;
using Base;
using Eldelin.Broker.Remoting;
using Xunit;

namespace Zalsabex.Tests.Broker
{
    public class RemotingCodegenTests
    {
        public interface Counter
        {
            int Count { get; }
            void Add(int by, ResultCallback<int> cb_result);
            event Action<Counter> Changed;
            event Action<Counter, int> Overflow;
        }

        [Fact]
        public void GenRefType_WritesAdapterDescriptorAndProxyOfAnApiInterface()
        {
            // The thread name given here reappears as the thread type argument of the proxy's
            // SharedObject base class.
            var env = new Reflection.Env("RemotingThread", new Dictionary<Type, Type>(), 0, 0, 0);
            var result = (Codegen.GenTypeResult.GenType)Codegen.gen_reftyp(env, Reflection.make_reftype(env, typeof(Counter)));
            string adapter = result.Item1.Value, descriptor = result.Item2, proxy = result.Item3.Value;

            // The generated class names take the type's full name with its separators turned into
            // underscores.
            const string name = "Zalsabex_Tests_Broker_RemotingCodegenTests_Counter";
            Assert.Contains($"public class {name}_Adapter : ITypeAdapter {{", adapter);
            // The server binds the event that carries a payload; Changed is raised by the proxy itself.
            Assert.Contains("o.Overflow += ev_Overflow;", adapter);
            Assert.DoesNotContain("ev_Changed", adapter);
            Assert.Contains("arg_by = RemotingUtils.ReadInteger(r, ref pos);", adapter);
            Assert.Contains("new PropertyDescriptor(1, \"int Zalsabex.Tests.Broker.RemotingCodegenTests.Counter::Count\", PropertyType.Int)", descriptor);
            Assert.Contains($"public class {name}_Proxy : SharedObject<{name}_Proxy,RemotingThread>, IReferenceTypeProxy, Zalsabex.Tests.Broker.RemotingCodegenTests.Counter {{", proxy);
            Assert.Contains($"FireEvent({name}_ChangedEvent, h => h(this));", proxy);
            Assert.Contains("_cx.CallMethod(_oid, 1, ms.ToArray(), result => {", proxy);
        }

        [Fact]
        public void GenQueryRefType_BindsEachQueryEventToTheIdOfItsName()
        {
            var env = new Reflection.Env("RemotingThread", new Dictionary<Type, Type>(), 0, 0, 0);
            var result = (Codegen.GenTypeResult.GenType)Codegen.gen_query_reftyp(env, Reflection.make_reftype(env, typeof(Zalsabex.Broker.Api.Query<string>)));
            // The spaces after each constant belong to the expected text, so the generator's
            // column alignment is checked as well.
            Assert.Contains("RemoteQuery.EVENTID_ELEMENTADDED,   \"Eldelin.Broker.Api.Query<string>::ElementAdded\"", result.Item2);
            Assert.Contains("RemoteQuery.EVENTID_ELEMENTREMOVED, \"Eldelin.Broker.Api.Query<string>::ElementRemoved\"", result.Item2);
        }
    }
}
