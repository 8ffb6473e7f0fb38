using System;
using System.Collections.Generic;
using System.Drawing;
using QuameRio.OpenGL;
using Base;

namespace QuameRio
{
    /// <summary>
    /// The offscreen layers widgets are composited through: each one a framebuffer with a colour
    /// texture and a depth buffer, reused by size and held within the layer memory budget.
    /// </summary>
    public partial class DeviceTarget
    {
        readonly List<LayerSurface> _queuedlayers = new List<LayerSurface>();
        readonly LayerPool<LayerSurface> _layerpool = new LayerPool<LayerSurface>();

        /// <summary>
        /// Gives the layer a framebuffer of px device pixels: its own when the size is unchanged,
        /// else a spare one of that size, else a new one while the layer memory budget allows.
        /// Returns false when it has none.
        /// </summary>
        public bool EnsureLayer(LayerSurface layer, Size px)
        {
            layer.LastSeenFrame = Environment.TickCount64;
            if (layer.Fbo != 0 && layer.PixelSize == px) return true;
            if (layer.HasFailedPixelSize && layer.FailedPixelSize == px) return false;

            if (layer.Fbo != 0)
            {
                _layerpool.Recycle(layer.PixelSize, Detach(layer), Environment.TickCount64);
            }
            if (_layerpool.TryTake(px, out var spare))
            {
                layer.Fbo = spare.Fbo;
                layer.Texture = spare.Texture;
                layer.Depth = spare.Depth;
                layer.PixelSize = px;
                layer.HasContent = false;
                return true;
            }
            var need = LayerCompositing.Bytes(px);
            if (!_layerpool.Fits(need))
            {
                _layerpool.Evict(Environment.TickCount64, need, FreeLayer);
            }
            if (!_layerpool.Fits(need))
            {
                layer.HasFailedPixelSize = true;
                layer.FailedPixelSize = px;
                return false;
            }

            Gl.glGenTextures(1, out uint tex);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, tex);
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA8, px.Width, px.Height, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, IntPtr.Zero);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP_TO_EDGE);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, State.Texture0);

            uint depth = 0;
            Gl.glGenRenderbuffers(1, ref depth);
            Gl.glBindRenderbuffer(Gl.GL_RENDERBUFFER, depth);
            Gl.glRenderbufferStorage(Gl.GL_RENDERBUFFER, Gl.GL_DEPTH_COMPONENT24, px.Width, px.Height);

            Gl.glGenFramebuffers(1, out uint fbo);
            Gl.glBindFramebuffer(Gl.GL_FRAMEBUFFER, fbo);
            Gl.glFramebufferTexture2D(Gl.GL_FRAMEBUFFER, Gl.GL_COLOR_ATTACHMENT0, Gl.GL_TEXTURE_2D, tex, 0);
            Gl.glFramebufferRenderbuffer(Gl.GL_FRAMEBUFFER, Gl.GL_DEPTH_ATTACHMENT, Gl.GL_RENDERBUFFER, depth);
            var complete = Gl.glCheckFramebufferStatus(Gl.GL_FRAMEBUFFER) == Gl.GL_FRAMEBUFFER_COMPLETE;
            Gl.glBindFramebuffer(Gl.GL_FRAMEBUFFER, TargetFramebufferId);

            if (!complete)
            {
                Log.WriteWarning("[layers] framebuffer of {0}x{1} is incomplete", px.Width, px.Height);
                FreeLayer(new LayerSurface { Fbo = fbo, Texture = tex, Depth = depth });
                layer.HasFailedPixelSize = true;
                layer.FailedPixelSize = px;
                return false;
            }

            _layerpool.Added(px);
            layer.Fbo = fbo;
            layer.Texture = tex;
            layer.Depth = depth;
            layer.PixelSize = px;
            layer.HasContent = false;
            layer.HasFailedPixelSize = false;
            return true;
        }

        static LayerSurface Detach(LayerSurface layer)
        {
            var held = new LayerSurface { Fbo = layer.Fbo, Texture = layer.Texture, Depth = layer.Depth, PixelSize = layer.PixelSize };
            layer.Fbo = 0;
            layer.Texture = 0;
            layer.Depth = 0;
            layer.HasContent = false;
            return held;
        }

        static void FreeLayer(LayerSurface held)
        {
            var fbo = held.Fbo;
            var tex = held.Texture;
            var depth = held.Depth;
            Gl.glDeleteFramebuffers(1, ref fbo);
            Gl.glDeleteTextures(1, ref tex);
            Gl.glDeleteRenderbuffers(1, ref depth);
        }

        /// <summary>
        /// Marks the layer to be drawn (from its PendingBatches) before the frame that shows it.
        /// </summary>
        public void QueueLayer(LayerSurface layer)
        {
            if (!_queuedlayers.Contains(layer)) _queuedlayers.Add(layer);
        }

        /// <summary>
        /// Takes the layers queued since the last call, in the order they were queued.
        /// </summary>
        internal List<LayerSurface> TakeQueuedLayers()
        {
            var layers = new List<LayerSurface>(_queuedlayers);
            _queuedlayers.Clear();
            return layers;
        }

        /// <summary>
        /// Frees the spare layer framebuffers that have gone unused for a while.
        /// </summary>
        public void SweepLayers()
        {
            _layerpool.Sweep(Environment.TickCount64, FreeLayer);
        }
    }
}
