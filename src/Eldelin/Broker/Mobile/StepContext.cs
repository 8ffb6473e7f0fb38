/*
 * Declares the page outcomes and a step context that queues or runs steps, sends fragments, and
 * records an abort error.
 */
using System.Threading.Tasks;
using Base;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.Broker.Mobile;

namespace Eldelin.Broker.Mobile {
public enum PageStatus
{
    Completed,
    Aborted
}

public interface StepContext
{
    void QueueStep();
    void Step();
    Task Send(Fragment fragment);
    void Abort(PageException error);

    bool IsAborted { get; }
    PageException Error { get; }
}

}
