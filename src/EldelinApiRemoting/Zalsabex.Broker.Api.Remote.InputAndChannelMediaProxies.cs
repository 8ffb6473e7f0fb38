/*
 * Client-side proxies for two remote object types, each holding a remoting context and object id
 * and caching that object's property values in local fields. The remoting layer builds a proxy
 * from a context and id, then calls Populate with a property map and a byte buffer. Populate
 * decodes tagged values into the fields until a zero tag. On every fill after the first, it clears
 * all fields beforehand and raises Changed afterwards. Getters pass each field to the base class's
 * Read rather than returning it directly, and NotifyEvent rejects every event id because neither
 * type declares events.
 */
using System;
// Zalsabex.Broker.Api.AudioInputMedia
public class Eldelin_Broker_Api_AudioInputMedia_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_AudioInputMedia_Proxy,Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.AudioInputMedia
{
    /// <summary>
    /// Context passed to GetObject to turn encoded object references in the buffer into proxy
    /// objects; it is also exposed through IReferenceTypeProxy.Context.
    /// </summary>
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Identifier of the remote object this proxy stands for, fixed at construction and exposed
    /// through IReferenceTypeProxy.ObjectId.
    /// </summary>
    readonly long _oid;
    
    // Backing fields
    string _backing__Eldelin_Broker_Api_AudioInputMedia_displayname;
    Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_AudioInputMedia_icon;
    string _backing__Eldelin_Broker_Api_AudioInputMedia_oneline1;
    string _backing__Eldelin_Broker_Api_AudioInputMedia_twoline1;
    string _backing__Eldelin_Broker_Api_AudioInputMedia_twoline2;
    string _backing__Eldelin_Broker_Api_AudioInputMedia_threeline1;
    string _backing__Eldelin_Broker_Api_AudioInputMedia_threeline2;
    string _backing__Eldelin_Broker_Api_AudioInputMedia_threeline3;
    Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_AudioInputMedia_image;
    /// <summary>
    /// Nullable so that "no value" stays distinct from a length of zero; Reset and
    /// ReadOptionalInteger can both leave it null.
    /// </summary>
    System.Nullable<System.Int32> _backing__Eldelin_Broker_Api_AudioInputMedia_lengthseconds;

    
    /// <summary>
    /// Internal, so instances come from the remoting layer, which supplies the context and id;
    /// every cached field starts at its default until Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_AudioInputMedia_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: the clone shares the same context, id and referenced
    /// Image objects, and strings, rather than duplicating them.
    /// </summary>
    protected override Eldelin_Broker_Api_AudioInputMedia_Proxy Copy()
    {
        return (Eldelin_Broker_Api_AudioInputMedia_Proxy)this.MemberwiseClone();
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get
        {
            return _cx;
        }
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get
        {
            return _oid;
        }
    }

