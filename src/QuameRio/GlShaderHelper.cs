using System;
using System.Text;
using System.Runtime.CompilerServices;

namespace QuameRio
{
    public static class GlShaderHelper
    {
        public const string opacityCode = @"
            // A uniform here that can change a pixel must make DrawState.HasEffects true, or the plain program drops it.
            #if ZENDAZO_EFFECTS
            uniform float opacity;
            uniform mediump float brightness;
            uniform bool premultiplied;
            uniform highp vec4 clipRect;
            uniform highp float clipRadius;
            in highp vec3 ClipPos;

            // Coverage of the rounded clip, from a rounded-rect distance in the declaring widget's
            // own coordinates, so it keystones with the widget under perspective.
            float clip_coverage() {
                // highp: these are layout coordinates, far past lowp's range on mobile GPUs.
                highp vec2 p = ClipPos.xy / ClipPos.z;
                highp vec2 half_size = clipRect.zw * 0.5;
                highp float r = min(clipRadius, min(half_size.x, half_size.y));
                highp vec2 q = abs(p - (clipRect.xy + half_size)) - (half_size - vec2(r));
                highp float d = length(max(q, 0.0)) + min(max(q.x, q.y), 0.0) - r;
                // Fade to zero at the edge itself so the outermost rasterised pixels blend, which
                // antialiases the straight edges of a keystoned quad as well as the corners.
                return clamp(-d / max(fwidth(d), 1e-4), 0.0, 1.0);
            }

            vec4 apply_opacity(vec4 color) {
                color.rgb *= brightness;
                color.a *= opacity;
                if (premultiplied) color.rgb *= opacity;
                if (clipRadius > 0.0) {
                    float coverage = clip_coverage();
                    color.a *= coverage;
                    if (premultiplied) color.rgb *= coverage;
                }
                return color;
            }
            #else
            vec4 apply_opacity(vec4 color) { return color; }
            #endif
        ";

        public const string srgbCode = @"
            float srgb_to_linear(float cs) {
                if (cs <= 0.04045) return cs * 0.077399;
                return pow(cs * 0.947867 + 0.052133, 2.4);
            }
            float linear_to_srgb(float cl) {
                if (cl < 0.0031308) return cl * 12.92;
                return 1.055 * pow(cl, 0.41666) - 0.055;
            }
            vec3 srgb_to_linear(vec3 srgb) {
                bvec3 useLinPart = lessThanEqual(srgb, vec3(0.04045));
                vec3 linPart = srgb * 0.077399;
                vec3 powPart = pow(srgb * 0.947867 + 0.052133, vec3(2.4));
                return mix(powPart, linPart, useLinPart);
            }
            vec3 linear_to_srgb(vec3 linear) {
                bvec3 useLinPart = lessThan(linear, vec3(0.0031308));
                vec3 linPart = linear * 12.92;
                vec3 powPart = 1.055 * pow(linear, vec3(0.41666)) - 0.055;
                return mix(powPart, linPart, useLinPart);
            }
            vec4 srgb_to_linear(vec4 srgb) {
                return vec4(srgb_to_linear(srgb.rgb), srgb.a);
            }
            vec4 linear_to_srgb(vec4 linear) {
                return vec4(linear_to_srgb(linear.rgb), linear.a);
            }
            vec3 fbo_to_srgb(vec3 fbo) {
                #if FBO_SRGB_DECODE
                return fbo;
                #else
                return linear_to_srgb(fbo);
                #endif
            }
            vec4 fbo_to_srgb(vec4 fbo) {
                #if FBO_SRGB_DECODE
                return fbo;
                #else
                return linear_to_srgb(fbo);
                #endif
            }
            vec3 fbo_to_framebuffer(vec3 fbo) {
                #if FB_LINEAR
                return fbo;
                #else
                return fbo_to_srgb(fbo);
                #endif
            }
            vec4 fbo_to_framebuffer(vec4 fbo) {
                #if FB_LINEAR
                return fbo;
                #else
                return fbo_to_srgb(fbo);
                #endif
            }
        ";

