/*
 * Sends messages in-process: each SendRequest validates the message, traces it when logging is on
 * and the message is not muted, then passes it straight to the dispatch callback with a new
 * request context. The context carries any response callback back to the caller. It captures the
 * sender's SynchronizationContext when it is built, and SendResponse uses that to choose the
 * thread the callback runs on.
 */
using System;
using System.Threading;

using Base;
using Messaging;

namespace Zalsabex.Broker;

public class InternalMessageClient : IMessageClient
{
    bool _log;
    MessageDispatchCallback _cb;

    public InternalMessageClient(MessageDispatchCallback cb) : this(cb,false)
    {
    }

    public InternalMessageClient(MessageDispatchCallback cb,Boolean log)
    {
        _log=log;
        _cb=cb;
    }
    
    public void SendRequest(IMessage m)
    {
        m.Validate("");

        if(_log && !MessageHelper.IsMuted(m)) Eldelin.Debug.WriteTrace("SENT " + StringMessageWriter.MessageToStringForLog(m));

        // With no response callback, responses sent on this context are still traced and checked
        // for finality, but they are then dropped.
        _cb(new InternalMessageClientRequestContext(_log),m);
    }
    
    public void SendRequest(IMessage m,MessageResponseCallback cb)
    {
        m.Validate("");
        
        if(_log && !MessageHelper.IsMuted(m)) Eldelin.Debug.WriteTrace("SENT " + StringMessageWriter.MessageToStringForLog(m));

        _cb(new InternalMessageClientRequestContext(cb,_log),m);
    }    
    
    /// <summary>
    /// The response is cast with "as", so a response of another type reaches cb as null. The final
    /// flag is ignored, so cb runs for every response, not only the last one.
    /// </summary>
    public void SendRequest<T>(IMessage m,Action<T> cb) where T : class, IMessage
    {
        SendRequest(m,delegate(IMessage mp,bool isfinal) { cb(mp as T); });
    }    

    /// <summary>
    /// Construction happens inside SendRequest, so SynchronizationContext.Current is the sending
    /// thread's context.
    /// </summary>
    class InternalMessageClientRequestContext : IRequestContext
    {
        /// <summary>
        /// Handlers are accepted and discarded, so Died is never raised for an in-process request.
        /// </summary>
        public event RequestContextDiedDelegate Died { add { } remove { } }
        
        MessageResponseCallback _cb;
        SynchronizationContext _cx;
        bool  _log;
        Boolean _sentfinal;

        public InternalMessageClientRequestContext(Boolean log)
            : this(null,SynchronizationContext.Current,log)
        {
        }
        
        public InternalMessageClientRequestContext(MessageResponseCallback cb,Boolean log) 
            : this(cb,SynchronizationContext.Current,log)
        {
            _cb=cb;
        }

        public InternalMessageClientRequestContext(MessageResponseCallback cb,SynchronizationContext cx,Boolean log)
        {
            _cb=cb;
            _cx=cx;
            _log=log;
        }
        
        /// <summary>
        /// The final-flag check runs before the null-callback return, so a second final response
        /// throws even when nobody listens. Dispatch runs on the thread pool when no context was
        /// captured, inline when already on the captured context, and otherwise through Post.
        /// </summary>
        public void SendResponse(IMessage m,Boolean isFinal)
        {
            if(_log && !MessageHelper.IsMuted(m)) Eldelin.Debug.WriteTrace("GOT  " + StringMessageWriter.MessageToStringForLog(m));

            if(isFinal) 
            {
                if(_sentfinal) throw new InvalidOperationException("can't send multiple final requests on same rcx");
                _sentfinal=true;
            }
            
            if(_cb==null) 
            {
                return;
            }
            
            if(_cx==null)                                   CallingThread.Current.DoThreadPoolWork((CallingThread _) => { _cb(m,isFinal); });
            else if(_cx==SynchronizationContext.Current)    _cb(m,isFinal);
            else                                            _cx.Post((object a) => { _cb(m,isFinal); },null);
        }
        public void SendResponse(IMessage m)
        {
            SendResponse(m,true);
        }
    }
}
