/*
 * Declares P/Invoke entry points into the macOS DiscRecording framework, loaded by absolute path,
 * for finding optical drives, reading their info and status, and ejecting media or closing the
 * tray. Every function works on raw Core Foundation pointers, so callers create the string
 * arguments and release what the Copy functions return.
 */
using System;
using System.Runtime.InteropServices;

namespace OSXUtils
{
    public static class DiscRecording
    {
        public const string LibraryPath = "/System/Library/Frameworks/DiscRecording.framework/Versions/Current/DiscRecording";

        /// <summary>
        /// By the Core Foundation Copy rule, each reference the Copy functions return is owned by
        /// the caller and must be released.
        /// </summary>
        [DllImport(DiscRecording.LibraryPath, EntryPoint = "DRCopyDeviceArray")]
        public extern static IntPtr /* CFArrayRef */ DRCopyDeviceArray();

        [DllImport(DiscRecording.LibraryPath, EntryPoint = "DRDeviceCopyDeviceForBSDName")]
        public extern static IntPtr /* DRDeviceRef */ DRDeviceCopyDeviceForBSDName(IntPtr /* CFStringRef */ name);

        [DllImport(DiscRecording.LibraryPath, EntryPoint = "DRDeviceCopyDeviceForIORegistryEntryPath")]
        public extern static IntPtr /* DRDeviceRef */ DRDeviceCopyDeviceForIORegistryEntryPath(IntPtr /* CFStringRef */ path);

        [DllImport(DiscRecording.LibraryPath, EntryPoint = "DRDeviceCopyInfo")]
        public extern static IntPtr /* CFDictionaryRef */ DRDeviceCopyInfo(IntPtr /* DRDeviceRef */ device);

        [DllImport(DiscRecording.LibraryPath, EntryPoint = "DRDeviceCopyStatus")]
        public extern static IntPtr /* CFDictionaryRef */ DRDeviceCopyStatus(IntPtr /* DRDeviceRef */ device);

        [DllImport(DiscRecording.LibraryPath, EntryPoint = "DRDeviceEjectMedia")]
        public extern static int DRDeviceEjectMedia(IntPtr /* DRDeviceRef */ device);

        [DllImport(DiscRecording.LibraryPath, EntryPoint = "DRDeviceCloseTray")]
        public extern static int DRDeviceCloseTray(IntPtr /* DRDeviceRef */ device);
    }
}
