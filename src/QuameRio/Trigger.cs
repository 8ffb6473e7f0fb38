/*
 * Trigger watches up to ten values and runs one action when any of them changes. Dirty queues the
 * trigger with the engine once. The engine later calls Update, which clears the flag and checks
 * each slot's own dirty flag. It compares the slot's new value with the last value it stored,
 * writing the old value of each changed slot into a single scope of Action. It then runs that
 * scope. Each slot keeps its last value and a first-time flag between updates, and Dispose stops
 * all later updates.
 */
using Zendazo;
using System;

namespace QuameRio
{
	/// <summary>
	/// Runs Action whenever any of its ten watched values changes.
	/// </summary>
	[ZendazoObject("trigger", Toplevel=true, InstantiationBehavior=InstantiationBehavior.Lazy)]
	public class Trigger : IZendazoPropertyHost, IUpdatable
	{
		private LoadContext _loadcontext;
		private bool _dirty;
		/// <summary>
		/// _cacheN holds the value slot N had when it last counted as changed. _valuesetN tells
		/// whether that has happened yet. Without this flag, a first value of null would match the
		/// empty cache under _eq and never fire.
		/// </summary>
		private object _cache1;
		private bool _valueset1;
		private object _cache2;
		private bool _valueset2;
		private object _cache3;
		private bool _valueset3;
		private object _cache4;
		private bool _valueset4;
		private object _cache5;
		private bool _valueset5;
		private object _cache6;
		private bool _valueset6;
		private object _cache7;
		private bool _valueset7;
		private object _cache8;
		private bool _valueset8;
		private object _cache9;
		private bool _valueset9;
		private object _cache10;
		private bool _valueset10;
/// <summary>
/// Update reads each slot through its own dirty flag and its Value. The matching __valuepropN
/// setter passes the bound value to Set.
/// </summary>
private ReferenceObjectZendazoProperty<Object> _valueprop1;
private ReferenceObjectZendazoProperty<Object> _valueprop2;
private ReferenceObjectZendazoProperty<Object> _valueprop3;
private ReferenceObjectZendazoProperty<Object> _valueprop4;
private ReferenceObjectZendazoProperty<Object> _valueprop5;
private ReferenceObjectZendazoProperty<Object> _valueprop6;
private ReferenceObjectZendazoProperty<Object> _valueprop7;
private ReferenceObjectZendazoProperty<Object> _valueprop8;
private ReferenceObjectZendazoProperty<Object> _valueprop9;
private ReferenceObjectZendazoProperty<Object> _valueprop10;
		/// <summary>
		/// Update checks this before anything else, so a trigger that is still queued with the
		/// engine after Dispose does nothing when it is updated.
		/// </summary>
		private bool _disposed;

		[ZendazoConstructor]
		public Trigger(LoadContext loadcontext)
		{
			_loadcontext = loadcontext;
		}

		public Engine Engine { get { return _loadcontext.Engine; } }
		public LoadContext LoadContext { get { return _loadcontext; } }

		public void Dirty()
		{
			// The object is queued with the engine only once until Update clears the flag.
			if(_dirty) return;
			_dirty = true;
			_loadcontext.Engine.AddDirtyObject(this);
		}
		public bool IfDirtyDoClean()
		{
			// Update clears the flag before it processes the slots and runs Action. If a Dirty
			// call happens while Action runs, the trigger is queued again for a later update
			// rather than being dropped.
			if(_dirty){ _dirty=false; return true;}
			return false;
		}
		/// <summary>
		/// The name is a plain auto property; this class does not add it to any registry.
		/// </summary>
		[ZendazoProperty("name", IsNameProperty = true)]
		public string Name { get; set; }
		/// <summary>
		/// The first slot is exposed as "value", not "value1", so its old value is written as
		/// "oldvalue" without a number.
		/// </summary>
		[ZendazoProperty("value", Type=typeof(Object))]
		public Object __valueprop1 { set { _valueprop1.Set(this, value); } }
		[ZendazoProperty("value2", Type=typeof(Object))]
		public Object __valueprop2 { set { _valueprop2.Set(this, value); } }
		[ZendazoProperty("value3", Type=typeof(Object))]
		public Object __valueprop3 { set { _valueprop3.Set(this, value); } }
		[ZendazoProperty("value4", Type=typeof(Object))]
		public Object __valueprop4 { set { _valueprop4.Set(this, value); } }
		[ZendazoProperty("value5", Type=typeof(Object))]
		public Object __valueprop5 { set { _valueprop5.Set(this, value); } }
		[ZendazoProperty("value6", Type=typeof(Object))]
		public Object __valueprop6 { set { _valueprop6.Set(this, value); } }
		[ZendazoProperty("value7", Type=typeof(Object))]
		public Object __valueprop7 { set { _valueprop7.Set(this, value); } }
		[ZendazoProperty("value8", Type=typeof(Object))]
		public Object __valueprop8 { set { _valueprop8.Set(this, value); } }
		[ZendazoProperty("value9", Type=typeof(Object))]
		public Object __valueprop9 { set { _valueprop9.Set(this, value); } }
		[ZendazoProperty("value10", Type=typeof(Object))]
		public Object __valueprop10 { set { _valueprop10.Set(this, value); } }
		/// <summary>
		/// After disposal Update does nothing and returns false.
		/// </summary>
		public void Dispose()
		{
			// The flag is set before the properties are disposed.
			_disposed = true;
			_valueprop1.Dispose();
			_valueprop2.Dispose();
			_valueprop3.Dispose();
			_valueprop4.Dispose();
			_valueprop5.Dispose();
			_valueprop6.Dispose();
			_valueprop7.Dispose();
			_valueprop8.Dispose();
			_valueprop9.Dispose();
			_valueprop10.Dispose();
		}

