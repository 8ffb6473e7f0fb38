/*
 * Draws a texture whose color can be blended toward its own luma; the result is scaled by the
 * vertex color and then passed to apply_opacity. Compile puts the color conversion helpers and the
 * opacity code ahead of the main source and links two variants into static fields. The constructor
 * hands both to StockShader with the effects flag. Load adds the Luma uniform and the sampler on
 * top of LoadStock, tracking Luma in GlState like the shared values.
 */
using QuameRio.OpenGL;
using System;

namespace QuameRio
{
    public class Shader_TextureLuma : StockShader, IComparable
    {
        public static string __Name = "TextureLuma";

        // No opacity uniform: the preamble's ungated link applies it.
        const string source =
             @"uniform sampler2D tex1;
             uniform float luma;
             in vec4 Color;
             in highp vec2 TexCoord0;

             out vec4 fragColor;

             void main() {
                 vec4 txColor = texture(tex1, TexCoord0);
                 fragColor = apply_opacity(Color * vec4(mix(txColor.rgb, vec3(rgb_to_y(txColor.rgb)), luma), txColor.a));
             }
             ";

        static GlShader.StockProgram __fx;
        static GlShader.StockProgram __plain;

        /// <summary>
        /// rgb_to_y uses the Rec. 709 luma weights 0.2126, 0.7152 and 0.0722, so pure red (1, 0, 0)
        /// yields 0.2126.
        /// </summary>
        const string __preamble =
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

        /// <summary>
        /// Blend factor fed to mix: 0 keeps the texel color, 1 replaces it with its gray luma, and
        /// 0.5 lands halfway. Texel alpha is kept either way. Example: red with Luma 1 becomes
        /// (0.2126, 0.2126, 0.2126).
        /// </summary>
        public float Luma;

        public static void Compile(string preamble, OpenGlCapabilities glCaps)
        {
            // Order matters: the helpers come first, then GlShaderHelper.opacityCode for apply_opacity, then
            // main.
            string[] stockPreamble = { __preamble, GlShaderHelper.opacityCode, source };
            var pair = GlShader.LinkStockPair(__Name, preamble, stockPreamble);
            __fx = pair.Item1;
            __plain = pair.Item2;
        }

        public Shader_TextureLuma(bool effects) : base(effects, __fx, __plain, __Name)
        {
        }

        public override void Load(GlState state, GlMatrix projection)
        {
            bool fullLoad = LoadStock(_p, state, projection);
            // On a full load, Luma and the unit-0 sampler are uploaded unconditionally and cached.
            // Otherwise Luma is sent only when GlState holds a different value.
            if (fullLoad)
            {
                Mark($"init luma: {Luma}");
                state.Luma = Luma;
                Gl.glUniform1f(_p.Luma, Luma);

                Gl.glUniform1i(_p.Tex1, 0);
            }
            else if (state.Luma != Luma)
            {
                Mark($"Change Luma: {Luma}");

                state.Luma = Luma;
                Gl.glUniform1f(_p.Luma, Luma);
            }
        }

        int IComparable.CompareTo(object obj)
        {
            int i = ((GlShader)obj).Id.CompareTo(this.Id);

            if (i != 0) return i;

            var other = (Shader_TextureLuma)obj;

            i = other.ModelView.CompareTo(ModelView);
            if (i != 0) return i;
            
            // Luma is compared last, after program id and model-view, each comparing other against
            // this.
            i = other.Luma.CompareTo(Luma);
            if (i != 0) return i;

            return 0;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Shader_TextureLuma)) return false;

            var other = (Shader_TextureLuma)obj;

            if (other.Id != Id) return false;
            if (other.ModelView != ModelView) return false;
            if (other.Luma != Luma) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Luma joins the hash through float.GetHashCode, matching Equals, which checks Id,
            // ModelView and Luma.
            return this.Id ^ ModelView.GetHashCode() ^ Luma.GetHashCode();
        }
    }
}
