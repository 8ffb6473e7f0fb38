using System;
using System.Drawing;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// The description of something a widget draws (a background, an overlay, a scrollbar handle):
	/// its margin, the padding it lends the widget and its natural size. Each widget that shows it
	/// gets a DrawNode of its own from CreateNode.
	/// </summary>
	public abstract class Drawable
	{
		protected Padding _margin;
		Padding _padding;
		string _name;

		protected Drawable(LoadContext loadcontext)
		{
			LoadContext = loadcontext;
		}

		public LoadContext LoadContext { get; }

		[ZendazoProperty("name", IsNameProperty = true, RegistryName = "drawable")]
		public string Name
		{
			get { return _name; }
			set
			{
				LoadContext.SetDrawable(_name, null);
				_name = value;
				LoadContext.SetDrawable(_name, this);
			}
		}

		[ZendazoProperty("margin", Required = false)]
		public Padding Margin { set { _margin = value; } }

		/// <summary>The padding the drawable adds inside a widget that has it as background.</summary>
		[ZendazoProperty("padding", Required = false)]
		public Padding Padding { get { return _padding; } set { _padding = value; } }

		/// <summary>A transparent drawable is drawn but never hit by the pointer.</summary>
		[ZendazoProperty("transparent", Required = false)]
		public bool Transparent { get; set; }

		protected abstract SizeF _IntrinsicSize { get; }

		public SizeF IntrinsicSize { get { return _IntrinsicSize; } }

		public abstract DrawNode CreateNode(Widget w);

		/// <summary>
		/// A drawable by name: a named drawable of this load context or a parent one, else a color
		/// ("#rrggbb", "#aarrggbb" or a color name), which is drawn as a solid fill. Null or empty
		/// gives null.
		/// </summary>
		public static Drawable Parse(LoadContext loadcontext, string s)
		{
			if (string.IsNullOrEmpty(s))
				return null;
			var d = loadcontext.GetDrawable(s);
			if (d != null)
				return d;
			var solid = new SolidColorDrawable(loadcontext);
			solid.MyColor = loadcontext.ParseColor(s, true);
			return solid;
		}
	}
}
