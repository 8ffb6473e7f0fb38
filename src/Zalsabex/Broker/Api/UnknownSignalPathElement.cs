namespace Zalsabex.Broker.Api
{
    using Remoting;
    /// <summary>
    /// A step in a signal path whose kind is not known; it carries no fields of its own.
    /// </summary>
    [ByRef]
    public interface UnknownSignalPathElement
    {
    }
}
