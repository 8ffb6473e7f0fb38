using System.Runtime.InteropServices;

namespace Fribidi
{
    public static class FBD
    {
        private const CallingConvention FBD_CALLING_CONVENTION = CallingConvention.Cdecl;
        private const string FBD_NATIVE_LIBRARY = "fribidi";

        /// <summary>
        /// The base direction is passed by ref, so the direction resolved by the library is written
        /// back to the caller.
        /// </summary>
        [DllImport(FBD_NATIVE_LIBRARY, EntryPoint = "fribidi_log2vis", CallingConvention = FBD_CALLING_CONVENTION)]
        public static extern unsafe int fribidi_log2vis(
            uint* str,
            int len,
            ref int pbase_dir,
            uint* visual_str,    /* output */
            int* position_L_to_V_list, /* output L to V mapping */
            int* position_V_to_L_list, /* output V to L mapping */
            sbyte* embedding_level_list   /* output embedding levels */
        );
    };
}
