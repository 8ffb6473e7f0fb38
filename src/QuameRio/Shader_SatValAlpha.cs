/*
 * Draws textured geometry with a saturation blend, RGB multiplier and opacity, using one static GL
 * program shared by all instances. Compile must run after Shader_VertexBasic.Compile and before
 * any instance is made: it links the fragment stage to the basic vertex shader and caches the
 * uniform locations. Load binds the program and sends per-draw uniforms, skipping any whose value
 * matches what GlState last recorded. CompareTo, Equals and GetHashCode order and group instances
 * with the same settings.
 */
using System;
using QuameRio.OpenGL;

namespace QuameRio {
    public class Shader_SatValAlpha : GlShader, IComparable {
        /// <summary>
        /// Set once by Compile and used by every instance; a missing uniform's location is -1.
        /// </summary>
        static int __ps, __u_tex1, __u_alpha, __u_value, __u_saturation, __u_projection, __u_modelview;
        /// <summary>
        /// After tinting by Color and scaling RGB by value and alpha by alpha, the pixel is blended
        /// between its gray and itself by ss. The gray weights 0.3, 0.59 and 0.11 sum to 1, so
        /// white stays white. For example, red (1, 0, 0) has gray 0.3, and ss 0.5 gives (0.65,
        /// 0.15, 0.15). Values of ss above 1 push the channels away from gray with no clamp.
        /// </summary>
        private const string source = @"uniform sampler2D tex1;
            uniform float ss;
            uniform float alpha;
            uniform float value;

            in highp vec2 TexCoord0;
            in vec4 Color;
            
            out vec4 fragColor;

            void main() {
                vec4 c = Color * texture(tex1, TexCoord0) * vec4(value, value, value, alpha);
                vec3 c2 = vec3(c);
                vec3 grayXfer = vec3(0.3, 0.59, 0.11);
                vec3 gray = vec3(dot(grayXfer, c2));
                vec3 cc = mix(gray, c2, ss);

                fragColor = vec4(cc, c.a);
            }
            ";

        /// <summary>
        /// Multiplies RGB in the shader; 1 means unchanged.
        /// </summary>
        public float Value;
        /// <summary>
        /// Blend factor ss: 0 gives gray and 1 gives the original colour.
        /// </summary>
        public float Saturation;

        /// <summary>
        /// Failures throw from CompileShader or LinkProgram. BindAttribs comes before linking so
        /// the attribute slots take effect.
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
            Shader_VertexBasic.EnableVertexAttribArrays(__ps);

            __u_tex1 = Gl.glGetUniformLocation(__ps, "tex1");
            __u_alpha = Gl.glGetUniformLocation(__ps, "alpha");
            __u_value = Gl.glGetUniformLocation(__ps, "value");
            __u_saturation = Gl.glGetUniformLocation(__ps, "ss");
            __u_projection = Gl.glGetUniformLocation(__ps, "inProjectionMatrix");
            __u_modelview = Gl.glGetUniformLocation(__ps, "inModelViewMatrix");
        }

        /// <summary>
        /// __ps is captured now, so calling Compile later does not update an instance's Id.
        /// </summary>
        public Shader_SatValAlpha() : base(__ps, __Name) { }

        /// <summary>
        /// A program switch invalidates GlState's recorded values, so all uniforms are resent.
        /// Otherwise, only those differing from their record are sent.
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

                Mark("init modelview: {0}", ModelView);
                state.ModelView = ModelView;
                ModelView.glUniformMatrix(__u_modelview);

                Mark("init projection: {0}", projection);
                state.Projection = projection;
                projection.glUniformMatrix(__u_projection);

                // Texture unit 0 is fixed, so it is sent only when the program is bound anew.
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
        /// Sorts by program id, then Value, Opacity, Saturation and ModelView, comparing the other
        /// instance's field with this one's.
        /// </summary>
        int IComparable.CompareTo(object obj) {
            int r = ((GlShader)obj).Id.CompareTo(__ps);
            if (r != 0)
                return r;

            var sva = (Shader_SatValAlpha)obj;
            r = sva.Value.CompareTo(Value);
            if (r != 0)
                return r;

            r = sva.Opacity.CompareTo(Opacity);
            if (r != 0)
                return r;

            r = sva.Saturation.CompareTo(Saturation);
            if (r != 0)
                return r;

            r = sva.ModelView.CompareTo(ModelView);
            if (r != 0)
                return r;

            return 0;
        }

        /// <summary>
        /// Non-matching types, including null, are never equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is Shader_SatValAlpha sva))
                return false;

            if (sva.Value != Value)
                return false;

            if (sva.Opacity != Opacity)
                return false;

            if (sva.Saturation != Saturation)
                return false;

            if (sva.ModelView != ModelView)
                return false;

            return true;
        }

        /// <summary>
        /// Saturation 0.5 contributes (int)3764.5 = 3764 and Opacity 0.5 contributes 5000, both
        /// XORed with the program id and the model-view hash.
        /// </summary>
        public override int GetHashCode() {
            return __ps ^ (int)(Opacity * 10000) ^ (int)(Value * 1000000) ^ (int)(Saturation * 7529) ^ ModelView.GetHashCode();
        }

        /// <summary>
        /// Used in compile and link error messages.
        /// </summary>
        private static string __Name = "satvalalpha";
    }
}
