/*
 * Client-side proxies for seven kinds of remote signal-path elements. Each one pairs a remoting
 * context with a numeric object id and keeps a local cache of the element's property values.
 * Populate decodes a byte buffer as a zero-terminated run of markers. Each marker goes through the
 * supplied PropertyMapping table to a local property id, and the value is either stored in the
 * matching backing field or skipped. The interface getters return those cached fields through the
 * SharedObject base's Read. A non-initial populate first resets the fields and runs between
 * WriteBarrier(false) and WriteBarrier(true), and NotifyEvent throws for every event id.
 */
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using System.Linq;

/// <summary>
/// Proxy for a remote crossfeed element with one cached string. The other classes below follow the
/// same layout and differ only in their backing fields and the local ids they decode.
/// </summary>
public class Eldelin_Broker_Api_CrossfeedSignalPathElement_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_CrossfeedSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.CrossfeedSignalPathElement {
  /// <summary>
  /// The context and object id are set once in the constructor and are exposed only through the
  /// explicit IReferenceTypeProxy members.
  /// </summary>
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  /// <summary>
  /// Holds the last decoded description. It is null until a populate supplies local id 1, and Reset
  /// sets it back to null.
  /// </summary>
  private string _backing__Eldelin_Broker_Api_CrossfeedSignalPathElement_description;

  /// <summary>
  /// Internal constructor. The instance carries no property values until Populate runs, so
  /// Description reads as null before then.
  /// </summary>
  internal Eldelin_Broker_Api_CrossfeedSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  /// <summary>
  /// Shallow copy via MemberwiseClone. The clone shares the same context reference and object id
  /// and starts with the same cached field values.
  /// </summary>
  protected override Eldelin_Broker_Api_CrossfeedSignalPathElement_Proxy Copy() {
    Eldelin_Broker_Api_CrossfeedSignalPathElement_Proxy result =
                    (Eldelin_Broker_Api_CrossfeedSignalPathElement_Proxy)MemberwiseClone();
    return result;
  }

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;
  
  /// <summary>
  /// Returns every backing field to its default so a non-initial populate starts blank. A property
  /// that the update omits therefore reads as null afterwards instead of keeping its old value.
  /// </summary>
  internal void Reset() {
    _backing__Eldelin_Broker_Api_CrossfeedSignalPathElement_description = default(string);
  }

  /// <summary>
  /// Reads properties from r starting at pos and leaves pos just past the terminating zero marker,
  /// so the caller can keep reading the buffer from there. When initial is true there is no barrier
  /// and no reset.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    // Reset runs after WriteBarrier(false), so both the clearing and the refilling fall between
    // the two barrier calls.
    if (!initial) { 
      WriteBarrier(false);
      Reset();
    }
    int marker;
    // Each marker is a flex-encoded int. A marker of 0 ends the list, so props[0] is never used as
    // a mapping, and an empty update is just a single zero marker. A marker past the end of props
    // throws IndexOutOfRangeException at the array index.
    while ((marker = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var mapping = props[marker];
      
      // The wire marker and the local id differ: marker m selects props[m], and only that
      // mapping's LocalId decides the field. For example, marker 3 whose mapping has LocalId 1
      // sets the description, while a mapping with LocalId 4 is skipped.
      switch (mapping.LocalId) {
        case 1:
          _backing__Eldelin_Broker_Api_CrossfeedSignalPathElement_description = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        default:
          // Unrecognised properties are consumed with mapping.Skip so that pos moves past their
          // value. Without this, the next marker would be read from inside that value.
          mapping.Skip(r, ref pos);
          break;
      }
    }
    // Closes the bracket opened above, and only for non-initial populates.
    if (!initial) {
      WriteBarrier(true);
    }
  }

  /// <summary>
  /// This element defines no events, so every event id ends in MissingEventException and pos is
  /// left where it was.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    
    switch (eid) {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }

