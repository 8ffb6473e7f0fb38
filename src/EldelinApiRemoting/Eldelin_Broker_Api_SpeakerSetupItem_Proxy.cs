/*
 * Client-side proxy for a remote speaker setup object. Its state consists of a speaker rule list,
 * a phase inversion flag and a flag saying whether inversion is supported. `Populate` decodes
 * updates into backing fields: the first call only fills them, and later calls reset them and
 * raise `Changed`. `SetInvertPhase` serializes one boolean and sends it as method 371, then posts
 * the outcome to the caller's context. The getters read the backing fields through `Read`.
 */
using System;
using System.IO;

using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

using Base;

public class Eldelin_Broker_Api_SpeakerSetupItem_Proxy : SharedObject<Eldelin_Broker_Api_SpeakerSetupItem_Proxy, RemotingThread>, IReferenceTypeProxy, SpeakerSetupItem
{
   private readonly IRemotingContext _cx;
   private readonly long _oid;

   internal Eldelin_Broker_Api_SpeakerSetupItem_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

   override protected Eldelin_Broker_Api_SpeakerSetupItem_Proxy Copy()
   {
      // The copy is shallow, so it shares the context, object id and the same speaker list
      // instance.
      var nro = (Eldelin_Broker_Api_SpeakerSetupItem_Proxy)MemberwiseClone();
      return nro;
   }

   IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
   long IReferenceTypeProxy.ObjectId { get { return _oid; } }

   #region Readonly Properties
   private DataList<SpeakerSetupRule> _backing__Eldelin_Broker_Api_SpeakerSetupItem_speakers = null;
   private bool _backing__Eldelin_Broker_Api_SpeakerSetupItem_supportsinvertphase = false;
   private bool _backing__Eldelin_Broker_Api_SpeakerSetupItem_invertphase = false;
   #endregion

   /// <summary>
   /// A field absent from an update falls back to these values: a null list and false flags.
   /// </summary>
   internal void Reset()
   {
      _backing__Eldelin_Broker_Api_SpeakerSetupItem_speakers = null;
      _backing__Eldelin_Broker_Api_SpeakerSetupItem_supportsinvertphase = false;
      _backing__Eldelin_Broker_Api_SpeakerSetupItem_invertphase = false;
   }

   /// <summary>
   /// Decodes (field id, value) pairs until a zero id, using `props` to turn wire ids into local
   /// slots. Any slot this proxy does not know is skipped.
   /// </summary>
   internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
   {
      if (!initial)
      {
         // For updates after the first, fields are cleared before decoding, so only values in this
         // update remain.
         WriteBarrier();
         Reset();
      }

      int fid;
      while ((fid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
         var pmap = props[fid];
         switch(pmap.LocalId)
         {
            // The list is decoded by the context as a general object and then cast, unlike the
            // flags, which are read directly.
            case 1: _backing__Eldelin_Broker_Api_SpeakerSetupItem_speakers = (DataList<SpeakerSetupRule>)_cx.GetObject(r, ref pos); break;
            case 2: _backing__Eldelin_Broker_Api_SpeakerSetupItem_supportsinvertphase = RemotingUtils.ReadBoolean(r, ref pos); break;
            case 3: _backing__Eldelin_Broker_Api_SpeakerSetupItem_invertphase = RemotingUtils.ReadBoolean(r, ref pos); break;
            default: pmap.Skip(r, ref pos); break;
         }
      }

      if (!initial)
      {
         // Fires after every non-initial update, even if no value differs.
         FireEvent(Eldelin_Broker_Api_SpeakerSetupItem_ChangedEvent, h => h(this));
      }
   }

   void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
   {
      switch (eid)
      {
         // This type declares no events, so any notified id is an error.
         default: throw new MissingEventException("unknown event id: " + eid);
      }
   }

   #region Event Declarations
   private static Event<Action<SpeakerSetupItem>> Eldelin_Broker_Api_SpeakerSetupItem_ChangedEvent = new Event<Action<SpeakerSetupItem>>();
   event Action<SpeakerSetupItem> SpeakerSetupItem.Changed
   {
      add { AddHandler(Eldelin_Broker_Api_SpeakerSetupItem_ChangedEvent, value); }
      remove { RemoveHandler(Eldelin_Broker_Api_SpeakerSetupItem_ChangedEvent, value); }
   }
   #endregion

   void SpeakerSetupItem.SetInvertPhase(bool enable, ResultCallback cb_result)
   {
      Post(clientcx =>
      {
         using (var w = new MemoryStream())
         {
            RemotingUtils.WriteBoolean(enable, w);

            // The reply is not decoded. With a null callback, the result is dropped.
            _cx.CallMethod(_oid, 371, w.ToArray(), result =>
            {
               if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
            });
         }
      });
   }

   DataList<SpeakerSetupRule> SpeakerSetupItem.Speakers { get { return Read(self => self._backing__Eldelin_Broker_Api_SpeakerSetupItem_speakers); } }
   bool SpeakerSetupItem.SupportsInvertPhase { get { return Read(self => self._backing__Eldelin_Broker_Api_SpeakerSetupItem_supportsinvertphase); } }
   bool SpeakerSetupItem.InvertPhase { get { return Read(self => self._backing__Eldelin_Broker_Api_SpeakerSetupItem_invertphase); } }
}
