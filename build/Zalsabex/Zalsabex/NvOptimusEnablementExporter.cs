/*
 * Writes NvOptimusEnablement (1) into the module export of the same name, the 32-bit flag that
 * NVIDIA Optimus drivers read to run the process on the discrete GPU. The static constructor runs
 * once, when the type is first used, for example through the empty method at the end. It finds
 * this module by its manifest file name, looks up the export, makes its four bytes writable,
 * writes the field and restores the old protection. If the export is absent, a warning is logged;
 * if the handle or protection call fails, nothing is written and nothing is logged.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalsabex
{
    public class NvOptimusEnablementExporter
    {
        //Ensure this is initialized so that it goes in the .data section
        static uint NvOptimusEnablement = 1; //High performance gpu, dual discreet systems

        const uint PAGE_READWRITE = 0x04;
        const uint GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT = 0x00000002;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool VirtualProtect(IntPtr lpAddress, uint dwSize, uint flNewProtect, out uint lpflOldProtect);

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool GetModuleHandleEx(uint dwFlags, string lpModuleName, out IntPtr phModule);

        static unsafe NvOptimusEnablementExporter()
        {
            var thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            IntPtr baseAddress;
            if (GetModuleHandleEx(GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, thisAssembly.ManifestModule.Name, out baseAddress))
            {
                var fnAddress = GetProcAddress(baseAddress, "NvOptimusEnablement");
                if (fnAddress != IntPtr.Zero)
                {
                    uint oldProtect;
                    // The value is written only after this call succeeds, and oldProtect then
                    // holds the protection that the second call puts back.
                    if (VirtualProtect(fnAddress, 4, PAGE_READWRITE, out oldProtect))
                    {
                        var valPtr = (uint*)fnAddress.ToPointer();
                        *valPtr = NvOptimusEnablement;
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
        static void NvOptimusEnablementExporter_DontCallThis() { }
    }
}
