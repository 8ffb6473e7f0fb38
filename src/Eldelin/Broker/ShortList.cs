/*
 * Holds a fixed sequence either in inline fields (eight in ShortList, four in ShortList4) or, once
 * the count is larger, in a single array, and exposes it through the read-only IList<T> interface.
 * Each constructor passes the count to SourceIdsStats.Notify and then chooses the storage form
 * from that count alone. A non-null _arr marks the array form, and every reader checks it before
 * touching the slots. Reads go through the indexer, the two enumerators, ForEach, IndexOf and
 * CopyTo. Add, Clear, Remove, Insert, RemoveAt and the indexer setter all throw
 * InvalidOperationException, so contents are fixed once constructed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Broker
{
	/// <summary>
	/// Read-only list that keeps up to 8 items in fields and uses an array only above that; every
	/// mutator throws.
	/// </summary>
	public struct ShortList<T> : IList<T>
	{
		#region Private Fields

		/// <summary>
		/// The eight slots hold items 0 to 7 in order when Count is at most 8, and slots at or past
		/// Count stay default(T). Because the struct's default value has _len 0 and _arr null,
		/// default(ShortList&lt;T&gt;) behaves as an empty list.
		/// </summary>
		private T _item0;

		private T _item1;

		private T _item2;

		private T _item3;

		private T _item4;

		private T _item5;

		private T _item6;

		private T _item7;

		/// <summary>
		/// Non-null only when more than 8 items were given; it then holds every item and all eight
		/// slots stay default(T).
		/// </summary>
		private T[] _arr;

		/// <summary>
		/// Returned by Count and used by every loop as the bound. In the array form it equals the
		/// array's length at construction.
		/// </summary>
		private int _len;

		#endregion Private Fields

		#region Public Constructors

		/// <summary>
		/// Example: a 3-item array sets _len to 3 and fills _item0 to _item2, while a 9-item array
		/// keeps only the reference and leaves the slots at default.
		/// </summary>
		public ShortList(T[] arr)
		{
			this._item7 = this._item6 = this._item5 = this._item4 = this._item3 = this._item2 = this._item0 = this._item1 = default(T);
			// A null array throws here, before any field is set.
			this._len = arr.Length;
			this._arr = null;
			// Runs before the storage form is chosen, so it sees the count for both forms and for
			// empty input.
			SourceIdsStats.Notify(this._len);
			// With more than 8 items the caller's array is kept as is, without a copy, so later
			// changes to it show through this list.
			if (this._len > 8)
			{
				this._arr = arr;
				return;
			}
			// Copies each item into the slot matching its index; the switch maps index i to its
			// field.
			for(int i = 0; i < this._len; ++i)
			{
				switch(i)
				{
					case 0:
						this._item0 = arr[0];
						break;
					case 1:
						this._item1 = arr[1];
						break;
					case 2:
						this._item2 = arr[2];
						break;
					case 3:
						this._item3 = arr[3];
						break;
					case 4:
						this._item4 = arr[4];
						break;
					case 5:
						this._item5 = arr[5];
						break;
					case 6:
						this._item6 = arr[6];
						break;
					case 7:
						this._item7 = arr[7];
						break;
					default:
						throw new InvalidOperationException();
				}
			}
		}

		/// <summary>
		/// ToArray materializes a new array and the array constructor then runs, so above 8 items
		/// the list keeps that fresh array rather than sharing the source. A List&lt;T&gt; argument
		/// binds to the IList&lt;T&gt; constructor instead, because IList&lt;T&gt; is the more
		/// specific overload.
		/// </summary>
		public ShortList(IEnumerable<T> arr)
			: this(arr.ToArray())
		{
		}

		/// <summary>
		/// Reads Count once and then indexes the source, so the source must not change its size
		/// during construction.
		/// </summary>
		public ShortList(IList<T> arr)
		{
			this._item7 = this._item6 = this._item5 = this._item4 = this._item3 = this._item2 = this._item0 = this._item1 = default(T);
			this._len = arr.Count;
			this._arr = null;
			SourceIdsStats.Notify(this._len);
			if (this._len > 8)
			{
				// With an IList source, the items are copied into a new array.
				this._arr = arr.ToArray();
				return;
			}
			for(int i = 0; i < this._len; ++i)
			{
				switch(i)
				{
					case 0:
						this._item0 = arr[0];
						break;
					case 1:
						this._item1 = arr[1];
						break;
					case 2:
						this._item2 = arr[2];
						break;
					case 3:
						this._item3 = arr[3];
						break;
					case 4:
						this._item4 = arr[4];
						break;
					case 5:
						this._item5 = arr[5];
						break;
					case 6:
						this._item6 = arr[6];
						break;
					case 7:
						this._item7 = arr[7];
						break;
					default:
						throw new InvalidOperationException();
				}
			}
		}

		#endregion Public Constructors

		#region Public Methods
		/// <summary>
		/// Like every mutator here, it throws InvalidOperationException, which matches IsReadOnly
		/// returning true.
		/// </summary>
		public void Add(T item)
		{
			throw new InvalidOperationException();
		}

		public void Clear()
		{
			throw new InvalidOperationException();
		}

		public bool Contains(T item)
		{
			return this.IndexOf(item) != -1;
		}

		/// <summary>
		/// Both forms write Count items starting at index into the target. Example: 3 items copied
		/// into a 5-element array at index 2 fill positions 2 to 4. A target without enough room
		/// makes the underlying CopyTo call throw.
		/// </summary>
		public void CopyTo(T[] array, int index)
		{
			// The array form copies directly; the inline form builds a temporary list first.
			if(this._arr != null)
			{
				this._arr.CopyTo(array, index);
				return;
			}
			// The temporary list receives exactly _len items from the enumerator, so the default
			// slots past Count are never written to the target.
			var tmp = new List<T>();
			foreach(var i in this)
			{
				tmp.Add(i);
			}
			tmp.CopyTo(array, index);
		}

		public bool Remove(T item)
		{
			throw new InvalidOperationException();
		}
		#endregion Public Methods

		#region Public Properties
		public int Count
		{
			get
			{
				return this._len;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		#endregion Public Properties
		#region Public Methods

		/// <summary>
		/// Calls the callback once per item in index order; the array form walks the stored array,
		/// whose length equals Count.
		/// </summary>
		public void ForEach(Action<T> cb_item)
		{
			if(this._arr != null)
			{
				foreach(var i in this._arr)
				{
					cb_item(i);
				}
				return;
			}
			// ForEach passes every inline item up to the length, nulls included, as the enumerator
			// and the indexer do.
			if (this._len > 0) { cb_item(this._item0); } else { return; }
			// Each test stops at the first slot past Count. Example: with Count 3 the callback
			// runs for slots 0, 1 and 2, and the fourth test returns.
			if (this._len > 1) { cb_item(this._item1); } else { return; }
			if (this._len > 2) { cb_item(this._item2); } else { return; }
			if (this._len > 3) { cb_item(this._item3); } else { return; }
			if (this._len > 4) { cb_item(this._item4); } else { return; }
			if (this._len > 5) { cb_item(this._item5); } else { return; }
			if (this._len > 6) { cb_item(this._item6); } else { return; }
			if (this._len > 7) { cb_item(this._item7); } else { return; }

		}

		/// <summary>
		/// Yields the same sequence as the generic enumerator below, so non-generic callers see
		/// identical items.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			for(int i = 0; i < this._len; ++i)
			{
				if(this._arr != null)
				{
					yield return this._arr[i];
				}
				else
				{
					switch(i)
					{
						case 0:
							yield return this._item0;
							break;
						case 1:
							yield return this._item1;
							break;
						case 2:
							yield return this._item2;
							break;
						case 3:
							yield return this._item3;
							break;
						case 4:
							yield return this._item4;
							break;
						case 5:
							yield return this._item5;
							break;
						case 6:
							yield return this._item6;
							break;
						case 7:
							yield return this._item7;
							break;
						default:
							throw new InvalidOperationException();
					}
				}
			}
		}

		/// <summary>
		/// Yields lazily in index order; with Count 0 the loop body never runs. The _arr check sits
		/// inside the loop, but its result cannot change between steps, so every step takes the
		/// same branch.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			for(int i = 0; i < this._len; ++i)
			{
				if(this._arr != null)
				{
					yield return this._arr[i];
				}
				else
				{
					switch(i)
					{
						case 0:
							yield return this._item0;
							break;
						case 1:
							yield return this._item1;
							break;
						case 2:
							yield return this._item2;
							break;
						case 3:
							yield return this._item3;
							break;
						case 4:
							yield return this._item4;
							break;
						case 5:
							yield return this._item5;
							break;
						case 6:
							yield return this._item6;
							break;
						case 7:
							yield return this._item7;
							break;
						default:
							throw new InvalidOperationException();
					}
				}
			}
		}

		/// <summary>
		/// Returns the first index whose item equals the argument under
		/// EqualityComparer&lt;T&gt;.Default, or -1. Example: slots [x, y, x] searched for x give
		/// 0. For a T[] argument, Array.IndexOf binds to its generic overload, which uses the same
		/// default comparer, so both forms agree on equality.
		/// </summary>
		public int IndexOf(T item)
		{
			for(int i = 0; i < this._len; ++i)
			{
				if(this._arr != null)
				{
					// In the array form, the whole lookup is handed to Array.IndexOf on the first
					// pass.
					return Array.IndexOf(this._arr, item);
				}
				else
				{
					switch(i)
					{
						case 0:
							if(EqualityComparer<T>.Default.Equals(this._item0, item))
							{
								return i;
							}
							break;
						case 1:
							if (EqualityComparer<T>.Default.Equals(this._item1, item))
							{
								return i;
							}
							break;
						case 2:
							if (EqualityComparer<T>.Default.Equals(this._item2, item))
							{
								return i;
							}
							break;
						case 3:
							if (EqualityComparer<T>.Default.Equals(this._item3, item))
							{
								return i;
							}
							break;
						case 4:
							if (EqualityComparer<T>.Default.Equals(this._item4, item))
							{
								return i;
							}
							break;
						case 5:
							if (EqualityComparer<T>.Default.Equals(this._item5, item))
							{
								return i;
							}
							break;
						case 6:
							if (EqualityComparer<T>.Default.Equals(this._item6, item))
							{
								return i;
							}
							break;
						case 7:
							if (EqualityComparer<T>.Default.Equals(this._item7, item))
							{
								return i;
							}
							break;
						default:
							throw new InvalidOperationException();
					}
				}
			}
			// Reached when Count is 0 or when no inline slot matched.
			return -1;
		}

		public void Insert(int index, T item)
		{
			throw new InvalidOperationException();
		}

		public void RemoveAt(int index)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// In the array form an index at or past Count, or a negative one, makes the array access
		/// throw IndexOutOfRangeException. In the inline form only indexes outside 0 to 7 throw.
		/// Example: with Count 3, this[5] returns the default value stored in _item5.
		/// </summary>
		public T this[int index]
		{
			get
			{
				// In the inline form, an index below Count but under 8 returns default(T) rather
				// than throwing; only 8 and above throw.
				if(this._arr != null)
				{
					return this._arr[index];
				}
				switch(index)
				{
					case 0:
						return this._item0;
					case 1:
						return this._item1;
					case 2:
						return this._item2;
					case 3:
						return this._item3;
					case 4:
						return this._item4;
					case 5:
						return this._item5;
					case 6:
						return this._item6;
					case 7:
						return this._item7;
					default:
						throw new IndexOutOfRangeException();
				}
			}
			// Writing through the indexer throws InvalidOperationException, the same as the other
			// mutators.
			set
			{
				throw new InvalidOperationException();
			}
		}
		#endregion Public Methods
	}

	/// <summary>
	/// Same layout as ShortList but with 4 inline slots; above 4 items it uses an array.
	/// </summary>
	public struct ShortList4<T> : IList<T>
	{
		#region Private Fields

		/// <summary>
		/// The four slots hold items 0 to 3 when Count is at most 4; unused slots stay default(T).
		/// </summary>
		private T _item0;
		private T _item1;
		private T _item2;
		private T _item3;

		private T[] _arr;

		private int _len;

		#endregion Private Fields

		#region Public Constructors

		public ShortList4(T[] arr)
		{
			this._item3 = this._item2 = this._item0 = this._item1 = default(T);
			this._len = arr.Length;
			this._arr = null;
			SourceIdsStats.Notify(this._len);
			// Example: five items keep the caller's array by reference, while four items fill all
			// four slots and leave _arr null.
			if (this._len > 4)
			{
				this._arr = arr;
				return;
			}
			for(int i = 0; i < this._len; ++i)
			{
				switch(i)
				{
					case 0:
						this._item0 = arr[0];
						break;
					case 1:
						this._item1 = arr[1];
						break;
					case 2:
						this._item2 = arr[2];
						break;
					case 3:
						this._item3 = arr[3];
						break;
					default:
						throw new InvalidOperationException();
				}
			}
		}

		/// <summary>
		/// As in ShortList, ToArray builds a fresh array before the array constructor runs, so the
		/// list does not share the source's storage.
		/// </summary>
		public ShortList4(IEnumerable<T> arr)
			: this(arr.ToArray())
		{
		}

		public ShortList4(IList<T> arr)
		{
			this._item3 = this._item2 = this._item0 = this._item1 = default(T);
			this._len = arr.Count;
			this._arr = null;
			SourceIdsStats.Notify(this._len);
			if (this._len > 4)
			{
				// An IList source is copied into a new array rather than kept by reference.
				this._arr = arr.ToArray();
				return;
			}
			for(int i = 0; i < this._len; ++i)
			{
				switch(i)
				{
					case 0:
						this._item0 = arr[0];
						break;
					case 1:
						this._item1 = arr[1];
						break;
					case 2:
						this._item2 = arr[2];
						break;
					case 3:
						this._item3 = arr[3];
						break;
					default:
						throw new InvalidOperationException();
				}
			}
		}

		#endregion Public Constructors

		#region Public Methods
		public void Add(T item)
		{
			throw new InvalidOperationException();
		}

		public void Clear()
		{
			throw new InvalidOperationException();
		}

		public bool Contains(T item)
		{
			return this.IndexOf(item) != -1;
		}

		/// <summary>
		/// In the inline form, only the first Count slots go through the temporary list into the
		/// target.
		/// </summary>
		public void CopyTo(T[] array, int index)
		{
			if(this._arr != null)
			{
				this._arr.CopyTo(array, index);
				return;
			}
			var tmp = new List<T>();
			foreach(var i in this)
			{
				tmp.Add(i);
			}
			tmp.CopyTo(array, index);
		}

		public bool Remove(T item)
		{
			throw new InvalidOperationException();
		}
		#endregion Public Methods

		#region Public Properties
		public int Count
		{
			get
			{
				return this._len;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		#endregion Public Properties
		#region Public Methods

		public void ForEach(Action<T> cb_item)
		{
			if(this._arr != null)
			{
				foreach(var i in this._arr)
				{
					cb_item(i);
				}
				return;
			}
			// As in ShortList, this passes every slot up to the length.
			if (this._len > 0) { cb_item(this._item0); } else { return; }
			if (this._len > 1) { cb_item(this._item1); } else { return; }
			if (this._len > 2) { cb_item(this._item2); } else { return; }
			if (this._len > 3) { cb_item(this._item3); } else { return; }
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			for(int i = 0; i < this._len; ++i)
			{
				if(this._arr != null)
				{
					yield return this._arr[i];
				}
				else
				{
					switch(i)
					{
						case 0:
							yield return this._item0;
							break;
						case 1:
							yield return this._item1;
							break;
						case 2:
							yield return this._item2;
							break;
						case 3:
							yield return this._item3;
							break;
						default:
							throw new InvalidOperationException();
					}
				}
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			for(int i = 0; i < this._len; ++i)
			{
				if(this._arr != null)
				{
					yield return this._arr[i];
				}
				else
				{
					switch(i)
					{
						case 0:
							yield return this._item0;
							break;
						case 1:
							yield return this._item1;
							break;
						case 2:
							yield return this._item2;
							break;
						case 3:
							yield return this._item3;
							break;
						default:
							throw new InvalidOperationException();
					}
				}
			}
		}

		/// <summary>
		/// Finds the first match under the default equality comparer. The array form hands the
		/// whole search to Array.IndexOf on the first pass.
		/// </summary>
		public int IndexOf(T item)
		{
			for(int i = 0; i < this._len; ++i)
			{
				if(this._arr != null)
				{
					return Array.IndexOf(this._arr, item);
				}
				else
				{
					switch(i)
					{
						case 0:
							if(EqualityComparer<T>.Default.Equals(this._item0, item))
							{
								return i;
							}
							break;
						case 1:
							if (EqualityComparer<T>.Default.Equals(this._item1, item))
							{
								return i;
							}
							break;
						case 2:
							if (EqualityComparer<T>.Default.Equals(this._item2, item))
							{
								return i;
							}
							break;
						case 3:
							if (EqualityComparer<T>.Default.Equals(this._item3, item))
							{
								return i;
							}
							break;
						default:
							throw new InvalidOperationException();
					}
				}
			}
			return -1;
		}

		public void Insert(int index, T item)
		{
			throw new InvalidOperationException();
		}

		public void RemoveAt(int index)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// In the inline form, indexes 0 to 3 return their slot even when they are at or past
		/// Count, so with Count 2, this[3] yields default(T). Any other index throws
		/// IndexOutOfRangeException.
		/// </summary>
		public T this[int index]
		{
			get
			{
				if(this._arr != null)
				{
					return this._arr[index];
				}
				switch(index)
				{
					case 0:
						return this._item0;
					case 1:
						return this._item1;
					case 2:
						return this._item2;
					case 3:
						return this._item3;
					default:
						throw new IndexOutOfRangeException();
				}
			}
			set
			{
				throw new InvalidOperationException();
			}
		}
		#endregion Public Methods
	}
}
