/*
 * Draws a popup window with one tail image on one of its four sides, pointing toward an anchor.
 * Each side keeps three pieces of state: a string property store, the text it last parsed, and the
 * DrawNode built from that text. Two paths can rebuild a side's node. _Update does it when an
 * explicitly set property changes. OnStylePropertyChanged does it for sides with no explicit
 * property. Both compare against the same last-parsed text, so identical text never causes a
 * rebuild. OnLayout reads _taildir and _tailpos to place the chosen side's node, and
 * ContentThickness reports that same node's thickness.
 */
using System;
using Zendazo;

namespace QuameRio
{
	/// <summary>
	/// Window that draws a tail toward the element it is shown near. Each side's tail drawable
	/// comes from its own property when set, else from the style.
	/// </summary>
	[ZendazoObject("popup", Toplevel=true)]
	public class PopupWidget : WindowWidget
	{
		/// <summary>
		/// Write-only: the value goes straight into the side's property store and is read back in
		/// _Update, not here.
		/// </summary>
		[ZendazoProperty("menutailtop", Type=typeof(string))]
		public object __menutailtop
		{
			set {
				this._menutailtopprop.Set(this, value);
			}
		}
		[ZendazoProperty("menutailbottom", Type=typeof(string))]
		public object __menutailbottom
		{
			set {
				this._menutailbottomprop.Set(this, value);
			}
		}
		[ZendazoProperty("menutailleft", Type=typeof(string))]
		public object __menutailleft
		{
			set {
				this._menutailleftprop.Set(this, value);
			}
		}
		[ZendazoProperty("menutailright", Type=typeof(string))]
		public object __menutailright
		{
			set {
				this._menutailrightprop.Set(this, value);
			}
		}



		/// <summary>
		/// The base is disposed first, then the four property stores in a fixed order.
		/// </summary>
		protected override void _Dispose()
		{
			base._Dispose();
			_menutailtopprop.Dispose();
			_menutailbottomprop.Dispose();
			_menutailleftprop.Dispose();
			_menutailrightprop.Dispose();
		}




		/// <summary>
		/// Attribute-marked constructor that supplies the fixed name "popup"; the overload below
		/// lets a caller pass a different name.
		/// </summary>
		[ZendazoConstructor]
		public PopupWidget(Engine engine, LoadContext loadcontext)
			: this(engine, loadcontext, "popup")
		{
		}
		public PopupWidget(Engine engine, LoadContext loadcontext, string name)
			: base(engine, loadcontext, name)
		{
		}
		/// <summary>
		/// Reports the thickness of the tail on the current side, or 0 when no tail is shown or
		/// none is defined.
		/// </summary>
		public override int ContentThickness
		{
			get {
				DrawNode drawNode = null;
				// Without a tail position the switch is skipped, so this returns 0 even if tail
				// nodes exist.
				if (_tailpos.HasValue) {
					switch (_taildir) {
					case TailDirection.Top:
						drawNode = _menutailtop;
						break;
					case TailDirection.Bottom:
						drawNode = _menutailbottom;
						break;
					case TailDirection.Left:
						drawNode = _menutailleft;
						break;
					case TailDirection.Right:
						drawNode = _menutailright;
						break;
					}
				}
				// A side whose text has never been parsed has no node and also counts as 0.
				if (drawNode == null) {
					return 0;
				}
				return drawNode.Thickness;
			}
		}




