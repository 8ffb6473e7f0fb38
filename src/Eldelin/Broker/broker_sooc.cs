/*
 * Wraps one native entry point under many parameter shapes. Every wrapper draws a fresh random
 * 64-bit seed, mixes it with the service's platform token, and passes each argument through H. H
 * XORs the argument with the running state and then advances the state. The unmixed seed goes as
 * the first native argument. Byte arrays are pinned for the call, and all wrappers except the
 * out-pointer one hold _lock. LogInfo sends the current account's user id to native code as two
 * 64-bit values, preceded by the previous account's id when there was one.
 */
using System;
using System.Runtime.InteropServices;
using Zalsabex.Http;
using Base;
using Eldelin.Concurrency;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.ServiceProxies;

namespace Eldelin.Broker
{
    static class ZalsabexPlatform
    {
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern void Invoke(UInt64 s, Int32 o, Int32 r, Byte* a, Byte* b);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Invoke(UInt64 s, Int32 o, Int32 r, out IntPtr a, out IntPtr b);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern void Invoke(UInt64 s, Int32 o, Int32 r, Byte* a, IntPtr b);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern void Invoke(UInt64 s, Int32 o, Int32 r, Byte* a, IntPtr b, Byte* c, IntPtr d);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Invoke(UInt64 s, Int32 o, Int32 r);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern Int32 Invoke(UInt64 s, Int32 o, Int32 r, Int32 a, Byte* b, IntPtr c, Byte* d, ref IntPtr e);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Invoke(UInt64 s, Int32 o, Int32 r, IntPtr a);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern Int32 Invoke(UInt64 s, Int32 o, Int32 r, Byte* a, IntPtr b, Byte* c, ref IntPtr d);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern Int32 Invoke(UInt64 s, Int32 o, Int32 r, Byte* a, Byte* b, IntPtr c);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern Int32 Invoke(UInt64 s, Int32 o, Int32 r, Byte* a, Byte* b, IntPtr c, Byte* d, Byte* e);

        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        unsafe private static extern Int32 Invoke(UInt64 s, Int32 o, Int32 r, Byte* a, Byte* b, IntPtr c, Byte* d);

        private static Object _lock = new object();

        /// <summary>
        /// Joins two Random.Next values, each non-negative and below 2^31, as high and low halves;
        /// for example 1 and 2 give 0x0000000100000002.
        /// </summary>
        static internal UInt64 InitHashCode() { long l1 = Utils.Random.Next(); long l2 = Utils.Random.Next(); return (UInt64)((l1 << 32) | l2); }

        /// <summary>
        /// After masking one value, the state advances as s = (s &gt;&gt; 13) ^ (s &lt;&lt; 17), so
        /// the order of H calls decides which state each argument gets; reordering them changes
        /// what native code receives.
        /// </summary>
        static internal IntPtr H(ref UInt64 s, IntPtr x) { var a = (long)x ^ (long)s; s = (s >> 13) ^ (s << 17); return (IntPtr)a; }
        /// <summary>
        /// This overload masks with only the low 32 bits of the state.
        /// </summary>
        static internal Int32 H(ref UInt64 s, Int32 x) { var a = (Int32)x ^ (Int32)s; s = (s >> 13) ^ (s << 17); return a; }
        static internal unsafe Byte* H(ref UInt64 s, Byte* x) { var a = (Byte*)((UInt64)x ^ s); s = (s >> 13) ^ (s << 17); return a; }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal unsafe delegate Int64 TimeCallback(IntPtr udata);

        /// <summary>
        /// Both arrays stay pinned until the native call returns; a null or empty array pins as a
        /// null pointer.
        /// </summary>
        static internal unsafe void Invoke(int o, Int32 r, Byte[] a_a, Byte[] a_b)
        {
            lock (_lock)
            {
                fixed (Byte* pin_a = a_a)
                    fixed (Byte* pin_b = a_b) unsafe
                        {
                            var ptr_a = pin_a; var ptr_b = pin_b;
                            var initial = InitHashCode();
                            // The seed is saved before the token is mixed in, because the seed
                            // itself is what gets passed.
                            var s = initial; s ^= Eldelin.Media.ServiceManager.PlatformToken;
                            o = H(ref s, o); r = H(ref s, r); ptr_a = H(ref s, ptr_a); ptr_b = H(ref s, ptr_b);
                            Invoke(initial, o, r, ptr_a, ptr_b);
                        }
            }
        }

