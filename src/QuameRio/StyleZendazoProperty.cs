using System;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// A widget's "stylerefs": a space-separated list of style names, fixed or from an equation,
	/// and the StyleLookup it resolves to for the widget (inline style, the named styles, then the
	/// widget type's default). The lookup is resolved again whenever the names change or the
	/// widget forces it, e.g. after a state change.
	/// </summary>
	public struct StyleZendazoProperty : IDisposable
	{
		public StyleZendazoProperty(Widget widget, string widgettype, string defaultstyles)
		{
			_widget = widget;
			_widgettype = widgettype;
			_eq = null;
			_static = defaultstyles;
			_lookup = null;
			_isdirty = 0;
			_isset = 0;
		}

		public void Dispose()
		{
			if (null != _eq)
			{
				_eq.Dispose();
			}
		}

		public bool IsSet
		{
			get
			{
				return 0 != _isset;
			}
		}

		public StyleLookup Value
		{
			get
			{
				if (null == _lookup)
				{
					_lookup = Style.GetStyles(_widget, _widgettype, Names());
				}
				return _lookup;
			}
		}

		/// <summary>Makes the next IfDirtyDoClean resolve the lookup again and report a change.</summary>
		public void ForceDirty(IZendazoPropertyHost host)
		{
			_isdirty = 1;
			_lookup = null;
			host.Dirty();
		}

		public bool IfDirtyDoClean()
		{
			if (!EquationDirtyHelperBase<IZendazoPropertyHost>.IfDirtyDoClean<IZendazoPropertyHost>(_eq, ref _isdirty))
			{
				return false;
			}
			_lookup = Style.GetStyles(_widget, _widgettype, Names());
			return true;
		}

		public void Set(IZendazoPropertyHost host, object o)
		{
			if (null != _eq)
			{
				_eq.Uninitialize();
				_eq = null;
			}

			var dirty = false;
			if (o is IEquation)
			{
				dirty = true;
				_eq = new EquationDirtyHelper(host, (IEquation)o);
			}
			else if (o is string || null == o)
			{
				var v = (string)o;
				if (!(_static == v))
				{
					dirty = true;
					_static = v;
				}
			}
			else
			{
				throw new Exception("object passed is invalid: " + o.GetType());
			}
			if (dirty)
			{
				_isset = (_isdirty = 1);
				_lookup = null;
				host.Dirty();
			}
		}

		private string Names()
		{
			return null == _eq ? _static : _eq.Equation.GetStringValue();
		}

		private readonly Widget _widget;
		private readonly string _widgettype;
		private string _static;
		private StyleLookup _lookup;
		private byte _isdirty;
		private byte _isset;
		private EquationDirtyHelper _eq;
	}
}
