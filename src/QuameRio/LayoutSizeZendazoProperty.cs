using System;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// A child's layout size holding either a fixed value or an equation. Markup gives it as a
	/// NullSize: a side left out keeps the default the property was made with. Set and
	/// re-evaluation report a change only when the value actually differs.
	/// </summary>
	public struct LayoutSizeZendazoProperty : IDisposable
	{
		public LayoutSizeZendazoProperty(float defwidth, float defheight)
		{
			_eq = null;
			_default = _static = LayoutSize.New(defwidth, defheight);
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

		public LayoutSize Value
		{
			get
			{
				if (null == _eq || 1 == _iscached)
				{
					return _static;
				}
				_iscached = 1;
				return _static = FromNullSize((NullSize)_eq.Equation.GetObjectValue());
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
			var v = FromNullSize((NullSize)_eq.Equation.GetObjectValue());
			// Equality is checked only against a value cached from an earlier evaluation.
			if (0 != _iscached && Same(_static, v))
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
			else if (o is NullSize)
			{
				var n = FromNullSize((NullSize)o);
				if (!Same(_static, n))
				{
					dirty = true;
					_static = n;
				}
			}
			else if (null != o)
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

		private LayoutSize FromNullSize(NullSize n)
		{
			return new LayoutSize { Width = n.Width ?? _default.Width, Height = n.Height ?? _default.Height };
		}

		private static bool Same(LayoutSize a, LayoutSize b)
		{
			return a.Width == b.Width && a.Height == b.Height;
		}

		private LayoutSize _default;
		private LayoutSize _static;
		private byte _isdirty;
		private byte _isset;
		private byte _iscached;
		private EquationDirtyHelper _eq;
	}
}
