// Stand-in for the dotMemory profiler API: no profiler is ever attached to this process, so it
// reports no features, and a snapshot has nothing to record.
namespace JetBrains.Profiler.Api
{
    [System.Flags]
    public enum MemoryFeatures
    {
        None = 0,
        Ready = 1,
        Detach = 2,
    }

    public static class MemoryProfiler
    {
        public static MemoryFeatures GetFeatures() => MemoryFeatures.None;

        public static void GetSnapshot(string name)
        {
        }
    }
}
