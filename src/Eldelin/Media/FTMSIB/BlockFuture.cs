/*
 * Holds one block buffer that is either ready when constructed or filled later by Set. Readers
 * poll with TryGet or block with Wait. Only the deferred form creates the event, so a missing
 * event means the buffer is ready.
 */
using System.Threading;

namespace Eldelin.Media.FTMSIB
{
  public class BlockFuture
  {
    private byte[] _buf;
    private ManualResetEvent _ev;
    private object _sync = new object();

    public BlockFuture(byte[] buf)
    {
      _buf = buf;
    }

    public BlockFuture()
    {
      _ev = new ManualResetEvent(false);
    }

    public void Set(byte[] buf)
    {
      lock(_sync) {
        _buf = buf;
        if (_ev != null)
        {
          _ev.Set();
        }
      }
    }

    public bool TryGet(out byte[] buf)
    {
      lock(_sync) {

        var ok = _ev == null || _ev.WaitOne(0);
        buf = ok ? _buf : null;

        return ok;
      }
    }

    public bool Wait(int timeoutMs = -1)
    {
      if (_ev == null)
      {
        return true;
      }

      return _ev.WaitOne(timeoutMs < 0 ? -1 : timeoutMs);
    }
  }
}
