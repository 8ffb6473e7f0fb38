using System;
using System.Drawing;
using Zendazo;

#if RIBBET
#endif

namespace QuameRio
{
    public class BaseSolidDrawable : Drawable
    {
        private SizeF _size = new SizeF(1f, 1f);
        private int _direction = 2;
        private string _gravity = "fill";

        public class Node : DrawNode
        {
            BaseSolidDrawable _spec;
            RenNode _op;
            uint _c1;
            uint _c2;
            uint _c3;

            public Node(BaseSolidDrawable spec, Widget w)
                : base(spec)
            {
                _spec = spec;

                _c1 = OGLColor.ToOGL(spec.Color1, true);
                _c2 = OGLColor.ToOGL(spec.Color2, true);

                if (spec.Color1 == spec.Color2)
                {
                    _c3 = _c1;
                }
                else
                {
                    byte ColorA = (byte)Math.Round((double)((float)((int)spec.Color1.A + (int)spec.Color2.A) / 2f));
                    byte ColorR = (byte)Math.Round((double)((OGLColor.GetLinearRf(spec.Color1) + OGLColor.GetLinearRf(spec.Color2)) / 2f * 255f));
                    byte ColorG = (byte)Math.Round((double)((OGLColor.GetLinearGf(spec.Color1) + OGLColor.GetLinearGf(spec.Color2)) / 2f * 255f));
                    byte ColorB = (byte)Math.Round((double)((OGLColor.GetLinearBf(spec.Color1) + OGLColor.GetLinearBf(spec.Color2)) / 2f * 255f));
                    _c3 = OGLColor.OGLFromLinearArgb(ColorA, ColorR, ColorG, ColorB);
                }

                byte c1_a = spec.Color1.A;
                byte c2_a = spec.Color2.A;

                _op = new RenNode(w) { HiddenFromHitTest = spec.Transparent };
                _op.Texture = 0;
                _op.ColorOpaque = c1_a == c2_a && c1_a == 255;
                _op.TextureOpaque = true;
            }

            public override int Thickness
            {
                get { return 1; }
            }

            public override unsafe void Show(
                RenNode parent,
                float x, float y, float w, float h, int z)
            {
                Rebase(parent);

                Engine engine = parent.Widget.Engine;

                float c_d = engine.ScaleFactor;

                Padding c_margin = _spec._margin.GridFitClosest(c_d);
                SizeF c_size = _spec._size.GridFitClosest(c_d);

                float bbw = w;
                float bbh = h;

                const float px = 1f;

                w = bbw - c_margin.TotalWidth;
                h = bbh - c_margin.TotalHeight;

                x = x + c_margin.Left * px;
                y = y + c_margin.Top * px;

                switch (_spec._gravity)
                {
                    case "topleft":
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "topcenter":
                        x = engine.GridFitDown(x + (w - c_size.Width) / 2f);
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "topright":
                        x += w - c_size.Width;
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "middleleft":
                        y = engine.GridFitClosest(y + (h - c_size.Height) / 2f);
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "middlecenter":
                        x = engine.GridFitClosest(x + (w - c_size.Width) / 2f);
                        y = engine.GridFitClosest(y + (h - c_size.Height) / 2f);
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "middleright":
                        x += w - c_size.Width;
                        y = engine.GridFitClosest(y + (h - c_size.Height) / 2f);
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "bottomleft":
                        y += h - c_size.Height;
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "bottomcenter":
                        x = engine.GridFitClosest(x + (w - c_size.Width) / 2f);
                        y += h - c_size.Height;
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "bottomright":
                        x += w - c_size.Width;
                        y += h - c_size.Height;
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "filltop":
                        h = c_size.Height;
                        break;
                    case "fillmiddle":
                        y = engine.GridFitClosest(y + (h - c_size.Height) / 2f);
                        h = c_size.Height;
                        break;
                    case "fillbottom":
                        y += h - c_size.Height;
                        h = c_size.Height;
                        break;
                    case "fillleft":
                        w = c_size.Width;
                        break;
                    case "fillcenter":
                        x = engine.GridFitClosest(x + (w - c_size.Width) / 2f);
                        w = c_size.Width;
                        break;
                    case "fillright":
                        x += w - c_size.Width;
                        w = c_size.Width;
                        break;
                    case "fill":
                        break;
                }

                _op.AllocateVertexes(4);
                Vertex* c_vertex_pointer = _op.GetVertexPointer();

                switch (_spec._direction)
                {
                    case 1:
                        c_vertex_pointer->c = _c1;
                        c_vertex_pointer[1].c = _c3;
                        c_vertex_pointer[2].c = _c2;
                        c_vertex_pointer[3].c = _c3;
                        break;
                    case 2:
                        c_vertex_pointer->c = _c1;
                        c_vertex_pointer[1].c = _c1;
                        c_vertex_pointer[2].c = _c2;
                        c_vertex_pointer[3].c = _c2;
                        break;
                    case 3:
                        c_vertex_pointer->c = _c3;
                        c_vertex_pointer[1].c = _c2;
                        c_vertex_pointer[2].c = _c3;
                        c_vertex_pointer[3].c = _c1;
                        break;
                    case 4:
                        c_vertex_pointer->c = _c1;
                        c_vertex_pointer[1].c = _c2;
                        c_vertex_pointer[2].c = _c2;
                        c_vertex_pointer[3].c = _c1;
                        break;
                    case 6:
                        c_vertex_pointer->c = _c2;
                        c_vertex_pointer[1].c = _c1;
                        c_vertex_pointer[2].c = _c1;
                        c_vertex_pointer[3].c = _c2;
                        break;
                    case 7:
                        c_vertex_pointer->c = _c2;
                        c_vertex_pointer[1].c = _c3;
                        c_vertex_pointer[2].c = _c1;
                        c_vertex_pointer[3].c = _c3;
                        break;
                    case 8:
                        c_vertex_pointer->c = _c2;
                        c_vertex_pointer[1].c = _c2;
                        c_vertex_pointer[2].c = _c1;
                        c_vertex_pointer[3].c = _c1;
                        break;
                    case 9:
                        c_vertex_pointer->c = _c3;
                        c_vertex_pointer[1].c = _c1;
                        c_vertex_pointer[2].c = _c3;
                        c_vertex_pointer[3].c = _c2;
                        break;
                }

                RenNodeHelper.SetRectangle(_op, x, y, z, w, h);
                _op.MarkDirtyGeometry(true);
            }

