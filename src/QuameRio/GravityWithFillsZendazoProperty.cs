/*
 * Holds a gravity name that is either a fixed string or the string result of an attached equation,
 * and notifies the host when it changes. Set marks the property dirty only on a real change.
 * IfDirtyDoClean re-evaluates the equation and reports whether the text differs. Value evaluates
 * lazily. Equation results pass through Verify, which accepts only null or one of the listed
 * names.
 */
using System;
using Zendazo;

namespace QuameRio
{
	public struct GravityWithFillsZendazoProperty : IDisposable
	{
		public GravityWithFillsZendazoProperty(string defaultvalue)
		{
			_eq = null;
			_static = defaultvalue;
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
				return Verify(_static = _eq.Equation.GetStringValue());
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
			var @string = Verify(_eq.Equation.GetStringValue());
			// Returns false when the cached name already equals the new one, so a re-evaluation
			// that yields the same name is not reported as a change.
			if (0 != _iscached && _static == @string)
			{
				return false;
			}
			_iscached = 1;
			_static = @string;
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
			if (o is string)
			{
				var @string = (string)o;
				// The comparison is ordinal, so "TopLeft" differs from "topleft" and counts as a
				// change.
				if (!(string.Equals(_static, @string, StringComparison.Ordinal)))
				{
					dirty = true;
					_static = @string;
				}
			}
			else if (o is IEquation)
			{
				dirty = true;
				_eq = new EquationDirtyHelper(host, (IEquation)o);
			}
			else if (null == o)
			{
				if (_static != null)
				{
					dirty = true;
					_static = null;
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

		/// <summary>
		/// Matching is exact and case-sensitive. For example, "Center" throws, while "center" and
		/// null are returned unchanged.
		/// </summary>
		private static string Verify(string str) {
			if (str == null) return null;
			var count = __valid.Length;
			for (var i = 0; i < count; i++) {
				if (str == __valid[i])
					return str;
			}
			throw new Exception("invalid value for gravity: " + str);
		}
		
		private static readonly string[] __valid = new[]
		{
			"topleft",
			"topcenter",
			"topright",
			"middleleft",
			"middlecenter",
			"middleright",
			"bottomleft",
			"bottomcenter",
			"bottomright",
			"center",
			"filltop",
			"fillmiddle",
			"fillbottom",
			"fillleft",
			"fillcenter",
			"fillright",
			"fill"
		};

		private string _static;
		private byte _isdirty;
		private byte _isset;
		private byte _iscached;
		private EquationDirtyHelper _eq;
	}

}
