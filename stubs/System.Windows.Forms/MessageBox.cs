// Stand-in for Windows Forms (not shipped by .NET on Linux): a message box has no screen here,
// so its text goes to standard error and the default button is the answer.
namespace System.Windows.Forms
{
    public enum DialogResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
    }

    public enum MessageBoxButtons
    {
        OK = 0,
        OKCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5,
    }

    public enum MessageBoxIcon
    {
        None = 0,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64,
    }

    public static class MessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            => Show(null, text, caption, buttons, icon);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Console.Error.WriteLine(caption + ": " + text);
            return buttons switch
            {
                MessageBoxButtons.AbortRetryIgnore => DialogResult.Abort,
                MessageBoxButtons.YesNoCancel or MessageBoxButtons.YesNo => DialogResult.Yes,
                MessageBoxButtons.RetryCancel => DialogResult.Retry,
                _ => DialogResult.OK,
            };
        }
    }
}
