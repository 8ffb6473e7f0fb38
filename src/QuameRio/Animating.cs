using System;
using System.Collections.Generic;

namespace QuameRio
{
	/// <summary>
	/// A value that is animated: Value is where it is going, DisplayValue where it is shown now.
	/// An animator moves DisplayValue towards Value; setting Both jumps there at once.
	/// </summary>
	public class Animating<T>
	{
		T _display;

		public T Value { get; set; }

		public T DisplayValue
		{
			get { return _display; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(_display, value))
					return;
				_display = value;
				DisplayValueChanged?.Invoke();
			}
		}

		public T Both
		{
			set
			{
				Value = value;
				DisplayValue = value;
			}
		}

		public event Action DisplayValueChanged;
	}
}
