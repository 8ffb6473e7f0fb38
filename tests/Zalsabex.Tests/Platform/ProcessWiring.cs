using System.Runtime.CompilerServices;
using Zalsabex.Platform;

// Under the test host the entry assembly is the runner, so the test assembly declares the one
// wiring the facades compose from in this process: the server's, compiled in from build/TeldeVel.
[assembly: PlatformWiring(typeof(TeldeVel.PlatformWiring))]

namespace Zalsabex.Tests.Platform
{
    static class ProcessComposition
    {
        /// <summary>
        /// A referenced program (RaldaVel) declares its own wiring too, and a process composes
        /// from the one declaration among its loaded assemblies; so the container is built as
        /// this assembly loads, before any test loads a program.
        /// </summary>
        [ModuleInitializer]
        internal static void ComposeBeforeAProgramLoads()
        {
            _ = CalriRioAccess.Itunes;
        }
    }
}
