/*
 * Describes an image held as a rectangle inside a device texture, with UV corners, drawn and
 * original sizes, an alpha flag and a memory size, all fixed at construction. A count of immediate
 * references drives a two-value state. The increment and decrement methods report when that state
 * flips. Dispose releases the texture only when the count is zero, and after that both Texture and
 * incrementing throw.
 */
using System;
using Base;

namespace QuameRio
{
    public sealed class DynamicImage : IDisposable
    {
        public DynamicImage(
            ImageSpec spec,
            DeviceTexture texture,
            ushort u1, ushort v1, ushort u2, ushort v2,
            int memsize, int w, int h, int originalWidth, int originalHeight,
            bool hasalpha)
        {
            ArgumentNullException.ThrowIfNull(texture, nameof(texture));
            ArgumentNullException.ThrowIfNull(spec, nameof(spec));
            _spec = spec;
            _texture = texture;
            U1 = u1;
            V1 = v1;
            U2 = u2;
            V2 = v2;
            this.Width = w;
            this.Height = h;
            this.OriginalWidth = originalWidth;
            this.OriginalHeight = originalHeight;
            this._hasalpha = hasalpha;
            this._memsize = memsize;
        }

        /// <summary>
        /// Returns the memory size given to the constructor, widened to long.
        /// </summary>
        internal long _MemoryConsumption { get { return _memsize; } }

        /// <summary>
        /// Number of outstanding immediate references; _State is ImmediateReferenced whenever this
        /// is above zero.
        /// </summary>
        internal int _immrefcount;

        private DeviceTexture _texture;

        private ImageSpec _spec;

        public ImageSpec Spec { get { return _spec; } }

        public int _memsize;
        public bool HasAlpha => _hasalpha;
        internal bool _hasalpha;
        internal DynamicImageState _State
        {
            get
            {
                if (_immrefcount > 0) return DynamicImageState.ImmediateReferenced;
                return DynamicImageState.Unreferenced;
            }
        }
        public ushort U1 { get; private set; }
        public ushort U2 { get; private set; }
        public ushort V1 { get; private set; }
        public ushort V2 { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int OriginalWidth { get; private set; }
        public int OriginalHeight { get; private set; }
        public override string ToString()
        {
            return $"DynamicImage[Spec={Spec}, Texture={Texture}, U1={U1}, U2={U2}, V1={V1}, V2={V2}]";
        }
        public DeviceTexture Texture
        {
            get
            {
                if (_texture == null) throw new InvalidOperationException();
                return _texture;
            }
        }

        /// <summary>
        /// Returns true only on the step from 0 to 1, because only that step changes _State;
        /// oldstate receives the state before the step. It throws once the texture has been
        /// released.
        /// </summary>
        internal bool _IncrementImmediateReferenceCount(out DynamicImageState oldstate)
        {
            if (_texture == null) throw new InvalidOperationException();
            oldstate = _State;
            _immrefcount++;
            return oldstate != _State;
        }

        /// <summary>
        /// Returns true only on the step from 1 to 0. Calling it at zero throws, leaving the count
        /// unchanged but with oldstate already set.
        /// </summary>
        internal bool _DecrementImmediateReferenceCount(out DynamicImageState oldstate)
        {
            oldstate = _State;
            if (_immrefcount == 0) throw new InvalidOperationException();
            _immrefcount--;
            return oldstate != _State;
        }

        /// <summary>
        /// Throws while any immediate reference is held. Repeated calls after the first release do
        /// nothing, because the texture field is cleared.
        /// </summary>
        public void Dispose()
        {
            if (_immrefcount > 0)
            {
                throw new InvalidOperationException();
            }
            if (_texture != null)
            {
                _texture.Dispose();
                _texture = null;
            }
        }
        public bool property_has_image_features => _spec != null && _spec.OriginalFeatures != null && _spec.OriginalFeatures.Faces.Count > 0;
        public int property_width => Width;
        public int property_height => Height;
        public int property_original_width => OriginalWidth;
        public int property_original_height => OriginalHeight;
        /// <summary>
        /// Uses the original dimensions, not the drawn ones. An OriginalHeight of zero gives
        /// infinity or NaN from double division rather than an exception.
        /// </summary>
        public double property_aspect_ratio => (double)(OriginalWidth) / (double)(OriginalHeight);
    }
}
