/*
 * Forwards macOS system events to an ISystemNotificationReport: clock changes from
 * NSSystemClockDidChangeNotification, and sleep and wake from IOKit system power messages. Watch
 * creates a Helper, which registers the clock observer on the main thread. The Helper also
 * registers a power callback whose notification port run loop source is attached to the loop from
 * RunLoopHelper. Power messages are acknowledged with IOAllowPowerChange where the system waits on
 * them. Dispose removes the run loop source and releases the IOKit registrations under a lock.
 */
using System;
using Zalsabex;
using Base;
using Foundation;
using ObjCRuntime;
using OSXUtils;

namespace PlatformTools.Platform.MacOS;

public sealed class MacSystemNotification : ISystemNotification
{
    /// <summary>
    /// Holds the Helper so it stays referenced; a second Watch call replaces this reference without
    /// disposing the earlier Helper.
    /// </summary>
    private Helper _helper;

    public void Watch(ISystemNotificationReport report)
    {
        _helper = new Helper(report);
    }

    [Register]
    public class Helper : NSObject
    {
        public Helper(ISystemNotificationReport report)
        {
            _report = report;
            // The clock observer is added on the main thread inside its own autorelease pool.
            ApplicationHelper.PostToMainThread(() => {
                using (new NSAutoreleasePool()) {
                    NSNotificationCenter.DefaultCenter.AddObserver(new NSString("NSSystemClockDidChangeNotification"), ev_TimeChanged);
                }
            });

            // Storing the delegate in a field keeps it alive while native code holds the callback;
            // a collected delegate would crash when IOKit calls it.
            _powercb = _PowerCallback;
            _rootport = IOKit.IORegisterForSystemPower(IntPtr.Zero, ref _notifyport, _powercb, ref _notifier);

            // Both the root port and the notify port must be valid to attach a run loop source; on
            // failure, clock changes are still reported but sleep and wake are not.
            if (_rootport != 0 && _notifyport != IntPtr.Zero) {
                _runloopsource = IOKit.IONotificationPortGetRunLoopSource(_notifyport);
                OSXUtils.CoreFoundation.CFRunLoopAddSource(RunLoopHelper.GetRunLoop(), _runloopsource, OSXUtils.CoreFoundation.kCFRunLoopDefaultMode);
                Log.WriteInfo("[systemnotification] registered for IOKit system power notifications (sleep/wake)");
            }
            else {
                Log.WriteWarning("[systemnotification] IORegisterForSystemPower failed; sleep/wake notifications unavailable");
            }
        }

        /// <summary>
        /// Guards Dispose so the native cleanup runs once even when it is called from several
        /// threads.
        /// </summary>
        private object _disposelock = new object();
        private bool _disposed;

        private IOKit.IOServiceInterestCallback _powercb;
        private uint _rootport;
        private IntPtr _notifyport = IntPtr.Zero;
        private uint _notifier;
        private IntPtr _runloopsource = IntPtr.Zero;

        private void _PowerCallback(IntPtr refcon, uint service, uint messageType, IntPtr messageArgument)
        {
            // Every exception is caught here so none escapes into the native IOKit caller.
            try {
                if (messageType == IOKit.kIOMessageCanSystemSleep) {
                    // The system allows sleep. Acknowledge so it proceeds immediately.
                    Log.WriteTrace("[systemnotification] IOKit CanSystemSleep (allowing)");
                    // messageArgument identifies the pending power change being acknowledged.
                    IOKit.IOAllowPowerChange(_rootport, messageArgument);
                }
                else if (messageType == IOKit.kIOMessageSystemWillSleep) {
                    Log.WriteInfo("[systemnotification] IOKit SystemWillSleep -> firing WillSleep");
                    try {
                        _report.WillSleep();
                    }
                    finally {
                        // We must always acknowledge SystemWillSleep, or the system
                        // stalls (up to 30s) waiting for us before it sleeps.
                        IOKit.IOAllowPowerChange(_rootport, messageArgument);
                    }
                }
                else if (messageType == IOKit.kIOMessageSystemHasPoweredOn) {
                    Log.WriteInfo("[systemnotification] IOKit SystemHasPoweredOn (wake) -> firing DidWake");
                    // Wake is only reported; no acknowledgement is sent for this message.
                    _report.DidWake();
                }
            }
            catch (Exception ex) {
                Log.WriteError("[systemnotification] power callback threw (messageType={0}): {1}", messageType, ex);
            }
        }

        protected override void Dispose (bool disposing)
        {
            // Unlocked fast path; _disposed is checked again inside the lock in case another
            // thread finished first.
            if (_disposed)
                return;

            lock (_disposelock) {
                if (_disposed)
                    return;

                // The source is removed from the run loop before the port that owns it is
                // destroyed.
                if (_runloopsource != IntPtr.Zero) {
                    OSXUtils.CoreFoundation.CFRunLoopRemoveSource(RunLoopHelper.GetRunLoop(), _runloopsource, OSXUtils.CoreFoundation.kCFRunLoopDefaultMode);
                    _runloopsource = IntPtr.Zero;
                }
                if (_notifier != 0) {
                    IOKit.IODeregisterForSystemPower(ref _notifier);
                }
                if (_notifyport != IntPtr.Zero) {
                    IOKit.IONotificationPortDestroy(_notifyport);
                    _notifyport = IntPtr.Zero;
                }
                if (_rootport != 0) {
                    IOKit.IOServiceClose(_rootport);
                    _rootport = 0;
                }

                _disposed = true;
            }
            // Reached only on the first disposal, because later calls return early.
            base.Dispose (disposing);
        }

        /// <summary>
        /// Called by the notification center observer registered in the constructor.
        /// </summary>
        public void ev_TimeChanged(NSNotification n)
        {
            _report.TimeChanged();
        }

        private ISystemNotificationReport _report;
    }
}
