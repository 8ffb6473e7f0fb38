/*
 * Draws an image in three vertical parts: optional top and bottom icons at their grid-fitted
 * natural heights, with the required middle icon stretched between them. Icons and a colour are
 * set from string properties during loading. The node holds one render node per icon that is
 * present. Show first attaches these to the parent through Rebase, then places top and bottom
 * before the middle, because the middle's span depends on both ends. All parts share one z, so the
 * node's thickness is 1.
 */
using System;
using Icon = Meltelio.Icon;
using System.Collections.Generic;
using Zendazo;

namespace QuameRio
{
  [ZendazoObject("verticalthreeimagedrawable", Toplevel = true)]
  public class VThreeImageDrawable : Drawable
  {
    [ZendazoConstructor]
    public VThreeImageDrawable(LoadContext loadcontext)
      : base(loadcontext)
    {
    }
    private Icon _t;
    [ZendazoProperty("topimage")]
    public string __brooonly_t
    {
      set { t = LoadContext.GetIcon(value); }
    }
    public Icon t
    {
      get { return _t; }
      set { _t = value; }
    }
    private Icon _b;
    [ZendazoProperty("bottomimage")]
    public string __brooonly_b
    {
      set { b = LoadContext.GetIcon(value); }
    }
    public Icon b
    {
      get { return _b; }
      set { _b = value; }
    }
    private Icon _m;
    [ZendazoProperty("middleimage", Required = true)]
    public string __brooonly_m
    {
      set { m = LoadContext.GetIcon(value); }
    }
    public Icon m
    {
      get { return _m; }
      set { _m = value; }
    }
    protected override SizeF _IntrinsicSize
    {
      get
      {
        // Height counts only the top and bottom icons because the middle stretches, and a missing
        // icon counts as 0 width. Top 20x10, middle 16x4 and bottom 24x12 with no margin give
        // 24x22.
        float reqwidth = _margin.TotalWidth;
        float reqheight = _margin.TotalHeight;
        if (_t != null)
        {
          reqheight = reqheight + _t.Size.Height;
        }
        if (_b != null)
        {
          reqheight = reqheight + _b.Size.Height;
        }
        return new SizeF(
          reqwidth + Math.Max(
            Math.Max(_t == null ? 0 : _t.Size.Width, _b == null ? 0 : _b.Size.Width),
            _m == null ? 0 : _m.Size.Width),
          reqheight);
      }
    }
    [ZendazoProperty("color")]
    public string __brooonly_color
    {
      set
      {
        color = LoadContext.ParseColor(value, required: true);
      }
    }
    public System.Drawing.Color color { get; set; }
    public override DrawNode CreateNode(Widget w)
    {
      return new Node(this, w);
    }
    public class Node : DrawNode
    {
      private readonly VThreeImageDrawable _spec;
      private readonly RenNode _op1;
      private readonly RenNode _op2;
      private readonly RenNode _op3;
      private readonly System.Drawing.Color _color;
      private static RenNode CreateRenderNode(Widget w, VThreeImageDrawable spec)
        => new RenNode(w) { HiddenFromHitTest = spec.Transparent };
      public Node(VThreeImageDrawable spec, Widget w)
        : base(spec)
      {
        _spec = spec;
        // An unset colour (Color.Empty) falls back to white, and that colour is passed to SetIcon
        // for every part.
        _color = spec.color == System.Drawing.Color.Empty
          ? ColorCache.White
          : spec.color;

        // optional
        if (spec.t != null)
        {
          _op1 = CreateRenderNode(w, spec);
        }

        // required
        _op2 = CreateRenderNode(w, spec);

        // optional
        if (spec.b != null)
        {
          _op3 = CreateRenderNode(w, spec);
        }
      }
      public override int Thickness => 1;
      public override void Show(RenNode parent, float x, float y, float w, float h, int z)
      {
        Rebase(parent);
        var engine = parent.Widget.Engine;

        var pad = _spec._margin.GridFitClosest(engine.ScaleFactor);

        w -= pad.TotalWidth;
        h -= pad.TotalHeight;
        x += pad.Left;
        y += pad.Top;

        // minY and maxY bound the middle part. With y=0, h=100, top 20 and bottom 30, the top is
        // drawn at 0 with height 20, the bottom at 70 with height 30, and the middle at 20 with
        // height 50.
        var minY = y;
        var maxY = y + h;

        if (_op1 != null)
        {
          var height = engine.GridFitClosest(_spec.t.Size.Height);
          minY += height;

          RenNodeHelper.SetIcon(_op1, _spec.t, _color);
          RenNodeHelper.SetRectangle(_op1, x, y, z, w, height);
          _op1.MarkDirtyGeometry(true);
        }

        if (_op3 != null)
        {
          var height = engine.GridFitClosest(_spec.b.Size.Height);
          maxY -= height;

          RenNodeHelper.SetIcon(_op3, _spec.b, _color);
          RenNodeHelper.SetRectangle(_op3, x, maxY, z, w, height);
          _op3.MarkDirtyGeometry(true);
        }

        RenNodeHelper.SetIcon(_op2, _spec.m, _color);
        RenNodeHelper.SetRectangle(_op2, x, minY, z, w, maxY - minY);
        _op2.MarkDirtyGeometry(true);
      }
      public override void Rebase(RenNode parent)
      {
        // A null parent detaches each render node from whatever holds it. Otherwise the nodes that
        // exist are added in top, middle, bottom order, and the middle node is always created.
        if (parent == null)
        {
          _op1?.Parent?.Remove(_op1);
          _op2.Parent?.Remove(_op2);
          _op3?.Parent?.Remove(_op3);
          return;
        }

        if (_op1 != null)
        {
          parent.Add(_op1);
        }

        parent.Add(_op2);

        if (_op3 != null)
        {
          parent.Add(_op3);
        }
      }
    }
  }
}
