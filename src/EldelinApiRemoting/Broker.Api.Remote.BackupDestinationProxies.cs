using System;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System.Linq;

/// <summary>
/// Proxy for a destination whose only property is Status; it handles no remote events.
/// </summary>
public class Eldelin_Broker_Api_BackupDestination_Proxy : SharedObject< Eldelin_Broker_Api_BackupDestination_Proxy  , Zalsabex.Broker.RemotingThread >, IReferenceTypeProxy, Zalsabex.Broker.Api.BackupDestination
  {
    /// <summary>
    /// Context and object id together name the remote object; Copy shares them with the clone.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_BackupDestination_Proxy(IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone refers to the same context, status and
    /// location objects as the original.
    /// </summary>
    protected override Eldelin_Broker_Api_BackupDestination_Proxy Copy()
    {
      var h = (Eldelin_Broker_Api_BackupDestination_Proxy)MemberwiseClone();
      return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Clears every backing field so that properties missing from a later update read as null
    /// instead of keeping stale values.
    /// </summary>
    internal void Reset()
    {
      _backing__Eldelin_Broker_Api_BackupDestination_status = null;
    }


    /// <summary>
    /// Reads pairs from r starting at pos and leaves pos just past the terminating zero id.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
      // On a non-initial update, WriteBarrier(false) is called before Reset, so any field the
      // update does not send ends up cleared. On the first fill, fields keep their defaults.
      if (!initial) { base.WriteBarrier(false); Reset(); }
      int pid;
      // Property ids come as flex-encoded integers, and an id of 0 ends the list. Each nonzero id
      // must be a valid index into props.
      while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
        // The wire id is translated to this proxy's own numbering through LocalId. The same wire
        // id can therefore map to different fields in different proxy classes.
        var p = props[pid];
        switch (p.LocalId)
        {
          case 1:
            _backing__Eldelin_Broker_Api_BackupDestination_status = (Zalsabex.Broker.Api.BackupStatus)_cx.GetObject(r, ref pos);
            break;
            
          // An unrecognised property is passed to Skip so that pos moves past its value and the
          // next id is read from the right place.
          default:
            p.Skip(r, ref pos);
            break;
        }
      }
      // The event fires only after all fields are refilled, so handlers see the complete new
      // state. The first fill raises no event.
      if (!initial)
      {
        FireEvent(Eldelin_Broker_Api_BackupDestination_ChangedEvent, h => { h(this); });
      }
    }

    /// <summary>
    /// No event ids are defined here, so every call throws MissingEventException naming the id.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      switch (eid)
      {
        default:
          throw new MissingEventException("unknown event id: " + (eid));
      }
    }

    /// <summary>
    /// Handlers are registered under the class-wide static event key through AddHandler and
    /// RemoveHandler.
    /// </summary>
    event Action<Zalsabex.Broker.Api.BackupDestination> Zalsabex.Broker.Api.BackupDestination.Changed
    {
      add { AddHandler(Eldelin_Broker_Api_BackupDestination_ChangedEvent, value); }
      remove { RemoveHandler(Eldelin_Broker_Api_BackupDestination_ChangedEvent, value); }
    }


    /// <summary>
    /// Returns the cached value through Read and does not contact the remote side.
    /// </summary>
    Zalsabex.Broker.Api.BackupStatus Zalsabex.Broker.Api.BackupDestination.Status { get { return Read(self => self._backing__Eldelin_Broker_Api_BackupDestination_status); } }
    

    /// <summary>
    /// A single static instance is shared by every object of this class. It serves as the key
    /// passed to AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    private static Event< Action<Zalsabex.Broker.Api.BackupDestination> > Eldelin_Broker_Api_BackupDestination_ChangedEvent = new Event< Action<Zalsabex.Broker.Api.BackupDestination> >();

    private Zalsabex.Broker.Api.BackupStatus _backing__Eldelin_Broker_Api_BackupDestination_status;
  }
