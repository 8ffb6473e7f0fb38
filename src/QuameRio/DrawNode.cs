namespace QuameRio
{
	/// <summary>
	/// One widget's instance of a Drawable in the render tree: Show places its render nodes under
	/// a parent node at a rectangle and z, Rebase moves them to another parent (null detaches).
	/// Thickness is the number of z levels it takes.
	/// </summary>
	public abstract class DrawNode
	{
		protected DrawNode(Drawable drawable)
		{
			Drawable = drawable;
		}

		public Drawable Drawable { get; }

		public abstract int Thickness { get; }

		public abstract void Show(RenNode parent, float x, float y, float w, float h, int z);

		public abstract void Rebase(RenNode parent);

		/// <summary>Takes the node's render nodes out of the tree until it is shown again.</summary>
		public virtual void Hide()
		{
			Rebase(null);
		}

		/// <summary>
		/// Swaps a widget's node for the given drawable: the same drawable keeps its node, another
		/// one detaches the old node and gets a new one under parent; a null drawable leaves none.
		/// </summary>
		public static DrawNode CreateHelper(Widget w, Drawable drawable, WidgetState state, DrawNode old, RenNode parent)
		{
			if (old != null && old.Drawable == drawable)
				return old;
			if (old != null)
				old.Rebase(null);
			if (drawable == null)
				return null;
			var node = drawable.CreateNode(w);
			node.Rebase(parent);
			w.RequestLayout();
			return node;
		}
	}
}
