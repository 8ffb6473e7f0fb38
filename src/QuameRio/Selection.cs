/*
 * Keeps a set of selected objects that all share one type string, and notifies the load context's
 * BrooContext whenever an add, remove or clear happens. Adding an object with a different type
 * first clears the whole set, so the selection never mixes types. Toggle builds on Contains,
 * Remove and Add. The subscript_, property_ and method_ members only forward to these core methods
 * or expose the count, type and first entry.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using LevelDb;

using Newtonsoft.Json;

using Zendazo;
using Base;
using System;

namespace QuameRio
{
	[ZendazoObject]
	public class Selection : IEnumerable
	{
		LoadContext _loadcontext;
		/// <summary>
		/// Keyed by the object itself, compared by reference in by-reference mode and by Equals
		/// otherwise.
		/// </summary>
		Dictionary<object,object> _selection;
		object _lastobj = null;
		string _type;

		[ZendazoConstructor]
		public Selection(LoadContext loadcontext,bool byref=true)
		{
			_loadcontext=loadcontext;
			// In the default by-reference mode, two distinct objects that compare Equal are both
			// kept. With byref false, adding the second one overwrites the first.
			_selection = new Dictionary<object,object>(byref ? (IEqualityComparer<object>)new ReferenceEqualityComparer<object>() : EqualityComparer<object>.Default);
		}

		public object LastObject
		{
			get { return _lastobj; }
			set { _lastobj = value; }
		}

		public void Toggle(object o,string type)
		{
			// When the type differs, Add clears everything and starts a new selection holding only
			// o.
			if (_type==type && Contains(o))
				Remove(o);
			else
				Add(o,type);
		}
		
		public void Add(object o,string type)
		{
			// A type change clears even for a null object; the early return below then leaves
			// _type null, because Clear reset it.
			if (_type != type)
				Clear();
			if (o == null)
				return;
			// The key is stored as its own value, so enumeration yields the selected objects
			// themselves.
			_selection[o] = o;
			_loadcontext.BrooContext.NotifyChanged(this);
			_type=type;
		}

		public bool Contains(object o)
		{
			if (o==null)
				return false;
			return _selection.ContainsKey(o);
		}

		public void Remove(object o)
		{
			if (o==null)
				return;
			_selection.Remove(o);
			_loadcontext.BrooContext.NotifyChanged(this);
		}

		public void Clear()
		{
			_selection.Clear();
			// Clearing also forgets LastObject, even though Remove leaves it alone.
			_lastobj=null;
			_loadcontext.BrooContext.NotifyChanged(this);
			_type=null;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _selection.Values.GetEnumerator();
		}

		// This is needed to make Selection a "collection". It is used internally
		public bool subscript_get(object o)
		{
			return Contains(o);
		}
	
		// These are here so na Broo will be able to call these directly

		public int property_count
		{
			get { return _selection.Count; }
		}

		public string property_type
		{
			get { return _type; }
		}

		public void method_clear()
		{
			Clear();
		}

		public void method_add(object o,string type)
		{
			Add(o,type);
		}

		public void method_add(object o)
		{
			Add(o,null);
		}

		public void method_remove(object o) 
		{
			Remove(o);
		}

		public object property_first
		{
			// Returns whichever entry the dictionary enumerates first, or null when the selection
			// is empty.
			get { return _selection.Count==0 ? null: _selection.First().Value; }
		}
	}
}
