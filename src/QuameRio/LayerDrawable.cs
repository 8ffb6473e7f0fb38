/*
 * Draws a stack of child drawables over one shared rectangle, each layer above the one before it.
 * CreateNode builds one child node per child in list order and adds up their thicknesses. At show
 * time the node insets the rectangle by the grid-fitted margin and gives every child that same
 * inner rectangle. It raises z by each child's thickness, so later children sit over earlier ones,
 * and Rebase passes the new parent to every child.
 */
using System;
using System.Collections.Generic;
using Zendazo;

namespace QuameRio
{
  [ZendazoObject("layerdrawable", Toplevel = true)]
  public class LayerDrawable : Drawable
  {
    [ZendazoConstructor]
    public LayerDrawable(LoadContext loadcontext)
      : base(loadcontext)
    {
    }
    protected override SizeF _IntrinsicSize
    {
      get
      {
        // Width and height are maxed separately, so they may come from different children; with no
        // children only the margin remains.
        var maxwidth = 0.0f;
        var maxheight = 0.0f;
        foreach (var d in _list)
        {
          maxwidth = Math.Max(d.IntrinsicSize.Width, maxwidth);
          maxheight = Math.Max(d.IntrinsicSize.Height, maxheight);
        }
        return new SizeF(
          _margin.TotalWidth + maxwidth,
          _margin.TotalHeight + maxheight);
      }
    }
    private readonly List<Drawable> _list = new List<Drawable>();
    [ZendazoChildObject]
    public void AddChild(Drawable d)
    {
      _list.Add(d);
    }
    public override DrawNode CreateNode(Widget w)
    {
      return new Node(this, w);
    }
    public class Node : DrawNode
    {
      private readonly LayerDrawable _spec;
      private readonly int _thickness;
      private readonly DrawNode[] _children;
      public Node(LayerDrawable spec, Widget w)
        : base(spec)
      {
        _spec = spec;
        _children = new DrawNode[spec._list.Count];
        var i = 0;
        foreach (var d in _spec._list)
        {
          var n = d.CreateNode(w);
          _thickness += n.Thickness;
          _children[i] = n;
          ++i;
        }
      }
      public override int Thickness => _thickness;
      public override void Show(RenNode parent, float x, float y, float w, float h, int z)
      {
        var pad = _spec._margin.GridFitClosest(parent.Widget.Engine.ScaleFactor);

        w -= pad.TotalWidth;
        h -= pad.TotalHeight;
        x += pad.Left;
        y += pad.Top;

        var numchildren = _spec._list.Count;

        // Children of thickness 1, 2 and 1 shown at z=10 get z 10, 11 and 13, matching the node's
        // total thickness of 4.
        var zoffset = 0;
        for (var i = 0; i < numchildren; ++i)
        {
          _children[i].Show(parent, x, y, w, h, z + zoffset);
          zoffset += _children[i].Thickness;
        }
      }
      public override void Rebase(RenNode parent)
      {
        var numchildren = _spec._list.Count;
        for (var i = 0; i < numchildren; ++i)
        {
          _children[i].Rebase(parent);
        }
      }
    }
  }
}
