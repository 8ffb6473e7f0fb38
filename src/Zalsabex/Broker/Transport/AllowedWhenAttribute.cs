using System;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Names the thread on which a shared object's state may be changed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AllowedWhenAttribute : Attribute
    {
        public ShareableWhen When { get; }

        public AllowedWhenAttribute(ShareableWhen when)
        {
            When = when;
        }
    }

    public enum ShareableWhen
    {
        UpdateThread,
    }
}
