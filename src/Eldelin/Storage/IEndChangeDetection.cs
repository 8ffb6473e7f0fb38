namespace Eldelin.Storage
{
    /// <summary>
    /// When you call IStorageBackend.BeginChangeDetection() you get one of these object back.
    /// </summary>
    public interface IEndChangeDetection
    {
        /// <summary>
        /// Tell the storage manager to stop handing out notifications about changes that occur
        /// in the storage in areas it manages, to your callbacks.
        /// </summary>
        void EndChangeDetection();
    }
}
