namespace System
{
    /// <summary>
    /// A list that the UI binds to: read by index, and it tells its listeners when it changed.
    /// </summary>
    public interface IDataSource
    {
        int Count { get; }
        object this[int index] { get; }
        event DataSourceChangedDelegate Changed;
    }

    public delegate void DataSourceChangedDelegate(IDataSource source);
}
