using System;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// Text property holding either a fixed string or an equation. Set and re-evaluation report a
	/// change only when the string differs; null is a valid value.
	/// </summary>
	public struct StringZendazoProperty : IDisposable
	{
		public StringZendazoProperty(string defval)
		{
			_eq = null;
			_static = defval;
			_isdirty = 0;
			_isset = 0;
			_iscached = 0;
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

		public string Value
		{
			get
			{
				if (null == _eq || 1 == _iscached)
				{
					return _static;
				}
				_iscached = 1;
				return _static = _eq.Equation.GetStringValue();
			}
		}

		public void ClearCache()
		{
			_iscached = 0;
		}

		public bool IfDirtyDoClean()
		{
			if (_isdirty != 0) {
				_iscached = 0;
			}
			if (!EquationDirtyHelperBase<IZendazoPropertyHost>.IfDirtyDoClean<IZendazoPropertyHost>(_eq, ref _isdirty))
			{
				return false;
			}
			if (null == _eq)
			{
				return true;
			}
			var v = _eq.Equation.GetStringValue();
			// Equality is checked only against a value cached from an earlier evaluation.
			if (0 != _iscached && _static == v)
			{
				return false;
			}
			_iscached = 1;
			_static = v;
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
				_iscached = 0;
				host.Dirty();
			}
		}

		private string _static;
		private byte _isdirty;
		private byte _isset;
		private byte _iscached;
		private EquationDirtyHelper _eq;
	}
}
