namespace Zalsabex.Audio.Valbedor
{
    /// <summary>
    /// Provides a shared pool of buffers.
    /// </summary>
    public static class SharedBufferPool
    {
        /// <summary>
        /// Shared instance of a BufferPool
        /// </summary>
        public static readonly BufferPool Instance = new();
    }
}
