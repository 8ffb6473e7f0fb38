/*
 * Holds an ordered list of items, each carrying a three-state flag: plus (true), minus (false) or
 * none (null). It can render the list as text, as plain "+a, -b" or as region-marked markup. Add,
 * Remove, RemoveAll and Clear raise Changed. Edits made through an FItem report to
 * RootBase.NotifyChanged instead. An optional callback turns items into text, and another decides
 * which items appear in the formatted output.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using QuameRio;
using CalriRio;
using Base;
using System.Linq;

namespace Zalsabex.Client
{
    public class FocusStrings<T> : System.IDataSource, IEnumerable<T>, IEnumerable
    {
        public delegate string ItemToStringCB(T t);
        public delegate bool FormattedListItemToShowBoolCB(T t);
        
        /// <summary>
        /// Enumeration yields only the items, not their flags, in list order.
        /// </summary>
        public IEnumerator<T> GetEnumerator() 
        { 
            foreach (FocusStrings<T>.FItem kp in _list) 
                yield return kp.Item;    
        }

        IEnumerator IEnumerable.GetEnumerator() 
        { 
            foreach (FocusStrings<T>.FItem kp in _list) 
                yield return kp.Item;
        }

        
        /// <summary>
        /// Items hidden by the show callback are skipped, and ", " goes only between shown items.
        /// Example: a(+), b(none), c(-) gives "+a, b, -c".
        /// </summary>
        public string property_formatted_list { get {

                StringBuilder sb = new StringBuilder();

                bool first = true;

                foreach (FocusStrings<T>.FItem kv in _list)
                {
                    if (_flistitemtoshowboolcb == null || _flistitemtoshowboolcb(kv.Item))
                    {
                        if (first) first = false;
                        else sb.Append(", ");

                        if (kv.PlusMinusBool == true) sb.Append('+');
                        else if (kv.PlusMinusBool == false) sb.Append('-');

                        sb.Append(_itemtostringcb(kv.Item));
                    }
                }

                return sb.ToString();
            }
        }
                

        /// <summary>
        /// Region numbers count only the shown items, starting at index, and each item's text is
        /// escaped. Example: index 3, style "x", items a(+) and b gives "[r:3][s:x]+a[/],
        /// [/][r:4][s:x]b[/][/]". The last item drops the ", " separator.
        /// </summary>
        public string constmethod_formatted_list_with_regions(int index, string style)
        {
	        List<FocusStrings<T>.FItem> list = [];
            
	        foreach (var item in _list)
	        {
		        if (_flistitemtoshowboolcb == null || _flistitemtoshowboolcb(item.Item))
		        {
			        list.Add(item);
		        }
	        }

	        var sb   = new StringBuilder();
	        var last = list.Count - 1;

	        var i = 0;
	        foreach (var kvp in list)
	        {
		        if (i != last)
		        {
			        sb.Append(string.Format("[r:{0}][s:{1}]{2}{3}[/], [/]", i + index, style, kvp.PlusMinusBool == true ? "+" : kvp.PlusMinusBool == false ? "-" : "", QuameRio.TextUtils.Escape(_itemtostringcb(kvp.Item))));
		        }
		        else
			        sb.Append(string.Format("[r:{0}][s:{1}]{2}{3}[/][/]", i + index, style, kvp.PlusMinusBool == true ? "+" : kvp.PlusMinusBool == false ? "-" : "", QuameRio.TextUtils.Escape(_itemtostringcb(kvp.Item))));

		        i++;
	        }

	        return sb.ToString();
        }
        
        public void Add(T t, bool? plusminus) 
        { 
            FItem fi = new FItem(this);
            fi.Item = t;
            fi.PlusMinusBool = plusminus;
            _list.Add(fi); 

            // Changed fires once per Add. The new FItem's own change notification does not fire,
            // because its fields are set before it joins the list.
            OnChanged();
        }

        public void RemoveAt(int i) 
        { 
            _list.RemoveAt(i); 
            
            OnChanged();
        }

        /// <summary>
        /// Only the first equal item is removed, and Changed fires only if something was found.
        /// </summary>
        public void Remove(T t) 
        { 
            for (int i = 0; i < _list.Count; i++) 
            {
                if (_list[i].Item.Equals(t)) 
                {
                    _list.RemoveAt(i); 
                    OnChanged(); 
                    break;
                }
            }
        }
        
    	public void method_add(T t, bool? plusminus) { Add(t, plusminus); }
        public void method_remove(T t) { Remove(t); }
        public void method_clear() { Clear(); }

    	public int property_count { get { return Count; } }

		/// <summary>
		/// A key of type T is looked up by equality. An int or double is taken as a position, and a
		/// double is truncated, so 2.9 reads index 2. Out-of-range positions give null. Because the
		/// T check comes first, when T is int an int key is matched by value, not by position.
		/// </summary>
		public FItem subscript_get(object o_idx)
		{
			if (o_idx == null) return null;

			if (o_idx is T)
			    return this.Get((T) o_idx);

			if (o_idx is int)
			{
				int i = (int) o_idx;
				return (i >= 0 && i < Count) ? this[i] : null;
			}
			if (o_idx is double)
			{
				int i = (int) ((double) o_idx);

				return (i >= 0 && i < Count) ? this[i] : null;
			}

			// Any other key type is an error here rather than a null result.
			throw new Exception("invalid type passed to subscript_get of " + GetType().ToString() + ":" + o_idx.GetType());
			
		}

        public void RemoveAll(Predicate<T> cmp) 
        { 
            bool changed = false;
            // delete in reverse so a removal doesn't skip the item that follows it
            for (int i = _list.Count - 1; i >= 0; i--) 
            {
                if (cmp(_list[i].Item))
                {
                    _list.RemoveAt(i); 
                    changed = true;
                }
            }
            // Changed fires once for the whole batch, and only if at least one item was removed.
            if (changed)
	            OnChanged();
        }
        
        public void Clear()
        {
            _list.Clear();
            OnChanged();
        }
        
        /// <summary>
        /// Raised only by list-level edits. Changing an FItem's Item or flag does not raise it.
        /// </summary>
        public event System.DataSourceChangedDelegate Changed;

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this);
        }
        
        /// <summary>
        /// First throws when nothing matches, and the catch turns that into null.
        /// </summary>
        public FItem Get(T t)
        {
            try
            {
                return _list.First(x => x.Item.Equals(t));
            }
            catch 
            {
                return null;
            }
        }

        public FItem Get(Predicate<T> cmp)
        {
            try
            {
                return _list.First(x => cmp(x.Item));
            }
            catch 
            {
                return null;
            }
        }
        
        List<FItem> _list = new List<FItem>();
        ItemToStringCB _itemtostringcb;
        FormattedListItemToShowBoolCB _flistitemtoshowboolcb;
    
        /// <summary>
        /// Copied items start with no flag, and building the list never raises Changed. Without a
        /// text callback, items are shown through ToString.
        /// </summary>
        public FocusStrings(IEnumerable<T> copy = null, ItemToStringCB cb = null, FormattedListItemToShowBoolCB flistcb = null)
        {
            if (copy != null)
            {
                foreach (var item in copy)
                    _list.Add(new FItem(this) { Item = item });
            }
                
            if (cb == null)
                cb = delegate(T t) { return t.ToString(); };

            _itemtostringcb = cb;
            _flistitemtoshowboolcb = flistcb;
        }
        
        /// <summary>
        /// The data-source view returns the FItem wrapper, not the bare item.
        /// </summary>
        object System.IDataSource.this[int idx] { get { return _list[idx]; } }
        public FItem this[int idx] { get { return _list[idx]; } }
        public int Count { get { return _list.Count; } }

        /// <summary>
        /// Only items flagged true are collected. Items with no flag appear in neither this list
        /// nor MinusToArray.
        /// </summary>
        public IList<T> PlusToArray()
        {
            List<T> list = new List<T>();

            foreach (FItem kv in _list)
                if (kv.PlusMinusBool == true)
                    list.Add(kv.Item);

            return list;
        }

        public IList<T> MinusToArray()
        {
            var list = new List<T>();

            foreach (FItem kv in _list)
                if (kv.PlusMinusBool == false)
                    list.Add(kv.Item);

            return list;
        }

        
        /// <summary>
        /// Compares the two lists as multisets of (item, flag) pairs, ignoring order. Each match is
        /// taken out of the copy, so duplicates must match in count. Example: [a+, a+] against [a+,
        /// b] fails on the second a. The text and show callbacks are not compared.
        /// </summary>
        public bool IsSame(FocusStrings<T> o)
        {
	        List<FocusStrings<T>.FItem> lfitems = new List<FocusStrings<T>.FItem>(o._list);

	        foreach (FocusStrings<T>.FItem kv in _list)
	        {
		        bool found = false;
		        for (int fi = 0; fi < lfitems.Count; fi++)
		        {
			        FocusStrings<T>.FItem ofi = lfitems[fi];
			        if (kv.Item.Equals(ofi.Item) && kv.PlusMinusBool == ofi.PlusMinusBool)
			        {
				        lfitems.RemoveAt(fi);
				        found = true;
				        break;
			        }
		        }
		        // if we didn't find the item in o then they aren't the same
		        if (!found)
			        return false;
	        }

	        // at this point all items in _list have been accounted for and removed from the copied list
	        // so if there are any items left in the copied list we aren't the same
	        return lfitems.Count == 0;
        }
        
        
        
        
        /// <summary>
        /// One entry in the list. It keeps a reference to its parent so that flag changes can also
        /// notify the whole list.
        /// </summary>
        public class FItem
        {
			FocusStrings<T> _parent;
            T _item;
            bool? _plusminus;

            public FItem(FocusStrings<T> parent) { _parent = parent; }
            
            /// <summary>
            /// Setting Item notifies only this entry, while flag setters below notify the parent as
            /// well.
            /// </summary>
            public T Item { get { return _item; } set { _item = value; RootBase.Instance.NotifyChanged(this); } }
            public string PlusMinus 
            { 
                get 
                { 
                    if(_plusminus == true)  return "+"; 
                    if(_plusminus == false) return "-"; 
                    return null; 
                }
                // Any string other than "+" or "-", including null, clears the flag to none.
                set { if(value == "+") _plusminus = true; else if(value == "-") _plusminus = false; else _plusminus = null; RootBase.Instance.NotifyChanged(this); RootBase.Instance.NotifyChanged(_parent); }
            }

            internal bool? PlusMinusBool {  get { return _plusminus; } set { _plusminus = value; RootBase.Instance.NotifyChanged(this); RootBase.Instance.NotifyChanged(_parent); } }

            public T property_item { get { return Item; } set { Item = value; } }
            public string property_plus_minus { get { return PlusMinus; } set { PlusMinus = value; } }
        }
    }
}
