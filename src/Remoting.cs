/*
 * Adapters that let a remoting context (IRemotingContext) handle four broker API types: Profile,
 * Account, Accounts and ImageFeatures. Each adapter makes a proxy for a remote object id and fills
 * that proxy from incoming bytes. It writes a local object as tagged fields, and turns numbered
 * method calls into calls on the real object, with results sent back as byte arrays through a
 * callback. Every adapter keeps the context it was built with and uses it for nested objects,
 * event dispatch and notifications.
 */
#pragma warning disable
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using System.Linq;
using System;
using MusicDb;
/// <summary>
/// Adapter for Zalsabex.Broker.Api.Profile; its field tags 1 to 17 and method ids 72 to 77 must
/// match whatever reads or sends them on the other side of the link.
/// </summary>
public class Zalsabex_Broker_Api_Profile_Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared remoting context, used for proxies, nested object writes, argument reads and event
    /// dispatch.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_Profile_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Wraps the object id in a new proxy tied to this adapter's context; nothing is fetched here,
    /// the proxy is filled later through Populate.
    /// </summary>
    public object Create(long oid) 
    {
        return new Eldelin_Broker_Api_Profile_Proxy(_cx, oid);
    }

    /// <summary>
    /// Only accepts the proxy type made by Create, since the cast throws InvalidCastException for
    /// anything else; the proxy reads its own properties from r and moves pos past them.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_Profile_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Takes the real Profile, not the proxy, and writes each set property as a tag number followed
    /// by its value, in ascending tag order.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.Profile)obj;
        // A field at its default (null reference, false, zero status or default id) writes no
        // bytes, so on the wire it looks the same as a field that was never set.
        if (h.ProfileId != default) {
            RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteSooid(h.ProfileId, stream);
        }
        if (h.Name != null) {
            RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(h.Name, stream);
        }
        if (h.Image != null) {
            RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(h.Image, stream, false);
        }
        if (h.BirthDate != null) {
            RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(h.BirthDate, stream);
        }
        if (h.ScrobblerToken != null) {
            RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteString(h.ScrobblerToken, stream);
        }
        if (h.ListenBrainzToken != null) {
            RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteString(h.ListenBrainzToken, stream);
        }
        if (h.FacebookAuth != null) {
            RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteString(h.FacebookAuth, stream);
        }
        if (h.TwitterAuth != null) {
            RemotingUtils.WriteFlexInt(8, stream); RemotingUtils.WriteString(h.TwitterAuth, stream);
        }
        // Booleans are written only when true; for example, a false ScrobbleRadioTracksLastFm
        // leaves tag 9 out entirely.
        if (h.ScrobbleRadioTracksLastFm) {
            RemotingUtils.WriteFlexInt(9, stream); RemotingUtils.WriteBoolean(h.ScrobbleRadioTracksLastFm, stream);
        }
        if (h.ScrobbleRadioTracksListenBrainz) {
            RemotingUtils.WriteFlexInt(10, stream); RemotingUtils.WriteBoolean(h.ScrobbleRadioTracksListenBrainz, stream);
        }
        if (h.LastFmLoginStatus != 0u) {
            RemotingUtils.WriteFlexInt(11, stream); RemotingUtils.WriteInteger((int)h.LastFmLoginStatus, stream);
        }
        if (h.ListenBrainzLoginStatus != 0u) {
            RemotingUtils.WriteFlexInt(12, stream); RemotingUtils.WriteInteger((int)h.ListenBrainzLoginStatus, stream);
        }
        if (h.LastFmUsername != null) {
            RemotingUtils.WriteFlexInt(13, stream); RemotingUtils.WriteString(h.LastFmUsername, stream);
        }
        if (h.ListenBrainzUsername != null) {
            RemotingUtils.WriteFlexInt(14, stream); RemotingUtils.WriteString(h.ListenBrainzUsername, stream);
        }
        if (h.LastFmImageUrl != null) {
            RemotingUtils.WriteFlexInt(15, stream); RemotingUtils.WriteString(h.LastFmImageUrl, stream);
        }
        if (h.ListenBrainzImageUrl != null) {
            RemotingUtils.WriteFlexInt(16, stream); RemotingUtils.WriteString(h.ListenBrainzImageUrl, stream);
        }
        if (h.DropsCreationOffered) {
            RemotingUtils.WriteFlexInt(17, stream); RemotingUtils.WriteBoolean(h.DropsCreationOffered, stream);
        }
        // Tag 0 is written last, after every present field, and closes the field list.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Profile exposes no events to forward, so binding and unbinding do nothing.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Reads each method's arguments from r in a fixed order, moving pos forward, then calls the
    /// real object and answers through cb_result once the object's own callback fires.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex.Broker.Api.Profile)obj;

        // Ids here must be unique across types sharing the context only if the context relies on
        // that; each adapter only handles its own ids and throws for others.
        switch (methodid) {
            case 72: {
                var A1 = (Zalsabex.Broker.Api.ProfileEdit)_cx.GetObject(r, ref pos);
                // For calls with no return value, success sends RemotingUtils.EmptyBytes, and
                // failure passes the failed result on through the Result<byte[]> constructor.
                h.Edit(A1, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 73: {
                h.Delete(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 74: {
                var A1 = (bool)RemotingUtils.ReadBoolean(r, ref pos);
                h.SetScrobbleRadioTracksLastFm(A1, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 75: {
                var A1 = (bool)RemotingUtils.ReadBoolean(r, ref pos);
                h.SetScrobbleRadioTracksListenBrainz(A1, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 76: {
                h.RetryLastFmConnection(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 77: {
                h.RetryListenBrainzConnection(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
        // Any id not listed, for example 70 sent to a Profile, throws the broker's own
        // MissingMethodException.
        default:
           throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
/// <summary>
/// Adapter for Zalsabex.Broker.Api.Account; unlike Profile it forwards the ProfileDeleted event to
/// the remote side.
/// </summary>
public class Zalsabex_Broker_Api_Account_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_Account_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid) 
    {
        return new Eldelin_Broker_Api_Account_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_Account_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Same tagged layout as Profile: tags 1 to 11, present fields only, then a closing 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.Account)obj;
        if (h.UserId != null) {
            RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(h.UserId, stream);
        }
        if (h.Token != null) {
            RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(h.Token, stream);
        }
        if (h.FirstName != null) {
            RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteString(h.FirstName, stream);
        }
        if (h.LastName != null) {
            RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(h.LastName, stream);
        }
        if (h.Country2ISO != null) {
            RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteString(h.Country2ISO, stream);
        }
        if (h.Email != null) {
            RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteString(h.Email, stream);
        }
        if (h.JoinMailingList) {
            RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteBoolean(h.JoinMailingList, stream);
        }
        // Nested objects such as ExpiringSoon, Nag and Profiles are handed to the context to
        // write, not written inline here.
        if (h.ExpiringSoon != null) {
            RemotingUtils.WriteFlexInt(8, stream); _cx.PutObject(h.ExpiringSoon, stream, false);
        }
        if (h.Nag != null) {
            RemotingUtils.WriteFlexInt(9, stream); _cx.PutObject(h.Nag, stream, false);
        }
        if (h.IsBurnIn) {
            RemotingUtils.WriteFlexInt(10, stream); RemotingUtils.WriteBoolean(h.IsBurnIn, stream);
        }
        if (h.Profiles != null) {
            RemotingUtils.WriteFlexInt(11, stream); _cx.PutObject(h.Profiles, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Subscribes the handler so that profile deletions on this account reach the remote side; each
    /// Bind must be matched by one Unbind.
    /// </summary>
    public void Bind(object obj)
    {
        var h = (Zalsabex.Broker.Api.Account)obj;
        h.ProfileDeleted += ev_ProfileDeleted;
    }

    /// <summary>
    /// Removing the same method group works because C# delegates built from the same method and
    /// target compare equal.
    /// </summary>
    public void Unbind(object obj)
    {
        var h = (Zalsabex.Broker.Api.Account)obj;
        h.ProfileDeleted -= ev_ProfileDeleted;
    }

    /// <summary>
    /// Runs on whatever thread raises the event; the real work is queued through DispatchEvent
    /// rather than done inline.
    /// </summary>
    public void ev_ProfileDeleted(Zalsabex.Broker.Api.Account arg1, Zalsabex.Broker.Api.Profile arg2)
    {
        // Inside the dispatched action, the deleted profile is written to a fresh memory stream
        // and sent as the event payload for the account.
        _cx.DispatchEvent(() =>
        {
            using (var memoryStream = new MemoryStream()) {
                _cx.PutObject(arg2, memoryStream, false);
                // Event id 31 identifies ProfileDeleted to the receiver; the payload is just the
                // written profile.
                _cx.NotifyEvent(arg1, 31, memoryStream.ToArray());
            }
        });
    }

    /// <summary>
    /// Handles method ids 70 and 71; CreateProfile returns a value, Edit does not.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex.Broker.Api.Account)obj;

        switch (methodid) {
            case 70: {
                var A1 = (Zalsabex.Broker.Api.ProfileCreate)_cx.GetObject(r, ref pos);
                // On success the new profile is written with PutObject into a memory stream and
                // its bytes become the reply; on failure the result is passed on unchanged.
                h.CreateProfile(A1, result => { if (result.IsSuccess) { using (var memoryStream = new MemoryStream()) { _cx.PutObject(result.Value, memoryStream, false); cb_result(new Result<byte[]>(memoryStream.ToArray())); } } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 71: {
                var A1 = (Zalsabex.Broker.Api.AccountEdit)_cx.GetObject(r, ref pos);
                h.Edit(A1, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
        default:
           throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
/// <summary>
/// Adapter for Zalsabex.Broker.Api.Accounts, handling login, machine and user-creation calls with
/// ids 61 to 69.
/// </summary>
public class Zalsabex_Broker_Api_Accounts_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_Accounts_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid) 
    {
        return new Eldelin_Broker_Api_Accounts_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_Accounts_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Status values are written as integers only when nonzero; Account and BumpMachines are nested
    /// objects written through the context.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.Accounts)obj;
        if (h.AccountStatus != 0u) {
            RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteInteger((int)h.AccountStatus, stream);
        }
        if (h.Account != null) {
            RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(h.Account, stream, false);
        }
        if (h.MachineStatus != 0u) {
            RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteInteger((int)h.MachineStatus, stream);
        }
        if (h.BumpMachines != null) {
            RemotingUtils.WriteFlexInt(4, stream); _cx.PutObject(h.BumpMachines, stream, false);
        }
        if (h.SupportsFacebook) {
            RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteBoolean(h.SupportsFacebook, stream);
        }
        if (h.IsSSOSupported) {
            RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteBoolean(h.IsSSOSupported, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Dispatches ids 61 to 69; string and boolean arguments are read straight from r, in the order
    /// the caller wrote them.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex.Broker.Api.Accounts)obj;

        switch (methodid) {
            case 61: {
                var A1 = (string)RemotingUtils.ReadString(r, ref pos);
                var A2 = (string)RemotingUtils.ReadString(r, ref pos);
                // Login reads two strings in order, then replies with its result object written
                // through PutObject.
                h.Login(A1, A2, result => { if (result.IsSuccess) { using (var memoryStream = new MemoryStream()) { _cx.PutObject(result.Value, memoryStream, false); cb_result(new Result<byte[]>(memoryStream.ToArray())); } } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 62: {
                // The returned URL string is written with WriteString, so the reply bytes are one
                // encoded string.
                h.LoginSSOGenerateUrl(result => { if (result.IsSuccess) { using (var memoryStream = new MemoryStream()) { RemotingUtils.WriteString(result.Value, memoryStream); cb_result(new Result<byte[]>(memoryStream.ToArray())); } } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 63: {
                var A1 = (string)RemotingUtils.ReadString(r, ref pos);
                // LoginSSOConfirm and, below, Logout are called without a callback argument.
                h.LoginSSOConfirm(A1);
                break;
            }
            case 64: {
                h.Logout();
                break;
            }
            case 65: {
                var A1 = (string)RemotingUtils.ReadString(r, ref pos);
                h.ResetPassword(A1, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 66: {
                h.RefreshAccountData(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 67: {
                var A1 = (string)RemotingUtils.ReadString(r, ref pos);
                h.BumpMachine(A1, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 68: {
                h.RefreshMachineStatus(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
            case 69: {
                // UserCreate reads ten arguments in a strict order: seven strings, a boolean, a
                // string, then an optional boolean. Reordering any read shifts pos and garbles
                // every later argument.
                var A1 = (string)RemotingUtils.ReadString(r, ref pos);
                var A2 = (string)RemotingUtils.ReadString(r, ref pos);
                var A3 = (string)RemotingUtils.ReadString(r, ref pos);
                var A4 = (string)RemotingUtils.ReadString(r, ref pos);
                var A5 = (string)RemotingUtils.ReadString(r, ref pos);
                var A6 = (string)RemotingUtils.ReadString(r, ref pos);
                var A7 = (string)RemotingUtils.ReadString(r, ref pos);
                var A8 = (bool)RemotingUtils.ReadBoolean(r, ref pos);
                var A9 = (string)RemotingUtils.ReadString(r, ref pos);
                // ReadOptionalBoolean yields a bool?, so A10 may be null as well as true or false.
                var A10 = (bool?)RemotingUtils.ReadOptionalBoolean(r, ref pos);
                h.UserCreate(A1, A2, A3, A4, A5, A6, A7, A8, A9, A10, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
                break;
            }
        default:
           throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
/// <summary>
/// Adapter for Zalsabex.Broker.Api.ImageFeatures, which has one list property and no callable
/// methods.
/// </summary>
public class Zalsabex_Broker_Api_ImageFeatures_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_ImageFeatures_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid) 
    {
        return new Eldelin_Broker_Api_ImageFeatures_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var h = (Eldelin_Broker_Api_ImageFeatures_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes only the Faces list, as tag 1, followed by the closing tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.ImageFeatures)obj;
        if (h.Faces != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            {
                // The outer length prefix wraps the count and all items, so the whole list can be
                // measured as one block.
                var __at = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(h.Faces.Count, stream);
                foreach (var item in h.Faces) {
                    // Each Rect also gets its own prefix and is written by the shared Rect custom
                    // value. For two faces the layout is: outer prefix, count 2, prefix plus rect,
                    // prefix plus rect, with the outer end written last.
                    var __at2 = RemotingUtils.BeginLengthPrefix(stream);
                    ((ICustomValue<Zalsabex.Broker.Api.Rect>)CustomValues.Eldelin_Broker_Api_Rect_CustomValue).WriteTo(item, stream);
                    RemotingUtils.EndLengthPrefix(stream, __at2);
                }
                // The outer prefix is closed only after every inner prefix has been closed, so the
                // prefixes nest in begin/end pairs.
                RemotingUtils.EndLengthPrefix(stream, __at);
            }
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// No method ids are defined, so every call reaches the default case and throws
    /// MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (Zalsabex.Broker.Api.ImageFeatures)obj;

        switch (methodid) {
        default:
           throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
