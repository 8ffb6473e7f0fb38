/*
 * Provides the vertex stage for framebuffer passes: Compile builds it from the preamble and
 * source, and BindAttribs pins its attributes to slots 0 and 1, unlike the basic vertex shader's
 * layout.
 */
namespace QuameRio {
    using QuameRio.OpenGL;

    public class Shader_FboVertex {
        private const string __Name = "FboVertex";

        public const int VERTEX_POS_INDEX = 0;
        public const int VERTEX_TEXCOORD0_INDEX = 1;

        /// <summary>
        /// Positions skip any matrix, so callers must supply clip-space coordinates.
        /// </summary>
        private static string source = @"in vec4 inPosition;
                in vec2 inTexCoord0;
                out vec2 TexCoord0;

                void main()
                {
                    gl_Position = inPosition;
                    TexCoord0 = inTexCoord0;
                }
            ";

        public static int Id {
            get; private set;
        }

        public static void Compile(string preamble, OpenGlCapabilities glCaps) {
            string[] code = new string[] { preamble, source };
            Id = Gl.glCreateShader(Gl.GL_VERTEX_SHADER);

            GlShader.CompileShader(Id, code, __Name);
        }

        /// <summary>
        /// Call before linking, as attribute bindings apply only at link time.
        /// </summary>
        public static void BindAttribs(int programId) {
			Gl.glBindAttribLocation(programId, Shader_FboVertex.VERTEX_POS_INDEX, "inPosition");
			Gl.glBindAttribLocation(programId, Shader_FboVertex.VERTEX_TEXCOORD0_INDEX, "inTexCoord0");
        }
    }
}
