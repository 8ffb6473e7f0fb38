/*
 * Queries the current OpenGL context once and turns the answers into a snapshot of capability
 * flags that rendering code can read. GetCurrentCapabilities is the only producer: it reads the
 * version, vendor, renderer and extension list. Each feature flag is true when the API flavour (ES
 * or desktop) guarantees it, when the core version includes it, or when a named extension is
 * present. Renderer and vendor prefixes then adjust a few flags. LogStats and ToString only read
 * the stored values back out, though LogStats also issues further GL queries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Base;
using Zendazo.Runtime;
using QuameRio.OpenGL;

namespace QuameRio
{
    /// <summary>
    /// Instances come only from GetCurrentCapabilities, because every property has a private setter
    /// and is filled once by the object initializer there.
    /// </summary>
    public class OpenGlCapabilities
    {
        public string VersionString { get; private set; }
        public string VendorString { get; private set; }
        public string RendererString { get; private set; }
        /// <summary>
        /// MajorVersion and MinorVersion come from the integer GL queries, not from parsing
        /// VersionString.
        /// </summary>
        public int MajorVersion { get; private set; }
        public int MinorVersion { get; private set; }
        public string ShaderLanguageString { get; private set; }
        /// <summary>
        /// Extensions keeps the driver's order and any duplicates, for listing. ExtensionsHash
        /// holds the same names deduplicated, for fast lookup.
        /// </summary>
        public string[] Extensions { get; private set; }
        public HashSet<string> ExtensionsHash { get; private set; }
        public int MaxTextureSize { get; private set; }
        public int MaxArrayTextureLayers { get; private set; }

        public bool IsOpenGlES { get; private set; }

        public bool FramebufferIsColorspaceAware { get; private set; }
        public bool FramebufferIsDeepColor { get; private set; }

        public bool HasTextureSwizzle { get; private set; }
        public bool HasInvalidateFramebuffer { get; private set; }
        public bool HasMultiDrawElements { get; private set; }
        public bool HasEXT_texture_sRGB_decode { get; private set; }

        public bool HasARB_texture_storage { get; private set; }
        public bool HasARB_buffer_storage { get; private set; }
        public bool HasARB_sync { get; private set; }
        public bool HasKHR_debug { get; private set; }
        public bool HasARB_invalidate_subdata { get; private set; }
        public bool HasKHR_texture_compression_astc_ldr { get; private set; }

        /// <summary>
        /// True when the caller must render into an offscreen framebuffer object rather than
        /// straight to the window. See the derivation near the end of GetCurrentCapabilities.
        /// </summary>
        public bool RequiresFBO { get; private set; }

        /// <summary>
        /// sRGB decode of the FBO needs the decode extension and is turned off whenever the window
        /// framebuffer was reported as deep colour.
        /// </summary>
        public bool CanDecodeFboAsSrgb => HasEXT_texture_sRGB_decode && !FramebufferIsDeepColor;

        public bool HasExtFramebufferFetch { get; private set; }
        public bool HasTextureFilterAnisotropic { get; private set; }
        public bool HasArmFrameBufferFetch { get; private set; }
        public bool HasFastColorClears { get; private set; }
        public bool HasHiddenSurfaceRemoval { get; private set; }

        /// <summary>
        /// Either the EXT or the ARM framebuffer-fetch extension is enough.
        /// </summary>
        public bool HasFramebufferFetch => HasExtFramebufferFetch || HasArmFrameBufferFetch;

        public bool AvoidDefaultFramebufferInvalidate { get; private set; }

        /// <summary>
        /// Only set when the renderer string starts with "D3D12"; it is false otherwise.
        /// </summary>
        public bool NativeChildWindowsObscured { get; private set; }

        /// <summary>
        /// Needs a current GL context on the calling thread, since every value is read through Gl
        /// calls. The two framebuffer flags are passed in rather than queried and are stored
        /// unchanged; the colorspace flag also feeds RequiresFBO.
        /// </summary>
        public static OpenGlCapabilities GetCurrentCapabilities(bool fbIsColorspaceAware, bool fbIsDeepColor)
        {
            string[] extensions;
            HashSet<string> extensionsHash;
            string versionString;
            versionString = Gl.glGetString(Gl.GL_VERSION);
            // A version string starting with "2." takes the older single space-separated
            // GL_EXTENSIONS string. Every other version, including ES strings beginning "OpenGL
            // ES", takes the indexed path using GL_NUM_EXTENSIONS and glGetStringi.
            if (versionString.StartsWith("2.", StringComparison.Ordinal))
            {
                extensions = Gl.glGetString(Gl.GL_EXTENSIONS).Trim().Split(' ');
                extensionsHash = new HashSet<string>(extensions);
            }
            else
            {
                int count;
                Gl.glGetIntegerv(Gl.GL_NUM_EXTENSIONS, out count);
                extensions = new string[count];
                extensionsHash = new HashSet<string>();
                for (uint i = 0; i < count; ++i)
                {
                    string extension = Gl.glGetStringi(Gl.GL_EXTENSIONS, i);
                    extensions[i] = extension;
                    extensionsHash.Add(extension);
                }
            }

            // Only the exact prefix "OpenGL ES" marks an ES context; the comparison is ordinal and
            // case-sensitive.
            var isOpenGlEs = versionString.StartsWith("OpenGL ES", StringComparison.Ordinal);
            var vendorString = Gl.glGetString(Gl.GL_VENDOR);
            var rendererString = Gl.glGetString(Gl.GL_RENDERER);
            Gl.glGetIntegerv(Gl.GL_MAJOR_VERSION, out var majorVersion);
            Gl.glGetIntegerv(Gl.GL_MINOR_VERSION, out var minorVersion);
            // Folds the two integers into one comparable number, so 4 and 3 give 4.3 and can be
            // tested with checks such as version >= 4.2.
            var version = majorVersion + minorVersion / 10.0;
            Gl.glGetIntegerv(Gl.GL_MAX_TEXTURE_SIZE, out var maxTextureSize);
            Gl.glGetIntegerv(Gl.GL_MAX_ARRAY_TEXTURE_LAYERS, out var maxArrayTextureLayers);

            var hasTextureFilterAnisotropic = extensionsHash.Contains("GL_EXT_texture_filter_anisotropic")
                                              || extensionsHash.Contains("GL_ARB_texture_filter_anisotropic")
                                              // Promoted to core in 4.6
                                              || (!isOpenGlEs && version >= 4.6);

            // Swizzle is assumed on every ES context and on desktop 3.3 or later; older desktop
            // versions need one of the two extensions.
            var hasTextureSwizzle = isOpenGlEs || version >= 3.3 || extensionsHash.Contains("GL_ARB_texture_swizzle")
                                    || extensionsHash.Contains("GL_EXT_texture_swizzle");

            var hasEXT_texture_sRGB_decode = extensionsHash.Contains("GL_EXT_texture_sRGB_decode");

            // ES is treated as always having immutable texture storage, while desktop needs 4.2 or
            // the ARB extension. The renderer check further down may clear this on desktop only.
            var hasARB_texture_storage = isOpenGlEs || version >= 4.2 || extensionsHash.Contains("GL_ARB_texture_storage");

            // Desktop qualifies through version 4.4 or the ARB extension. ES qualifies only
            // through the EXT extension, whatever its version.
            var hasARB_buffer_storage = (!isOpenGlEs && (version >= 4.4 || extensionsHash.Contains("GL_ARB_buffer_storage")))
                                        || (isOpenGlEs && extensionsHash.Contains("GL_EXT_buffer_storage"));

            var hasARB_sync = isOpenGlEs || version >= 3.2 || extensionsHash.Contains("GL_ARB_sync");

            // The version threshold differs by flavour: ES 3.2 versus desktop 4.3. The KHR
            // extension enables it on either flavour.
            var hasKHR_debug = (isOpenGlEs && version >= 3.2) || (!isOpenGlEs && version >= 4.3) || extensionsHash.Contains("GL_KHR_debug");

            var hasARB_invalidateSubdata = (!isOpenGlEs && version >= 4.3) || extensionsHash.Contains("GL_ARB_invalidate_subdata");

            // On ES framebuffer invalidation is assumed. On desktop it follows the
            // invalidate-subdata result above.
            var hasInvalidateFramebuffer = isOpenGlEs || hasARB_invalidateSubdata;

            var hasMultiDrawElements = !isOpenGlEs;

            // Starts false and is only ever raised, by the vendor check below.
            var avoidDefaultFramebufferInvalidate = false;

            bool hasExtFramebufferFetch = extensionsHash.Contains("GL_EXT_shader_framebuffer_fetch");
            bool hasArmFrameBufferFetch = extensionsHash.Contains("GL_ARM_shader_framebuffer_fetch");

            // Fast clears and, below, hidden surface removal are inferred purely from ordinal,
            // case-sensitive renderer-name prefixes, with no extension query.
            var hasFastColorClears = rendererString.StartsWith("Mali", StringComparison.Ordinal)
                                     || rendererString.StartsWith("PowerVR", StringComparison.Ordinal)
                                     || rendererString.StartsWith("Apple", StringComparison.Ordinal)
                                     || rendererString.StartsWith("Intel", StringComparison.Ordinal);

            var hasHiddenSurfaceRemoval = rendererString.StartsWith("Apple", StringComparison.Ordinal) || rendererString.StartsWith("PowerVR", StringComparison.Ordinal);

            bool nativeChildWindowsObscured = false;

            // The pattern requires the renderer to start with "ATI", then whitespace-delimited
            // text, then an optional letter and a four-digit number whose first digit is 1 to 5. A
            // match clears the flag. On ES this has no lasting effect, because the initializer
            // sets HasARB_texture_storage from isOpenGlEs as well.
            if (hasARB_texture_storage && Regex.IsMatch(rendererString, @"^ATI(\s+.*\s+)[a-zA-Z]?[1-5][0-9]{3}(\s+.*)?$"))
            {
                Log.WriteDebug("Disabling immutable texture storage support.");
                hasARB_texture_storage = false;
            }

            // Any vendor string starting with "NVIDIA" turns this flag on.
            avoidDefaultFramebufferInvalidate = avoidDefaultFramebufferInvalidate || vendorString.StartsWith("NVIDIA", StringComparison.Ordinal);

            if (rendererString.StartsWith("D3D12", StringComparison.Ordinal))
            {
                Log.WriteDebug("D3D12-translated OpenGL detected; native child window overlays are assumed to be obscured by present.");
                nativeChildWindowsObscured = true;
            }

            // An FBO is required only when the window framebuffer is not colorspace aware and
            // neither framebuffer-fetch extension exists. For example, fbIsColorspaceAware false
            // with GL_ARM_shader_framebuffer_fetch present gives false, and the same case without
            // it gives true.
            bool requiresFBO
                = !fbIsColorspaceAware && !(hasExtFramebufferFetch || hasArmFrameBufferFetch);

            // FBO mandatory in headless mode.
            requiresFBO = requiresFBO || HeadlessRender.Enabled;

            // The shading-language string is the one value queried inside the initializer rather
            // than before it. It is still read before the method returns, so it needs the same
            // current context.
            return new OpenGlCapabilities
            {
                VersionString = versionString,
                VendorString = vendorString,
                RendererString = rendererString,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion,
                ShaderLanguageString = Gl.glGetString(Gl.GL_SHADING_LANGUAGE_VERSION),
                Extensions = extensions,
                ExtensionsHash = extensionsHash,
                MaxTextureSize = maxTextureSize,
                MaxArrayTextureLayers = maxArrayTextureLayers,
                IsOpenGlES = isOpenGlEs,
                FramebufferIsColorspaceAware = fbIsColorspaceAware,
                FramebufferIsDeepColor = fbIsDeepColor,
                HasTextureSwizzle = hasTextureSwizzle,
                HasEXT_texture_sRGB_decode = hasEXT_texture_sRGB_decode,
                // Note: HasARB_texture_storage is used for ES as well for convenience. Could split into ES and non-ES variants.
                HasARB_texture_storage = isOpenGlEs || hasARB_texture_storage,
                HasARB_buffer_storage = hasARB_buffer_storage,
                HasARB_sync = hasARB_sync,
                HasKHR_debug = hasKHR_debug,
                HasARB_invalidate_subdata = hasARB_invalidateSubdata,
                HasInvalidateFramebuffer = hasInvalidateFramebuffer,
                HasMultiDrawElements = hasMultiDrawElements,
                HasKHR_texture_compression_astc_ldr = extensionsHash.Contains("GL_KHR_texture_compression_astc_ldr"),
                RequiresFBO = requiresFBO,
                HasExtFramebufferFetch = hasExtFramebufferFetch,
                HasTextureFilterAnisotropic = hasTextureFilterAnisotropic,
                HasArmFrameBufferFetch = hasArmFrameBufferFetch,
                HasFastColorClears = hasFastColorClears,
                HasHiddenSurfaceRemoval = hasHiddenSurfaceRemoval,
                AvoidDefaultFramebufferInvalidate = avoidDefaultFramebufferInvalidate,
                NativeChildWindowsObscured = nativeChildWindowsObscured,
            };
        }

        /// <summary>
        /// Exact, case-sensitive name match against the deduplicated set.
        /// </summary>
        public bool HasExtension(string ext)
        {
            return ExtensionsHash.Contains(ext);
        }

        /// <summary>
        /// Issues new GL queries for framebuffer and shader precision, so it must run with the same
        /// context current that the snapshot describes.
        /// </summary>
        public void LogStats() {
            Log.WriteDebug("OpenGL Version: " + this.VersionString);
            Log.WriteDebug("OpenGL Vendor: " + this.VendorString);
            Log.WriteDebug("OpenGL Renderer: " + this.RendererString);
            Log.WriteDebug("OpenGL Shader Language: " + this.ShaderLanguageString);
            Log.WriteDebug($"OpenGL extension count: {this.Extensions.Length}");
            for (int i = 0; i < this.Extensions.Length;++i) {

                Log.WriteDebug($"OpenGL extension {i}: {this.Extensions[i]}");
            }

            Log.WriteDebug($"OpenGL maximum texture size: {this.MaxTextureSize}");
            Log.WriteDebug($"OpenGL maximum array texture layers: {this.MaxArrayTextureLayers}");

            LogFramebufferInfo();

            // Uses the same major-plus-minor/10 formula as GetCurrentCapabilities. Shader
            // precision formats are queried only on ES or on desktop 4.1 or later.
            if (IsOpenGlES || (MajorVersion + (MinorVersion / 10.0)) >= 4.1) {

                LogShaderPrecision("Vertex highp int", Gl.GL_VERTEX_SHADER, Gl.GL_HIGH_INT);
                LogShaderPrecision("Vertex mediump int", Gl.GL_VERTEX_SHADER, Gl.GL_MEDIUM_INT);
                LogShaderPrecision("Vertex lowp int", Gl.GL_VERTEX_SHADER, Gl.GL_LOW_INT);

                LogShaderPrecision("Vertex highp float", Gl.GL_VERTEX_SHADER, Gl.GL_HIGH_FLOAT);
                LogShaderPrecision("Vertex mediump float", Gl.GL_VERTEX_SHADER, Gl.GL_MEDIUM_FLOAT);
                LogShaderPrecision("Vertex lowp float", Gl.GL_VERTEX_SHADER, Gl.GL_LOW_FLOAT);

                LogShaderPrecision("Fragment highp int", Gl.GL_FRAGMENT_SHADER, Gl.GL_HIGH_INT);
                LogShaderPrecision("Fragment mediump int", Gl.GL_FRAGMENT_SHADER, Gl.GL_MEDIUM_INT);
                LogShaderPrecision("Fragment lowp int", Gl.GL_FRAGMENT_SHADER, Gl.GL_LOW_INT);

                LogShaderPrecision("Fragment highp float", Gl.GL_FRAGMENT_SHADER, Gl.GL_HIGH_FLOAT);
                LogShaderPrecision("Fragment mediump float", Gl.GL_FRAGMENT_SHADER, Gl.GL_MEDIUM_FLOAT);
                LogShaderPrecision("Fragment lowp float", Gl.GL_FRAGMENT_SHADER, Gl.GL_LOW_FLOAT);
            }
        }

        /// <summary>
        /// The attachment names GL_BACK_LEFT (desktop), GL_BACK (ES), GL_DEPTH and GL_STENCIL
        /// address the default framebuffer. The values describe the window surface when that is
        /// what is bound to GL_DRAW_FRAMEBUFFER.
        /// </summary>
        private void LogFramebufferInfo() {

            int glAttachment = IsOpenGlES ? Gl.GL_BACK : Gl.GL_BACK_LEFT;
            Gl.glGetFramebufferAttachmentParameteriv(Gl.GL_DRAW_FRAMEBUFFER, glAttachment, Gl.GL_FRAMEBUFFER_ATTACHMENT_RED_SIZE, out int R);
            Gl.glGetFramebufferAttachmentParameteriv(Gl.GL_DRAW_FRAMEBUFFER, glAttachment, Gl.GL_FRAMEBUFFER_ATTACHMENT_GREEN_SIZE, out int G);
            Gl.glGetFramebufferAttachmentParameteriv(Gl.GL_DRAW_FRAMEBUFFER, glAttachment, Gl.GL_FRAMEBUFFER_ATTACHMENT_BLUE_SIZE, out int B);
            Gl.glGetFramebufferAttachmentParameteriv(Gl.GL_DRAW_FRAMEBUFFER, glAttachment, Gl.GL_FRAMEBUFFER_ATTACHMENT_ALPHA_SIZE, out int A);
            Gl.glGetFramebufferAttachmentParameteriv(Gl.GL_DRAW_FRAMEBUFFER, glAttachment, Gl.GL_FRAMEBUFFER_ATTACHMENT_COLOR_ENCODING, out int framebufferColorEncoding);
            Gl.glGetFramebufferAttachmentParameteriv(Gl.GL_DRAW_FRAMEBUFFER, Gl.GL_DEPTH, Gl.GL_FRAMEBUFFER_ATTACHMENT_DEPTH_SIZE, out int depthBufferSize);
            Gl.glGetFramebufferAttachmentParameteriv(Gl.GL_DRAW_FRAMEBUFFER, Gl.GL_STENCIL, Gl.GL_FRAMEBUFFER_ATTACHMENT_STENCIL_SIZE, out int stencilBufferSize);
            // The colour encoding is printed as the raw GL enum value in hexadecimal, not as a
            // name.
            Log.WriteDebug($"Framebuffer info : R{R}G{G}B{B}A{A}, color encoding: 0x{framebufferColorEncoding:x}, depth: {depthBufferSize}, stencil: {stencilBufferSize}");
        }

        /// <summary>
        /// glGetShaderPrecisionFormat returns the range as two base-2 exponents, which is why both
        /// bounds print as powers of two. The precision it reports is also a count of bits.
        /// </summary>
        private void LogShaderPrecision(string description, int glShaderType, int glPrecisionType) {

            var range = new int[2];
            Gl.glGetShaderPrecisionFormat(glShaderType, glPrecisionType, range, out int precision);
            Log.WriteDebug($"{description}: range (-2^{range[0]} to 2^{range[1]}), precision: {precision} bits");
        }
        /// <summary>
        /// Builds text from the stored strings and the extension list only. It makes no GL call,
        /// unlike LogStats, and leaves out texture limits, framebuffer and precision details.
        /// </summary>
        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();
            sb.Append($"OpenGL Version: {this.VersionString}\n");
            sb.Append($"OpenGL Vendor: {this.VendorString}\n");
            sb.Append($"OpenGL Renderer: {this.RendererString}\n");
            sb.Append($"OpenGL Shader Language: {this.ShaderLanguageString}\n");

            sb.Append($"OpenGL extension count: {this.Extensions.Length}\n");
            for (int i = 0; i < this.Extensions.Length;++i)
            {
                sb.Append($"OpenGL extension {i}: {this.Extensions[i]}\n");
            }
            return sb.ToString();
        }
    }
}
