using System;
using System.Runtime.CompilerServices;

namespace QuameRio
{
    /// <summary>
    /// Resolved draw state for a draw item: transform, scissor, opacity, brightness,
    /// and clip shape with their inheritance already applied.
    /// </summary>
    public sealed class DrawState
    {
        public readonly GlMatrix Transform;
        public readonly RectangleF Scissor;
        public readonly float Opacity;
        public readonly float Brightness;

        // rounded-rect clip shape.
        // ClipRadius == 0 means no clip shape; ClipRect and ClipTransform are meaningless then,
        // so they are held at their canonical zero / identity values.
        public readonly RectangleF ClipRect;
        public readonly float ClipRadius;
        public readonly GlMatrix ClipTransform;

        internal readonly int Hash;

        /// <summary>the item declares a non-default opacity, brightness, or clip shape.</summary>
        public readonly bool HasEffects;

        public DrawState(GlMatrix transform, RectangleF scissor, float opacity, float brightness, RectangleF clipRect, float clipRadius, GlMatrix clipTransform)
        {
            Transform = transform;
            Scissor = scissor;
            Opacity = opacity;
            Brightness = brightness;
            // A radius of zero or less counts as no clip.
            bool clip = clipRadius > 0;
            // With no clip, the clip fields take fixed zero and identity values so equal states
            // compare and hash equally.
            ClipRect = clip ? clipRect : default;
            ClipRadius = clip ? clipRadius : 0;
            ClipTransform = clip ? clipTransform : GlMatrix.Identity;
            // Only scissor and transform feed the hash; states differing only in opacity,
            // brightness or clip share a hash and are told apart by SameAs.
            Hash = scissor.GetHashCode() ^ transform.GetHashCode();
            // Reads the stored fields, so a negative radius already set to 0 counts as no clip.
            HasEffects = Opacity != 1f || Brightness != 1f || ClipRadius > 0;
        }

        /// <summary>Root scope: identity transform, full scissor, no effects.</summary>
        public static readonly DrawState Root = new DrawState(GlMatrix.Identity, RectangleF.All, 1f, 1f, default, 0f, GlMatrix.Identity);

        /// <summary>does this parameter block declare a transform, scissor, opacity,
        /// brightness, or clip shape?</summary>
        internal static bool Declares(RenNode.RenderParameters own)
        {
            return !own.Transform.IsIdentity || !own.Scissor.IsAll || own.Opacity != 1f || own.Brightness != 1f || own.ClipRadius > 0f;
        }

        /// <summary>
        /// The effective state for a draw declaring <paramref name="own"/> inside
        /// <paramref name="parent"/>'s scope. A block declaring nothing returns the parent
        /// scope itself, so every such item points at one shared instance.
        /// </summary>
        public static DrawState Compose(DrawState parent, RenNode.RenderParameters own)
        {
            // Returning the parent itself keeps states shared, which lets DrawKey.Equals succeed
            // on the reference check.
            if (!Declares(own)) return parent;

            bool clip = own.ClipRadius > 0;
            return new DrawState(
                own.Transform.IsIdentity ? parent.Transform : own.Transform * parent.Transform,
                own.Scissor.IsAll ? parent.Scissor : RectangleF.Intersect(parent.Scissor, RectangleF.Transform(own.Scissor, parent.Transform)),
                own.Opacity != 1f ? own.Opacity * parent.Opacity : parent.Opacity,
                own.Brightness != 1f ? own.Brightness * parent.Brightness : parent.Brightness,
                clip ? own.ClipRect : parent.ClipRect,
                clip ? own.ClipRadius : parent.ClipRadius,
                clip ? GlMatrix.Identity : own.Transform.IsIdentity ? parent.ClipTransform : own.Transform * parent.ClipTransform);
        }

