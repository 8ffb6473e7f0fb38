/*
 * Keeps two sides of a naming map: types, methods and events registered locally with names and
 * ids, and the numeric ids the remote side announces for them. RegisterType must run before the
 * matching DefineType, DefineMethod or DefineEvent, because those resolve the announced name
 * against local registrations. A name with no local match is logged as a warning and kept only for
 * diagnostic lookups. Afterwards, the lookup methods translate remote ids to local ids,
 * descriptors and property mappings. All state is in plain dictionaries with no locking.
 */
using System;
using System.Collections.Generic;

namespace Eldelin.Broker.Remoting
{
  class TypeMappingHelper
  {
    #region service methods

    public void DefineType(byte[] r)
    {
      // type registration

      int pos = 0;

      // Reads in order: remote type id, type name, property count, then a name and a type code for
      // each property.
      int typeid = RemotingUtils.ReadFlexInt(r, ref pos);
      string typename = RemotingUtils.ReadString(r, ref pos);
      int count = RemotingUtils.ReadFlexInt(r, ref pos);

      // Rejects a negative count, or one larger than the bytes left after pos, before the array
      // below is sized from it.
      if (count < 0 || count > r.Length - pos)
        throw new FormatException("invalid property count " + count.ToString() + " for type " + typename);

      // Slot 0 stays null and property i goes to slot i + 1, so a count of 2 gives an array of
      // length 3.
      PropertyMapping[] pmap = new PropertyMapping[count + 1];

      TypeDescriptor tdesc;

      // An unknown type name records the id in _unknown_typenames and returns before any
      // properties are read, so no mapping is stored for it.
      if (_registered_type_names.TryGetValue(typename, out tdesc) == true)
      {
        // A repeated definition for the same remote id replaces the earlier descriptor.
        _remote_types[typeid] = tdesc;
      }
      else
      {
        _unknown_typenames[typeid] = typename;
        Debug.WriteWarning("[remoting] missing local type {0}", typename);
        return;
      }

      for (int i = 0; i < count; i++)
      {
        string propname = RemotingUtils.ReadString(r, ref pos);
        PropertyType proptype = (PropertyType)RemotingUtils.ReadInteger(r, ref pos);

        bool propfound = false;

        // Matches by exact name, and the first local property with that name wins.
        foreach (PropertyDescriptor pdesc in tdesc.Properties)
        {
          if (propname == pdesc.Name)
          {
            pmap[i + 1] = new PropertyMapping(pdesc.Id, proptype);
            propfound = true;
            break;
          }
        }

        if (propfound == false)
        {
          Debug.WriteWarning("[remoting] missing property {0} on type {1}", propname, typename);
          // A property missing locally still takes its slot, with local id -1 and the remote type
          // code, so later properties keep their positions.
          pmap[i + 1] = new PropertyMapping(-1, proptype);
        }
      }

      // Keyed by the local descriptor Id, so a later definition of the same type replaces this
      // array.
      _property_mappings[tdesc.Id] = pmap;
    }

    public string GetRemoteMethodName(int remotemethodid)
    {
      string mname;
      // Lookups used only for naming fall back to placeholder text instead of throwing.
      if (_remote_method_names.TryGetValue(remotemethodid, out mname))
        return mname;
      return "<unknown method>";
    }

    public string GetRemoteEventName(int remoteeventid)
    {
      string ename;
      if (_remote_event_names.TryGetValue(remoteeventid, out ename))
        return ename;
      return "<unknown event>";
    }

    public string GetUnknownTypeName(int remotetypeid)
    {
      // Indexes directly, so an id never recorded by DefineType throws KeyNotFoundException.
      return _unknown_typenames[remotetypeid];
    }

    public TypeDescriptor GetTypeByRemoteTypeId(int typeid)
    {
      TypeDescriptor tdesc;
      if (_remote_types.TryGetValue(typeid, out tdesc))
        return tdesc;
      return null;
    }

    #endregion

    #region client methods

    public void DefineMethod(byte[] r)
    {
      int pos = 0;
      int methodid = RemotingUtils.ReadFlexInt(r, ref pos);
      string methodname = RemotingUtils.ReadString(r, ref pos);

      // The remote name is stored even when no local method matches, so GetRemoteMethodName can
      // still report it.
      _remote_method_names[methodid] = methodname;

      int lid;
      if (_registered_method_names.TryGetValue(methodname, out lid))
      {
        _remote_methods[methodid] = lid;
      }
      else
      {
        Debug.WriteWarning("[remoting] local method not found: '" + methodname + "'");
      }
    }

