using System;
using System.Drawing;

namespace QuameRio
{
    /// <summary>
    /// The state a native text editor session keeps: the editor's geometry and its session, the
    /// reported selection, caret and content height, and the text as last reported. It owns the
    /// native window for the session and relays its reports to the host; the rules themselves
    /// live in <see cref="TextAreaLogic"/>.
    /// </summary>
    public sealed class TextAreaController
    {
        /// <summary>
        /// Receives OnTextChanged, OnSelectionReported, OnCaretChanged, OnHeightChanged and OnEnded
        /// for whichever session is current.
        /// </summary>
        private readonly ITextAreaHost _host;

        // The native window behind the session.
        private INativeTextAreaWindow _window;

        /// <summary>
        /// Null means no session is open. Its identity is the token Session.Current compares, so
        /// callbacks from a replaced or ended session are dropped.
        /// </summary>
        private Session _session;

        private RectangleF _frame, _clip;

        private bool _visible;

        // What has been forwarded to the native side, so Activate's geometry push and
        // UpdateGeometry's may diff against what was actually sent.
        private bool _sentInnerScroll;

        /// <summary>
        /// Set by MeasureHeight and pushed to the native side only by the next UpdateGeometry.
        /// </summary>
        private bool _innerScroll;

        // Where the caret last showed the view, so a report of the same selection does not
        // throw the view back to it again.
        private int _followedStart, _followedLength;

        /// <summary>
        /// The selection bounds as the single source of truth for the caret, the selection, and
        /// selection-dependent accent drawing.
        /// </summary>
        public int SelectionStart { get; private set; } = -1;

        /// <summary>
        /// Always reported together with SelectionStart; -1 start means nothing has been reported
        /// yet.
        /// </summary>
        public int SelectionLength { get; private set; }

        /// <summary>
        /// The selection's start, the anchor end.
        /// </summary>
        public RectangleF StartCaret { get; private set; }

        /// <summary>
        /// How far the text has been scrolled within its box.
        /// </summary>
        public float ScrollY { get; private set; }

        public TextAreaController(ITextAreaHost host) { _host = host; }

        public bool Active { get { return _session != null; } }

        public string LastText { get; private set; }

        /// <summary>
        /// How tall the text runs, and whether any of it has been measured yet. A flag apart
        /// from the figure because 0 is a height like any other.
        /// </summary>
        public float ContentHeight { get; private set; }

        public bool HasContentHeight { get; private set; }

        /// <summary>
        /// The text insertion point, with its line height.
        /// </summary>
        public RectangleF Caret { get; private set; }

        /// <summary>
        /// Starts a session on <paramref name="window"/>. Returns false where the window cannot
        /// host a native editor and unsupported windows are not allowed.
        /// </summary>
        public bool Activate(INativeTextAreaWindow window, RectangleF frame, RectangleF clip, string text, Nullable<PointF> caretAt, TextAreaStyle style, TextAreaOptions options, bool allowUnsupported)
        {
            // && binds tighter than ||, so a null window always fails, and an unsupported one
            // fails only when allowUnsupported is false.
            if (window == null || !window.TextAreaSupported && !allowUnsupported)
            {
                return false;
            }

            // A session that replaces one already open carries the measured state over.
            if (_session == null)
            {
                // A fresh session starts with no measured height, so MeasureHeight falls back to
                // the label height.
                ContentHeight = 0;

                HasContentHeight = false;

                // -1 matches the property's initial value and means no selection is known.
                SelectionStart = -1;

                SelectionLength = 0;

                StartCaret = RectangleF.Empty;

                ScrollY = 0;
            }

            _window = window;

            // The current session takes every event, and the one being replaced is dead afterwards.
            _session = new Session(this);

            // LastText holds normalized text from the start, so End and OnEnded never hand back CR
            // or U+2028 breaks.
            LastText = TextAreaLogic.NormalizeNewlines(text);

            // Forces the first caret report of this session to be followed.
            _followedStart = -1;

            _frame = frame;

            _clip = clip;

            // Occlusion is not known here; the first UpdateGeometry corrects it.
            _visible = !clip.IsEmpty;

            // Records what ShowTextArea received, so UpdateGeometry pushes only when inner scroll
            // really changes.
            _sentInnerScroll = options != null && options.InnerScroll;

            window.ShowTextArea(frame, clip, LastText, caretAt, style, options, _session);

            return true;
        }

        /// <summary>
        /// Called on every frame with the box's frame, the clip its surroundings allow and
        /// whether something covers it. While occluded the editor is hidden, but the session
        /// stays open, so the typed text is still there when nothing covers it any more.
        /// </summary>
        public void UpdateGeometry(RectangleF frame, RectangleF scissor, bool occluded)
        {
            if (_session == null) { return; }

            // An empty intersection hides the editor even when it is not occluded.
            var clip = RectangleF.Intersect(frame, scissor);

            var visible = !clip.IsEmpty && !occluded;

            // Nothing changed since the last push.
            if (frame == _frame && clip == _clip && visible == _visible && _innerScroll == _sentInnerScroll) { return; }

            _frame = frame;

            _clip = clip;

            _visible = visible;

            _sentInnerScroll = _innerScroll;

            // Sent only after the cached values are updated, so a repeat of the same geometry
            // costs nothing.
            _window.ChangeTextArea(frame, clip, visible, _innerScroll);
        }

