/*
 * Recolors a textured draw through a three-stop gradient keyed on brightness. The fragment shader
 * multiplies the vertex color by the sampled texel, reduces the result to one gray level, and maps
 * that level onto the segment from the first to the second stop or from the second to the third,
 * with Color2Pos marking where the middle stop sits. The output alpha is then scaled by Opacity.
 * Compile links this source with the basic vertex shader and keeps the program and its uniform
 * locations in static fields shared by all instances. Load sends everything after a program switch
 * and only changed values otherwise.
 */
using QuameRio.OpenGL;
using System;

namespace QuameRio
{
    public class Shader_GradientMap : GlShader, IComparable
    {
        static string __Name = "gradientmap";

        /// <summary>
        /// Gray uses the weights 0.3, 0.59 and 0.11. With _c2p = 0.5, a gray of 0.25 gives mix(_c1,
        /// _c2, 0.5) and a gray of 0.75 gives mix(_c2, _c3, 0.5); values at or below _c2p take the
        /// first segment.
        /// </summary>
        static string source =
            @"uniform sampler2D tex1;
            uniform float _c2p;
            uniform float alpha;
            uniform vec4 _c1;
            uniform vec4 _c2;
            uniform vec4 _c3;

            in highp vec2 TexCoord0;
            in vec4 Color;

            out vec4 fragColor;

            void main() {
                vec4 c3 = Color * texture(tex1, TexCoord0);
                vec3 grayXfer = vec3(0.3, 0.59, 0.11);
                vec3 gray = vec3(dot(grayXfer, c3.rgb));

                vec4 c;
                if (gray.r <= _c2p)
                    c = mix(_c1, _c2, gray.r / _c2p);
                else
                    c = mix(_c2, _c3, (gray.r - _c2p) / (1.0 - _c2p));

                fragColor = vec4(c.rgb, c.a * alpha);
            }
            ";

        static int __ps,
            __u_tex1, __u_alpha, __u_color1, __u_color2, __u_color3, __u_color2pos,
            __u_projection, __u_modelview;

        /// <summary>
        /// Gray level at which the gradient reaches Color2 exactly. Lower grays blend Color1 toward
        /// Color2, and higher ones blend Color2 toward Color3.
        /// </summary>
        public float Color2Pos;
        /// <summary>
        /// Stop colors are packed as 0xAARRGGBB: alpha in the top byte, then red, green and blue.
        /// </summary>
        public uint Color1;
        public uint Color2;
        public uint Color3;

        public static void Compile(
            string preamble, OpenGlCapabilities glCaps)
        {
            // The fragment shader is compiled with the shared preamble ahead of this source, then
            // attached next to Shader_VertexBasic's shader. Attributes are bound before linking
            // because OpenGL applies attribute location bindings at link time.
            var fs = Gl.glCreateShader(Gl.GL_FRAGMENT_SHADER);
            GlShader.CompileShader(fs, new[] { preamble, source }, __Name);

            __ps = Gl.glCreateProgram();
            Gl.glAttachShader(__ps, fs);
            Gl.glAttachShader(__ps, Shader_VertexBasic.Id);
            Shader_VertexBasic.BindAttribs(__ps);
            GlShader.LinkProgram(__ps, __Name);
            Shader_VertexBasic.EnableVertexAttribArrays(__ps);

            __u_tex1 = Gl.glGetUniformLocation(__ps, "tex1");
            __u_alpha = Gl.glGetUniformLocation(__ps, "alpha");
            __u_color1 = Gl.glGetUniformLocation(__ps, "_c1");
            __u_color2 = Gl.glGetUniformLocation(__ps, "_c2");
            __u_color3 = Gl.glGetUniformLocation(__ps, "_c3");
            __u_color2pos = Gl.glGetUniformLocation(__ps, "_c2p");

            __u_projection = Gl.glGetUniformLocation(__ps, "inProjectionMatrix");
            __u_modelview = Gl.glGetUniformLocation(__ps, "inModelViewMatrix");
        }

        public Shader_GradientMap() : base(__ps, __Name)
        {
        }

