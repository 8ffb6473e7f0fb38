using System;
using QuameRio.OpenGL;

namespace QuameRio;

public class Shader_TextureLumaMasked : StockShader, IComparable
{
    static GlShader.StockProgram __fx;
    static GlShader.StockProgram __plain;
    static string __Name = "TextureLumaMasked";

    public float Luma;

    const string source = @"uniform sampler2D tex1;
            uniform sampler2D maskTex;
            uniform float luma;
            in vec4 Color;
            in highp vec2 TexCoord0;
            in highp vec2 TexCoord1;

            out vec4 fragColor;

            void main() {
                float maskAlpha = texture(maskTex, TexCoord1).a;
                if (maskAlpha > 0.0) { //avoid tex1 sample operation if it won't contribute to output
                   vec4 txColor = texture(tex1, TexCoord0);
                   fragColor = apply_opacity(Color * vec4(mix(txColor.rgb, vec3(rgb_to_y(txColor.rgb)), luma), txColor.a * maskAlpha));
                } else {
                    fragColor = vec4(0.0);
                }
            }
            ";

    public static void Compile(string preamble, OpenGlCapabilities glCaps) {
        (__fx, __plain) = GlShader.LinkStockPair(__Name, preamble, [@"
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
        ", @"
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

    public Shader_TextureLumaMasked(bool effects)
        : base(effects, __fx, __plain, __Name) {
    }

    public override void Load(GlState state, GlMatrix projection) {
        if (LoadStock(_p, state, projection)) {
            Mark($"init luma: {Luma}");
            state.Luma = Luma;
            Gl.glUniform1f(_p.Luma, Luma);
            Gl.glUniform1i(_p.Tex1, 0);
            Gl.glUniform1i(_p.MaskTex, 1);
        } else if (state.Luma != Luma) {
            Mark($"Change Luma: {Luma}");
            state.Luma = Luma;
            Gl.glUniform1f(_p.Luma, Luma);
        }
    }

    int IComparable.CompareTo(object obj) {
        int c = ((GlShader)obj).Id.CompareTo(Id);
        if (c != 0) return c;

        var texture = (Shader_TextureLumaMasked)obj;

        c = texture.ModelView.CompareTo(ModelView);
        if (c != 0) return c;

        c = texture.Luma.CompareTo(Luma);
        if (c != 0) return c;

        return 0;
    }

    public override bool Equals(object obj) {
        if (!(obj is Shader_TextureLumaMasked))
            return false;

        var texture = (Shader_TextureLumaMasked)obj;

        if (texture.Id != Id)
            return false;

        if (texture.ModelView != ModelView)
            return false;

        if (texture.Luma != Luma)
            return false;

        return true;
    }

    public override int GetHashCode() {
        return Id ^ (ModelView.GetHashCode()) ^ (Luma.GetHashCode());
    }

}
