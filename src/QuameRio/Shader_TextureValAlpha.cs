/*
 * Draws a texture multiplied by the vertex color and by a brightness factor, with Opacity scaling
 * alpha. Compile builds one program from this fragment source and the shared basic vertex shader
 * and keeps its handle and uniform locations in static fields, so it must run before any instance
 * is created. Load pushes every uniform and sets the sampler to unit 0 after a program switch;
 * otherwise it re-sends only values that differ from the GlState cache.
 */
using QuameRio.OpenGL;
using System;

namespace QuameRio
{
    public class Shader_TextureValAlpha : GlShader, IComparable
    {
        static string __Name = "texturevalalpha";

        /// <summary>
        /// Example: a texel (1, 1, 1, 1) with vertex color (1, 0.5, 0, 1), value 0.5 and alpha 0.8
        /// yields (0.5, 0.25, 0, 0.8).
        /// </summary>
        const string source =
            @"uniform sampler2D tex1;
            uniform float alpha;
            uniform float value;

            in highp vec2 TexCoord0;
            in vec4 Color;

            out vec4 fragColor;

            void main() {
                fragColor = Color * vec4(value, value, value, alpha) * texture(tex1, TexCoord0);
            }
            ";

        static int __ps,
            __u_tex1, __u_alpha, __u_value, __u_projection,
            __u_modelview;

        /// <summary>
        /// Multiplies red, green and blue only; alpha is driven by Opacity through the alpha
        /// uniform.
        /// </summary>
        public float Value;

        public static void Compile(
            string preamble, OpenGlCapabilities glCaps)
        {
            var fs = Gl.glCreateShader(Gl.GL_FRAGMENT_SHADER);
            GlShader.CompileShader(fs, new[] { preamble, source }, __Name);

            __ps = Gl.glCreateProgram();
            Gl.glAttachShader(__ps, fs);
            Gl.glAttachShader(__ps, Shader_VertexBasic.Id);
            Shader_VertexBasic.BindAttribs(__ps);
            GlShader.LinkProgram(__ps, __Name);
            // Attributes are bound before LinkProgram because OpenGL applies attribute location
            // bindings at link time. The vertex shader object is Shader_VertexBasic's, attached to
            // each such program.
            Shader_VertexBasic.EnableVertexAttribArrays(__ps);

            __u_tex1 = Gl.glGetUniformLocation(__ps, "tex1");
            __u_alpha = Gl.glGetUniformLocation(__ps, "alpha");
            __u_value = Gl.glGetUniformLocation(__ps, "value");

            __u_projection = Gl.glGetUniformLocation(__ps, "inProjectionMatrix");
            __u_modelview = Gl.glGetUniformLocation(__ps, "inModelViewMatrix");
        }

        public Shader_TextureValAlpha() : base(__ps, __Name)
        {
        }

        public override void Load(GlState state, GlMatrix projection)
        {
            // Uniform values live per program, so after a switch the GlState cache reflects the
            // previous program. Everything is therefore re-sent, including the sampler at unit 0.
            if (state.Shader != Id)
            {
                Mark("shader");

                Gl.glUseProgram(Id);

                state.Shader = Id;

                Mark("init opacity: {0}", Opacity);
                state.Opacity = Opacity;
                Gl.glUniform1f(__u_alpha, Opacity);

                Mark("init value: {0}", Value);
                state.Value = Value;
                Gl.glUniform1f(__u_value, Value);

                Mark("init modelview: {0}", ModelView);
                state.ModelView = ModelView;
                ModelView.glUniformMatrix(__u_modelview);

                Mark("init projection: {0}", projection);
                state.Projection = projection;
                projection.glUniformMatrix(__u_projection);

                Gl.glUniform1i(__u_tex1, 0);
            }
            else
            {
                // The program is already current, so each value is compared with the cache and
                // uploaded only when it differs. The sampler is not re-sent because it only ever
                // holds 0.
                if (state.Opacity != Opacity)
                {
                    Mark("change opacity: {0}", Opacity);
                    state.Opacity = Opacity;
                    Gl.glUniform1f(__u_alpha, Opacity);
                }

                if (state.Value != Value)
                {
                    Mark("change value: {0}", Value);
                    state.Value = Value;
                    Gl.glUniform1f(__u_value, Value);
                }

                if (state.ModelView != ModelView)
                {
                    Mark("change modelview: {0}", ModelView);
                    state.ModelView = ModelView;
                    ModelView.glUniformMatrix(__u_modelview);
                }

                if (state.Projection != projection)
                {
                    Mark("change projection: {0}", projection);
                    state.Projection = projection;
                    projection.glUniformMatrix(__u_projection);
                }
            }
        }

        int IComparable.CompareTo(object obj)
        {
            // Ordering key is program handle, then Value, Opacity and ModelView, each comparing
            // other against this.
            int i = ((GlShader)obj).Id.CompareTo(__ps);
            if (i != 0) return i;

            var other = (Shader_TextureValAlpha)obj;

            i = other.Value.CompareTo(Value);
            if (i != 0) return i;

            i = other.Opacity.CompareTo(Opacity);
            if (i != 0) return i;

            i = other.ModelView.CompareTo(ModelView);
            if (i != 0) return i;

            return 0;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Shader_TextureValAlpha)) return false;

            var other = (Shader_TextureValAlpha)obj;

            if (other.Value != Value) return false;
            if (other.Opacity != Opacity) return false;
            if (other.ModelView != ModelView) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // After scaling and truncation, Opacity 0.5 contributes 5000 and Value 0.25
            // contributes 250000. Values that differ only below those scales hash alike, but
            // Equals still tells them apart.
            return __ps ^ (int)(Opacity * 10000) ^ (int)(Value * 1000000) ^
                ModelView.GetHashCode();
        }
    }
}