		/// <summary>
		/// A tail node is rebuilt only when its text really changes, and every rebuild triggers a
		/// new layout because the tail thickness may change.
		/// </summary>
		protected override void _Update()
		{
			base._Update();
			// IfDirtyDoClean must run before Value is read. The comparison is against the last
			// parsed text, whatever its source, so setting a property to the text the style
			// already supplied builds nothing.
			if (this._menutailtopprop.IfDirtyDoClean()) {
				var text = this._menutailtopprop.Value;
				if (text != this._menutailtopname) {
					this._menutailtopname = text;
					// The previous node and the newly parsed drawable are both passed in, and the
					// result replaces the field. Layout is then requested so ContentThickness is
					// re-read.
					this._menutailtop = DrawNode.CreateHelper(this, Drawable.Parse(this._loadcontext, text), this.State, this._menutailtop, this.Nodes.Self);
					base.RequestLayout();
				}
			}
			if (this._menutailbottomprop.IfDirtyDoClean()) {
				var text = this._menutailbottomprop.Value;
				if (text != this._menutailbottomname) {
					this._menutailbottomname = text;
					this._menutailbottom = DrawNode.CreateHelper(this, Drawable.Parse(this._loadcontext, text), this.State, this._menutailbottom, this.Nodes.Self);
					base.RequestLayout();
				}
			}
			if (this._menutailleftprop.IfDirtyDoClean()) {
				var text = this._menutailleftprop.Value;
				if (text != this._menutailleftname) {
					this._menutailleftname = text;
					this._menutailleft = DrawNode.CreateHelper(this, Drawable.Parse(this._loadcontext, text), this.State, this._menutailleft, this.Nodes.Self);
					base.RequestLayout();
				}
			}
			if (this._menutailrightprop.IfDirtyDoClean()) {
				var text = this._menutailrightprop.Value;
				if (text != this._menutailrightname) {
					this._menutailrightname = text;
					this._menutailright = DrawNode.CreateHelper(this, Drawable.Parse(this._loadcontext, text), this.State, this._menutailright, this.Nodes.Self);
					base.RequestLayout();
				}
			}
		}
		/// <summary>
		/// Style values apply only to sides without an explicit property, so explicit tails survive
		/// style and state changes.
		/// </summary>
		protected override void OnStylePropertyChanged()
		{
			base.OnStylePropertyChanged();
			if (!this._menutailtopprop.IsSet) {
				// The style text depends on State, so a state change can resolve a different tail
				// here and trigger a rebuild.
				var text = Style.GetMenuTailTop(this._styleproperty.Value, this.State);
				if (this._menutailtopname != text) {
					this._menutailtopname = text;
					this._menutailtop = DrawNode.CreateHelper(this, Drawable.Parse(this._loadcontext, text), this.State, this._menutailtop, this.Nodes.Self);
					base.RequestLayout();
				}
			}
			if (!this._menutailbottomprop.IsSet) {
				var text = Style.GetMenuTailBottom(this._styleproperty.Value, this.State);
				if (this._menutailbottomname != text) {
					this._menutailbottomname = text;
					this._menutailbottom = DrawNode.CreateHelper(this, Drawable.Parse(this._loadcontext, text), this.State, this._menutailbottom, this.Nodes.Self);
					base.RequestLayout();
				}
			}
			if (!this._menutailleftprop.IsSet) {
				var text = Style.GetMenuTailLeft(this._styleproperty.Value, this.State);
				if (this._menutailleftname != text) {
					this._menutailleftname = text;
					this._menutailleft = DrawNode.CreateHelper(this, Drawable.Parse(this._loadcontext, text), this.State, this._menutailleft, this.Nodes.Self);
					base.RequestLayout();
				}
			}
			if (!this._menutailrightprop.IsSet) {
				var text = Style.GetMenuTailRight(this._styleproperty.Value, this.State);
				if (this._menutailrightname != text) {
					this._menutailrightname = text;
					this._menutailright = DrawNode.CreateHelper(this, Drawable.Parse(this._loadcontext, text), this.State, this._menutailright, this.Nodes.Self);
					base.RequestLayout();
				}
			}
		}
		/// <summary>
		/// After the base layout, shows the tail for the current side against the window edge,
		/// centred on _tailpos, and hides the other three. With no tail position all four are left
		/// as they were.
		/// </summary>
		protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph)
		{
			// Base layout runs first; the tail placement below reads _rootlocation and Size.
			base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);
			if (!this._tailpos.HasValue) {
				return;
			}
			DrawNode drawNode = null;
			DrawNode drawNode2 = null;
			DrawNode drawNode3 = null;
			DrawNode drawNode4 = null;
			// These four ifs are separate, but at most one matches because _taildir holds a single
			// value.
			if (this._taildir == TailDirection.Top) {
				drawNode = this._menutailtop;
				drawNode2 = this._menutailbottom;
				drawNode3 = this._menutailleft;
				drawNode4 = this._menutailright;
				if (drawNode != null) {
					var intrinsicSize = this._menutailtop.Drawable.IntrinsicSize;
					// Sits just above the top edge, raised above the background layers by
					// TotalBackgroundThickness.
					drawNode.Show(this.Nodes.Self, this._tailpos.Value - intrinsicSize.Width / 2f, this._rootlocation.Y - intrinsicSize.Height, intrinsicSize.Width, intrinsicSize.Height, z + this.TotalBackgroundThickness);
				}
			}
			if (this._taildir == TailDirection.Bottom) {
				drawNode = this._menutailbottom;
				drawNode2 = this._menutailtop;
				drawNode3 = this._menutailleft;
				drawNode4 = this._menutailright;
				if (drawNode != null) {
					var intrinsicSize = this._menutailbottom.Drawable.IntrinsicSize;
					// The bottom tail sits just under the window and is centred horizontally on
					// _tailpos. With _rootlocation.Y 100, height 50, a 20 by 10 tail and _tailpos
					// 80, it is shown at x 70, y 150.
					drawNode.Show(this.Nodes.Self, this._tailpos.Value - intrinsicSize.Width / 2f, this._rootlocation.Y + this.Size.Height, intrinsicSize.Width, intrinsicSize.Height, z + this.TotalBackgroundThickness);
				}
			}
			if (this._taildir == TailDirection.Left) {
				drawNode = this._menutailleft;
				drawNode2 = this._menutailbottom;
				drawNode3 = this._menutailtop;
				drawNode4 = this._menutailright;
				if (drawNode != null) {
					var intrinsicSize = this._menutailleft.Drawable.IntrinsicSize;
					// For the left and right sides, _tailpos is a vertical coordinate, so the tail
					// is centred on y. For top and bottom it is horizontal. A 20 by 10 tail at
					// _rootlocation.X 40 and _tailpos 60 is shown at x 20, y 55.
					drawNode.Show(this.Nodes.Self, this._rootlocation.X - intrinsicSize.Width, this._tailpos.Value - intrinsicSize.Height / 2f, intrinsicSize.Width, intrinsicSize.Height, z + this.TotalBackgroundThickness);
				}
			}
			if (this._taildir == TailDirection.Right) {
				drawNode = this._menutailright;
				// The other three tail nodes are hidden so only one tail is ever drawn.
				drawNode2 = this._menutailbottom;
				drawNode3 = this._menutailleft;
				drawNode4 = this._menutailtop;
				if (drawNode != null) {
					var intrinsicSize = this._menutailright.Drawable.IntrinsicSize;
					drawNode.Show(this.Nodes.Self, this._rootlocation.X + this.Size.Width, this._tailpos.Value - intrinsicSize.Height / 2f, intrinsicSize.Width, intrinsicSize.Height, z + this.TotalBackgroundThickness);
				}
			}
			// The other three sides are hidden even when the chosen side has no node, in which
			// case no tail is drawn at all. The order of hiding makes no difference.
			if (drawNode2 != null) {
				drawNode2.Hide();
			}
			if (drawNode3 != null) {
				drawNode3.Hide();
			}
			if (drawNode4 != null) {
				drawNode4.Hide();
			}
		}




		/// <summary>
		/// Per side, in this order: the node being drawn, the text last parsed into it (from either
		/// the property or the style), and the property store that the write-only setter fills.
		/// </summary>
		private DrawNode _menutailtop;
		private string _menutailtopname;
		private StringZendazoProperty _menutailtopprop;
		private DrawNode _menutailbottom;
		private string _menutailbottomname;
		private StringZendazoProperty _menutailbottomprop;
		private DrawNode _menutailleft;
		private string _menutailleftname;
		private StringZendazoProperty _menutailleftprop;
		private DrawNode _menutailright;
		private string _menutailrightname;
		private StringZendazoProperty _menutailrightprop;
	}
}
