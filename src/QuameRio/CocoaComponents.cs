using System;
using AppKit;
using Foundation;

namespace QuameRio
{
    /// <summary>
    /// Application delegate object (for all things Cocoa).
    /// </summary>
    [Register("CocoaComponents")]
    public class CocoaComponents : NSApplicationDelegate
    {
        /// <summary>
        /// Accessor to the singleton instance so we can access the NSApplicationDelegate object from elsewhere in the app.
        /// </summary>
        public static CocoaComponents Instance { get; private set; }

        #region Constructors

        /// <summary>
        /// Used when the delegate is loaded from a nib, which supplies the native pointer.
        /// </summary>
        public CocoaComponents(IntPtr nativePointer) : base(nativePointer)
        {
        }

        #endregion

        #region NSApplicationDelegate Events

        /// <summary>
        /// Instance stays null until the nib has loaded, so callers must not reach it earlier.
        /// </summary>
        [Export("awakeFromNib")]
        public override void AwakeFromNib()
        {
            Instance = this;
        }

        #endregion

        #region UI Outlets

        /// <summary>
        /// Connected from the nib; null until loading completes.
        /// </summary>
        [Outlet("openGlWindow")]
        public OpenGlWindow OpenGlWindow { get; set; }

        #endregion
    }
}
