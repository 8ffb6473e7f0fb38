/*
 * Samples a texture at unit 0, multiplies it by the vertex color and passes the result through
 * apply_opacity, in two linked variants chosen by the effects flag. Compile must run before
 * construction because the constructor hands the static pair to StockShader. Load lets LoadStock
 * upload the shared uniforms and sets the sampler only when that call reports a full load.
 */
using QuameRio.OpenGL;
using System;

namespace QuameRio
{
    public class Shader_Texture : StockShader, IComparable
    {
        static string __Name = "Texture";

        // No opacity uniform: the preamble's ungated link applies it.
        const string source =
            @"uniform sampler2D tex1;
            in highp vec2 TexCoord0;
            in vec4 Color;

            out vec4 fragColor;

            void main() {
                fragColor = apply_opacity(Color * texture(tex1, TexCoord0));
            }
            ";

        static GlShader.StockProgram __fx;
        static GlShader.StockProgram __plain;

        public static void Compile(
            string preamble, OpenGlCapabilities glCaps)
        {
            string[] effectsPreamble = { GlShaderHelper.opacityCode, source };
            var pair = GlShader.LinkStockPair(__Name, preamble, effectsPreamble);
            __fx = pair.Item1;
            __plain = pair.Item2;
        }

        public Shader_Texture(bool effects) : base(effects, __fx, __plain, __Name)
        {
        }

        public override void Load(GlState state, GlMatrix projection)
        {
            bool fullLoad = LoadStock(_p, state, projection);
            if (fullLoad)
            {
                Gl.glUniform1i(_p.Tex1, 0);
            }
        }

        int IComparable.CompareTo(object obj)
        {
            // Sorts by program id first, comparing other against this, then by model-view.
            int i = ((GlShader)obj).Id.CompareTo(this.Id);
            if (i != 0) return i;

            var other = (Shader_Texture)obj;

            i = other.ModelView.CompareTo(ModelView);
            if (i != 0) return i;

            return 0;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Shader_Texture)) return false;

            var other = (Shader_Texture)obj;

            if (other.Id != Id) return false;
            if (other.ModelView != ModelView) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Uses the same two values that Equals compares, so equal instances hash alike.
            return this.Id ^ ModelView.GetHashCode();
        }
    }
}
