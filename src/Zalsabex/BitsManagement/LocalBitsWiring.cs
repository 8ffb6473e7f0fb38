using System.Threading;
using Eldelin;

namespace Zalsabex.BitsManagement;

/// <summary>
/// The wiring a program declares with <c>[assembly: BitsWiring(typeof(LocalBitsWiring))]</c>:
/// overrides and the last fetched values kept in files under the data root's Bits folder, one
/// folder per program (the bits are wired as the core library loads, before a program names its
/// data folder), the process's command line for pins, and callbacks delivered on the
/// subscriber's own thread. No address of the bits service is in the code, so no fetch is wired:
/// a bit reads its pin, its override, the values cached by an earlier fetch, then its default.
/// </summary>
public sealed class LocalBitsWiring : IBitsWiringProvider
{
    public BitsPorts CreatePorts() => new()
    {
        Store = new RegistryBitStore(),
        Dispatcher = new CallingThreadBitDispatcher(),
        CommandLine = Zalsabex.CommandLine.Options,
    };
}

/// <summary>
/// Each key one file, at data root/Bits/program/key.
/// </summary>
public sealed class RegistryBitStore : IBitStore
{
    readonly string _root = AppEnvironment.GetLocalApplicationDataDirectory(null, "Bits");
    readonly string _product = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "";

    public string? Read(string key) => new EldelinRegistry(_root, _product, key).ReadStored();

    public void Write(string key, string value)
    {
        if (!new EldelinRegistry(_root, _product, key).TrySetString(value, out var error))
            throw error!;
    }
}

/// <summary>
/// Posts a callback to the synchronization context the subscriber had (a calling thread or the
/// message loop), else to the thread pool; periodic work runs on a timer.
/// </summary>
public sealed class CallingThreadBitDispatcher : IBitDispatcher
{
    Timer? _periodic;

    public object? Capture() => SynchronizationContext.Current;

    public void Post(object? captured, System.Action callback)
    {
        if (captured is SynchronizationContext cx)
            cx.Post(_ => callback(), null);
        else
            ThreadPool.QueueUserWorkItem(_ => callback());
    }

    public void SchedulePeriodic(int intervalMs, System.Action callback)
        => _periodic = new Timer(_ => callback(), null, intervalMs, intervalMs);
}
