using System.Collections.Generic;
using System.Drawing;

namespace QuameRio
{
    /// <summary>
    /// Offscreen target for a node whose children are drawn into a layer.
    /// </summary>
    public sealed class LayerSurface
    {
        // GPU/native stuff (only valid while engine is alive)
        internal uint Fbo;
        internal uint Texture;
        internal Size PixelSize;
        /// <summary>
        /// Together with HasFailedPixelSize, this keeps allocation from being retried at a size
        /// that already failed. A size change lets it try again.
        /// </summary>
        internal Size FailedPixelSize;   // last size whose AllocateRenderTexture failed (restore reallocates on change)
        internal uint Depth; // renderbuffer
        internal SizeF LogicalSize;
        internal bool HasContent;
        internal bool HasFailedPixelSize;

        // generation state
        internal ulong Signature;
        /// <summary>
        /// Used alongside Signature to decide whether the layer's content is still current.
        /// </summary>
        internal ulong Placement;
        internal int RenderCount;
        internal long LastSeenFrame;

        // render-time transients (may be null outside a frame)
        internal List<RenderBatch> PendingBatches;

        // redraw-path transients (refs valid only while one intermediate frame is rendering)
        internal RenNode Quad;
        /// <summary>
        /// FlatState and FlatLocation are taken together and must be kept in step.
        /// </summary>
        internal DrawState FlatState; // state snapshot taken when this became flat
        internal PointF FlatLocation; // screen location baked into FlatState at that time
        internal RenNode.RenderParameters Composite;
    }
}