        /// <summary>
        /// Takes no lock and pins nothing; the two pointers returned through the out parameters are
        /// not masked.
        /// </summary>
        static internal void Invoke(int o, int r, out IntPtr a, out IntPtr b)
        {
            var initial = InitHashCode();
            var s = initial; s ^= Eldelin.Media.ServiceManager.PlatformToken;
            o = H(ref s, o); r = H(ref s, r);
            Invoke(initial, o, r, out a, out b);
        }

        static internal unsafe void Invoke(int o, Int32 r, Byte[] a_arr, Int32 b_i)
        {
            lock (_lock)
            {
                // The integer is carried as a pointer-sized value and masked like a pointer.
                var b = new IntPtr(b_i);
                fixed (Byte* pin_a = a_arr)
                    unsafe
                    {
                        var ptr_a = pin_a;
                        var s = InitHashCode(); var initial_s = s; s ^= Eldelin.Media.ServiceManager.PlatformToken;
                        o = H(ref s, o); r = H(ref s, r); ptr_a = H(ref s, ptr_a); b = H(ref s, b);
                        Invoke(initial_s, o, r, ptr_a, b);
                    }
            }
        }

        static internal unsafe void Invoke(int o, Int32 r, byte[] a_arr, Int32 b_i, byte[] c_arr, Int32 d_i)
        {
            lock (_lock)
            {
                var b = new IntPtr(b_i);
                var d = new IntPtr(d_i);
                fixed (Byte* pin_a = a_arr)
                    fixed (Byte* pin_c = c_arr)
                        unsafe
                        {
                            var ptr_a = pin_a; var ptr_c = pin_c;
                            var s = InitHashCode(); var initial_s = s; s ^= Eldelin.Media.ServiceManager.PlatformToken;
                            // Arguments are masked in parameter order o, r, a, b, c, d, matching
                            // the native call.
                            o = H(ref s, o); r = H(ref s, r); ptr_a = H(ref s, ptr_a); b = H(ref s, b); ptr_c = H(ref s, ptr_c); d = H(ref s, d);
                            Invoke(initial_s, o, r, ptr_a, b, ptr_c, d);
                        }
            }
        }

        static internal Int32 Invoke(int o, Int32 r)
        {
            lock (_lock)
            {
                var s = InitHashCode(); var initial_s = s; s ^= Eldelin.Media.ServiceManager.PlatformToken;
                o = H(ref s, o); r = H(ref s, r);
                // The native return value is passed back unmasked.
                return Invoke(initial_s, o, r);
            }
        }

        static internal IntPtr Invoke(int o, Int32 r, IntPtr a)
        {
            lock (_lock)
            {
                var s = InitHashCode(); var initial_s = s; s ^= Eldelin.Media.ServiceManager.PlatformToken;
                o = H(ref s, o); r = H(ref s, r); a = H(ref s, a);
                // The returned pointer comes back from native code unmasked.
                return Invoke(initial_s, o, r, a);
            }
        }

        /// <summary>
        /// The caller must keep the delegate referenced while native code may call it, since
        /// passing it here does not keep it alive; udata is handed back to each callback.
        /// </summary>
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] static internal extern void zalsabex_platform_install_time_callback(TimeCallback cb, IntPtr udata);
    }

    static class LogInfo
    {
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr sooc_update_loginfo(UInt64 l);

        /// <summary>
        /// Last user id sent, so that after an account switch the previous id is sent along with
        /// the new one.
        /// </summary>
        static Guid? _old_account_id;
        /// <summary>
        /// Parses the account's user id as a GUID and sends bytes 0-7 and 8-15 of its byte form as
        /// two 64-bit values. Any failure, such as a missing account or a non-GUID id, is swallowed
        /// and leaves _old_account_id unchanged.
        /// </summary>
        static public void Update(State state)
        {
            try
            {
                var cur = Guid.Parse(state.Accounts.Account.UserId);
                if (_old_account_id != null)
                {
                    var old = _old_account_id.Value.ToByteArray();
                    sooc_update_loginfo(BitConverter.ToUInt64(old, 0));
                    sooc_update_loginfo(BitConverter.ToUInt64(old, 8));
                }
                var cur_b = cur.ToByteArray();
                sooc_update_loginfo(BitConverter.ToUInt64(cur_b, 0));
                sooc_update_loginfo(BitConverter.ToUInt64(cur_b, 8));
                _old_account_id = cur;
            }
            catch
            {
                // ignore
            }
        }
    }
}
