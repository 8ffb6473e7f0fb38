using System;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// Connects an equation to the host that owns the property it drives: when the equation's
	/// value changes, the helper is marked dirty and the host is told, so the property re-evaluates
	/// on the host's next update.
	/// </summary>
	public class EquationDirtyHelperBase<THost> : IDisposable where THost : class, IZendazoPropertyHost
	{
		private THost _host;
		private IEquation _equation;
		private bool _dirty;

		public EquationDirtyHelperBase(THost host, IEquation equation)
		{
			_host = host;
			_equation = equation;
			_equation.Connect(OnValueChanged);
		}

		public IEquation Equation { get { return _equation; } }

		private void OnValueChanged(IEquation eq)
		{
			_dirty = true;
			_host.Dirty();
		}

		/// <summary>
		/// Stops listening to the equation; the host is no longer told about its changes.
		/// </summary>
		public void Uninitialize()
		{
			if (null != _equation)
			{
				_equation.Disconnect(OnValueChanged);
				_equation = null;
				_host = null;
			}
		}

		public void Dispose()
		{
			Uninitialize();
		}

		/// <summary>
		/// True once when the property was set (isdirty) or its equation changed since the last
		/// call; both flags are cleared.
		/// </summary>
		public static bool IfDirtyDoClean<T>(EquationDirtyHelperBase<T> helper, ref byte isdirty) where T : class, IZendazoPropertyHost
		{
			var dirty = isdirty != 0;
			isdirty = 0;
			if (null != helper && helper._dirty)
			{
				helper._dirty = false;
				dirty = true;
			}
			return dirty;
		}
	}

	public class EquationDirtyHelper : EquationDirtyHelperBase<IZendazoPropertyHost>
	{
		public EquationDirtyHelper(IZendazoPropertyHost host, IEquation equation) : base(host, equation)
		{
		}
	}
}
