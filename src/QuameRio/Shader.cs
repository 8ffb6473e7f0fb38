using System;
using System.Collections.Generic;
using QuameRio.OpenGL;
using System.Drawing;
namespace QuameRio {
    /// <summary>
    /// Holds the uniform values for one draw. Load binds the program and sends only what differs
    /// from GlState, which mirrors what the bound program last received.
    /// </summary>
    public abstract class GlShader {
        /// <summary>
        /// Per-program location cache for the clip-rounding uniforms; locations are program-scoped.
        /// </summary>
        private static readonly Dictionary<int, ProgramClipLocations> __clipLocations = [];

        public string Name;
        public int Id;

        public GlMatrix ModelView;
        public GlMatrix? Projection;
        public float Opacity;

        // Screen-space clip rounding: the element's unrounded viewport rectangle (in the viewport's
        // pixel coordinates) and its own corner radius.
        public RectangleF ClipRect;
        public float ClipRadius; // 0 = unclipped or a square clip

        public bool Premultiplied;

        public abstract void Load(GlState state, GlMatrix projection);

        public float Brightness = 1f;

        // The clip rectangle through the clipped node's model-view: the fragment program projects
        // it to screen and rounds there, so the clip's rounding tracks the same transform as the
        // edges it clips. Identity leaves the rounding object-space (axis-aligned clips only).
        public GlMatrix ClipMatrix = GlMatrix.Identity;

        /// <summary>
        /// Uniform locations of one linked stock program. glGetUniformLocation returns -1 for a
        /// name the program lacks, and uploads to -1 are ignored.
        /// </summary>
        protected sealed class StockProgram {
            public int Ps;
            public int Projection, ModelView, Opacity, Brightness, Premultiplied;
            public int Tex1, MaskTex, Luma;
            public bool Effects;
        }

        public GlShader(int id, string name) {
            Name = name;
            Id = id;
        }

        protected void Mark(string str, params object[] args) {
        }

        /// <summary>
        /// Loads the opacity, brightness, clip-rounding and premultiplied uniforms of a stock program,
        /// sending each when the program was just bound or the value changed.
        /// </summary>
        protected void LoadStockOpacity(GlState state, int opacityLocation, int brightnessLocation, int premultipliedLocation, bool initialize) {
            if (initialize || state.Opacity != Opacity) {
                Mark("opacity: {0}", Opacity);
                state.Opacity = Opacity;
                Gl.glUniform1f(opacityLocation, Opacity);
            }

            if (initialize || state.Brightness != Brightness) {
                Mark("brightness: {0}", Brightness);
                state.Brightness = Brightness;
                Gl.glUniform1f(brightnessLocation, Brightness);
            }

            // The locations are looked up by state.Shader, so this must run after the program is
            // bound and recorded. Locations from another program would address the wrong uniforms.
            ProgramClipLocations clipLocations = ClipLocations(state.Shader);
            // After a program switch, the cached clip rect and matrix are reset. NaN never
            // compares equal, so the next clipped draw sends them even when this draw is unclipped
            // and skips them below.
            if (initialize) {
                state.ClipRect = new RectangleF(float.NaN, float.NaN, float.NaN, float.NaN);
                state.ClipMatrix = default(GlMatrix);
            }
            // A negative location means this program has no clipRadius. state.ClipRadius is then
            // left as it was.
            if (clipLocations.Radius >= 0 && (initialize || state.ClipRadius != ClipRadius)) {
                state.ClipRadius = ClipRadius;
                Gl.glUniform1f(clipLocations.Radius, ClipRadius);
            }
            // Rect and matrix matter only while rounding is on. With a radius of 0 they stay
            // unsent and the cache keeps its last value.
            if (ClipRadius > 0) {
                if (clipLocations.Rect >= 0 && (initialize || state.ClipRect != ClipRect)) {
                    state.ClipRect = ClipRect;
                    Gl.glUniform4f(clipLocations.Rect, ClipRect.X, ClipRect.Y, ClipRect.Width, ClipRect.Height);
                }
                if (clipLocations.Matrix >= 0 && (initialize || state.ClipMatrix != ClipMatrix)) {
                    state.ClipMatrix = ClipMatrix;
                    ClipMatrix.glUniformMatrix(clipLocations.Matrix);
                }
            }
            if (initialize || state.ShaderPremultiplied != Premultiplied) {
                Mark("premultiplied: {0}", Premultiplied);
                state.ShaderPremultiplied = Premultiplied;
                Gl.glUniform1i(premultipliedLocation, Premultiplied ? 1 : 0);
            }
        }

        /// <summary>
        /// Links the effects and plain variants of a stock shader body. The effects program serves
        /// as both when there is no plain vertex shader or the plain link fails.
        /// </summary>
        protected static (StockProgram Fx, StockProgram Plain) LinkStockPair(string name, string preamble, string[] body) {
            // A failed effects link propagates. Only the plain link has a fallback.
            var fx = LinkStock(name, preamble, body, effects: true);
            if (Shader_VertexBasic.PlainId == 0) {
                return (fx, fx); // no plain vertex shader: every stock shader uses the pair's fx member
            }
            try {
                return (fx, LinkStock(name + "/plain", preamble, body, effects: false));
            }
            catch (Exception ex) {
                Base.Log.WriteWarning("[shaders] plain " + name + " failed, using the effects program: " + ex.Message);
                return (fx, fx);
            }
        }

