using System;
using System.Runtime.InteropServices;
using Foundation;

using OSXUtils;


namespace ObjC {
    /// <summary>
    /// Calls beginActivityWithOptions:reason: directly through objc_msgSend so the app is not
    /// napped while audio plays.
    /// </summary>
    public static class AppNap {
        [DllImport ("/usr/lib/libobjc.dylib", EntryPoint="objc_msgSend")]
        static extern IntPtr IntPtr_objc_msgSend_uint64_IntPtr(
            IntPtr     receiver,
            IntPtr     selector,
            UInt64     arg1,
            IntPtr     arg2        );

        [DllImport ("/usr/lib/libobjc.dylib", EntryPoint="objc_msgSend")]
        static extern IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector);

        static IntPtr activityToken;

        /// <summary>
        /// Does nothing before 10.9. Throws if the handles or the returned token are zero; the
        /// token is retained and kept.
        /// </summary>
        public static void Disable() {
			if (OSInfo.VersionAtLeast(10,9)) {
				using (var cfreason = new CFString("disabling app nap during audio playback")) {
					IntPtr receiver = NSProcessInfo.ProcessInfo.Handle;
					var selector = Selector.GetHandle("beginActivityWithOptions:reason:");
					if (receiver == new IntPtr(0)) throw new Exception("invalid processinfo handle");
					if (selector == new IntPtr(0)) throw new Exception("invalid selector handle");

					// NSActivityUserInitiatedAllowingIdleSystemSleep/NSActivityAutomaticTerminationDisabled/NSActivitySuddenTerminationDisabled/
					// Note: NSActivityUserInitiated does not allow ANY idle sleep. I haven't encountered any difference between AllowingIdleSystemSleep and not.
					UInt64 flags = (0x00FFFFFFUL | (1UL << 20)) & ~(1UL << 20);

					var token = IntPtr_objc_msgSend_uint64_IntPtr(receiver, selector, flags, cfreason.NativePointer);
					if (token == new IntPtr(0)) {
						throw new Exception("invalid activity token");
					}
					activityToken = IntPtr_objc_msgSend(token, Selector.GetHandle("retain"));
				}
			}
		}
    }
}
