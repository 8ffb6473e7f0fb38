using System;
using AppKit;
using CoreAnimation;
using CoreFoundation;
using CoreGraphics;
using QuameRio.OpenGL;

namespace QuameRio
{
    /// <summary>
    /// Presents rendered frames through a <see cref="CALayer"/> whose <c>contents</c> are <see cref="IOSurface.IOSurface"/>s.
    ///
    /// Each surface backs a framebuffer directly, so rendering writes the presented pixels and there is no final copy.
    /// </summary>
    internal sealed class MacLayerPresenter : System.IDisposable
    {
        /// <summary>
        /// Number of surfaces the frames rotate through. When no other surface is free, the next one in turn is drawn
        /// into anyway, because refusing would stall the loop; this is only logged once.
        /// </summary>
        private const int SurfaceCount = 4;

        /// <summary>
        /// kCVPixelFormatType_32BGRA.
        /// </summary>
        private const int PixelFormatBgra = 0x42475241;

        private const string IOSurfaceLibrary = "/System/Library/Frameworks/IOSurface.framework/IOSurface";

        private readonly NSOpenGLContext _context;

        /// <summary>
        /// One depth buffer shared by the framebuffers of every surface, not one per surface: each frame clears it.
        /// </summary>
        private uint _depthRenderbuffer;
        /// <summary>
        /// The sublayer of the host layer that shows the surfaces, flipped vertically to match the renderer's orientation.
        /// </summary>
        private readonly CALayer _layer;
        /// <summary>
        /// Slot i and _inUse[i] refer to the same surface; both arrays have SurfaceCount entries.
        /// </summary>
        private readonly Slot[] _slots = new Slot[SurfaceCount];
        /// <summary>
        /// Zero means nothing is allocated, so the next PrepareFramebuffer with a positive size
        /// allocates.
        /// </summary>
        private int _width;
        private int _height;
        /// <summary>
        /// Index of the slot being drawn into for the frame in progress.
        /// </summary>
        private int _current;
        private CGRect _bounds;
        private readonly bool[] _inUse = new bool[SurfaceCount];
        private bool _reuseLogged;

        public MacLayerPresenter(NSOpenGLContext context, CALayer host)
        {
            _context = context;
            _layer = new CALayer();
            _layer.Opaque = true;
            // Scale (1, -1) turns the layer upside down about its centre; Present sets Position to
            // the midpoint so the flip stays in place.
            _layer.AffineTransform = CGAffineTransform.MakeScale(1, -1);
            host.InsertSublayer(_layer, 0);
        }

        [System.Runtime.InteropServices.DllImport(IOSurfaceLibrary, EntryPoint = "IOSurfaceSetValue")]
        private static extern void IOSurfaceSetValue(System.IntPtr buffer, System.IntPtr key, System.IntPtr value);

        /// <summary>
        /// A surface and the resources that draw into it, kept together so they are created and disposed as one.
        /// </summary>
        private struct Slot
        {
            public IOSurface.IOSurface Surface;
            public uint Texture;
            public uint Framebuffer;
        }

        /// <summary>
        /// Runs the change in a transaction with actions disabled, so the contents never fade in and a resize is not
        /// animated.
        /// </summary>
        private static void WithoutAnimation(System.Action change)
        {
            CATransaction.Begin();
            CATransaction.DisableActions = true;
            try
            {
                change();
            }
            finally
            {
                CATransaction.Commit();
            }
        }

        /// <summary>
        /// Records the bounds the layer is laid out to when the next frame is presented.
        /// </summary>
        public void Layout(CGRect bounds)
        {
            _bounds = bounds;
        }

        /// <summary>
        /// Reallocates every surface when the size changes. A failure releases everything before
        /// rethrowing, so no half-built set is left. A zero size leaves framebuffer 0.
        /// </summary>
        public uint PrepareFramebuffer(int width, int height)
        {
            if (width != _width || height != _height)
            {
                try
                {
                    Allocate(width, height);
                }
                catch (System.Exception ex)
                {
                    Release();
                    if (ex is BadOpenGLException)
                    {
                        throw;
                    }
                    throw new BadOpenGLException($"layer presenter surfaces failed: {ex.Message}", ex);
                }
            }
            // Returns 0 when nothing is allocated, which binds the default framebuffer.
            return _slots[_current].Framebuffer;
        }

        public void Present()
        {
            // Flushes so the GL commands writing the surface are submitted before the compositor
            // reads it.
            Gl.glFlush();

            // A zero size allocates no surfaces, so there is nothing to show.
            if (_slots[_current].Surface == null)
            {
                return;
            }

            WithoutAnimation(() =>
            {
                _layer.Bounds = new CGRect(CGPoint.Empty, _bounds.Size);
                _layer.Position = new CGPoint(_bounds.GetMidX(), _bounds.GetMidY());
                _layer.SetContents(_slots[_current].Surface);
            });

            // Each surface's in-use flag is read after it is handed to the layer, so the one just
            // shown counts as busy.
            for (var i = 0; i < SurfaceCount; i++)
            {
                _inUse[i] = _slots[i].Surface.InUse;
            }
            var next = SurfaceRing.NextFree(_current, _inUse);
            if (next < 0)
            {
                if (!_reuseLogged)
                {
                    Base.Log.WriteWarning("[broo/window] every layer presenter surface is in use, so a frame draws into one the compositor still shows");
                    _reuseLogged = true;
                }
                // Every surface is busy, so the next one in ring order is reused. With 4 surfaces
                // and current 3, this gives 0.
                next = (_current + 1) % SurfaceCount;
            }
            _current = next;
        }

