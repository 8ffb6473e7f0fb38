/*
 * Keeps a local copy of a remote DSP configuration item's properties and exposes them through the
 * DspConfigItem interface. Populate decodes a byte buffer of property entries into the backing
 * fields. On a later update it first calls WriteBarrier and Reset, then raises Changed once every
 * field is applied. Property getters read the cached fields through Read<T>. SetEnabled serializes
 * its argument and sends it to the remote object identified by _oid through the context _cx.
 */
using Base;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;

using Eldelin.Concurrency;

using System;

using System.IO;

using Zalsabex.Broker.Api;

using Zalsabex.Broker.Remoting;

// REMOTE API

public class Eldelin_Broker_Api_DspConfigItem_Proxy : SharedObject<Eldelin_Broker_Api_DspConfigItem_Proxy, RemotingThread>, IReferenceTypeProxy, DspConfigItem
{
  /// <summary>
  /// Used to resolve nested object references while decoding and to send method calls; _oid names
  /// the remote object in those calls and in IReferenceTypeProxy.ObjectId.
  /// </summary>
  private readonly IRemotingContext _cx;
  private readonly long _oid;
  /// <summary>
  /// Only Populate assigns these backing fields and only Reset clears them; getters read them
  /// through Read&lt;T&gt;.
  /// </summary>
  private bool _backing__Eldelin_Broker_Api_DspConfigItem_supportsremove;
  private bool _backing__Eldelin_Broker_Api_DspConfigItem_supportssetenabled;
  private bool _backing__Eldelin_Broker_Api_DspConfigItem_isenabled;
  /// <summary>
  /// Reference-typed fields hold objects returned by _cx.GetObject, and stay null until an update
  /// supplies them.
  /// </summary>
  private HeadroomAdjustmentItem _backing__Eldelin_Broker_Api_DspConfigItem_headroomadjustment;
  private SampleRateConversionItem _backing__Eldelin_Broker_Api_DspConfigItem_samplerateconversion;
  private BS2BItem _backing__Eldelin_Broker_Api_DspConfigItem_bs2b;
  private RadianceItem _backing__Eldelin_Broker_Api_DspConfigItem_radiance;
  private SpeakerSetupItem _backing__Eldelin_Broker_Api_DspConfigItem_speakersetup;
  private ConvolutionItem _backing__Eldelin_Broker_Api_DspConfigItem_convolution;
  private PEQItem _backing__Eldelin_Broker_Api_DspConfigItem_peq;
  private ParametricEqualizerItem _backing__Eldelin_Broker_Api_DspConfigItem_parametricequalizer;
  private AudezePresetsItem _backing__Eldelin_Broker_Api_DspConfigItem_audezepresets;
  private AudezeSpatializerItem _backing__Eldelin_Broker_Api_DspConfigItem_audezespatializer;
  private SonarworksSRItem _backing__Eldelin_Broker_Api_DspConfigItem_sonarworkssr;
  private HeadphoneEqItem _backing__Eldelin_Broker_Api_DspConfigItem_openheadphonedatabase;

