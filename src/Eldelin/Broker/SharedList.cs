/*
 * A list wrapper for the shared-object framework. Every mutation calls WriteBarrier(false) before
 * touching the backing List<T>, then calls OnChanged, which raises Changed to handlers registered
 * through the base class. Reads go through Read with a lambda over the instance. Enumeration walks
 * a ToList copy rather than the live backing list. Copy gives the base class a clone with its own
 * backing List<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;

namespace Eldelin.Broker
{
	public class SharedList<T, THREAD> : SharedObject<SharedList<T, THREAD>, THREAD>, DataList<T>, IDataSource
	{
		private List<T> _backing;
		private bool _isloading;

		public bool IsLoading
		{
			get { return this._isloading; }
			set
			{
				// The setter also raises Changed, so listeners see a loading-state change the same
				// way as an item change.
				WriteBarrier(false);
				this._isloading = value;
				OnChanged();
			}
		}

		public SharedList()
		{
			this._backing = new List<T>();
		}

		public SharedList(IEnumerable<T> items)
		{
			this._backing = new List<T>(items);
		}

		public SharedList(int n)
		{
			this._backing = new List<T>(n);
		}

		protected override SharedList<T, THREAD> Copy()
		{
			// MemberwiseClone would share the _backing reference, so the list is replaced with its
			// own copy; elements that are reference types stay shared.
			var ret = (SharedList<T, THREAD>)this.MemberwiseClone();
			ret._backing = new List<T>(this._backing);
			return ret;
		}

		public int RemoveAll(Predicate<T> p)
		{
			WriteBarrier(false);
			var ret = this._backing.RemoveAll(p);
			OnChanged();
			return ret;
		}

		public void Insert(int index, T item)
		{
			WriteBarrier(false);
			this._backing.Insert(index, item);
			OnChanged();
		}

		public void RemoveAt(int index)
		{
			WriteBarrier(false);
			this._backing.RemoveAt(index);
			OnChanged();
		}

		public void Add(T item)
		{
			WriteBarrier(false);
			this._backing.Add(item);
			OnChanged();
		}

		public void Clear()
		{
			WriteBarrier(false);
			this._backing.Clear();
			OnChanged();
		}

		public bool Remove(T item)
		{
			WriteBarrier(false);
			// Changed fires only when an item was actually removed, but WriteBarrier runs even
			// when nothing matches.
			if (this._backing.Remove(item))
			{
				OnChanged();
				return true;
			}
			return false;
		}

		public void Sort()
		{
			WriteBarrier(false);
			this._backing.Sort();
			OnChanged();
		}
		
		public void Sort(Comparison<T> cb)
		{
			WriteBarrier(false);
			this._backing.Sort(cb);
			OnChanged();
		}

		public void AddAll(IEnumerable<T> enumerable)
		{
			WriteBarrier(false);
			foreach (var entry in enumerable)
			{
				this._backing.Add(entry);
			}
			OnChanged();
		}

		public void Replace(IEnumerable<T> enumerable)
		{
			// Clear and refill happen under one barrier, so subscribers get a single Changed
			// notification instead of one per step.
			WriteBarrier(false);
			this._backing.Clear();

			foreach (var entry in enumerable)
			{
				this._backing.Add(entry);
			}
			OnChanged();
		}

		public int IndexOf(T item)
		{
			return Read(self => self._backing.IndexOf(item));
		}

		public T this[int index]
		{
			get { return Read(self => self._backing[index]); }
			set
			{
				WriteBarrier(false);
				this._backing[index] = value;
				OnChanged();
			}
		}

		public bool Contains(T item)
		{
			return Read(self => self._backing.Contains(item));
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			Read(self => self._backing).CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return Read(self => self._backing.Count); }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public IEnumerator<T> GetEnumerator()
		{
			return Read(self => self._backing.ToList()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Read(self => self._backing.ToList()).GetEnumerator(); 
		}

		/// <summary>
		/// Static, so one Event object serves every instance of the same closed SharedList&lt;T,
		/// THREAD&gt; type; handlers are added and removed per instance through the base class.
		/// </summary>
		private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

		private void OnChanged()
		{
			FireEvent(ChangedEvent, h => h(this));
		}

		public event DataSourceChangedDelegate Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		object IDataSource.this[int index]
		{
			get
			{
				return this[index];
			}
		}

		public int property_count
		{
			get { return this.Count; }
		}

		public object subscript_get(int idx)
		{
			// An index below zero or at or beyond Count returns null instead of throwing, e.g. idx
			// 3 on a 3-item list gives null.
			if (idx < 0 || idx >= this.Count)
			{
				return null;
			}
			else
			{
				return this[idx];
			}
		}
	}
}
