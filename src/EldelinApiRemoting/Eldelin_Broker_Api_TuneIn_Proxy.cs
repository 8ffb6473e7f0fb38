/*
 * Gives the client a local view of one remote TuneIn object, addressed by a remoting context and
 * an object id. It caches the object's four properties and forwards each method call over that
 * context. Populate decodes property values from a byte stream of index/value pairs into backing
 * fields, which the getters read through Read. On updates after the first, Populate clears the
 * fields before decoding and raises Changed afterwards. Each method posts work that serializes its
 * arguments into a buffer, calls CallMethod with the object id, and posts any decoded result back
 * through clientcx to the supplied callback.
 */
#pragma warning disable 1591 // no XML doc comments for any of this boilerplate

using System;
using System.IO;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;


/// <summary>
/// Every interface member is implemented explicitly, so callers reach them only through a TuneIn or
/// IReferenceTypeProxy reference.
/// </summary>
public class Eldelin_Broker_Api_TuneIn_Proxy
    : SharedObject<Eldelin_Broker_Api_TuneIn_Proxy,RemotingThread>,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy,
        Zalsabex.Broker.Api.TuneIn
{
    //
    // remoting-related bits
    //
    
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// _cx and _oid are set once in the constructor and never reassigned; every remote call goes
    /// through _cx with _oid as its first argument.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Takes no property values, so the fields stay at their defaults until Populate fills them.
    /// </summary>
    internal Eldelin_Broker_Api_TuneIn_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_TuneIn_Proxy Copy()
    {
        // MemberwiseClone makes a shallow copy: the clone shares the same context reference,
        // object id and cached string references.
        var objcopy = (Eldelin_Broker_Api_TuneIn_Proxy)MemberwiseClone();

        return objcopy;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context 
    { get { return _cx; } }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    { get { return _oid; } }

    //
    // property-related bits
    //

    private string _backing__Eldelin_Broker_Api_TuneIn_homeurl;

    private string _backing__Eldelin_Broker_Api_TuneIn_trendingstationsurl;

    private string _backing__Eldelin_Broker_Api_TuneIn_username;

    private Zalsabex.Broker.Api.LoginStatus _backing__Eldelin_Broker_Api_TuneIn_loginstatus;

    /// <summary>
    /// Returns every cached property to its default, with LoginStatus set to the enum value 0.
    /// Populate depends on this so that a property missing from a later update reads as empty
    /// instead of keeping its old value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_TuneIn_homeurl = null;
        _backing__Eldelin_Broker_Api_TuneIn_trendingstationsurl = null;
        _backing__Eldelin_Broker_Api_TuneIn_username = null;
        _backing__Eldelin_Broker_Api_TuneIn_loginstatus = (Zalsabex.Broker.Api.LoginStatus)0;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            // On non-initial updates the write barrier and Reset run before any decoding, so the
            // fields are rebuilt from this stream alone.
            WriteBarrier(false);
            Reset();
        }

        int pidx;
        // An index of 0 ends the loop, so the stream is a series of index/value pairs closed by 0,
        // and props[0] is never treated as a property. Example: a stream decoding to 3, "x", 0
        // looks up props[3]; if its LocalId is 1, "x" becomes HomeUrl, and then the loop stops.
        while ((pidx = RemotingUtils.ReadFlexInt(r,ref pos)) != 0)
        {
            // The wire index goes through the props table instead of being switched on directly,
            // so wire indices and LocalIds can differ. An index beyond the array throws
            // IndexOutOfRangeException.
            var p = props[pidx];
            
            switch (p.LocalId)
            {
        
            case 1: // HomeUrl

                _backing__Eldelin_Broker_Api_TuneIn_homeurl = RemotingUtils.ReadString(r, ref pos);

                break;

        
            case 2: // TrendingStationsUrl

                _backing__Eldelin_Broker_Api_TuneIn_trendingstationsurl = RemotingUtils.ReadString(r, ref pos);

                break;

        
            case 3: // Username

                _backing__Eldelin_Broker_Api_TuneIn_username = RemotingUtils.ReadString(r, ref pos);

                break;

        
            case 4: // LoginStatus

                // The integer is cast to LoginStatus without a range check, so a value with no
                // named member is stored as is.
                _backing__Eldelin_Broker_Api_TuneIn_loginstatus = (Zalsabex.Broker.Api.LoginStatus)RemotingUtils.ReadInteger(r, ref pos)   ; 

                break;

            default:

                // Values for unrecognized LocalIds are stepped over through the mapping so pos
                // lands on the next index; otherwise the value's bytes would be read as an index.
                p.Skip(r, ref pos);
                break;
            }
        }
        
        if (!initial)
        {
            // Changed fires only after the whole update is decoded, so handlers see all new values
            // together. The initial population raises no event.
            FireEvent<Action<Zalsabex.Broker.Api.TuneIn>>(
              Eldelin_Broker_Api_TuneIn_ChangedEvent,
              h=>h.Invoke(this));
        }
        
    }


    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid) 
        {


        default:
            // No event ids are handled here, so every notification reaching this proxy throws
            // MissingEventException.
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    //
    // events
    //

    event Action<Zalsabex.Broker.Api.TuneIn> Zalsabex.Broker.Api.TuneIn.Changed 
    {
        add{ AddHandler<Action<Zalsabex.Broker.Api.TuneIn>>(Eldelin_Broker_Api_TuneIn_ChangedEvent, value);}
        remove{ RemoveHandler<Action<Zalsabex.Broker.Api.TuneIn>>(Eldelin_Broker_Api_TuneIn_ChangedEvent,value);}
    }
    /// <summary>
    /// The event key is static and shared by all instances; AddHandler, RemoveHandler and FireEvent
    /// receive it together with the instance they run on.
    /// </summary>
    private static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.TuneIn>> Eldelin_Broker_Api_TuneIn_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.TuneIn>>();

    //
    // methods
    //


    void Zalsabex.Broker.Api.TuneIn.CreateAccount(string username, string password, string email, string postalcode, string city, Zalsabex.Broker.Api.TuneInCountry country, Base.ResultCallback cb_result)
    {
        // Arguments are serialized into one buffer in parameter order, with country written
        // through the context's PutObject and not RemotingUtils.
        Post( clientcx => 
        {

            using (var w = new MemoryStream())
            {
        
                RemotingUtils.WriteString(username, w);

        
                RemotingUtils.WriteString(password, w);

        
                RemotingUtils.WriteString(email, w);

        
                RemotingUtils.WriteString(postalcode, w);

        
                RemotingUtils.WriteString(city, w);

        
                _cx.PutObject(country, w, false);

                _cx.CallMethod(_oid, 440, w.ToArray(),
                result=>{
                  // The untyped result is cast to Base.Result and delivered through clientcx.Post.
                  // If cb_result is null, the call is still sent and its result is dropped.
                  if (null != cb_result)
                    clientcx.Post(() => cb_result((Base.Result)result));
                });
                
            }
        
        });
    }

    void Zalsabex.Broker.Api.TuneIn.Browse(string locale, string url, Base.ResultCallback<Zalsabex.Broker.Api.TuneInBrowse> cb_result)
    {
        Post( clientcx => 
        {

            using (var w = new MemoryStream())
            {
        
                RemotingUtils.WriteString(locale, w);

        
                RemotingUtils.WriteString(url, w);

                _cx.CallMethod(_oid, 441, w.ToArray(),
                    result=>
                      {
                        // On success the reply is decoded from offset 0 as a single object. On
                        // failure the result is wrapped in a typed Result, so the callback gets
                        // the same type either way.
                        if (result.IsSuccess)
                        {
                          var b = result.Value;
                          
                          var pos = 0;
                          
            // ret is handed to the callback as is, not wrapped in a Result as Describe does.
            var ret = (Zalsabex.Broker.Api.TuneInBrowse)_cx.GetObject(b, ref pos);

                          if (null != cb_result)
                            clientcx.Post(() => cb_result(ret));
                        }
                        else
                        {
                          if (null != cb_result)
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TuneInBrowse>(result)));
                        }
                      });
            }
        
        });
    }

    void Zalsabex.Broker.Api.TuneIn.Search(string locale, string terms, Base.ResultCallback<Zalsabex.Broker.Api.TuneInBrowse> cb_result)
    {
        Post( clientcx => 
        {

            using (var w = new MemoryStream())
            {
        
                RemotingUtils.WriteString(locale, w);

        
                RemotingUtils.WriteString(terms, w);

                // Same shape as Browse, differing only in the second string argument and the value
                // passed to CallMethod.
                _cx.CallMethod(_oid, 442, w.ToArray(),
                    result=>
                      {
                        if (result.IsSuccess)
                        {
                          var b = result.Value;
                          
                          var pos = 0;
                          
            var ret = (Zalsabex.Broker.Api.TuneInBrowse)_cx.GetObject(b, ref pos);

                          if (null != cb_result)
                            clientcx.Post(() => cb_result(ret));
                        }
                        else
                        {
                          if (null != cb_result)
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TuneInBrowse>(result)));
                        }
                      });
            }
        
        });
    }

    void Zalsabex.Broker.Api.TuneIn.Describe(string locale, System.Sooid channelid, Base.ResultCallback<Zalsabex.Broker.Api.Channel> cb_result)
    {
        Post( clientcx => 
        {

            using (var w = new MemoryStream())
            {
        
                RemotingUtils.WriteString(locale, w);

        
                RemotingUtils.WriteSooid(channelid, w);

                _cx.CallMethod(_oid, 443, w.ToArray(),
                    result=>
                      {
                        if (result.IsSuccess)
                        {
                          var b = result.Value;
                          
                          var pos = 0;
                          
            var ret = (Zalsabex.Broker.Api.Channel)_cx.GetObject(b, ref pos);

                          // Here the decoded channel is wrapped explicitly in Base.Result<Channel>
                          // before delivery.
                          if (null != cb_result)
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Channel>(ret)));
                        }
                        else
                        {
                          if (null != cb_result)
                            clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Channel>(result)));
                        }
                      });
            }
        
        });
    }

    void Zalsabex.Broker.Api.TuneIn.GetCountries(Base.ResultCallback<IList<Zalsabex.Broker.Api.TuneInCountry>> cb_result)
    {
        Post( clientcx => 
        {

            using (var w = new MemoryStream())
            {
        
                // The argument buffer is empty, since this call has no parameters.
                _cx.CallMethod(_oid, 444, w.ToArray(),
                    result=>
                      {
                        if (result.IsSuccess)
                        {
                          var b = result.Value;
                          
                          var pos = 0;
                          
            // The first integer of the reply is read and discarded; only the second is used as the
            // element count.
            RemotingUtils.ReadInteger(b, ref pos);
            var nret = RemotingUtils.ReadInteger(b, ref pos);
            // Example: with a count of 2, the list starts with capacity 2, and two successive
            // GetObject calls fill it, each advancing pos past the object it read.
            var ret = new List<Zalsabex.Broker.Api.TuneInCountry>(nret);
            for (var i=0; i<nret; i++)
            {
              var op = 
            (Zalsabex.Broker.Api.TuneInCountry)_cx.GetObject(b, ref pos);
              
              ret.Add(op);
            }

                          if (null != cb_result)
                            clientcx.Post(() => cb_result(ret));
                        }
                        else
                        {
                          if (null != cb_result)
                            clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TuneInCountry>>(result)));
                        }
                      });
            }
        
        });
    }

    void Zalsabex.Broker.Api.TuneIn.ClearLogin()
    {
        Post( clientcx => 
        {

            using (var w = new MemoryStream())
            {
        
                // No callback is passed, so neither success nor failure reaches the caller.
                _cx.CallMethod(_oid, 445, w.ToArray());
            }
        
        });
    }

    void Zalsabex.Broker.Api.TuneIn.Login(string username, string password, Base.ResultCallback cb_result)
    {
        Post( clientcx => 
        {

            using (var w = new MemoryStream())
            {
        
                // Username and password are written in that order as the only two arguments.
                RemotingUtils.WriteString(username, w);

        
                RemotingUtils.WriteString(password, w);

                _cx.CallMethod(_oid, 446, w.ToArray(),
                result=>{
                  if (null != cb_result)
                    clientcx.Post(() => cb_result((Base.Result)result));
                });
                
            }
        
        });
    }

    void Zalsabex.Broker.Api.TuneIn.RetryLogin(Base.ResultCallback cb_result)
    {
        Post( clientcx => 
        {

            using (var w = new MemoryStream())
            {
        
                // Sends an empty argument buffer; the result arrives only through cb_result.
                _cx.CallMethod(_oid, 447, w.ToArray(),
                result=>{
                  if (null != cb_result)
                    clientcx.Post(() => cb_result((Base.Result)result));
                });
                
            }
        
        });
    }

    void Zalsabex.Broker.Api.TuneIn.SetDisabled(bool disable, Base.ResultCallback cb_result)
    {
        Post( clientcx => 
        {

            using (var w = new MemoryStream())
            {
        
                // The flag is the call's single argument, written as one boolean.
                RemotingUtils.WriteBoolean(disable, w);

                _cx.CallMethod(_oid, 448, w.ToArray(),
                result=>{
                  if (null != cb_result)
                    clientcx.Post(() => cb_result((Base.Result)result));
                });
                
            }
        
        });
    }



    //
    // properties
    //

    string Zalsabex.Broker.Api.TuneIn.HomeUrl 
    {
        get
        {

            // Returns the field through Read, so the value is the one Populate last stored, or
            // null after a Reset.
            return Read(self => self._backing__Eldelin_Broker_Api_TuneIn_homeurl);

        }
    }

    string Zalsabex.Broker.Api.TuneIn.TrendingStationsUrl 
    {
        get
        {

            return Read(self => self._backing__Eldelin_Broker_Api_TuneIn_trendingstationsurl);

        }
    }

    string Zalsabex.Broker.Api.TuneIn.Username 
    {
        get
        {

            return Read(self => self._backing__Eldelin_Broker_Api_TuneIn_username);

        }
    }

    Zalsabex.Broker.Api.LoginStatus Zalsabex.Broker.Api.TuneIn.LoginStatus 
    {
        get
        {

            // Reads as the enum value 0 until Populate stores a status, and again after each
            // Reset.
            return Read(self => self._backing__Eldelin_Broker_Api_TuneIn_loginstatus);

        }
    }

}
