/*
 * Holds a SizeF property as either a fixed value or an equation wrapped in EquationDirtyHelper.
 * Set records the new source, marks it dirty and notifies the host. IfDirtyDoClean re-evaluates a
 * dirty equation and reports whether the value changed. Value evaluates lazily and caches the
 * result in _static until the cache flag is cleared.
 */
using System;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// SizeF property holding either a fixed value or an equation. Set and re-evaluation report a
	/// change only when the value actually differs.
	/// </summary>
	public struct SizeFZendazoProperty : IDisposable
	{
		public SizeFZendazoProperty(SizeF defval)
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

		public SizeF Value
		{
			get
			{
				if (null == _eq || 1 == _iscached)
				{
					return _static;
				}
				_iscached = 1;
				// The evaluated result overwrites _static, so the same field serves as both the
				// fixed value and the equation cache.
				return _static = (SizeF)_eq.Equation.GetObjectValue();
			}
		}

		public bool IfDirtyDoClean()
		{
			// A pending dirty flag clears the cache first, so the next Value read re-evaluates.
			if (_isdirty != 0) {
				_iscached = 0;
			}
			if (!EquationDirtyHelperBase<IZendazoPropertyHost>.IfDirtyDoClean<IZendazoPropertyHost>(_eq, ref _isdirty))
			{
				return false;
			}
			if (null == _eq)
			{
				// With no equation, the dirty flag came from Set changing the fixed value, so a
				// change is reported without evaluating.
				return true;
			}
			var v = (SizeF)_eq.Equation.GetObjectValue();
			// Equality is checked only against a value cached from an earlier evaluation.
			if (0 != _iscached && _static.Equals(v))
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
				// A new equation always counts as a change, because its value is unknown until
				// evaluated.
				dirty = true;
				_eq = new EquationDirtyHelper(host, (IEquation)o);
			}
			else if (o is SizeF)
			{
				var n = (SizeF)o;
				if (!_static.Equals(n))
				{
					dirty = true;
					_static = n;
				}
			}
			else
			{
				throw new Exception("object passed is invalid: " + (o == null ? "null" : o.GetType().ToString()));
			}
			if (dirty)
			{
				_isset = (_isdirty = 1);
				_iscached = 0;
				host.Dirty();
			}
		}

		private SizeF _static;
		private byte _isdirty;
		private byte _isset;
		private byte _iscached;
		private EquationDirtyHelper _eq;
	}
}