  /// <summary>
  /// Returns the cached description through the base class's Read, passing a lambda over the
  /// backing field rather than reading the field directly.
  /// </summary>
  string Zalsabex.Broker.Api.CrossfeedSignalPathElement.Description => Read(self => self._backing__Eldelin_Broker_Api_CrossfeedSignalPathElement_description);
}
/// <summary>
/// Proxy for a channel-mixing element. It has the same structure as the crossfeed proxy, with one
/// string description at local id 1.
/// </summary>
public class Eldelin_Broker_Api_ChannelMixingSignalPathElement_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ChannelMixingSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.ChannelMixingSignalPathElement {
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  private string _backing__Eldelin_Broker_Api_ChannelMixingSignalPathElement_description;

  internal Eldelin_Broker_Api_ChannelMixingSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_ChannelMixingSignalPathElement_Proxy Copy() {
    Eldelin_Broker_Api_ChannelMixingSignalPathElement_Proxy result =
                    (Eldelin_Broker_Api_ChannelMixingSignalPathElement_Proxy)MemberwiseClone();
    return result;
  }

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;
  
  internal void Reset() {
    _backing__Eldelin_Broker_Api_ChannelMixingSignalPathElement_description = default(string);
  }

  /// <summary>
  /// Only local id 1 is stored and any other id is skipped, so the order of properties in the
  /// buffer does not matter.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    if (!initial) { 
      WriteBarrier(false);
      Reset();
    }
    int marker;
    while ((marker = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var mapping = props[marker];
      
      switch (mapping.LocalId) {
        case 1:
          _backing__Eldelin_Broker_Api_ChannelMixingSignalPathElement_description = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        default:
          mapping.Skip(r, ref pos);
          break;
      }
    }
    if (!initial) {
      WriteBarrier(true);
    }
  }

  /// <summary>
  /// Every event id throws, because no case is listed before the default.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    
    switch (eid) {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }

  /// <summary>
  /// Reads null before the first populate, or after an update that lacks local id 1.
  /// </summary>
  string Zalsabex.Broker.Api.ChannelMixingSignalPathElement.Description => Read(self => self._backing__Eldelin_Broker_Api_ChannelMixingSignalPathElement_description);
}
/// <summary>
/// Proxy for a channel-mapping element, again caching a single description string at local id 1.
/// </summary>
public class Eldelin_Broker_Api_ChannelMappingSignalPathElement_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ChannelMappingSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.ChannelMappingSignalPathElement {
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  private string _backing__Eldelin_Broker_Api_ChannelMappingSignalPathElement_description;

  internal Eldelin_Broker_Api_ChannelMappingSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_ChannelMappingSignalPathElement_Proxy Copy() {
    Eldelin_Broker_Api_ChannelMappingSignalPathElement_Proxy result =
                    (Eldelin_Broker_Api_ChannelMappingSignalPathElement_Proxy)MemberwiseClone();
    return result;
  }

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;
  
  internal void Reset() {
    _backing__Eldelin_Broker_Api_ChannelMappingSignalPathElement_description = default(string);
  }

  /// <summary>
  /// Same decoding loop as above. The zero marker ends the run, and markers whose mapping is not
  /// local id 1 are skipped.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    if (!initial) { 
      WriteBarrier(false);
      Reset();
    }
    int marker;
    while ((marker = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var mapping = props[marker];
      
      switch (mapping.LocalId) {
        case 1:
          _backing__Eldelin_Broker_Api_ChannelMappingSignalPathElement_description = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        default:
          mapping.Skip(r, ref pos);
          break;
      }
    }
    if (!initial) {
      WriteBarrier(true);
    }
  }

  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    
    switch (eid) {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }

  /// <summary>
  /// The description comes from the cache filled by the last Populate, not from a call to the
  /// remote side.
  /// </summary>
  string Zalsabex.Broker.Api.ChannelMappingSignalPathElement.Description => Read(self => self._backing__Eldelin_Broker_Api_ChannelMappingSignalPathElement_description);
}
/// <summary>
/// Proxy for a speaker-setup element that caches three independent flags.
/// </summary>
public class Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.SpeakerSetupSignalPathElement {
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  /// <summary>
  /// One flag per local id, 1 to 3. Each starts false, and Reset returns all three to false.
  /// </summary>
  private bool _backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasdistanceadjustment;
  private bool _backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasgainadjustment;
  private bool _backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasphaseadjustment;

