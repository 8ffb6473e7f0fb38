using System;

namespace Messaging
{
    /// <summary>
    /// A stored or received message is in a form (version) this code does not read.
    /// </summary>
    public class InvalidDocumentVersionException : FormatException
    {
        public InvalidDocumentVersionException(string message) : base(message) { }
    }
}
