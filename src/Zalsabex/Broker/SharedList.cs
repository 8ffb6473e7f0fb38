/*
 * A list shared through SharedObject. Reads run through Read. Each mutation calls WriteBarrier,
 * changes _backing, then calls OnChanged to raise Changed. Copy gives each clone its own backing
 * list, and enumeration walks a snapshot taken with ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker;

public class SharedList<T,THREAD> : SharedObject<SharedList<T,THREAD>,THREAD>, DataList<T>
{
    private List<T> _backing;

    private bool _isloading;
    /// <summary>
    /// Changed fires on every set, even when the value is the same.
    /// </summary>
    public bool IsLoading { get { return _isloading; } set { WriteBarrier(); _isloading=value; OnChanged(); } }
    
    public SharedList() 
    {
        _backing=new List<T>();
    }
    
    public SharedList(IEnumerable<T> items) 
    {
        _backing=new List<T>(items);
    }

    public SharedList(Int32 n) 
    {
        _backing=new List<T>(n);
    }

    /// <summary>
    /// MemberwiseClone alone would share _backing with the original. Copying the list keeps writes
    /// separate, while the elements themselves are still shared.
    /// </summary>
    protected override SharedList<T,THREAD> Copy() 
    { 
        var l=(SharedList<T,THREAD>)MemberwiseClone(); 
        l._backing=new List<T>(_backing);
        return l; 
    }

    /// <summary>
    /// Changed fires even when nothing matched, unlike Remove, which notifies only on success.
    /// </summary>
    public Int32 RemoveAll(Predicate<T> p)
    {
        WriteBarrier();
        
        Int32  res=_backing.RemoveAll(p);
        
        OnChanged();
        
        return res;
    }
    
    public Int32 IndexOf(T item)
    {
        return Read((self) => { return self._backing.IndexOf(item); });    
    }

    public void Insert(Int32 index,T item)
    {
        WriteBarrier();
        
        _backing.Insert(index,item);
        
        OnChanged();
    }
    
    public void RemoveAt(Int32 index)
    {
        WriteBarrier();

        _backing.RemoveAt(index);
        
        OnChanged();
    }
    
    public T this[int index] 
    { 
        get { return Read((self) => { return self._backing[index]; }); }
        set 
        {
            WriteBarrier();

            _backing[index]=value;
            
            OnChanged();
        }
    }

    public void Add(T item)
    {
        WriteBarrier();
        
        _backing.Add(item);
        
        OnChanged();
    }

    public void Clear()
    {
        WriteBarrier();
        
        _backing.Clear();
        
        OnChanged();
    }

    public Boolean Contains(T item)
    {
        return Read((self) => { return self._backing.Contains(item); });    
    }

    public void CopyTo(T[] array,Int32 arrayIndex)
    {
        Read((self) => { return self._backing; }).CopyTo(array,arrayIndex);    
    }

    public Int32 Count 
    { 
        get { return Read((self) => { return self._backing.Count; }); }
    }

    public Boolean IsReadOnly 
    { 
        get { return true; } 
    }

    public Boolean Remove(T item)
    {
        WriteBarrier();
        
        if(_backing.Remove(item)) 
        {
            OnChanged();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Enumerating a snapshot means later mutations neither show up in nor break an ongoing
    /// enumeration.
    /// </summary>
    public IEnumerator<T> GetEnumerator() 
    {
        return Read((self) => { return self._backing.ToList(); }).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() 
    {
        return Read((self) => { return self._backing.ToList(); }).GetEnumerator();
    }

    public void Sort()
    {
        WriteBarrier();
        
        _backing.Sort();
        
        OnChanged();
    }
    
    public void Sort(Comparison<T> cb)
    {
        WriteBarrier();
        
        _backing.Sort(cb);
        
        OnChanged();
    }
    
    /// <summary>
    /// One Changed is raised after all items are added, and an empty sequence still raises it.
    /// </summary>
    public void AddAll(IEnumerable<T> enumerable)
    {
        WriteBarrier();
        
        foreach(T t in enumerable)
        {
            _backing.Add(t);
        }

        OnChanged();
    }
    
    /// <summary>
    /// Clearing and refilling raises a single Changed, not one for the clear and one for the
    /// refill.
    /// </summary>
    public void Replace(IEnumerable<T> enumerable)
    {
        WriteBarrier();

        _backing.Clear();

        foreach(T t in enumerable)
        {
            _backing.Add(t);
        }

        OnChanged();
    }

    /// <summary>
    /// Being static, one Event exists per closed SharedList&lt;T,THREAD&gt; type. It is handed to
    /// the base class's AddHandler, RemoveHandler and FireEvent together with this instance.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent=new Event<DataSourceChangedDelegate>();

    void OnChanged()
    {
        FireEvent<DataSourceChangedDelegate>(ChangedEvent,((h) => { h((IDataSource)this); }));
    }

    public event DataSourceChangedDelegate Changed { add { AddHandler(ChangedEvent,value); } remove { RemoveHandler(ChangedEvent,value); } }

    object IDataSource.this[Int32 index] { get { return this[index]; } }

    public Int32 property_count { get { return Count; } }
    
    /// <summary>
    /// Out-of-range indexes return null instead of throwing. With Count 3, both idx 3 and idx -1
    /// give null.
    /// </summary>
    public object subscript_get(Int32 idx) 
    { 
        if(idx<0 || idx>=Count) return null;
        
        return this[idx]; 
    }
}
