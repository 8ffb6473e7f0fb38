using System;

namespace Zalsabex.Concurrency
{
    /// <summary>
    /// Marks a shared object for the remote API: Global objects are reached through the broker
    /// root, and CallingThread names the thread type their work runs on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SharedObjectAttribute : Attribute
    {
        public bool Global { get; set; }
        public Type CallingThread { get; set; }
    }

    /// <summary>
    /// Marks a method of a shared object for the remote API: CallingThread methods receive the
    /// caller's context, ServerSide methods run only on the broker that owns the object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SharedObjectMethodAttribute : Attribute
    {
        public bool CallingThread { get; set; }
        public bool ServerSide { get; set; }
    }
}