    // Invalidate the cached property values
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_AudioInputMedia_displayname = null;
        _backing__Eldelin_Broker_Api_AudioInputMedia_icon = null;
        _backing__Eldelin_Broker_Api_AudioInputMedia_oneline1 = null;
        _backing__Eldelin_Broker_Api_AudioInputMedia_twoline1 = null;
        _backing__Eldelin_Broker_Api_AudioInputMedia_twoline2 = null;
        _backing__Eldelin_Broker_Api_AudioInputMedia_threeline1 = null;
        _backing__Eldelin_Broker_Api_AudioInputMedia_threeline2 = null;
        _backing__Eldelin_Broker_Api_AudioInputMedia_threeline3 = null;
        _backing__Eldelin_Broker_Api_AudioInputMedia_image = null;
        // default(Nullable<int>) is null, the same "absent" state every other field gets here.
        _backing__Eldelin_Broker_Api_AudioInputMedia_lengthseconds = default(System.Nullable<System.Int32>);
    }

    // Fills in 'this' from the data read from the buffer r, starting at pos.
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // An initial fill writes into fresh default fields, so clearing them and notifying
        // listeners is needed only when an existing proxy is refreshed.
        if (!initial)
        {
            // Don't set resetNeeded as the fields are reset right here
            this.WriteBarrier(false);
            // Clearing before reading means a property missing from this update ends up null
            // instead of keeping its old value. The update therefore replaces the whole cached
            // state.
            Reset();
        }

        int n;
        // Each entry is a flex-encoded index into props followed by its value, and an index of 0
        // ends the list. For example, 3, a string, then 0 stores one string if props[3].LocalId is
        // 1, and leaves every other field at its reset value.
        while ((n = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire index is not the local id: props maps it to the id this switch uses, so the
            // index order on the wire can differ from the case numbers. An index past the array's
            // end throws IndexOutOfRangeException.
            var prop = props[n];
            switch (prop.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_AudioInputMedia_displayname = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2:
                    // GetObject decodes an object reference through the context. A result of the
                    // wrong type throws InvalidCastException, while a null result passes the cast
                    // and is stored as null.
                    _backing__Eldelin_Broker_Api_AudioInputMedia_icon = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_AudioInputMedia_oneline1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_AudioInputMedia_twoline1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_AudioInputMedia_twoline2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_AudioInputMedia_threeline1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_AudioInputMedia_threeline2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_AudioInputMedia_threeline3 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_AudioInputMedia_image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_AudioInputMedia_lengthseconds = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                default:
                    // Unknown ids still have their value consumed, which keeps pos on the next
                    // entry's index so the loop can continue past properties this proxy does not
                    // cache.
                    prop.Skip(r, ref pos);
                    break;
            }
        }
        if (!initial)
        {
            // Raised only after every field is decoded, so handlers that read properties see the
            // complete new state. The handler receives this proxy as its argument.
            this.FireEvent<Action<Zalsabex.Broker.Api.AudioInputMedia>>(_ChangedEvent, h => h(this));
        }
    }

    // Dispatches remote events; this type declares none
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                // No event id is valid for this type, so any notification throws, and the
                // exception message includes the id.
                throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
        }
    }

    // Zalsabex.Broker.Api.AudioInputMedia
    static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.AudioInputMedia>> _ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.AudioInputMedia>>();

    /// <summary>
    /// Handlers are stored through the base class's AddHandler, together with the static
    /// _ChangedEvent shared by all instances of this proxy type. Populate fires them after each
    /// non-initial fill.
    /// </summary>
    event Action<Zalsabex.Broker.Api.AudioInputMedia> Zalsabex.Broker.Api.AudioInputMedia.Changed
    {
        add
        {
            this.AddHandler<Action<Zalsabex.Broker.Api.AudioInputMedia>>(_ChangedEvent, value);
        }
        remove
        {
            this.RemoveHandler<Action<Zalsabex.Broker.Api.AudioInputMedia>>(_ChangedEvent, value);
        }
    }
    
    /// <summary>
    /// Explicit interface implementation: these getters are reachable only through an
    /// AudioInputMedia reference, not through the proxy class type.
    /// </summary>
    string Zalsabex.Broker.Api.AudioInputMedia.DisplayName
    {
        get
        {
            // The field is read inside a lambda passed to the base Read, not returned directly.
            // Every getter in both classes follows this pattern.
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_displayname);
        }
    }
    
    Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.AudioInputMedia.Icon
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_icon);
        }
    }
    
    string Zalsabex.Broker.Api.AudioInputMedia.OneLine1
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_oneline1);
        }
    }
    
    string Zalsabex.Broker.Api.AudioInputMedia.TwoLine1
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_twoline1);
        }
    }
    
    string Zalsabex.Broker.Api.AudioInputMedia.TwoLine2
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_twoline2);
        }
    }
    
    string Zalsabex.Broker.Api.AudioInputMedia.ThreeLine1
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_threeline1);
        }
    }
    
    string Zalsabex.Broker.Api.AudioInputMedia.ThreeLine2
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_threeline2);
        }
    }
    
    string Zalsabex.Broker.Api.AudioInputMedia.ThreeLine3
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_threeline3);
        }
    }
    
    Zalsabex.Broker.Api.Image Zalsabex.Broker.Api.AudioInputMedia.Image
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_image);
        }
    }
    
    /// <summary>
    /// Returns null when the last fill carried no value for this property or cleared it.
    /// </summary>
    System.Nullable<System.Int32> Zalsabex.Broker.Api.AudioInputMedia.LengthSeconds
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_AudioInputMedia_lengthseconds);
        }
    }
}
// Zalsabex.Broker.Api.ChannelMedia
public class Eldelin_Broker_Api_ChannelMedia_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ChannelMedia_Proxy,Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.ChannelMedia
{
    /// <summary>
    /// Used by Populate to decode the channel and now-playing object references.
    /// </summary>
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    readonly long _oid;
    
