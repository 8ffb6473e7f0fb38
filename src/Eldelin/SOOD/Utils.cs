/*
 * Encodes a SOOD message into bytes for sending. The type byte and the non-null properties are
 * written in the dictionary's enumeration order.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Eldelin.SOOD
{
   internal static class Utils
   {
      private static readonly char[] _magic = { 'S', 'O', 'O', 'D' };

      // A SOOD packet: the magic, version 2, the message type, then every property with a value
      // as a one-byte key length, the key, a two-byte big-endian value length and the value.
      internal static byte[] Build(byte type, Dictionary<string, string> args)
      {
         var stream = new MemoryStream();
         var writer = new BinaryWriter(stream, Encoding.UTF8);
         // With UTF-8, these four ASCII characters are written as four bytes.
         writer.Write(_magic);
         writer.Write((byte)2);
         writer.Write(type);

         foreach (KeyValuePair<string, string> kv in args) {
            // A property whose value is null is left out entirely, key included.
            if (kv.Value == null)
               continue;

            byte[] key = Encoding.UTF8.GetBytes(kv.Key);
            writer.Write((byte)key.Length);
            writer.Write(key);

            byte[] value = Encoding.UTF8.GetBytes(kv.Value);
            // For example, a 300-byte value gives the length bytes 0x01 and 0x2C, high byte first.
            writer.Write((byte)((value.Length & 0xFF00) >> 8));
            writer.Write((byte)(value.Length & 0xFF));
            writer.Write(value);
         }

         writer.Flush();
         byte[] packet = stream.ToArray();
         writer.Close();
         stream.Close();
         return packet;
      }
   }
}
