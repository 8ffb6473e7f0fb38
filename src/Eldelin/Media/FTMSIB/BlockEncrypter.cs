using Base;
using System;
using System.Security.Cryptography;
using System.Threading;

namespace Eldelin.Media.FTMSIB
{
  /// <summary>
  /// This XORs each block with its own AES-CTR pad, from a random key made once per instance and a
  /// counter holding the file, the block and the offset in it.
  /// </summary>
  public class BlockEncrypter
  {
    private byte[] _key;
    private long _files;

    public BlockEncrypter(uint blockSize)
    {
      RandomNumberGenerator.Fill(_key = new byte[32]);
    }

    public ulong NewFile()
    {
      return (ulong)Interlocked.Increment(ref _files);
    }

    public byte[] Encrypt(byte[] buf, ulong file, uint block)
    {
      var pad = _Pad(file, block, buf.Length);
      var retb = new byte[buf.Length];
      for (var i = 0; i < buf.Length; ++i)
      {
        retb[i] = (byte)(buf[i] ^ pad[i]);
      }

      return retb;
    }

    public void Decrypt(ref byte[] buf, ulong file, uint block)
    {
      var pad = _Pad(file, block, buf.Length);
      for (var i = 0; i < buf.Length; ++i)
      {
        buf[i] ^= pad[i];
      }
    }

    private byte[] _Pad(ulong file, uint block, int length)
    {
      var counter = new byte[(length + 15) / 16 * 16];
      for (var j = 0; j < counter.Length; j += 16)
      {
        BitConverter.TryWriteBytes(counter.AsSpan(j), file);
        BitConverter.TryWriteBytes(counter.AsSpan(j + 8), block);
        BitConverter.TryWriteBytes(counter.AsSpan(j + 12), j);
      }
      using (var aes = Aes.Create())
      {
        aes.Key = _key;
        return aes.EncryptEcb(counter, PaddingMode.None);
      }
    }
  }
}
