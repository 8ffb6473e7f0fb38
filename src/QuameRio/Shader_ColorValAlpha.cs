/*
 * Draws vertex colors scaled by two uniforms: value multiplies red, green and blue, and the
 * instance's Opacity multiplies alpha. Compile builds one program from this fragment source and
 * the shared basic vertex shader, and every instance uses the handle and uniform locations it
 * stores in static fields. Load makes the program current and pushes all uniforms when another
 * program was bound; otherwise it pushes only those whose cached values in GlState differ.
 * CompareTo, Equals and GetHashCode work from Value, Opacity and ModelView, and ordering and
 * hashing also use the program handle.
 */
using QuameRio.OpenGL;
using System;

namespace QuameRio
{
    public class Shader_ColorValAlpha : GlShader, IComparable
    {
        static string __Name = "colorvalalpha";

        /// <summary>
        /// Example: Color (1, 0.5, 0, 1) with value 0.5 and alpha 0.8 gives (0.5, 0.25, 0, 0.8).
        /// </summary>
        const string source =
            @"uniform float alpha;
            uniform float value;

            in vec4 Color;

            out vec4 fragColor;

            void main() {
                fragColor = Color * vec4(value, value, value, alpha);
            }
            ";

        static int __ps,
            __u_alpha, __u_value, __u_fbTex = -1,
            __u_projection, __u_modelview;

        /// <summary>
        /// Brightness factor sent to the value uniform: 1 leaves the vertex color as is and 0 turns
        /// it black, while alpha stays governed by Opacity.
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
            // Attributes are bound before LinkProgram because in OpenGL attribute location
            // bindings only take effect at link time.
            Shader_VertexBasic.BindAttribs(__ps);
            GlShader.LinkProgram(__ps, __Name);
            Shader_VertexBasic.EnableVertexAttribArrays(__ps);

            __u_alpha = Gl.glGetUniformLocation(__ps, "alpha");
            __u_value = Gl.glGetUniformLocation(__ps, "value");

            __u_projection = Gl.glGetUniformLocation(__ps, "inProjectionMatrix");
            __u_modelview = Gl.glGetUniformLocation(__ps, "inModelViewMatrix");
        }

        /// <summary>
        /// The static program handle is read here at construction, so Compile must have run first;
        /// otherwise the base receives 0.
        /// </summary>
        public Shader_ColorValAlpha() : base(__ps, __Name)
        {
        }

        public override void Load(GlState state, GlMatrix projection)
        {
            // GlState caches what is currently bound. When a different program is active, every
            // uniform of this program is uploaded, because uniform values belong to each program
            // and the cache describes the previous one.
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
            }
            else
            {
                // The same program is already bound, so only values that differ from the cache are
                // re-sent, which avoids repeated GL calls across runs of similar draws.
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
            if (__u_fbTex > -1) { Gl.glUniform1i(__u_fbTex, 1); }
        }

        int IComparable.CompareTo(object obj)
        {
            int i = ((GlShader)obj).Id.CompareTo(__ps);
            if (i != 0) return i;

            var other = (Shader_ColorValAlpha)obj;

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
            if (!(obj is Shader_ColorValAlpha)) return false;

            var other = (Shader_ColorValAlpha)obj;

            if (other.Value != Value) return false;
            if (other.Opacity != Opacity) return false;
            if (other.ModelView != ModelView) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Floats are scaled before truncating so small differences still change the hash.
            // Opacity 0.5 gives 5000 and Value 0.25 gives 250000; both are XORed with the program
            // handle and the matrix hash.
            return __ps ^ (int)(Opacity * 10000) ^ (int)(Value * 1000000) ^
                ModelView.GetHashCode();
        }
    }
}
