/*
 * Client-side proxy for a channel object held by a remoting context. It keeps a local copy of
 * every channel property and exposes them read-only through the Channel interface. Populate
 * decodes a byte buffer of key/value records into these fields: each wire key is mapped through a
 * PropertyMapping table to a local id, and the value is read with the reader that matches that
 * field's type. On a refresh, as opposed to the first fill, it calls WriteBarrier and Reset before
 * decoding and fires the shared Changed event afterwards. Each getter passes a selector to the
 * base class's Read instead of returning the field directly.
 */
using System;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

#pragma warning disable 1591

/// <summary>
/// Implements IReferenceTypeProxy so the context can identify the proxy and route events to it, and
/// Channel so callers can read the decoded values.
/// </summary>
public class Eldelin_Broker_Api_Channel_Proxy : SharedObject<Eldelin_Broker_Api_Channel_Proxy, RemotingThread>, IReferenceTypeProxy, Channel {
    /// <summary>
    /// Remoting context used to resolve nested object references during decoding, and returned by
    /// IReferenceTypeProxy.Context.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Identifier of the remote object, returned by IReferenceTypeProxy.ObjectId and never changed
    /// after construction.
    /// </summary>
    readonly long             _oid;

    /// <summary>
    /// Local copies of each channel property, written only by Reset and Populate in this class and
    /// read through the interface getters.
    /// </summary>
    Sooid _backing__Eldelin_Broker_Api_Channel_channelid;
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_Channel_broker;
    Guid _backing__Eldelin_Broker_Api_Channel_contentlocation;
    bool _backing__Eldelin_Broker_Api_Channel_isinlibrary;
    bool _backing__Eldelin_Broker_Api_Channel_iseditable;
    bool _backing__Eldelin_Broker_Api_Channel_isdeletable;
    string _backing__Eldelin_Broker_Api_Channel_name;
    string _backing__Eldelin_Broker_Api_Channel_type;
    DateTime? _backing__Eldelin_Broker_Api_Channel_importdate;
    string _backing__Eldelin_Broker_Api_Channel_description;
    Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_Channel_image;
    string _backing__Eldelin_Broker_Api_Channel_website;
    /// <summary>
    /// List-valued fields stay null until their key has been decoded; an empty list on the wire
    /// gives an empty list, not null.
    /// </summary>
    System.Collections.Generic.IList<string> _backing__Eldelin_Broker_Api_Channel_languages;
    string _backing__Eldelin_Broker_Api_Channel_location;
    string _backing__Eldelin_Broker_Api_Channel_frequency;
    string _backing__Eldelin_Broker_Api_Channel_band;
    bool? _backing__Eldelin_Broker_Api_Channel_hasadvertising;
    bool? _backing__Eldelin_Broker_Api_Channel_isexplicit;
    System.Collections.Generic.IList<Zalsabex.Broker.Api.RadioCategory> _backing__Eldelin_Broker_Api_Channel_categories;
    System.Collections.Generic.IList<string> _backing__Eldelin_Broker_Api_Channel_keywords;
    System.Collections.Generic.IList<Zalsabex.Broker.Api.ChannelStream> _backing__Eldelin_Broker_Api_Channel_streams;

    /// <summary>
    /// Only stores the context and id; every property keeps its type default until Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_Channel_Proxy(IRemotingContext cx, long oid) {
        _cx  = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares the same list, Broker, Image and element
    /// objects as the original, while value-type fields are copied.
    /// </summary>
    protected override Eldelin_Broker_Api_Channel_Proxy Copy() {
        var r = (Eldelin_Broker_Api_Channel_Proxy) MemberwiseClone();
        return r;
    }

