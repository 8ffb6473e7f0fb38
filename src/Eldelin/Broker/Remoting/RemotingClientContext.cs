/*
 * Provides a client threading context built on SynchronizationContextThread. The abstract
 * RemotingClientContext leaves Post open, and the generic form sends every post to the static
 * SharedState<THREAD>.Post for its type argument. ObjectProxyDescriptor pairs a type descriptor
 * with a weak reference, so holding the descriptor does not keep the object alive.
 * RemotingTestHelper lets tests make callers wait on a shared delay task.
 */
using Base;
using Base;
using Eldelin.Concurrency;
using System;
using System.Threading.Tasks;

namespace Eldelin.Broker.Remoting
{
  /// <summary>
  /// A RemotingClientContext allows remote calls to execute within a known and controlled threading context.
  /// The client may specify the thread used internally by using RemotingClientContext{T}.
  /// </summary>
  public sealed class RemotingClientContext<THREAD> : RemotingClientContext
  {
    public RemotingClientContext() {}
    public RemotingClientContext(String name) : base(name){}

    public override void Post(Action<ClientContext> postback)
    {
      SharedState<THREAD>.Post(postback);
    }
  }

  internal struct ObjectProxyDescriptor
  {
    public readonly TypeDescriptor TypeDescriptor;
    public readonly WeakReference ObjectReference;

    public ObjectProxyDescriptor(TypeDescriptor typedescriptor, Object o)
    {
      TypeDescriptor = typedescriptor;
      ObjectReference = new WeakReference(o);
    }
  }

  [CLSCompliant(false)]
  public abstract class RemotingClientContext : SynchronizationContextThread, IDisposable
  {
    public abstract void Post(Action<ClientContext> postback);
    public RemotingClientContext() {}
    public RemotingClientContext(String name)
      : base(name)
    {
    }

    public void Dispose()
    {
      Stop();
    }

    /// <summary>
    /// The finalizer calls Dispose, so Stop also runs when a context is collected without being
    /// disposed.
    /// </summary>
    ~RemotingClientContext()
    {
      Dispose();
    }
  }
  public static class RemotingTestHelper
  {
    static Task UnresponsiveTask { get; set; }

    public static void SimulateUnresponsiveness(TimeSpan ts)
    {
      UnresponsiveTask = Task.Delay(ts);
    }

    public static void SimulateUnresponsivenessIfNeeded()
    {
      // Loops because the delay may be replaced while waiting and stops only once the task just
      // awaited is still current. For example, a 1 s delay replaced by a 5 s one during the wait
      // is followed by waiting on the 5 s one.
      for (var ut = UnresponsiveTask; ut != null; ut = UnresponsiveTask)
      {
        ut.Wait();
        if (ut == UnresponsiveTask)
          break;
      }
    }

    public static async Task SimulateUnresponsivenessIfNeededAsync()
    {
      var ut = UnresponsiveTask;

      while (ut != null)
      {
        await ut;

        if (ut == UnresponsiveTask)
          break;

        ut = UnresponsiveTask;
      }
    }
  }
}
