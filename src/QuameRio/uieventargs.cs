/*
 * These are argument objects handed to scripts for UI events. Each one sets its values only in its
 * constructor and exposes them through read-only property_ getters, with the originating widget as
 * self.
 */
using Zendazo;
using Zendazo.Runtime;
using System;
namespace QuameRio
{
	public class uieventargs : ImmutableScriptObject
	{
		private Object _self;
		private UIEvent _ev;

		/// <summary>
		/// Here self is typed as Object, while the wheel and hover argument classes take a Widget.
		/// </summary>
		public uieventargs(UIEvent ev, Object self)
		{
			_ev = ev;
			_self = self;
		}

		public Object property_self { get { return _self; } }
		public Object property_event { get {  return _ev; } }
	}
	public class hwheeleventargs
	{
		private readonly object _self;
		private readonly double _amount;
		private readonly bool _pixels;
		private readonly bool _ending;
		private readonly bool _phased;
		/// <summary>
		/// The amount and the pixels, ending and phased flags are stored exactly as passed.
		/// </summary>
		public hwheeleventargs(Widget self, double amount, bool pixels, bool ending, bool phased)
		{
			this._self = self;
			this._amount = amount;
			this._pixels = pixels;
			this._ending = ending;
			this._phased = phased;
		}
		public Object property_self { get { return _self; } }
		public double property_amount { get { return _amount; } }
		public bool property_pixels { get { return _pixels; } }
		public bool property_ending { get { return _ending; } }
		public bool property_phased { get { return _phased; } }
	}
	public class hovereventargs
	{
		private float _x;
		private float _y;
		private Object _self;
		/// <summary>
		/// The x and y coordinates are stored exactly as passed to the constructor.
		/// </summary>
		public hovereventargs(Widget self, float x, float y)
		{
			this._self = self;
			this._x = x;
			this._y = y;
		}
		public Object property_self { get { return _self; } }
		public float property_x { get { return _x; } }
		public float property_y { get { return _y; } }
	}
}
