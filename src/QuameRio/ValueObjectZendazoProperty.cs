/*
 * Holds a reference-type property value that is either a fixed object or an attached equation's
 * result, and compares values with Equals so unchanged values cause no notification. Set marks the
 * property dirty and calls host.Dirty() only on a change, and an attached equation always counts
 * as one. IfDirtyDoClean re-evaluates the equation and returns false when the cached object equals
 * the new result. Value evaluates lazily on first read.
 */
using System;
using Zendazo;

namespace QuameRio
{
	public struct ValueObjectZendazoProperty<T> : IDisposable where T : class
	{
		public ValueObjectZendazoProperty(T defval)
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

		public T Value
		{
			get
			{
				if (null == _eq || 1 == _iscached)
				{
					return _static;
				}
				_iscached = 1;
				return _static = (T)_eq.Equation.GetObjectValue();
			}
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
			// This cast is not wrapped, so a result that is not a T throws the runtime's
			// InvalidCastException. A null result casts to null.
			var o = (T)_eq.Equation.GetObjectValue();
			if (0 != _iscached)
			{
				if (_static == null && o == null)
					return false;
				else if (_static != null && _static.Equals(o))
					return false;
			}
			_iscached = 1;
			_static = o;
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
			else if (o is T)
			{
				var n = (T)o;
				// When the stored value is null the expression is null, which is not true, so any
				// non-null input counts as a change.
				if (_static?.Equals(n) != true)
				{
					dirty = true;
					_static = (T)o;
				}
			}
			else if (null == o)
			{
				if (_static != null)
				{
					dirty = true;
					_static = default(T);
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

		private T _static;
		private byte _isdirty;
		private byte _isset;
		private byte _iscached;
		private EquationDirtyHelper _eq;
	}
}
