// Stand-in for the Windows API Code Pack's taskbar classes: the Windows shell taskbar is a host
// this machine lacks, so IsPlatformSupported is false and a jump list only keeps its tasks.
using System.Collections.Generic;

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
            Path = pathValue;
            Title = titleValue;
        }

        public string Path { get; set; }
        public string Title { get; set; }
        public string Arguments { get; set; }
    }

    public class JumpList
    {
        private readonly List<JumpListTask> _userTasks = new List<JumpListTask>();

        public static JumpList CreateJumpList() => new JumpList();

        public void AddUserTasks(params JumpListTask[] tasks) => _userTasks.AddRange(tasks);

        // No shell to publish the list to.
        public void Refresh() { }
    }
}
