/*
 * Implements a client-side proxy for one remote object, identified by a remoting context and an
 * object id. It keeps a local snapshot of nine properties. Populate decodes that snapshot from a
 * byte buffer of id/value pairs, and any update after the first clears the old values and raises
 * Changed. Each interface method becomes an asynchronous call: the work runs inside Post, the
 * arguments are written to a MemoryStream, and CallMethod sends them with a fixed numeric method
 * id. The reply is decoded and handed to the caller's callback through clientcx.Post. Property
 * getters only read the snapshot through Read and never contact the remote side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Base;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;


#pragma warning disable 0219

/// <summary>
/// Proxy type whose state lives in the nine backing fields at the end of the class. Copy, Read,
/// WriteBarrier, Post, FireEvent, AddHandler and RemoveHandler come from the SharedObject base and
/// are used here as given.
/// </summary>
public class Eldelin_Broker_Api_Zenvenex_Proxy : SharedObject<Eldelin_Broker_Api_Zenvenex_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Zenvenex
{
    /// <summary>
    /// Remoting context used for every CallMethod, GetObject and PutObject in this class; set once
    /// in the constructor.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Remote object id passed as the first argument of every CallMethod, so every call from this
    /// proxy targets the same remote object.
    /// </summary>
    readonly long _oid;

    #region Remoting methods, event handlers and properties

    /// <summary>
    /// Static, so one Event instance is shared by every proxy of this type. FireEvent passes the
    /// firing proxy as the argument, which lets a handler tell which instance changed.
    /// </summary>
    static Event<Action<Zalsabex.Broker.Api.Zenvenex>> Eldelin_Broker_Api_Zenvenex_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Zenvenex>>();

    #endregion

    #region Constructor, Copy and Remoting interface

    /// <summary>
    /// Stores only the context and id; every backing field keeps its default value until Populate
    /// is first called.
    /// </summary>
    internal Eldelin_Broker_Api_Zenvenex_Proxy(IRemotingContext cx, long oid)
    {
        // Both fields are readonly, so a proxy cannot be re-pointed at another context or object
        // after construction.
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: the copy shares _cx, _oid and the same DataList
    /// reference in the available-formats field, while the value-typed fields are copied.
    /// </summary>
    protected override Eldelin_Broker_Api_Zenvenex_Proxy Copy()
    {
        Eldelin_Broker_Api_Zenvenex_Proxy copy = (Eldelin_Broker_Api_Zenvenex_Proxy)MemberwiseClone();
        return copy;
    }
    
    /// <summary>
    /// Returns the context passed to the constructor, unchanged.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    /// <summary>
    /// Returns the object id passed to the constructor, unchanged.
    /// </summary>
    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    #endregion

    /// <summary>
    /// Returns all nine backing fields to their defaults: null for strings and the list, false for
    /// booleans, and the zero value for both enums. Populate calls this before decoding an update,
    /// so any property absent from the update reads as its default instead of keeping an older
    /// value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Zenvenex_loginstatus = default(Zalsabex.Broker.Api.LoginStatus);
        _backing__Eldelin_Broker_Api_Zenvenex_username = null;
        _backing__Eldelin_Broker_Api_Zenvenex_userid = null;
        _backing__Eldelin_Broker_Api_Zenvenex_isstreamingcapable = false;
        _backing__Eldelin_Broker_Api_Zenvenex_subscriptiontype = null;
        _backing__Eldelin_Broker_Api_Zenvenex_hasvalidsubscription = false;
        _backing__Eldelin_Broker_Api_Zenvenex_supportsdesiredstreamformat = false;
        _backing__Eldelin_Broker_Api_Zenvenex_availabledesiredstreamformat = null;
        _backing__Eldelin_Broker_Api_Zenvenex_desiredstreamformat = default(Zalsabex.Broker.Api.ZenvenexStreamFormat);
    }

    /// <summary>
    /// Reads id/value pairs from r, starting at pos, until a flex-int id of 0, and advances pos
    /// past that terminator. props translates each wire id to a mapping whose LocalId selects the
    /// field. For example, if props[3].LocalId is 2, then the bytes for id 3, a string and then 0
    /// set only the username. Pass initial as true for the first fill, which raises no Changed
    /// event and does not reset.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            // Called before any field is cleared or written, so it precedes both Reset and the
            // decode loop.
            WriteBarrier(false);
            Reset();
        }

        int flexid;

        // An id of 0 ends the list; an update that contains no pairs still consumes the
        // terminator. Each non-zero id is used as an index into props, so an id outside the array
        // throws IndexOutOfRangeException.
        while ((flexid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping pm = props[flexid];

            // Dispatches on the local id, not on the wire id, so wire numbering can differ from
            // the numbers 1 to 9 listed above the backing fields.
            switch (pm.LocalId)
            {
                case 1:
                    // The enum is read as a plain integer and cast, with no range check, so a
                    // value with no named member is stored as it arrives.
                    _backing__Eldelin_Broker_Api_Zenvenex_loginstatus = (Zalsabex.Broker.Api.LoginStatus) RemotingUtils.ReadInteger(r, ref pos);
                    break;

                case 2:
                    _backing__Eldelin_Broker_Api_Zenvenex_username = RemotingUtils.ReadString(r, ref pos);
                    break;

                case 3:
                    _backing__Eldelin_Broker_Api_Zenvenex_userid = RemotingUtils.ReadString(r, ref pos);
                    break;

                case 4:
                    _backing__Eldelin_Broker_Api_Zenvenex_isstreamingcapable = RemotingUtils.ReadBoolean(r, ref pos);
                    break;

                case 5:
                    _backing__Eldelin_Broker_Api_Zenvenex_subscriptiontype = RemotingUtils.ReadString(r, ref pos);
                    break;

                case 6:
                    _backing__Eldelin_Broker_Api_Zenvenex_hasvalidsubscription = RemotingUtils.ReadBoolean(r, ref pos);
                    break;

                case 7:
                    _backing__Eldelin_Broker_Api_Zenvenex_supportsdesiredstreamformat = RemotingUtils.ReadBoolean(r, ref pos);
                    break;

                case 8:
                    // Unlike the other cases, this value is decoded as an object through the
                    // context, and the cast throws InvalidCastException if the decoded object is
                    // not a DataList of this element type.
                    _backing__Eldelin_Broker_Api_Zenvenex_availabledesiredstreamformat = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexStreamFormat>) (_cx.GetObject(r, ref pos));
                    break;

                case 9:
                    _backing__Eldelin_Broker_Api_Zenvenex_desiredstreamformat = (Zalsabex.Broker.Api.ZenvenexStreamFormat) RemotingUtils.ReadInteger(r, ref pos);
                    break;

                default:
                    // Mappings with an unhandled local id still have their value bytes consumed
                    // through Skip, which keeps pos aligned for the next id.
                    pm.Skip(r, ref pos);
                    break;
            }
        }

        // Fires only after the whole buffer has been decoded, so handlers see every field of the
        // update at once. The initial fill raises nothing.
        if (!initial)
        {
            // Notify about changes
            FireEvent<Action<Zalsabex.Broker.Api.Zenvenex>>(Eldelin_Broker_Api_Zenvenex_ChangedEvent,
                h => h(this)
            );
        }
    }

    /// <summary>
    /// No event ids are handled for this type, so every id, including 0, throws
    /// MissingEventException with the id in its message.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                throw new MissingEventException("unknown event id: " + eid);
        }
    }

    #region Method and event stubs

    /// <summary>
    /// Subscriptions go to the shared static event, so a handler added through one proxy is stored
    /// in the same Event object used by every instance.
    /// </summary>
    event Action<Zalsabex.Broker.Api.Zenvenex> Zalsabex.Broker.Api.Zenvenex.Changed
    {
        add { AddHandler<Action<Zalsabex.Broker.Api.Zenvenex>>(Eldelin_Broker_Api_Zenvenex_ChangedEvent, value); }
        remove { RemoveHandler<Action<Zalsabex.Broker.Api.Zenvenex>>(Eldelin_Broker_Api_Zenvenex_ChangedEvent, value); }
    }

    /// <summary>
    /// Sends offset and then count as integers under method id 1083, and decodes the reply as one
    /// object from position 0. The write order must match the order the remote side reads. If
    /// cb_result is null the call is still sent, but the reply is dropped.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetFeaturedReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        // ToArray returns a new array holding the written bytes, so disposing the stream when the
        // using block ends does not affect the payload already handed to CallMethod.
        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        // The reply lambda may run after the using block has ended; it uses only the reply bytes
        // and the captured clientcx and cb_result, never the stream.
        _cx.CallMethod(_oid, 1083, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                // Success is delivered through clientcx.Post rather than by calling cb_result
                // directly from the reply lambda.
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                // On failure, the failed byte[] result is converted into a Result of the expected
                // type, so the caller receives the failure instead of a value.
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Same request and reply layout as GetFeaturedReleases, but under method id 1084.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetRecentlyPlayedReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1084, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Same offset/count request and AlbumLite page reply, under method id 1085.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetRecentReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1085, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Same offset/count request and AlbumLite page reply, under method id 1086.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetPopularReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1086, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Same offset/count request, but the reply is cast to a page of ZenvenexArtist; method id
    /// 1087.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetRecommendedArtists(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1087, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Same offset/count request and AlbumLite page reply, under method id 1088.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetRecommendedReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1088, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// The performer is serialized through the context before offset and count; method id 1089. The
    /// remote side must read the arguments in this order.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetArtistRecentReleases(Zalsabex.Broker.Api.PerformerLite performer, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        _cx.PutObject(performer, stream);
        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1089, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Same request layout as GetArtistRecentReleases (performer, offset, count), under method id
    /// 1090.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetArtistReleases(Zalsabex.Broker.Api.PerformerLite performer, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        _cx.PutObject(performer, stream);
        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1090, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Sends only the performer under method id 1091. The reply is an inline list of strings, not a
    /// context-decoded object, so it is read field by field.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetArtistPerformanceYears(Zalsabex.Broker.Api.PerformerLite performer, Base.ResultCallback<System.Collections.Generic.IList<string>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        _cx.PutObject(performer, stream);
        _cx.CallMethod(_oid, 1091, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                // This leading integer is read but not used; it must still be consumed so that pos
                // reaches the element count.
                int num_0 = RemotingUtils.ReadInteger(bytes, ref pos);
                int num_1 = RemotingUtils.ReadInteger(bytes, ref pos);
                // The count sizes the list and bounds the loop. For a count of 2, exactly two
                // strings are read; a count of 0 yields an empty list. A negative count makes the
                // List constructor throw ArgumentOutOfRangeException.
                IList<string> ret = new System.Collections.Generic.List<string>((int)num_1);
                for (int num_2 = 0; num_2 < num_1; num_2++)
                {
                    string element = RemotingUtils.ReadString(bytes, ref pos);
                    ret.Add(element);
                }
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<string>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<string>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// The year is sent as a string between the performer and offset/count; method id 1092.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetArtistShowsByYear(Zalsabex.Broker.Api.PerformerLite performer, string year, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        _cx.PutObject(performer, stream);
        RemotingUtils.WriteString(year, stream);
        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1092, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Performer, offset and count, under method id 1093.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetPopularArtistReleases(Zalsabex.Broker.Api.PerformerLite performer, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        _cx.PutObject(performer, stream);
        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1093, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Offset/count request and AlbumLite page reply, under method id 1094.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetFavoriteReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1094, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// The song title is written as a string ahead of offset and count; method id 1095.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetSongReleases(string songTitle, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteString(songTitle, stream);
        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1095, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Sends the venue id list, then offset and count, under method id 1096. venueIds is first read
    /// inside the posted lambda, so a null list throws NullReferenceException there, not when this
    /// method is called.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetReleasesByVenues(System.Collections.Generic.IList<int> venueIds, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        // BeginLengthPrefix returns a stream position that EndLengthPrefix uses after the list is
        // written, so the list's bytes are bracketed by a length prefix. For ids [7, 9], the count
        // 2 is written, then 7 and 9.
        var __pos_venueIds = RemotingUtils.BeginLengthPrefix(stream);
        RemotingUtils.WriteInteger(venueIds.Count, stream);
        foreach (var e in venueIds)
        {
            RemotingUtils.WriteInteger(e, stream);
        }
        RemotingUtils.EndLengthPrefix(stream, __pos_venueIds);
        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1096, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Returns the value from the most recent Populate; no remote call is made.
    /// </summary>
    Zalsabex.Broker.Api.LoginStatus Zalsabex.Broker.Api.Zenvenex.LoginStatus => Read(self => self._backing__Eldelin_Broker_Api_Zenvenex_loginstatus);

    string Zalsabex.Broker.Api.Zenvenex.Username => Read(self => self._backing__Eldelin_Broker_Api_Zenvenex_username);

    string Zalsabex.Broker.Api.Zenvenex.UserId => Read(self => self._backing__Eldelin_Broker_Api_Zenvenex_userid);

    /// <summary>
    /// Always throws RemotingException, because this proxy supports only callback-based calls and
    /// cannot return a value directly.
    /// </summary>
    Task<Zalsabex.Broker.Api.ZenvenexSearchResult> Zalsabex.Broker.Api.Zenvenex.Search(string query, CancellationToken cancellationToken) {
        throw new RemotingException("Not Supported.  Methods that return values are not allowed, this API must be asynchronous using result callbacks");
    }

    /// <summary>
    /// Sends an empty payload (ToArray of an unwritten stream gives a zero-length array) under
    /// method id 1098. The reply uses the same inline layout as GetArtistPerformanceYears, but each
    /// element is decoded through the context and cast to ZenvenexDecade.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetAllPerformanceYears(Base.ResultCallback<IList<Zalsabex.Broker.Api.ZenvenexDecade>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        
        _cx.CallMethod(_oid, 1098, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                // Read but not used; consumed only so that the count that follows is read at the
                // right position.
                int num_0 = RemotingUtils.ReadInteger(bytes, ref pos);
                int num_1 = RemotingUtils.ReadInteger(bytes, ref pos);
                IList<Zalsabex.Broker.Api.ZenvenexDecade> ret = new System.Collections.Generic.List<Zalsabex.Broker.Api.ZenvenexDecade>((int)num_1);
                for (int num_2 = 0; num_2 < num_1; num_2++)
                {
                    Zalsabex.Broker.Api.ZenvenexDecade element = (Zalsabex.Broker.Api.ZenvenexDecade) _cx.GetObject(bytes, ref pos);
                    ret.Add(element);
                }
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.ZenvenexDecade>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.ZenvenexDecade>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Unlike GetArtistShowsByYear, the year is sent as an integer, and no offset or count is sent;
    /// method id 1099.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetArtistsByYear(int year, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(year, stream);
        _cx.CallMethod(_oid, 1099, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Offset/count request and ZenvenexArtist page reply, under method id 1100.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetFavoriteArtists(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1100, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Offset/count request and ZenvenexArtist page reply, under method id 1101.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetFeaturedArtists(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1101, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Offset/count request and ZenvenexArtist page reply, under method id 1102.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetAllArtists(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1102, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// The album is serialized through the context before offset and count; method id 1103.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.GetSimilarReleases(Zalsabex.Broker.Api.AlbumLite album, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        _cx.PutObject(album, stream);
        RemotingUtils.WriteInteger(offset, stream);
        RemotingUtils.WriteInteger(count, stream);
        _cx.CallMethod(_oid, 1103, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(bytes, ref pos);
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Sends the language string under method id 1104. The reply is one context-decoded object cast
    /// to OauthTransactionFinisher.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.StartOauth(string lang, Base.ResultCallback<Zalsabex.Broker.Api.OauthTransactionFinisher> cb_result)
    {
        Post(clientcx => {

        using (var stream = new MemoryStream()) {

        RemotingUtils.WriteString(lang, stream);
        _cx.CallMethod(_oid, 1104, stream.ToArray(), (Result<byte[]> result) => {
            if (result.IsSuccess) {
                int pos = 0;
                var bytes = result.Value;
                var ret = (Zalsabex.Broker.Api.OauthTransactionFinisher) (_cx.GetObject(bytes, ref pos));
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.OauthTransactionFinisher>(ret)));
            } else {
                if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.OauthTransactionFinisher>(result)));
            }
        });

        }

        });
    }

    /// <summary>
    /// Uses the CallMethod overload with no reply handler, so the caller receives no result or
    /// failure for method id 1105.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.PollOauth()
    {

        Post(clientcx => {
        
                using (var stream = new MemoryStream()) {
                        _cx.CallMethod(_oid, 1105, stream.ToArray());
                    }
        
          });

    }

    /// <summary>
    /// Reply handling uses the non-generic Result: any reply bytes are ignored, and only the
    /// success or failure of method id 1106 is forwarded.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.RetryOauth(Base.ResultCallback cb_result)
    {

        Post(clientcx => {
        
        using (var stream = new MemoryStream()) {
        _cx.CallMethod(_oid, 1106, stream.ToArray(), (Result<byte[]> result) => {
            // The byte[] result is cast to Result and wrapped, so both success and failure reach
            // cb_result on the same path.
            if (cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
        });
        }
        
          });

    }

    /// <summary>
    /// Sends no payload and no reply handler under method id 1107, so the caller gets no result
    /// back.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.ClearLogin()
    {

        Post(clientcx => {
        
                using (var stream = new MemoryStream()) {
                        _cx.CallMethod(_oid, 1107, stream.ToArray());
                    }
        
          });

    }

    /// <summary>
    /// Writes the flag as a boolean under method id 1108; only success or failure is reported to
    /// cb_result.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.SetDisabled(bool disabled, Base.ResultCallback cb_result)
    {

        Post(clientcx => {
        
        using (var stream = new MemoryStream()) {
        RemotingUtils.WriteBoolean(disabled, stream);
        _cx.CallMethod(_oid, 1108, stream.ToArray(), (Result<byte[]> result) => {
            if (cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
        });
        }
        
          });

    }

    /// <summary>
    /// Returns the snapshot value from the last Populate; false after Reset.
    /// </summary>
    bool Zalsabex.Broker.Api.Zenvenex.IsStreamingCapable => Read(self => self._backing__Eldelin_Broker_Api_Zenvenex_isstreamingcapable);

    /// <summary>
    /// Returns the snapshot value from the last Populate; null after Reset.
    /// </summary>
    string Zalsabex.Broker.Api.Zenvenex.SubscriptionType => Read(self => self._backing__Eldelin_Broker_Api_Zenvenex_subscriptiontype);

    /// <summary>
    /// Returns the snapshot value from the last Populate; false after Reset.
    /// </summary>
    bool Zalsabex.Broker.Api.Zenvenex.HasValidSubscription => Read(self => self._backing__Eldelin_Broker_Api_Zenvenex_hasvalidsubscription);

    /// <summary>
    /// Returns the snapshot value from the last Populate; false after Reset.
    /// </summary>
    bool Zalsabex.Broker.Api.Zenvenex.SupportsDesiredStreamFormat => Read(self => self._backing__Eldelin_Broker_Api_Zenvenex_supportsdesiredstreamformat);

    /// <summary>
    /// Returns the stored reference itself, which a shallow Copy shares with this proxy; null after
    /// Reset.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexStreamFormat> Zalsabex.Broker.Api.Zenvenex.AvailableDesiredStreamFormat => Read(self => self._backing__Eldelin_Broker_Api_Zenvenex_availabledesiredstreamformat);

    /// <summary>
    /// Sends the requested format under method id 1109 but does not write the local field.
    /// DesiredStreamFormat changes only when a later Populate delivers the new value.
    /// </summary>
    void Zalsabex.Broker.Api.Zenvenex.SetDesiredStreamFormat(Zalsabex.Broker.Api.ZenvenexStreamFormat target, Base.ResultCallback cb_result)
    {

        Post(clientcx => {
        
        using (var stream = new MemoryStream()) {
        // The enum is sent as its underlying integer, and Populate reads it back the same way. The
        // numeric values of ZenvenexStreamFormat must agree on both sides.
        RemotingUtils.WriteInteger((int) (target), stream);
        // Only success or failure is reported; a successful call does not update
        // DesiredStreamFormat on this proxy.
        _cx.CallMethod(_oid, 1109, stream.ToArray(), (Result<byte[]> result) => {
            if (cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result)));
        });
        }
        
          });

    }

    /// <summary>
    /// Returns the format from the last Populate; the enum's zero value after Reset, even after a
    /// SetDesiredStreamFormat call.
    /// </summary>
    Zalsabex.Broker.Api.ZenvenexStreamFormat Zalsabex.Broker.Api.Zenvenex.DesiredStreamFormat => Read(self => self._backing__Eldelin_Broker_Api_Zenvenex_desiredstreamformat);

    #endregion

    #region Backing Fields;

    // 1: LoginStatus
    // 2: Username
    // 3: UserId
    // 4: IsStreamingCapable
    // 5: SubscriptionType
    // 6: HasValidSubscription
    // 7: SupportsDesiredStreamFormat
    // 8: AvailableDesiredStreamFormat
    // 9: DesiredStreamFormat
    Zalsabex.Broker.Api.LoginStatus _backing__Eldelin_Broker_Api_Zenvenex_loginstatus;
    /// <summary>
    /// Written only by Populate and Reset; read by the matching interface property through Read.
    /// </summary>
    string _backing__Eldelin_Broker_Api_Zenvenex_username;
    string _backing__Eldelin_Broker_Api_Zenvenex_userid;
    bool _backing__Eldelin_Broker_Api_Zenvenex_isstreamingcapable;
    string _backing__Eldelin_Broker_Api_Zenvenex_subscriptiontype;
    bool _backing__Eldelin_Broker_Api_Zenvenex_hasvalidsubscription;
    bool _backing__Eldelin_Broker_Api_Zenvenex_supportsdesiredstreamformat;
    /// <summary>
    /// The only backing field decoded through the context rather than by a RemotingUtils reader.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexStreamFormat> _backing__Eldelin_Broker_Api_Zenvenex_availabledesiredstreamformat;
    /// <summary>
    /// Holds the enum cast from a raw integer in Populate, so it can hold a value with no named
    /// member.
    /// </summary>
    Zalsabex.Broker.Api.ZenvenexStreamFormat _backing__Eldelin_Broker_Api_Zenvenex_desiredstreamformat;

    #endregion


}

#pragma warning restore 0219
