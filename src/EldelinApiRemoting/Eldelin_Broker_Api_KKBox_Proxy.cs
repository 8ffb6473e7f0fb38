/*
 * Mirrors one KKBox object held by the server. Populate decodes a property record into five
 * backing fields, resetting them first on updates and raising Changed only after all are read; the
 * property getters return those fields through Read. Each interface method encodes its arguments
 * into a MemoryStream inside Post and sends them with CallMethod under a fixed method id and this
 * object's id. Any reply is decoded in the reply callback before the result is posted to the
 * caller's context. The context and object id never change after construction, and only Reset and
 * Populate write the backing fields.
 */
using System;
using System.IO;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

/// <summary>
/// Client-side proxy for one server object, named by the remoting context and object id; it keeps a
/// local copy of the properties and sends each call to the server.
/// </summary>
public class Eldelin_Broker_Api_KKBox_Proxy : SharedObject<Eldelin_Broker_Api_KKBox_Proxy, RemotingThread>,
                                              IReferenceTypeProxy, Zalsabex.Broker.Api.KKBox
{
    /// <summary>
    /// Static, so one event registry serves every proxy of this type; AddHandler and RemoveHandler
    /// get it together with this instance.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.KKBox>> Eldelin_Broker_Api_KKBox_ChangedEvent =
        new Event<Action<Zalsabex.Broker.Api.KKBox>>();

    /// <summary>
    /// Only the context and id are stored; the backing fields keep their language defaults, the
    /// same values Reset gives them, so a proxy read before its first Populate shows false, null
    /// and zero enum values.
    /// </summary>
    internal Eldelin_Broker_Api_KKBox_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so a copy shares the context, the object id and the DataList
    /// reference with the source.
    /// </summary>
    protected override Eldelin_Broker_Api_KKBox_Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_KKBox_Proxy)MemberwiseClone();
        return h;
    }

    /// <summary>
    /// Set once here and used by every CallMethod below and by every GetObject that turns a nested
    /// reference into an object.
    /// </summary>
    private readonly IRemotingContext _cx;
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

    /// <summary>
    /// Passed as the first argument of every CallMethod below, so each request is addressed to this
    /// one server object.
    /// </summary>
    private readonly long _oid;
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// The five backing fields are written only in Reset and Populate and are read only through
    /// Read in the property getters.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_KKBox_supportsdesiredstreamformat;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.KKBoxStreamFormat>
        _backing__Eldelin_Broker_Api_KKBox_availabledesiredstreamformat;
    private Zalsabex.Broker.Api.KKBoxStreamFormat _backing__Eldelin_Broker_Api_KKBox_desiredstreamformat;
    private Zalsabex.Broker.Api.LoginStatus _backing__Eldelin_Broker_Api_KKBox_loginstatus;
    private string _backing__Eldelin_Broker_Api_KKBox_username;

    /// <summary>
    /// These defaults are what the properties show for any field missing from an update snapshot,
    /// since Populate resets them all before reading.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_KKBox_supportsdesiredstreamformat = false;
        _backing__Eldelin_Broker_Api_KKBox_availabledesiredstreamformat = null;
        // The enum fields go back to their zero value, which need not be a named member of the
        // enum.
        _backing__Eldelin_Broker_Api_KKBox_desiredstreamformat = default(Zalsabex.Broker.Api.KKBoxStreamFormat);
        _backing__Eldelin_Broker_Api_KKBox_loginstatus = default(Zalsabex.Broker.Api.LoginStatus);
        _backing__Eldelin_Broker_Api_KKBox_username = null;
    }

    /// <summary>
    /// Reads a property record: each entry is a nonzero index into props and then its value, and a
    /// zero index ends the record.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // An update is a full snapshot, so the old values are cleared first; a field the server
        // leaves out goes back to its default instead of keeping its earlier value.
        if (!initial) {
            // Done before Reset so any pending reads are settled before the fields change.
            WriteBarrier(false);
            // Reset runs only for updates; an initial record starts from the constructor's
            // defaults, which are the same values.
            Reset();
        }
        // For example, a record of index 3 with an integer, index 5 with a string, then 0, where
        // props[3].LocalId is 4 and props[5].LocalId is 5, sets the login status and the user
        // name; on an update the other three fields stay at their Reset values.
        int n;
        // ReadFlexInt advances pos, so every case must use up exactly its own value or the next
        // index would be read from the wrong place.
        while ((n = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // props must hold an entry for every nonzero index the server sends; index 0 ends the
            // loop, so props[0] is never read.
            var p = props[n];
            // Cases match on LocalId, the mapped property id, not on the wire index n; the mapping
            // comes from props.
            switch (p.LocalId) {
                case 1:
                    _backing__Eldelin_Broker_Api_KKBox_supportsdesiredstreamformat =
                        RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Later changes to that list object do not pass through this method; only a new
                // reference in a later record replaces the field.
                case 2:
                    // The list is resolved through the context as an object reference, not decoded
                    // inline like the other fields.
                    _backing__Eldelin_Broker_Api_KKBox_availabledesiredstreamformat =
                        (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.KKBoxStreamFormat>)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    // Enum values come over the wire as plain integers and are cast without a
                    // range check, so an unknown number stays as that raw value.
                    _backing__Eldelin_Broker_Api_KKBox_desiredstreamformat =
                        (Zalsabex.Broker.Api.KKBoxStreamFormat)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                // LoginStatus is decoded the same way as the stream format: an integer cast to the
                // enum.
                case 4:
                    _backing__Eldelin_Broker_Api_KKBox_loginstatus =
                        (Zalsabex.Broker.Api.LoginStatus)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                // ReadString moves pos past the whole string, so the next index is read just after
                // it.
                case 5:
                    _backing__Eldelin_Broker_Api_KKBox_username =
                        RemotingUtils.ReadString(r, ref pos);
                    break;
                default:
                    // Properties this client does not know are skipped so that newer servers can
                    // send extra fields without breaking decoding.
                    p.Skip(r, ref pos);
                    break;
            }
        }
        // Changed is raised only for updates, after every field is read, so handlers never see a
        // half-filled state.
        if (!initial) {
            // Handlers get this proxy, so the getters they call already return the values just
            // read.
            FireEvent<Action<Zalsabex.Broker.Api.KKBox>>(
                Eldelin_Broker_Api_KKBox_ChangedEvent,
                h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // This type declares no remote events, so any event id sent to it is an error.
        switch (eid) {
            default:
                throw new MissingEventException("unknown event id: " + eid);
        }
    }
    /// <summary>
    /// Handlers added here are the ones Populate calls through FireEvent after an update; the
    /// initial fill calls none of them.
    /// </summary>
    event Action<Zalsabex.Broker.Api.KKBox> Zalsabex.Broker.Api.KKBox.
        Changed
    {
        add
        {
            AddHandler<Action<Zalsabex.Broker.Api.KKBox>>(
                Eldelin_Broker_Api_KKBox_ChangedEvent,
                value);
        }
        remove
        {
            RemoveHandler<Action<Zalsabex.Broker.Api.KKBox>>(
                Eldelin_Broker_Api_KKBox_ChangedEvent,
                value);
        }
    }
    /// <summary>
    /// Every call below uses the same pattern: the arguments are encoded into a buffer, the
    /// numbered method is called on the server, and the result is posted back to the caller's
    /// context.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.SetDisabled(bool disabled, Base.ResultCallback cb_result)
    {
        // The call is queued through Post, and clientcx is the caller's context, so callbacks run
        // there and not on the remoting thread.
        Post(clientcx => {
            // The stream only collects the argument bytes; ToArray copies them into a new array
            // before the using block disposes the stream, so disposal cannot affect the request.
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteBoolean(disabled, ms);
                // Method ids 1065 to 1082 are the wire contract with the server, in the order of
                // the interface members; renumbering breaks calls to it.
                _cx.CallMethod(_oid, 1065, ms.ToArray(), (Base.Result<byte[]> result) => {
                    // With a null callback the call is still sent and carried out on the server;
                    // only its outcome is discarded.
                    if (cb_result != null) {
                        clientcx.Post(() => {
                            // Only success or failure is passed on; any data in the reply is
                            // dropped.
                            cb_result(new Base.Result(result));
                        });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends the user language as the only argument to method 1066; on success the reply is decoded
    /// into a finisher object that the caller receives through cb_result.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.StartOauth(string user_language,
                                             Base.ResultCallback<Zalsabex.Broker.Api.OauthTransactionFinisher> cb_result)
    {
        // The request is built and sent only when Post runs this lambda, not at the moment
        // StartOauth returns.
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteString(user_language, ms);
                // The reply decodes to a server object reference, which the context turns into a
                // proxy.
                _cx.CallMethod(_oid, 1066, ms.ToArray(), result => {
                    // Decoding runs in the reply callback, before anything is posted; only the
                    // finished value or the error crosses over to clientcx.
                    if (result.IsSuccess) {
                        // The reply carries just one object reference, so reading starts at offset
                        // 0 and nothing after that reference is read.
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.OauthTransactionFinisher)_cx.GetObject(v, ref r);
                        // The reply is decoded even when cb_result is null, so on success the
                        // context resolves the returned reference in every case.
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.OauthTransactionFinisher>(
                                        ret));
                            });
                        }
                    } else {
                        // A failure passes on the error result unchanged, now with the typed
                        // result.
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new
                                        Base.Result<Zalsabex.Broker.Api.OauthTransactionFinisher
                                    >(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends method 1067 with no arguments and reports only whether the server call succeeded.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.RetryOauth(Base.ResultCallback cb_result)
    {
        Post(clientcx => {
            // An empty MemoryStream still yields a zero-length array, and that array is the
            // request body.
            using (var ms = new MemoryStream()) {
                // No arguments are written, so the request body is empty.
                _cx.CallMethod(_oid, 1067, ms.ToArray(), (Base.Result<byte[]> result) => {
                    if (cb_result != null) {
                        clientcx.Post(() => {
                            cb_result(new Base.Result(result));
                        });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Returns at once; like ClearLogin, SyncLibrary and SyncPlaylists, it gives the caller no way
    /// to learn when or whether the server acted.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.PollOauth()
    {
        // clientcx goes unused in these calls, since nothing is posted back to the caller.
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                // No reply callback is given, so a failure on the server is never reported to the
                // caller.
                _cx.CallMethod(_oid, 1068, ms.ToArray());
            }
        });
    }

    /// <summary>
    /// Sends method 1069 with an empty body; LoginStatus here changes only once Populate or Reset
    /// rewrites its field.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.ClearLogin()
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                _cx.CallMethod(_oid, 1069, ms.ToArray());
            }
        });
    }

    /// <summary>
    /// Sends method 1070 with an empty body and no reply callback.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.SyncLibrary()
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                _cx.CallMethod(_oid, 1070, ms.ToArray());
            }
        });
    }

    /// <summary>
    /// Sends method 1071 in the same way as SyncLibrary.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.SyncPlaylists()
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                _cx.CallMethod(_oid, 1071, ms.ToArray());
            }
        });
    }

    /// <summary>
    /// Asks the server for a new stream format under method 1072; DesiredStreamFormat on this proxy
    /// is not touched by the call and changes only when Populate reads a new value for it.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.SetDesiredStreamFormat(
        Zalsabex.Broker.Api.KKBoxStreamFormat target, Base.ResultCallback cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                // The enum goes over the wire as its integer value; the server decides whether it
                // is valid.
                RemotingUtils.WriteInteger((int)target, ms);
                _cx.CallMethod(_oid, 1072, ms.ToArray(), (Base.Result<byte[]> result) => {
                    if (cb_result != null) {
                        clientcx.Post(() => {
                            cb_result(new Base.Result(result));
                        });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Asks under method 1073 for count favourite tracks starting at offset; the reply is one
    /// reference to a PartialList, which the context resolves into an object rather than a list
    /// decoded in place.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetFavoriteTracks(int offset, int count,
                                                    Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                // Offset is written before count; the server reads them in that order.
                RemotingUtils.WriteInteger(offset, ms);
                // count follows offset, so the body is exactly two integers; a count of zero still
                // makes the call.
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1073, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        // The reply is read from its start: for example offset 20 and count 10 go
                        // out as two integers, and the single reference at position 0 of the reply
                        // becomes the PartialList.
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>)
                                _cx.GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>(ret));
                            });
                        }
                    } else {
                        // A failed call skips decoding and passes the error on in a Result of the
                        // list type.
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.TrackLite>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Same request and reply shape as GetFavoriteTracks under method 1074, with the result cast to
    /// a PartialList of AlbumLite.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetFavoriteAlbums(int offset, int count,
                                                    Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteInteger(offset, ms);
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1074, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)_cx.
                                GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(ret));
                            });
                        }
                    } else {
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Same shape as GetFavoriteTracks under method 1075, returning a PartialList of Playlist; the
    /// calls that follow repeat it with only the method id changed.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetCollectedPlaylists(int offset, int count,
                                                        Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteInteger(offset, ms);
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1075, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.
                                GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret));
                            });
                        }
                    } else {
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 1076; offset and count are passed through unchanged, so any bounds on them are left
    /// to the server.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetNewHitsPlaylists(int offset, int count,
                                                      Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteInteger(offset, ms);
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1076, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.
                                GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret));
                            });
                        }
                    } else {
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 1077, with the same paging arguments and a PartialList of Playlist as the reply.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetFeaturedPlaylists(int offset, int count,
                                                       Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteInteger(offset, ms);
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1077, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.
                                GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret));
                            });
                        }
                    } else {
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 1078, with the same request and reply shape as the playlist calls above.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetSessionPlaylists(int offset, int count,
                                                      Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteInteger(offset, ms);
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1078, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.
                                GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret));
                            });
                        }
                    } else {
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 1079; the result is a PartialList of Playlist, like the genre, mood and radio
    /// category calls that follow.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetRecommendedSeeds(int offset, int count,
                                                      Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteInteger(offset, ms);
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1079, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.
                                GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret));
                            });
                        }
                    } else {
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 1080, with the same paging request and Playlist reply.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetGenres(int offset, int count,
                                            Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteInteger(offset, ms);
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1080, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.
                                GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret));
                            });
                        }
                    } else {
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 1081, with the same paging request and Playlist reply.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetMoods(int offset, int count,
                                           Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteInteger(offset, ms);
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1081, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.
                                GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret));
                            });
                        }
                    } else {
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 1082, the last of the paged Playlist calls.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetRadioCategories(int offset, int count,
                                                     Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                RemotingUtils.WriteInteger(offset, ms);
                RemotingUtils.WriteInteger(count, ms);
                _cx.CallMethod(_oid, 1082, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        var ret =
                            (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>)_cx.
                                GetObject(v, ref r);
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(ret));
                            });
                        }
                    } else {
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(
                                    new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.Playlist>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Unlike the paged calls, the reply is not one object reference; it is decoded here into a
    /// plain List of TrackLite of known length.
    /// </summary>
    void Zalsabex.Broker.Api.KKBox.GetPlaylistTrackLites(Sooid playlistid,
                                                        Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>> cb_result)
    {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                // The playlist id is the only argument for method 1083 and is written with
                // WriteSooid.
                RemotingUtils.WriteSooid(playlistid, ms);
                _cx.CallMethod(_oid, 1083, ms.ToArray(), result => {
                    if (result.IsSuccess) {
                        var r = 0;
                        var v = result.Value;
                        // The first integer of the reply is read only to move past it; its value
                        // is not used.
                        RemotingUtils.ReadInteger(v, ref r);
                        // n is the element count: it sets the list's capacity, and the loop reads
                        // exactly n references, so n of 3 reads three TrackLite objects in order
                        // and leaves r just past the third.
                        int n = RemotingUtils.ReadInteger(v, ref r);
                        var ret = new System.Collections.Generic.List<Zalsabex.Broker.Api.TrackLite>(n);
                        for (int i = 0; i < n; i++)
                            ret.Add((Zalsabex.Broker.Api.TrackLite)_cx.GetObject(v, ref r));
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>>(ret));
                            });
                        }
                    } else {
                        // On failure no list is built, and the error goes to the caller as a typed
                        // Result.
                        if (cb_result != null) {
                            clientcx.Post(() => {
                                cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>>(result));
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Property reads go through Read so they see a consistent snapshot with respect to Populate.
    /// </summary>
    bool Zalsabex.Broker.Api.KKBox.SupportsDesiredStreamFormat
    {
        // Reads through Read like the other getters; a read before the first Populate returns
        // false.
        get { return Read(self => self._backing__Eldelin_Broker_Api_KKBox_supportsdesiredstreamformat); }
    }

    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.KKBoxStreamFormat> Zalsabex.Broker.Api.KKBox.
        AvailableDesiredStreamFormat
    {
        // Null until the server sends the list, and again after any update that leaves it out.
        get { return Read(self => self._backing__Eldelin_Broker_Api_KKBox_availabledesiredstreamformat); }
    }

    Zalsabex.Broker.Api.KKBoxStreamFormat Zalsabex.Broker.Api.KKBox.DesiredStreamFormat
    {
        // Shows the format from the last Populate, not the one last requested with
        // SetDesiredStreamFormat, until the server reports the change.
        get { return Read(self => self._backing__Eldelin_Broker_Api_KKBox_desiredstreamformat); }
    }

    Zalsabex.Broker.Api.LoginStatus Zalsabex.Broker.Api.KKBox.LoginStatus
    {
        // The login state as of the last Populate; after ClearLogin or an OAuth step it changes
        // only once an update arrives.
        get { return Read(self => self._backing__Eldelin_Broker_Api_KKBox_loginstatus); }
    }

    string Zalsabex.Broker.Api.KKBox.Username
    {
        // Null until the server sends a user name, and again after any update that leaves it out.
        get { return Read(self => self._backing__Eldelin_Broker_Api_KKBox_username); }
    }
}
