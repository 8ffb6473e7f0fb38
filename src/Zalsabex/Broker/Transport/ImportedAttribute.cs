using System;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Marks a transport class as the broker-side implementation of the API type it names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ImportedAttribute : Attribute
    {
        public Type ApiType { get; }

        public ImportedAttribute(Type apitype)
        {
            ApiType = apitype;
        }
    }
}
