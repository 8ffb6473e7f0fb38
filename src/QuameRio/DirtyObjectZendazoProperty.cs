/*
 * Holds a reference-type property value that is either a fixed object or the result of an attached
 * equation. Set stores the input, marks the property set and dirty, and calls host.Dirty().
 * IfDirtyDoClean later re-evaluates any equation and caches its result. Value returns the cached
 * or fixed object and evaluates the equation only when no result is cached.
 */
using System;
using System.Runtime.CompilerServices;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// This is a mutable struct, so it must be used through its stored field. Value and
	/// IfDirtyDoClean write fields, so calling them on a copy loses the cache and the flags.
	/// </summary>
	public struct DirtyObjectZendazoProperty<T> : IDisposable where T : class
	{
		public DirtyObjectZendazoProperty(T defval)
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

		public void ClearCache() {
			_iscached = 0;
		}

		public T Value
		{
			get
			{
				if (null == _eq || 1 == _iscached) {
					return _static;
				}
				_iscached = 1;
				T value;
				try {
					value = (T)_eq.Equation.GetObjectValue();
					_static = value;
				} catch {
					throw new Exception($"Failed to convert the value of this equation ({(_eq.Equation.GetObjectValue()).GetType()}) to type {typeof(T)}");
				}
				return value;
			}
		}

		/// <summary>
		/// Unlike the gravity and value variants, this returns true after any successful
		/// re-evaluation, without comparing the result to the old value.
		/// </summary>
		public bool IfDirtyDoClean()
		{
			if (_isdirty != 0) {
				_iscached = 0;
			}
			// The dirty flag is passed by reference so the helper can update it. A false result
			// ends the call with no re-evaluation.
			if (!EquationDirtyHelperBase<IZendazoPropertyHost>.IfDirtyDoClean<IZendazoPropertyHost>(_eq, ref _isdirty))
			{
				return false;
			}
			if (null == _eq)
			{
				return true;
			}
			T newValue;
			try {
				newValue = (T)_eq.Equation.GetObjectValue();
			} catch (Exception e) {
				throw new Exception($"Failed to convert the value of this equation ({(_eq.Equation.GetObjectValue()).GetType()}) to type {typeof(T)}", e);
			}
			_iscached = 1;
			_static = newValue;
			return true;
		}

		public void Set(IZendazoPropertyHost host, object o)
		{
			if (null != _eq)
			{
				_eq.Uninitialize();
				_eq = null;
			}
			if (o is IEquation)
			{
				_eq = new EquationDirtyHelper(host, (IEquation)o);
			}
			else if (o is T)
			{
				_static = (T)o;
			}
			else if (null == o)
			{
				_static = default(T);
			}
			else
			{
				throw new Exception("object passed is invalid: " + o.GetType());
			}
			// Every accepted input sets both flags to 1, even one equal to the current value.
			_isset = (_isdirty = 1);
			_iscached = 0;			
			host.Dirty();
		}

		private T _static;
		private byte _isdirty;
		private byte _isset;
		private byte _iscached;
		private EquationDirtyHelper _eq;
	}
}