    // Backing fields
    Zalsabex.Broker.Api.Channel _backing__Eldelin_Broker_Api_ChannelMedia_channel;
    /// <summary>
    /// Both cached fields are object references, so they are cleared to null on refresh and filled
    /// through GetObject.
    /// </summary>
    Zalsabex.Broker.Api.ChannelNowPlaying _backing__Eldelin_Broker_Api_ChannelMedia_nowplaying;

    
    /// <summary>
    /// As with the audio proxy, the fields stay null until the first Populate.
    /// </summary>
    internal Eldelin_Broker_Api_ChannelMedia_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// Shallow copy: the clone refers to the same Channel and ChannelNowPlaying objects.
    /// </summary>
    protected override Eldelin_Broker_Api_ChannelMedia_Proxy Copy()
    {
        return (Eldelin_Broker_Api_ChannelMedia_Proxy)this.MemberwiseClone();
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get
        {
            return _cx;
        }
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get
        {
            return _oid;
        }
    }

    // Invalidate the cached property values
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_ChannelMedia_channel = null;
        _backing__Eldelin_Broker_Api_ChannelMedia_nowplaying = null;
    }

    // Fills in 'this' from the data read from the buffer r, starting at pos.
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Same refresh sequence as the audio proxy: clear both fields on a non-initial fill so
        // that omitted properties read back as null.
        if (!initial)
        {
            // Don't set resetNeeded as the fields are reset right here
            this.WriteBarrier(false);
            Reset();
        }

        int n;
        // Zero ends the property list. A message that starts with 0 leaves both fields null and,
        // on a refresh, still raises Changed.
        while ((n = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // props turns the wire index into the local id: 1 is the channel and 2 is now-playing.
            var prop = props[n];
            switch (prop.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_ChannelMedia_channel = (Zalsabex.Broker.Api.Channel)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_ChannelMedia_nowplaying = (Zalsabex.Broker.Api.ChannelNowPlaying)_cx.GetObject(r, ref pos);
                    break;
                default:
                    // Properties this proxy does not know are skipped so that pos stays aligned
                    // with the next entry.
                    prop.Skip(r, ref pos);
                    break;
            }
        }
        if (!initial)
        {
            // Fired after decoding ends, so listeners never observe a half-updated proxy.
            this.FireEvent<Action<Zalsabex.Broker.Api.ChannelMedia>>(_ChangedEvent, h => h(this));
        }
    }

    // Dispatches remote events; this type declares none
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                // ChannelMedia has no events, so any id that reaches this proxy fails with
                // MissingEventException.
                throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
        }
    }

    // Zalsabex.Broker.Api.ChannelMedia
    static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.ChannelMedia>> _ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.ChannelMedia>>();

    /// <summary>
    /// Subscriptions go through the base class with one static _ChangedEvent shared by all
    /// ChannelMedia proxies.
    /// </summary>
    event Action<Zalsabex.Broker.Api.ChannelMedia> Zalsabex.Broker.Api.ChannelMedia.Changed
    {
        add
        {
            this.AddHandler<Action<Zalsabex.Broker.Api.ChannelMedia>>(_ChangedEvent, value);
        }
        remove
        {
            this.RemoveHandler<Action<Zalsabex.Broker.Api.ChannelMedia>>(_ChangedEvent, value);
        }
    }
    
    /// <summary>
    /// Null before the first fill, or when the latest refresh omitted this property.
    /// </summary>
    Zalsabex.Broker.Api.Channel Zalsabex.Broker.Api.ChannelMedia.Channel
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_ChannelMedia_channel);
        }
    }
    
    /// <summary>
    /// Read through the base Read, like every other cached property.
    /// </summary>
    Zalsabex.Broker.Api.ChannelNowPlaying Zalsabex.Broker.Api.ChannelMedia.NowPlaying
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_ChannelMedia_nowplaying);
        }
    }
}