  internal Eldelin_Broker_Api_DspConfigItem_Proxy(IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  /// <summary>
  /// MemberwiseClone is shallow, so the copy shares _cx, _oid and the same item references as the
  /// original.
  /// </summary>
  protected override Eldelin_Broker_Api_DspConfigItem_Proxy Copy()
  {
    Eldelin_Broker_Api_DspConfigItem_Proxy h = (Eldelin_Broker_Api_DspConfigItem_Proxy)(base.MemberwiseClone());
    return h;
  }

  IRemotingContext IReferenceTypeProxy.Context
  {
    get
    {
      return _cx;
    }
  }

  long IReferenceTypeProxy.ObjectId
  {
    get
    {
      return _oid;
    }
  }

  /// <summary>
  /// Sets every cached property back to false or null, so any property absent from the next update
  /// reads as its default afterwards.
  /// </summary>
  internal void Reset()
  {
    _backing__Eldelin_Broker_Api_DspConfigItem_supportsremove = false;
    _backing__Eldelin_Broker_Api_DspConfigItem_supportssetenabled = false;
    _backing__Eldelin_Broker_Api_DspConfigItem_isenabled = false;
    _backing__Eldelin_Broker_Api_DspConfigItem_headroomadjustment = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_samplerateconversion = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_bs2b = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_radiance = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_speakersetup = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_convolution = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_peq = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_parametricequalizer = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_audezepresets = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_audezespatializer = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_sonarworkssr = null;
    _backing__Eldelin_Broker_Api_DspConfigItem_openheadphonedatabase = null;
  }

  /// <summary>
  /// Reads from r starting at pos and leaves pos just past the terminating zero key, so a caller
  /// can keep decoding from the same buffer. The initial fill keeps existing values. A later call
  /// starts from defaults.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    if ((initial == false))
    {
      // Called before Reset, so it runs ahead of any field being cleared or rewritten in this
      // update.
      WriteBarrier(false);
      Reset();
    }

    int k;
    // Each entry is a nonzero key followed by its value, and a zero key ends the list. For
    // example, the keys 3, 7, 0 give two entries, so index 0 of props is never used for a
    // property.
    while (((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0))
    {
      // The key is a wire index into props, not a local id. A key of props.Length or more throws
      // IndexOutOfRangeException.
      PropertyMapping p = props[(Int32)(k)];
      // Each case must consume exactly its own value's bytes, because the next key is read from
      // wherever pos ends up.
      switch (p.LocalId)
      {
        case 1:
          _backing__Eldelin_Broker_Api_DspConfigItem_supportsremove = RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 2:
          _backing__Eldelin_Broker_Api_DspConfigItem_supportssetenabled = RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 3:
          _backing__Eldelin_Broker_Api_DspConfigItem_isenabled = RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 4:
          // GetObject's result is cast to the declared item type; a null reference passes the
          // cast, an object of another type throws InvalidCastException.
          _backing__Eldelin_Broker_Api_DspConfigItem_headroomadjustment = (HeadroomAdjustmentItem)(_cx.GetObject(r, ref pos));
          break;
        case 5:
          _backing__Eldelin_Broker_Api_DspConfigItem_samplerateconversion = (SampleRateConversionItem)(_cx.GetObject(r, ref pos));
          break;
        case 6:
          _backing__Eldelin_Broker_Api_DspConfigItem_bs2b = (BS2BItem)(_cx.GetObject(r, ref pos));
          break;
        case 7:
          _backing__Eldelin_Broker_Api_DspConfigItem_radiance = (RadianceItem)(_cx.GetObject(r, ref pos));
          break;
        case 8:
          _backing__Eldelin_Broker_Api_DspConfigItem_speakersetup = (SpeakerSetupItem)(_cx.GetObject(r, ref pos));
          break;
        case 9:
          _backing__Eldelin_Broker_Api_DspConfigItem_convolution = (ConvolutionItem)(_cx.GetObject(r, ref pos));
          break;
        case 10:
          _backing__Eldelin_Broker_Api_DspConfigItem_peq = (PEQItem)(_cx.GetObject(r, ref pos));
          break;
        case 11:
          _backing__Eldelin_Broker_Api_DspConfigItem_parametricequalizer = (ParametricEqualizerItem)(_cx.GetObject(r, ref pos));
          break;
        case 12:
          _backing__Eldelin_Broker_Api_DspConfigItem_audezepresets = (AudezePresetsItem)(_cx.GetObject(r, ref pos));
          break;
        case 13:
          _backing__Eldelin_Broker_Api_DspConfigItem_audezespatializer = (AudezeSpatializerItem)(_cx.GetObject(r, ref pos));
          break;
        case 14:
          _backing__Eldelin_Broker_Api_DspConfigItem_sonarworkssr = (SonarworksSRItem)(_cx.GetObject(r, ref pos));
          break;
        case 15:
          _backing__Eldelin_Broker_Api_DspConfigItem_openheadphonedatabase = (HeadphoneEqItem)(_cx.GetObject(r, ref pos));
          break;
        default:
          // An id this proxy has no field for still has its value skipped, so pos stays aligned
          // for the entries after it.
          p.Skip(r, ref pos);
          break;
      }
    }

    if ((initial == false))
    {
      // Raised only after every entry is applied, so handlers see the complete new state; the
      // initial fill raises nothing.
      FireEvent<Action<DspConfigItem>>(Eldelin_Broker_Api_DspConfigItem_ChangedEvent, (Action<DspConfigItem> h) => h((DspConfigItem)(this)));
    }
  }

  /// <summary>
  /// The switch has no cases, so every event id reaches the throw below.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    int h;
    switch (h = eid)
    {
    }

    throw new MissingEventException(("unknown event id: " + eid));
  }

