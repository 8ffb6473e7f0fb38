/*
 * Script-visible click arguments add the click coordinates and the shifted flag to the event and
 * widget carried by uieventargs.
 */
using Zendazo;

namespace QuameRio
{
	public class clickeventargs : uieventargs
	{
		private float _x;
		private float _y;
		private bool _shifted;

		public clickeventargs(UIEvent ev, Widget self, bool shifted, float x, float y) : base(ev, self)
		{
			_x = x;
			_y = y;
			_shifted = shifted;
		}

		public float property_x { get { return _x; } }
		public float property_y { get { return _y; } }
		public bool property_shifted { get { return _shifted; } }
	}
}
