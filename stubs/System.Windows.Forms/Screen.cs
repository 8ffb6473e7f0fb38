// Stand-in for Windows Forms (not shipped by .NET on Linux): there is no display here, so no
// screen is attached and the primary screen is an empty one; the folder chooser shows nothing and
// is cancelled.
using System.ComponentModel;

namespace System.Windows.Forms
{
    public class Screen
    {
        private Screen(System.Drawing.Rectangle bounds)
        {
            Bounds = bounds;
        }

        public static Screen[] AllScreens { get; } = new Screen[0];

        public static Screen PrimaryScreen { get; } = new Screen(System.Drawing.Rectangle.Empty);

        public static Screen FromControl(Control control) => PrimaryScreen;

        public System.Drawing.Rectangle Bounds { get; }
    }

    public class FolderBrowserDialog : Component
    {
        public string Description { get; set; }

        public string SelectedPath { get; set; }

        public DialogResult ShowDialog() => DialogResult.Cancel;
    }
}