        public override void Load(GlState state, GlMatrix projection)
        {
            if (state.Shader != Id)
            {
                Mark("shader");

                Gl.glUseProgram(Id);

                state.Shader = Id;

                Mark("init color: {0}", Color1);
                state.GradientMapColor1 = Color1;
                // Unpacking example: 0xFF336699 gives red 0x33/255 = 0.2, green 0x66/255 = 0.4,
                // blue 0x99/255 = 0.6 and alpha 1. They are passed in RGBA order to match the vec4
                // uniform.
                Gl.glUniform4f(__u_color1,
                    (float)((Color1 >> 16) & 255) / 255,
                    (float)((Color1 >> 8) & 255) / 255,
                    (float)((Color1) & 255) / 255,
                    (float)((Color1 >> 24) & 255) / 255);

                Mark("init color2: {0}", Color2);
                state.GradientMapColor2 = Color2;
                Gl.glUniform4f(__u_color2,
                    (float)((Color2 >> 16) & 255) / 255,
                    (float)((Color2 >> 8) & 255) / 255,
                    (float)((Color2) & 255) / 255,
                    (float)((Color2 >> 24) & 255) / 255);

                Mark("init color3: {0}", Color3);
                state.GradientMapColor3 = Color3;
                Gl.glUniform4f(__u_color3,
                    (float)((Color3 >> 16) & 255) / 255,
                    (float)((Color3 >> 8) & 255) / 255,
                    (float)((Color3) & 255) / 255,
                    (float)((Color3 >> 24) & 255) / 255);

                Mark("init color2pos: {0}", Color2Pos);
                state.GradientMapColor2Pos = Color2Pos;
                Gl.glUniform1f(__u_color2pos, Color2Pos);

                Mark("init opacity: {0}", Opacity);
                state.Opacity = Opacity;
                Gl.glUniform1f(__u_alpha, Opacity);

                Mark("init modelview: {0}", ModelView);
                state.ModelView = ModelView;
                ModelView.glUniformMatrix(__u_modelview);

                Mark("init projection: {0}", projection);
                state.Projection = projection;
                projection.glUniformMatrix(__u_projection);

                // The sampler reads texture unit 0, so the texture to be mapped must be bound
                // there. It is set only on a full load because it is always 0 and stays with the
                // program afterwards.
                Gl.glUniform1i(__u_tex1, 0);
            }
            else
            {
                // Each stop, the middle position, opacity and both matrices are checked against
                // the GlState cache separately, so a change to one stop re-sends only that
                // uniform.
                if (state.GradientMapColor1 != Color1)
                {
                    Mark("change color1: {0}", Color1);
                    state.GradientMapColor1 = Color1;
                    Gl.glUniform4f(__u_color1,
                        (float)((Color1 >> 16) & 255) / 255,
                        (float)((Color1 >> 8) & 255) / 255,
                        (float)((Color1) & 255) / 255,
                        (float)((Color1 >> 24) & 255) / 255);
                }

                if (state.GradientMapColor2 != Color2)
                {
                    Mark("change color2: {0}", Color2);
                    state.GradientMapColor2 = Color2;
                    Gl.glUniform4f(__u_color2,
                        (float)((Color2 >> 16) & 255) / 255,
                        (float)((Color2 >> 8) & 255) / 255,
                        (float)((Color2) & 255) / 255,
                        (float)((Color2 >> 24) & 255) / 255);
                }

                if (state.GradientMapColor3 != Color3)
                {
                    Mark("change color3: {0}", Color3);
                    state.GradientMapColor3 = Color3;
                    Gl.glUniform4f(__u_color3,
                        (float)((Color3 >> 16) & 255) / 255,
                        (float)((Color3 >> 8) & 255) / 255,
                        (float)((Color3) & 255) / 255,
                        (float)((Color3 >> 24) & 255) / 255);
                }

                if (state.GradientMapColor2Pos != Color2Pos)
                {
                    Mark("change color2pos: {0}", Color2Pos);
                    state.GradientMapColor2Pos = Color2Pos;
                    Gl.glUniform1f(__u_color2pos, Color2Pos);
                }

                if (state.Opacity != Opacity)
                {
                    Mark("change opacity: {0}", Opacity);
                    state.Opacity = Opacity;
                    Gl.glUniform1f(__u_alpha, Opacity);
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
            // Order is program handle first, then the three stops, the middle position, Opacity
            // and ModelView, each comparing other against this; the first nonzero result decides.
            int i = ((GlShader)obj).Id.CompareTo(__ps);
            if (i != 0) return i;

            Shader_GradientMap other = (Shader_GradientMap)obj;

            i = other.Color1.CompareTo(Color1);
            if (i != 0) return i;

            i = other.Color2.CompareTo(Color2);
            if (i != 0) return i;

            i = other.Color3.CompareTo(Color3);
            if (i != 0) return i;

            i = other.Color2Pos.CompareTo(Color2Pos);
            if (i != 0) return i;

            i = other.Opacity.CompareTo(Opacity);
            if (i != 0) return i;

            i = other.ModelView.CompareTo(ModelView);
            if (i != 0) return i;

            return 0;
        }

        /// <summary>
        /// Equal only when all stops, the middle position, Opacity and ModelView match. The program
        /// handle is not compared, since every instance passes the same static handle to the base.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Shader_GradientMap)) return false;

            Shader_GradientMap other = (Shader_GradientMap)obj;

            if (other.Color1 != Color1) return false;
            if (other.Color2 != Color2) return false;
            if (other.Color3 != Color3) return false;
            if (other.Color2Pos != Color2Pos) return false;
            if (other.Opacity != Opacity) return false;
            if (other.ModelView != ModelView) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Each value is converted to float, multiplied by a prime, truncated to int and XORed
            // in. For example, Color2Pos 0.5 contributes (int)(0.5 * 9551) = 4775.
            return __ps ^
                (int)((float)(Color1) * 7529) ^
                (int)((float)(Color2) * 57917) ^
                (int)((float)(Color3) * 87277) ^
                (int)((float)(Color2Pos) * 9551) ^
                (int)(Opacity * 10000) ^
                ModelView.GetHashCode();
        }
    }
}
