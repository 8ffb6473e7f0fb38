using System;
using System.Collections.Generic;

namespace Messaging
{
    /// <summary>
    /// The registered message schemas: which type each (schema id, type id) pair stands for, and
    /// how to make one. The generated *_sooschema classes fill it.
    /// </summary>
    public static class BinaryMessageEnvironment
    {
        static readonly object _lock = new object();
        static readonly Dictionary<int, KeyValuePair<string, string>> _schemas = new Dictionary<int, KeyValuePair<string, string>>();
        static readonly Dictionary<long, Func<IBinaryMessage>> _types = new Dictionary<long, Func<IBinaryMessage>>();

        static long _Key(int schemaid, int typeid) { return ((long)schemaid << 32) | (uint)typeid; }

        public static void RegisterSchema(int schemaid, string name, string hash)
        {
            lock (_lock) _schemas[schemaid] = new KeyValuePair<string, string>(name, hash);
        }

        public static void RegisterType(int schemaid, int typeid, Func<IBinaryMessage> factory)
        {
            lock (_lock) _types[_Key(schemaid, typeid)] = factory;
        }

        /// <summary>
        /// A new, empty message of the registered type; an unregistered pair throws, naming the
        /// type the caller expected when it gave one.
        /// </summary>
        public static IBinaryMessage Create(int schemaid, int typeid, string typename)
        {
            Func<IBinaryMessage> factory;
            lock (_lock) _types.TryGetValue(_Key(schemaid, typeid), out factory);
            if (factory == null)
                throw new FormatException(string.Format("No message type registered as {0}/{1}{2}", schemaid, typeid, typename == null ? "" : " (" + typename + ")"));
            return factory();
        }
    }
}
