using System;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// One entry of a drop-down, declared in markup (DropDownItem) or made from a data row
	/// (DropDownDataItem). Its bound properties are copied to the script-visible values on the
	/// engine's update pass, each change notifying the script context, as menu items do.
	/// </summary>
	public abstract class DropDownItemBase : IZendazoPropertyHost, IUpdatable, IDisposable
	{
		static readonly Random __random = new Random();

		bool _disposed, _dirty, _checked, _selected, _visible = true, _sensitive = true;
		string _text, _stylerefs, _language;
		object _data;
		readonly double _random;
		StringZendazoProperty _textprop;
		StringZendazoProperty _stylerefsprop;
		StringZendazoProperty _languageprop;
		ReferenceObjectZendazoProperty<object> _dataprop;
		BoolZendazoProperty _visibilityprop = new BoolZendazoProperty(true);
		BoolZendazoProperty _sensitivityprop = new BoolZendazoProperty(true);
		BoolZendazoProperty _selectedprop = new BoolZendazoProperty(false);
		/// <summary>Whether "checked" was ever assigned decides if the entry is a check item.</summary>
		BoolZendazoProperty _checkedprop = new BoolZendazoProperty(false);

		protected DropDownItemBase(LoadContext loadcontext)
		{
			LoadContext = loadcontext;
			_random = __random.NextDouble();
		}

		public LoadContext LoadContext { get; private set; }

		/// <summary>The drop-down the item belongs to, set when it is added.</summary>
		public DropDown DropDown { get; set; }

		/// <summary>True for items declared in markup, false for items made from data rows.</summary>
		public bool Explicit { get; set; }

		public void Dirty()
		{
			if (!_dirty) {
				_dirty = true;
				LoadContext.Engine.AddDirtyObject(this);
			}
		}

		public bool IfDirtyDoClean()
		{
			if (_dirty) {
				_dirty = false;
				return true;
			}
			return false;
		}

		[ZendazoProperty("name", IsNameProperty = true)]
		public string Name { get; set; }

		[ZendazoProperty("automationid")]
		public string AutomationId { get; set; }
		public string property_automationid { get { return AutomationId; } }

		[ZendazoProperty("allcaps")]
		public bool AllCaps { get; set; }
		public bool property_allcaps { get { return AllCaps; } }

		[ZendazoProperty("text", Type = typeof(string))]
		public object __textprop { set { _textprop.Set(this, value); } }
		public string property_text { get { return _text; } }

		[ZendazoProperty("stylerefs", Type = typeof(string))]
		public object __stylerefsprop { set { _stylerefsprop.Set(this, value); } }
		public string property_stylerefs { get { return _stylerefs; } }

		[ZendazoProperty("language", Type = typeof(string))]
		public object __languageprop { set { _languageprop.Set(this, value); } }
		public string property_language { get { return _language; } }

		[ZendazoProperty("data", Type = typeof(object))]
		public object __dataprop { set { _dataprop.Set(this, value); } }
		public object property_data { get { return _data; } }

		[ZendazoProperty("visibility", Type = typeof(bool))]
		public object __visibility_prop { set { _visibilityprop.Set(this, value); } }
		public bool property_visible { get { return _visible; } }

		[ZendazoProperty("sensitivity", Type = typeof(bool))]
		public object __sensitivity_prop { set { _sensitivityprop.Set(this, value); } }
		public bool property_sensitive { get { return _sensitive; } }

		[ZendazoProperty("selected", Type = typeof(bool))]
		public object __selected_prop { set { _selectedprop.Set(this, value); } }
		public bool property_selected { get { return _selected; } }

		[ZendazoProperty("checked", Type = typeof(bool))]
		public object __checked_prop { set { _checkedprop.Set(this, value); } }
		public bool property_checked { get { return _checked; } }
		public bool property_is_checked_item { get { return _checkedprop.IsSet; } }

		/// <summary>Whether the drop-down currently shows this item as its selection.</summary>
		public bool property_is_selected_item { get { return DropDown != null && DropDown.property_selected_item == this; } }

		/// <summary>A number in [0, 1) drawn once per item.</summary>
		public double property_random { get { return _random; } }

		[ZendazoProperty("click", IsClickAction = true)]
		public IAction Click { get; set; }
		public bool property_has_action { get { return Click != null; } }

		/// <summary>Runs the item's click action, with this item as the sender of its args.</summary>
		public void method_run_action()
		{
			if (Click != null) {
				var scope = Click.CreateScope();
				scope.Set("args", new uieventargs(null, this));
				scope.Run();
			}
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			_textprop.Dispose();
			_stylerefsprop.Dispose();
			_languageprop.Dispose();
			_dataprop.Dispose();
			_visibilityprop.Dispose();
			_sensitivityprop.Dispose();
			_selectedprop.Dispose();
			_checkedprop.Dispose();
		}

		public bool Update()
		{
			if (_disposed)
				return false;
			if (!IfDirtyDoClean())
				return false;
			var changed = false;
			if (_textprop.IfDirtyDoClean()) { _text = _textprop.Value; changed = true; }
			if (_stylerefsprop.IfDirtyDoClean()) { _stylerefs = _stylerefsprop.Value; changed = true; }
			if (_languageprop.IfDirtyDoClean()) { _language = _languageprop.Value; changed = true; }
			if (_dataprop.IfDirtyDoClean()) { _data = _dataprop.Value; changed = true; }
			if (_visibilityprop.IfDirtyDoClean()) { _visible = _visibilityprop.Value; changed = true; }
			if (_sensitivityprop.IfDirtyDoClean()) { _sensitive = _sensitivityprop.Value; changed = true; }
			if (_selectedprop.IfDirtyDoClean()) { _selected = _selectedprop.Value; changed = true; }
			if (_checkedprop.IfDirtyDoClean()) { _checked = _checkedprop.Value; changed = true; }
			if (changed)
				LoadContext.BrooContext.NotifyChanged(this);
			return true;
		}
	}
}
