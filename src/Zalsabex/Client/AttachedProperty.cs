/*
 * Attaches a value of type VALUE to any OWNER object without changing the owner's class. Values
 * live in a ConditionalWeakTable, so an entry lasts only as long as its owner is reachable. Get
 * creates a default the first time an owner is read, and Set replaces the value and raises
 * Changed.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zalsabex.Client
{
    public class AttachedProperty<OWNER, VALUE> where OWNER : class
    {
		ConditionalWeakTable<OWNER, object> _table = new ConditionalWeakTable<OWNER, object>();
		Func<OWNER, VALUE> _getdefault;
		
		public event Action<OWNER> Changed;
		
		/// <summary>
		/// The default callback is required and is called at most once per owner, on the first Get
		/// that finds no entry.
		/// </summary>
		public AttachedProperty(Func<OWNER, VALUE> cb_getdefault)
		{
			ArgumentNullException.ThrowIfNull(cb_getdefault, nameof(cb_getdefault));
			_getdefault = cb_getdefault;
		}
		
	    public VALUE Get(OWNER o)
	    {
			if (_getdefault == null) return (VALUE)_table.GetOrCreateValue(o);

			// GetValue stores the callback's result, so later reads return that same stored value
			// until Set replaces it.
			return (VALUE)_table.GetValue(o, _ => _getdefault(o));
	    }
	    
	    public void Set(OWNER o, VALUE v)
    	{
	        // ConditionalWeakTable.Add throws if the key already exists, so any old entry is
	        // removed first.
	        _table.Remove(o);
	        _table.Add(o, v);
	        
	        // Changed fires on every Set, even when the value is unchanged, but never when Get
	        // creates a default.
	        if(Changed != null) Changed(o);
	    }
    }
}