  event Action<DspConfigItem> DspConfigItem.Changed
  {
    add
    {
      // Handlers are registered under the static Changed event key, the same key Populate fires.
      AddHandler<Action<DspConfigItem>>(Eldelin_Broker_Api_DspConfigItem_ChangedEvent, value);
    }

    remove
    {
      RemoveHandler<Action<DspConfigItem>>(Eldelin_Broker_Api_DspConfigItem_ChangedEvent, value);
    }
  }

  /// <summary>
  /// Does not touch the cached IsEnabled value. That value changes only when a later Populate call
  /// supplies it.
  /// </summary>
  void DspConfigItem.SetEnabled(bool enabled, ResultCallback cb_result)
  {
    Post((ClientContext clientcx) =>
    {
      using (MemoryStream k = new MemoryStream())
      {
        // The call is built inside the delegate handed to Post, so serialization and CallMethod
        // run wherever Post schedules them, not necessarily before SetEnabled returns.
        RemotingUtils.WriteBoolean(enabled, k);
        // The argument is the single boolean written above; 356 is the method id the server
        // expects for this call.
        _cx.CallMethod(_oid, 356, k.ToArray(), (Result<byte[]> result) =>
        {
          // A null callback is allowed and simply ignored. Otherwise the raw result is wrapped in
          // Result and delivered through the client context's Post.
          if ((cb_result != null))
            clientcx.Post(() => cb_result(new Result(result)));
        }

        /* lambda */);
      }
    }

    /* lambda */);
  }

  bool DspConfigItem.SupportsRemove
  {
    get
    {
      // Reads go through the base class's Read<T> with a selector, not directly from the field.
      return Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_supportsremove);
    }
  }

  bool DspConfigItem.SupportsSetEnabled
  {
    get
    {
      return Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_supportssetenabled);
    }
  }

  bool DspConfigItem.IsEnabled
  {
    get
    {
      return Read<bool>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_isenabled);
    }
  }

  HeadroomAdjustmentItem DspConfigItem.HeadroomAdjustment
  {
    get
    {
      // Returns null if no update has supplied this item, or if the last non-initial update left
      // it out.
      return Read<HeadroomAdjustmentItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_headroomadjustment);
    }
  }

  SampleRateConversionItem DspConfigItem.SampleRateConversion
  {
    get
    {
      return Read<SampleRateConversionItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_samplerateconversion);
    }
  }

  BS2BItem DspConfigItem.BS2B
  {
    get
    {
      return Read<BS2BItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_bs2b);
    }
  }

  RadianceItem DspConfigItem.Radiance
  {
    get
    {
      return Read<RadianceItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_radiance);
    }
  }

  SpeakerSetupItem DspConfigItem.SpeakerSetup
  {
    get
    {
      return Read<SpeakerSetupItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_speakersetup);
    }
  }

  ConvolutionItem DspConfigItem.Convolution
  {
    get
    {
      return Read<ConvolutionItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_convolution);
    }
  }

  PEQItem DspConfigItem.PEQ
  {
    get
    {
      return Read<PEQItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_peq);
    }
  }

  ParametricEqualizerItem DspConfigItem.ParametricEqualizer
  {
    get
    {
      return Read<ParametricEqualizerItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_parametricequalizer);
    }
  }

  AudezePresetsItem DspConfigItem.AudezePresets
  {
    get
    {
      return Read<AudezePresetsItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_audezepresets);
    }
  }

  AudezeSpatializerItem DspConfigItem.AudezeSpatializer
  {
    get
    {
      return Read<AudezeSpatializerItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_audezespatializer);
    }
  }

  SonarworksSRItem DspConfigItem.SonarworksSR
  {
    get
    {
      return Read<SonarworksSRItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_sonarworkssr);
    }
  }

  HeadphoneEqItem DspConfigItem.OpenHeadphoneDatabase
  {
    get
    {
      return Read<HeadphoneEqItem>((self) => self._backing__Eldelin_Broker_Api_DspConfigItem_openheadphonedatabase);
    }
  }

  /// <summary>
  /// Static, so one event key is shared by every instance of this proxy; AddHandler, RemoveHandler
  /// and FireEvent all pass it in.
  /// </summary>
  private static Event<Action<DspConfigItem>> Eldelin_Broker_Api_DspConfigItem_ChangedEvent = new Event<Action<DspConfigItem>>();
}