/// <summary>
/// Immediate destination: adds Location to Status and also exposes the BackupDestination interface,
/// including its Changed event.
/// </summary>
public class Eldelin_Broker_Api_ImmediateBackupDestination_Proxy : SharedObject< Eldelin_Broker_Api_ImmediateBackupDestination_Proxy  , Zalsabex.Broker.RemotingThread >, IReferenceTypeProxy, Zalsabex.Broker.Api.ImmediateBackupDestination, Zalsabex.Broker.Api.BackupDestination
  {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_ImmediateBackupDestination_Proxy(IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }

    protected override Eldelin_Broker_Api_ImmediateBackupDestination_Proxy Copy()
    {
      var h = (Eldelin_Broker_Api_ImmediateBackupDestination_Proxy)MemberwiseClone();
      return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Both fields are cleared. For example, an update carrying only LocalId 2 leaves Location null
    /// and sets Status.
    /// </summary>
    internal void Reset()
    {
      _backing__Eldelin_Broker_Api_ImmediateBackupDestination_location = null;
      _backing__Eldelin_Broker_Api_BackupDestination_status = null;
    }


    /// <summary>
    /// Same read loop as the base proxy. Here LocalId 1 is the location and LocalId 2 is the
    /// status, each decoded as an object by the context.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
      if (!initial) { base.WriteBarrier(false); Reset(); }
      int pid;
      while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
        var p = props[pid];
        switch (p.LocalId)
        {
          case 1:
            // The cast throws if the context returns an object that is not a FileSystemEntry.
            _backing__Eldelin_Broker_Api_ImmediateBackupDestination_location = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject(r, ref pos);
            break;
            
          case 2:
            _backing__Eldelin_Broker_Api_BackupDestination_status = (Zalsabex.Broker.Api.BackupStatus)_cx.GetObject(r, ref pos);
            break;
            
          default:
            p.Skip(r, ref pos);
            break;
        }
      }
      if (!initial)
      {
        // The event is raised under the BackupDestination Changed key, so subscribers through that
        // interface are notified.
        FireEvent(Eldelin_Broker_Api_BackupDestination_ChangedEvent, h => { h(this); });
      }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      switch (eid)
      {
        default:
          throw new MissingEventException("unknown event id: " + (eid));
      }
    }

    event Action<Zalsabex.Broker.Api.BackupDestination> Zalsabex.Broker.Api.BackupDestination.Changed
    {
      add { AddHandler(Eldelin_Broker_Api_BackupDestination_ChangedEvent, value); }
      remove { RemoveHandler(Eldelin_Broker_Api_BackupDestination_ChangedEvent, value); }
    }


    /// <summary>
    /// Location is served from the cached field and is null until an update has set it.
    /// </summary>
    Zalsabex.Broker.Api.FileSystemEntry Zalsabex.Broker.Api.ImmediateBackupDestination.Location { get { return Read(self => self._backing__Eldelin_Broker_Api_ImmediateBackupDestination_location); } }
    
    Zalsabex.Broker.Api.BackupStatus Zalsabex.Broker.Api.BackupDestination.Status { get { return Read(self => self._backing__Eldelin_Broker_Api_BackupDestination_status); } }
    

    private static Event< Action<Zalsabex.Broker.Api.BackupDestination> > Eldelin_Broker_Api_BackupDestination_ChangedEvent = new Event< Action<Zalsabex.Broker.Api.BackupDestination> >();

    private Zalsabex.Broker.Api.FileSystemEntry _backing__Eldelin_Broker_Api_ImmediateBackupDestination_location;
    private Zalsabex.Broker.Api.BackupStatus _backing__Eldelin_Broker_Api_BackupDestination_status;
  }
