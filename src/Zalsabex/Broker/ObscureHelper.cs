/*
 * Wraps one native platform call in two modes, 1 for Obscure and 2 for Unobscure. Each has a byte
 * form and a string form, and the string form goes through UTF-8 and Base64.
 */
using System;
using System.Text;
using Base;
using Eldelin;

namespace Zalsabex.Broker;

internal static class ObscureHelper
{
    private const int SecurityCall = 4096;

    internal static string Obscure(string str)
    {
        return Convert.ToBase64String(Obscure(Encoding.UTF8.GetBytes(str)));
    }
    internal static byte[] Obscure(byte[] data)
    {
        // The first call passes a null buffer so the native side reports the size it needs in
        // needed; the second call fills an array of exactly that size.
        var needed = 0;
        ZalsabexPlatform.Invoke(SecurityCall, 0, 1, data, data.Length, null, ref needed, Eldelin.Debug.StartTime_Ticks);
        var buf = new byte[needed];
        ZalsabexPlatform.Invoke(SecurityCall, 0, 1, data, data.Length, buf, ref needed, Eldelin.Debug.StartTime_Ticks);
        return buf;
    }

    internal static string Unobscure(string str)
    {
        return Encoding.UTF8.GetString(Unobscure(Convert.FromBase64String(str)));
    }

    internal static byte[] Unobscure(byte[] data)
    {
        var needed = 0;
        ZalsabexPlatform.Invoke(SecurityCall, 0, 2, data, data.Length, null, ref needed, Eldelin.Debug.StartTime_Ticks);
        var buf = new byte[needed];
        // A non-zero return from the call that fills the buffer throws.
        if (ZalsabexPlatform.Invoke(SecurityCall, 0, 2, data, data.Length, buf, ref needed, Eldelin.Debug.StartTime_Ticks) != 0)
            throw new InvalidOperationException();

        return buf;
    }
}
