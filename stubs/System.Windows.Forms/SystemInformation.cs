// Stand-in for Windows Forms (not shipped by .NET on Linux): system facts the project reads.
// Power comes from Linux's power-supply class when present; a host without one reads as online.
using System.Drawing;
using System.IO;

namespace System.Windows.Forms
{
    public enum PowerLineStatus
    {
        Offline = 0,
        Online = 1,
        Unknown = 255,
    }

    public class PowerStatus
    {
        internal PowerStatus()
        {
        }

        public PowerLineStatus PowerLineStatus
        {
            get
            {
                const string supplies = "/sys/class/power_supply";
                if (!Directory.Exists(supplies))
                {
                    return PowerLineStatus.Online;
                }
                bool sawMains = false;
                foreach (var dir in Directory.GetDirectories(supplies))
                {
                    string type = ReadTrimmed(Path.Combine(dir, "type"));
                    if (type != "Mains")
                    {
                        continue;
                    }
                    sawMains = true;
                    if (ReadTrimmed(Path.Combine(dir, "online")) == "1")
                    {
                        return PowerLineStatus.Online;
                    }
                }
                return sawMains ? PowerLineStatus.Offline : PowerLineStatus.Online;
            }
        }

        private static string ReadTrimmed(string path)
        {
            try
            {
                return File.ReadAllText(path).Trim();
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }

    public static class SystemInformation
    {
        public static PowerStatus PowerStatus { get; } = new PowerStatus();

        /// <summary>
        /// Always 16 by 16 here, where Windows Forms gives the system's small-icon metric, which
        /// grows with display scaling.
        /// </summary>
        public static Size SmallIconSize => new Size(16, 16);

        /// <summary>
        /// Always 3 here, where Windows Forms returns the user's wheel setting, which is 3 by
        /// default.
        /// </summary>
        public static int MouseWheelScrollLines => 3;
    }

    /// <summary>
    /// A window message, as handed to a window procedure.
    /// </summary>
    public struct Message
    {
        public IntPtr HWnd { get; set; }

        public int Msg { get; set; }

        public IntPtr WParam { get; set; }

        public IntPtr LParam { get; set; }

        public IntPtr Result { get; set; }
    }
}
