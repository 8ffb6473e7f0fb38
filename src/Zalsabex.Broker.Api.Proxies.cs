/*
 * Implements a client-side proxy for a remote profile object, with a local cache of its properties
 * and asynchronous remote calls. Populate fills the cached fields from a tagged byte stream, and
 * the property getters return them through the inherited Read helper. On any load after the first,
 * Populate clears the cache before decoding and then raises the Changed event. Each mutating
 * method is queued with Post. It serializes its arguments, sends them through the remoting context
 * under a method id, and hands the reply back to the caller's client context.
 */
using System;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;

/// <summary>
/// Exposes the Profile interface explicitly, so its members are reachable only through a Profile or
/// IReferenceTypeProxy reference.
/// </summary>
public class Eldelin_Broker_Api_Profile_Proxy : SharedObject<Eldelin_Broker_Api_Profile_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Profile
{
    /// <summary>
    /// The remoting context used for object lookup, argument serialization and remote calls; it is
    /// set once in the constructor.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// The remote object id passed as the target of every CallMethod; copies made by Copy keep the
    /// same value and so address the same remote object.
    /// </summary>
    readonly long _oid;
    /// <summary>
    /// The backing fields from here down are written only by Populate and cleared only by Reset;
    /// the getters never change them.
    /// </summary>
    Sooid _backing__Eldelin_Broker_Api_Profile_profileid;
    string _backing__Eldelin_Broker_Api_Profile_name;
    Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_Profile_image;
    string _backing__Eldelin_Broker_Api_Profile_birthdate;
    string _backing__Eldelin_Broker_Api_Profile_scrobblertoken;
    string _backing__Eldelin_Broker_Api_Profile_listenbrainztoken;
    string _backing__Eldelin_Broker_Api_Profile_facebookauth;
    string _backing__Eldelin_Broker_Api_Profile_twitterauth;
    bool _backing__Eldelin_Broker_Api_Profile_scrobbleradiotrackslastfm;
    bool _backing__Eldelin_Broker_Api_Profile_scrobbleradiotrackslistenbrainz;
    LoginStatus _backing__Eldelin_Broker_Api_Profile_lastfmloginstatus;
    LoginStatus _backing__Eldelin_Broker_Api_Profile_listenbrainzloginstatus;
    string _backing__Eldelin_Broker_Api_Profile_lastfmusername;
    string _backing__Eldelin_Broker_Api_Profile_listenbrainzusername;
    string _backing__Eldelin_Broker_Api_Profile_lastfmimageurl;
    string _backing__Eldelin_Broker_Api_Profile_listenbrainzimageurl;
    bool _backing__Eldelin_Broker_Api_Profile_dropscreationoffered;

    /// <summary>
    /// Internal, so proxies are built by the remoting layer, which supplies the context and id;
    /// every cached property starts at its default until Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_Profile_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so reference fields such as the cached image and the
    /// context are shared between the copy and the original.
    /// </summary>
    protected override Eldelin_Broker_Api_Profile_Proxy Copy()
    {
        var o = (Eldelin_Broker_Api_Profile_Proxy) MemberwiseClone();
        return o;
    }

