#pragma warning disable CS0219

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MetadataLanguage>, System.Collections.Generic.IList<Zalsabex.Broker.Api.MetadataLanguage>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.MetadataLanguage>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.MetadataLanguage>, System.Collections.IEnumerable, System.IDataSource
{
  readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  readonly long _oid;
  System.Collections.Generic.List<Zalsabex.Broker.Api.MetadataLanguage> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.MetadataLanguage>();
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }
  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Proxy Copy()
  {
    var result_36370 = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Proxy)MemberwiseClone();
    _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.MetadataLanguage>(_backing);
    return result_36370;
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
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    {
      var k = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
      var v = new System.Collections.Generic.List<Zalsabex.Broker.Api.MetadataLanguage>(k);
      for (var i = 0; i < k; i++)
      {
        var x = (Zalsabex.Broker.Api.MetadataLanguage)_cx.GetObject(r, ref pos);
        v.Add(x);
      }
      if (initial)
      {
        _backing = v;
      }
      else
      {
        WriteBarrier(false);
        _backing = v;
        FireEvent(ChangedEvent, h =>
        {
          h(this);
        }
        );
      }
    }
  }
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
  }
  static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
  event System.DataSourceChangedDelegate System.IDataSource.Changed
  {
    add
    {
      AddHandler(ChangedEvent, value);
    }
    remove
    {
      RemoveHandler(ChangedEvent, value);
    }
  }
  public bool IsLoading
  {
    get
    {
      {
        return false;
      }
    }
  }
  public void Insert(int index, Zalsabex.Broker.Api.MetadataLanguage item)
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public void RemoveAt(int index)
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public void Add(Zalsabex.Broker.Api.MetadataLanguage item)
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public void Clear()
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public bool Remove(Zalsabex.Broker.Api.MetadataLanguage item)
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public void CopyTo(Zalsabex.Broker.Api.MetadataLanguage[] array, int arrayIndex)
  {
    {
      Read(static (self) => self._backing).CopyTo(array, arrayIndex);
    }
  }
  public int Count
  {
    get
    {
      {
        return Read(static (self) => self._backing.Count);
      }
    }
  }
  public bool IsReadOnly
  {
    get
    {
      {
        return true;
      }
    }
  }
  public int IndexOf(Zalsabex.Broker.Api.MetadataLanguage item)
  {
    {
      return Read((self) => self._backing.IndexOf(item));
    }
  }
  public Zalsabex.Broker.Api.MetadataLanguage this[int index]
  {
    get
    {
      {
        return Read((self) => self._backing[index]);
      }
    }
    set
    {
      {
        throw new System.NotSupportedException();
      }
    }
  }
  public bool Contains(Zalsabex.Broker.Api.MetadataLanguage item)
  {
    {
      return Read((self) => self._backing.Contains(item));
    }
  }
  public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.MetadataLanguage> GetEnumerator()
  {
    {
      return Read(static (self) => self._backing).GetEnumerator();
    }
  }
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    {
      return Read(static (self) => self._backing).GetEnumerator();
    }
  }
  object System.IDataSource.this[int index]
  {
    get
    {
      {
        return Read(static (self) => self._backing)[index];
      }
    }
  }
  public int property_count
  {
    get
    {
      {
        return Count;
      }
    }
  }
  public object subscript_get(int idx)
  {
    return Read<object>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataLanguage___Proxy self) =>
    {
      if (idx < 0 || idx >= self._backing.Count)
      {
        return null;
      }
      return self._backing[idx];
    }
    );
  }
}
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MetadataContentSource>, System.Collections.Generic.IList<Zalsabex.Broker.Api.MetadataContentSource>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.MetadataContentSource>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.MetadataContentSource>, System.Collections.IEnumerable, System.IDataSource
{
  readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  readonly long _oid;
  System.Collections.Generic.List<Zalsabex.Broker.Api.MetadataContentSource> _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.MetadataContentSource>();
  internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }
  protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Proxy Copy()
  {
    var result_36370 = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Proxy)MemberwiseClone();
    _backing = new System.Collections.Generic.List<Zalsabex.Broker.Api.MetadataContentSource>(_backing);
    return result_36370;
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
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    {
      var k = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
      var v = new System.Collections.Generic.List<Zalsabex.Broker.Api.MetadataContentSource>(k);
      for (var i = 0; i < k; i++)
      {
        var x = (Zalsabex.Broker.Api.MetadataContentSource)_cx.GetObject(r, ref pos);
        v.Add(x);
      }
      if (initial)
      {
        _backing = v;
      }
      else
      {
        WriteBarrier(false);
        _backing = v;
        FireEvent(ChangedEvent, h =>
        {
          h(this);
        }
        );
      }
    }
  }
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
  }
  static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
  event System.DataSourceChangedDelegate System.IDataSource.Changed
  {
    add
    {
      AddHandler(ChangedEvent, value);
    }
    remove
    {
      RemoveHandler(ChangedEvent, value);
    }
  }
  public bool IsLoading
  {
    get
    {
      {
        return false;
      }
    }
  }
  public void Insert(int index, Zalsabex.Broker.Api.MetadataContentSource item)
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public void RemoveAt(int index)
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public void Add(Zalsabex.Broker.Api.MetadataContentSource item)
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public void Clear()
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public bool Remove(Zalsabex.Broker.Api.MetadataContentSource item)
  {
    {
      throw new System.NotSupportedException();
    }
  }
  public void CopyTo(Zalsabex.Broker.Api.MetadataContentSource[] array, int arrayIndex)
  {
    {
      Read(static (self) => self._backing).CopyTo(array, arrayIndex);
    }
  }
  public int Count
  {
    get
    {
      {
        return Read(static (self) => self._backing.Count);
      }
    }
  }
  public bool IsReadOnly
  {
    get
    {
      {
        return true;
      }
    }
  }
  public int IndexOf(Zalsabex.Broker.Api.MetadataContentSource item)
  {
    {
      return Read((self) => self._backing.IndexOf(item));
    }
  }
  public Zalsabex.Broker.Api.MetadataContentSource this[int index]
  {
    get
    {
      {
        return Read((self) => self._backing[index]);
      }
    }
    set
    {
      {
        throw new System.NotSupportedException();
      }
    }
  }
  public bool Contains(Zalsabex.Broker.Api.MetadataContentSource item)
  {
    {
      return Read((self) => self._backing.Contains(item));
    }
  }
  public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.MetadataContentSource> GetEnumerator()
  {
    {
      return Read(static (self) => self._backing).GetEnumerator();
    }
  }
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    {
      return Read(static (self) => self._backing).GetEnumerator();
    }
  }
  object System.IDataSource.this[int index]
  {
    get
    {
      {
        return Read(static (self) => self._backing)[index];
      }
    }
  }
  public int property_count
  {
    get
    {
      {
        return Count;
      }
    }
  }
  public object subscript_get(int idx)
  {
    return Read<object>((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_MetadataContentSource___Proxy self) =>
    {
      if (idx < 0 || idx >= self._backing.Count)
      {
        return null;
      }
      return self._backing[idx];
    }
    );
  }
}
