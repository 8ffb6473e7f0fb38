/*
 * Shows a DrooSurface as a textured rectangle in the render tree. Setting the surface property, or
 * a SurfaceChanged event from the bound surface, sets _dirtyds. _Update then copies the surface
 * pixels into a device texture asynchronously and calls RequestLayout. OnLayout attaches _op under
 * the widget's own node with that texture, or detaches it when there is none. OnMeasure asks for
 * the surface's logical size plus padding.
 */
using Cairo;
using System;
using System.Collections.Generic;
using System.Linq;
using Zendazo;

namespace QuameRio;

[ZendazoObject("canvas")]
public class CanvasWidget : Widget
{
    private RenNode _op;
    private DrooSurface _ds;
    private DeviceTexture _texture;
    private bool _disposed;
	
    [ZendazoConstructor]
	public CanvasWidget(Engine engine, LoadContext loadcontext) 
        : base(engine, loadcontext, "canvas")
    {
        // The self node must exist before layout, because OnLayout parents _op under Nodes.Self.
        EnsureSelfNode();
        _op = new RenNode(this) { ColorOpaque = true };
        _texture = null; 
        _disposed = false;
	}

    protected override void _Dispose()
    {
        base._Dispose();

        // The guard runs after base._Dispose, so a repeated call still reaches the base but
        // doesn't dispose the texture or the property twice.
        if (_disposed)
            return;
        _disposed = true;

        _surfaceprop.Dispose();

        if (_ds != null)
            _ds.SurfaceChanged -= ev_surfacechanged;

        _texture?.Dispose();
    }

    // Counter incremented each time a texture load starts, and the seq of
    // the load whose texture is currently shown, so a slower load can't
    // replace the texture of a newer one.
    private uint _loadseq;
    private uint _shownseq;

    protected override async void _Update()
    {
        base._Update();

        if (_surfaceprop.IfDirtyDoClean())
        {
            var ds = _surfaceprop.Value;
            if (ds != _ds)
            {
                // Moves the subscription from the old surface to the new one, so only the bound
                // surface can set _dirtyds. The reload itself waits for the _dirtyds check below.
                if (_ds != null) _ds.SurfaceChanged -= ev_surfacechanged;
                _ds = ds;
                if (_ds != null) _ds.SurfaceChanged += ev_surfacechanged;
                _dirtyds = true;
            }
        }

        if (_dirtyds)
        {
            _dirtyds = false;
            // Each pass takes a fresh sequence number before awaiting. A reload requested while
            // another is in flight gets a higher number.
            var seq = ++_loadseq;
            var surface = _ds?.Surface;

            if (surface != null)
            {
                // Retained across the await and released after the upload, so the pixel data
                // handed to LoadImageIntoTexture stays alive.
                surface.Retain();
                surface.Flush(); // Make sure cairo has finished any drawing
                var padding = GetPadding();
                var scale = Engine.ScaleFactor;
                // Example: a 210-wide widget with 10 of padding at scale 1.5 gives (210-10)*1.5 =
                // 300 device pixels. A 200-wide DrooSurface at 1.5 is also 300 pixels wide, so no
                // smoothing. At width 250 the device width becomes 360, which differs, so
                // smoothing turns on. A zero size never enables it.
                var deviceWidth = (int)Math.Round((Size.Width - padding.TotalWidth) * scale);
                var deviceHeight = (int)Math.Round((Size.Height - padding.TotalHeight) * scale);
                var logicalWidth = surface.Width;
                var logicalHeight = surface.Height;
                var stride = logicalWidth * logicalHeight * 4;

                // Smooth only when layout scales the texture.
                bool smooth = deviceWidth > 0 && deviceHeight > 0
                    && (deviceWidth != logicalWidth ||
                        deviceHeight != logicalHeight);
                if (smooth)
                    Base.Log.WriteWarning($"{logicalWidth}x{logicalHeight} canvas surface {Name} doesn't match device pixels ({deviceWidth}x{deviceHeight}), smoothing to avoid artifacts");

                var texture = await _engine.DeviceTarget.LoadImageIntoTexture(
                    surface.DataPtr, stride,
                    logicalWidth, logicalHeight,
                    smooth,
                    false,
                    false,
                    true,
                    false,
                    false,
                    TextureDataEncoding.RAW_BGRA8);
                surface.Release();

                // A load that finishes after a newer one was already shown
                // is dropped.
                if (seq < _shownseq)
                {
                    Base.Log.WriteDebug($"Wrong seq: {seq} < {_shownseq}, disposing of texture: {texture}");
                    texture?.Dispose();
                    return;
                }

                if (_texture != null)
                    _texture.Dispose();
                _texture = texture;

                RenNodeHelper.SetTexture(_op, texture);
                _shownseq = seq;
            }
            else
            {
                RenNodeHelper.SetTexture(_op, null);
                _texture?.Dispose();
                _texture = null;
                // Advancing _shownseq here means any older upload still in flight is dropped when
                // it completes, instead of bringing back a stale texture.
                _shownseq = seq;
            }

            RequestLayout();
        }
    }

    bool _dirtyds;

    /// <summary>
    /// Write-only bridge for the script property. The value is stored in _surfaceprop and only
    /// taken up when _Update sees the property dirty.
    /// </summary>
    [ZendazoProperty("surface", Required=true, Type=typeof(DrooSurface))]
    public object _brooonly_surface { set => _surfaceprop.Set(this, value); }
    ReferenceObjectZendazoProperty<DrooSurface> _surfaceprop;

    void ev_surfacechanged(DrooSurface ds)
    {
        _dirtyds = true;
        Dirty();
    }

    protected override void OnLayout(
        float x, float y, int z, float w, float h,
        float scrolledx, float scrolledy,
        float clipx, float clipy, float clipw, float cliph)
    {
        base.OnLayout(x, y, z, w, h, 
            scrolledx, scrolledy, clipx, clipy, clipw, cliph);

        if (_texture == null)
        {
            // Remove from rennode tree until we have a texture
            if (_op.Parent != null)
                _op.Parent.Remove(_op);

            return;
        }

        var padding = GetPadding();

        if (_op.Parent != Nodes.Self)
            Nodes.Self.Add(_op);

        // The UVs span from the texture origin to its content UV extent, so only the content
        // region is sampled.
        RenNodeHelper.NewRectangle(_op, ColorCache.White); // replaces any previous rectangle
        if (_texture != null)
            RenNodeHelper.SetRectangleTexture(_op, 0, 0, _texture.ContentUvWidth, _texture.ContentUvHeight);

        RenNodeHelper.SetRectangle(_op,
            _engine.GridFitClosest(x + padding.Left),
            _engine.GridFitClosest(y + padding.Top),
            z + BaseThickness,
            _engine.GridFitClosest(w - padding.TotalWidth),
            _engine.GridFitClosest(h - padding.TotalHeight));

        _op.MarkDirtyGeometry(true); 
    }

    protected override void OnMeasure(
        Mezz mw, Mezz mh,
        RectangleF clip)
    {
        var padding = GetPadding();

        // Example: a 200x100 surface with total padding 16 on each axis asks for 216x116 before
        // Mezz.Resolve applies the constraints. With no surface it asks for 0x0.
        SetMeasureSize(
            Mezz.Resolve(
                _ds == null ? 0 : _ds.Width + padding.TotalWidth,
                mw, Engine),
            Mezz.Resolve(
                _ds == null ? 0 : _ds.Height + padding.TotalHeight, 
                mh, Engine));
    }
}
