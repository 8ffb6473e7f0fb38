/*
 * Builds a flat vertex-color fragment program in two linked variants that share the opacity helper
 * from GlShaderHelper.opacityCode. Compile links both variants once into static fields, and each
 * constructor hands both to StockShader, so Compile has to run before any instance is created.
 */
using QuameRio.OpenGL;
using System;

namespace QuameRio
{
    /// <summary>
    /// Stock shader. The effects flag picks between two linked programs, and apply_opacity comes
    /// from GlShaderHelper.opacityCode.
    /// </summary>
    public class Shader_Color : StockShader, IComparable
    {
        static string __Name = "Color";

        // Ungated color draw; the opacity is applied by the preamble link.
        const string source =
            @"in vec4 Color;

            out vec4 fragColor;

            void main() {
                fragColor = apply_opacity(Color);
            }
            ";

        static GlShader.StockProgram __fx;
        static GlShader.StockProgram __plain;

        public static void Compile(string preamble, OpenGlCapabilities glCaps)
        {
            string[] effectsPreamble = { GlShaderHelper.opacityCode, source };
            // LinkStockPair returns a tuple: the first item is kept as the effects program and the
            // second as the plain one. The shared preamble is passed separately from the
            // opacity-plus-main sources.
            var pair = GlShader.LinkStockPair(__Name, preamble, effectsPreamble);
            __fx = pair.Item1;
            __plain = pair.Item2;
        }

        public Shader_Color(bool effects) : base(effects, __fx, __plain, __Name)
        {
        }

        public override void Load(GlState state, GlMatrix projection)
        {
            LoadStock(_p, state, projection);
        }

        int IComparable.CompareTo(object obj)
        {
            // Compares the other's program id against this one's first, so sorting puts instances
            // of the same linked program next to each other, then falls back to the model-view
            // matrix.
            int i = ((GlShader)obj).Id.CompareTo(this.Id);
            if (i != 0) return i;

            var other = (Shader_Color)obj;

            i = other.ModelView.CompareTo(ModelView);
            if (i != 0) return i;

            return 0;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Shader_Color)) return false;

            var other = (Shader_Color)obj;

            if (other.Id != Id) return false;
            if (other.ModelView != ModelView) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return this.Id ^ ModelView.GetHashCode();
        }
    }
}
