/*
 * A static front for requests that forwards to a default client or to a remote broker's client. A
 * per-type-name table lets several callbacks share one subscribe request, and later responses fan
 * out to all of them. DefaultMessageClient must be assigned before any call that falls back to the
 * default client.
 */
using System;
using System.Collections.Generic;

using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Distributed;

using Base;
using Messaging;
using Eldelin.Msg;
using Eldelin.Msg.Common;
using Eldelin.Msg.Services;

namespace Zalsabex.Broker;

public static class Message
{
    /// <summary>
    /// Id stays Guid.Empty until a SubscribeResponse arrives and Unsubscribe relies on it.
    /// </summary>
    private class Subscription { public List<MessageResponseCallback> Callbacks=new List<MessageResponseCallback>(); public Guid Id=Guid.Empty; }
    private static Dictionary<String,Subscription> __subscriptions=new Dictionary<string,Subscription>();
    
    private static IMessageClient __default;
    public static void SendRequest(IMessage m)                                          { __default.SendRequest(m); }
    public static void SendRequest(IMessage m,MessageResponseCallback cb)               { __default.SendRequest(m,cb); }
    public static IMessageClient DefaultMessageClient { set { __default=value; } }

    /// <summary>
    /// Anything that is not an IRemoteBroker, including null, falls back to the default client. A
    /// remote broker without a client drops the message silently.
    /// </summary>
    public static void SendRequest(RemoteBroker apiremotebroker,IMessage m)    
    {
        IRemoteBroker remotebroker = apiremotebroker as IRemoteBroker; 
        
        if(remotebroker!=null) 
        {
            IMessageClient client = remotebroker.Message; 
            
            if(client==null) return; 
            
            client.SendRequest(m);
        } 
        else
        {
            SendRequest(m);
        }     
    }
    
    public static void SendRequest(RemoteBroker apiremotebroker,IMessage m,MessageResponseCallback cb)  
    {
        IRemoteBroker remotebroker = apiremotebroker as IRemoteBroker; 

        if(remotebroker!=null) 
        {
           IMessageClient client = remotebroker.Message;
           
           if(client==null) 
           {
               // The callback variant instead answers the caller at once with a final
               // NotConnectedErrorResponse.
               cb(new NotConnectedErrorResponse(),true);
               return; 
           }
           
           client.SendRequest(m,cb);
        } 
        else
        {        
            SendRequest(m,cb);
        }       
    }

    /// <summary>
    /// Entries are keyed by MessageTypeName, so two categories of the same message type share one
    /// subscription and one Id.
    /// </summary>
    public static void Subscribe(IMessage category,MessageResponseCallback callback)  
    {
        var isnew = !__subscriptions.TryGetValue(category.MessageTypeName,out var subscription);
        if(isnew) 
        {
            __subscriptions[category.MessageTypeName]= subscription = new Subscription();
        }

        subscription.Callbacks.Add(callback);
        
        // A subscribe request is sent only when the entry is new; later calls share it.
        if(!isnew) return;
        SendRequest(
            new SubscribeRequest { Category = category },
            delegate(IMessage r,Boolean isfinal) 
            { 
                // Final responses are ignored. A SubscribeResponse only records the Id, and every
                // other response goes to the callbacks in the list at delivery time, including
                // ones added after the request.
                if(isfinal) return; 
                
                var s = r as SubscribeResponse;
                
                if(s!=null)
                {
                    subscription.Id=s.Id;
                    return;
                }
                
                // Callbacks must not subscribe or unsubscribe this same type name while this loop
                // runs, because changing the list during foreach throws.
                foreach(var c in subscription.Callbacks)
                {
                    c(r,isfinal);
                }
            });
    }    
    
    public static void Unsubscribe(IMessage category,MessageResponseCallback callback)  
    {
        // The indexer throws KeyNotFoundException for a type name that was never subscribed.
        var s=__subscriptions[category.MessageTypeName];

        // Only removing the last callback before the Id is known is refused. With two callbacks
        // and an empty Id, removing one succeeds and leaves one.
        if(s.Id==Guid.Empty && s.Callbacks.Count==1)
        {
            throw new Exception($"Cant unsubscribe to {category.MessageTypeName} because subscription hasn't completed yet");
        }

        // Remove drops the first equal delegate. An unknown callback leaves the count unchanged,
        // so nothing is sent.
        s.Callbacks.Remove(callback);
        
        if(s.Callbacks.Count==0)
        {
            __subscriptions.Remove(category.MessageTypeName);
            
            SendRequest(new UnsubscribeRequest() { Id=s.Id });
        }
    }
}
