/*
 * Once per process, the first time this type is touched, a static constructor looks up an export
 * named AmdPowerXpressRequestHighPerformance in the loaded module whose name matches the executing
 * assembly's manifest module. If that export is found, it writes the static field's value into the
 * 4 bytes at its address, briefly lifting the page protection to do so. If the module is found but
 * the export is missing, it logs a warning; if the module is not found, it does nothing at all.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

namespace Eldelin {
    // This function is necessary to pass on the AMD driver hints to zalsabex server!
    public class AmdPowerXpressRequestHighPerformanceExporter {
        /// <summary>
        /// The value copied into the export; it is written once, so later changes to this field do
        /// not reach the export.
        /// </summary>
        static uint AmdPowerXpressRequestHighPerformance = 1;

        const uint PAGE_READWRITE = 0x04;
        /// <summary>
        /// With this flag, GetModuleHandleEx does not raise the module's reference count, so no
        /// FreeLibrary call is needed afterwards.
        /// </summary>
        const uint GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT = 2;

        [DllImport("kernel32.dll",
            EntryPoint = "VirtualProtect",
            SetLastError = true)]
        static extern bool VirtualProtect(
            IntPtr lpAddress,
            UInt32 dwSize,
            UInt32 flNewProtect,
            out UInt32 lpflOldProtect);

        /// <summary>
        /// Export names are byte strings, so this import uses ANSI marshalling with the exact name
        /// rather than a W/A variant.
        /// </summary>
        [DllImport("kernel32.dll",
            CharSet = CharSet.Ansi,
            ExactSpelling = true,
            EntryPoint = "GetProcAddress",
            SetLastError = true)]
        static extern IntPtr GetProcAddress(
            IntPtr hModule,
            string procName);

        [DllImport("kernel32.dll",
            CharSet = CharSet.Auto,
            EntryPoint = "GetModuleHandleEx",
            SetLastError = true)]
        static extern bool GetModuleHandleEx(
            uint dwFlags,
            string lpModuleName,
            out IntPtr phModule);

        static unsafe AmdPowerXpressRequestHighPerformanceExporter() {
            // bodge the linker's output

            Assembly exeAssembly = Assembly.GetExecutingAssembly();
            IntPtr baseAddress = IntPtr.Zero;
            // ManifestModule.Name is the module's file name, which GetModuleHandleEx matches
            // against modules already loaded in this process.
            if (GetModuleHandleEx(
                GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT,
                exeAssembly.ManifestModule.Name, out baseAddress)) {

                IntPtr variableAddress = GetProcAddress(
                    baseAddress,
                    "AmdPowerXpressRequestHighPerformance");

                if (variableAddress != IntPtr.Zero) {
                    uint oldProtect = 0;
                    // If the page cannot be made writable, the write is skipped and nothing is
                    // logged.
                    if (VirtualProtect(
                        variableAddress,
                        sizeof(uint),
                        PAGE_READWRITE,
                        out oldProtect)) {

                        // Exactly sizeof(uint), 4 bytes, is written, which matches the size passed
                        // to both VirtualProtect calls.
                        uint* data = (uint*)variableAddress.ToPointer();
                        *data = AmdPowerXpressRequestHighPerformance;

                        // Restores the protection saved by the first call; the result of this call
                        // is not checked.
                        VirtualProtect(
                            variableAddress,
                            sizeof(uint),
                            oldProtect,
                            out oldProtect);
                    }
                }
                else {
                    // You didn't hack the MSIL output!
                    Base.Log.WriteWarning("You didn't hack the MSIL output!");
                }
            }
        }

        static void AmdPowerXpressRequestHighPerformanceExporter_DontCallThis() {
        }
    }
}
