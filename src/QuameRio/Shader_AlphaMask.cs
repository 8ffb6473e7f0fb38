using System;
using QuameRio.OpenGL;

namespace QuameRio;

public class Shader_AlphaMask : StockShader, IComparable
{
    static GlShader.StockProgram __fx;
    static GlShader.StockProgram __plain;
    static string __Name = "AlphaMask";

    const string source = @"uniform sampler2D tex1;

            in highp vec2 TexCoord0;
            in vec4 Color;

            out vec4 fragColor;

            void main() {
                fragColor = apply_opacity(vec4(Color.rgb, Color.a * texture(tex1, TexCoord0).r));
            }
            ";

    public static void Compile(string preamble, OpenGlCapabilities glCaps) {
        (__fx, __plain) = GlShader.LinkStockPair(__Name, preamble, [@"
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
        ", source]);
    }

    public Shader_AlphaMask(bool effects) : base(effects, __fx, __plain, __Name) {
    }

    public override void Load(GlState state, GlMatrix projection) {
        if (LoadStock(_p, state, projection))
            Gl.glUniform1i(_p.Tex1, 0);
    }

    int IComparable.CompareTo(object obj) {
        int c = ((GlShader)obj).Id.CompareTo(Id);
        if (c != 0) return c;

        c = ((Shader_AlphaMask)obj).ModelView.CompareTo(ModelView);
        if (c != 0) return c;

        return 0;
    }

    public override bool Equals(object obj) {
        if (!(obj is Shader_AlphaMask))
            return false;

        var mask = (Shader_AlphaMask)obj;

        if (mask.Id != Id)
            return false;

        if (mask.ModelView != ModelView)
            return false;

        return true;
    }

    public override int GetHashCode() {
        return Id ^ (ModelView.GetHashCode());
    }
}