    public void DefineEvent(byte[] r)
    {
      int pos = 0;
      int eventid = RemotingUtils.ReadFlexInt(r, ref pos);
      string eventname = RemotingUtils.ReadString(r, ref pos);

      // Stored before the local lookup, so GetRemoteEventName works for unmatched events too.
      _remote_event_names[eventid] = eventname;

      int lid;
      if (_registered_event_names.TryGetValue(eventname, out lid))
      {
        _remote_events[eventid] = lid;
      }
      else
      {
        Debug.WriteWarning("[remoting] local event not found: '" + eventname + "'");
      }
    }

    public bool TryGetType(Type t, out TypeDescriptor desc)
    {
      return _registered_types.TryGetValue(t, out desc);
    }

    public int GetLocalMethodId(int remotemethodid)
    {
      try
      {
        // A remote id with no local match turns KeyNotFoundException into MissingMethodException
        // naming that id.
        return _remote_methods[remotemethodid];
      }
      catch (KeyNotFoundException)
      {
        throw new MissingMethodException("unknown method id " + remotemethodid.ToString());
      }
    }

    public int GetLocalEventId(int remoteeventid)
    {
      try
      {
        return _remote_events[remoteeventid];
      }
      catch (KeyNotFoundException)
      {
        throw new MissingEventException("unknown event id " + remoteeventid.ToString());
      }
    }

    public string GetEventName(int eid)
    {
      // Throws KeyNotFoundException for a local id that was never registered.
      return _registered_events[eid];
    }

    public string GetMethodName(int mid)
    {
      return _registered_methods[mid];
    }

    /// <summary>
    /// Later registrations overwrite earlier ones for the same Type, name or id. Method and event
    /// names are not scoped by type, so two types sharing a method name map it to the id registered
    /// last.
    /// </summary>
    public void RegisterType(TypeDescriptor tdesc)
    {
      _registered_types[tdesc.Type] = tdesc;
      _registered_type_names[tdesc.Name] = tdesc;

      foreach (MemberDescriptor method in tdesc.Methods)
      {
        _registered_method_names[method.Name] = method.Id;
        _registered_methods[method.Id] = method.Name;
      }

      foreach (MemberDescriptor evt in tdesc.Events)
      {
        _registered_events[evt.Id] = evt.Name;
        _registered_event_names[evt.Name] = evt.Id;
      }
    }

    public PropertyMapping[] GetPropertyMapping(TypeDescriptor tdesc)
    {
      // Throws KeyNotFoundException until DefineType has succeeded for this type's name.
      return _property_mappings[tdesc.Id];
    }

    #endregion

    #region variables

    // local-side types
    private readonly Dictionary<Type, TypeDescriptor> _registered_types = new Dictionary<Type, TypeDescriptor>();
    private readonly Dictionary<string, TypeDescriptor> _registered_type_names = new Dictionary<string, TypeDescriptor>();

    // local-side members
    private readonly Dictionary<string, int> _registered_method_names = new Dictionary<string, int>();
    private readonly Dictionary<string, int> _registered_event_names = new Dictionary<string, int>();
    private readonly Dictionary<int, string> _registered_events = new Dictionary<int, string>();
    private readonly Dictionary<int, string> _registered_methods = new Dictionary<int, string>();

    // local prop ids to remote-type ordinal indexes
    private readonly Dictionary<int, PropertyMapping[]> _property_mappings = new Dictionary<int, PropertyMapping[]>();

    // remote-side types
    private readonly Dictionary<int, TypeDescriptor> _remote_types = new Dictionary<int, TypeDescriptor>();

    // remote-side members
    private readonly Dictionary<int, int> _remote_methods = new Dictionary<int, int>();
    private readonly Dictionary<int, int> _remote_events = new Dictionary<int, int>();
    /// <summary>
    /// Filled only by DefineType, for remote type ids whose names have no local registration.
    /// </summary>
    private readonly Dictionary<int, string> _unknown_typenames = new Dictionary<int, string>();
    private readonly Dictionary<int, string> _remote_method_names = new Dictionary<int, string>();
    private readonly Dictionary<int, string> _remote_event_names = new Dictionary<int, string>();

    #endregion
  }
}
