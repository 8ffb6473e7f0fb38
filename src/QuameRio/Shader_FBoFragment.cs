using QuameRio.OpenGL;

namespace QuameRio;

public class Shader_FboFragment
{
    static string __Name = "FboFragment";

    public static int ProgramId {
        get;
        private set;
    }

    public static int FboTexLocation {
        get;
        private set;
    }

    const string source = @"uniform sampler2D fbTex;

            in highp vec2 TexCoord0;

            out vec4 fragColor;

            void main() {
                #if FBO_SRGB_DECODE
                fragColor = fbo_to_framebuffer(texture(fbTex, TexCoord0));
                #else
                fragColor = fbo_to_framebuffer(texelFetch(fbTex, ivec2(gl_FragCoord.xy), 0));
                #endif
            }
            ";

    public static void Compile(string preamble, OpenGlCapabilities glCaps) {
        var shaders = new string[]{
            preamble,
            @"
            float srgb_to_linear(float cs) {
                if (cs <= 0.04045) return cs * 0.077399;
                return pow(cs * 0.947867 + 0.052133, 2.4);
            }
            float linear_to_srgb(float cl) {
                if (cl < 0.0031308) return cl * 12.92;
                return 1.055 * pow(cl, 0.41666) - 0.055;
            }
            vec3 srgb_to_linear(vec3 srgb) {
                bvec3 useLinPart = lessThanEqual(srgb, vec3(0.04045));
                vec3 linPart = srgb * 0.077399;
                vec3 powPart = pow(srgb * 0.947867 + 0.052133, vec3(2.4));
                return mix(powPart, linPart, useLinPart);
            }
            vec3 linear_to_srgb(vec3 linear) {
                bvec3 useLinPart = lessThan(linear, vec3(0.0031308));
                vec3 linPart = linear * 12.92;
                vec3 powPart = 1.055 * pow(linear, vec3(0.41666)) - 0.055;
                return mix(powPart, linPart, useLinPart);
            }
            vec4 srgb_to_linear(vec4 srgb) {
                return vec4(srgb_to_linear(srgb.rgb), srgb.a);
            }
            vec4 linear_to_srgb(vec4 linear) {
                return vec4(linear_to_srgb(linear.rgb), linear.a);
            }
            vec3 fbo_to_srgb(vec3 fbo) {
                #if FBO_SRGB_DECODE
                return fbo;
                #else
                return linear_to_srgb(fbo);
                #endif
            }
            vec4 fbo_to_srgb(vec4 fbo) {
                #if FBO_SRGB_DECODE
                return fbo;
                #else
                return linear_to_srgb(fbo);
                #endif
            }
            vec3 fbo_to_framebuffer(vec3 fbo) {
                #if FB_LINEAR
                return fbo;
                #else
                return fbo_to_srgb(fbo);
                #endif
            }
            vec4 fbo_to_framebuffer(vec4 fbo) {
                #if FB_LINEAR
                return fbo;
                #else
                return fbo_to_srgb(fbo);
                #endif
            }
        ",
            source
        };

        var fragId = Gl.glCreateShader(Gl.GL_FRAGMENT_SHADER);
        GlShader.CompileShader(fragId, shaders, __Name);

        ProgramId = Gl.glCreateProgram();
        Gl.glAttachShader(ProgramId, fragId);
        Gl.glAttachShader(ProgramId, Shader_FboVertex.Id);
        Shader_FboVertex.BindAttribs(ProgramId);
        GlShader.LinkProgram(ProgramId, __Name);

        FboTexLocation = Gl.glGetUniformLocation(ProgramId, "fbTex");
    }
}
