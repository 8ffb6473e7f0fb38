/*
 * Describes one HLS segment file and lets readers wait for it: the producer calls NotifyReady or
 * NotifyFailed, and EnsureReady then completes or rethrows that exception.
 */
using System.Threading.Tasks;

namespace Eldelin.Broker.Mobile
{
    internal class HlsSegment
    {
        private readonly Logger Log;
        public int SegmentIndex { get; }
        public string Path { get; }
        public string Filename { get; }
        public double Duration { get; }
        
        /// <summary>
        /// The Try methods mean only the first notification counts, and later ones are ignored.
        /// </summary>
        readonly TaskCompletionSource<bool> _tcsReady = new TaskCompletionSource<bool>();

        public HlsSegment(Logger  log, int segmentIndex, string path, string filename, double duration)
        {
            Log = log;
            SegmentIndex = segmentIndex;
            Filename = filename;
            Path = path;
            Duration = duration;
        }

        public void NotifyFailed(System.Exception e)
        {
            _tcsReady.TrySetException(e);
        }
        public void NotifyReady()
        {
            _tcsReady.TrySetResult(true);
        }
        public async Task EnsureReady()
        {
            await _tcsReady.Task;
        }
    }
}
