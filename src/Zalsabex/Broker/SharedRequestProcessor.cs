/*
 * An abstract SharedObject base whose T is the subclass itself. It adds only an empty Init that
 * subclasses can override.
 */
using Base;
using Messaging;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker;

public abstract class SharedRequestProcessor<T,THREAD> : SharedObject<T,THREAD> where T : SharedRequestProcessor<T,THREAD>
{
    public SharedRequestProcessor() 
    {
    }
    
    public virtual void Init() 
    {
    }
}