        public const string yuvCode =
        @"
            float rgb_to_y(vec3 rgb) {
                return dot(rgb, vec3(0.2126, 0.7152, 0.0722));
            }
            float rgb_to_u(vec3 rgb) {
                return dot(rgb, vec3(-0.09991, -0.33609, 0.436));
            }
            float rgb_to_v(vec3 rgb) {
                return dot(rgb, vec3(0.615, -0.55861, -0.05639));
            }
            vec2 rgb_to_uv(vec3 rgb) {
                mat3x2 mat = mat3x2(-0.09991, 0.615, -0.33609, -0.55861, 0.436, -0.05639);
                return mat * rgb;
            }
            vec3 rgb_to_yuv(vec3 rgb) {
                mat3 mat = mat3(0.2126, -0.09991, 0.615, 0.7152, -0.33609, -0.55861, 0.0722, 0.436, -0.05639);
                return mat * rgb;
            }
            float yuv_to_r(vec3 yuv) {
                return dot(yuv, vec3(1.0, 0.0, 1.28033));
            }
            float yuv_to_g(vec3 yuv) {
                return dot(yuv, vec3(1.0, -0.21482, -0.38059));
            }
            float yuv_to_b(vec3 yuv) {
                return dot(yuv, vec3(1.0, 2.12798, 0));
            }
            vec3 yuv_to_rgb(vec3 yuv) {
                mat3 mat = mat3(vec3(1.0), 0, -0.21482, 2.12798, 1.28033, -0.38059, 0.0);
                return mat * yuv;
            }
        ";

        public static string EffectsDefine(bool effects)
        {
            return GetDefString("ZENDAZO_EFFECTS",effects);
        }

        public static void Compile(OpenGlCapabilities glCaps)
        {
            string vertexPreamble = GetPreamble(glCaps,(int)DeviceTarget.ShaderType.GL_VERTEX_SHADER);
            string fragmentPreamble = GetPreamble(glCaps,(int)DeviceTarget.ShaderType.GL_FRAGMENT_SHADER);

            Shader_VertexBasic.Compile(vertexPreamble,glCaps);

            Shader_ColorValAlpha.Compile(fragmentPreamble,glCaps);
            Shader_TextureValAlpha.Compile(fragmentPreamble,glCaps);

            Shader_SatValAlpha.Compile(fragmentPreamble,glCaps);
            Shader_HueSatValAlpha.Compile(fragmentPreamble,glCaps);
            Shader_GradientMap.Compile(fragmentPreamble,glCaps);

            Shader_Color.Compile(fragmentPreamble,glCaps);
            Shader_Texture.Compile(fragmentPreamble,glCaps);
            Shader_TextureLuma.Compile(fragmentPreamble,glCaps);

            Shader_TextureMasked.Compile(fragmentPreamble,glCaps);
            Shader_TextureLumaMasked.Compile(fragmentPreamble,glCaps);
            Shader_AlphaMask.Compile(fragmentPreamble,glCaps);

            Shader_FboVertex.Compile(vertexPreamble,glCaps);
            Shader_FboFragment.Compile(fragmentPreamble,glCaps);

            if(!glCaps.FramebufferIsColorspaceAware && glCaps.HasFramebufferFetch)
                Shader_FetchToSrgb.Compile(fragmentPreamble,glCaps);
        }

        public static string GetPreamble(
            OpenGlCapabilities glCaps,
            int glShaderType)
        {
            StringBuilder b = new StringBuilder();

            if(glCaps.IsOpenGlES)
            {
                b.Append("#version 300 es\n");
            }
            else if(glCaps.MajorVersion > 3 || glCaps.MinorVersion >= 2)
                b.Append("#version 150\n");
            else
                b.Append("#version 130\n");

            if(glShaderType == (int)DeviceTarget.ShaderType.GL_FRAGMENT_SHADER)
            {
                if(glCaps.HasExtFramebufferFetch)
                {
                    b.Append("#extension GL_EXT_shader_framebuffer_fetch : enable\n");
                }
                else if(glCaps.HasArmFrameBufferFetch)
                {
                    b.Append("#extension GL_ARM_shader_framebuffer_fetch : enable\n");
                }

                if(glCaps.IsOpenGlES)
                {
                    b.Append("precision lowp float;\n");
                }
            }

            b.Append(GetDefString("FB_LINEAR",glCaps.FramebufferIsColorspaceAware));
            b.Append(GetDefString("FBO_SRGB_DECODE",glCaps.CanDecodeFboAsSrgb));

            return b.ToString();
        }

        static string GetDefString(string defName,bool value)
        {
            return String.Format("#define {0} {1}\n",defName,value ? "1" : "0");
        }
    }
}
