/*
 * Profiling hooks whose calls the compiler drops unless PROFILE is defined at the call site; the
 * bodies are empty either way.
 */
using System.Diagnostics;

namespace Zendazo.Runtime
{
    public class Profiler
    {
        [Conditional("PROFILE")]
        public static void Trace(string s)
        {
        }

        [Conditional("PROFILE")]
        public static void Push()
        {
        }

        [Conditional("PROFILE")]
        public static void Pop()
        {
        }

        [Conditional("PROFILE")]
        public static void SetLocation(string filename, int line)
        {
        }
    }
}
