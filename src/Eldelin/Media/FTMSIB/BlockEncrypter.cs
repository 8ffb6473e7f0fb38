using Base;
using System.Security.Cryptography;

namespace Eldelin.Media.FTMSIB
{
  /// <summary>
  /// This XORs each block with a random pad made once per instance. Buffers longer than blockSize
  /// go out of range.
  /// </summary>
  public class BlockEncrypter
  {
    private byte[] _pad;

    public BlockEncrypter(uint blockSize)
    {
      RandomNumberGenerator.Fill(_pad = new byte[blockSize]);
    }

    public byte[] Encrypt(byte[] buf)
    {
      var retb = new byte[buf.Length];
      for (var i = 0; i < buf.Length; ++i)
      {
        retb[i] = (byte)(buf[i] ^ _pad[i]);
      }

      return retb;
    }

    public void Decrypt(ref byte[] buf)
    {
      for (var i = 0; i < buf.Length; ++i)
      {
        buf[i] ^= _pad[i];
      }
    }
  }
}
