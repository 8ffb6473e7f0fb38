using System;

namespace PetitSearch
{
    /// <summary>
    /// Thrown when a document type can't be indexed, e.g. it has no id property or several.
    /// </summary>
    public class InvalidDocumentSchemaException : Exception
    {
        public InvalidDocumentSchemaException(string message) : base(message)
        {
        }
    }
}
