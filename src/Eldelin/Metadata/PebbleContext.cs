namespace Eldelin.Metadata
{
    /// <summary>
    /// The request context an asynchronous metadata job carries from step to step
    /// (IAsyncState.Pebble); it is handed on as it is and read by nothing in the job itself.
    /// </summary>
    public class PebbleContext
    {
    }
}
