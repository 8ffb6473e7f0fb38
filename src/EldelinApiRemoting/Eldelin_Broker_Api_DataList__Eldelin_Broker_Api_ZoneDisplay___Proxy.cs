/*
 * Presents a remote list of ZoneDisplay objects, addressed by a remoting context and object id, as
 * a read-only IList and IDataSource. Populate reads a count and that many objects from a byte
 * buffer and swaps in a newly built backing list. On later fills it runs WriteBarrier before the
 * swap and raises Changed afterwards. Every read passes through Read on the shared-object base,
 * and every mutating member throws NotSupportedException, so only Populate alters the contents.
 */
using System;
using Zalsabex.Broker.Remoting;
using System.Collections.Generic;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Proxy
:
    Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Proxy, Zalsabex.Broker.RemotingThread>,
    Zalsabex.Broker.Remoting.IReferenceTypeProxy,
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZoneDisplay>,
    System.Collections.Generic.IList<Zalsabex.Broker.Api.ZoneDisplay>,
    System.Collections.Generic.ICollection<Zalsabex.Broker.Api.ZoneDisplay>,
    System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.ZoneDisplay>,
    System.Collections.IEnumerable,
    System.IDataSource
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Empty until the first Populate, so Count reads as 0 before then. Updates replace this
    /// reference instead of mutating the list.
    /// </summary>
    private List<Zalsabex.Broker.Api.ZoneDisplay> _backing = new List<Zalsabex.Broker.Api.ZoneDisplay>();

    
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

        /// <summary>
        /// MemberwiseClone makes a shallow copy in which _cx and _oid are shared with this
        /// instance.
        /// </summary>
        protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Proxy Copy()
        {
            var proxy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZoneDisplay___Proxy)MemberwiseClone();
            _backing = new List<Zalsabex.Broker.Api.ZoneDisplay>(_backing);
            return proxy;
        }

        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
            get { return _cx; }
        }
        
        long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
            get { return _oid; }
        }

        /// <summary>
        /// The buffer holds an integer count and then that many encoded objects. GetObject moves
        /// pos past each one, so a count of 2 means two calls, leaving pos just after the second
        /// object.
        /// </summary>
        internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);

            // Building a new list and assigning it in one step leaves any list previously returned
            // by Read untouched, so an enumeration in progress keeps its snapshot.
            var backing = new List<Zalsabex.Broker.Api.ZoneDisplay>(count);
            for(var i=0; i<count; i++)
            {
                var tmp = (Zalsabex.Broker.Api.ZoneDisplay)_cx.GetObject(r, ref pos);
                backing.Add(tmp);
            }
            
            // The initial fill only assigns the list, with no barrier and no Changed notification.
            if(initial)
            {
                _backing = backing;
            }
            else
            {
                // A subsequent update calls the barrier before the swap, then invokes each Changed
                // handler with this proxy.
                WriteBarrier(false);
                _backing = backing;
                FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, h => h(this));
            }
        }
        
        /// <summary>
        /// Handles no event ids at all; any id, including 0, produces MissingEventException with
        /// the id in its message.
        /// </summary>
        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
        }
    
        // Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.ZoneDisplay>
        private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
        /// <summary>
        /// Add and remove go through the base handler methods on ChangedEvent, the same event
        /// Populate fires.
        /// </summary>
        event System.DataSourceChangedDelegate System.IDataSource.Changed {
            add      { AddHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); }
            remove { RemoveHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); }
        }

            /// <summary>
            /// Fixed at false, because Populate swaps the list in a single assignment and there is
            /// no partial state.
            /// </summary>
            public bool IsLoading {
                
                get {
                    return false;
                }
                
            }
        
            
            // System.Collections.Generic.IList<Eldelin.Broker.Api.ZoneDisplay>
            public void Insert(int index, Zalsabex.Broker.Api.ZoneDisplay item) 
            {
                throw new System.NotSupportedException();
            }

            // System.Collections.Generic.IList<Eldelin.Broker.Api.ZoneDisplay>
            public void RemoveAt(int index) 
            {
                throw new System.NotSupportedException();
            }

            // System.Collections.Generic.ICollection<Eldelin.Broker.Api.ZoneDisplay>
            public void Add(Zalsabex.Broker.Api.ZoneDisplay item) 
            {
                throw new System.NotSupportedException();
            }

            // System.Collections.Generic.ICollection<Eldelin.Broker.Api.ZoneDisplay>
            public void Clear() 
            {
                throw new System.NotSupportedException();
            }

            // System.Collections.Generic.ICollection<Eldelin.Broker.Api.ZoneDisplay>
            public bool Remove(Zalsabex.Broker.Api.ZoneDisplay item) 
            {
                throw new System.NotSupportedException();
            }

            // System.Collections.Generic.ICollection<Eldelin.Broker.Api.ZoneDisplay>
            public void CopyTo(Zalsabex.Broker.Api.ZoneDisplay[] array, int arrayIndex) 
            {
                // Throws, through List.CopyTo, when array is null or has too little room after
                // arrayIndex for all elements.
                Read(self => self._backing).CopyTo(array, arrayIndex);
            }

            // System.Collections.Generic.ICollection<Eldelin.Broker.Api.ZoneDisplay>
            public int Count {
                get {
                    return Read(self => self._backing.Count);
                }
            }

            // System.Collections.Generic.ICollection<Eldelin.Broker.Api.ZoneDisplay>
            public bool IsReadOnly {
                get {
                    return true;
                }
            }

            // System.Collections.Generic.IList<Eldelin.Broker.Api.ZoneDisplay>
            public int IndexOf(Zalsabex.Broker.Api.ZoneDisplay item) 
            {
                // Gives -1 for an absent item, comparing with the list's default equality for
                // ZoneDisplay.
                return Read(self => self._backing.IndexOf(item));
            }

            // System.Collections.Generic.IList<Eldelin.Broker.Api.ZoneDisplay>
            public Zalsabex.Broker.Api.ZoneDisplay this[int index] {
                get {
                    // Indexes below 0 or at or above Count throw ArgumentOutOfRangeException from
                    // List; subscript_get returns null instead.
                    return Read(self => self._backing[index]);
                }
                set {
                    throw new System.NotSupportedException();
                }
            }

            // System.Collections.Generic.ICollection<Eldelin.Broker.Api.ZoneDisplay>
            public bool Contains(Zalsabex.Broker.Api.ZoneDisplay item) 
            {
                return Read(self => self._backing.Contains(item));
            }

            // System.Collections.Generic.IEnumerable<Eldelin.Broker.Api.ZoneDisplay>
            public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.ZoneDisplay> GetEnumerator() 
            {
                return Read(self => self._backing).GetEnumerator();
            }

            // System.Collections.IEnumerable
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() 
            {
                return Read(self => self._backing).GetEnumerator();
            }

            // System.IDataSource
            object System.IDataSource.this[int index] {
                get {
                    // Out-of-range indexes throw, as with the typed indexer.
                    return Read(self => self._backing)[index];
                }
            }

            // System.IDataSource
            public int property_count {
                get {
                    return Count;
                }
            }

            // System.IDataSource
            public object subscript_get(int idx)
            {
                // The range check and the lookup happen in one Read call. With 3 elements, idx 3
                // or -2 gives null, while idx 0 gives the first element.
                return Read(self => {
	                  if (idx < 0 || idx >= self._backing.Count) return null;
	                  return self._backing[idx];
                });
            }
         
}
