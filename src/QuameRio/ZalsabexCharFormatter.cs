/*
 * Formats text for AppKit controls by collapsing every run of tabs, carriage returns, newlines and
 * spaces into one space. When a positive maximum length is set, it also cuts the result to that
 * many characters. Display, live editing and final parsing all pass text through the same shared
 * whitespace helper, so each path yields single-line text.
 */
using System;
using System.Text.RegularExpressions;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace QuameRio
{
    [Register ("ZalsabexCharFormatter")]
    public class ZalsabexCharFormatter : NSFormatter
    {
        /// <summary>
        /// Maximum character count; zero or below means no limit.
        /// </summary>
        private int length;

        public ZalsabexCharFormatter (IntPtr nativePointer) : base (nativePointer)
        {
        }

        public int MaxLength {
            get { return(length); }
            set { length = value; }
        }

        [Export ("init")]
        public ZalsabexCharFormatter () : this (0)
        {
        }

        [Export ("initWithLength:")]
        public ZalsabexCharFormatter (int aLength)
        {
            length = aLength;
        }

        public override string StringFor (NSObject anObject)
        {
            // Null shows as empty and other non-string objects use ToString; a string is cleaned
            // and cut, so with a limit of 5 the text a, two tabs, bc, two spaces, defg becomes "a
            // bc defg" and then "a bc ".
            if (anObject == null) 
                return("");
            else if (anObject.ClassHandle == Class.GetHandle ("NSString")) {
                string s = _FixString ((NSString)anObject);
                if (length > 0 && s != null && s.Length > length)
                {
                        s = s.Substring (0, length);
                }
                return(s);
            }
            else
                return(anObject.ToString());
            }

        [Export ("isPartialStringValid:proposedSelectedRange:originalString:originalSelectedRange:errorDescription:")]
        public bool IsPartialStringValid (ref NSString partialString, ref NSRange proposedRange, NSString origString, 
                                         NSRange origSel, ref NSString error)
        {
            string s = _FixString ((string)partialString);

            // Returning false with a replaced partialString makes AppKit show the cleaned text
            // instead of the typed text.
            if (length <= 0 || s.Length <= length) {
                partialString = new NSString (s);
                return(false);
            }

            // When the cleaned text is too long, the selection goes back to where it was before
            // the edit.
            proposedRange = origSel;
            s = s.Substring (0, length);
            partialString = new NSString (s);

            return(false);
        }

        [Export ("getObjectValue:forString:errorDescription:")]
        public bool ObjectValueForStringWithErrorDescription (ref NSObject anObject, NSString aString,
                                                             IntPtr errorDescription)
        {
            anObject = new NSString (_FixString ((string)aString));
            return(true);
        }

        [Export ("attributedStringForObjectValue:withDefaultAttributes:")]
        public NSAttributedString AttributedString (NSObject obj, NSDictionary attributes)
        {
            return(null);
        }

        private static Regex __fixstringregext;
        private static string _FixString (string s)
        {
            // The regex is built on first use and reused afterwards.
            if (__fixstringregext == null)
                __fixstringregext = new Regex ("[\\t\\r\\n ]+");

            return(__fixstringregext.Replace (s, " "));
        }

    }

}
