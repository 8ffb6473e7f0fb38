/*
 * Supplies a window that can take keyboard focus without becoming the main window. It also
 * supplies a text view delegate that forwards change, selection, end-of-editing, command and
 * edit-approval callbacks to a BrooOpenGLView owner, which decides the outcome of commands and
 * edits.
 */
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

using Zalsabex.Interop;
using Zalsabex.Logging;
using Zalsabex;
using CoreFoundation;

namespace QuameRio
{
    internal class API
    {
        public API() 
        {
        }
    }

    internal class WebViewChildWindow : NSWindow {
        public int BrooZ = 0;
        
        public WebViewChildWindow (CGRect contentRect, NSWindowStyle style, NSBackingStore backing, bool defer) : base(contentRect, style, backing, defer)
        {
        }   

        public override bool CanBecomeKeyWindow => true;
        public override bool CanBecomeMainWindow => false;
    }

    internal sealed class BrooTextAreaDelegate : NSTextViewDelegate
    {
        private readonly BrooOpenGLView _owner;
        /// <summary>
        /// One undo manager per delegate, handed to the text view so its undo history stays with
        /// this delegate.
        /// </summary>
        public readonly NSUndoManager Undo = new NSUndoManager();

        public BrooTextAreaDelegate(BrooOpenGLView owner)   
        {
            _owner = owner;
        }

        public override void TextDidChange(NSNotification n)
        {
            _owner.TextAreaChanged();
        }

        public override void DidChangeSelection(NSNotification n)
        {
            _owner.TextAreaSelectionChanged(false);
        }

        public override void TextDidEndEditing(NSNotification n)
        {
            _owner.TextAreaReportEnd(TextAreaEndReason.Blur, false);
        }

        public override NSUndoManager GetUndoManager(NSTextView view)
        {
            return Undo;
        }

        /// <summary>
        /// The owner's answer is returned as is; true tells the text view the command was handled.
        /// </summary>
        public override bool DoCommandBySelector(NSTextView view, Selector sel)
        {
            return _owner.TextAreaCommand(sel);
        }

        /// <summary>
        /// Returning false from the owner rejects the replacement of that range.
        /// </summary>
        public override bool ShouldChangeTextInRange(NSTextView view, NSRange range, string replacement)
        {
            return _owner.TextAreaShouldChange(range, replacement);   
        }
    }
}
