/*
 * Keeps a local copy of a remote object's state and forwards changes to it. Populate fills the
 * private fields from a byte buffer of key/value pairs. The explicit interface getters hand those
 * copies back through the base class's Read. Every setter and RetryLoad posts a job that
 * serializes its argument and sends it with a fixed method id through the remoting context's
 * CallMethod. The setters never write local fields, so a new value shows up locally only after a
 * later non-initial Populate, which clears every field, refills the ones present in the buffer and
 * then raises Changed.
 */
using System;
using System.IO;
using System.Linq;
using Base;

/// <summary>
/// The proxy is both a shared object of its own type and a remoting proxy, so reads go through
/// Read, outgoing calls through Post, and notifications through FireEvent, AddHandler and
/// RemoveHandler, all inherited from the base.
/// </summary>
public class Eldelin_Broker_Api_SonarworksSRItem_Proxy :
   Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_SonarworksSRItem_Proxy, Zalsabex.Broker.RemotingThread>,
   Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.SonarworksSRItem
{
   /// <summary>
   /// Set once in the constructor and never replaced. Populate resolves nested objects through it,
   /// and every outgoing call goes through its CallMethod.
   /// </summary>
   private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
   /// <summary>
   /// Identifies the remote object: it is the first argument of every CallMethod here and is what
   /// the ObjectId property returns.
   /// </summary>
   private readonly long _oid;
   /// <summary>
   /// Each backing field holds the latest value that Populate decoded for one property. Before any
   /// Populate and right after Reset, bools are false, numbers are zero, and references are null.
   /// </summary>
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_isloading;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_loadingfailed;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsprofile;
   /// <summary>
   /// Both this field and the profile field below hold whatever object the context's GetObject
   /// returned, cast to the declared type, rather than a value decoded in place.
   /// </summary>
   private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SonarworksSRProfile> _backing__Eldelin_Broker_Api_SonarworksSRItem_supportedprofiles;
   private Zalsabex.Broker.Api.SonarworksSRProfile _backing__Eldelin_Broker_Api_SonarworksSRItem_profile;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenablepersonalizedcorrection;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_enablepersonalizedcorrection;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_supportspersonalizedcorrectionamount;
   /// <summary>
   /// Min, max and default values arrive from the remote side like any other property. Nothing in
   /// this class compares an outgoing value against them.
   /// </summary>
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_minpersonalizedcorrectionamount;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_maxpersonalizedcorrectionamount;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_defaultpersonalizedcorrectionamount;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_personalizedcorrectionamount;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsage;
   private int _backing__Eldelin_Broker_Api_SonarworksSRItem_minage;
   private int _backing__Eldelin_Broker_Api_SonarworksSRItem_maxage;
   private int _backing__Eldelin_Broker_Api_SonarworksSRItem_age;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsgender;
   private string _backing__Eldelin_Broker_Api_SonarworksSRItem_gender;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenablebassboost;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_enablebassboost;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsbassboost;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_minbassboost;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_maxbassboost;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_defaultbassboost;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_bassboost;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenabletilt;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_enabletilt;
   private bool _backing__Eldelin_Broker_Api_SonarworksSRItem_supportstilt;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_mintilt;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_maxtilt;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_defaulttilt;
   private double _backing__Eldelin_Broker_Api_SonarworksSRItem_tilt;
   /// <summary>
   /// Every curve field is a float list obtained through GetObject. Each one stays null until a
   /// buffer carries its key, and becomes null again on the next non-initial Populate that omits
   /// it.
   /// </summary>
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_leftresponsecurve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_rightresponsecurve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_lefttargetcurve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_righttargetcurve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_bassboostcurve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_tiltcurve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder30curve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder40curve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder50curve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_maleover50curve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder30curve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder40curve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder50curve;
   private Zalsabex.Broker.Api.DataList<float> _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleover50curve;
   /// <summary>
   /// Only stores the context and object id; every property keeps its default until Populate is
   /// first called.
   /// </summary>
   internal Eldelin_Broker_Api_SonarworksSRItem_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
   {
      _cx = cx;
      _oid = oid;
   }
   /// <summary>
   /// Returns a shallow copy through MemberwiseClone. The clone shares the context, the object id
   /// and every list and profile reference with the original, so mutating a shared list object is
   /// visible through both.
   /// </summary>
   protected override Eldelin_Broker_Api_SonarworksSRItem_Proxy Copy()
   {
      var result = (Eldelin_Broker_Api_SonarworksSRItem_Proxy)MemberwiseClone();
      return result;
   }
   /// <summary>
   /// Explicit implementations expose the context and id to remoting code without adding public
   /// members to the proxy.
   /// </summary>
   Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
   long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
   /// <summary>
   /// Puts every mirrored field back to its default value, matching a freshly constructed proxy.
   /// Populate calls it before a non-initial update, so properties missing from that update read as
   /// false, zero or null afterwards instead of keeping stale values.
   /// </summary>
   internal void Reset()
   {
      _backing__Eldelin_Broker_Api_SonarworksSRItem_isloading = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_loadingfailed = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsprofile = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportedprofiles = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_profile = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenablepersonalizedcorrection = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_enablepersonalizedcorrection = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportspersonalizedcorrectionamount = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_minpersonalizedcorrectionamount = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_maxpersonalizedcorrectionamount = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_defaultpersonalizedcorrectionamount = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_personalizedcorrectionamount = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsage = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_minage = 0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_maxage = 0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_age = 0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsgender = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_gender = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenablebassboost = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_enablebassboost = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsbassboost = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_minbassboost = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_maxbassboost = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_defaultbassboost = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_bassboost = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenabletilt = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_enabletilt = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_supportstilt = false;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_mintilt = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_maxtilt = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_defaulttilt = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_tilt = 0.0;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_leftresponsecurve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_rightresponsecurve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_lefttargetcurve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_righttargetcurve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_bassboostcurve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_tiltcurve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder30curve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder40curve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder50curve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_maleover50curve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder30curve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder40curve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder50curve = null;
      _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleover50curve = null;
   }
   /// <summary>
   /// Decodes property updates from r starting at pos and leaves pos just after the terminating
   /// zero key. Each loop pass reads a key, looks up its mapping in props, and lets the mapping's
   /// LocalId pick the field and the reader. The initial flag separates first fill, which neither
   /// clears nor notifies, from later refreshes, which clear everything first and raise Changed at
   /// the end.
   /// </summary>
   internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
   {
      // On the first fill the fields are already at their defaults, so the barrier, the reset and
      // the event are skipped.
      if(!initial)
      {
         // WriteBarrier(false) runs before Reset clears anything, so whatever the base does at
         // this point happens while the old values are still in place.
         WriteBarrier(false);
         // Clearing first means a refresh replaces the whole state. For example, if the old state
         // had age 30 and the buffer carries only the tilt key, age reads 0 afterwards.
         Reset();
      }
      // k holds the wire key, which indexes props; it is not the LocalId used by the switch.
      int k;
      // A zero key ends the list. Each other key is followed by exactly one value, whose reader
      // advances pos. An empty update is therefore a single zero key, which leaves every field
      // cleared, or untouched when initial is true.
      while((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
         // The key is used directly as an array index, so a key at or beyond props.Length throws
         // IndexOutOfRangeException. Any field already decoded keeps its new value, and Changed is
         // not raised.
         Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
         // Example: if k is 5 and props[5].LocalId is 16, the next value is read as an integer
         // into the age field. The same key with LocalId 18 would read a string into the gender
         // field.
         switch(p.LocalId)
         {
            case 1: _backing__Eldelin_Broker_Api_SonarworksSRItem_isloading = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 2: _backing__Eldelin_Broker_Api_SonarworksSRItem_loadingfailed = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 3: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsprofile = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            // The cast runs on whatever GetObject returns. A null result stores null, while an
            // object of another type throws InvalidCastException and aborts the rest of the loop.
            case 4: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportedprofiles = ((Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SonarworksSRProfile>)_cx.GetObject(r, ref pos)); break;
            case 5: _backing__Eldelin_Broker_Api_SonarworksSRItem_profile = ((Zalsabex.Broker.Api.SonarworksSRProfile)_cx.GetObject(r, ref pos)); break;
            case 6: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenablepersonalizedcorrection = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 7: _backing__Eldelin_Broker_Api_SonarworksSRItem_enablepersonalizedcorrection = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 8: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportspersonalizedcorrectionamount = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 9: _backing__Eldelin_Broker_Api_SonarworksSRItem_minpersonalizedcorrectionamount = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 10: _backing__Eldelin_Broker_Api_SonarworksSRItem_maxpersonalizedcorrectionamount = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 11: _backing__Eldelin_Broker_Api_SonarworksSRItem_defaultpersonalizedcorrectionamount = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 12: _backing__Eldelin_Broker_Api_SonarworksSRItem_personalizedcorrectionamount = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 13: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsage = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 14: _backing__Eldelin_Broker_Api_SonarworksSRItem_minage = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
            case 15: _backing__Eldelin_Broker_Api_SonarworksSRItem_maxage = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
            case 16: _backing__Eldelin_Broker_Api_SonarworksSRItem_age = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
            case 17: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsgender = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            // The gender value is taken from ReadString exactly as decoded. The proxy does not
            // check it against any list of allowed values.
            case 18: _backing__Eldelin_Broker_Api_SonarworksSRItem_gender = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
            case 19: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenablebassboost = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 20: _backing__Eldelin_Broker_Api_SonarworksSRItem_enablebassboost = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 21: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsbassboost = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 22: _backing__Eldelin_Broker_Api_SonarworksSRItem_minbassboost = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 23: _backing__Eldelin_Broker_Api_SonarworksSRItem_maxbassboost = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 24: _backing__Eldelin_Broker_Api_SonarworksSRItem_defaultbassboost = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 25: _backing__Eldelin_Broker_Api_SonarworksSRItem_bassboost = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 26: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenabletilt = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 27: _backing__Eldelin_Broker_Api_SonarworksSRItem_enabletilt = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 28: _backing__Eldelin_Broker_Api_SonarworksSRItem_supportstilt = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
            case 29: _backing__Eldelin_Broker_Api_SonarworksSRItem_mintilt = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 30: _backing__Eldelin_Broker_Api_SonarworksSRItem_maxtilt = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 31: _backing__Eldelin_Broker_Api_SonarworksSRItem_defaulttilt = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            case 32: _backing__Eldelin_Broker_Api_SonarworksSRItem_tilt = Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(r, ref pos); break;
            // Each curve key reads its list through GetObject, like the profile fields, so the
            // field shares the list returned there.
            case 33: _backing__Eldelin_Broker_Api_SonarworksSRItem_leftresponsecurve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 34: _backing__Eldelin_Broker_Api_SonarworksSRItem_rightresponsecurve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 35: _backing__Eldelin_Broker_Api_SonarworksSRItem_lefttargetcurve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 36: _backing__Eldelin_Broker_Api_SonarworksSRItem_righttargetcurve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 37: _backing__Eldelin_Broker_Api_SonarworksSRItem_bassboostcurve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 38: _backing__Eldelin_Broker_Api_SonarworksSRItem_tiltcurve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 39: _backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder30curve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 40: _backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder40curve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 41: _backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder50curve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 42: _backing__Eldelin_Broker_Api_SonarworksSRItem_maleover50curve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 43: _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder30curve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 44: _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder40curve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 45: _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder50curve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            case 46: _backing__Eldelin_Broker_Api_SonarworksSRItem_femaleover50curve = ((Zalsabex.Broker.Api.DataList<float>)_cx.GetObject(r, ref pos)); break;
            // An unknown LocalId is not an error: the mapping skips its value so pos stays aligned
            // with the next key. Without this, the following key would be read from the middle of
            // a value.
            default: p.Skip(r, ref pos); break;
         }
      }
      // The event is raised only after the loop finishes, so handlers see every field of this
      // update rather than a half-filled state.
      if(!initial)
      {
         // Each registered handler is called with this proxy as its argument. Handlers then read
         // the new values through the interface getters.
         FireEvent<Action<Zalsabex.Broker.Api.SonarworksSRItem>>(Eldelin_Broker_Api_SonarworksSRItem_ChangedEvent, h => h(this));
      }
   }
   /// <summary>
   /// No event ids are mapped for this type, so every incoming notification ends in the default
   /// case.
   /// </summary>
   void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
   {
      switch(eid)
      {
         // Any id throws. For example, eid 7 raises a MissingEventException with the message
         // "unknown event id: 7", and pos is left unchanged.
         default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
      }
   }
   /// <summary>
   /// Subscribing and unsubscribing pass the handler to the base together with the static event
   /// key, so this type keeps no handler list of its own.
   /// </summary>
   event Action<Zalsabex.Broker.Api.SonarworksSRItem> Zalsabex.Broker.Api.SonarworksSRItem.Changed
   {
      add { AddHandler<Action<Zalsabex.Broker.Api.SonarworksSRItem>>(Eldelin_Broker_Api_SonarworksSRItem_ChangedEvent, value); }
      remove { RemoveHandler<Action<Zalsabex.Broker.Api.SonarworksSRItem>>(Eldelin_Broker_Api_SonarworksSRItem_ChangedEvent, value); }
   }
   /// <summary>
   /// Sends method id 422 with a zero-length payload, because nothing is written to the stream
   /// before ToArray. No result callback is given, so the caller cannot observe success or failure
   /// from here.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.RetryLoad()
   {
      // The call is built and sent inside the posted delegate, not at the moment RetryLoad is
      // invoked.
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            // The constant's name is used as it stands; the value sent is 422.
            const int _mid_2 = 422;
            // ToArray copies the stream's bytes into a new array, so disposing the stream when the
            // using block ends does not affect the payload handed to CallMethod.
            _cx.CallMethod(_oid, _mid_2, w.ToArray());
         }
      });
   }
   /// <summary>
   /// The profile object is serialized through the context's PutObject rather than a primitive
   /// writer, then sent as method 423. The local profile field is not changed here.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.SetProfile(Zalsabex.Broker.Api.SonarworksSRProfile value, Base.ResultCallback cb_result)
   {
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            // Runs when the posted delegate runs, so the captured value is serialized then, not
            // when SetProfile is called.
            _cx.PutObject(value, w, false);
            const int _mid_423 = 423;
            // The raw byte result from the call is wrapped into a Result without a payload, so a
            // caller learns only success or failure, not any returned data.
            _cx.CallMethod(_oid, _mid_423, w.ToArray(), delegate(Base.Result<byte[]> result)
            {
               // The callback is posted to the client context captured by Post rather than invoked
               // in place. A null callback simply drops the result.
               if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
            });
         }
      });
   }
   /// <summary>
   /// Writes one boolean and sends method 424. Like every setter below, the local field changes
   /// only when a later update from the remote side arrives through Populate.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.SetEnablePersonalizedCorrection(bool value, Base.ResultCallback cb_result)
   {
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(value, w);
            const int _mid_424 = 424;
            _cx.CallMethod(_oid, _mid_424, w.ToArray(), delegate(Base.Result<byte[]> result)
            {
               if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
            });
         }
      });
   }
   /// <summary>
   /// Writes the double as given and sends method 425. For example, a value above the max field is
   /// still sent, since no range check happens here.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.SetPersonalizedCorrectionAmount(double value, Base.ResultCallback cb_result)
   {
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(value, w);
            const int _mid_425 = 425;
            _cx.CallMethod(_oid, _mid_425, w.ToArray(), delegate(Base.Result<byte[]> result)
            {
               if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
            });
         }
      });
   }
   /// <summary>
   /// Writes the integer with WriteInteger and sends method 426. MinAge and MaxAge are not
   /// consulted before sending.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.SetAge(int value, Base.ResultCallback cb_result)
   {
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(value, w);
            const int _mid_426 = 426;
            _cx.CallMethod(_oid, _mid_426, w.ToArray(), delegate(Base.Result<byte[]> result)
            {
               if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
            });
         }
      });
   }
   /// <summary>
   /// Writes the string with WriteString and sends method 427. How a null string is encoded depends
   /// entirely on WriteString.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.SetGender(string value, Base.ResultCallback cb_result)
   {
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(value, w);
            const int _mid_427 = 427;
            _cx.CallMethod(_oid, _mid_427, w.ToArray(), delegate(Base.Result<byte[]> result)
            {
               if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
            });
         }
      });
   }
   /// <summary>
   /// Same pattern as the other boolean setters, but with method id 428.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.SetEnableBassBoost(bool value, Base.ResultCallback cb_result)
   {
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(value, w);
            const int _mid_428 = 428;
            _cx.CallMethod(_oid, _mid_428, w.ToArray(), delegate(Base.Result<byte[]> result)
            {
               if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
            });
         }
      });
   }
   /// <summary>
   /// Writes a double and sends method 429, with no check against MinBassBoost or MaxBassBoost.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.SetBassBoost(double value, Base.ResultCallback cb_result)
   {
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(value, w);
            const int _mid_429 = 429;
            _cx.CallMethod(_oid, _mid_429, w.ToArray(), delegate(Base.Result<byte[]> result)
            {
               if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
            });
         }
      });
   }
   /// <summary>
   /// Writes a boolean and sends method 430.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.SetEnableTilt(bool value, Base.ResultCallback cb_result)
   {
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(value, w);
            const int _mid_430 = 430;
            _cx.CallMethod(_oid, _mid_430, w.ToArray(), delegate(Base.Result<byte[]> result)
            {
               if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
            });
         }
      });
   }
   /// <summary>
   /// Writes a double and sends method 431, the last of the consecutive ids 423 to 431 used by the
   /// setters.
   /// </summary>
   void Zalsabex.Broker.Api.SonarworksSRItem.SetTilt(double value, Base.ResultCallback cb_result)
   {
      Post(delegate(Eldelin.Concurrency.ClientContext clientcx)
      {
         using(var w = new MemoryStream())
         {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(value, w);
            const int _mid_431 = 431;
            _cx.CallMethod(_oid, _mid_431, w.ToArray(), delegate(Base.Result<byte[]> result)
            {
               if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
            });
         }
      });
   }
   /// <summary>
   /// Every getter passes a lambda to the base class's Read instead of reading its field directly.
   /// Each returns the value from the most recent Populate, or the default before the first one and
   /// after a failed refresh's Reset.
   /// </summary>
   bool Zalsabex.Broker.Api.SonarworksSRItem.IsLoading { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_isloading); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.LoadingFailed { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_loadingfailed); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.SupportsProfile { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportsprofile); } }
   /// <summary>
   /// The list getters return the stored reference itself rather than a copy, so callers receive
   /// the same object that Populate stored, and null when the key has not been received.
   /// </summary>
   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SonarworksSRProfile> Zalsabex.Broker.Api.SonarworksSRItem.SupportedProfiles { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportedprofiles); } }
   Zalsabex.Broker.Api.SonarworksSRProfile Zalsabex.Broker.Api.SonarworksSRItem.Profile { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_profile); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.SupportsEnablePersonalizedCorrection { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenablepersonalizedcorrection); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.EnablePersonalizedCorrection { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_enablepersonalizedcorrection); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.SupportsPersonalizedCorrectionAmount { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportspersonalizedcorrectionamount); } }
   /// <summary>
   /// Min, max and default are separate fields, each filled only when its own key appears in an
   /// update. A refresh that carries only some of them leaves the others at zero.
   /// </summary>
   double Zalsabex.Broker.Api.SonarworksSRItem.MinPersonalizedCorrectionAmount { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_minpersonalizedcorrectionamount); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.MaxPersonalizedCorrectionAmount { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_maxpersonalizedcorrectionamount); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.DefaultPersonalizedCorrectionAmount { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_defaultpersonalizedcorrectionamount); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.PersonalizedCorrectionAmount { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_personalizedcorrectionamount); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.SupportsAge { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportsage); } }
   int Zalsabex.Broker.Api.SonarworksSRItem.MinAge { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_minage); } }
   int Zalsabex.Broker.Api.SonarworksSRItem.MaxAge { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_maxage); } }
   int Zalsabex.Broker.Api.SonarworksSRItem.Age { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_age); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.SupportsGender { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportsgender); } }
   /// <summary>
   /// Returns the string stored by the last update, or null when no update carried the gender key.
   /// </summary>
   string Zalsabex.Broker.Api.SonarworksSRItem.Gender { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_gender); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.SupportsEnableBassBoost { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenablebassboost); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.EnableBassBoost { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_enablebassboost); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.SupportsBassBoost { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportsbassboost); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.MinBassBoost { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_minbassboost); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.MaxBassBoost { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_maxbassboost); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.DefaultBassBoost { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_defaultbassboost); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.BassBoost { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_bassboost); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.SupportsEnableTilt { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportsenabletilt); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.EnableTilt { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_enabletilt); } }
   bool Zalsabex.Broker.Api.SonarworksSRItem.SupportsTilt { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_supportstilt); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.MinTilt { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_mintilt); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.MaxTilt { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_maxtilt); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.DefaultTilt { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_defaulttilt); } }
   double Zalsabex.Broker.Api.SonarworksSRItem.Tilt { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_tilt); } }
   /// <summary>
   /// The left/right curves and the age-group curves are independent fields. An update may carry
   /// any subset of them, and omitted ones read as null after a refresh.
   /// </summary>
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.LeftResponseCurve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_leftresponsecurve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.RightResponseCurve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_rightresponsecurve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.LeftTargetCurve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_lefttargetcurve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.RightTargetCurve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_righttargetcurve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.BassBoostCurve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_bassboostcurve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.TiltCurve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_tiltcurve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.MaleUnder30Curve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder30curve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.MaleUnder40Curve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder40curve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.MaleUnder50Curve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_maleunder50curve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.MaleOver50Curve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_maleover50curve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.FemaleUnder30Curve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder30curve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.FemaleUnder40Curve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder40curve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.FemaleUnder50Curve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_femaleunder50curve); } }
   Zalsabex.Broker.Api.DataList<float> Zalsabex.Broker.Api.SonarworksSRItem.FemaleOver50Curve { get { return Read(h => h._backing__Eldelin_Broker_Api_SonarworksSRItem_femaleover50curve); } }
   /// <summary>
   /// A single static key shared by every proxy of this class. Both the event accessors and
   /// Populate's FireEvent use it, so all three must keep referring to this same instance.
   /// </summary>
   private static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.SonarworksSRItem>> Eldelin_Broker_Api_SonarworksSRItem_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.SonarworksSRItem>>();
}
