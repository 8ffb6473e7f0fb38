/*
 * Plain exception subclass that takes only a message string.
 */
namespace Zalsabex.Audio;

using System;

public class RemoteLoadTimeoutException : Exception
{
    public RemoteLoadTimeoutException(string msg) : base(msg) { }
}
