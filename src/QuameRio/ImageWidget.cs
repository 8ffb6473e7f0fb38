/*
 * Displays a drawable parsed from the widget's "image" string property. _Update re-parses the
 * property when it changes, rebuilds the draw node and requests layout. OnMeasure sizes the widget
 * to padding plus the drawable's intrinsic size, and OnLayout places the node inside the padding.
 */
using System;

using Newtonsoft.Json;
using Zendazo;

namespace QuameRio {
    [ZendazoObject("image")]
    public class ImageWidget : Widget {
        Drawable _imgspec;
        DrawNode _img;
        StringZendazoProperty _imgprop;

        [ZendazoConstructor]
        public ImageWidget(Engine engine, LoadContext loadcontext)
            : base(engine, loadcontext, "image") {
            EnsureSelfNode();
        }

        [ZendazoProperty("image", Type = typeof(string))]
        public object Image {
            set { _imgprop.Set(this, value); }
        }

        protected override void _Dispose() {
            base._Dispose();
            _imgprop.Dispose();
        }

        protected override void _Update() {
            base._Update();

            // IfDirtyDoClean clears the dirty flag, so the drawable is parsed once per property
            // change rather than on every update.
            if (_imgprop.IfDirtyDoClean()) {
                _imgspec = Drawable.Parse(_loadcontext, _imgprop.Value);
                // The previous node is passed in, so repeated changes go through the helper with
                // the old node rather than building from nothing.
                _img = DrawNode.CreateHelper(this, _imgspec, State, _img, Nodes.Self);
                RequestLayout();
            }
        }

        public string _debug_image {
            get {
                return _imgprop.Value;
            }
        }

        protected override void OnMeasure(Mezz mw, Mezz mh, RectangleF clip) {
            var padding = GetPadding();
            float w = padding.TotalWidth;
            float h = padding.TotalHeight;

            // Without a parsed image the widget measures as its padding alone.
            if (_imgspec != null) {
                w += _imgspec.IntrinsicSize.Width;
                h += _imgspec.IntrinsicSize.Height;
            }

            SetMeasureSize(Mezz.Resolve(w, mw, this.Engine), Mezz.Resolve(h, mh, this.Engine));
        }

        protected override void OnLayout(float x, float y, int z, float w, float h, float scrolledx, float scrolledy, float clipx, float clipy, float clipw, float cliph) {
            base.OnLayout(x, y, z, w, h, scrolledx, scrolledy, clipx, clipy, clipw, cliph);

            var padding = GetPadding();
            // _img stays null until the image property has been applied once, so layout before
            // that shows nothing.
            _img?.Show(Nodes.Self, x + padding.Left, y + padding.Top, w - padding.TotalWidth, h - padding.TotalHeight, z + BaseThickness);
        }
    }
}
