/*
 * Defines AppKit text fields, cells and text-area views registered under Objective-C class names
 * so native code can create and message them. Each text field returns its matching cell subclass
 * through the exported cellClass. The text-area scroll view asks TextAreaLogic how to route each
 * wheel event from the current and maximum scroll offsets, then scrolls itself, forwards to
 * EdgeTarget, or both. The text view shifts its container by InsetLeft, flags IME composition
 * while marked text is being set, and sends Command+Return to ModReturn.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using Zalsabex.Core;

namespace QuameRio
{
    // Single-line text input fields backed by their own registered cell classes.
    [Register ("EldelinTextFieldCell")]
    public class EldelinTextFieldCell : NSTextFieldCell
    {
        /// <summary>
        /// Pointer constructor lets the runtime wrap an already-allocated native instance of this
        /// registered class.
        /// </summary>
        public EldelinTextFieldCell (nint nativePointer) : base (nativePointer) { }

        /// <summary>
        /// Exporting initTextCell: routes native initialisation of this cell into this constructor.
        /// </summary>
        [Export ("initTextCell:")]
        public EldelinTextFieldCell (string aString) : base (aString) { }
    }

    [Register ("EldelinSecureTextFieldCell")]
    public class EldelinSecureTextFieldCell : NSSecureTextFieldCell
    {
        public EldelinSecureTextFieldCell (nint nativePointer) : base (nativePointer) { }
    }

    [Register ("EldelinTextField")]
    public class EldelinTextField : NSTextField
    {
        [Export ("initWithFrame:")]
        public EldelinTextField (CGRect frameRect) : base (frameRect) { }
        public EldelinTextField (nint nativePointer) : base (nativePointer) { }

        /// <summary>
        /// AppKit asks the field class for its cell class; the string must match the Register name
        /// of the cell subclass or the lookup fails.
        /// </summary>
        public static Class CellClass {
            [Export ("cellClass")]
            get { return new Class ("EldelinTextFieldCell"); }
        }
    }

    [Register ("EldelinSecureTextField")]
    public class EldelinSecureTextField : NSSecureTextField
    {
        [Export ("initWithFrame:")]
        public EldelinSecureTextField (CGRect frameRect) : base (frameRect) { }
        public EldelinSecureTextField (nint nativePointer) : base (nativePointer) { }

        public static Class CellClass {
            [Export ("cellClass")]
            get { return new Class ("EldelinSecureTextFieldCell"); }
        }
    }

    // Flipped clip view for the text-area scroll view.
    [Register ("BrooTextAreaClipView")]
    public class BrooTextAreaClipView : NSView
    {
        public BrooTextAreaClipView (CGRect frame) : base (frame) { }
        /// <summary>
        /// Returning true puts y = 0 at the top, so content lays out from the top down.
        /// </summary>
        public override bool IsFlipped { get { return true; } }
    }

    // Routes wheel events between this editor and an optional containing view.
    [Register ("BrooTextAreaScrollView")]
    public class BrooTextAreaScrollView : NSScrollView
    {
        public NSView EdgeTarget;  // receives wheel events the editor passes on

        public BrooTextAreaScrollView (CGRect frame) : base (frame) { }

        public override void ScrollWheel (NSEvent e)
        {
            nfloat position = ContentView.Bounds.Y;
            // Largest scroll offset, clamped at zero: a 500-tall document in a 200-tall view gives
            // 300, a shorter or missing document gives 0.
            nfloat max = NMath.Max (0, (DocumentView?.Frame.Height ?? 0) - ContentView.Bounds.Height);

            // These phases mark the start, end or cancellation of a gesture rather than ongoing
            // movement, and are passed on as a hint.
            bool isWheelHint = (e.Phase & (NSEventPhase.Ended
                                           | NSEventPhase.MayBegin
                                           | NSEventPhase.Cancelled)) != 0;

            var route = TextAreaLogic.RouteEditorWheel
                ((double) e.ScrollingDeltaY, (double) e.ScrollingDeltaX,
                 (double) position, (double) max, isWheelHint);

            // Any route other than Local is forwarded to the containing view.
            if (EdgeTarget != null && route != TextAreaLogic.WheelRoute.Local)
                EdgeTarget.ScrollWheel (e);  // bubble to the containing panel

            // With no EdgeTarget every event scrolls locally; otherwise only a Page route skips
            // local scrolling, so Edge-style routes scroll both.
            if (EdgeTarget == null || route != TextAreaLogic.WheelRoute.Page)
                base.ScrollWheel (e);
        }
    }

    // NSTextView with left inset and Return+Command override.
    [Register ("BrooTextAreaView")]
    public class BrooTextAreaView : NSTextView
    {
        public Action ModReturn;            // called on command+Return
        public nfloat InsetLeft  = 0;
        public nfloat InsetRight = 0;
        public bool SettingMarkedText;      // lets the text-change handler ignore IME composition

        public BrooTextAreaView (CGRect frame) : base (frame) { }

        /// <summary>
        /// Offsets the text horizontally by InsetLeft with no vertical inset.
        /// </summary>
        public override CGPoint TextContainerOrigin {
            get { return new CGPoint (InsetLeft, 0); }
        }

        public override void SetMarkedText (NSObject text, NSRange selectedRange, NSRange replacementRange)
        {
            // The finally block clears the flag even if the base call throws, so later real edits
            // are not ignored.
            SettingMarkedText = true;
            try { base.SetMarkedText (text, selectedRange, replacementRange); }
            finally { SettingMarkedText = false; }
        }

        public override void KeyDown (NSEvent e)
        {
            // Only the Command bit is tested, so Command+Return still triggers when other
            // modifiers are also held.
            if (ModReturn != null && IsReturnKey ((MacOSKeyCode) e.KeyCode)
                                  && (e.ModifierFlags & NSEventModifierMask.CommandKeyMask) != 0) {
                ModReturn ();  // invoke, don't insert newline
                return;
            }
            base.KeyDown (e);
        }

        // Return produces either its own keycode or KeypadEnter depending on
        // where on the keyboard the key was pressed.
        static bool IsReturnKey (MacOSKeyCode key)
        {
            switch (key) {
                case MacOSKeyCode.Enter:
                case MacOSKeyCode.KeyPad_Enter:
                case MacOSKeyCode.Return:
                    return true;
                default:
                    return false;
            }
        }
    }
}
