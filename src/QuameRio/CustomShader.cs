/*
 * Compiles a caller-supplied fragment shader after the platform preamble, links it with the shared
 * basic vertex shader, and drives it per draw. Load binds the program, uploads model-view and
 * projection only when GlState shows they differ, then pushes each UniformDict entry by name.
 * Dispose deletes the fragment shader and program once, leaving the shared vertex shader alone.
 */
using System;
using System.Collections.Generic;
using QuameRio.OpenGL;

namespace QuameRio;

public class CustomShader : GlShader, IDisposable
{
    /// <summary>
    /// Maps uniform name to value and is applied on every Load when not null. A float goes through
    /// glUniform1f, and a float array of length 2, 3 or 4 goes through the matching vector call.
    /// </summary>
    public Dictionary<string, object> UniformDict;

    /// <summary>
    /// Caches glGetUniformLocation results, including -1 for names the linked program lacks, so
    /// each name is queried once.
    /// </summary>
    Dictionary<string, int> _uniformLocationCache = new Dictionary<string, int>();
    int _fragmentShaderId;
    /// <summary>
    /// Locations of the standard matrices and sampler, fetched once after linking.
    /// </summary>
    int _uProjection;
    int _uModelView;
    int _uTexture;
    bool _disposed;

    /// <summary>
    /// The base gets Id 0 because the program is only created below; Id is assigned once
    /// glCreateProgram returns.
    /// </summary>
    public CustomShader(OpenGlCapabilities glCaps, string name, string source) : base(0, name) {
        var shaders = new string[]{
            GlShaderHelper.GetPreamble(glCaps, Gl.GL_FRAGMENT_SHADER),
            source
        };

        _fragmentShaderId = Gl.glCreateShader(Gl.GL_FRAGMENT_SHADER);
        GlShader.CompileShader(_fragmentShaderId, shaders, name);

        Id = Gl.glCreateProgram();
        Gl.glAttachShader(Id, _fragmentShaderId);
        Gl.glAttachShader(Id, Shader_VertexBasic.Id);
        // OpenGL applies attribute bindings at link time, so they must come before LinkProgram.
        Shader_VertexBasic.BindAttribs(Id);
        GlShader.LinkProgram(Id, name);
        Shader_VertexBasic.EnableVertexAttribArrays(Id);

        _uProjection = Gl.glGetUniformLocation(Id, "inProjectionMatrix");
        _uModelView = Gl.glGetUniformLocation(Id, "inModelViewMatrix");
        _uTexture = Gl.glGetUniformLocation(Id, "tex");
    }

    public override void Load(GlState state, GlMatrix projection) {
        // After a program switch, the values recorded in state belong to another program, so both
        // matrices and sampler unit 0 are uploaded unconditionally.
        if (state.Shader != Id) {
            Mark("shader");
            Gl.glUseProgram(Id);
            state.Shader = Id;

            Mark("init modelview: {0}", ModelView);
            state.ModelView = ModelView;
            ModelView.glUniformMatrix(_uModelView);

            Mark("init projection: {0}", projection);
            state.Projection = projection;
            projection.glUniformMatrix(_uProjection);

            Gl.glUniform1i(_uTexture, 0);
        } else {
            if (state.ModelView != ModelView) {
                Mark("change modelview: {0}", ModelView);
                state.ModelView = ModelView;
                ModelView.glUniformMatrix(_uModelView);
            }
            if (state.Projection != projection) {
                Mark("change projection: {0}", projection);
                state.Projection = projection;
                projection.glUniformMatrix(_uProjection);
            }
        }

        if (UniformDict != null) {
            foreach (var uniform in UniformDict) {
                int location = LookupUniformLocation(uniform.Key);
                // A location of -1 means the name is not an active uniform. Since the cached -1
                // comes back each time, the error is logged on every Load.
                if (location == -1) {
                    Base.Log.WriteError($"Could not set uniform {uniform.Key} with value: {uniform.Value}");
                    continue;
                }

                switch (uniform.Value) {
                    case float value:
                        Gl.glUniform1f(location, value);
                        break;
                    case float[] values:
                        switch (values.Length) {
                            case 2:
                                Gl.glUniform2f(location, values[0], values[1]);
                                break;
                            case 3:
                                Gl.glUniform3f(location, values[0], values[1], values[2]);
                                break;
                            case 4:
                                Gl.glUniform4f(location, values[0], values[1], values[2], values[3]);
                                break;
                        }
                        break;
                    default:
                        Base.Log.WriteError($"{Name}: unhandled uniform type {uniform.Value.GetType()}");
                        break;
                }
            }
        }
    }

    int LookupUniformLocation(string name) {
        if (!_uniformLocationCache.TryGetValue(name, out int location)) {
            location = Gl.glGetUniformLocation(Id, name);
            _uniformLocationCache[name] = location;
        }
        return location;
    }

    public void Dispose() {
        if (_disposed)
            return;

        Gl.glDeleteShader((uint)_fragmentShaderId);
        Gl.glDeleteProgram((uint)Id);
        _fragmentShaderId = 0;
        Id = 0;
        _disposed = true;
    }
}
