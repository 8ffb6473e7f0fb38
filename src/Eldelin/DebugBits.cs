using Base;
using Zalsabex.BitsManagement;

namespace Eldelin
{
    /// <summary>
    /// Applies the zalsabex.debug bits to the switches they turn on: bytebuffer the ByteBuffer
    /// census, threadpool the thread pool's job tracking. Each is applied at Init and again when
    /// its bit changes.
    /// </summary>
    public static class DebugBits
    {
        static readonly Bit _bytebuffer = Bits.Get("zalsabex.debug.bytebuffer");
        static readonly Bit _threadpool = Bits.Get("zalsabex.debug.threadpool");

        public static void Init()
        {
            _Apply(null);
            _bytebuffer.Changed += _Apply;
            _threadpool.Changed += _Apply;
        }

        static void _Apply(Bit _)
        {
            ByteBuffer.EnableCensus = _bytebuffer.GetBool(false);
            ThreadUtil.DebugMode = _threadpool.GetBool(false);
        }
    }
}
