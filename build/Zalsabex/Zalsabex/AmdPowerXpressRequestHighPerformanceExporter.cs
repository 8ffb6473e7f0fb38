/*
 * Copies the static field AmdPowerXpressRequestHighPerformance (value 1) into this module's own
 * export of the same name, a 32-bit value that AMD switchable-graphics drivers read to prefer the
 * high-performance GPU. All the work is in the static constructor, which runs once when the type
 * is first touched, for example through the empty method at the end. It gets this module's handle,
 * looks up the export by name, makes its four bytes writable, stores the value and then puts back
 * the previous protection. A missing export only logs a warning, and a failed handle lookup or
 * protection change skips the write without any message.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalsabex
{
    public class AmdPowerXpressRequestHighPerformanceExporter
    {
        //Ensure this is initialized so that it goes in the .data section
        static uint AmdPowerXpressRequestHighPerformance = 1;
        const uint PAGE_READWRITE = 0x04;
        const uint GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT = 0x00000002;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool VirtualProtect(IntPtr lpAddress, uint dwSize, uint flNewProtect, out uint lpflOldProtect);

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool GetModuleHandleEx(uint dwFlags, string lpModuleName, out IntPtr phModule);

        static unsafe AmdPowerXpressRequestHighPerformanceExporter()
        {
            var thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            IntPtr baseAddress;
            // The unchanged-refcount flag means the returned handle needs no matching release, and
            // the manifest module's file name picks out this loaded image.
            if (GetModuleHandleEx(GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, thisAssembly.ManifestModule.Name, out baseAddress))
            {
                var fnAddress = GetProcAddress(baseAddress, "AmdPowerXpressRequestHighPerformance");
                if (fnAddress != IntPtr.Zero)
                {
                    uint oldProtect;
                    if (VirtualProtect(fnAddress, 4, PAGE_READWRITE, out oldProtect))
                    {
                        var valPtr = (uint*)fnAddress.ToPointer();
                        *valPtr = AmdPowerXpressRequestHighPerformance;
                        VirtualProtect(fnAddress, 4, oldProtect, out oldProtect);
                    }
                }
                else
                {
                    Base.Log.WriteWarning("You didn't hack the MSIL output!");
                }
            }
        }

        // this method is never called at runtime, but just calling it will
        // ensure we are loaded, since it's a static constructor
        static void AmdPowerXpressRequestHighPerformanceExporter_DontCallThis() { }  
    }     
}
