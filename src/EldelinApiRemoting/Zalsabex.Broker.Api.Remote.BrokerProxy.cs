/*
 * Mirrors a remote broker object inside this process. Property values arrive as encoded byte
 * buffers and are cached in local fields, and calls made through the interface are encoded and
 * sent back to the remote object. Populate decodes a property message into the cached fields and,
 * for every update after the first, raises Changed. NotifyEvent decodes pushed events and raises
 * AlertIssued. Each getter returns its cached field through the base class's Read, and each void
 * method posts a delegate that writes its arguments into a request buffer and passes it to the
 * remoting context with the object id and a numeric method id.
 */
using System;
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;


/// <summary>
/// Client proxy for Zalsabex.Broker.Api.Broker
/// </summary>
#pragma warning disable 0067, 0109
public class Eldelin_Broker_Api_Broker_Proxy : SharedObject<Eldelin_Broker_Api_Broker_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Broker
{
    /// <summary>
    /// Remoting context that decodes incoming object references (GetObject), encodes outgoing ones
    /// (PutObject) and carries method calls (CallMethod). It is readonly, so a shallow copy made by
    /// Copy uses the same context as the original.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Identifier of the remote object this proxy stands for. It is the first argument of every
    /// CallMethod, so every request here is addressed to that one object.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Cached property values, one per LocalId handled in Populate, numbered 1 through 42 in
    /// declaration order from this field down. Each holds whatever the last Populate decoded for
    /// it, or its default after Reset.
    /// </summary>
    private Zalsabex.Broker.Api.Settings _backing__Eldelin_Broker_Api_Broker_settings;
    private bool _backing__Eldelin_Broker_Api_Broker_isroonessentials;
    private System.Guid _backing__Eldelin_Broker_Api_Broker_machineid;
    private string _backing__Eldelin_Broker_Api_Broker_platform;
    private bool _backing__Eldelin_Broker_Api_Broker_is64bit;
    private System.Guid _backing__Eldelin_Broker_Api_Broker_brokerid;
    private string _backing__Eldelin_Broker_Api_Broker_firmwaredisplayversion;
    private string _backing__Eldelin_Broker_Api_Broker_roonosdisplayversion;
    private string _backing__Eldelin_Broker_Api_Broker_vendorsoftwaredisplayversion;
    private string _backing__Eldelin_Broker_Api_Broker_hardwareserialnumber;
    private string _backing__Eldelin_Broker_Api_Broker_hardwarevendor;
    private string _backing__Eldelin_Broker_Api_Broker_hardwaremodel;
    private string _backing__Eldelin_Broker_Api_Broker_name;
    private bool _backing__Eldelin_Broker_Api_Broker_ismissingcodecs;
    private Zalsabex.Broker.Api.NetworkStatus _backing__Eldelin_Broker_Api_Broker_networkstatus;
    private Zalsabex.Broker.Api.Locations _backing__Eldelin_Broker_Api_Broker_locations;
    private Zalsabex.Broker.Api.Transport _backing__Eldelin_Broker_Api_Broker_transport;
    private Zalsabex.Broker.Api.Mobile _backing__Eldelin_Broker_Api_Broker_mobile;
    private Zalsabex.Broker.Api.Library _backing__Eldelin_Broker_Api_Broker_library;
    private Zalsabex.Broker.Api.Images _backing__Eldelin_Broker_Api_Broker_images;
    private Zalsabex.Broker.Api.Accounts _backing__Eldelin_Broker_Api_Broker_accounts;
    private Zalsabex.Broker.Api.Tidal _backing__Eldelin_Broker_Api_Broker_tidal;
    private Zalsabex.Broker.Api.Qobuz _backing__Eldelin_Broker_Api_Broker_qobuz;
    private Zalsabex.Broker.Api.KKBox _backing__Eldelin_Broker_Api_Broker_kkbox;
    private Zalsabex.Broker.Api.Zenvenex _backing__Eldelin_Broker_Api_Broker_zenvenex;
    private Zalsabex.Broker.Api.Dropbox _backing__Eldelin_Broker_Api_Broker_dropbox;
    private Zalsabex.Broker.Api.Radio _backing__Eldelin_Broker_Api_Broker_radio;
    private Zalsabex.Broker.Api.RemoteImport _backing__Eldelin_Broker_Api_Broker_remoteimport;
    private Zalsabex.Broker.Api.Metadata _backing__Eldelin_Broker_Api_Broker_metadata;
    private Zalsabex.Broker.Api.Songkick _backing__Eldelin_Broker_Api_Broker_songkick;
    private Zalsabex.Broker.Api.BackgroundWork _backing__Eldelin_Broker_Api_Broker_backgroundwork;
    private Zalsabex.Broker.Api.LoadStatus _backing__Eldelin_Broker_Api_Broker_loadstatus;
    private Zalsabex.Broker.Api.ClientData _backing__Eldelin_Broker_Api_Broker_clientdata;
    private Zalsabex.Broker.Api.Backups _backing__Eldelin_Broker_Api_Broker_backups;
    private Zalsabex.Broker.Api.FileBrowser _backing__Eldelin_Broker_Api_Broker_filebrowser;
    private Zalsabex.Broker.Api.Messaging _backing__Eldelin_Broker_Api_Broker_messaging;
    private Zalsabex.Broker.Api.Sharing _backing__Eldelin_Broker_Api_Broker_sharing;
    /// <summary>
    /// Set from LocalId 38 and returned by the ZalsabexApi property, although the field name
    /// differs from the property name.
    /// </summary>
    private Zalsabex.Broker.Api.ZalsabexApi _backing__Eldelin_Broker_Api_Broker_roonapi;
    private Zalsabex.Broker.Api.Updates _backing__Eldelin_Broker_Api_Broker_updates;
    private Zalsabex.Broker.Api.AppType _backing__Eldelin_Broker_Api_Broker_apptype;
    private System.Boolean _backing__Eldelin_Broker_Api_Broker_remotelocaltimezonesupported;
    /// <summary>
    /// Nullable, so after Reset it is null rather than DateTime.MinValue; case 42 stores whatever
    /// ReadOptionalDateTime yields.
    /// </summary>
    private System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_Broker_remotelocaldatetime;

