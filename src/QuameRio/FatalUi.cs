/*
 * Shows a modal error box titled "Fatal Error" with an OK button, unless
 * HiddenWindow.ShouldSuppressDialog returns true for the text; the second overload parents the box
 * to the given window.
 */
using Zendazo.Runtime;

namespace QuameRio;

internal static class FatalUi
{
    public static void Box(string text) {
        if (HiddenWindow.ShouldSuppressDialog(text))
            return;
        System.Windows.Forms.MessageBox.Show(text, "Fatal Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
    }

    public static void Box(System.Windows.Forms.IWin32Window owner, string text) {
        if (HiddenWindow.ShouldSuppressDialog(text))
            return;
        System.Windows.Forms.MessageBox.Show(owner, text, "Fatal Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
    }
}