  internal Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Proxy Copy() {
    Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Proxy result =
                    (Eldelin_Broker_Api_SpeakerSetupSignalPathElement_Proxy)MemberwiseClone();
    return result;
  }

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;
  
  internal void Reset() {
    _backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasdistanceadjustment = default(bool);
    _backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasgainadjustment = default(bool);
    _backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasphaseadjustment = default(bool);
  }

  /// <summary>
  /// Each flag changes only if its local id appears in the update. For example, a later update
  /// carrying only local id 2 with true leaves distance and phase false after the reset and sets
  /// gain to true.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    if (!initial) { 
      WriteBarrier(false);
      Reset();
    }
    int marker;
    while ((marker = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var mapping = props[marker];
      
      switch (mapping.LocalId) {
        case 1:
          // ReadBoolean advances pos past the encoded flag, so the loop's next ReadFlexInt starts
          // at the following marker.
          _backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasdistanceadjustment = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 2:
          _backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasgainadjustment = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 3:
          _backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasphaseadjustment = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
          break;
        default:
          mapping.Skip(r, ref pos);
          break;
      }
    }
    if (!initial) {
      WriteBarrier(true);
    }
  }

  /// <summary>
  /// Events are not supported here either; any id throws MissingEventException.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    
    switch (eid) {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }

  /// <summary>
  /// The three getters each read their own cached flag through Read and share no other state.
  /// </summary>
  bool Zalsabex.Broker.Api.SpeakerSetupSignalPathElement.HasDistanceAdjustment => Read(self => self._backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasdistanceadjustment);

  bool Zalsabex.Broker.Api.SpeakerSetupSignalPathElement.HasGainAdjustment => Read(self => self._backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasgainadjustment);

  bool Zalsabex.Broker.Api.SpeakerSetupSignalPathElement.HasPhaseAdjustment => Read(self => self._backing__Eldelin_Broker_Api_SpeakerSetupSignalPathElement_hasphaseadjustment);
}
/// <summary>
/// Proxy for a procedural EQ element whose only cached value is an integer filter count.
/// </summary>
public class Eldelin_Broker_Api_ProceduralEQSignalPathElement_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ProceduralEQSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.ProceduralEQSignalPathElement {
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  /// <summary>
  /// Holds 0 before the first populate, and also after a reset whose update lacks local id 1.
  /// </summary>
  private int _backing__Eldelin_Broker_Api_ProceduralEQSignalPathElement_filtercount;

  internal Eldelin_Broker_Api_ProceduralEQSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_ProceduralEQSignalPathElement_Proxy Copy() {
    Eldelin_Broker_Api_ProceduralEQSignalPathElement_Proxy result =
                    (Eldelin_Broker_Api_ProceduralEQSignalPathElement_Proxy)MemberwiseClone();
    return result;
  }

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;
  
  internal void Reset() {
    _backing__Eldelin_Broker_Api_ProceduralEQSignalPathElement_filtercount = default(int);
  }

  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    if (!initial) { 
      WriteBarrier(false);
      Reset();
    }
    int marker;
    while ((marker = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var mapping = props[marker];
      
      switch (mapping.LocalId) {
        case 1:
          // ReadInteger decodes the count and moves pos past it. No range check is applied, so
          // whatever value was sent is stored.
          _backing__Eldelin_Broker_Api_ProceduralEQSignalPathElement_filtercount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
          break;
        default:
          mapping.Skip(r, ref pos);
          break;
      }
    }
    if (!initial) {
      WriteBarrier(true);
    }
  }

  /// <summary>
  /// No events are defined, so every id throws.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    
    switch (eid) {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }

