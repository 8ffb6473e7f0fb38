/*
 * Str is a named, script-declared string whose value comes from a property evaluated in a data
 * scope. Setting the name registers the object in the load context under that name. Dirty queues
 * the object with the engine once until Update runs. Update clears the property cache and notifies
 * the context only when the value itself changed.
 */
using Zendazo;
using System;

namespace QuameRio
{
	[ZendazoObject("string", Toplevel=true, ScopeNoDepsVariables=new string[] { "ctx" })]
	public class Str : IZendazoPropertyHost, IUpdatable
	{
		private LoadContext _loadcontext;
		private string _name;

		private Zendazo.IScope _datascope;

		private bool _dirty;
		private StringZendazoProperty _valueprop;

		[ZendazoConstructor]
		public Str(LoadContext loadcontext, Zendazo.IScope scope)
		{
			_loadcontext = loadcontext;
			_datascope = scope;
		}

		public LoadContext LoadContext { get { return _loadcontext; } }
		
		// The flag keeps repeated Dirty calls from adding the object to the engine's dirty list
		// more than once.
		public void Dirty()
		{
			if (_dirty) return;
			_dirty = true;
			_loadcontext.Engine.AddDirtyObject(this);
		}
		public bool IfDirtyDoClean()
		{
			if (_dirty) { _dirty = false; return true; }
			return false;
		}
		[ZendazoProperty("value", Required = true, Type=typeof(string))]
		public object __valueprop { set { _valueprop.Set(this, value); } }
		[ZendazoProperty("name", IsNameProperty = true, RegistryName="string", Required = true)]
		public string Name
		{
			get { return _name; }
			set
			{
				// The old name is unregistered before the new one is registered. On the first set
				// the old name is still null.
				_loadcontext.SetStr(_name, null);
				_name = value;
				_loadcontext.SetStr(_name, this);
			}
		}

		public void SetDataScope(Zendazo.IScope scope)
		{
			_datascope = scope;
		}

		public bool Update()
		{
			if(IfDirtyDoClean())
			{
				_valueprop.ClearCache();
				if(_valueprop.IfDirtyDoClean()) {
					_loadcontext.BrooContext.NotifyChanged(this);
				}
				return true;
			}
			return false;
		}

		public string property_value { get { return this.Value; } }
		public string constmethod_get_value(object o) { return this.GetValue(o); }

		public string Value { get { return _valueprop.Value; } }
		public string GetValue(Object o)
		{
			// This leaves "ctx" set in the shared scope, so later reads of Value also evaluate
			// against this object.
			_datascope.Set("ctx", o);
			_valueprop.ClearCache();
			return this.Value;
		}
	}
}
