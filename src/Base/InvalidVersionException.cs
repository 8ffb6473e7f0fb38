using System;

namespace Base {
    /// <summary>
    /// Stored data written in a format version this code cannot read.
    /// </summary>
    public class InvalidVersionException : Exception {
        public InvalidVersionException() {
        }

        public InvalidVersionException(string message) : base(message) {
        }
    }
}