    /// <summary>
    /// Only records the context and object id. Every cached field keeps its default until Populate
    /// runs with the first message.
    /// </summary>
    internal Eldelin_Broker_Api_Broker_Proxy(
        IRemotingContext cx,
        long oid
    ) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// Shallow copy through MemberwiseClone. Value-typed fields are duplicated, while the context,
    /// the object id and every reference-typed cached value are shared with the original instance.
    /// </summary>
    protected override Eldelin_Broker_Api_Broker_Proxy Copy()
    {
        var p = (Eldelin_Broker_Api_Broker_Proxy) MemberwiseClone();
        return p;
    }

    /// <summary>
    /// Explicit implementation, so code can reach the context only through an IReferenceTypeProxy
    /// reference and not through the class type.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    /// <summary>
    /// Returns the id given to the constructor; because _oid is readonly, the value is the same for
    /// the proxy's whole life.
    /// </summary>
    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Returns every cached field to its default: null for strings and object references, false for
    /// flags, Guid.Empty for the two ids and null for the nullable date. Populate calls this before
    /// a non-initial update, which is why a property missing from that update reads as its default
    /// afterwards.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Broker_settings = default(Zalsabex.Broker.Api.Settings);
        _backing__Eldelin_Broker_Api_Broker_isroonessentials = default(bool);
        _backing__Eldelin_Broker_Api_Broker_machineid = default(System.Guid);
        _backing__Eldelin_Broker_Api_Broker_platform = default(string);
        _backing__Eldelin_Broker_Api_Broker_is64bit = default(bool);
        _backing__Eldelin_Broker_Api_Broker_brokerid = default(System.Guid);
        _backing__Eldelin_Broker_Api_Broker_firmwaredisplayversion = default(string);
        _backing__Eldelin_Broker_Api_Broker_roonosdisplayversion = default(string);
        _backing__Eldelin_Broker_Api_Broker_vendorsoftwaredisplayversion = default(string);
        _backing__Eldelin_Broker_Api_Broker_hardwareserialnumber = default(string);
        _backing__Eldelin_Broker_Api_Broker_hardwarevendor = default(string);
        _backing__Eldelin_Broker_Api_Broker_hardwaremodel = default(string);
        _backing__Eldelin_Broker_Api_Broker_name = default(string);
        _backing__Eldelin_Broker_Api_Broker_ismissingcodecs = default(bool);
        _backing__Eldelin_Broker_Api_Broker_networkstatus = default(Zalsabex.Broker.Api.NetworkStatus);
        _backing__Eldelin_Broker_Api_Broker_locations = default(Zalsabex.Broker.Api.Locations);
        _backing__Eldelin_Broker_Api_Broker_transport = default(Zalsabex.Broker.Api.Transport);
        _backing__Eldelin_Broker_Api_Broker_mobile = default(Zalsabex.Broker.Api.Mobile);
        _backing__Eldelin_Broker_Api_Broker_library = default(Zalsabex.Broker.Api.Library);
        _backing__Eldelin_Broker_Api_Broker_images = default(Zalsabex.Broker.Api.Images);
        _backing__Eldelin_Broker_Api_Broker_accounts = default(Zalsabex.Broker.Api.Accounts);
        _backing__Eldelin_Broker_Api_Broker_tidal = default(Zalsabex.Broker.Api.Tidal);
        _backing__Eldelin_Broker_Api_Broker_qobuz = default(Zalsabex.Broker.Api.Qobuz);
        _backing__Eldelin_Broker_Api_Broker_kkbox = default(Zalsabex.Broker.Api.KKBox);
        _backing__Eldelin_Broker_Api_Broker_zenvenex = default(Zalsabex.Broker.Api.Zenvenex);
        _backing__Eldelin_Broker_Api_Broker_dropbox = default(Zalsabex.Broker.Api.Dropbox);
        _backing__Eldelin_Broker_Api_Broker_radio = default(Zalsabex.Broker.Api.Radio);
        _backing__Eldelin_Broker_Api_Broker_remoteimport = default(Zalsabex.Broker.Api.RemoteImport);
        _backing__Eldelin_Broker_Api_Broker_metadata = default(Zalsabex.Broker.Api.Metadata);
        _backing__Eldelin_Broker_Api_Broker_songkick = default(Zalsabex.Broker.Api.Songkick);
        _backing__Eldelin_Broker_Api_Broker_backgroundwork = default(Zalsabex.Broker.Api.BackgroundWork);
        _backing__Eldelin_Broker_Api_Broker_loadstatus = default(Zalsabex.Broker.Api.LoadStatus);
        _backing__Eldelin_Broker_Api_Broker_clientdata = default(Zalsabex.Broker.Api.ClientData);
        _backing__Eldelin_Broker_Api_Broker_backups = default(Zalsabex.Broker.Api.Backups);
        _backing__Eldelin_Broker_Api_Broker_filebrowser = default(Zalsabex.Broker.Api.FileBrowser);
        _backing__Eldelin_Broker_Api_Broker_messaging = default(Zalsabex.Broker.Api.Messaging);
        _backing__Eldelin_Broker_Api_Broker_sharing = default(Zalsabex.Broker.Api.Sharing);
        _backing__Eldelin_Broker_Api_Broker_roonapi = default(Zalsabex.Broker.Api.ZalsabexApi);
        _backing__Eldelin_Broker_Api_Broker_updates = default(Zalsabex.Broker.Api.Updates);
        _backing__Eldelin_Broker_Api_Broker_apptype = default(Zalsabex.Broker.Api.AppType);
        _backing__Eldelin_Broker_Api_Broker_remotelocaltimezonesupported = default(System.Boolean);
        _backing__Eldelin_Broker_Api_Broker_remotelocaldatetime = default(System.Nullable<System.DateTime>);
    }

    /// <summary>
    /// Decodes one property message starting at pos and leaves pos just past its terminator. The
    /// message is a run of entries, each a flex-encoded slot number followed by that property's
    /// value, and slot 0 ends it. props maps slot numbers to PropertyMapping entries, and the
    /// entry's LocalId, not the slot, chooses the field, so the sender's slot numbering need not
    /// match the field order. With initial true the fields are filled with no event; otherwise the
    /// whole state is replaced and Changed fires.
    /// </summary>
    internal void Populate(
        PropertyMapping[] props,
        bool initial,
        byte[] r,
        ref int pos
    ) {
        // A non-initial update calls WriteBarrier before any field is written and then clears all
        // fields. The result therefore holds only what this message carries, not a merge with
        // earlier values.
        if (!initial) {
            WriteBarrier(static_write_barrier: false);
            Reset();
        }

        int slot;

        // Slot 0 stops the loop, so props[0] is never looked up as a property, and a slot at or
        // beyond props.Length throws IndexOutOfRangeException from the array access. Example: if
        // the stream decodes to slot 5 and props[5].LocalId is 13, the next value is read as a
        // string into the name field, and a following slot 0 ends the message.
        while ((slot = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[slot];

            // Each case reads exactly one value with the reader for that field's type, so pos
            // lands on the next slot number. If a reader did not match the encoding, every later
            // slot and value in the message would be misread.
            switch (p.LocalId) {
                case 1 :
                    // Object-valued properties go through the context's GetObject, which decodes a
                    // reference from the buffer; the result is cast to the field's type.
                    _backing__Eldelin_Broker_Api_Broker_settings = (Zalsabex.Broker.Api.Settings) _cx.GetObject(r, ref pos);
                    break;
                case 2 :
                    // Flags (LocalIds 2, 5, 14 and 41) are decoded with ReadBoolean.
                    _backing__Eldelin_Broker_Api_Broker_isroonessentials = (bool) RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 3 :
                    // The two Guid fields (LocalIds 3 and 6) use ReadGuid and need no cast.
                    _backing__Eldelin_Broker_Api_Broker_machineid = RemotingUtils.ReadGuid(r, ref pos);
                    break;
                case 4 :
                    // Strings use ReadString; eight fields share this encoding, LocalIds 4 and 7
                    // through 13.
                    _backing__Eldelin_Broker_Api_Broker_platform = (string) RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5 :
                    _backing__Eldelin_Broker_Api_Broker_is64bit = (bool) RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6 :
                    _backing__Eldelin_Broker_Api_Broker_brokerid = RemotingUtils.ReadGuid(r, ref pos);
                    break;
                case 7 :
                    _backing__Eldelin_Broker_Api_Broker_firmwaredisplayversion = (string) RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8 :
                    // LocalId 8 feeds the property exposed as ZalsabexOSDisplayVersion.
                    _backing__Eldelin_Broker_Api_Broker_roonosdisplayversion = (string) RemotingUtils.ReadString(r, ref pos);
                    break;
                case 9 :
                    _backing__Eldelin_Broker_Api_Broker_vendorsoftwaredisplayversion = (string) RemotingUtils.ReadString(r, ref pos);
                    break;
                case 10 :
                    _backing__Eldelin_Broker_Api_Broker_hardwareserialnumber = (string) RemotingUtils.ReadString(r, ref pos);
                    break;
                case 11 :
                    _backing__Eldelin_Broker_Api_Broker_hardwarevendor = (string) RemotingUtils.ReadString(r, ref pos);
                    break;
                case 12 :
                    _backing__Eldelin_Broker_Api_Broker_hardwaremodel = (string) RemotingUtils.ReadString(r, ref pos);
                    break;
                case 13 :
                    _backing__Eldelin_Broker_Api_Broker_name = (string) RemotingUtils.ReadString(r, ref pos);
                    break;
                case 14 :
                    _backing__Eldelin_Broker_Api_Broker_ismissingcodecs = (bool) RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 15 :
                    _backing__Eldelin_Broker_Api_Broker_networkstatus = (Zalsabex.Broker.Api.NetworkStatus) _cx.GetObject(r, ref pos);
                    break;
                case 16 :
                    _backing__Eldelin_Broker_Api_Broker_locations = (Zalsabex.Broker.Api.Locations) _cx.GetObject(r, ref pos);
                    break;
                case 17 :
                    _backing__Eldelin_Broker_Api_Broker_transport = (Zalsabex.Broker.Api.Transport) _cx.GetObject(r, ref pos);
                    break;
                case 18 :
                    _backing__Eldelin_Broker_Api_Broker_mobile = (Zalsabex.Broker.Api.Mobile) _cx.GetObject(r, ref pos);
                    break;
                case 19 :
                    _backing__Eldelin_Broker_Api_Broker_library = (Zalsabex.Broker.Api.Library) _cx.GetObject(r, ref pos);
                    break;
                case 20 :
                    _backing__Eldelin_Broker_Api_Broker_images = (Zalsabex.Broker.Api.Images) _cx.GetObject(r, ref pos);
                    break;
                case 21 :
                    _backing__Eldelin_Broker_Api_Broker_accounts = (Zalsabex.Broker.Api.Accounts) _cx.GetObject(r, ref pos);
                    break;
                case 22 :
                    _backing__Eldelin_Broker_Api_Broker_tidal = (Zalsabex.Broker.Api.Tidal) _cx.GetObject(r, ref pos);
                    break;
                case 23 :
                    _backing__Eldelin_Broker_Api_Broker_qobuz = (Zalsabex.Broker.Api.Qobuz) _cx.GetObject(r, ref pos);
                    break;
                case 24 :
                    _backing__Eldelin_Broker_Api_Broker_kkbox = (Zalsabex.Broker.Api.KKBox) _cx.GetObject(r, ref pos);
                    break;
                case 25 :
                    _backing__Eldelin_Broker_Api_Broker_zenvenex = (Zalsabex.Broker.Api.Zenvenex) _cx.GetObject(r, ref pos);
                    break;
                case 26 :
                    _backing__Eldelin_Broker_Api_Broker_dropbox = (Zalsabex.Broker.Api.Dropbox) _cx.GetObject(r, ref pos);
                    break;
                case 27 :
                    _backing__Eldelin_Broker_Api_Broker_radio = (Zalsabex.Broker.Api.Radio) _cx.GetObject(r, ref pos);
                    break;
                case 28 :
                    _backing__Eldelin_Broker_Api_Broker_remoteimport = (Zalsabex.Broker.Api.RemoteImport) _cx.GetObject(r, ref pos);
                    break;
                case 29 :
                    _backing__Eldelin_Broker_Api_Broker_metadata = (Zalsabex.Broker.Api.Metadata) _cx.GetObject(r, ref pos);
                    break;
                case 30 :
                    _backing__Eldelin_Broker_Api_Broker_songkick = (Zalsabex.Broker.Api.Songkick) _cx.GetObject(r, ref pos);
                    break;
                case 31 :
                    _backing__Eldelin_Broker_Api_Broker_backgroundwork = (Zalsabex.Broker.Api.BackgroundWork) _cx.GetObject(r, ref pos);
                    break;
                case 32 :
                    _backing__Eldelin_Broker_Api_Broker_loadstatus = (Zalsabex.Broker.Api.LoadStatus) _cx.GetObject(r, ref pos);
                    break;
                case 33 :
                    _backing__Eldelin_Broker_Api_Broker_clientdata = (Zalsabex.Broker.Api.ClientData) _cx.GetObject(r, ref pos);
                    break;
                case 34 :
                    _backing__Eldelin_Broker_Api_Broker_backups = (Zalsabex.Broker.Api.Backups) _cx.GetObject(r, ref pos);
                    break;
                case 35 :
                    _backing__Eldelin_Broker_Api_Broker_filebrowser = (Zalsabex.Broker.Api.FileBrowser) _cx.GetObject(r, ref pos);
                    break;
                case 36 :
                    _backing__Eldelin_Broker_Api_Broker_messaging = (Zalsabex.Broker.Api.Messaging) _cx.GetObject(r, ref pos);
                    break;
                case 37 :
                    _backing__Eldelin_Broker_Api_Broker_sharing = (Zalsabex.Broker.Api.Sharing) _cx.GetObject(r, ref pos);
                    break;
                case 38 :
                    // LocalId 38 backs the ZalsabexApi property.
                    _backing__Eldelin_Broker_Api_Broker_roonapi = (Zalsabex.Broker.Api.ZalsabexApi) _cx.GetObject(r, ref pos);
                    break;
                case 39 :
                    _backing__Eldelin_Broker_Api_Broker_updates = (Zalsabex.Broker.Api.Updates) _cx.GetObject(r, ref pos);
                    break;
                case 40 :
                    // AppType is decoded as an object reference through GetObject, like the
                    // members above it, and not with a primitive reader.
                    _backing__Eldelin_Broker_Api_Broker_apptype = (Zalsabex.Broker.Api.AppType) _cx.GetObject(r, ref pos);
                    break;
                case 41 :
                    _backing__Eldelin_Broker_Api_Broker_remotelocaltimezonesupported = (bool) RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 42 :
                    // The only optional value in the message: ReadOptionalDateTime's result is
                    // cast to DateTime?, so the field may also hold null after a Populate.
                    _backing__Eldelin_Broker_Api_Broker_remotelocaldatetime = (System.Nullable<System.DateTime>) RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                default :
                    // Any LocalId outside 1 to 42 is handed to the mapping's Skip, which advances
                    // pos over that value. The loop then continues with the next slot number
                    // instead of failing on an unknown property.
                    p.Skip(r, ref pos);
                    break;
            }
        }

        // Changed fires only for non-initial updates and only after every field in the message has
        // been stored, so handlers see the complete new state. The first fill stays silent.
        if (!initial) {
            // Each handler receives this proxy, cast to the interface type, as its only argument.
            FireEvent<Action<Zalsabex.Broker.Api.Broker>>(
                Eldelin_Broker_Api_Broker_ChangedEvent,
                h => h((Zalsabex.Broker.Api.Broker) this)
            );
        }
    }

    /// <summary>
    /// Decodes one pushed event: eid selects the event, and r starting at pos holds its arguments.
    /// Event ids are numbered apart from the method ids passed to CallMethod, so event 4 here is
    /// unrelated to method 4 used by Exit.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid) {
            case 4 :
                // The Alert argument is decoded before FireEvent, so pos moves past it however
                // many handlers are attached.
                var arg_arg2 = (Zalsabex.Broker.Api.Alert) _cx.GetObject(r, ref pos);
                FireEvent<Action<Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Alert>>(
                    Eldelin_Broker_Api_Broker_AlertIssuedEvent,
                    h => h((Zalsabex.Broker.Api.Broker) this, arg_arg2)
                );
                break;
            // Any id other than 4 throws MissingEventException with the id in its message, instead
            // of being ignored.
            default :
                throw new MissingEventException(
                    "unknown event id: " + eid
                );
        }
    }

    /// <summary>
    /// Explicit interface event. Subscriptions go to the base class's AddHandler and RemoveHandler
    /// under the static AlertIssued key, and NotifyEvent raises the event with FireEvent and the
    /// same key.
    /// </summary>
    event Action<Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Alert> Zalsabex.Broker.Api.Broker.AlertIssued
    {
        add
        {
            AddHandler<Action<Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Alert>>(
                Eldelin_Broker_Api_Broker_AlertIssuedEvent,
                value
            );
        }
        remove
        {
            RemoveHandler<Action<Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Alert>>(
                Eldelin_Broker_Api_Broker_AlertIssuedEvent,
                value
            );
        }
    }

    /// <summary>
    /// Static, so one Event object is shared by every proxy of this class and is the key passed to
    /// AddHandler, RemoveHandler and FireEvent for AlertIssued.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Alert>>
        Eldelin_Broker_Api_Broker_AlertIssuedEvent =
            new Event<Action<Zalsabex.Broker.Api.Broker, Zalsabex.Broker.Api.Alert>>();

    /// <summary>
    /// Subscribed the same way as AlertIssued, and raised at the end of each non-initial Populate.
    /// </summary>
    event Action<Zalsabex.Broker.Api.Broker> Zalsabex.Broker.Api.Broker.Changed
    {
        add
        {
            AddHandler<Action<Zalsabex.Broker.Api.Broker>>(
                Eldelin_Broker_Api_Broker_ChangedEvent,
                value
            );
        }
        remove
        {
            RemoveHandler<Action<Zalsabex.Broker.Api.Broker>>(
                Eldelin_Broker_Api_Broker_ChangedEvent,
                value
            );
        }
    }

    /// <summary>
    /// Static key for Changed, shared by every instance of this class in the same way as the
    /// AlertIssued key.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.Broker>>
        Eldelin_Broker_Api_Broker_ChangedEvent =
            new Event<Action<Zalsabex.Broker.Api.Broker>>();

    /// <summary>
    /// Sends method 3 with an empty argument buffer. The work is wrapped in a delegate given to
    /// Post, so the request is built and sent when Post runs it. No reply callback is passed, so
    /// nothing is reported back to the caller.
    /// </summary>
    void Zalsabex.Broker.Api.Broker.Relaunch()
    {
        Post(
            clientcx =>
            {
                using (var req = new MemoryStream())
                {
                    // An empty MemoryStream gives a zero-length array, which is the request body
                    // for a method with no parameters.
                    _cx.CallMethod(_oid, 3, req.ToArray());
                }
            }
        );
    }

    /// <summary>
    /// Method 4 with no arguments; like Relaunch, it passes no reply callback.
    /// </summary>
    void Zalsabex.Broker.Api.Broker.Exit()
    {
        Post(
            clientcx =>
            {
                using (var req = new MemoryStream())
                {
                    _cx.CallMethod(_oid, 4, req.ToArray());
                }
            }
        );
    }

    /// <summary>
    /// Method 5 with a single argument. The lambda captures alert, so the object is encoded from
    /// its state at the time Post runs the delegate.
    /// </summary>
    void Zalsabex.Broker.Api.Broker.Alert(Zalsabex.Broker.Api.Alert alert)
    {
        Post(
            clientcx =>
            {
                using (var req = new MemoryStream())
                {
                    // PutObject writes into req, so it must come before ToArray; anything written
                    // after ToArray would not be part of the request.
                    _cx.PutObject(alert, req, static_reference: false);
                    _cx.CallMethod(_oid, 5, req.ToArray());
                }
            }
        );
    }

    /// <summary>
    /// Method 6 with no arguments but with a reply. CallMethod is given a byte-array callback that
    /// wraps the raw reply in Base.Result and passes it to cb_result through clientcx.Post.
    /// </summary>
    void Zalsabex.Broker.Api.Broker.NetworkPing(Base.ResultCallback cb_result)
    {
        Post(
            clientcx =>
            {
                using (var req = new MemoryStream())
                {
                    _cx.CallMethod(
                        _oid,
                        6,
                        req.ToArray(),
                        new Base.ResultCallback<byte[]>(
                            result => {
                                // A null cb_result is allowed: the reply still arrives but is
                                // dropped. Otherwise the user callback is queued on the clientcx
                                // given to the outer delegate, rather than being called directly
                                // inside the reply handler.
                                if (cb_result != null)
                                    clientcx.Post(
                                        () => cb_result(new Base.Result(result))
                                    );
                            }
                        )
                    );
                }
            }
        );
    }

    /// <summary>
    /// Method 7 with no arguments and no reply callback, sent the same way as Relaunch.
    /// </summary>
    void Zalsabex.Broker.Api.Broker.GCCollect()
    {
        Post(
            clientcx =>
            {
                using (var req = new MemoryStream())
                {
                    _cx.CallMethod(_oid, 7, req.ToArray());
                }
            }
        );
    }

    /// <summary>
    /// Method 8. The arguments are written in parameter order, the string and then the double, so
    /// the remote side must read them in that order. An offset of -300 is written as the double
    /// -300.0, with no conversion to hours or seconds here.
    /// </summary>
    void Zalsabex.Broker.Api.Broker.SetRemoteLocalTimeZone(System.String iso_time, System.Double utc_offset_minutes)
    {
        Post(
            clientcx =>
            {
                using (var req = new MemoryStream())
                {
                    RemotingUtils.WriteString(iso_time, req);
                    RemotingUtils.WriteDouble(utc_offset_minutes, req);
                    _cx.CallMethod(_oid, 8, req.ToArray());
                }
            }
        );
    }

    /// <summary>
    /// Getters never contact the remote side. Each passes a lambda to Read, which reads the field
    /// from the instance Read supplies as self rather than from this, and returns what Populate
    /// last stored there.
    /// </summary>
    Zalsabex.Broker.Api.Settings Zalsabex.Broker.Api.Broker.Settings
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Settings>(
                    self => self._backing__Eldelin_Broker_Api_Broker_settings
                );
        }
    }

    /// <summary>
    /// Unlike the properties around it, this is public and not an explicit interface
    /// implementation, so it can also be read on the proxy class itself. It returns the LocalId 2
    /// flag.
    /// </summary>
    public Boolean IsZalsabexEssentials
    {
        get
        {
            return
                Read<Boolean>(
                    self => self._backing__Eldelin_Broker_Api_Broker_isroonessentials
                );
        }
    }

    /// <summary>
    /// Returns Guid.Empty until a message carrying LocalId 3 arrives, and again after any
    /// non-initial update that leaves it out.
    /// </summary>
    System.Guid Zalsabex.Broker.Api.Broker.MachineId
    {
        get
        {
            return
                Read<System.Guid>(
                    self => self._backing__Eldelin_Broker_Api_Broker_machineid
                );
        }
    }

    System.String Zalsabex.Broker.Api.Broker.Platform
    {
        get
        {
            return
                Read<System.String>(
                    self => self._backing__Eldelin_Broker_Api_Broker_platform
                );
        }
    }

    Boolean Zalsabex.Broker.Api.Broker.Is64Bit
    {
        get
        {
            return
                Read<Boolean>(
                    self => self._backing__Eldelin_Broker_Api_Broker_is64bit
                );
        }
    }

    System.Guid Zalsabex.Broker.Api.Broker.BrokerId
    {
        get
        {
            return
                Read<System.Guid>(
                    self => self._backing__Eldelin_Broker_Api_Broker_brokerid
                );
        }
    }

    System.String Zalsabex.Broker.Api.Broker.FirmwareDisplayVersion
    {
        get
        {
            return
                Read<System.String>(
                    self => self._backing__Eldelin_Broker_Api_Broker_firmwaredisplayversion
                );
        }
    }

    /// <summary>
    /// Returns the field filled from LocalId 8.
    /// </summary>
    System.String Zalsabex.Broker.Api.Broker.ZalsabexOSDisplayVersion
    {
        get
        {
            return
                Read<System.String>(
                    self => self._backing__Eldelin_Broker_Api_Broker_roonosdisplayversion
                );
        }
    }

    System.String Zalsabex.Broker.Api.Broker.VendorSoftwareDisplayVersion
    {
        get
        {
            return
                Read<System.String>(
                    self => self._backing__Eldelin_Broker_Api_Broker_vendorsoftwaredisplayversion
                );
        }
    }

    System.String Zalsabex.Broker.Api.Broker.HardwareSerialNumber
    {
        get
        {
            return
                Read<System.String>(
                    self => self._backing__Eldelin_Broker_Api_Broker_hardwareserialnumber
                );
        }
    }

    System.String Zalsabex.Broker.Api.Broker.HardwareVendor
    {
        get
        {
            return
                Read<System.String>(
                    self => self._backing__Eldelin_Broker_Api_Broker_hardwarevendor
                );
        }
    }

    System.String Zalsabex.Broker.Api.Broker.HardwareModel
    {
        get
        {
            return
                Read<System.String>(
                    self => self._backing__Eldelin_Broker_Api_Broker_hardwaremodel
                );
        }
    }

    /// <summary>
    /// Null until LocalId 13 arrives; a non-initial update without it sets the field back to null
    /// through Reset.
    /// </summary>
    System.String Zalsabex.Broker.Api.Broker.Name
    {
        get
        {
            return
                Read<System.String>(
                    self => self._backing__Eldelin_Broker_Api_Broker_name
                );
        }
    }

    Boolean Zalsabex.Broker.Api.Broker.IsMissingCodecs
    {
        get
        {
            return
                Read<Boolean>(
                    self => self._backing__Eldelin_Broker_Api_Broker_ismissingcodecs
                );
        }
    }

    /// <summary>
    /// Object-valued properties return the reference GetObject produced during the last Populate,
    /// so repeated reads give the same reference until an update replaces it.
    /// </summary>
    Zalsabex.Broker.Api.NetworkStatus Zalsabex.Broker.Api.Broker.NetworkStatus
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.NetworkStatus>(
                    self => self._backing__Eldelin_Broker_Api_Broker_networkstatus
                );
        }
    }

    Zalsabex.Broker.Api.Locations Zalsabex.Broker.Api.Broker.Locations
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Locations>(
                    self => self._backing__Eldelin_Broker_Api_Broker_locations
                );
        }
    }

    Zalsabex.Broker.Api.Transport Zalsabex.Broker.Api.Broker.Transport
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Transport>(
                    self => self._backing__Eldelin_Broker_Api_Broker_transport
                );
        }
    }

    Zalsabex.Broker.Api.Mobile Zalsabex.Broker.Api.Broker.Mobile
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Mobile>(
                    self => self._backing__Eldelin_Broker_Api_Broker_mobile
                );
        }
    }

    Zalsabex.Broker.Api.Library Zalsabex.Broker.Api.Broker.Library
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Library>(
                    self => self._backing__Eldelin_Broker_Api_Broker_library
                );
        }
    }

    Zalsabex.Broker.Api.Images Zalsabex.Broker.Api.Broker.Images
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Images>(
                    self => self._backing__Eldelin_Broker_Api_Broker_images
                );
        }
    }

    Zalsabex.Broker.Api.Accounts Zalsabex.Broker.Api.Broker.Accounts
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Accounts>(
                    self => self._backing__Eldelin_Broker_Api_Broker_accounts
                );
        }
    }

    Zalsabex.Broker.Api.Tidal Zalsabex.Broker.Api.Broker.Tidal
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Tidal>(
                    self => self._backing__Eldelin_Broker_Api_Broker_tidal
                );
        }
    }

    Zalsabex.Broker.Api.Qobuz Zalsabex.Broker.Api.Broker.Qobuz
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Qobuz>(
                    self => self._backing__Eldelin_Broker_Api_Broker_qobuz
                );
        }
    }

    Zalsabex.Broker.Api.KKBox Zalsabex.Broker.Api.Broker.KKBox
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.KKBox>(
                    self => self._backing__Eldelin_Broker_Api_Broker_kkbox
                );
        }
    }

    Zalsabex.Broker.Api.Zenvenex Zalsabex.Broker.Api.Broker.Zenvenex
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Zenvenex>(
                    self => self._backing__Eldelin_Broker_Api_Broker_zenvenex
                );
        }
    }

    Zalsabex.Broker.Api.Dropbox Zalsabex.Broker.Api.Broker.Dropbox
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Dropbox>(
                    self => self._backing__Eldelin_Broker_Api_Broker_dropbox
                );
        }
    }

    Zalsabex.Broker.Api.Radio Zalsabex.Broker.Api.Broker.Radio
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Radio>(
                    self => self._backing__Eldelin_Broker_Api_Broker_radio
                );
        }
    }

    Zalsabex.Broker.Api.RemoteImport Zalsabex.Broker.Api.Broker.RemoteImport
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.RemoteImport>(
                    self => self._backing__Eldelin_Broker_Api_Broker_remoteimport
                );
        }
    }

    Zalsabex.Broker.Api.Metadata Zalsabex.Broker.Api.Broker.Metadata
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Metadata>(
                    self => self._backing__Eldelin_Broker_Api_Broker_metadata
                );
        }
    }

    Zalsabex.Broker.Api.Songkick Zalsabex.Broker.Api.Broker.Songkick
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Songkick>(
                    self => self._backing__Eldelin_Broker_Api_Broker_songkick
                );
        }
    }

    Zalsabex.Broker.Api.BackgroundWork Zalsabex.Broker.Api.Broker.BackgroundWork
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.BackgroundWork>(
                    self => self._backing__Eldelin_Broker_Api_Broker_backgroundwork
                );
        }
    }

    Zalsabex.Broker.Api.LoadStatus Zalsabex.Broker.Api.Broker.LoadStatus
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.LoadStatus>(
                    self => self._backing__Eldelin_Broker_Api_Broker_loadstatus
                );
        }
    }

    Zalsabex.Broker.Api.ClientData Zalsabex.Broker.Api.Broker.ClientData
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.ClientData>(
                    self => self._backing__Eldelin_Broker_Api_Broker_clientdata
                );
        }
    }

    Zalsabex.Broker.Api.Backups Zalsabex.Broker.Api.Broker.Backups
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Backups>(
                    self => self._backing__Eldelin_Broker_Api_Broker_backups
                );
        }
    }

    Zalsabex.Broker.Api.FileBrowser Zalsabex.Broker.Api.Broker.FileBrowser
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.FileBrowser>(
                    self => self._backing__Eldelin_Broker_Api_Broker_filebrowser
                );
        }
    }

    Zalsabex.Broker.Api.Messaging Zalsabex.Broker.Api.Broker.Messaging
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Messaging>(
                    self => self._backing__Eldelin_Broker_Api_Broker_messaging
                );
        }
    }

    Zalsabex.Broker.Api.Sharing Zalsabex.Broker.Api.Broker.Sharing
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Sharing>(
                    self => self._backing__Eldelin_Broker_Api_Broker_sharing
                );
        }
    }

    /// <summary>
    /// Returns the field filled from LocalId 38.
    /// </summary>
    Zalsabex.Broker.Api.ZalsabexApi Zalsabex.Broker.Api.Broker.ZalsabexApi
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.ZalsabexApi>(
                    self => self._backing__Eldelin_Broker_Api_Broker_roonapi
                );
        }
    }

    Zalsabex.Broker.Api.Updates Zalsabex.Broker.Api.Broker.Updates
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.Updates>(
                    self => self._backing__Eldelin_Broker_Api_Broker_updates
                );
        }
    }

    Zalsabex.Broker.Api.AppType Zalsabex.Broker.Api.Broker.AppType
    {
        get
        {
            return
                Read<Zalsabex.Broker.Api.AppType>(
                    self => self._backing__Eldelin_Broker_Api_Broker_apptype
                );
        }
    }

    /// <summary>
    /// False until a message carries LocalId 41, and false again after any non-initial update that
    /// leaves it out.
    /// </summary>
    Boolean Zalsabex.Broker.Api.Broker.RemoteLocalTimeZoneSupported
    {
        get
        {
            return
                Read<Boolean>(
                    self => self._backing__Eldelin_Broker_Api_Broker_remotelocaltimezonesupported
                );
        }
    }

    /// <summary>
    /// Null after Reset; otherwise the value decoded for LocalId 42. Calling SetRemoteLocalTimeZone
    /// does not change this cached value; it changes only when a later Populate carries LocalId 42.
    /// </summary>
    System.Nullable<System.DateTime> Zalsabex.Broker.Api.Broker.RemoteLocalDateTime
    {
        get
        {
            return
                Read<System.Nullable<System.DateTime>>(
                    self => self._backing__Eldelin_Broker_Api_Broker_remotelocaldatetime
                );
        }
    }
}
#pragma warning restore 0067, 0109
