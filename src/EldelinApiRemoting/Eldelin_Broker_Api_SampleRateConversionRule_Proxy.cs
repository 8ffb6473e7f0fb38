/*
 * Client-side proxy for a remote sample-rate conversion rule, identified by an object id within a
 * remoting context. Populate decodes property values from a byte buffer into backing fields, and
 * the interface getters return them through Read. Every update after the initial fill raises
 * Changed. SetOutputSampleRate does not change local state; it sends a remote call, and the result
 * reaches the caller only through the callback.
 */
using System;
using System.IO;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Base;

using SS=Eldelin;

public class Eldelin_Broker_Api_SampleRateConversionRule_Proxy : SharedObject<Eldelin_Broker_Api_SampleRateConversionRule_Proxy, RemotingThread>,
  IReferenceTypeProxy, SampleRateConversionRule
{
  readonly IRemotingContext _cx;
  readonly long _oid;

  internal Eldelin_Broker_Api_SampleRateConversionRule_Proxy (IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_SampleRateConversionRule_Proxy Copy ()
  {
    // MemberwiseClone is shallow, so the clone shares the context, the object id and the same
    // DataList instance.
    var clone = (Eldelin_Broker_Api_SampleRateConversionRule_Proxy) MemberwiseClone ();
    return clone;
  }

  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  int _backing__Eldelin_Broker_Api_SampleRateConversionRule_inputsamplerate;
  // DataList
  Zalsabex.Broker.Api.DataList<int> _backing__Eldelin_Broker_Api_SampleRateConversionRule_supportedoutputsamplerates;
  int? _backing__Eldelin_Broker_Api_SampleRateConversionRule_outputsamplerate;

  /// <summary>
  /// These are the values a later update leaves in place for any property it omits: 0 for the input
  /// rate, and null for the list and the output rate.
  /// </summary>
  internal void Reset ()
  {
    _backing__Eldelin_Broker_Api_SampleRateConversionRule_inputsamplerate = 0;
    _backing__Eldelin_Broker_Api_SampleRateConversionRule_supportedoutputsamplerates = null;
    _backing__Eldelin_Broker_Api_SampleRateConversionRule_outputsamplerate = null;
  }

  internal void Populate (PropertyMapping [] props, bool initial,
    byte [] r, ref int pos)
  {
    // For an update, WriteBarrier runs before Reset, so the fields are cleared only after that
    // call.
    if (!initial) {
      WriteBarrier ();
      Reset ();
    }

    int sid;
    // Reads slot ids until a 0 terminator, and each id indexes props to find the local property.
    // For example, the ids 3, value, 0 set only the output rate and then stop.
    while ((sid = r.ReadFlexInt (ref pos)) != 0) {
      var pm = props [sid];
      switch (pm.LocalId) {
      case 1:
        _backing__Eldelin_Broker_Api_SampleRateConversionRule_inputsamplerate = r.ReadInteger (ref pos);
        break;
      case 2:
        _backing__Eldelin_Broker_Api_SampleRateConversionRule_supportedoutputsamplerates = (Zalsabex.Broker.Api.DataList<int>) _cx.GetObject (r, ref pos);
        break;
      case 3:
        _backing__Eldelin_Broker_Api_SampleRateConversionRule_outputsamplerate = r.ReadOptionalInteger (ref pos);
        break;
      default:
        // Unknown properties are skipped through their mapping, so pos stays aligned for the next
        // id.
        pm.Skip (r, ref pos);
        break;
      }
    }

    // Changed is raised only after all fields are read, so handlers see the complete update.
    if (!initial) {
      FireEvent<Action<SampleRateConversionRule>> (
        Eldelin_Broker_Api_SampleRateConversionRule_ChangedEvent,
        h => h ((SampleRateConversionRule) this));
    }
  }

  void IReferenceTypeProxy.NotifyEvent (int eid, byte [] r, ref int pos)
  {
    switch (eid) {
    default:
      // No events are defined here, so every id throws.
      throw new MissingEventException ("unknown event id: " + eid);
    }
  }

  static Event<Action<SampleRateConversionRule>> Eldelin_Broker_Api_SampleRateConversionRule_ChangedEvent =
    new Event<Action<SampleRateConversionRule>> ();
  event Action<SampleRateConversionRule> SampleRateConversionRule.Changed {
    add {
      AddHandler (Eldelin_Broker_Api_SampleRateConversionRule_ChangedEvent, value);
    }
    remove {
      RemoveHandler (Eldelin_Broker_Api_SampleRateConversionRule_ChangedEvent, value);
    }
  }

  void SampleRateConversionRule.SetOutputSampleRate (int? rate, ResultCallback cb_result)
  {
    // The argument is serialized and sent inside Post. The result callback is posted back to
    // clientcx, and a null cb_result drops the result.
    Post (clientcx =>
    {
      using (var mem = new MemoryStream ()) {
        rate.WriteOptionalInteger (mem);
        _cx.CallMethod (_oid, 370, mem.ToArray (), (Result<byte []> result) =>
        {
          if (cb_result != null) {
            clientcx.Post (() => cb_result (new Base.Result (result)));
          }
        });
      }
    });
  }

  int SampleRateConversionRule.InputSampleRate {
    get { return Read (self => self._backing__Eldelin_Broker_Api_SampleRateConversionRule_inputsamplerate); }
  }

  // DataList
  Zalsabex.Broker.Api.DataList<int> SampleRateConversionRule.SupportedOutputSampleRates {
    get { return Read (self => self._backing__Eldelin_Broker_Api_SampleRateConversionRule_supportedoutputsamplerates); }
  }

  int? SampleRateConversionRule.OutputSampleRate {
    get { return Read (self => self._backing__Eldelin_Broker_Api_SampleRateConversionRule_outputsamplerate); }
  }
}
