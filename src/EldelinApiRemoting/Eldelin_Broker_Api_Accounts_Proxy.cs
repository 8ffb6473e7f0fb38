using System;
using System.Runtime.CompilerServices;
using System.IO;
using Eldelin.Concurrency;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;


public class Eldelin_Broker_Api_Accounts_Proxy
:SharedObject<Eldelin_Broker_Api_Accounts_Proxy, RemotingThread>
,IReferenceTypeProxy
,Zalsabex.Broker.Api.Accounts

{
    /// <summary>
    /// Used for every remote call, and for decoding object references in replies and property
    /// streams.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Identifies the remote object and is passed as the target of each CallMethod.
    /// </summary>
    readonly long _oid;
    /// <summary>
    /// Cached property values, written only by Populate and Reset and read by the explicit
    /// interface getters below.
    /// </summary>
    Zalsabex.Broker.Api.AccountStatus _backing__Eldelin_Broker_Api_Accounts_accountstatus;
    Zalsabex.Broker.Api.Account _backing__Eldelin_Broker_Api_Accounts_account;
    Zalsabex.Broker.Api.MachineStatus _backing__Eldelin_Broker_Api_Accounts_machinestatus;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BumpMachine> _backing__Eldelin_Broker_Api_Accounts_bumpmachines;
    bool _backing__Eldelin_Broker_Api_Accounts_supportsfacebook;
    bool _backing__Eldelin_Broker_Api_Accounts_isssosupported;

    internal Eldelin_Broker_Api_Accounts_Proxy (IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_Accounts_Proxy Copy ()
    {
        // MemberwiseClone is shallow, so the clone shares the context, the cached Account and the
        // BumpMachines list with this instance.
        Eldelin_Broker_Api_Accounts_Proxy clone = (Eldelin_Broker_Api_Accounts_Proxy)this.MemberwiseClone ();
        return clone;
    }

    IRemotingContext IReferenceTypeProxy.Context
     {
         get { return _cx; }
     }

    long IReferenceTypeProxy.ObjectId
     {
         get { return _oid; }
     }

    internal void Reset ()
    {
        // Enums are reset by casting 0, so they return to whichever member has value 0, which need
        // not be a named member.
        _backing__Eldelin_Broker_Api_Accounts_accountstatus = (Zalsabex.Broker.Api.AccountStatus)0;
        _backing__Eldelin_Broker_Api_Accounts_account = default(Zalsabex.Broker.Api.Account);
        _backing__Eldelin_Broker_Api_Accounts_machinestatus = (Zalsabex.Broker.Api.MachineStatus)0;
        _backing__Eldelin_Broker_Api_Accounts_bumpmachines = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BumpMachine>);
        _backing__Eldelin_Broker_Api_Accounts_supportsfacebook = default(bool);
        _backing__Eldelin_Broker_Api_Accounts_isssosupported = default(bool);
    }

    /// <summary>
    /// Reads (key, value) pairs until a zero key. Each key indexes props, and the mapping's
    /// LocalId, not the key itself, picks the field. For example, a key of 7 whose mapping has
    /// LocalId 5 reads a boolean into the SupportsFacebook field. Keys with any other LocalId are
    /// skipped through the mapping, so pos stays aligned with the next pair.
    /// </summary>
    internal void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // On an update, all cached values are cleared first, so any property missing from this
        // stream reverts to its default instead of keeping the old value.
        if (!initial) {
            WriteBarrier (false);
            Reset ();
        }

        int key;
        while ((key = RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping map = props [key];
            
            switch (map.LocalId) {
                case 1:
                    _backing__Eldelin_Broker_Api_Accounts_accountstatus = (Zalsabex.Broker.Api.AccountStatus)RemotingUtils.ReadInteger (r, ref pos);
                    break;
                case 2:
                    // References are decoded through the context, which reads the object from the
                    // stream and advances pos.
                    _backing__Eldelin_Broker_Api_Accounts_account = (Zalsabex.Broker.Api.Account)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_Accounts_machinestatus = (Zalsabex.Broker.Api.MachineStatus)RemotingUtils.ReadInteger (r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_Accounts_bumpmachines = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BumpMachine>)_cx.GetObject(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_Accounts_supportsfacebook = RemotingUtils.ReadBoolean (r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_Accounts_isssosupported = RemotingUtils.ReadBoolean (r, ref pos);
                    break;
                default:
                    map.Skip (r, ref pos);
                    break;
            }
        }

        // Changed fires only for updates, after every field has been replaced, so handlers see the
        // complete new state; the initial fill raises nothing.
        if (!initial) {
            FireEvent<Action<Zalsabex.Broker.Api.Accounts>> (Eldelin_Broker_Api_Accounts_ChangedEvent, h => h (this));
        }

    }

    /// <summary>
    /// No event ids are defined for this type, so every incoming event id throws
    /// MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        switch (eid) {
        default:
            throw new MissingEventException ("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Static, so a single Event object is the key for AddHandler, RemoveHandler and FireEvent
    /// across all instances.
    /// </summary>
    static Event<Action<Zalsabex.Broker.Api.Accounts > > Eldelin_Broker_Api_Accounts_ChangedEvent=new  Event<Action<Zalsabex.Broker.Api.Accounts > > ();
    event Action<Zalsabex.Broker.Api.Accounts > Zalsabex.Broker.Api.Accounts.Changed {
        add { AddHandler (Eldelin_Broker_Api_Accounts_ChangedEvent, value); }
        remove { RemoveHandler (Eldelin_Broker_Api_Accounts_ChangedEvent, value); }
    }

    /// <summary>
    /// Sends method 51 with email then password, and the order must match what the remote side
    /// reads. On success the reply is decoded as an Account reference. On failure the original
    /// result is wrapped so its error carries through. Either way the callback runs via
    /// clientcx.Post, and it is skipped entirely when null.
    /// </summary>
    void Zalsabex.Broker.Api.Accounts.Login (string email, string password, ResultCallback<Zalsabex.Broker.Api.Account> cb_result)
    {
        Post (delegate (ClientContext clientcx) {
                        using (var st = new MemoryStream ()) {
                            RemotingUtils.WriteString (email, st);
                                                        RemotingUtils.WriteString (password, st);
                                                        _cx.CallMethod(_oid, 51, st.ToArray(), delegate(Result<byte[]> result){
        if (result.IsSuccess) {
            int pos = 0; var r = result.Value;
            var ret = (Zalsabex.Broker.Api.Account)_cx.GetObject(r, ref pos);
            if (cb_result!=null) clientcx.Post (()=> cb_result (new Result<Zalsabex.Broker.Api.Account> (ret)));
        } else {
            if (cb_result!=null) clientcx.Post (()=> cb_result (new Result<Zalsabex.Broker.Api.Account>(result)));
        }});
            }
        });
    }

    /// <summary>
    /// Method 52 takes no arguments, so an empty buffer is sent, and the reply holds a single
    /// string.
    /// </summary>
    void Zalsabex.Broker.Api.Accounts.LoginSSOGenerateUrl (ResultCallback<string> cb_url)
    {
        Post (delegate (ClientContext clientcx) {
                        using (var st = new MemoryStream ()) {
                                                        _cx.CallMethod(_oid, 52, st.ToArray(), delegate(Result<byte[]> result){
        if (result.IsSuccess) {
            int pos = 0; var r = result.Value;
            var ret = RemotingUtils.ReadString(r, ref pos);
            if (cb_url!=null) clientcx.Post (()=> cb_url (new Result<string> (ret)));
        } else {
            if (cb_url!=null) clientcx.Post (()=> cb_url (new Result<string>(result)));
        }});
            }
        });
    }

    /// <summary>
    /// Method 53 is sent without a reply handler, so the caller gets no success or failure signal.
    /// </summary>
    void Zalsabex.Broker.Api.Accounts.LoginSSOConfirm (string code)
    {
        Post (delegate (ClientContext clientcx) {
                        using (var st = new MemoryStream ()) {
                            RemotingUtils.WriteString (code, st);
                            _cx.CallMethod(_oid, 53, st.ToArray());
            }
        });
    }

    /// <summary>
    /// Like LoginSSOConfirm, this sends method 54 with an empty buffer and no reply handler.
    /// </summary>
    void Zalsabex.Broker.Api.Accounts.Logout ()
    {
        Post (delegate (ClientContext clientcx) {
                        using (var st = new MemoryStream ()) {
                            _cx.CallMethod(_oid, 54, st.ToArray());
            }
        });
    }

    /// <summary>
    /// The untyped Result is built from the raw reply, so only success or failure reaches the
    /// caller and no payload is decoded. Methods 56 to 59 below follow the same pattern.
    /// </summary>
    void Zalsabex.Broker.Api.Accounts.ResetPassword (string email, ResultCallback cb_result)
    {
        Post (delegate (ClientContext clientcx) {
                        using (var st = new MemoryStream ()) {
                            RemotingUtils.WriteString (email, st);
                                                        _cx.CallMethod(_oid, 55, st.ToArray(), delegate(Result<byte[]> result){
        if (cb_result!=null) clientcx.Post (()=> cb_result (new Result (result)));});
            }
        });
    }

    void Zalsabex.Broker.Api.Accounts.RefreshAccountData (ResultCallback cb_result)
    {
        Post (delegate (ClientContext clientcx) {
                        using (var st = new MemoryStream ()) {
                                                        _cx.CallMethod(_oid, 56, st.ToArray(), delegate(Result<byte[]> result){
        if (cb_result!=null) clientcx.Post (()=> cb_result (new Result (result)));});
            }
        });
    }

    void Zalsabex.Broker.Api.Accounts.BumpMachine (string machine_id_to_bump, ResultCallback cb_result)
    {
        Post (delegate (ClientContext clientcx) {
                        using (var st = new MemoryStream ()) {
                            RemotingUtils.WriteString (machine_id_to_bump, st);
                                                        _cx.CallMethod(_oid, 57, st.ToArray(), delegate(Result<byte[]> result){
        if (cb_result!=null) clientcx.Post (()=> cb_result (new Result (result)));});
            }
        });
    }

    void Zalsabex.Broker.Api.Accounts.RefreshMachineStatus (ResultCallback cb_result)
    {
        Post (delegate (ClientContext clientcx) {
                        using (var st = new MemoryStream ()) {
                                                        _cx.CallMethod(_oid, 58, st.ToArray(), delegate(Result<byte[]> result){
        if (cb_result!=null) clientcx.Post (()=> cb_result (new Result (result)));});
            }
        });
    }

    /// <summary>
    /// Method 59 writes ten arguments in parameter order. The first seven are strings, then
    /// joinmailinglist as a boolean, then birthdate, then sendemail through the optional-boolean
    /// writer, which takes the nullable value.
    /// </summary>
    void Zalsabex.Broker.Api.Accounts.UserCreate (string branding, string firstname, string lastname, string email, string password, string source, string referredby, bool joinmailinglist, string birthdate, bool? sendemail, ResultCallback cb_result)
    {
        Post (delegate (ClientContext clientcx) {
                        using (var st = new MemoryStream ()) {
                            RemotingUtils.WriteString (branding, st);
                                                        RemotingUtils.WriteString (firstname, st);
                                                        RemotingUtils.WriteString (lastname, st);
                                                        RemotingUtils.WriteString (email, st);
                                                        RemotingUtils.WriteString (password, st);
                                                        RemotingUtils.WriteString (source, st);
                                                        RemotingUtils.WriteString (referredby, st);
                                                        RemotingUtils.WriteBoolean (joinmailinglist, st);
                                                        RemotingUtils.WriteString (birthdate, st);
                                                        RemotingUtils.WriteOptionalBoolean (sendemail, st);
                                                        _cx.CallMethod(_oid, 59, st.ToArray(), delegate(Result<byte[]> result){
        if (cb_result!=null) clientcx.Post (()=> cb_result (new Result (result)));});
            }
        });
    }

    /// <summary>
    /// Each getter returns the cached value through Read, using a lambda over self instead of
    /// touching the field directly. None of them makes a remote call.
    /// </summary>
    Zalsabex.Broker.Api.AccountStatus Zalsabex.Broker.Api.Accounts.AccountStatus
     {
         get { return Read (self => self._backing__Eldelin_Broker_Api_Accounts_accountstatus); }
     }

    Zalsabex.Broker.Api.Account Zalsabex.Broker.Api.Accounts.Account
     {
         get { return Read (self => self._backing__Eldelin_Broker_Api_Accounts_account); }
     }

    Zalsabex.Broker.Api.MachineStatus Zalsabex.Broker.Api.Accounts.MachineStatus
     {
         get { return Read (self => self._backing__Eldelin_Broker_Api_Accounts_machinestatus); }
     }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BumpMachine> Zalsabex.Broker.Api.Accounts.BumpMachines
     {
         get { return Read (self => self._backing__Eldelin_Broker_Api_Accounts_bumpmachines); }
     }

    bool Zalsabex.Broker.Api.Accounts.SupportsFacebook
     {
         get { return Read (self => self._backing__Eldelin_Broker_Api_Accounts_supportsfacebook); }
     }

    bool Zalsabex.Broker.Api.Accounts.IsSSOSupported
     {
         get { return Read (self => self._backing__Eldelin_Broker_Api_Accounts_isssosupported); }
     }
}
