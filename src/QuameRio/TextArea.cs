using System;
using System.Drawing;

namespace QuameRio
{
    /// <summary>
    /// Holds the style of a textarea widget.
    /// </summary>
    public sealed class TextAreaStyle
    {
        /// <summary>
        /// Background colour of the text area.
        /// </summary>
        public Color Background;
        public Color Text;
        /// <summary>
        /// Font to load, given as a file name rather than a family name.
        /// </summary>
        public string FontFile;
        public float FontSize;
        /// <summary>
        /// Extra space between lines, added to the font's own line height.
        /// </summary>
        public float LineSpacing;
        public TextAreaInset Inset;
    }

    /// <summary>
    /// Exposes additional options to the TextArea widget
    /// </summary>
    public sealed class TextAreaOptions
    {
        public int MaxChars;
        public bool SubmitOnModEnter;
        public bool SpellCheck;
        public bool CapitalizeSentences;
        public bool InnerScroll;
        /// <summary>
        /// Starts at -1, while every other field starts at its zero value.
        /// </summary>
        public int SelectionStart = -1;
        public int SelectionLength;
        /// <summary>
        /// Together with MaxChars, these are plain option values with no checks applied in this
        /// class.
        /// </summary>
        public bool KeepText;
        public bool Unseen;
    }
}
