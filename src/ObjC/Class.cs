/*
 * Looks up an Objective-C class by name through libobjc's objc_getClass and returns its raw
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace ObjC {
    public static class Class {
        const string LIBOBJC_DYLIB = "/usr/lib/libobjc.dylib";
        [DllImport (LIBOBJC_DYLIB, EntryPoint="objc_getClass")]
        extern static IntPtr objc_getClass (string name);

        public static IntPtr GetHandle(string name) {
            return objc_getClass(name);
        }
    }
}
