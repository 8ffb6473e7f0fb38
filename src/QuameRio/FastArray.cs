using System;

namespace QuameRio
{
	/// <summary>
	/// Growable array kept as a struct so a widget's lists cost nothing until the first item.
	/// Callers walk <see cref="Items"/> up to <see cref="Count"/> directly; slots past Count are
	/// unused. Order is kept on insert and remove, since it is the draw and event order.
	/// </summary>
	public struct FastArray<T> where T : class
	{
		public T[] Items;
		public int Count;

		public void Add(T item)
		{
			Grow();
			Items[Count++] = item;
		}

		/// <summary>Puts the item ahead of every item already held.</summary>
		public void AddBefore(T item)
		{
			Grow();
			Array.Copy(Items, 0, Items, 1, Count);
			Items[0] = item;
			Count++;
		}

		/// <summary>Removes the first occurrence of the item; an item not held is ignored.</summary>
		public void Remove(T item)
		{
			if (Items == null)
				return;
			var i = Array.IndexOf(Items, item, 0, Count);
			if (i < 0)
				return;
			Count--;
			Array.Copy(Items, i + 1, Items, i, Count - i);
			Items[Count] = null;
		}

		private void Grow()
		{
			if (Items == null)
				Items = new T[4];
			else if (Count == Items.Length)
				Array.Resize(ref Items, Items.Length * 2);
		}
	}
}
