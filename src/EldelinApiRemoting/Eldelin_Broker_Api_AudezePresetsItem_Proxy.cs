/*
 * Local proxy for a remote item with preset, mix and filter-type settings, each paired with a
 * supports flag. Populate decodes a tagged payload into seven backing fields, and the getters read
 * them through Read. The three setters serialize one argument and post a remote method call, then
 * hand the result to the caller's context. After the first fill, each update resets all fields,
 * reloads them and raises Changed once. Every incoming event id is rejected.
 */
#nullable disable
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;
using RemotingThread = Zalsabex.Broker.RemotingThread;
using System;
using System.IO;
using static Zalsabex.Broker.Remoting.RemotingUtils;

public class Eldelin_Broker_Api_AudezePresetsItem_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_AudezePresetsItem_Proxy, RemotingThread>,
    IReferenceTypeProxy,
    AudezePresetsItem
{
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    readonly IRemotingContext _cx;
    readonly long _oid;

    internal Eldelin_Broker_Api_AudezePresetsItem_Proxy (IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_AudezePresetsItem_Proxy Copy ()
    {
        var p = (Eldelin_Broker_Api_AudezePresetsItem_Proxy)MemberwiseClone();
        return p;
    }

    /// <summary>
    /// Static, so all instances share one event object; handlers added through any instance are
    /// stored here.
    /// </summary>
    static Eldelin.Concurrency.Event<Action<AudezePresetsItem>> Eldelin_Broker_Api_AudezePresetsItem_ChangedEvent
        = new Eldelin.Concurrency.Event<Action<AudezePresetsItem>>();
    event Action<AudezePresetsItem> AudezePresetsItem.Changed
    {
        add { AddHandler (Eldelin_Broker_Api_AudezePresetsItem_ChangedEvent, value); }
        remove { RemoveHandler (Eldelin_Broker_Api_AudezePresetsItem_ChangedEvent, value); }
    }

    /// <summary>
    /// These starting values match what Reset assigns, so after an update an unsent field holds the
    /// same value it had before the first fill.
    /// </summary>
    bool _backing__Eldelin_Broker_Api_AudezePresetsItem_supportspreset = false;
    DataList<AudezePreset> _backing__Eldelin_Broker_Api_AudezePresetsItem_supportedpresets = null;
    AudezePreset _backing__Eldelin_Broker_Api_AudezePresetsItem_preset = null;
    bool _backing__Eldelin_Broker_Api_AudezePresetsItem_supportsmix = false;
    double _backing__Eldelin_Broker_Api_AudezePresetsItem_mix = 0.0;
    bool _backing__Eldelin_Broker_Api_AudezePresetsItem_supportsfiltertype = false;
    string _backing__Eldelin_Broker_Api_AudezePresetsItem_filtertype = null;

    internal void Reset ()
    {
        _backing__Eldelin_Broker_Api_AudezePresetsItem_supportspreset = false;
        _backing__Eldelin_Broker_Api_AudezePresetsItem_supportedpresets = null;
        _backing__Eldelin_Broker_Api_AudezePresetsItem_preset = null;
        _backing__Eldelin_Broker_Api_AudezePresetsItem_supportsmix = false;
        _backing__Eldelin_Broker_Api_AudezePresetsItem_mix = 0.0;
        _backing__Eldelin_Broker_Api_AudezePresetsItem_supportsfiltertype = false;
        _backing__Eldelin_Broker_Api_AudezePresetsItem_filtertype = null;
    }

    /// <summary>
    /// Tags index props, and LocalId picks the field: 1, 4 and 6 are booleans, 2 and 3 are objects
    /// resolved by _cx.GetObject, 5 is a double and 7 a string. For example, tags mapping to
    /// LocalIds 5 and then 1, followed by a zero tag, set mix and supportspreset and leave the rest
    /// as Reset left them.
    /// </summary>
    internal void Populate (
        PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Updates clear every field before parsing, so a partial payload replaces the whole state.
        if (!initial) {
            WriteBarrier (false);
            Reset ();
        }
        int tag;
        while ((tag = RemotingUtils.ReadFlexInt (r, ref pos)) != 0) {
            var p = props[tag];
            switch (p.LocalId) {
            case 1: {
                _backing__Eldelin_Broker_Api_AudezePresetsItem_supportspreset = RemotingUtils.ReadBoolean (r, ref pos);
            } break;
            case 2: {
                _backing__Eldelin_Broker_Api_AudezePresetsItem_supportedpresets = (DataList<AudezePreset>)_cx.GetObject ((byte[])r, ref pos);
            } break;
            case 3: {
                _backing__Eldelin_Broker_Api_AudezePresetsItem_preset = (AudezePreset)_cx.GetObject ((byte[])r, ref pos);
            } break;
            case 4: {
                _backing__Eldelin_Broker_Api_AudezePresetsItem_supportsmix = RemotingUtils.ReadBoolean (r, ref pos);
            } break;
            case 5: {
                _backing__Eldelin_Broker_Api_AudezePresetsItem_mix = ReadDouble (r, ref pos);
            } break;
            case 6: {
                _backing__Eldelin_Broker_Api_AudezePresetsItem_supportsfiltertype = RemotingUtils.ReadBoolean (r, ref pos);
            } break;
            case 7: {
                _backing__Eldelin_Broker_Api_AudezePresetsItem_filtertype = RemotingUtils.ReadString (r, ref pos);
            } break;
            // An unknown LocalId is skipped through its mapping, so pos lands on the next tag.
            default: p.Skip (r, ref pos); break;
            }
        }
        // Fires once per update, after all fields are written, and never on the initial fill.
        if (!initial) {
            FireEvent (Eldelin_Broker_Api_AudezePresetsItem_ChangedEvent, h => h ((AudezePresetsItem)this));
        }
    }
    /// <summary>
    /// With only a default branch, every event id throws MissingEventException naming that id.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        switch (eid) {
        default: throw new MissingEventException ("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Inside Post, the argument goes into a memory stream, and its bytes go to CallMethod with
    /// this object's id and method id 411. The reply is wrapped in a Result and posted to clientcx,
    /// or dropped when cb_result is null.
    /// </summary>
    void AudezePresetsItem.SetPreset (AudezePreset preset, ResultCallback cb_result)
    {
        Post (clientcx => {
            using (var os = new MemoryStream ()) {
                _cx.PutObject ((object)(object)preset, os, false);
                _cx.CallMethod (_oid, 411, os.ToArray (), (result) => { if (cb_result != null) clientcx.Post (() => cb_result (new Result (result))); });
            }
        });
    }
    /// <summary>
    /// Same path as SetPreset, with a double encoding and method id 412.
    /// </summary>
    void AudezePresetsItem.SetMix (double value, ResultCallback cb_result)
    {
        Post (clientcx => {
            using (var os = new MemoryStream ()) {
                WriteDouble (value, os);
                _cx.CallMethod (_oid, 412, os.ToArray (), (result) => { if (cb_result != null) clientcx.Post (() => cb_result (new Result (result))); });
            }
        });
    }
    /// <summary>
    /// Same path again, with a string encoding and method id 413.
    /// </summary>
    void AudezePresetsItem.SetFilterType (string value, ResultCallback cb_result)
    {
        Post (clientcx => {
            using (var os = new MemoryStream ()) {
                RemotingUtils.WriteString (value, os);
                _cx.CallMethod (_oid, 413, os.ToArray (), (result) => { if (cb_result != null) clientcx.Post (() => cb_result (new Result (result))); });
            }
        });
    }
    /// <summary>
    /// Each getter passes a lambda over its backing field to Read instead of returning the field
    /// directly.
    /// </summary>
    bool AudezePresetsItem.SupportsPreset { get { return Read (self => self._backing__Eldelin_Broker_Api_AudezePresetsItem_supportspreset); } }
    DataList<AudezePreset> AudezePresetsItem.SupportedPresets { get { return Read (self => self._backing__Eldelin_Broker_Api_AudezePresetsItem_supportedpresets); } }
    AudezePreset AudezePresetsItem.Preset { get { return Read (self => self._backing__Eldelin_Broker_Api_AudezePresetsItem_preset); } }
    bool AudezePresetsItem.SupportsMix { get { return Read (self => self._backing__Eldelin_Broker_Api_AudezePresetsItem_supportsmix); } }
    double AudezePresetsItem.Mix { get { return Read (self => self._backing__Eldelin_Broker_Api_AudezePresetsItem_mix); } }
    bool AudezePresetsItem.SupportsFilterType { get { return Read (self => self._backing__Eldelin_Broker_Api_AudezePresetsItem_supportsfiltertype); } }
    string AudezePresetsItem.FilterType { get { return Read (self => self._backing__Eldelin_Broker_Api_AudezePresetsItem_filtertype); } }
}
