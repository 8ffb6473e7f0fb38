// Stand-in for Windows Forms (not shipped by .NET on Linux): the clipboard. This machine has no
// Windows clipboard; the text is held for the process, so what is set can be read back.
namespace System.Windows.Forms
{
    public static class Clipboard
    {
        static readonly object _lock = new object();
        static string _text = "";

        public static void SetText(string text)
        {
            // Windows Forms refuses null and empty text.
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException(nameof(text));
            lock (_lock)
                _text = text;
        }

        public static string GetText()
        {
            lock (_lock)
                return _text;
        }
    }
}
