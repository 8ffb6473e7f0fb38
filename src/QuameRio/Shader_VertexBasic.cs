using System;
using QuameRio.OpenGL;

namespace QuameRio
{
    public class Shader_VertexBasic
    {
        private static string __Name="vertexbasic";

        public const int VERTEX_POS_INDEX = 0;
        public const int VERTEX_COLOR_INDEX=1;
        public const int VERTEX_TEXCOORD0_INDEX = 2;
        public const int VERTEX_TEXCOORD1_INDEX = 3;

        // inClipMatrix and ClipPos exist only in the effects variant, so the plain variant's
        // program carries no inClipMatrix uniform at all.
        private static string source = @"uniform mat4 inProjectionMatrix;
                uniform mat4 inModelViewMatrix;
                #if ZENDAZO_EFFECTS
                uniform mat4 inClipMatrix;
                #endif

                in vec3 inPosition;
                in vec2 inTexCoord0;
                in vec2 inTexCoord1;
                in lowp vec4 inColor;

                out vec2 TexCoord0;
                out vec2 TexCoord1;
                out lowp vec4 Color;
                #if ZENDAZO_EFFECTS
                out vec3 ClipPos;
                #endif

                void main()
                {
                    #if ZENDAZO_EFFECTS
                    vec4 cp = inClipMatrix * vec4(inPosition, 1);
                    ClipPos = vec3(cp.xy, cp.w);
                    #endif
                    vec4 mv = inModelViewMatrix * vec4(inPosition, 1);
                    gl_Position = inProjectionMatrix * mv;
                    // A perspective model-view leaves w != 1. Depth is Zendazo's stacking order, so keep
                    // it at its flat value rather than letting the divide reorder layers.
                    if (mv.w != 1.0) {
                        // Zendazo's projection takes depth from z alone, so a vertex behind the eye can skip the divide.
                        vec2 flatXY = mv.w > 0.0 ? mv.xy / mv.w : mv.xy;
                        float flatZ = (inProjectionMatrix * vec4(flatXY, mv.z, 1.0)).z;
                        gl_Position.z = flatZ * gl_Position.w;
                    }
                    TexCoord0 = inTexCoord0;
                    TexCoord1 = inTexCoord1;
                    Color = inColor;
                }
            ";

        public static int Id
        {
            get; private set;
        }

        /// <summary>
        /// Plain vertex shader id: the effects vertex source minus inClipMatrix / ClipPos. 0 when the
        /// plain variant failed to compile.
        /// </summary>
        public static int PlainId
        {
            get; private set;
        }

        public static void Compile(string preamble, OpenGlCapabilities glCaps) {
            Id = Gl.glCreateShader(Gl.GL_VERTEX_SHADER);
            GlShader.CompileShader(Id, new string[] { preamble, GlShaderHelper.EffectsDefine(true), source }, __Name);

            // Plain variant: a compile failure keeps PlainId 0 and every stock shader links the effects vertex.
            try {
                PlainId = Gl.glCreateShader(Gl.GL_VERTEX_SHADER);
                GlShader.CompileShader(PlainId, new string[] { preamble, GlShaderHelper.EffectsDefine(false), source }, __Name + "/plain");
            }
            catch (Exception ex) {
                Base.Log.WriteWarning("[shaders] plain vertex shader failed, using the effects programs: " + ex.Message);
                PlainId = 0;
            }
        }

        public static void EnableVertexAttribArrays(int programid) {
            Gl.glUseProgram(programid);
            Gl.glEnableVertexAttribArray(VERTEX_POS_INDEX);
            Gl.glEnableVertexAttribArray(VERTEX_COLOR_INDEX);
            Gl.glEnableVertexAttribArray(VERTEX_TEXCOORD0_INDEX);
            Gl.glEnableVertexAttribArray(VERTEX_TEXCOORD1_INDEX);
        }

        public static void BindAttribs(int programid) {
            Gl.glBindAttribLocation(programid, VERTEX_POS_INDEX, "inPosition");
            Gl.glBindAttribLocation(programid, VERTEX_COLOR_INDEX, "inColor");
            Gl.glBindAttribLocation(programid, VERTEX_TEXCOORD0_INDEX, "inTexCoord0");
            Gl.glBindAttribLocation(programid, VERTEX_TEXCOORD1_INDEX, "inTexCoord1");
        }
    }
}
