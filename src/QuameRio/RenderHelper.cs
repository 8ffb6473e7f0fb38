/*
 * Walks a render-node tree to produce draw batches and answers point hit tests against the same
 * tree. VisitNodes composes each node's draw state from its parent's, caching it on the node, and
 * hands every node with vertexes to a collector. When a device target is set, a node that requests
 * a layer has its subtree collected into that layer and appears in the walk as one textured quad.
 * BuildBatches then merges opaque items by draw key and splits the Z-sorted translucent items into
 * batches that keep overlapping items in order. Scratch lists are thread-static and reused, so
 * each thread batches without sharing them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace QuameRio
{
    public static partial class RenderHelper
    {
        /// <summary>
        /// Per-thread scratch collections, created lazily and emptied by Reused at the start of
        /// each use, so a thread that has never batched finds them null.
        /// </summary>
        [ThreadStatic] static List<(RenNode node,DrawKey key)> _items;
        [ThreadStatic] static List<(RenNode node,DrawKey key)> _layerItems;
        [ThreadStatic] static List<(RenNode node,DrawKey key)> _alphaNodes;
        [ThreadStatic] static List<(RenNode node,DrawKey key)> _skippedNodes;
        [ThreadStatic] static Dictionary<DrawKey,RenderBatch> _opaqueBatches;

        // The device target of the walk in progress, and whether that walk is inside a layer.
        [ThreadStatic] static DeviceTarget _layerTarget;
        /// <summary>
        /// While true, ComposeState uses the node's in-layer cache, and VisitNodes walks nested
        /// layer requests inline instead of compositing them again.
        /// </summary>
        [ThreadStatic] static bool _inLayer;

        /// <summary>
        /// Stores the new list back through the ref on first use, so the caller and the field
        /// always share one instance.
        /// </summary>
        static List<(RenNode node,DrawKey key)> Reused(ref List<(RenNode node,DrawKey key)> list)
        {
            if(list == null)
                list = new List<(RenNode node,DrawKey key)>();

            list.Clear();

            return list;
        }

        public static List<RenderBatch> BatchNodes(
            DeviceTarget deviceTarget,
            RenNode root)
        {
            OpenGlCapabilities glCaps = deviceTarget.OpenGlCapabilities;
            Reused(ref _items);
            // A non-null target is what lets VisitNodes composite layers. It is reset after the
            // walk so no later walk on this thread reuses this target.
            _layerTarget = deviceTarget;
            VisitNodes(root,DrawState.Root,CollectItem);
            _layerTarget = null;
            deviceTarget.SweepLayers();

            List<RenderBatch> result = BuildBatches(glCaps,_items);

            // Emptied after batching so the thread-static list doesn't keep node references alive
            // between frames.
            _items.Clear();
            return result;
        }

        internal static List<RenderBatch> BuildBatches(
            OpenGlCapabilities glCaps,
            List<(RenNode node,DrawKey key)> items)
        {
            List<(RenNode node,DrawKey key)> alphaNodes = Reused(ref _alphaNodes);

            Dictionary<DrawKey,RenderBatch> opaqueBatches =
                _opaqueBatches ?? (_opaqueBatches = new Dictionary<DrawKey,RenderBatch>());

            // Also cleared on entry, so batches from a pass that ended early can't leak into this
            // one.
            opaqueBatches.Clear();

            foreach((RenNode node,DrawKey key) in items)
            {
                // Opaque items with equal keys join one batch wherever they sit in the walk.
                // Translucent items keep their own order and are handled below.
                if(key.Opaque)
                {
                    if(!opaqueBatches.TryGetValue(key,out RenderBatch batch))
                    {
                        batch = new RenderBatch(key);
                        opaqueBatches[key] = batch;
                    }

                    batch.AddNode(node);
                }
                else
                {
                    alphaNodes.Add((node,key));
                }
            }

            List<RenderBatch> batches = opaqueBatches.Values.ToList();

            opaqueBatches.Clear();

            // Without hidden surface removal, nodes in each batch are sorted and batches are
            // ordered by descending MinZ. For example, a batch with MinZ 5 comes before one with
            // MinZ 2.
            if(!glCaps.HasHiddenSurfaceRemoval)
            {
                foreach(RenderBatch batch in batches)
                    batch.SortNodes();

                batches.Sort((a,b) => b.MinZ-a.MinZ);
            }

            // Translucent items are ordered by ascending Z, then by draw key, then by node Id,
            // which gives a total order so equal-Z items batch the same way every frame.
            alphaNodes.Sort((a,b) =>
                {
                    int dif = a.node.Z-b.node.Z;

                    if(dif == 0)
                        dif = a.key.CompareTo(b.key);

                    if(dif == 0)
                        dif = a.node.Id.CompareTo(b.node.Id);

                    return dif;
                });

            List<(RenNode node,DrawKey key)> skippedNodes =
                Reused(ref _skippedNodes);

            // Each pass starts a batch with the first remaining item and adds later items with the
            // same key, deferring items with other keys. A same-key item that overlaps a deferred
            // one must draw after it, so that item and all after it are deferred. For keys A1,B,A2
            // where B overlaps A2: pass one gives [A1] and defers B,A2; pass two gives [B]; pass
            // three gives [A2]. With no overlap the batches are [A1,A2] and [B]. Each pass batches
            // at least one item, so the loop ends, and an empty input runs one empty pass.
            do
            {
                RenderBatch nextChunk = null;
                DrawKey chunkDrawKey = default;

                for(int i = 0;i < alphaNodes.Count;i++)
                {
                    (RenNode node,DrawKey key) = alphaNodes[i];

                    if(nextChunk == null)
                    {
                        nextChunk = new RenderBatch(key);
                        nextChunk.AddNode(node);
                        chunkDrawKey = key;

                        batches.Add(nextChunk);
                    }
                    else if(chunkDrawKey.Equals(key))
                    {
                        if(OverlapsAny(node.ScreenHitTestBounds,skippedNodes))
                        {
                            skippedNodes.AddRange(alphaNodes.GetRange(i,alphaNodes.Count-i));
                            break;
                        }
                        else
                        {
                            nextChunk.AddNode(node);
                        }
                    }
                    else
                    {
                        skippedNodes.Add((node,key));
                    }
                }

                // Exchange list contents
                List<(RenNode node,DrawKey key)> tmpList = alphaNodes;
                // Swaps the lists. The consumed input is emptied and reused as the next pass's
                // deferred list, so no list is allocated per pass.
                tmpList.Clear();
                alphaNodes = skippedNodes;
                skippedNodes = tmpList;
            }
            while(alphaNodes.Count != 0);

            return batches;
        }

        static bool OverlapsAny(
            RectangleF bounds,
            List<(RenNode node,DrawKey key)> nodes)
        {
            foreach((RenNode node,DrawKey key) in nodes)
            {
                if(bounds.IntersectsWith(node.ScreenHitTestBounds))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing without a target, when the device has ARB_buffer_storage, or when the node
        /// has no allocations. Otherwise it unmaps every buffer that is still mapped before the
        /// node is drawn.
        /// </summary>
        static void UnmapVertexBuffersForDraw(RenNode node,DeviceTarget target)
        {
            if(target == null || target.OpenGlCapabilities.HasARB_buffer_storage ||
               node.VertexBufferAllocations == null)
            {
                return;
            }

            foreach(DeviceTarget.VertexBufferAllocation alloc in node.VertexBufferAllocations)
            {
                DeviceTarget.VertexBuffer vertexBuffer = alloc.VertexBuffer;

                if(vertexBuffer.MappedBuffer != IntPtr.Zero)
                    vertexBuffer.UnmapBuffer();
            }
        }

        /// <summary>
        /// Items with opacity at or below zero are dropped unless they carry a custom shader.
        /// </summary>
        static readonly Action<RenNode,DrawKey> CollectItem = (node,nodeKey) =>
            {
                if(nodeKey.Opacity > 0f || nodeKey.CustomShader != null)
                    _items.Add((node,nodeKey));
            };

        static readonly Action<RenNode,DrawKey> NoAction = (n,p) => {};

        /// <summary>
        /// Returns false, without calling nodeAction, when the subtree yields no items or
        /// EnsureLayer fails. VisitNodes returns after this call either way, so the subtree then
        /// adds nothing to the walk.
        /// </summary>
        static bool CompositeLayer(
            RenNode node,
            DrawState nodeState,
            Action<RenNode,DrawKey> nodeAction)
        {
            DeviceTarget dt = _layerTarget;
            Widget w = node.Widget;
            float scale = dt.LayerScaleFactor;
            Size px = LayerCompositing.PixelSize(w.Size,scale);

            LayerSurface layer = node.Layer??(node.Layer = new LayerSurface());

            // Rebuilt only when the widget moves. The translate puts the widget's top-left at
            // (2,2) in the layer, which matches MarginPx below. A widget at (100,50) gets a
            // translate of (-98,-48).
            if(layer.FlatState == null || layer.FlatLocation != w.Location)
            {
                layer.FlatState = new DrawState(
                    GlMatrix.NewTranslate(-w.Location.X+2,-w.Location.Y+2,0),
                    RectangleF.All,
                    1f,1f,default,0f,GlMatrix.Identity);
                layer.FlatLocation = w.Location;
            }

            DrawState flat = layer.FlatState;

            List<(RenNode node,DrawKey key)> items = Reused(ref _layerItems);
            // The signature starts from the pixel size, so a resize alone changes it. Each item
            // then mixes in its Id, its key's content, and the identity hash of its allocation
            // list, which tracks the list instance rather than its contents.
            ulong content = LayerCompositing.Mix((ulong)px.Width,(ulong)px.Height);
            // Transforms are hashed separately, so NeedsRender can tell a placement change from a
            // content change.
            ulong placement = 0;
            bool dirty = false;
            bool ownDirtyDeferred = false;
            int maxZ = int.MinValue;

            // maxZ is the highest node in the subtree, not the widget's own Z.
            Action<RenNode,DrawKey> collect = (n,p) =>
                {
                    if(p.Opacity <= 0 && p.CustomShader == null)
                        return;

                    items.Add((n,p));

                    if(n.Z > maxZ)
                        maxZ = n.Z;

                    content = LayerCompositing.Mix(content,n.Id);
                    content = p.MixContent(content);

                    content = LayerCompositing.Mix(
                        content,
                        (ulong)RuntimeHelpers.GetHashCode(
                            n.VertexBufferAllocations));

                    // A dirty layer node whose widget is transition-animating doesn't force a
                    // re-render. It also keeps its dirty flags when the cached raster is reused
                    // below.
                    if(n.Dirty || n.DirtyGeometry)
                    {
                        if(n == node && w.TransitionAnimating)
                            ownDirtyDeferred = true;
                        else
                            dirty = true;
                    }

                    placement = LayerCompositing.Mix(placement,
                        (uint)p.Transform.GetHashCode());
                };

            // The finally resets the flag even if the walk throws; otherwise later walks on this
            // thread would use in-layer caches and never composite layers.
            _inLayer = true;
            try
            {
                // The layer node's own geometry is keyed against the flat state alone. Its own
                // declared state reaches the screen through nodeState on the composite quad.
                if(node.VertexBufferAllocations != null)
                    collect(node,new DrawKey(node.RenderParams,flat));

                if(node.Children != null)
                {
                    foreach(RenNode child in node.Children)
                    {
                        if(child.Widget == null || child.Widget.ReallyVisible)
                            VisitNodes(child,flat,collect);
                    }
                }
            }
            finally
            {
                _inLayer = false;
            }

            // items is thread-static, so it is emptied on the failure path below as well as after
            // use.
            if(items.Count == 0)
                return false;

            if(!dt.EnsureLayer(layer,px))
            {
                items.Clear();
                return false;
            }

            // On re-render, the new signature and placement are stored and the items are batched
            // for the layer. Otherwise the cached raster is reused and the items' dirty flags are
            // cleared.
            if(LayerCompositing.NeedsRender(
                layer.HasContent,
                dirty || content != layer.Signature,
                placement != layer.Placement,
                w.TransitionAnimating))
            {
                layer.Signature = content;
                layer.Placement = placement;
                layer.PendingBatches = BuildBatches(dt.OpenGlCapabilities,items);
                dt.QueueLayer(layer);
            }
            else
            {
                foreach((RenNode n,_) in items)
                {
                    // Reused: the cached raster stands in for them.
                    if(!(n == node && ownDirtyDeferred))
                    {
                        n.Dirty = false;
                        n.DirtyGeometry = false;
                    }
                }
            }

            items.Clear();

            RenNode quad = layer.Quad;

            if(quad == null)
            {
                // The quad is built once per layer. Because HitTest returns at HiddenFromHitTest,
                // hits still reach the real nodes underneath.
                layer.Quad = quad = new RenNode(w) { HiddenFromHitTest = true };
                RenNodeHelper.NewRectangle(quad,Color.FromArgb(255,255,255,255));
                // A flipped v range for sampling the layer texture.
                RenNodeHelper.SetRectangleTextureF(quad,0,1,1,0);
            }

            const float MarginPx = 2f;

            // The quad is placed at maxZ so it sorts with the subtree's topmost node. It is sized
            // in layout units, so 204 px at scale 2 gives a width of 102.
            RenNodeHelper.SetRectangle(quad,
                w.Location.X-MarginPx,w.Location.Y-MarginPx,maxZ,
                px.Width/scale,px.Height/scale);
            quad.MarkDirtyGeometry(true);

            // Rebuilt when missing or when the layer's texture handle has changed since it was
            // built.
            if(layer.Composite == null || layer.Composite.Texture != layer.Texture)
            {
                layer.Composite = new RenNode.RenderParameters
                    {
                        Texture = layer.Texture,
                        MaskTexture = 0,
                        Luma = 0,
                        AlphaMaskOnly = false,
                        CustomShader = null,
                        Premultiplied = true,
                        TextureOpaque = false,
                        MaskTextureOpaque = true,
                        ColorOpaque = true
                    };
            }

            // nodeState is the layer node's state composed through its ancestors, so their opacity
            // and transform apply once to the whole raster.
            DrawKey compositeKey = new DrawKey(layer.Composite,nodeState);

            // Updated every frame so OverlapsAny compares against the quad's current screen area.
            quad.ScreenHitTestBounds = HitTestGeometry
                .ScreenBoundsOf(quad.HitTestBounds,compositeKey.Transform);

            UnmapVertexBuffersForDraw(quad,dt);
            nodeAction(quad,compositeKey);

            return true;
        }

        internal static RectangleF TransformBounds(
            RectangleF bounds,
            GlMatrix transform)
        {
            return TransformedAabb.Of(bounds,transform);
        }

        /// <summary>
        /// Walks a node and its visible subtree, handing each node that holds vertexes to collect
        /// with its draw key (its params under the state composed from the root). A node that asks
        /// for a layer is drawn into its offscreen layer and stands in the walk as one composite
        /// quad; inside a layer the nodes compose against the layer's flat state.
        /// </summary>
        static void VisitNodes(RenNode node,DrawState parentState,Action<RenNode,DrawKey> collect)
        {
            // One cache per mode, since the parent state differs inside and outside a layer. With
            // separate caches, alternating walks don't evict each other.
            DrawState state = _inLayer
                ? ComposeState(ref node.ComposedStateInLayer,node,parentState)
                : ComposeState(ref node.ComposedState,node,parentState);

            // The walk stops at the composite quad, because the subtree's nodes were already
            // collected into the layer.
            if(node.LayerRequested && !_inLayer && _layerTarget != null && node.Widget != null)
            {
                CompositeLayer(node,state,collect);
                return;
            }

            if(node.VertexBufferAllocations != null)
                collect(node,new DrawKey(node.RenderParams,state));

            if(node.Children != null)
            {
                foreach(RenNode child in node.Children)
                {
                    if(child.Widget == null || child.Widget.ReallyVisible)
                        VisitNodes(child,state,collect);
                }
            }
        }

        /// <summary>
        /// Returns the parent's state for a node that declares nothing. Otherwise it returns the
        /// cached state while the parent and ParamsVersion are unchanged: with version 3 cached and
        /// still 3, no compose happens, and bumping the version to 4 recomputes.
        /// </summary>
        static DrawState ComposeState(ref RenNode.StateCache cache,RenNode node,DrawState parentState)
        {
            // A node that declares nothing shares its parent's state.
            if(!DrawState.Declares(node.RenderParams))
            {
                // The cache is dropped so a stale result can't be returned if the node later
                // declares state again.
                if(cache.Result != null)
                    cache = default;

                return parentState;
            }

            // The cached state is current only for the same parent and the same params version.
            if(cache.Result != null && cache.Parent == parentState && cache.Version == node.ParamsVersion)
                return cache.Result;

            cache.Result = DrawState.Compose(parentState,node.RenderParams);
            cache.Parent = parentState;
            cache.Version = node.ParamsVersion;
            return cache.Result;
        }

        public static HitList HitTest(
            RenNode node,
            float x, float y,
            HitFlags flags = HitFlags.None)
        {
            List<HitItem> hits = new List<HitItem>();

            HitTest(node,GlMatrix.Identity,x,y, Rectangle.All,hits);

            // Sorted topmost first, with display geometry as part of the comparison.
            hits.Sort((a,b) => HitTestGeometry.CompareTopmost(
                a.Node.Z,
                a.IsDisplayGeometry,
                b.Node.Z,
                b.IsDisplayGeometry));

            HitList result = new HitList();
            Dictionary<Widget,Hit> hitsByWidget = new Dictionary<Widget,Hit>();

            // Hits whose widget is absent, not really visible or not hit-testable map to null.
            // hitsByWidget is filled for the ancestor lookup below.
            HitTestGeometry.GroupByWidgetInOrder(
                hits,
                h => h.Node.Widget != null && h.Node.Widget.ReallyVisible && h.Node.Widget.HitTestable ? h.Node.Widget : null,
                widget => new Hit { Widget = widget },
                (hit,h) => hit.Items.Add(h),
                hit => result.Add(hit),
                hitsByWidget);

            // i advances only when an entry is kept, because RemoveAt moves the next entry into
            // slot i.
            for(int i = 0;i < result.Count;)
            {
                bool remove = false;

                if(!remove && (flags & HitFlags.IncludeToolTips) == 0 &&
                    result[i].Widget.ToplevelParent is ToolTipWidget)
                {
                    remove = true;
                }

                if(!remove && (flags & HitFlags.IncludeTransparent) == 0 &&
                    ((WindowWidget)result[i].Widget.ToplevelParent).IsTransparent)
                {
                    remove = true;
                }

                if(!remove && (flags & HitFlags.ExcludeTransparentForWheel) != 0)
                {
                    if(result[i].Widget.ToplevelParent.IsTransparentToWheel)
                        remove = true;
                    else if(result[i].Widget.IsTransparentToWheel)
                        remove = true;
                }

                if(remove)
                    result.RemoveAt(i);
                else
                    i++;
            }

            // Only the topmost surviving widget and its full ancestor chain are returned. An
            // ancestor without its own hit gets an empty Hit, so the chain has no gaps.
            HitList finalResult = new HitList();

            if(result.Count != 0)
            {
                finalResult.Add(result[0]);

                for(Widget widget = result[0].Widget.Parent;widget != null;widget = widget.Parent)
                {
                    Hit hit;

                    if(hitsByWidget.TryGetValue(widget,out hit))
                    {
                        finalResult.Add(hit);
                    }
                    else
                    {
                        hit = new Hit();
                        hit.Widget = widget;
                        finalResult.Add(hit);
                    }
                }   
            }

            return finalResult;
        }

        public static void HitTest(
            RenNode node,GlMatrix transform,
            float x,float y,
            Rectangle scissor,
            List<HitItem> hits
            )
        {
            // Returning here also skips the whole subtree.
            if(node.HiddenFromHitTest)
                return;

            // A point outside the node's screen bounds prunes the node and all its children.
            if(!HitTestGeometry.WithinScreenBounds(node.ScreenHitTestBounds,x,y))
                return;

            if(node.HitTestVertexes != null)
            {
                // Vertexes come in groups of four per quad, and only the first quad that contains
                // the point is recorded.
                for(int i = 0;i < node.HitTestVertexes.Length;i += 4)
                {
                    if(HitTestGeometry.QuadContains(node.HitTestVertexes,i,transform,x,y))
                    {
                        GlVector tl = HitTestGeometry.Project(node.HitTestVertexes,i,transform);
                        GlVector tr = HitTestGeometry.Project(node.HitTestVertexes,i+1,transform);

                        HitItem hit = new HitItem();
                        hit.Node = node;
                        hit.IsDisplayGeometry = false;
                        hit.Quad = new Vertex[4];
                        hit.Quad[0] = node.HitTestVertexes[i];
                        hit.Quad[1] = node.HitTestVertexes[i+1];
                        hit.Quad[2] = node.HitTestVertexes[i+2];
                        hit.Quad[3] = node.HitTestVertexes[i+3];
                        // Offsets from the projected first and second corners. With x=120 and
                        // tl.m1=100, X is 20.
                        hit.X = (x-tl.m1);
                        hit.Y = (y-tr.m2);

                        hits.Add(hit);

                        break;
                    }
                }
            }

            if(node.Children != null)
            {
                // Iterates a copy of Children so the walk isn't broken if the child list changes
                // meanwhile. Children are tested under node.Transform*transform.
                foreach(RenNode child in node.Children.ToList())
                    HitTest(child,node.Transform*transform,x,y, scissor, hits);
            }
        }
    }
}
