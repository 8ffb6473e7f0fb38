/*
 * Compiles small API assemblies in memory with Roslyn and writes them to a temporary directory.
 * The Codegen program is then run on them to produce a remote types assembly. That assembly is
 * loaded by reflection, and its TypeDirectory.GetTypes gives the descriptors checked for the
 * by-reference interface and the by-value class. Further tests cover nested generic collections,
 * the skip on an up-to-date second run, and the argument errors that exit with 1 without writing
 * output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Zalsabex.Broker.Remoting;
using Xunit;

namespace Zalsabex.Tests.Tools
{
    public sealed class CodegenTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "codegen-" + Guid.NewGuid().ToString("N"));

        public CodegenTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        // A small API assembly in the core library's form: a value sent by its properties and an
        // interface sent by reference, answering through a result callback.
        const string Api = @"
using Base;
using Zalsabex.Broker.Remoting;
namespace Sample.Api
{
    [ByVal] public sealed class Greeting { public string Text { get; set; } public int Count { get; set; } public bool Empty => Text == null; }
    [ByRef] public interface Greeter { string Name { get; } void Greet(Greeting greeting, ResultCallback<string> cb_result); }
}";

        // A value carrying nested collections: a dictionary of dictionaries, a sequence of sequences.
        const string NestedApi = @"
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
namespace Sample.Api
{
    [ByVal] public sealed class Tally { public Dictionary<string, Dictionary<string, int>> Counts { get; set; } public IEnumerable<IEnumerable<int>> Groups { get; set; } }
}";

        string WriteApi(string api = Api)
        {
            // TRUSTED_PLATFORM_ASSEMBLIES lists the running framework's assemblies, joined by the
            // path separator. These become the sample's references, so it compiles against the
            // same runtime as the test.
            var runtime = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator);
            // The assembly that defines ByRefAttribute is added so the sample's remoting
            // attributes resolve. Distinct keeps it from being listed twice if the runtime list
            // already holds it.
            var compilation = CSharpCompilation.Create("Sample.Api", new[] { CSharpSyntaxTree.ParseText(api) },
                runtime.Append(typeof(ByRefAttribute).Assembly.Location).Distinct().Select(r => MetadataReference.CreateFromFile(r)),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var path = Path.Combine(_dir, "Sample.Api.dll");
            // A failed emit fails the test here, before Codegen ever sees the input.
            Assert.True(compilation.Emit(path).Success);
            return path;
        }

        [Fact]
        public void Run_WritesTheRemoteTypesAssembly_AndSkipsItWhenUpToDate()
        {
            var input = WriteApi();
            var output = Path.Combine(_dir, "Zalsabex.Broker.Api.Remote.dll");

            // Codegen runs in _dir. "-t" gives the thread name, "-o" the output path, and the
            // input assembly comes last.
            var run = ProgramRun.Run("Codegen", _dir, "-t", "Zalsabex.Broker.RemotingThread", "-o", output, input);

            Assert.True(run.Exit == 0, run.Err);
            // The directory the server's remote brokers register, as RemotingTypeHelper reads it.
            var types = (TypeDescriptor[])Assembly.LoadFrom(output).GetType("TypeDirectory").GetMethod("GetTypes").Invoke(null, new object[] { null });
            var greeter = Assert.Single(types, t => t.Type.FullName == "Sample.Api.Greeter");
            // Method names are written as the interface's full name, then "::", then the method.
            Assert.Contains(greeter.Methods, m => m.Name == "Sample.Api.Greeter::Greet");
            var greeting = Assert.Single(types, t => t.Type.FullName == "Sample.Api.Greeting");
            // Property names are split on "::" to keep only the property part, and they are sorted
            // so their order does not matter. Empty, which has only a computed getter, must not be
            // in the list.
            Assert.Equal(new[] { "Count", "Text" }, greeting.Properties.Select(p => p.Name.Split("::")[1]).OrderBy(n => n));

            var again = ProgramRun.Run("Codegen", _dir, "-t", "Zalsabex.Broker.RemotingThread", "-o", output, input);
            Assert.Equal(0, again.Exit);
            // The second run with the same input and output exits 0 and reports the skip on
            // stderr.
            Assert.Contains("Skipping remoting_codegen because output files are up to date", again.Err);
        }

        [Fact]
        public void Run_WithNestedCollections_WritesTheRemoteTypesAssembly()
        {
            var input = WriteApi(NestedApi);
            var output = Path.Combine(_dir, "Zalsabex.Broker.Api.Remote.dll");

            var run = ProgramRun.Run("Codegen", _dir, "-t", "Zalsabex.Broker.RemotingThread", "-o", output, input);

            Assert.True(run.Exit == 0, run.Err);
            Assert.True(File.Exists(output));
        }

        [Fact]
        public void Run_WithoutInputOutputOrThread_OrWritingAnInput_PrintsWhyAndExits1()
        {
            var cases = new[]
            {
                (new[] { "-t", "T", "-o", "out.dll" }, "No input assemblies specified"),
                (new[] { "-t", "T", "in.dll" }, "Output assembly not specified"),
                (new[] { "-o", "out.dll", "in.dll" }, "Thread name not specified"),
                (new[] { "-t", "T", "-o", "in.dll", "in.dll" }, "Output file is also an input file."),
            };
            foreach (var (args, error) in cases)
            {
                var run = ProgramRun.Run("Codegen", _dir, args);
                Assert.Equal(1, run.Exit);
                Assert.Contains(error, run.Err);
            }
            // None of the refused cases may leave out.dll behind.
            Assert.False(File.Exists(Path.Combine(_dir, "out.dll")));
        }
    }
}
