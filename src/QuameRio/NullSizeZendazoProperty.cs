/*
 * Stores one NullSize property value, which is either a fixed value or one computed by an
 * equation. Set replaces any earlier equation, stores the new input and notifies the host when
 * something changed. Value reads the fixed value directly. An equation is evaluated on the first
 * read after it is set, and the result is cached until Set marks the property dirty again.
 */
using System;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// NullSize property holding either a fixed value or an equation. Set reports a change only
	/// when the value actually differs.
	/// </summary>
	public struct NullSizeZendazoProperty : IDisposable
	{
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

		public NullSize Value
		{
			get
			{
				// With no equation, _static is the fixed value. With an equation, once _iscached
				// is 1, _static holds that equation's last result.
				if (null == _eq || 1 == _iscached)
				{
					return _static;
				}
				_iscached = 1;
				return _static = (NullSize)_eq.Equation.GetObjectValue();
			}
		}

		public void Set(IZendazoPropertyHost host, object o)
		{
			if (null != _eq)
			{
				// Any earlier equation is detached before the new input is checked, so even an
				// invalid object that then throws leaves no equation in place.
				_eq.Uninitialize();
				_eq = null;
			}

			var dirty = false;
			if (o is IEquation)
			{
				// An equation counts as a change every time, because its value cannot be compared
				// before it is evaluated.
				dirty = true;
				_eq = new EquationDirtyHelper(host, (IEquation)o);
			}
			else if (o is NullSize)
			{
				var n = (NullSize)o;
				if (_static != n)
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
				_isset = 1;
				// Clearing the cache makes the next Value read evaluate the new equation instead
				// of returning a stale result.
				_iscached = 0;
				host.Dirty();
			}
		}

		private NullSize _static;
		private byte _isset;
		private byte _iscached;
		private EquationDirtyHelper _eq;
	}
}
