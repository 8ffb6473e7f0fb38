/*
 * Draws textured geometry with a hue rotation, saturation scale, RGB multiplier and opacity, using
 * one static GL program shared by every instance. Compile must run after
 * Shader_VertexBasic.Compile and before any instance exists: it links the fragment stage with the
 * basic vertex shader and caches uniform locations. Each instance carries one draw's settings, and
 * Load binds the program and sends only the uniforms whose values differ from those GlState last
 * recorded. CompareTo, Equals and GetHashCode let draws with matching settings be sorted or
 * grouped.
 */
using System.Drawing;
using QuameRio.OpenGL;
using System;

namespace QuameRio
{
    public class Shader_HueSatValAlpha : GlShader, System.IComparable
    {
        /// <summary>
        /// Filled once by Compile and read by every instance; a location is -1 when the linked
        /// program has no active uniform of that name.
        /// </summary>
        static int __ps, __u_tex1, __u_alpha, __u_value, __u_saturation, __u_hue, __u_projection, __u_modelview;
        /// <summary>
        /// The texel is tinted by the vertex Color, with RGB scaled by value and alpha by alpha,
        /// then taken to HSV. Hue is offset by hue, saturation is scaled by ss, and the result is
        /// converted back. The 1.0e-10 term stops gray (d = 0) and black (q.x = 0) pixels from
        /// dividing by zero. hsv2rgb wraps hue through fract, so hue is in turns: pure red (hue 0)
        /// plus 0.25 lands a quarter of the way round.
        /// </summary>
        private const string source = @"uniform sampler2D tex1;
            uniform float ss;
            uniform float hue;
            uniform float alpha;
            uniform float value;

            in highp vec2 TexCoord0;
            in vec4 Color;

            out vec4 fragColor;

            vec3 rgb2hsv(vec3 c)
            {
                vec4 K = vec4(0.0, -1.0 / 3.0, 2.0 / 3.0, -1.0);
                vec4 p = mix(vec4(c.bg, K.wz), vec4(c.gb, K.xy), step(c.b, c.g));
                vec4 q = mix(vec4(p.xyw, c.r), vec4(c.r, p.yzx), step(p.x, c.r));

                float d = q.x - min(q.w, q.y);
                float e = 1.0e-10;
                return vec3(abs(q.z + (q.w - q.y) / (6.0 * d + e)), d / (q.x + e), q.x);
            }

            vec3 hsv2rgb(vec3 c)
            {
                vec4 K = vec4(1.0, 2.0 / 3.0, 1.0 / 3.0, 3.0);
                vec3 p = abs(fract(c.xxx + K.xyz) * 6.0 - K.www);
                return c.z * mix(K.xxx, clamp(p - K.xxx, 0.0, 1.0), c.y);
            }

            void main() {
                vec4 c = Color * texture(tex1, TexCoord0) * vec4(value, value, value, alpha);
                vec3 fragHSV = rgb2hsv(c.rgb);
                fragHSV.x += hue;
                fragHSV.y *= ss;

                fragColor = vec4(hsv2rgb(fragHSV), c.a);
            }
            ";

        /// <summary>
        /// Sent to the value uniform; it multiplies RGB before the HSV step, and 1 leaves colour as
        /// is.
        /// </summary>
        public float Value;
        /// <summary>
        /// Sent as ss; it multiplies HSV saturation, so 0 gives gray at the pixel's value and 1
        /// keeps the saturation.
        /// </summary>
        public float Saturation;
        /// <summary>
        /// Sent as hue and added in turns; fract wraps it, so 0 and 1 give the same colour.
        /// </summary>
        public float Hue;

        /// <summary>
        /// A compile or link failure throws out of CompileShader or LinkProgram. Attributes are
        /// bound before LinkProgram because they only take effect at link.
        /// </summary>
        public static void Compile(string preamble, OpenGlCapabilities glCaps) {
            var code = new string[] { preamble, source };
            var fragmentShader = Gl.glCreateShader(Gl.GL_FRAGMENT_SHADER);
            GlShader.CompileShader(fragmentShader, code, __Name);

            __ps = Gl.glCreateProgram();
            Gl.glAttachShader(__ps, fragmentShader);
            Gl.glAttachShader(__ps, Shader_VertexBasic.Id);
            Shader_VertexBasic.BindAttribs(__ps);
            GlShader.LinkProgram(__ps, __Name);
            // This leaves __ps bound, because EnableVertexAttribArrays calls glUseProgram.
            Shader_VertexBasic.EnableVertexAttribArrays(__ps);

            __u_tex1 = Gl.glGetUniformLocation(__ps, "tex1");
            __u_alpha = Gl.glGetUniformLocation(__ps, "alpha");
            __u_value = Gl.glGetUniformLocation(__ps, "value");
            __u_saturation = Gl.glGetUniformLocation(__ps, "ss");
            __u_hue = Gl.glGetUniformLocation(__ps, "hue");
            __u_projection = Gl.glGetUniformLocation(__ps, "inProjectionMatrix");
            __u_modelview = Gl.glGetUniformLocation(__ps, "inModelViewMatrix");
        }