    IRemotingContext IReferenceTypeProxy.Context {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId {
        get { return _oid; }
    }

    /// <summary>
    /// Static, so every instance of this proxy passes the same Event object to AddHandler,
    /// RemoveHandler and FireEvent.
    /// </summary>
    static Event<Action<Zalsabex.Broker.Api.Channel>> Eldelin_Broker_Api_Channel_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Channel>>();

    /// <summary>
    /// Returns each field to its type's default: value-type fields get new default instances, and
    /// references and nullables become null. Populate calls it on refreshes so a property missing
    /// from a new buffer does not keep its previous value.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_Channel_channelid = new System.Sooid();
        _backing__Eldelin_Broker_Api_Channel_broker = null;
        _backing__Eldelin_Broker_Api_Channel_contentlocation = new System.Guid();
        _backing__Eldelin_Broker_Api_Channel_isinlibrary = false;
        _backing__Eldelin_Broker_Api_Channel_iseditable = false;
        _backing__Eldelin_Broker_Api_Channel_isdeletable = false;
        _backing__Eldelin_Broker_Api_Channel_name = null;
        _backing__Eldelin_Broker_Api_Channel_type = null;
        _backing__Eldelin_Broker_Api_Channel_importdate = null;
        _backing__Eldelin_Broker_Api_Channel_description = null;
        _backing__Eldelin_Broker_Api_Channel_image = null;
        _backing__Eldelin_Broker_Api_Channel_website = null;
        _backing__Eldelin_Broker_Api_Channel_languages = null;
        _backing__Eldelin_Broker_Api_Channel_location = null;
        _backing__Eldelin_Broker_Api_Channel_frequency = null;
        _backing__Eldelin_Broker_Api_Channel_band = null;
        _backing__Eldelin_Broker_Api_Channel_hasadvertising = null;
        _backing__Eldelin_Broker_Api_Channel_isexplicit = null;
        _backing__Eldelin_Broker_Api_Channel_categories = null;
        _backing__Eldelin_Broker_Api_Channel_keywords = null;
        _backing__Eldelin_Broker_Api_Channel_streams = null;
    }

    /// <summary>
    /// Reads from r starting at pos and advances pos by reference, so on return it points just past
    /// the zero terminator. For example, if props[3].LocalId is 7, the key 3 followed by a string
    /// sets the name field. A terminating 0 then ends the loop.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // Only a refresh clears state; the first fill writes onto fields that still hold the
        // defaults from construction.
        if (!initial)
        {
            // Called before Reset and before any field is written, so it comes first of all the
            // changes this refresh makes.
            WriteBarrier(false);
            Reset();
        }

