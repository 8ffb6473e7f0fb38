using System;
using Icon = Meltelio.Icon;
using System.Drawing;
using Zendazo;
#if RIBBET
#endif

namespace QuameRio
{
    public class BaseImageDrawable : Drawable
    {
        public Color Color1;
        public Color Color2;
        private SizeF _size;
        private Icon _image = null;
        private int _direction = 2;
        private string _gravity = "middlecenter";

        public class Node : DrawNode
        {
            RenNode _op;
            BaseImageDrawable _spec;
            uint _c1;
            uint _c2;
            uint _c3;

            public Node(BaseImageDrawable spec, Widget w)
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

                byte c_c1_a = spec.Color1.A;
                byte c_c2_a = spec.Color2.A;

                _op = new RenNode(w) { HiddenFromHitTest = spec.Transparent };
                _op.Texture = spec.Image.Texture.Id;
                _op.ColorOpaque = c_c1_a == c_c2_a && c_c1_a == 255;
                _op.TextureOpaque = spec.Image.Texture.ContentIsOpaque;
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

                Icon c_icon = _spec.Image;
                Padding c_margin = _spec._margin.GridFitClosest(c_d);
                SizeF c_size = _spec._size != SizeF.Empty
                    ? _spec._size.GridFitClosest(c_d)
                    : _spec.Image.Size.GridFitClosest(c_d);

                ushort c_u1 = c_icon.U1;
                ushort c_u2 = c_icon.U2;
                ushort c_v1 = c_icon.V1;
                ushort c_v2 = c_icon.V2;

                float c_bbw = w;
                float c_bbh = h;

                const float px = 1f;

                w = c_bbw - c_margin.TotalWidth;
                h = c_bbh - c_margin.TotalHeight;

                x = x + c_margin.Left * px;
                y = y + c_margin.Top * px;

                switch (_spec._gravity)
                {
                    case "topleft":
                        w = c_size.Width;
                        h = c_size.Height;
                        break;
                    case "topcenter":
                        x = engine.GridFitClosest(x + (w - c_size.Width) / 2f);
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
                    case "tiled":
                        c_u2 = (ushort)(65535f * w / c_size.Width);
                        c_v2 = (ushort)(65535f * h / c_size.Height);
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
                RenNodeHelper.SetRectangleTexture(_op, c_u1, c_v1, c_u2, c_v2);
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

        [ZendazoProperty("image", Required = true)]
        public string __brooonly_Image { get; set; }

        public Icon Image
        {
            get
            {
                LoadImage();
                return (Icon)this._image;
            }
            set
            {
                _image = value;
            }
        }

        protected override SizeF _IntrinsicSize
        {
            get
            {
                if ((SizeF)this._size != SizeF.Empty)
                {
                    SizeF size = (SizeF)this._size;
                    return new SizeF((float)size.Width + this._margin.TotalWidth, (float)size.Height + this._margin.TotalHeight);
                }
                return new SizeF((this.Image == null ? 0 : this.Image.Size.Width) + this._margin.TotalWidth, (this.Image == null ? 0 : this.Image.Size.Height) + this._margin.TotalHeight);
            }
        }

        [ZendazoProperty("size", Required = false)]
        public SizeF _setsize
        {
            set
            {
                this._size = value;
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
                        break;
                    case "2-8":
                        this._direction = 2;
                        break;
                    case "3-7":
                        this._direction = 3;
                        break;
                    case "4-6":
                        this._direction = 4;
                        break;
                    case "6-4":
                        this._direction = 6;
                        break;
                    case "7-3":
                        this._direction = 7;
                        break;
                    case "8-2":
                        this._direction = 8;
                        break;
                    case "9-1":
                        this._direction = 9;
                        break;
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
                if (this._gravity == null)
                {
                    return;
                }
                else
                {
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
                        case "tiled":
                            break;
                        default:
                            throw new Exception("invalid gravity value: " + value);
                    }
                }
            }
        }

        void LoadImage()
        {
            if (_image == null)
            {
                if (this._gravity == "tiled")
                {
                    _image = LoadContext.GetIconFromFile(__brooonly_Image, NullSize.Null, true, false);
                }
                else
                {
                    if (__brooonly_Image.StartsWith("~/", StringComparison.Ordinal))
                    {
                        _image = LoadContext.GetIconFromFile(__brooonly_Image, NullSize.Null, false, false);
                    }
                    else
                    {
                        _image = LoadContext.GetIcon(__brooonly_Image);
                    }
                }
            }
        }

        public BaseImageDrawable(LoadContext loadcontext)
            : base(loadcontext)
        {
        }

        public override DrawNode CreateNode(Widget w)
        {
            LoadImage();
            return new Node(this, w);
        }
    }
}