        /// <summary>exactly equal, including the floats.</summary>
        internal bool SameAs(DrawState o)
        {
            return ReferenceEquals(this, o)
                || (Transform == o.Transform && Scissor == o.Scissor && Opacity == o.Opacity && Brightness == o.Brightness
                    && ClipRadius == o.ClipRadius && (ClipRadius <= 0 || (ClipRect == o.ClipRect && ClipTransform == o.ClipTransform)));
        }
    }

    /// <summary>
    /// A draw item's shader-visible material plus its resolved effective state:
    /// the batch key compared to decide one submit versus several.
    /// The material fields are read from the node's live parameter block (forward reference,
    /// no copy).
    /// </summary>
    public readonly struct DrawKey : IEquatable<DrawKey>, IComparable<DrawKey>
    {
        /// <summary>
        /// Held by reference, so a later change to the node's parameter block changes this key's
        /// equality, order and hash.
        /// </summary>
        private readonly RenNode.RenderParameters Material;
        public readonly DrawState State;

        public DrawKey(RenNode.RenderParameters material, DrawState state)
        {
            Material = material;
            State = state;
        }

        public uint Texture => Material.Texture;
        public uint MaskTexture => Material.MaskTexture;
        public float Luma => Material.Luma;
        public bool AlphaMaskOnly => Material.AlphaMaskOnly;
        public bool Premultiplied => Material.Premultiplied;
        public DeviceShaderProgram CustomShader => Material.CustomShader;

        public GlMatrix Transform => State.Transform;
        public RectangleF Scissor => State.Scissor;
        public float Opacity => State.Opacity;
        public float Brightness => State.Brightness;
        public RectangleF ClipRect => State.ClipRect;
        public float ClipRadius => State.ClipRadius;
        public GlMatrix ClipTransform => State.ClipTransform;

        /// <summary>has a non-default opacity, brightness, or clip shape.</summary>
        public bool HasEffects => State.HasEffects;

        /// <summary>is this draw opaque: opaque color, texture, and mask texture, full
        /// opacity, and no clip shape.</summary>
        public bool Opaque => Material.ColorOpaque && Material.TextureOpaque && Material.MaskTextureOpaque && State.Opacity == 1f && State.ClipRadius == 0f;

        public bool Equals(DrawKey o)
        {
            // the same material and state by reference answer in one compare
            if (ReferenceEquals(Material, o.Material) && ReferenceEquals(State, o.State)) return true;
            if (Texture != o.Texture) return false;
            if (MaskTexture != o.MaskTexture) return false;
            if (Luma != o.Luma) return false;
            if (AlphaMaskOnly != o.AlphaMaskOnly) return false;
            if (Premultiplied != o.Premultiplied) return false;
            // Opaque is compared because it combines material flags that are not otherwise checked
            // here.
            if (Opaque != o.Opaque) return false;
            if (!ReferenceEquals(CustomShader, o.CustomShader)) return false;
            return State.SameAs(o.State);
        }

        public override bool Equals(object obj) => obj is DrawKey k && Equals(k);

        public override int GetHashCode()
        {
            // Uses the same fields as Equals only in part, so keys that are equal always hash
            // equal but collisions are settled by Equals.
            return unchecked((int)(Texture ^ MaskTexture) ^ State.Hash ^ (CustomShader != null ? (int)CustomShader.Id : 0));
        }

        /// <summary>total order over the key's fields: texture first, then mask texture,
        /// opacity flags, opacity, brightness, clip shape, luma, material flags, scissor,
        /// and transform, with the shader last.</summary>
        public int CompareTo(DrawKey o)
        {
            int c = Texture.CompareTo(o.Texture);
            if (c != 0) return c;
            c = MaskTexture.CompareTo(o.MaskTexture);
            if (c != 0) return c;
            // Material flags are read directly because DrawKey exposes only the combined Opaque
            // value.
            c = Material.ColorOpaque.CompareTo(o.Material.ColorOpaque);
            if (c != 0) return c;
            c = Material.TextureOpaque.CompareTo(o.Material.TextureOpaque);
            if (c != 0) return c;
            c = Material.MaskTextureOpaque.CompareTo(o.Material.MaskTextureOpaque);
            if (c != 0) return c;
            c = Opacity.CompareTo(o.Opacity);
            if (c != 0) return c;
            c = Brightness.CompareTo(o.Brightness);
            if (c != 0) return c;
            c = ClipRadius.CompareTo(o.ClipRadius);
            if (c != 0) return c;
            // Clip rect and transform decide order only when a clip shape exists, the same rule as
            // SameAs.
            if (ClipRadius > 0)
            {
                c = ClipRect.CompareTo(o.ClipRect);
                if (c != 0) return c;
                c = ClipTransform.CompareTo(o.ClipTransform);
                if (c != 0) return c;
            }
            c = Luma.CompareTo(o.Luma);
            if (c != 0) return c;
            c = AlphaMaskOnly.CompareTo(o.AlphaMaskOnly);
            if (c != 0) return c;
            c = Premultiplied.CompareTo(o.Premultiplied);
            if (c != 0) return c;
            c = Scissor.CompareTo(o.Scissor);
            if (c != 0) return c;
            c = Transform.CompareTo(o.Transform);
            if (c != 0) return c;
            return ReferenceEquals(CustomShader, o.CustomShader)
                ? 0
                : (int)((CustomShader?.Id ?? 0) - (o.CustomShader?.Id ?? 0));
        }

        /// <summary>folds every content field of the key into the running hash
        /// <paramref name="h"/>.</summary>
        internal ulong MixContent(ulong h)
        {
            h = LayerCompositing.Mix(h, Texture | ((ulong)MaskTexture << 32));
            // The three flags are packed into bits 0, 1 and 2 of one word.
            h = LayerCompositing.Mix(h, (AlphaMaskOnly ? 1UL : 0) | (Premultiplied ? 2UL : 0) | (Opaque ? 4UL : 0));
            // Raw float bits are mixed, so 0.0 and -0.0 hash differently though they compare
            // equal.
            h = LayerCompositing.Mix(h, Bits(Opacity) | (Bits(Brightness) << 32));
            h = LayerCompositing.Mix(h, Bits(ClipRadius));
            if (ClipRadius > 0)
            {
                h = MixRect(h, ClipRect);
                h = MixMatrix(h, ClipTransform);
            }
            h = LayerCompositing.Mix(h, Bits(Luma));
            // Shader identity, not its Id, feeds this hash, matching the reference compare in
            // Equals.
            h = LayerCompositing.Mix(h, (ulong)RuntimeHelpers.GetHashCode(CustomShader));
            return MixRect(h, Scissor);
        }

        /// <summary>
        /// The cast to uint keeps the upper 32 bits zero so two values can be packed into one word.
        /// </summary>
        private static ulong Bits(float f) => (uint)BitConverter.SingleToInt32Bits(f);

        private static ulong MixRect(ulong h, RectangleF r)
        {
            h = LayerCompositing.Mix(h, Bits(r.X) | (Bits(r.Y) << 32));
            return LayerCompositing.Mix(h, Bits(r.Width) | (Bits(r.Height) << 32));
        }

        private static ulong MixMatrix(ulong h, GlMatrix m)
        {
            h = LayerCompositing.Mix(h, Bits(m.m11) | (Bits(m.m12) << 32));
            h = LayerCompositing.Mix(h, Bits(m.m13) | (Bits(m.m14) << 32));
            h = LayerCompositing.Mix(h, Bits(m.m21) | (Bits(m.m22) << 32));
            h = LayerCompositing.Mix(h, Bits(m.m23) | (Bits(m.m24) << 32));
            h = LayerCompositing.Mix(h, Bits(m.m31) | (Bits(m.m32) << 32));
            h = LayerCompositing.Mix(h, Bits(m.m33) | (Bits(m.m34) << 32));
            h = LayerCompositing.Mix(h, Bits(m.m41) | (Bits(m.m42) << 32));
            return LayerCompositing.Mix(h, Bits(m.m43) | (Bits(m.m44) << 32));
        }
    }
}
