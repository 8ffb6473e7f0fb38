/*
 * Holds a plain value of type T that cannot be bound to an equation. Set stores a changed value
 * and notifies the host, and IfDirtyDoClean reports that change once.
 */
using System;

namespace QuameRio
{
	public struct NoEquationZendazoProperty<T> : IDisposable
	{
		public NoEquationZendazoProperty(T defval)
		{
			_static = defval;
			_isdirty = 0;
			_isset = 0;
		}

		public void Dispose()
		{
		}

		public T Value
		{
			get
			{
				return _static;
			}
		}

		public bool IsSet
		{
			get
			{
				return 0 != _isset;
			}
		}

		/// <summary>
		/// The first call clears the flag, so a second call returns false until Set stores a new
		/// value.
		/// </summary>
		public bool IfDirtyDoClean()
		{
			if (_isdirty != 0)
			{
				_isdirty = 0;
				return true;
			}
			return false;
		}

		public void Set(IZendazoPropertyHost host, object o)
		{
			var dirty = false;
			if (o is T)
			{
				var n = (T)o;
				// Equal values are ignored. If _static holds 5, Set(host, 5) leaves the flags
				// alone and skips host.Dirty().
				if (!(_static?.Equals(n) ?? (n == null)))
				{
					dirty = true;
					_static = (T)o;
				}
			}
			else if (null == o)
			{
				throw new Exception("object passed is null");
			}
			else
			{
				throw new Exception("object passed is invalid: " + o.GetType());
			}
			if (dirty)
			{
				_isset = (_isdirty = 1);
				host.Dirty();
			}
		}

		private T _static;
		private byte _isdirty;
		private byte _isset;
	}
}
