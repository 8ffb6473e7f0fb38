using System;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Marks a LibraryApi method that is called with the client's own context first, as the
    /// Api.Library members of LibraryApi.Library.cs call the discovery methods of
    /// LibraryApi.Discover.Discography.cs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ClientPublicAttribute : Attribute
    {
    }
}
