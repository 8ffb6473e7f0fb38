/*
 * Wraps one native export in typed static methods that mask every argument before the call. Each
 * wrapper pins its managed arrays with fixed and builds a state from a seed XORed with
 * ServiceManager.PlatformToken. It then passes op, sub and the remaining arguments through Mix in
 * a fixed order, with each Mix call using and then advancing the same state. The extern overload
 * that the wrapper picks receives the unmasked seed along with the masked values, and return
 * values, out values and output lengths come back without unmasking. Every wrapper except the one
 * with out IntPtr parameters holds _lock for the whole sequence.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalsabex.Broker;

/// <summary>
/// Every entry point reaches the same native symbol. Arguments are masked with a keystream that
/// starts from a random seed XORed with the platform token, and the seed itself is passed in the
/// clear first.
/// </summary>
internal static class ZalsabexPlatform
{
        /// <summary>
        /// These overloads all bind to the same export and differ only in the argument list that is
        /// marshalled. Picking a wrapper below therefore fixes the shape of the native call. The
        /// pointer overloads pass raw addresses, so the memory must stay pinned until the call
        /// returns.
        /// </summary>
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void Invoke(ulong seed, int op, int sub, byte* first, byte* second);
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Invoke(ulong seed, int op, int sub, out IntPtr first, out IntPtr second);
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void Invoke(ulong seed, int op, int sub, byte* data, IntPtr length);
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void Invoke(ulong seed, int op, int sub, byte* data, IntPtr length, byte* other, IntPtr otherLength);
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Invoke(ulong seed, int op, int sub);
        /// <summary>
        /// This is the only extern that takes a mode argument. Only the caller-seeded wrapper uses
        /// it.
        /// </summary>
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int Invoke(ulong seed, int op, int sub, int mode, byte* input, IntPtr inputLength, byte* output, ref IntPtr outputLength);
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Invoke(ulong seed, int op, int sub, IntPtr arg);
        /// <summary>
        /// This has the same shape as the mode overload without mode. The wrapper that draws its
        /// own seed uses it.
        /// </summary>
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int Invoke(ulong seed, int op, int sub, byte* input, IntPtr inputLength, byte* output, ref IntPtr outputLength);
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int Invoke(ulong seed, int op, int sub, byte* first, byte* second, IntPtr length);
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int Invoke(ulong seed, int op, int sub, byte* first, byte* second, IntPtr length, byte* third, byte* fourth);
        [DllImport("roonmedia", EntryPoint = "zalsabex_platform_syscall", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int Invoke(ulong seed, int op, int sub, byte* first, byte* second, IntPtr length, byte* third);

        /// <summary>
        /// Cdecl matches the native side. The native side calls back with the udata it was given
        /// and gets a long back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate long TimeCallback(IntPtr udata);
        /// <summary>
        /// This export is called directly, so nothing is masked and no lock is taken. The
        /// marshaller keeps a delegate alive only for the length of this call, so the caller must
        /// hold a reference to cb for as long as the native side may invoke it.
        /// </summary>
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void zalsabex_platform_install_time_callback(TimeCallback cb, IntPtr udata);

        /// <summary>
        /// Serialises the wrappers that take the lock, so buffers pinned for one call are not mixed
        /// with another.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// A fresh value is drawn for each masked call. For example, draws of 1 and then 2 give
        /// 0x0000000100000002.
        /// </summary>
        internal static ulong InitHashCode()
        {
            // Two random values are combined into one 64-bit seed, high half first.
            return ((ulong)Eldelin.Utils.Random.Next() << 32) | (ulong)Eldelin.Utils.Random.Next();
        }

        /// <summary>
        /// The pointer-sized value is widened to long before the XOR, so the whole 64-bit state is
        /// applied.
        /// </summary>
        internal static IntPtr Mix(ref ulong state, IntPtr value)
        {
            long mixed = (long)value ^ (long)state;
            // The state is advanced after each masked argument. The arguments must therefore be
            // masked in exactly the order the native side unmasks them.
            state = (state >> 13) ^ (state << 17);
            return new IntPtr(mixed);
        }

        /// <summary>
        /// For example, with state 5 and value 3 this returns 3^5 = 6, and the state becomes
        /// (5&gt;&gt;13)^(5&lt;&lt;17) = 0^655360 = 655360.
        /// </summary>
        internal static int Mix(ref ulong state, int value)
        {
            // Only the low 32 bits of the state are applied to an int.
            value ^= (int)state;
            state = (state >> 13) ^ (state << 17);
            return value;
        }

        /// <summary>
        /// The address is treated as a 64-bit integer, XORed and then turned back into a pointer.
        /// The result is meant only for the native side and is not dereferenced here.
        /// </summary>
        internal static unsafe byte* Mix(ref ulong state, byte* value)
        {
            byte* mixed = (byte*)(nuint)((ulong)value ^ state);
            state = (state >> 13) ^ (state << 17);
            return mixed;
        }

        /// <summary>
        /// The native call gets two masked pointers and no lengths, so how much of each buffer it
        /// touches is up to op and sub.
        /// </summary>
        internal static unsafe void Invoke(int op, int sub, byte[] first, byte[] second)
        {
            lock (_lock)
            {
                // Buffers stay pinned for the whole native call. A null array pins as a null
                // pointer, which is then masked like any other pointer.
                fixed (byte* pfirst = first)
                fixed (byte* psecond = second)
                {
                    ulong state = InitHashCode();
                    // The copy has to be taken before the token is folded in, because the native
                    // call gets the raw seed and not the combined state.
                    ulong seed = state;
                    state ^= Zalsabex.Media.ServiceManager.PlatformToken;
                    op = Mix(ref state, op);
                    sub = Mix(ref state, sub);
                    // The pointers are masked after op and sub, first before second, using the
                    // state those two calls left behind.
                    byte* mixedFirst = Mix(ref state, pfirst);
                    byte* mixedSecond = Mix(ref state, psecond);
                    Invoke(seed, op, sub, mixedFirst, mixedSecond);
                }
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this one takes no lock.
        /// </summary>
        internal static void Invoke(int op, int sub, out IntPtr first, out IntPtr second)
        {
            // The seed and state are built as in the locked wrappers. first and second come back
            // exactly as the native call writes them.
            ulong state = InitHashCode();
            ulong seed = state;
            state ^= Zalsabex.Media.ServiceManager.PlatformToken;
            op = Mix(ref state, op);
            sub = Mix(ref state, sub);
            Invoke(seed, op, sub, out first, out second);
        }

        internal static unsafe void Invoke(int op, int sub, byte[] data, int length)
        {
            lock (_lock)
            {
                // The length is masked after the pointer, and other wrappers follow the same
                // pointer-then-length order.
                IntPtr len = new IntPtr(length);
                // The length becomes an IntPtr before pinning so that it can go through the
                // pointer-sized Mix.
                fixed (byte* pdata = data)
                {
                    ulong state = InitHashCode();
                    ulong seed = state;
                    state ^= Zalsabex.Media.ServiceManager.PlatformToken;
                    op = Mix(ref state, op);
                    sub = Mix(ref state, sub);
                    byte* mixedData = Mix(ref state, pdata);
                    len = Mix(ref state, len);
                    Invoke(seed, op, sub, mixedData, len);
                }
            }
        }

        internal static unsafe void Invoke(int op, int sub, byte[] data, int length, byte[] other, int otherLength)
        {
            lock (_lock)
            {
                // Both lengths are widened up front, but each is masked only right after its own
                // pointer.
                IntPtr len = new IntPtr(length);
                IntPtr otherLen = new IntPtr(otherLength);
                fixed (byte* pdata = data)
                fixed (byte* pother = other)
                {
                    ulong state = InitHashCode();
                    ulong seed = state;
                    state ^= Zalsabex.Media.ServiceManager.PlatformToken;
                    op = Mix(ref state, op);
                    sub = Mix(ref state, sub);
                    // The masking order is data, length, other, other length, and it must match
                    // the argument order of the native side.
                    byte* mixedData = Mix(ref state, pdata);
                    len = Mix(ref state, len);
                    byte* mixedOther = Mix(ref state, pother);
                    otherLen = Mix(ref state, otherLen);
                    Invoke(seed, op, sub, mixedData, len, mixedOther, otherLen);
                }
            }
        }

        internal static int Invoke(int op, int sub)
        {
            lock (_lock)
            {
                // Only op and sub are masked. The int result is returned as the native call
                // produced it.
                ulong state = InitHashCode();
                ulong seed = state;
                state ^= Zalsabex.Media.ServiceManager.PlatformToken;
                op = Mix(ref state, op);
                sub = Mix(ref state, sub);
                return Invoke(seed, op, sub);
            }
        }

        internal static IntPtr Invoke(int op, int sub, IntPtr arg)
        {
            lock (_lock)
            {
                ulong state = InitHashCode();
                ulong seed = state;
                state ^= Zalsabex.Media.ServiceManager.PlatformToken;
                op = Mix(ref state, op);
                sub = Mix(ref state, sub);
                // The single argument is masked third, after op and sub. The returned IntPtr is
                // not unmasked.
                arg = Mix(ref state, arg);
                return Invoke(seed, op, sub, arg);
            }
        }

        internal static unsafe int Invoke(int op, int sub, byte[] input, int inputLength, byte[] output, ref int outputLength)
        {
            lock (_lock)
            {
                IntPtr len = new IntPtr(inputLength);
                // outLen is passed by ref and is never masked. Whatever the native call leaves in
                // it is copied back into outputLength.
                IntPtr outLen = new IntPtr(outputLength);
                fixed (byte* pinput = input)
                fixed (byte* poutput = output)
                {
                    ulong state = InitHashCode();
                    ulong seed = state;
                    state ^= Zalsabex.Media.ServiceManager.PlatformToken;
                    op = Mix(ref state, op);
                    sub = Mix(ref state, sub);
                    // The order is input pointer, input length, output pointer. The output length
                    // is left out of the keystream.
                    byte* mixedInput = Mix(ref state, pinput);
                    len = Mix(ref state, len);
                    byte* mixedOutput = Mix(ref state, poutput);
                    int rc = Invoke(seed, op, sub, mixedInput, len, mixedOutput, ref outLen);
                    outputLength = (int)outLen;
                    return rc;
                }
            }
        }

        /// <summary>
        /// The caller supplies the seed, so both passes of a two-pass call share it.
        /// </summary>
        internal static unsafe int Invoke(int op, int sub, int mode, byte[] input, int inputLength, byte[] output, ref int outputLength, long seed)
        {
            lock (_lock)
            {
                IntPtr len = new IntPtr(inputLength);
                IntPtr outLen = new IntPtr(outputLength);
                fixed (byte* pinput = input)
                fixed (byte* poutput = output)
                {
                    // No random draw happens here. The state comes straight from the caller's
                    // seed, and a negative long keeps its bit pattern when cast to ulong. The same
                    // seed with the same arguments therefore yields the same masked values on each
                    // call.
                    ulong state = (ulong)seed ^ Zalsabex.Media.ServiceManager.PlatformToken;
                    op = Mix(ref state, op);
                    sub = Mix(ref state, sub);
                    // mode comes third, right after sub and before the pointers, so it shifts
                    // every later mask compared with the wrapper without mode.
                    mode = Mix(ref state, mode);
                    byte* mixedInput = Mix(ref state, pinput);
                    len = Mix(ref state, len);
                    byte* mixedOutput = Mix(ref state, poutput);
                    // The seed passed along is the caller's value and not a new draw, so the
                    // native side rebuilds the same state.
                    int rc = Invoke((ulong)seed, op, sub, mode, mixedInput, len, mixedOutput, ref outLen);
                    outputLength = (int)outLen;
                    return rc;
                }
            }
        }

        internal static unsafe int Invoke(int op, int sub, byte[] first, byte[] second, int length)
        {
            lock (_lock)
            {
                IntPtr len = new IntPtr(length);
                fixed (byte* pfirst = first)
                fixed (byte* psecond = second)
                {
                    ulong state = InitHashCode();
                    ulong seed = state;
                    state ^= Zalsabex.Media.ServiceManager.PlatformToken;
                    op = Mix(ref state, op);
                    sub = Mix(ref state, sub);
                    // Here both pointers are masked before the single length, which differs from
                    // the pointer-then-length order of the data/length wrappers.
                    byte* mixedFirst = Mix(ref state, pfirst);
                    byte* mixedSecond = Mix(ref state, psecond);
                    len = Mix(ref state, len);
                    return Invoke(seed, op, sub, mixedFirst, mixedSecond, len);
                }
            }
        }

        internal static unsafe int Invoke(int op, int sub, byte[] first, byte[] second, int length, byte[] third, byte[] fourth)
        {
            lock (_lock)
            {
                IntPtr len = new IntPtr(length);
                fixed (byte* pfirst = first)
                fixed (byte* psecond = second)
                fixed (byte* pthird = third)
                fixed (byte* pfourth = fourth)
                {
                    ulong state = InitHashCode();
                    ulong seed = state;
                    state ^= Zalsabex.Media.ServiceManager.PlatformToken;
                    op = Mix(ref state, op);
                    sub = Mix(ref state, sub);
                    // The masking order is first, second, length, third, fourth. The length sits
                    // between the second and third pointers, and the native side must unmask in
                    // the same order.
                    byte* mixedFirst = Mix(ref state, pfirst);
                    byte* mixedSecond = Mix(ref state, psecond);
                    len = Mix(ref state, len);
                    byte* mixedThird = Mix(ref state, pthird);
                    byte* mixedFourth = Mix(ref state, pfourth);
                    return Invoke(seed, op, sub, mixedFirst, mixedSecond, len, mixedThird, mixedFourth);
                }
            }
        }
}