        protected static StockProgram LinkStock(string name, string preamble, string[] body, bool effects) {
            // Layout is [preamble, effects define, body...]. The define precedes the body so its
            // #if blocks see it.
            var code = new string[body.Length + 2];
            code[0] = preamble;
            code[1] = GlShaderHelper.EffectsDefine(effects);
            body.CopyTo(code, 2);

            int fragmentShader = Gl.glCreateShader(Gl.GL_FRAGMENT_SHADER);
            CompileShader(fragmentShader, code, name);

            int programId = Gl.glCreateProgram();
            // the plain vertex variant omits the clip-matrix transform and its uniform
            Gl.glAttachShader(programId, fragmentShader);
            Gl.glAttachShader(programId, effects ? Shader_VertexBasic.Id : Shader_VertexBasic.PlainId);
            // Attribute bindings take effect only at link time, so they must precede LinkProgram.
            Shader_VertexBasic.BindAttribs(programId);
            LinkProgram(programId, name);
            // Enable vertex-attrib-array slots for this program once per link, so the draw loop
            // doesn't pay for the per-index state churn.
            Shader_VertexBasic.EnableVertexAttribArrays(programId);

            return new StockProgram {
                Ps = programId,
                Effects = effects,
                Projection = Gl.glGetUniformLocation(programId, "inProjectionMatrix"),
                ModelView = Gl.glGetUniformLocation(programId, "inModelViewMatrix"),
                Opacity = Gl.glGetUniformLocation(programId, "opacity"),
                Brightness = Gl.glGetUniformLocation(programId, "brightness"),
                Premultiplied = Gl.glGetUniformLocation(programId, "premultiplied"),
                Tex1 = Gl.glGetUniformLocation(programId, "tex1"),
                MaskTex = Gl.glGetUniformLocation(programId, "maskTex"),
                Luma = Gl.glGetUniformLocation(programId, "luma")
            };
        }

        /// <summary>
        /// Binds a linked stock program and loads its common uniforms, sending each when the
        /// program was switched or the value changed. Returns whether the program was switched.
        /// </summary>
        protected bool LoadStock(StockProgram p, GlState state, GlMatrix projection) {
            // Uniform values live per program in OpenGL, so a switch sends everything whatever the
            // cache holds.
            bool initialize = state.Shader != p.Ps;

            if (initialize) {
                Mark("shader");
                Gl.glUseProgram(p.Ps);
                state.Shader = p.Ps;
            }

            // Plain programs skip these uniforms, so the cached opacity, brightness and clip
            // values keep describing the last effects program. Switching back re-sends them all
            // because initialize is then true.
            if (p.Effects) {
                LoadStockOpacity(state, p.Opacity, p.Brightness, p.Premultiplied, initialize);
            }

            if (initialize) {
                Mark("init modelview: {0}", ModelView);
                state.ModelView = ModelView;
                ModelView.glUniformMatrix(p.ModelView);

                Mark("init projection: {0}", projection);
                state.Projection = projection;
                projection.glUniformMatrix(p.Projection);
            }
            else {
                if (state.ModelView != ModelView) {
                    Mark("change modelview: {0}", ModelView);
                    state.ModelView = ModelView;
                    ModelView.glUniformMatrix(p.ModelView);
                }

                if (state.Projection != projection) {
                    Mark("change projection: {0}", projection);
                    state.Projection = projection;
                    projection.glUniformMatrix(p.Projection);
                }
            }

            return initialize;
        }

        // Program-scoped uniform locations for the clip-rounding uniforms.
        private struct ProgramClipLocations {
            public int Rect;    // clipRect
            public int Radius;  // clipRadius
            public int Matrix;  // inClipMatrix
        }

        /// <summary>
        /// Lookups are cached per program id, including -1 results, so each absent uniform is
        /// queried once. Entries are never removed.
        /// </summary>
        private static ProgramClipLocations ClipLocations(int program) {
            if (!__clipLocations.TryGetValue(program, out var loc)) {
                loc = new ProgramClipLocations {
                    Rect = Gl.glGetUniformLocation(program, "clipRect"),
                    Radius = Gl.glGetUniformLocation(program, "clipRadius"),
                    Matrix = Gl.glGetUniformLocation(program, "inClipMatrix")
                };
                __clipLocations[program] = loc;
            }
            return loc;
        }

        // Static Utilities

        // Compile a single shader stage (vertex/fragment) from a preamble + code array.
        // Throws on compile failure with the info log attached.
        public static void CompileShader(int shader, string[] code, string name) {
            Gl.glShaderSource(shader, code.Length, code, IntPtr.Zero);
            Gl.glCompileShader(shader);
            Gl.glGetShaderiv(shader, Gl.GL_COMPILE_STATUS, out var compiled);

            if (compiled != Gl.GL_TRUE) {
                Gl.glGetShaderiv(shader, Gl.GL_INFO_LOG_LENGTH, out var infoLength);

                // GL_INFO_LOG_LENGTH counts the terminating null, so the log fits this capacity.
                var sb = new System.Text.StringBuilder(infoLength);

                Gl.glGetShaderInfoLog(shader, infoLength, out var charsWritten, sb);
                throw new Exception($"Could not compile {name} shader: {sb}");
            }
        }

        // Link the program.
        public static void LinkProgram(int programid, string name) {
            Gl.glLinkProgram(programid);

            Gl.glGetProgramiv(programid, Gl.GL_LINK_STATUS, out var linked);
            if (linked != Gl.GL_TRUE) {
                throw new Exception($"Could not link {name} program");
            }
        }
    }

    public abstract class StockShader : GlShader {
        protected readonly StockProgram _p;

        /// <summary>
        /// Chooses once, at construction. When LinkStockPair fell back, plain is the fx program
        /// with Effects true, so LoadStock still sends the effects uniforms.
        /// </summary>
        protected StockShader(bool effects, StockProgram fx, StockProgram plain, string name) : this(effects ? fx : plain, name) {
        }

        private StockShader(StockProgram p, string name) : base(p.Ps, name) {
            _p = p;
        }
    }
}
