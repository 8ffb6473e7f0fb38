/*
 * Exception whose message appends the current OpenGL error code in parentheses.
 */
using System;

namespace QuameRio
{
    public class OpenGlException : Exception
    {
        public OpenGlException(string s)
            : base(s + " (" + OpenGL.Gl.glGetError() + ")")
        {
        }
    }
}
