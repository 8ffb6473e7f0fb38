namespace System
{
    /// <summary>
    /// An object that tells its listeners when it has changed, handing itself to each of them.
    /// </summary>
    public interface IChanged<T>
    {
        event Action<T> Changed;
    }
}
