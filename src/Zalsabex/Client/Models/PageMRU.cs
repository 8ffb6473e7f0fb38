/*
 * Keeps the most recently used page numbers in a fixed-capacity list and reports which page is
 * evicted when a new page arrives and the list is full. Also declares the contract for browsers
 * whose selection and navigation can run asynchronously.
 */
using System;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// Three arrays form a doubly linked list over depth slots: _first is the most recent, _last
	/// the least recent, and -1 ends a chain.
	/// </summary>
	public class PageMRU
	{
		int _depth;
		int _count;
		int[] _values;
		int[] _next, _prev;
		int _first = -1, _last = -1;
		public PageMRU (int depth)
		{
			_depth  = depth;
			_values = new int[depth];
			_next   = new int[depth];
			_prev   = new int[depth];
		}
		
		/// <summary>
		/// Unlinks the slot and relinks it at the head; a slot already at the head is left as is.
		/// </summary>
		void _MoveToFront (int index)
		{
			if (index!=_first) 
			{
				int pred = _prev [index];
				int succ = _next [index];
				if (pred==-1) throw new InvalidOperationException ();
				_next [pred] = succ;
				if (succ==-1)
				{
					_last = pred;
				}
				else
				{
					_prev[succ] = pred;
				}
				_prev [_first] = index;
				_next [index]  = _first;
				_prev [index]  = -1;
				_first         = index;
			}
		}
		
		/// <summary>
		/// Returns true only when a page was evicted; otherwise ejected_pagen is 0, so the return
		/// value must be checked. For depth 2, using pages 1, 2, 3 evicts 1, and 3 reuses its slot.
		/// </summary>
		public            bool UsePage (int pagen, out int ejected_pagen)
		{
			ejected_pagen = 0;
			for (int idx=_first; idx!=-1; idx=_next[idx])
			{
				if (_values[idx]==pagen)
				{
					_MoveToFront (idx);
					return false;
				}
			}
			
			if (_count==_depth)
			{
				ejected_pagen = _values [_last];
				_values [_last] = pagen;
				_MoveToFront (_last);
				return true;
			}
			else
			{
				// While filling, the next free slot is always _count, because slots are used in
				// order and are never freed.
				_values[_count] = pagen;
				if (_count==0)
				{
					_first = _last = 0;
					_next[0] = _prev[0] = -1;
				}
				else
				{
					_next[_count] = _first;
					_prev[_count] = -1;
					_prev [_first] = _count;
					_first = _count;
				}
				_count++;
				return false;
			}
		}
	}

public abstract class VirtualBrowserBase
{
	public abstract          int                                   Count              { get; }
	public abstract          int                                   SelectedCount      { get; }
    /// <summary>
    /// The getter is true for an empty list; the setter dispatches to SelectAll or SelectNone.
    /// </summary>
    public bool              AllSelected { get { return this.Count == this.SelectedCount; } set { if (value) this.SelectAll (); else this.SelectNone (); } }
	public abstract          bool                                  Loading            { get; }
	public abstract          int                                   LoadingTimeMs      { get; }
	public abstract          Status                                Error              { get; }
	public abstract          bool                                  IsCustom           { get; protected set; }

	public abstract IDataSource                                    Items              { get; }
	public abstract DataList<VirtualQuerySection>                  Sections           { get; }
	
	public          abstract void                                   AsyncSelectAll     (Action cb);
	public          abstract void                                   AsyncSelectNone    (Action cb);
	public          abstract void                                   AsyncSelectRange   (object e1, object e2, bool val, Action                 cb);
	public          abstract void                                   AsyncSelectToggle  (object e,                            bool isrange, Action cb);
	public          abstract void                                   SelectAll          ();
	public          abstract void                                   SelectNone         ();
	public          abstract void                                   SelectRange        (object e1, object e2, bool val);
	public          abstract void                                   SelectToggle       (object e,                            bool isrange);
	
	public          abstract void                                   Refresh            ();
	public          abstract void                                   JumpTo            (IJumpTo list, string s, Action<int> cb);
	public          abstract void                                   AlphaNavGetList   (      string s, Action<AlphaNavResponse> cb);
	public          abstract void                                   AlphaNavJumpTo    (      string s, Action<int> cb);
	public          abstract void                                   Discard            ();
}
}
