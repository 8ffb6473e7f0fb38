/*
 * Builds and parses type-length-value records, each a one-byte type, a one-byte length and up to
 * 255 bytes of value. AddValue keeps one value per type, replacing any earlier one, and Encode
 * writes them out; Decode rebuilds a type-to-value map from received bytes, joining split values
 * back together.
 */
using System.Collections.Generic;
using System.IO;

namespace Zalsabex.Audio.AirPlay.Legacy
{
internal class TLV
    {
        private Dictionary<TLVType, byte[]> _dict = new Dictionary<TLVType, byte[]>();

        public TLV() { }

        public void AddValue(TLVType type, byte[] val)
        {
            _dict[type] = val;
        }

        public byte[] Encode()
        {
            using var ms = new MemoryStream();

            foreach (var (type, value) in _dict)
            {
                // An empty value still emits its type with length zero.
                if (value.Length == 0)
                {
                    ms.WriteByte((byte)type);
                    ms.WriteByte(0);
                }
                else
                {
                    // Values longer than 255 bytes become repeated items of one type; 300 bytes
                    // give a 255-byte item, then a 45-byte item.
                    for (var i = 0; i < value.Length; i += 0xff)
                    {
                        int remain = value.Length - i;
                        var chunk = (byte)(remain > 0xff ? 0xff : remain);
                        ms.WriteByte((byte)type);
                        ms.WriteByte(chunk);
                        ms.Write(value, i, chunk);
                    }
                }
            }

            return ms.ToArray();
        }

        public static Dictionary<TLVType, byte[]> Decode(byte[] data)
        {
            var response = new Dictionary<TLVType, byte[]>();
            if (data == null || data.Length == 0)
                return response;

            var offset = 0;
            // Starting from the first item's type means the first pass does not flush an empty
            // value.
            var type = (TLVType)data[0];
            MemoryStream ms = null;

            try
            {
                ms = new MemoryStream();

                while (offset < data.Length)
                {
                    var nextType = (TLVType)data[offset++];
                    // Consecutive items of one type are joined; a type that reappears after a
                    // different one replaces its earlier value.
                    if (nextType != type)
                    {
                        response[type] = ms.ToArray();
                        type = nextType;
                        ms.Dispose();
                        ms = new MemoryStream();
                    }

                    var length = data[offset++];
                    ms.Write(data, offset, length);
                    offset += length;
                }

                response[type] = ms.ToArray();
            }
            finally
            {
                ms?.Dispose();
            }

            return response;
        }
    }
}
