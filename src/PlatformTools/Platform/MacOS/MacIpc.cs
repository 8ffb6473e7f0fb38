/*
 * Provides local inter-process messaging over the macOS distributed notification center.
 * SendMessage posts a notification named by the ipc id, with the text stored under the key
 * "message". CreateServer returns a NotificationReceiver that observes that name. The receiver
 * captures its creating thread so that each message is posted back there before the handler runs.
 * Disposing the receiver removes it as an observer.
 */
using Base;
using Foundation;
using ObjCRuntime;
using System.Threading.Channels;
using System;
using Zalsabex;
using Zalsabex.IPC;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacIpc : IIpc
    {
        [Register]
        public class NotificationReceiver : NSObject
        {
            private CallingThread _cx;
            private MessageHandler _msg;

            /// <summary>
            /// Used by the registrar to wrap an existing native object; _cx and _msg stay null, so
            /// received notifications are ignored.
            /// </summary>
            public NotificationReceiver (nint nativePointer) : base (nativePointer)
            {
            }

            public NotificationReceiver()
            {
            }

            public NotificationReceiver(string ipc_id, MessageHandler msg)
            {
                _cx = CallingThread.Current;
                _msg = msg;
                using (new NSAutoreleasePool()) {
                    // The selector string must match the Export name on NotificationReceived, or
                    // the center would call a method that does not exist.
                    NSDistributedNotificationCenter.DefaultCenter.AddObserver(this, new ObjCRuntime.Selector("notificationReceived:"), ipc_id, "", NSNotificationSuspensionBehavior.DeliverImmediately);
                }
            }
            protected override void Dispose(bool disposing)
            {
                if (Handle != IntPtr.Zero) {
                    NSDistributedNotificationCenter.DefaultCenter.RemoveObserver(this);
                }
                base.Dispose(disposing);
            }

            [Export("notificationReceived:")]
            public void NotificationReceived(Foundation.NSNotification note)
            {
                using (new NSAutoreleasePool()) {
                    // The sender stores the text as an NSString under "message", which is read
                    // back here.
                    var message = (string)(NSString)note.UserInfo.ObjectForKey(new NSString("message"));
                    if (_msg != null) {
                        // The handler runs later on the thread that created the receiver, not on
                        // the notification thread.
                        _cx.Post(() => _msg(message), null, null);
                    }
                }
            }
        }

        public bool SendMessage(string ipc_id, string message)
        {
            using (new NSAutoreleasePool()) {
                var notificationCenter = NSDistributedNotificationCenter.DefaultCenter;
                var noteInfo = NSDictionary.FromObjectAndKey(new NSString(message), new NSString("message"));
                // The final true asks for immediate delivery, matching the observer's
                // DeliverImmediately suspension behavior.
                notificationCenter.PostNotificationName(ipc_id, "", noteInfo, true);
            }
            // Always true, because posting gives no confirmation that any receiver got the
            // message.
            return true;
        }

        public IDisposable CreateServer(string ipc_id, MessageHandler cb)
        {
            return new NotificationReceiver(ipc_id, cb);
        }
    }
}