/// <summary>
/// Automatic destination: four integer schedule and retention settings plus Location and Status. It
/// exposes the BackupDestination interface as well.
/// </summary>
public class Eldelin_Broker_Api_AutomaticBackupDestination_Proxy : SharedObject< Eldelin_Broker_Api_AutomaticBackupDestination_Proxy  , Zalsabex.Broker.RemotingThread >, IReferenceTypeProxy, Zalsabex.Broker.Api.AutomaticBackupDestination, Zalsabex.Broker.Api.BackupDestination
  {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_AutomaticBackupDestination_Proxy(IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }

    protected override Eldelin_Broker_Api_AutomaticBackupDestination_Proxy Copy()
    {
      var h = (Eldelin_Broker_Api_AutomaticBackupDestination_Proxy)MemberwiseClone();
      return h;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Integers are reset to 0, so after a partial update a property that was not sent cannot be
    /// told apart from one the remote side sent as zero.
    /// </summary>
    internal void Reset()
    {
      _backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsaftermidnightutc = 0;
      _backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsaftermidnightlocal = 0;
      _backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsbetweenbackups = 0;
      _backing__Eldelin_Broker_Api_AutomaticBackupDestination_numberofbackupskept = 0;
      _backing__Eldelin_Broker_Api_AutomaticBackupDestination_location = null;
      _backing__Eldelin_Broker_Api_BackupDestination_status = null;
    }


    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
      // Non-initial updates replace all six fields. Any of them the buffer does not mention
      // becomes 0 or null.
      if (!initial) { base.WriteBarrier(false); Reset(); }
      int pid;
      while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
        var p = props[pid];
        switch (p.LocalId)
        {
          case 1:
            // LocalIds 1 to 4 are read with ReadInteger in the order UTC time, local time,
            // interval and count. Changing the case numbers would store values in the wrong
            // fields.
            _backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsaftermidnightutc = RemotingUtils.ReadInteger(r, ref pos);
            break;
            
          case 2:
            _backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsaftermidnightlocal = RemotingUtils.ReadInteger(r, ref pos);
            break;
            
          case 3:
            _backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsbetweenbackups = RemotingUtils.ReadInteger(r, ref pos);
            break;
            
          case 4:
            _backing__Eldelin_Broker_Api_AutomaticBackupDestination_numberofbackupskept = RemotingUtils.ReadInteger(r, ref pos);
            break;
            
          case 5:
            // LocalId 5 is the location and LocalId 6 the status. Both are decoded as objects by
            // the remoting context.
            _backing__Eldelin_Broker_Api_AutomaticBackupDestination_location = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject(r, ref pos);
            break;
            
          case 6:
            _backing__Eldelin_Broker_Api_BackupDestination_status = (Zalsabex.Broker.Api.BackupStatus)_cx.GetObject(r, ref pos);
            break;
            
          default:
            p.Skip(r, ref pos);
            break;
        }
      }
      if (!initial)
      {
        // Raising the event for this proxy notifies handlers subscribed through
        // BackupDestination.Changed.
        FireEvent(Eldelin_Broker_Api_BackupDestination_ChangedEvent, h => { h(this); });
      }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      switch (eid)
      {
        default:
          throw new MissingEventException("unknown event id: " + (eid));
      }
    }

    event Action<Zalsabex.Broker.Api.BackupDestination> Zalsabex.Broker.Api.BackupDestination.Changed
    {
      add { AddHandler(Eldelin_Broker_Api_BackupDestination_ChangedEvent, value); }
      remove { RemoveHandler(Eldelin_Broker_Api_BackupDestination_ChangedEvent, value); }
    }


    /// <summary>
    /// Each getter returns the value cached by the last Populate, or 0 if the property was never
    /// sent.
    /// </summary>
    int Zalsabex.Broker.Api.AutomaticBackupDestination.SecondsAfterMidnightUtc { get { return Read(self => self._backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsaftermidnightutc); } }
    
    int Zalsabex.Broker.Api.AutomaticBackupDestination.SecondsAfterMidnightLocal { get { return Read(self => self._backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsaftermidnightlocal); } }
    
    int Zalsabex.Broker.Api.AutomaticBackupDestination.SecondsBetweenBackups { get { return Read(self => self._backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsbetweenbackups); } }
    
    int Zalsabex.Broker.Api.AutomaticBackupDestination.NumberOfBackupsKept { get { return Read(self => self._backing__Eldelin_Broker_Api_AutomaticBackupDestination_numberofbackupskept); } }
    
    /// <summary>
    /// Location is null until a Populate call supplies LocalId 5.
    /// </summary>
    Zalsabex.Broker.Api.FileSystemEntry Zalsabex.Broker.Api.AutomaticBackupDestination.Location { get { return Read(self => self._backing__Eldelin_Broker_Api_AutomaticBackupDestination_location); } }
    
    Zalsabex.Broker.Api.BackupStatus Zalsabex.Broker.Api.BackupDestination.Status { get { return Read(self => self._backing__Eldelin_Broker_Api_BackupDestination_status); } }
    

    /// <summary>
    /// Each proxy class declares its own static key. Handlers on an automatic proxy are kept apart
    /// from those on the other two proxy types.
    /// </summary>
    private static Event< Action<Zalsabex.Broker.Api.BackupDestination> > Eldelin_Broker_Api_BackupDestination_ChangedEvent = new Event< Action<Zalsabex.Broker.Api.BackupDestination> >();

    /// <summary>
    /// Integer fields are plain ints, written only by Populate and Reset and read through Read.
    /// </summary>
    private int _backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsaftermidnightutc;
    private int _backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsaftermidnightlocal;
    private int _backing__Eldelin_Broker_Api_AutomaticBackupDestination_secondsbetweenbackups;
    private int _backing__Eldelin_Broker_Api_AutomaticBackupDestination_numberofbackupskept;
    private Zalsabex.Broker.Api.FileSystemEntry _backing__Eldelin_Broker_Api_AutomaticBackupDestination_location;
    private Zalsabex.Broker.Api.BackupStatus _backing__Eldelin_Broker_Api_BackupDestination_status;
  }
