// Stand-in for the Windows API Code Pack's taskbar classes: the Windows shell taskbar is a host
// this machine lacks, so IsPlatformSupported is false and a jump list publishes nothing.

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public sealed class TaskbarManager
    {
        private static readonly TaskbarManager _instance = new TaskbarManager();

        public static bool IsPlatformSupported => false;

        public static TaskbarManager Instance => _instance;

        public string ApplicationId { get; set; }
    }

    public abstract class JumpListTask
    {
    }

    public class JumpListLink : JumpListTask
    {
        public JumpListLink(string pathValue, string titleValue)
        {
        }

        public string Arguments { get; set; }
    }

    public class JumpList
    {
        public static JumpList CreateJumpList() => new JumpList();

        // No shell to publish the list to.
        public void AddUserTasks(params JumpListTask[] tasks) { }

        public void Refresh() { }
    }
}