    /// <summary>
    /// Explicit interface members let the remoting layer reach the context and id without exposing
    /// them on the Profile surface.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Returns every cached property to its default (null strings, false, default enum, default
    /// id), so a later Populate starts from an empty state.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Profile_profileid = default(Sooid);
        _backing__Eldelin_Broker_Api_Profile_name = default(string);
        _backing__Eldelin_Broker_Api_Profile_image = default(Zalsabex.Broker.Api.Image);
        _backing__Eldelin_Broker_Api_Profile_birthdate = default(string);
        _backing__Eldelin_Broker_Api_Profile_scrobblertoken = default(string);
        _backing__Eldelin_Broker_Api_Profile_listenbrainztoken = default(string);
        _backing__Eldelin_Broker_Api_Profile_facebookauth = default(string);
        _backing__Eldelin_Broker_Api_Profile_twitterauth = default(string);
        _backing__Eldelin_Broker_Api_Profile_scrobbleradiotrackslastfm = default(bool);
        _backing__Eldelin_Broker_Api_Profile_scrobbleradiotrackslistenbrainz = default(bool);
        _backing__Eldelin_Broker_Api_Profile_lastfmloginstatus = default(LoginStatus);
        _backing__Eldelin_Broker_Api_Profile_listenbrainzloginstatus = default(LoginStatus);
        _backing__Eldelin_Broker_Api_Profile_lastfmusername = default(string);
        _backing__Eldelin_Broker_Api_Profile_listenbrainzusername = default(string);
        _backing__Eldelin_Broker_Api_Profile_lastfmimageurl = default(string);
        _backing__Eldelin_Broker_Api_Profile_listenbrainzimageurl = default(string);
        _backing__Eldelin_Broker_Api_Profile_dropscreationoffered = default;
    }

    /// <summary>
    /// Decodes a sequence of (tag, value) pairs ending with a zero tag, advancing pos past
    /// everything consumed. For example, if props[t].LocalId is 2, the stream t, "Ann", 0 sets only
    /// the name and leaves pos just after the terminating zero.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // A non-initial load is treated as a full replacement: after Reset, any property missing
        // from the stream ends up at its default rather than keeping its old value.
        if (!initial)
        {
            // The inherited write barrier runs before Reset, so it comes before any field is
            // cleared or rewritten.
            WriteBarrier(false);
            Reset();
        }

        int tag;
        // Zero is reserved as the terminator, so a real property is never sent under tag zero.
        while ((tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire tag indexes the mapping table, and the mapping's LocalId, not the tag
            // itself, chooses the field, so wire numbering and field numbering can differ.
            PropertyMapping p = props[tag];
            switch (p.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_Profile_profileid = RemotingUtils.ReadSooid(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_Profile_name = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    // The image arrives as an object reference, resolved through the context
                    // rather than read inline, so it may be another proxy.
                    _backing__Eldelin_Broker_Api_Profile_image = (Zalsabex.Broker.Api.Image) _cx.GetObject(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_Profile_birthdate = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_Profile_scrobblertoken = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_Profile_listenbrainztoken = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_Profile_facebookauth = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_Profile_twitterauth = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_Profile_scrobbleradiotrackslastfm = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_Profile_scrobbleradiotrackslistenbrainz = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11:
                    // The status is sent as a plain integer and cast directly; the cast does not
                    // check that the value is a defined LoginStatus member.
                    _backing__Eldelin_Broker_Api_Profile_lastfmloginstatus = (LoginStatus) RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 12:
                    _backing__Eldelin_Broker_Api_Profile_listenbrainzloginstatus = (LoginStatus) RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 13:
                    _backing__Eldelin_Broker_Api_Profile_lastfmusername = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 14:
                    _backing__Eldelin_Broker_Api_Profile_listenbrainzusername = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 15:
                    _backing__Eldelin_Broker_Api_Profile_lastfmimageurl = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 16:
                    _backing__Eldelin_Broker_Api_Profile_listenbrainzimageurl = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 17:
                    _backing__Eldelin_Broker_Api_Profile_dropscreationoffered = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Unrecognised properties are skipped by their mapping so pos stays aligned on the
                // next tag; without this, the following tag would be read from the middle of a
                // value.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }

        // Handlers hear about updates only, never about the initial load, and only after every
        // field in the stream has been decoded.
        if (!initial)
        {
            FireEvent(Eldelin_Broker_Api_Profile_ChangedEvent, Changed);
        }
    }

    /// <summary>
    /// Handles no event ids: any id throws MissingEventException, and pos is left unchanged.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Subscriptions are stored through the inherited handler methods under the shared static event
    /// key, not in a field of this proxy.
    /// </summary>
    event Action<Profile> Profile.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_Profile_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_Profile_ChangedEvent, value); }
    }

    /// <summary>
    /// Like the other remote methods, this returns at once. The work is queued with Post, and the
    /// result arrives later through cb_result, if one is given.
    /// </summary>
    void Profile.Edit(ProfileEdit edit, Base.ResultCallback cb_result)
    {
        Post(
            delegate (ClientContext clientcx)
            {
                using (MemoryStream __arg = new MemoryStream())
                {
                    // The edit object is written into the argument stream through the context, so
                    // the remote side receives it in the remoting format.
                    _cx.PutObject(edit, __arg, false);
                    // Sends the serialized arguments to this object under method id 62; the lambda
                    // runs when the reply arrives.
                    _cx.CallMethod(_oid, 62, __arg.ToArray(), delegate (Base.Result<byte[]> result)
                    {
                        // A null callback still sends the call; the reply is simply discarded.
                        if (cb_result != null)
                        {
                            // The callback is posted back to the ClientContext captured when the
                            // work ran, so the caller's code runs in that context and not in the
                            // thread that delivered the reply.
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result(result));
                            });
                        }
                    });
                }
            });
    }

    /// <summary>
    /// Sends an empty payload, because ToArray on an unwritten stream gives a zero-length array;
    /// the reply is relayed exactly as in Edit.
    /// </summary>
    void Profile.Delete(Base.ResultCallback cb_result)
    {
        Post(
            delegate (ClientContext clientcx)
            {
                using (MemoryStream __arg = new MemoryStream())
                {
                    _cx.CallMethod(_oid, 63, __arg.ToArray(), delegate (Base.Result<byte[]> result)
                    {
                        if (cb_result != null)
                        {
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result(result));
                            });
                        }
                    });
                }
            });
    }

    void Profile.SetScrobbleRadioTracksLastFm(bool value, Base.ResultCallback cb_result)
    {
        Post(
            delegate (ClientContext clientcx)
            {
                using (MemoryStream __arg = new MemoryStream()) {
                    // The only argument is the boolean, encoded by RemotingUtils, and it is sent
                    // under id 64. The cached flag is not changed here; it changes only when a
                    // later Populate delivers the new value.
                    RemotingUtils.WriteBoolean(value, __arg);
                    _cx.CallMethod(_oid, 64, __arg.ToArray(), delegate (Base.Result<byte[]> result)
                    {
                        if (cb_result != null)
                        {
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result(result));
                            });
                        }
                    });
                }
            });
    }

    void Profile.SetScrobbleRadioTracksListenBrainz(bool value, Base.ResultCallback cb_result)
    {
        Post(
            delegate (ClientContext clientcx)
            {
                using (MemoryStream __arg = new MemoryStream()) {
                    // Same pattern as the previous setter, but under method id 65 and with the
                    // other scrobble flag.
                    RemotingUtils.WriteBoolean(value, __arg);
                    _cx.CallMethod(_oid, 65, __arg.ToArray(), delegate (Base.Result<byte[]> result)
                    {
                        if (cb_result != null)
                        {
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result(result));
                            });
                        }
                    });
                }
            });
    }

    /// <summary>
    /// Takes no arguments, so an empty payload is sent under id 66; the cached login status changes
    /// only through a later Populate.
    /// </summary>
    void Profile.RetryLastFmConnection(Base.ResultCallback cb_result)
    {
        Post(
            delegate (ClientContext clientcx)
            {
                using (MemoryStream __arg = new MemoryStream())
                {
                    _cx.CallMethod(_oid, 66, __arg.ToArray(), delegate (Base.Result<byte[]> result)
                    {
                        if (cb_result != null)
                        {
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result(result));
                            });
                        }
                    });
                }
            });
    }

    /// <summary>
    /// Empty payload under id 67, with the reply relayed like the other calls.
    /// </summary>
    void Profile.RetryListenBrainzConnection(Base.ResultCallback cb_result)
    {
        Post(
            delegate (ClientContext clientcx)
            {
                using (MemoryStream __arg = new MemoryStream())
                {
                    _cx.CallMethod(_oid, 67, __arg.ToArray(), delegate (Base.Result<byte[]> result)
                    {
                        if (cb_result != null)
                        {
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result(result));
                            });
                        }
                    });
                }
            });
    }

    Sooid Profile.ProfileId
    {
        get
        {
            // Each getter passes Read a lambda over a proxy instance instead of reading the field
            // directly, so the value comes from whichever instance Read supplies.
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_profileid);
        }
    }

    string Profile.Name
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_name);
        }
    }

    Zalsabex.Broker.Api.Image Profile.Image
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_image);
        }
    }

    string Profile.BirthDate
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_birthdate);
        }
    }

    string Profile.ScrobblerToken
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_scrobblertoken);
        }
    }

    string Profile.ListenBrainzToken
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_listenbrainztoken);
        }
    }

    string Profile.FacebookAuth
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_facebookauth);
        }
    }

    string Profile.TwitterAuth
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_twitterauth);
        }
    }

    bool Profile.ScrobbleRadioTracksLastFm
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_scrobbleradiotrackslastfm);
        }
    }

    bool Profile.ScrobbleRadioTracksListenBrainz
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_scrobbleradiotrackslistenbrainz);
        }
    }

    LoginStatus Profile.LastFmLoginStatus
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_lastfmloginstatus);
        }
    }

    LoginStatus Profile.ListenBrainzLoginStatus
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_listenbrainzloginstatus);
        }
    }

    string Profile.LastFmUsername
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_lastfmusername);
        }
    }

    string Profile.ListenBrainzUsername
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_listenbrainzusername);
        }
    }

    string Profile.LastFmImageUrl
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_lastfmimageurl);
        }
    }

    string Profile.ListenBrainzImageUrl
    {
        get
        {
            return Read(s => s._backing__Eldelin_Broker_Api_Profile_listenbrainzimageurl);
        }
    }

    bool Profile.DropsCreationOffered
    {
        get { return Read(s => s._backing__Eldelin_Broker_Api_Profile_dropscreationoffered); }
    }

    /// <summary>
    /// The event key is static, so one key is shared by all proxies of this type.
    /// </summary>
    static Event<Action<Profile>> Eldelin_Broker_Api_Profile_ChangedEvent = new Event<Action<Profile>>();
    /// <summary>
    /// Adapter passed to FireEvent. For each handler it is given, it calls that handler with this
    /// proxy as the changed profile.
    /// </summary>
    void Changed(Action<Profile> h)
    {
        h(this);
    }
}
