/*
 * Exception type for OpenGL failures, optionally wrapping an inner exception.
 */
using System;

namespace QuameRio
{
    public class BadOpenGLException : Exception
    {
        public BadOpenGLException(string s)
            : base(s)
        {
        }

        public BadOpenGLException(string s, Exception inner)
            : base(s, inner)
        {
        }
    }
}
