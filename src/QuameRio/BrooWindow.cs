/*
 * The window lets content fill its whole frame under a hidden, transparent titlebar, and it
 * handles Command-Q and Command-W itself. Quitting goes to the OpenGlWindow, either through the
 * delegate or through CocoaComponents.Instance, which stays null until AwakeFromNib has run. The
 * toggleWindow: action and ValidateMenuItem share IsVisible, so the checkmark on the menu item
 * matches whether the window is shown.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace QuameRio
{
    [Register("BrooWindow")]
    public class BrooWindow : NSWindow
    {
        #region Constructors

        public BrooWindow(IntPtr nativePointer) : base(nativePointer)
        {
        }

        [Export("initWithContentRect:styleMask:backing:defer:")]
        public BrooWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool flag) : base(contentRect, aStyle, bufferingType, flag)
        {
            MovableByWindowBackground = false;
            AcceptsMouseMovedEvents = true;

            // Combined with the hidden titlebar below, the content view covers the titlebar area.
            StyleMask |= NSWindowStyle.FullSizeContentView;

            TitlebarAppearsTransparent = true;
            TitleVisibility = NSWindowTitleVisibility.Hidden;
            TitlebarSeparatorStyle = NSTitlebarSeparatorStyle.None;
        }

        #endregion

        #region NSWindow Events

        [Export("performKeyEquivalent:")]
        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            bool handled = false;

            // Bit 20 is the Command modifier (0x100000), and other modifiers are not excluded:
            // Shift+Command gives 0x120000, and 0x120000 & 0x100000 still equals 0x100000.
            if (((int)theEvent.ModifierFlags & 1L << 20) == 1L << 20)
            {
                // Command key has been pressed.
                var ch = string.IsNullOrEmpty(theEvent.CharactersIgnoringModifiers) ? '\0' : theEvent.CharactersIgnoringModifiers[0];

                if (ch == 'q')
                {
                    // Exit.
                    ((OpenGlWindow)WeakDelegate).Terminate(this);
                    handled = true;
                }
                else if (ch == 'w')
                {
                    // Close.
                    this.PerformClose(this);
                    handled = true;
                }
            }

            // Keys that are not handled return false without calling the base implementation.
            return handled;
        }

        #endregion

        #region NSWindow Actions

        [Export("terminate:")]
        public void Terminate(NSObject sender)
        {
            // Depends on AwakeFromNib having set Instance and on the openGlWindow outlet being
            // connected.
            CocoaComponents.Instance.OpenGlWindow.Terminate(sender);
        }

        [Export("acceptsFirstResponder")]
        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        [Export("canBecomeMainWindow")]
        public override bool CanBecomeMainWindow
        {
            get { return true; }
        }

        [Export("canBecomeKeyWindow")]
        public override bool CanBecomeKeyWindow
        {
            get { return true; }
        }

        [Export("isExcludedFromWindowsMenu")]
        public override bool ExcludedFromWindowsMenu
        {
            get { return true; }
        }

        [Export("toggleWindow:")]
        public void ToggleWindow(NSObject sender)
        {
            // Closing goes through PerformClose, like clicking the close button, rather than
            // ordering the window out directly.
            if (IsVisible)
            {
                this.PerformClose(this);
            }
            else
            {
                MakeKeyAndOrderFront(this);
            }
        }

        /// <summary>
        /// (Override the default implementation for NSWindow; otherwise, the Window menu doesn't display the window as visible or invisible).
        /// </summary>
        [Export("validateMenuItem:")]
        public bool ValidateMenuItem(NSMenuItem menuItem)
        {
            bool result = false;

            if (menuItem.Action.Name == "toggleWindow:")
            {
                result = true;
                // Shows a checkmark while the window is visible.
                menuItem.State = IsVisible ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (menuItem.Action.Name == "toggleFullScreen:" && OSXUtils.OSInfo.MajorVersion == 10 && OSXUtils.OSInfo.MinorVersion < 7)
            {
                // In macOS 10.7, fullscreen is now a titlebar option. 10.6 doesn't have this option.
                var openGlView = CocoaComponents.Instance.OpenGlWindow.openGLView;
                // Reached only on 10.x with a minor version below 7; on 10.6 the title follows the
                // view's fullscreen state, and later versions fall through to the base
                // implementation.
                result = true;
                menuItem.Title = openGlView.IsInFullscreenMode ? "Exit Full Screen" : "Enter Full Screen";
            }
            else
            {
                // Every other action is validated by NSWindow.
                result = base.ValidateMenuItem(menuItem);
            }

            return result;
        }

        #endregion
    }
}
