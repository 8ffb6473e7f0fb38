using System;
using System.Drawing;

namespace QuameRio
{
    /// <summary>Space between a text area's edges and its text, in logical units.</summary>
    public struct TextAreaInset
    {
        public float Left;
        public float Top;
        public float Right;
    }

    /// <summary>A window that can show a native multi-line text editor over the rendered UI.</summary>
    public interface INativeTextAreaWindow
    {
        bool TextAreaSupported { get; }

        /// <summary>Height of the on-screen keyboard covering the window, 0 when none is shown.</summary>
        float KeyboardHeight { get; }

        event Action KeyboardHeightChanged;

        void ShowTextArea(RectangleF frame, RectangleF clip, string text, PointF? caretAt,
                          TextAreaStyle style, TextAreaOptions options, ITextAreaCallbacks callbacks);

        void ChangeTextArea(RectangleF frame, RectangleF clip, bool visible, bool innerScroll);

        void EndTextArea(TextAreaEndReason reason);

        void HideTextArea();
    }

    /// <summary>What the native editor reports back to the session that opened it.</summary>
    public interface ITextAreaCallbacks
    {
        void TextChanged(string text);

        void SelectionChanged(int start, int length, RectangleF caret, RectangleF startCaret, float scrollY, bool scrolled);

        void ContentHeightChanged(float height);

        void Ended(string text, TextAreaEndReason reason);
    }

    /// <summary>What a TextAreaController tells the widget that hosts it.</summary>
    public interface ITextAreaHost
    {
        void OnTextChanged(string text);

        void OnSelectionReported();

        void OnCaretChanged(RectangleF caret);

        void OnHeightChanged();

        /// <summary><paramref name="text"/> is null when the edit was cancelled.</summary>
        void OnEnded(string text, TextAreaEndReason reason);
    }
}
