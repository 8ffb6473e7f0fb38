/*
 * Registers or looks up an Objective-C selector name, returning its handle for objc_msgSend.
 */
using System;
using System.Runtime.InteropServices;

namespace ObjC
{
    public class Selector
    {
        const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";
        [DllImport (LIBOBJC_DYLIB, EntryPoint="sel_registerName")]
        extern static public IntPtr GetHandle(string name);
    }
}