        /// <summary>
        /// __ps is read here, so an instance built before Compile gets Id 0.
        /// </summary>
        public Shader_HueSatValAlpha() : base(__ps, __Name) { }

        /// <summary>
        /// GlState records the values last sent for whichever program is bound. After a switch,
        /// those records describe another program, so every uniform is sent again. While the same
        /// program stays bound, each uniform is sent only when it differs from its record.
        /// </summary>
        public override void Load(GlState state, GlMatrix projection) {
            if (state.Shader != __ps) {
                Mark("shader");
                Gl.glUseProgram(__ps);
                state.Shader = __ps;

                Mark("init opacity: {0}", Opacity);
                state.Opacity = Opacity;
                Gl.glUniform1f(__u_alpha, Opacity);

                Mark("init value: {0}", Value);
                state.Value = Value;
                Gl.glUniform1f(__u_value, Value);

                Mark("init saturation: {0}", Saturation);
                state.Saturation = Saturation;
                Gl.glUniform1f(__u_saturation, Saturation);

                Mark("init hue: {0}", Hue);
                state.Hue = Hue;
                Gl.glUniform1f(__u_hue, Hue);

                Mark("init modelview: {0}", ModelView);
                state.ModelView = ModelView;
                ModelView.glUniformMatrix(__u_modelview);

                Mark("init projection: {0}", projection);
                state.Projection = projection;
                projection.glUniformMatrix(__u_projection);

                // The sampler always reads texture unit 0, so it is set only when the program is
                // newly bound.
                Gl.glUniform1i(__u_tex1, 0);
            }
            else {
                if (state.Opacity != Opacity) {
                    Mark("change opacity: {0}", Opacity);
                    state.Opacity = Opacity;
                    Gl.glUniform1f(__u_alpha, Opacity);
                }

                if (state.Value != Value) {
                    Mark("change value: {0}", Value);
                    state.Value = Value;
                    Gl.glUniform1f(__u_value, Value);
                }

                if (state.Saturation != Saturation) {
                    Mark("change saturation: {0}", Saturation);
                    state.Saturation = Saturation;
                    Gl.glUniform1f(__u_saturation, Saturation);
                }

                if (state.Hue != Hue) {
                    Mark("change hue: {0}", Hue);
                    state.Hue = Hue;
                    Gl.glUniform1f(__u_hue, Hue);
                }

                if (state.ModelView != ModelView) {
                    Mark("change modelview: {0}", ModelView);
                    state.ModelView = ModelView;
                    ModelView.glUniformMatrix(__u_modelview);
                }

                if (state.Projection != projection) {
                    Mark("change projection: {0}", projection);
                    state.Projection = projection;
                    projection.glUniformMatrix(__u_projection);
                }
            }
        }

        /// <summary>
        /// Orders by program id, then Value, Opacity, Saturation, Hue and ModelView, each time
        /// comparing the other shader's field with this one's.
        /// </summary>
        int IComparable.CompareTo(object obj) {
            int r = ((GlShader)obj).Id.CompareTo(__ps);
            if (r != 0)
                return r;

            var hsva = (Shader_HueSatValAlpha)obj;
            r = hsva.Value.CompareTo(Value);
            if (r != 0)
                return r;

            r = hsva.Opacity.CompareTo(Opacity);
            if (r != 0)
                return r;

            r = hsva.Saturation.CompareTo(Saturation);
            if (r != 0)
                return r;

            r = hsva.Hue.CompareTo(Hue);
            if (r != 0)
                return r;

            r = hsva.ModelView.CompareTo(ModelView);
            if (r != 0)
                return r;

            return 0;
        }

        /// <summary>
        /// No program check is needed, because every instance shares __ps.
        /// </summary>
        public override bool Equals(object obj) {
            var hsva = obj as Shader_HueSatValAlpha;

            if (hsva == null)
                return false;

            if (hsva.Value != Value)
                return false;

            if (hsva.Opacity != Opacity)
                return false;

            if (hsva.Saturation != Saturation)
                return false;

            if (hsva.Hue != Hue)
                return false;

            if (hsva.ModelView != ModelView)
                return false;

            return true;
        }

        /// <summary>
        /// Each float is scaled by its own factor before truncation, so fractional differences
        /// reach the hash. Opacity 0.5 gives 5000 and Value 0.5 gives 500000, which are XORed with
        /// the program id and the model-view hash.
        /// </summary>
        public override int GetHashCode() {
            return __ps ^ (int)(Opacity * 10000) ^ (int)(Value * 1000000) ^ (int)(Saturation * 7529) ^ (int)(Hue * 57917) ^ ModelView.GetHashCode();
        }

        /// <summary>
        /// This label names the shader in compile and link errors.
        /// </summary>
        private static string __Name = "huesatvalalpha";

    }
}
