/*
 * Routes managed exceptions that cross into Objective-C code to a stored handler, and writes the
 * hw.model string as the hardware version line of a report.
 */
using System;
using System.Text;
using PlatformTools.Platform.Shared;
using ObjCRuntime;
using OSXUtils;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacUnhandledExceptionPlatform : UnhandledExceptionPlatformBase
    {
        public override void WatchRuntime(Action<Exception> handler)
        {
            _genericExceptionHandler = handler;
            Runtime.MarshalManagedException += MarshalManagedExceptionHandler;
        }

        public override void AppendHardwareVersion(StringBuilder sb)
        {
            sb.Append("Hardware Version:      ");
            sb.AppendLine(HardwareInfo.GetSysctlString("hw.model"));
        }

        private void MarshalManagedExceptionHandler(object sender, MarshalManagedExceptionEventArgs args)
        {
            // The mode is set before the handler runs, so the runtime unwinds the native frames
            // instead of using its default handling.
            args.ExceptionMode = MarshalManagedExceptionMode.UnwindNativeCode;
            _genericExceptionHandler(args.Exception);
        }

        Action<Exception> _genericExceptionHandler;
    }
}
