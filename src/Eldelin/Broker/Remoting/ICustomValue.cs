/*
 * Custom T codec: writes to a stream, reads bytes advancing pos.
 */
using System;
using System.IO;

namespace Eldelin.Broker.Remoting
{
  [CLSCompliant(false)]
  public interface ICustomValue<T>
  {
    void WriteTo(T obj, Stream s);
    T Read(byte[] r, ref int pos);
  }
}