        while (true)
        {
            var k = RemotingUtils.ReadFlexInt(r, ref pos);

            // A zero key ends the record list and is never used as an index into props.
            if (k == 0)
                break;

            // props is indexed by the wire key, not by the local id; a key beyond the array bounds
            // throws IndexOutOfRangeException.
            var p = props[k];

            switch(p.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_Channel_channelid = RemotingUtils.ReadSooid(r, ref pos);
                    break;
                case 2:
                    // Object references are decoded by the context, which consumes their bytes,
                    // and are then cast; a non-null result of another type makes the cast throw
                    // InvalidCastException.
                    _backing__Eldelin_Broker_Api_Channel_broker = (Zalsabex.Broker.Api.Broker) _cx.GetObject(r,ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_Channel_contentlocation = RemotingUtils.ReadGuid(r,ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_Channel_isinlibrary = RemotingUtils.ReadBoolean(r,ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_Channel_iseditable = RemotingUtils.ReadBoolean(r,ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_Channel_isdeletable = RemotingUtils.ReadBoolean(r,ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_Channel_name = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_Channel_type = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 9:
                    // Nullable fields use the optional readers, so a missing date or boolean is
                    // stored as null rather than a default value.
                    _backing__Eldelin_Broker_Api_Channel_importdate = RemotingUtils.ReadOptionalDateTime(r,ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_Channel_description = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_Channel_image = (Zalsabex.Broker.Api.Image) _cx.GetObject(r,ref pos);
                    break;
                case 12:
                    _backing__Eldelin_Broker_Api_Channel_website = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 13:
                    // List layout: a first integer that is read and discarded, then the element
                    // count, then that many elements. The list is presized to the count, and a
                    // negative count makes the List constructor throw.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c13 = RemotingUtils.ReadInteger(r,ref pos);
                    _backing__Eldelin_Broker_Api_Channel_languages = new System.Collections.Generic.List<string>(c13);
                    for (var i=0;i<c13;i++) {
                        var i13 = RemotingUtils.ReadString(r,ref pos);
                        _backing__Eldelin_Broker_Api_Channel_languages.Add(i13);
                    }
                    break;
                case 14:
                    _backing__Eldelin_Broker_Api_Channel_location = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 15:
                    _backing__Eldelin_Broker_Api_Channel_frequency = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 16:
                    _backing__Eldelin_Broker_Api_Channel_band = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 17:
                    _backing__Eldelin_Broker_Api_Channel_hasadvertising = RemotingUtils.ReadOptionalBoolean(r,ref pos);
                    break;
                case 18:
                    _backing__Eldelin_Broker_Api_Channel_isexplicit = RemotingUtils.ReadOptionalBoolean(r,ref pos);
                    break;
                case 19:
                    // Same layout as the languages list, but each element is an object reference
                    // resolved through the context and cast to RadioCategory.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c19 = RemotingUtils.ReadInteger(r,ref pos);
                    _backing__Eldelin_Broker_Api_Channel_categories = new System.Collections.Generic.List<Zalsabex.Broker.Api.RadioCategory>(c19);
                    for (var i=0;i<c19;i++) {
                        var i19 = ((Zalsabex.Broker.Api.RadioCategory) _cx.GetObject(r,ref pos));
                        _backing__Eldelin_Broker_Api_Channel_categories.Add(i19);
                    }
                    break;
                case 20:
                    // Same layout again with string elements; the previous keywords list is
                    // replaced, not appended to.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c20 = RemotingUtils.ReadInteger(r,ref pos);
                    _backing__Eldelin_Broker_Api_Channel_keywords = new System.Collections.Generic.List<string>(c20);
                    for (var i=0;i<c20;i++) {
                        var i20 = RemotingUtils.ReadString(r,ref pos);
                        _backing__Eldelin_Broker_Api_Channel_keywords.Add(i20);
                    }
                    break;
                case 21:
                    // Same layout with each element resolved through the context and cast to
                    // ChannelStream.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var c21 = RemotingUtils.ReadInteger(r,ref pos);
                    _backing__Eldelin_Broker_Api_Channel_streams = new System.Collections.Generic.List<Zalsabex.Broker.Api.ChannelStream>(c21);
                    for (var i=0;i<c21;i++) {
                        var i21 = ((Zalsabex.Broker.Api.ChannelStream) _cx.GetObject(r,ref pos));
                        _backing__Eldelin_Broker_Api_Channel_streams.Add(i21);
                    }
                    break;
                default:
                    // Any local id this class does not handle is passed to the mapping's Skip,
                    // which must advance pos past the value so that the next key is read at the
                    // right offset.
                    p.Skip(r, ref pos);
                    break;
            }
        }

        // Handlers run only on refreshes, after every field has been decoded, and each receives
        // this proxy as a Channel.
        if (!initial)
            FireEvent<Action<Zalsabex.Broker.Api.Channel>>(Eldelin_Broker_Api_Channel_ChangedEvent, h => h((Zalsabex.Broker.Api.Channel) this));
    }

    /// <summary>
    /// No event ids are handled, so every id throws MissingEventException and pos is left
    /// unchanged.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid)
        {
            default:
                throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Subscriptions go to the static event, so they are registered through the same Event object
    /// that Populate later fires.
    /// </summary>
    event Action<Zalsabex.Broker.Api.Channel> Zalsabex.Broker.Api.Channel.Changed {
        add         {         AddHandler<Action<Zalsabex.Broker.Api.Channel>>(Eldelin_Broker_Api_Channel_ChangedEvent, value);         }
        remove      {      RemoveHandler<Action<Zalsabex.Broker.Api.Channel>>(Eldelin_Broker_Api_Channel_ChangedEvent, value);         }
    }

    /// <summary>
    /// Every getter below follows this pattern: the lambda receives the instance and returns one
    /// backing field, and Read supplies that instance.
    /// </summary>
    Sooid Zalsabex.Broker.Api.Channel.ChannelId {
        get {
            return Read<Sooid>(self => self._backing__Eldelin_Broker_Api_Channel_channelid);
        }
    }

    /// <summary>
    /// Null until a Populate buffer carries this key, and null again after a refresh whose buffer
    /// leaves it out.
    /// </summary>
    Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.Channel.Broker {
        get {
            return Read<Zalsabex.Broker.Api.Broker>(self => self._backing__Eldelin_Broker_Api_Channel_broker);
        }
    }

    Guid Zalsabex.Broker.Api.Channel.ContentLocation {
        get {
            return Read<Guid>(self => self._backing__Eldelin_Broker_Api_Channel_contentlocation);
        }
    }

    bool Zalsabex.Broker.Api.Channel.IsInLibrary {
        get {
            return Read<bool>(self => self._backing__Eldelin_Broker_Api_Channel_isinlibrary);
        }
    }

    bool Zalsabex.Broker.Api.Channel.IsEditable {
        get {
            return Read<bool>(self => self._backing__Eldelin_Broker_Api_Channel_iseditable);
        }
    }

    bool Zalsabex.Broker.Api.Channel.IsDeletable {
        get {
            return Read<bool>(self => self._backing__Eldelin_Broker_Api_Channel_isdeletable);
        }
    }

    string Zalsabex.Broker.Api.Channel.Name {
        get {
            return Read<string>(self => self._backing__Eldelin_Broker_Api_Channel_name);
        }
    }

    string Zalsabex.Broker.Api.Channel.Type {
        get {
            return Read<string>(self => self._backing__Eldelin_Broker_Api_Channel_type);
        }
    }

    DateTime? Zalsabex.Broker.Api.Channel.ImportDate {
        get {
            return Read<DateTime?>(self => self._backing__Eldelin_Broker_Api_Channel_importdate);
        }
    }

    string Zalsabex.Broker.Api.Channel.Description {
        get {
            return Read<string>(self => self._backing__Eldelin_Broker_Api_Channel_description);
        }
    }

    Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.Channel.Image {
        get {
            return Read<Zalsabex.Broker.Api.Image>(self => self._backing__Eldelin_Broker_Api_Channel_image);
        }
    }

    string Zalsabex.Broker.Api.Channel.Website {
        get {
            return Read<string>(self => self._backing__Eldelin_Broker_Api_Channel_website);
        }
    }

    /// <summary>
    /// Returns null when no languages record has been decoded since construction or since the last
    /// Reset.
    /// </summary>
    System.Collections.Generic.IList<string> Zalsabex.Broker.Api.Channel.Languages {
        get {
            return Read<System.Collections.Generic.IList<string>>(self => self._backing__Eldelin_Broker_Api_Channel_languages);
        }
    }

    string Zalsabex.Broker.Api.Channel.Location {
        get {
            return Read<string>(self => self._backing__Eldelin_Broker_Api_Channel_location);
        }
    }

    string Zalsabex.Broker.Api.Channel.Frequency {
        get {
            return Read<string>(self => self._backing__Eldelin_Broker_Api_Channel_frequency);
        }
    }

    string Zalsabex.Broker.Api.Channel.Band {
        get {
            return Read<string>(self => self._backing__Eldelin_Broker_Api_Channel_band);
        }
    }

    /// <summary>
    /// Null means the value arrived as absent or was never sent; false is a separate value.
    /// </summary>
    bool? Zalsabex.Broker.Api.Channel.HasAdvertising {
        get {
            return Read<bool?>(self => self._backing__Eldelin_Broker_Api_Channel_hasadvertising);
        }
    }

    bool? Zalsabex.Broker.Api.Channel.IsExplicit {
        get {
            return Read<bool?>(self => self._backing__Eldelin_Broker_Api_Channel_isexplicit);
        }
    }

    /// <summary>
    /// Elements are the objects resolved by the context during decoding; the list itself is null if
    /// no categories record has been decoded since construction or the last Reset.
    /// </summary>
    System.Collections.Generic.IList<Zalsabex.Broker.Api.RadioCategory> Zalsabex.Broker.Api.Channel.Categories {
        get {
            return Read<System.Collections.Generic.IList<Zalsabex.Broker.Api.RadioCategory>>(self => self._backing__Eldelin_Broker_Api_Channel_categories);
        }
    }

    System.Collections.Generic.IList<string> Zalsabex.Broker.Api.Channel.Keywords {
        get {
            return Read<System.Collections.Generic.IList<string>>(self => self._backing__Eldelin_Broker_Api_Channel_keywords);
        }
    }

    /// <summary>
    /// Like the other list properties, this is null until a streams record is decoded, and becomes
    /// null again on any refresh whose buffer omits it.
    /// </summary>
    System.Collections.Generic.IList<Zalsabex.Broker.Api.ChannelStream> Zalsabex.Broker.Api.Channel.Streams {
        get {
            return Read<System.Collections.Generic.IList<Zalsabex.Broker.Api.ChannelStream>>(self => self._backing__Eldelin_Broker_Api_Channel_streams);
        }
    }
}