        /// <summary>
        /// Creates the shared depth buffer, then for every surface an IOSurface, a texture bound to it and a framebuffer.
        /// </summary>
        private void Allocate(int width, int height)
        {
            // An empty surface is unusable.
            Release();
            // Checked after Release, so a zero size still frees the old surfaces and leaves the
            // width at 0.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // Stored depth is 24 bits and must match the surfaces' size, because every framebuffer
            // attaches this one buffer.
            Gl.glGenRenderbuffers(1, ref _depthRenderbuffer);
            Gl.glBindRenderbuffer(Gl.GL_RENDERBUFFER, _depthRenderbuffer);
            Gl.glRenderbufferStorage(Gl.GL_RENDERBUFFER, Gl.GL_DEPTH_COMPONENT24, width, height);
            Gl.glBindRenderbuffer(Gl.GL_RENDERBUFFER, 0);

            // The colour space is attached to the surface itself, so the composition does not have to guess how to
            // interpret the pixels.
            using (var colourSpace = CGColorSpace.CreateWithName(CGColorSpaceNames.Srgb))
            using (var colourSpaceKey = new CFString("IOSurfaceColorSpace"))
            using (var colourSpaceValue = colourSpace.ToPropertyList())
            {
                for (var i = 0; i < SurfaceCount; i++)
                {
                    var surface = new IOSurface.IOSurface(new IOSurface.IOSurfaceOptions
                    {
                        Width = width,
                        Height = height,
                        BytesPerElement = 4,
                        PixelFormat = PixelFormatBgra
                    });
                    // The sRGB colour space is set on each surface before any texture is bound to
                    // it.
                    IOSurfaceSetValue(surface.Handle, colourSpaceKey.Handle, colourSpaceValue.Handle);

                    Gl.glGenTextures(1, out var texture);
                    // Stored before the binding can fail, so Release still deletes this texture
                    // and surface.
                    _slots[i] = new Slot { Surface = surface, Texture = texture };

                    // Cgl.h: "You should not use glTexParameter on a texture object that has been initialized with a
                    // surface... (e.g., GL_TEXTURE_MIN_FILTER has a default of GL_NEAREST_MIPMAP_LINEAR which will make
                    // the texture uncomplete...)". The defaults are left untouched.
                    Gl.glBindTexture(Gl.GL_TEXTURE_RECTANGLE, texture);
                    // The texture is backed by the surface's memory, so drawing into the
                    // framebuffer writes the pixels the layer shows.
                    var cglError = Cgl.CGLTexImageIOSurface2D((System.IntPtr)_context.CGLContext.Handle, Gl.GL_TEXTURE_RECTANGLE,
                        Gl.GL_SRGB8_ALPHA8, width, height, Gl.GL_BGRA, Gl.GL_UNSIGNED_INT_8_8_8_8_REV, surface.Handle, 0);
                    Gl.glBindTexture(Gl.GL_TEXTURE_RECTANGLE, 0);
                    if (cglError != 0)
                    {
                        throw new BadOpenGLException($"CGLTexImageIOSurface2D failed: {cglError}");
                    }

                    // Written straight into the slot, so a failed completeness check still leaves
                    // the framebuffer for Release to delete.
                    Gl.glGenFramebuffers(1, out _slots[i].Framebuffer);
                    var fbo = _slots[i].Framebuffer;
                    Gl.glBindFramebuffer(Gl.GL_FRAMEBUFFER, fbo);
                    Gl.glFramebufferTexture2D(Gl.GL_FRAMEBUFFER, Gl.GL_COLOR_ATTACHMENT0, Gl.GL_TEXTURE_RECTANGLE, texture, 0);
                    Gl.glFramebufferRenderbuffer(Gl.GL_FRAMEBUFFER, Gl.GL_DEPTH_ATTACHMENT, Gl.GL_RENDERBUFFER, _depthRenderbuffer);
                    var status = Gl.glCheckFramebufferStatus(Gl.GL_FRAMEBUFFER);
                    Gl.glBindFramebuffer(Gl.GL_FRAMEBUFFER, 0);
                    if (status != Gl.GL_FRAMEBUFFER_COMPLETE)
                    {
                        throw new BadOpenGLException($"IOSurface framebuffer is incomplete: 0x{status:x}");
                    }
                }
            }

            // Set only after every slot has succeeded; on failure Release leaves the size at 0 and
            // the next call retries.
            _width = width;
            _height = height;
            _current = 0;
            Base.Log.WriteDebug($"[broo/window] layer presenter surfaces: {width}x{height}");
        }

        /// <summary>
        /// Deletes every framebuffer, texture and surface and the depth buffer. Each is cleared once released, so a
        /// second call is harmless, which the cleanup of a failed allocation relies on.
        /// </summary>
        private void Release()
        {
            for (var i = 0; i < SurfaceCount; i++)
            {
                if (_slots[i].Framebuffer != 0)
                {
                    Gl.glDeleteFramebuffers(1, ref _slots[i].Framebuffer);
                }
                if (_slots[i].Texture != 0)
                {
                    Gl.glDeleteTextures(1, ref _slots[i].Texture);
                }
                _slots[i].Surface?.Dispose();
                // Resets the handles to 0 and the surface to null, so a repeated release skips
                // them.
                _slots[i] = default;
            }
            if (_depthRenderbuffer != 0)
            {
                Gl.glDeleteRenderbuffers(1, ref _depthRenderbuffer);
            }
            _depthRenderbuffer = 0;
            _width = 0;
            _height = 0;
        }

        public void Dispose()
        {
            // The layer is detached from the host before the surfaces it shows are released.
            WithoutAnimation(() =>
            {
                _layer.RemoveFromSuperLayer();
                _layer.SetContents(null);
            });
            // GL objects are deleted, so the owning context must still be current here.
            Release();
            _layer.Dispose();
        }
    }
}