  /// <summary>
  /// Returns the count cached by the last Populate, or 0 if none has supplied it.
  /// </summary>
  int Zalsabex.Broker.Api.ProceduralEQSignalPathElement.FilterCount => Read(self => self._backing__Eldelin_Broker_Api_ProceduralEQSignalPathElement_filtercount);
}
/// <summary>
/// Proxy for an upmixing element that caches one string mode.
/// </summary>
public class Eldelin_Broker_Api_UpmixingSignalPathElement_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_UpmixingSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.UpmixingSignalPathElement {
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  private string _backing__Eldelin_Broker_Api_UpmixingSignalPathElement_mode;

  internal Eldelin_Broker_Api_UpmixingSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_UpmixingSignalPathElement_Proxy Copy() {
    Eldelin_Broker_Api_UpmixingSignalPathElement_Proxy result =
                    (Eldelin_Broker_Api_UpmixingSignalPathElement_Proxy)MemberwiseClone();
    return result;
  }

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;
  
  internal void Reset() {
    _backing__Eldelin_Broker_Api_UpmixingSignalPathElement_mode = default(string);
  }

  /// <summary>
  /// The mode is the single property decoded at local id 1. On later updates it is cleared first
  /// and is refilled only if the update includes that id.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    if (!initial) { 
      WriteBarrier(false);
      Reset();
    }
    int marker;
    while ((marker = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var mapping = props[marker];
      
      switch (mapping.LocalId) {
        case 1:
          _backing__Eldelin_Broker_Api_UpmixingSignalPathElement_mode = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        default:
          mapping.Skip(r, ref pos);
          break;
      }
    }
    if (!initial) {
      WriteBarrier(true);
    }
  }

  /// <summary>
  /// Every event id throws MissingEventException.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    
    switch (eid) {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }

  /// <summary>
  /// Returns the cached mode string, which is null until local id 1 has been populated.
  /// </summary>
  string Zalsabex.Broker.Api.UpmixingSignalPathElement.Mode => Read(self => self._backing__Eldelin_Broker_Api_UpmixingSignalPathElement_mode);
}
/// <summary>
/// Proxy for a loudness element whose only cached value is a string at local id 1.
/// </summary>
public class Eldelin_Broker_Api_LoudnessSignalPathElement_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_LoudnessSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.LoudnessSignalPathElement {
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  private string _backing__Eldelin_Broker_Api_LoudnessSignalPathElement_value;

  internal Eldelin_Broker_Api_LoudnessSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_LoudnessSignalPathElement_Proxy Copy() {
    Eldelin_Broker_Api_LoudnessSignalPathElement_Proxy result =
                    (Eldelin_Broker_Api_LoudnessSignalPathElement_Proxy)MemberwiseClone();
    return result;
  }

  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context => _cx;

  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId => _oid;
  
  internal void Reset() {
    _backing__Eldelin_Broker_Api_LoudnessSignalPathElement_value = default(string);
  }

  /// <summary>
  /// Same flow as the other proxies. The barrier and reset apply only when initial is false, and
  /// unknown mappings are skipped so pos stays aligned with the buffer.
  /// </summary>
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    if (!initial) { 
      WriteBarrier(false);
      Reset();
    }
    int marker;
    while ((marker = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var mapping = props[marker];
      
      switch (mapping.LocalId) {
        case 1:
          _backing__Eldelin_Broker_Api_LoudnessSignalPathElement_value = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          break;
        default:
          mapping.Skip(r, ref pos);
          break;
      }
    }
    if (!initial) {
      WriteBarrier(true);
    }
  }

  /// <summary>
  /// No event ids are handled, so any notification throws.
  /// </summary>
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    
    switch (eid) {
      default:
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }
  }

  /// <summary>
  /// Returns the cached string through Read, which is null whenever the last populate left local id
  /// 1 out.
  /// </summary>
  string Zalsabex.Broker.Api.LoudnessSignalPathElement.Value => Read(self => self._backing__Eldelin_Broker_Api_LoudnessSignalPathElement_value);
}
