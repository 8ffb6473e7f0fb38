using System;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// Reference-typed property holding either a fixed object or an equation. A change is reported
	/// only when a different instance is set or evaluated; equal but distinct objects count as a
	/// change.
	/// </summary>
	public struct ReferenceObjectZendazoProperty<T> : IDisposable where T : class
	{
		public ReferenceObjectZendazoProperty(T defval)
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

		public void ClearCache()
		{
			_iscached = 0;
		}

		/// <summary>
		/// Marks the property dirty so the next IfDirtyDoClean reports a change and re-evaluates.
		/// </summary>
		public void ForceDirty(IZendazoPropertyHost host)
		{
			_isdirty = 1;
			_iscached = 0;
			host.Dirty();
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
			var v = (T)_eq.Equation.GetObjectValue();
			// Equality is checked only against a value cached from an earlier evaluation.
			if (0 != _iscached && ReferenceEquals(_static, v))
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
			else if (o is T || null == o)
			{
				var v = (T)o;
				if (!(ReferenceEquals(_static, v)))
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

		private T _static;
		private byte _isdirty;
		private byte _isset;
		private byte _iscached;
		private EquationDirtyHelper _eq;
	}
}
