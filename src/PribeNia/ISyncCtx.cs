namespace PribeNia
{
    /// <summary>
    /// The state one backup sync run carries between its steps (SyncCtx holds it); nothing reads it
    /// through this interface yet.
    /// </summary>
    public interface ISyncCtx
    {
    }
}