        /// <summary>
        /// Ends the session because of <paramref name="reason"/>. If the native side has not
        /// already ended it in the meantime, the host is told here; on
        /// <see cref="TextAreaEndReason.Cancel"/> it is given null instead of the text.
        /// </summary>
        public void End(TextAreaEndReason reason)
        {
            // Kept locally because EndTextArea may call Ended synchronously, which clears or
            // replaces _session.
            var session = _session;

            if (session == null) { return; }

            _window.EndTextArea(reason);

            // If the native side already reported the end, or a new session began meanwhile, the
            // host has been told and must not hear it twice.
            if (_session != session) { return; }

            _session = null;

            // Cancel gives null so the host can tell a discarded edit from one that kept its text.
            _host.OnEnded(reason == TextAreaEndReason.Cancel ? null : LastText, reason);
        }

        public void Hide()
        {
            if (_session == null) { return; }

            // Cleared before HideTextArea, so any callback fired while hiding is ignored and the
            // host hears no end.
            _session = null;

            _window.HideTextArea();
        }

        /// <summary>
        /// The field's height: the measured height, or <paramref name="labelHeight"/> until one
        /// is known, clamped to the configured line band, with whether the text then overflows
        /// the box and wants inner scroll. 0 max lines is no ceiling. The inner scroll flag is
        /// forwarded at the next geometry update.
        /// </summary>
        public float MeasureHeight(float lineHeight, int minLines, int maxLines, float labelHeight, out bool innerScroll)
        {
            // While inactive the stored ContentHeight is ignored, because it may belong to an
            // earlier session.
            var measured = Active && HasContentHeight ? ContentHeight : labelHeight;

            var floor = minLines * lineHeight;

            // Max keeps the ceiling at or above the floor. With lineHeight 20, minLines 3 and
            // maxLines 2 the ceiling is 60, not 40.
            var ceiling = maxLines == 0 ? float.MaxValue : Math.Max(minLines, maxLines) * lineHeight;

            // With line 20, min 1, max 5 and a measured 130, the ceiling is 100, the result is 100
            // and inner scroll is on.
            innerScroll = _innerScroll = measured > ceiling;

            return Math.Max(floor, Math.Min(measured, ceiling));
        }

        private void OnTextChanged(string text)
        {
            LastText = TextAreaLogic.NormalizeNewlines(text);

            _host.OnTextChanged(LastText);
        }

        private void OnSelectionChanged(int start, int length, RectangleF caret, RectangleF startCaret, float scrollY, bool scrolled)
        {
            Caret = caret;

            SelectionStart = start;

            SelectionLength = length;

            StartCaret = startCaret;

            ScrollY = scrollY;

            _host.OnSelectionReported();

            // The selection is always stored and reported, but the caret is followed only when it
            // has a height, the user did not scroll, and it differs from the last one followed.
            if (caret.Height <= 0 || scrolled || start == _followedStart && length == _followedLength) { return; }

            _followedStart = start;

            _followedLength = length;

            _host.OnCaretChanged(caret);
        }

        private void OnContentHeightChanged(float height)
        {
            // Changes under one unit are dropped so sub-pixel jitter does not relayout the host.
            // The first report always passes.
            if (HasContentHeight && Math.Abs(height - ContentHeight) < 1) { return; }

            HasContentHeight = true;

            ContentHeight = height;

            // After a height change the caret is followed again.
            _followedStart = -1;

            _host.OnHeightChanged();
        }

        private void OnPlatformEnded(string text, TextAreaEndReason reason)
        {
            // The session is dead whichever way it died; Cancel reports null, every other
            // reason the text as it stood.
            _session = null;

            if (reason == TextAreaEndReason.Cancel)
            {
                _host.OnEnded(null, reason);

                return;
            }

            // A null text from the native side keeps the last reported text.
            LastText = TextAreaLogic.NormalizeNewlines(text) ?? LastText;

            _host.OnEnded(LastText, reason);
        }

        private sealed class Session : ITextAreaCallbacks
        {
            private readonly TextAreaController _owner;

            public Session(TextAreaController owner) { _owner = owner; }

            private bool Current { get { return _owner._session == this; } }

            public void TextChanged(string text) { if (Current) { _owner.OnTextChanged(text); } }

            public void SelectionChanged(int start, int length, RectangleF caret, RectangleF startCaret, float scrollY, bool scrolled) { if (Current) { _owner.OnSelectionChanged(start, length, caret, startCaret, scrollY, scrolled); } }

            public void ContentHeightChanged(float height) { if (Current) { _owner.OnContentHeightChanged(height); } }

            public void Ended(string text, TextAreaEndReason reason) { if (Current) { _owner.OnPlatformEnded(text, reason); } }
        }
    }
}
