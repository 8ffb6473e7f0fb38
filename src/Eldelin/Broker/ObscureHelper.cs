/*
 * Transforms bytes through a native platform call, in mode 1 to obscure and mode 2 to reverse it;
 * the string wrappers add UTF-8 and Base64. Each direction calls twice: first with a null buffer
 * so the call reports the needed length in r, then with a buffer of that size. Every call also
 * passes the process start ticks. Only Unobscure checks the return code, and it throws on failure.
 */
using System;
using System.Text;

namespace Eldelin.Broker
{
    static class ObscureHelper
    {
        static internal string Obscure(string str) { return Convert.ToBase64String(Obscure(Encoding.UTF8.GetBytes(str))); }
        static internal byte[] Obscure(byte[] data)
        {
            var r = 0;
            ZalsabexPlatform.Invoke(4096, 0, 1, data, data.Length, null, ref r, Debug.StartTime_Ticks);
            var outbuf = new Byte[r];
            ZalsabexPlatform.Invoke(4096, 0, 1, data, data.Length, outbuf, ref r, Debug.StartTime_Ticks);
            return outbuf;
        }

        static internal string Unobscure(string str) { return Encoding.UTF8.GetString(Unobscure(Convert.FromBase64String(str))); }
        static internal byte[] Unobscure(byte[] data)
        {
            var r = 0;
            ZalsabexPlatform.Invoke(4096, 0, 2, data, data.Length, null, ref r, Debug.StartTime_Ticks);
            var outbuf = new Byte[r];
            if (ZalsabexPlatform.Invoke(4096, 0, 2, data, data.Length, outbuf, ref r, Debug.StartTime_Ticks) != 0) throw new InvalidOperationException();
            return outbuf;
        }
    }
}