		/// <summary>
		/// Returns true when the trigger was dirty, even if no watched value really changed. At
		/// most one scope is created, and Action runs at most once per update, however many slots
		/// changed.
		/// </summary>
		public bool Update()
		{
			if(_disposed) return false;
			if(IfDirtyDoClean())
			{
				IRunnableScope scope = null;
				// The slot's dirty flag is cleared whether or not its value changed. For example,
				// if a slot holding 5 comes back as 5, its flag is cleared, nothing is written to
				// the scope, and no scope is created just for that slot.
				if (_valueprop1.IfDirtyDoClean()) {
					Object v = _valueprop1.Value;
					// Only slots that are both dirty and changed appear in the scope, as
					// "oldvalueN". Slots that did not change are left unset in that run.
					if (!_valueset1 || !_eq(v, _cache1)) {
						_valueset1 = true;
						if (scope == null) scope = this.Action.CreateScope();
						// On the first firing the old value is null, because the cache has not
						// been filled yet.
						scope.Set("oldvalue", _cache1);
						_cache1 = v;
					}
				}
				if (_valueprop2.IfDirtyDoClean()) {
					Object v = _valueprop2.Value;
					if (!_valueset2 || !_eq(v, _cache2)) {
						_valueset2 = true;
						if (scope == null) scope = this.Action.CreateScope();
						scope.Set("oldvalue2", _cache2);
						_cache2 = v;
					}
				}
				if (_valueprop3.IfDirtyDoClean()) {
					Object v = _valueprop3.Value;
					if (!_valueset3 || !_eq(v, _cache3)) {
						_valueset3 = true;
						if (scope == null) scope = this.Action.CreateScope();
						scope.Set("oldvalue3", _cache3);
						_cache3 = v;
					}
				}
				if (_valueprop4.IfDirtyDoClean()) {
					Object v = _valueprop4.Value;
					if (!_valueset4 || !_eq(v, _cache4)) {
						_valueset4 = true;
						if (scope == null) scope = this.Action.CreateScope();
						scope.Set("oldvalue4", _cache4);
						_cache4 = v;
					}
				}
				if (_valueprop5.IfDirtyDoClean()) {
					Object v = _valueprop5.Value;
					if (!_valueset5 || !_eq(v, _cache5)) {
						_valueset5 = true;
						if (scope == null) scope = this.Action.CreateScope();
						scope.Set("oldvalue5", _cache5);
						_cache5 = v;
					}
				}
				if (_valueprop6.IfDirtyDoClean()) {
					Object v = _valueprop6.Value;
					if (!_valueset6 || !_eq(v, _cache6)) {
						_valueset6 = true;
						if (scope == null) scope = this.Action.CreateScope();
						scope.Set("oldvalue6", _cache6);
						_cache6 = v;
					}
				}
				if (_valueprop7.IfDirtyDoClean()) {
					Object v = _valueprop7.Value;
					if (!_valueset7 || !_eq(v, _cache7)) {
						_valueset7 = true;
						if (scope == null) scope = this.Action.CreateScope();
						scope.Set("oldvalue7", _cache7);
						_cache7 = v;
					}
				}
				if (_valueprop8.IfDirtyDoClean()) {
					Object v = _valueprop8.Value;
					if (!_valueset8 || !_eq(v, _cache8)) {
						_valueset8 = true;
						if (scope == null) scope = this.Action.CreateScope();
						scope.Set("oldvalue8", _cache8);
						_cache8 = v;
					}
				}
				if (_valueprop9.IfDirtyDoClean()) {
					Object v = _valueprop9.Value;
					if (!_valueset9 || !_eq(v, _cache9)) {
						_valueset9 = true;
						if (scope == null) scope = this.Action.CreateScope();
						scope.Set("oldvalue9", _cache9);
						_cache9 = v;
					}
				}
				if (_valueprop10.IfDirtyDoClean()) {
					Object v = _valueprop10.Value;
					if (!_valueset10 || !_eq(v, _cache10)) {
						_valueset10 = true;
						if (scope == null) scope = this.Action.CreateScope();
						scope.Set("oldvalue10", _cache10);
						_cache10 = v;
					}
				}
				// The scope is still null when no dirty slot changed. In that case Action does not
				// run, but Update still returns true because the trigger was dirty.
				if(scope != null) {
					scope.Run();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Byte arrays are compared by content, so a new array holding the same bytes does not
		/// fire. All other types use Object.Equals.
		/// </summary>
		private bool _eq(Object a, Object b)
		{
			// When either value is null, the comparison falls through to Object.Equals, which is
			// true only if both are null. For example, {1,2} and {1,2} compare equal, while {1,2}
			// and {1,2,3} fail on length before any byte is read.
			if(a!=null && b!=null &&
					a is byte[] && b is byte[])
			{
				var ab = (byte[])a;
				var bb = (byte[])b;
				if(ab.Length != bb.Length) return false;
				for(int i=0; i < ab.Length; i++)
					if(ab[i] != bb[i])
						return false;
				return true;
			}
			return Object.Equals(a, b);
		}

		/// <summary>
		/// Update touches Action only through CreateScope, and only once at least one slot has
		/// changed. A trigger whose slots never change never reads it.
		/// </summary>
		[ZendazoProperty("action", Required = true)]
		public IAction Action { get; set; }
	}
}
