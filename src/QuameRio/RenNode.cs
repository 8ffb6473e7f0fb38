/*
 * A node in a render tree holds the drawing parameters for one piece of a widget, vertex storage
 * taken from the widget engine's DeviceTarget, and links to a parent and its children. Every
 * parameter setter writes into one private RenderParameters object and bumps ParamsVersion only
 * when the value really changes, so a stored version shows whether the parameters moved since. Add
 * and Remove keep the tree linked and call MarkDirty, which flags the node Dirty and walks upward
 * setting NeedsUpdate. AllocateVertexes, RecycleVertexes and Dispose hand vertex allocations back
 * to the same DeviceTarget before replacing or dropping them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace QuameRio
{
    public class RenNode : IDisposable
    {
        /// <summary>
        /// One counter shared by every node; the constructor post-increments it, so the first node
        /// gets id 0, the next 1, and so on.
        /// </summary>
        static UInt64 __id;
        protected UInt64 _id;

        private RenderParameters _renderParams;
        /// <summary>
        /// Starts at 0 and is raised only by the setters below, and only on a real change: on a
        /// fresh node, setting Opacity to 1 leaves it at 0, while setting 0.5 makes it 1.
        /// </summary>
        internal int   ParamsVersion; // bump whenever _renderParams changes

        internal struct StateCache { public DrawState Parent, Result; public int Version; }
        internal StateCache ComposedState;        // widget shader, no layer healing
        internal StateCache ComposedStateInLayer; // widget shader + texture to replace when in a layer

        public Tri GradientMap;
        public uint GradientMapColor1, GradientMapColor2, GradientMapColor3;
        public float GradientMapColor2Pos;
        public float Hue;
        public float Saturation;
        public float Value;
        internal int Z;

        public DeviceTarget.VertexBufferAllocation[] VertexBufferAllocations;
        public int VbaIndex; // guaranteed room for the next BeginSegment.Length vertexes in VertexBufferAllocations[VbaIndex]

        public Vertex[] HitTestVertexes;
        
        /// <summary>
        /// Set on ancestors by MarkDirty. The upward walk stops at the first node where this is
        /// already true, so it relies on every node above a flagged node being flagged too.
        /// </summary>
        internal bool NeedsUpdate;
        /// <summary>
        /// While true, MarkDirty returns at once without touching ancestors.
        /// </summary>
        internal bool Dirty;
        internal bool DirtyGeometry;
        internal bool HiddenFromHitTest;

        // Layer shell (children become offscreen)
        internal bool LayerRequested;
        internal LayerSurface Layer;

        internal Widget Widget;

        public UInt64 Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Returns the live object, not a copy, so callers see later setter changes; writing its
        /// fields directly does not bump ParamsVersion.
        /// </summary>
        internal RenderParameters RenderParams
        {
            get
            {
                return _renderParams;
            }
        }

        public uint Texture
        {
            get
            {
                return _renderParams.Texture;
            }
            set
            {
                // Each setter here and below compares first, so assigning an equal value changes
                // nothing and leaves ParamsVersion alone.
                if (_renderParams.Texture != value) { _renderParams.Texture = value; ParamsVersion++; }
            }
        }

        public uint MaskTexture
        {
            get
            {
                return _renderParams.MaskTexture;
            }
            set
            {
                if (_renderParams.MaskTexture != value) { _renderParams.MaskTexture = value; ParamsVersion++; }
            }
        }

        public RectangleF Scissor
        {
            get
            {
                return _renderParams.Scissor;
            }
            set
            {
                if (_renderParams.Scissor != value) { _renderParams.Scissor = value; ParamsVersion++; }
            }
        }

        public GlMatrix Transform
        {
            get
            {
                return _renderParams.Transform;
            }
            set
            {
                if (_renderParams.Transform != value) { _renderParams.Transform = value; ParamsVersion++; }
            }
        }

        public float Opacity
        {
            get
            {
                return _renderParams.Opacity;
            }
            set
            {
                // Float comparison: a NaN never equals itself, so assigning NaN bumps
                // ParamsVersion on every set.
                if (_renderParams.Opacity != value) { _renderParams.Opacity = value; ParamsVersion++; }
            }
        }

        public float Brightness
        {
            get
            {
               return _renderParams.Brightness;
            }
            set
            {
                if (_renderParams.Brightness != value) { _renderParams.Brightness = value; ParamsVersion++; }
            }
        }

        public RectangleF ClipRect
        {
            get
            {
               return _renderParams.ClipRect;
            }
            set
            {
                if (_renderParams.ClipRect != value) { _renderParams.ClipRect = value; ParamsVersion++; }
            }
        }

        public float ClipRadius
        {
            get
            {
                return _renderParams.ClipRadius;
            }
            set
            {
                if (_renderParams.ClipRadius != value) { _renderParams.ClipRadius = value; ParamsVersion++; }
            }
        }

        public float Luma
        {
            get
            {
                return _renderParams.Luma;
            }
            set
            {
                if (_renderParams.Luma != value) { _renderParams.Luma = value; ParamsVersion++; }
            }
        }

        public bool AlphaMaskOnly
        {
            get
            {
                return _renderParams.AlphaMaskOnly;
            }
            set
            {
                if (_renderParams.AlphaMaskOnly != value) { _renderParams.AlphaMaskOnly = value; ParamsVersion++; }
            }
        }

        public bool Premultiplied
        {
            get
            {
                return _renderParams.Premultiplied;
            }
            set
            {
                if (_renderParams.Premultiplied != value) { _renderParams.Premultiplied = value; ParamsVersion++; }
            }
        }

        public bool ColorOpaque
        {
            get
            {
                return _renderParams.ColorOpaque;
            }
            set
            {
                if (_renderParams.ColorOpaque != value) { _renderParams.ColorOpaque = value; ParamsVersion++; }
            }
        }

        public bool TextureOpaque
        {
            get
            {
                return _renderParams.TextureOpaque;
            }
            set
            {
                if (_renderParams.TextureOpaque != value) { _renderParams.TextureOpaque = value; ParamsVersion++; }
            }
        }

        public bool MaskTextureOpaque
        {
            get
            {
                return _renderParams.MaskTextureOpaque;
            }
            set
            {
                if (_renderParams.MaskTextureOpaque != value) { _renderParams.MaskTextureOpaque = value; ParamsVersion++; }
            }
        }

        public DeviceShaderProgram CustomShader
        {
            get
            {
                return _renderParams.CustomShader;
            }
            set
            {
                // Reference comparison, so a different shader object counts as a change even if it
                // would compare equal, and no Equals override is called.
                if (!ReferenceEquals(_renderParams.CustomShader, value)) { _renderParams.CustomShader = value; ParamsVersion++; }
            }
        }

        public RenNode(Widget w)
        {
            _id = __id++;

            Widget = w;
            // A null widget is allowed and leaves _deviceTarget null; the vertex methods below
            // would then throw once they reach the target.
            _deviceTarget = w?.Engine.DeviceTarget;

            // Starts from the RenderParameters defaults: opacity and brightness 1, identity
            // transform, unrestricted scissor, opacity flags true.
            _renderParams = new RenderParameters();

            VertexBufferAllocations = null;
            VbaIndex = 0;

        }

        /// <summary>
        /// Any allocations already held go back to the target first, so calling this again does not
        /// keep the old buffers. The target may split the count over several allocations, and
        /// VbaIndex restarts at the first one.
        /// </summary>
        public void AllocateVertexes(int vertexCount)
        {
            if (VertexBufferAllocations != null)
            {
                _deviceTarget.RecycleVertexAllocations(VertexBufferAllocations);
            }
            VertexBufferAllocations = _deviceTarget.AllocateVertexes(vertexCount);
            VbaIndex = 0;
        }

        /// <summary>
        /// Clears the field after recycling, so a second call does nothing; VbaIndex is left as it
        /// was.
        /// </summary>
        public void RecycleVertexes()
        {
            if (VertexBufferAllocations != null)
            {
                _deviceTarget.RecycleVertexAllocations(VertexBufferAllocations);
                VertexBufferAllocations = null;
            }
        }

        /// <summary>
        /// Gives only the first allocation's mapped pointer, and throws if AllocateVertexes has not
        /// run or RecycleVertexes has cleared the array.
        /// </summary>
        public unsafe Vertex* GetVertexPointer()
        {
            return VertexBufferAllocations[0].GetMappedPointer();
        }

        /// <summary>
        /// With flush true, every allocation is flushed before the geometry flag is set; with flush
        /// false, or with no allocations, only the flags change.
        /// </summary>
        public void MarkDirtyGeometry(bool flush = true)
        {
            if (flush && (VertexBufferAllocations != null))
            {
                for (var i = 0; i < VertexBufferAllocations.Length; i++)
                {
                    VertexBufferAllocations[i].Flush();
                }
            }
            DirtyGeometry = true;
            MarkDirty();
        }

        /// <summary>
        /// Example: with root ← A ← B ← C, C.MarkDirty sets C.Dirty and NeedsUpdate on B, A and
        /// root. A later call on C's sibling D sets D.Dirty and stops at B, which is already
        /// flagged. The node itself never gets NeedsUpdate here.
        /// </summary>
        public void MarkDirty()
        {
            if (Dirty) return;
            Dirty = true;
            var node = this.Parent;
            while (node != null && !node.NeedsUpdate)
            {
                node.NeedsUpdate = true;
                node = node.Parent;
            }
        }

        internal RenNode Parent
        {
            get;
            private set;
        }

        /// <summary>
        /// Adding an existing child returns early without MarkDirty, which also keeps Children free
        /// of duplicates. Moving a node from another parent first calls that parent's Remove, which
        /// marks the old parent dirty, and then this node, the new parent, is marked dirty. The
        /// added node's own flags are not touched.
        /// </summary>
        public void Add(RenNode node)
        {
            if (node.Parent == this)
            {
                return;
            }

            if (node.Parent != null)
            {
                node.Parent.Remove(node);
            }

            if (Children == null)
            {
                Children = new List<RenNode>();
            }

            Children.Add(node);
            node.Parent = this;
            // node.Parent is this now, so this marks the new parent dirty.
            node.Parent.MarkDirty();
        }

        /// <summary>
        /// Throws unless this node is the parent. Since a set Parent means Add ran, Children is
        /// non-null here.
        /// </summary>
        public void Remove(RenNode node)
        {
            if (node.Parent != this)
            {
                throw new Exception("removing node from not it's own parent");
            }

            int i;
            // Finds the entry by reference, since RenNode does not override ==; Add's early return
            // means at most one entry matches.
            for (i = 0; i < Children.Count; ++i)
            {
                if (node == Children[i])
                {
                    Children.RemoveAt(i);
                    break;
                }
            }

            node.Parent = null;

            // Marks this parent dirty, not the removed node.
            MarkDirty();
        }

        internal DeviceTarget _deviceTarget;
        internal RectangleF HitTestBounds;
        internal RectangleF ScreenHitTestBounds; // in screen coordinates (i.e. transform has been baked-in) (set in UpdateWidgetScreenGeometry)
        /// <summary>
        /// Created on the first Add; null means nothing was ever added, while an empty list means
        /// every child was removed.
        /// </summary>
        internal List<RenNode> Children;

        /// <summary>
        /// Recycles this node's vertexes and disposes the whole subtree. It does not detach from
        /// the parent, but it clears VertexBufferAllocations, so a second call recycles nothing
        /// again.
        /// </summary>
        public void Dispose()
        {
            if (VertexBufferAllocations != null)
            {
                _deviceTarget.RecycleVertexAllocations(VertexBufferAllocations);
                VertexBufferAllocations = null;
            }

            if (Children != null)
            {
                // Recurses to the leaves; children stay in this list and keep their Parent links.
                foreach (var child in Children)
                {
                    child.Dispose();
                }
            }
        }

        /// <summary>
        /// For example, id 42 gives "N42".
        /// </summary>
        public string PrintableId { get { return "N" + _id.ToString(); } }
        /// <summary>
        /// Builds one debug line: the id with an N, then each ancestor's bare id up to the root
        /// (node 5 under 3 under 0 gives "RenNode[N5:3:0"). Texture, scissor, transform and opacity
        /// appear only when they differ from their defaults, while Premultiplied always appears
        /// with a + or -.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("RenNode[{0}", PrintableId);
            var parent = Parent;
            while(parent!=null)
            {
                sb.AppendFormat(":{0}", parent._id);
                parent = parent.Parent;
            }

            sb.AppendFormat(", ComputedZ:{0}", Z);

            if (Texture != 0u)
            {
                sb.AppendFormat(", Texture:{0}", Texture);
            }
            if (!Scissor.IsAll)
            {
                sb.AppendFormat(", Scissor:{0},{1}+{2}x{3}", Scissor.X, Scissor.Y, Scissor.Width, Scissor.Height);
            }
            if (!Transform.IsIdentity)
            {
                sb.AppendFormat(", Transform:{0}", Transform);
            }
            if(Opacity != 1f)
            {
                sb.AppendFormat(", Opacity:{0}", Opacity);
            }
            if(Premultiplied)
            {
                sb.AppendFormat(", +Premultiplied");
            }
            else
            {
                sb.AppendFormat(", -Premultiplied");
            }

            if (Dirty)
            {
                sb.AppendFormat(", Dirty");
            }
            if (NeedsUpdate)
            {
                sb.AppendFormat(", NeedsUpdate");
            }
            if (Children != null)
            {
                sb.AppendFormat(", Children:{0}", Children.Count);
            }
            if (Widget != null)
            {
                sb.AppendFormat(", Widget:{0}", Widget.Name);
            }
            sb.AppendFormat("]");
            return sb.ToString();
        }

        /// <summary>
        /// Mutable bag of drawing settings. The copy constructor copies field by field, so
        /// CustomShader ends up as the same shader object in both copies.
        /// </summary>
        public class RenderParameters
        {
            public uint Texture, MaskTexture;
            public RectangleF Scissor;
            public GlMatrix Transform;
            public float Opacity;
            public float Brightness;
            public RectangleF ClipRect;
            public float ClipRadius;
            public float Luma;
            public bool AlphaMaskOnly;
            public bool Premultiplied;
            public bool ColorOpaque;
            public bool TextureOpaque;
            public bool MaskTextureOpaque;
            public DeviceShaderProgram CustomShader;

            public RenderParameters()
            {
                // Texture, MaskTexture, ClipRadius, AlphaMaskOnly and Premultiplied keep their
                // zero or false field defaults.
                Scissor = RectangleF.All;
                Transform = GlMatrix.Identity;
                Opacity = 1.0f;
                Brightness = 1.0f;
                Luma = 0;
                ColorOpaque = TextureOpaque = MaskTextureOpaque = true;
            }

            public RenderParameters(RenderParameters source)
            {
                Texture = source.Texture;
                MaskTexture = source.MaskTexture;
                Scissor = source.Scissor;
                Transform = source.Transform;
                Opacity = source.Opacity;
                Brightness = source.Brightness;
                ClipRect = source.ClipRect;
                ClipRadius = source.ClipRadius;
                Luma = source.Luma;
                AlphaMaskOnly = source.AlphaMaskOnly;
                Premultiplied = source.Premultiplied;
                ColorOpaque = source.ColorOpaque;
                TextureOpaque = source.TextureOpaque;
                MaskTextureOpaque = source.MaskTextureOpaque;
                CustomShader = source.CustomShader;
            }

            public override string ToString()
            {
                // Shows 0 for CustomShader when none is set.
                return $"Texture: {Texture}, MaskTexture: {MaskTexture}, Scissor: {Scissor}, Transform: {Transform}, Opacity: {Opacity}, Brightness: {Brightness}, ClipRadius: {ClipRadius}, ClipRect: {ClipRect}, Luma: {Luma}, AlphaMaskOnly: {AlphaMaskOnly}, Premultiplied: {Premultiplied}, ColorOpaque: {ColorOpaque}, TextureOpaque: {TextureOpaque}, MaskTextureOpaque: {MaskTextureOpaque}, CustomShader: {CustomShader?.Id ?? 0}";
            }
        }
    }
}
