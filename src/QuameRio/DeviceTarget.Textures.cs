using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using QuameRio.OpenGL;

namespace QuameRio
{
    /// <summary>
    /// Texture upload: the pixel unpack buffers image data is streamed through, and the textures
    /// themselves, which are handed back on Dispose and reused for the next texture of the same
    /// parameters.
    /// </summary>
    public partial class DeviceTarget
    {
        readonly Dictionary<(int, int, int, bool, bool, bool), Stack<OpenGlTexture>> _sparetextures = new Dictionary<(int, int, int, bool, bool, bool), Stack<OpenGlTexture>>();

        /// <summary>
        /// Set when a second GL context shares this one's objects on a loading thread; without
        /// one, textures load on the calling (render) thread.
        /// </summary>
        public bool HasTextureLoadingThread { get; internal set; }

        /// <summary>
        /// A pixel unpack buffer of size bytes, mapped for writing.
        /// </summary>
        public Task<MappedBuffer> MapTextureUploadBuffer(int size, bool async)
        {
            var access = Gl.GL_MAP_WRITE_BIT | Gl.GL_MAP_FLUSH_EXPLICIT_BIT | Gl.GL_MAP_INVALIDATE_BUFFER_BIT;
            if (OpenGlCapabilities != null && OpenGlCapabilities.HasARB_buffer_storage) access |= Gl.GL_MAP_PERSISTENT_BIT;
            Gl.glGenBuffers(1, out uint id);
            Gl.glBindBuffer(Gl.GL_PIXEL_UNPACK_BUFFER, id);
            Gl.glBufferData(Gl.GL_PIXEL_UNPACK_BUFFER, (IntPtr)size, IntPtr.Zero, Gl.GL_STREAM_DRAW);
            var ptr = Gl.glMapBufferRange(Gl.GL_PIXEL_UNPACK_BUFFER, IntPtr.Zero, (IntPtr)size, access);
            Gl.glBindBuffer(Gl.GL_PIXEL_UNPACK_BUFFER, 0);
            return Task.FromResult(new MappedBuffer { BufferId = id, MappedPtr = ptr, MappedSize = (IntPtr)size });
        }

        /// <summary>
        /// Frees an upload buffer once GL has read from it.
        /// </summary>
        public void RecycleTextureUploadBuffer(MappedBuffer mb)
        {
            if (mb.BufferId == 0) return;
            var id = mb.BufferId;
            Gl.glDeleteBuffers(1, ref id);
        }

        /// <summary>
        /// A texture of w x h in the given format, bound to GL_TEXTURE_2D on unit 0: a spare one of
        /// the same parameters, else a new one with its storage allocated.
        /// </summary>
        public OpenGlTexture GetAndBindTexture(int internalFormat, int format, int memsize, bool compressed, int w, int h, bool genMipmaps, bool smooth, bool wrap, int[] swizzle, bool forcesync)
        {
            State.ActivateTextureUnit(Gl.GL_TEXTURE0);
            var key = (internalFormat, w, h, genMipmaps, smooth, wrap);
            OpenGlTexture texture = null;
            lock (_sparetextures)
            {
                if (_sparetextures.TryGetValue(key, out var spares) && spares.Count > 0)
                    texture = spares.Pop();
            }
            if (texture != null)
            {
                texture.Reuse();
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture.Id);
            }
            else
            {
                Gl.glGenTextures(1, out uint id);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, id);
                if (compressed)
                    Gl.glCompressedTexImage2D(Gl.GL_TEXTURE_2D, 0, internalFormat, w, h, 0, memsize, IntPtr.Zero);
                else
                    Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, internalFormat, w, h, 0, format, Gl.GL_UNSIGNED_BYTE, IntPtr.Zero);
                var filter = smooth ? Gl.GL_LINEAR : Gl.GL_NEAREST;
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, genMipmaps && smooth ? Gl.GL_LINEAR_MIPMAP_LINEAR : filter);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, filter);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, wrap ? Gl.GL_REPEAT : Gl.GL_CLAMP_TO_EDGE);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, wrap ? Gl.GL_REPEAT : Gl.GL_CLAMP_TO_EDGE);
                if (swizzle != null)
                    Gl.glTexParameteriv(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_SWIZZLE_RGBA, swizzle);
                texture = new OpenGlTexture(this, id, (internalFormat, w, h, genMipmaps, smooth, wrap, swizzle), memsize);
            }
            State.Texture0 = texture.Id;
            return texture;
        }

        /// <summary>
        /// Keeps a disposed texture for the next GetAndBindTexture of the same parameters.
        /// </summary>
        public void RecycleTexture(OpenGlTexture texture)
        {
            var p = texture.Parameters;
            var key = (p.Item1, p.Item2, p.Item3, p.Item4, p.Item5, p.Item6);
            lock (_sparetextures)
            {
                if (!_sparetextures.TryGetValue(key, out var spares))
                    _sparetextures[key] = spares = new Stack<OpenGlTexture>();
                spares.Push(texture);
            }
        }

        /// <summary>
        /// Loads image data into a new texture: encoded image bytes (format ENCODED_AUTODETECT, the
        /// width and height then being the size wanted) or raw pixels of width x height. The data
        /// must stay valid until the task completes. Null when the data can't be loaded.
        /// </summary>
        public Task<DeviceTexture> LoadImageIntoTexture(nint data, int dataLength, int width, int height, bool smooth = true, bool wrap = false, bool genMipmaps = false, bool premultiplied = false, bool srgbEncoded = false, bool forcesync = false, TextureDataEncoding format = TextureDataEncoding.ENCODED_AUTODETECT)
        {
            return OpenGlTexture.LoadFull(this, data, dataLength, width, height, smooth, wrap, genMipmaps, premultiplied, srgbEncoded, forcesync, format);
        }

        public async Task<DeviceTexture> LoadImageIntoTexture(byte[] data, int width, int height, bool smooth = true, bool wrap = false, bool genMipmaps = false, bool premultiplied = false, bool srgbEncoded = false, bool forcesync = false, TextureDataEncoding format = TextureDataEncoding.ENCODED_AUTODETECT)
        {
            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return await LoadImageIntoTexture(pin.AddrOfPinnedObject(), data.Length, width, height, smooth, wrap, genMipmaps, premultiplied, srgbEncoded, forcesync, format);
            }
            finally
            {
                pin.Free();
            }
        }
    }
}