            public override void Rebase(RenNode parent)
            {
                if (parent == null)
                {
                    if (_op.Parent != null)
                    {
                        _op.Parent.Remove(_op);
                    }
                }
                else
                {
                    parent.Add(_op);
                }
            }
        }

        public BaseSolidDrawable(LoadContext loadcontext)
            : base(loadcontext)
        {
        }

        public Color Color1 { get; set; }

        public Color Color2 { get; set; }

        [ZendazoProperty("size", Required = false)]
        public SizeF _setsize
        {
            set
            {
                this._size = value;
            }
        }

        protected override SizeF _IntrinsicSize
        {
            get
            {
                return new SizeF(
                    (float)this._margin.TotalWidth + (float)this._size.Width,
                    (float)this._margin.TotalHeight + (float)this._size.Height
                );
            }
        }

        [ZendazoProperty("direction", Required = false)]
        public string Direction
        {
            set
            {
                switch (value)
                {
                    case "1-9":
                        this._direction = 1;
                        return;
                    case "2-8":
                        this._direction = 2;
                        return;
                    case "3-7":
                        this._direction = 3;
                        return;
                    case "4-6":
                        this._direction = 4;
                        return;
                    case "6-4":
                        this._direction = 6;
                        return;
                    case "7-3":
                        this._direction = 7;
                        return;
                    case "8-2":
                        this._direction = 8;
                        return;
                    case "9-1":
                        this._direction = 9;
                        return;
                    default:
                        throw new Exception("invalid direction '" + value + "' -- pass '1-9', '2-8', '3-7', etc...");
                }
            }
        }

        [ZendazoProperty("gravity", Required = false)]
        public string Gravity
        {
            set
            {
                this._gravity = value;
                if (this._gravity == null) { return; }
                this._gravity = this._gravity.ToLower();
                switch (this._gravity)
                {
                    case "topleft":
                    case "topcenter":
                    case "topright":
                    case "middleleft":
                    case "middlecenter":
                    case "middleright":
                    case "bottomleft":
                    case "bottomcenter":
                    case "bottomright":
                    case "filltop":
                    case "fillmiddle":
                    case "fillbottom":
                    case "fillleft":
                    case "fillcenter":
                    case "fillright":
                    case "fill":
                        break;
                    default:
                        throw new Exception("invalid gravity value: " + value);
                }
            }
        }

        public override DrawNode CreateNode(Widget w)
        {
            return new Node(this, w);
        }
    }
}
