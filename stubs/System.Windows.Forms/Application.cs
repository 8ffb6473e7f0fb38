// Stand-in for Windows Forms (not shipped by .NET on Linux). Run really runs a message loop on
// the calling thread, executing what is posted to its SynchronizationContext until Exit or
// ExitThread.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Forms
{
    public sealed class Application
    {
        private static readonly object Gate = new();
        private static readonly List<WindowsFormsSynchronizationContext> Loops = new();

        private Application()
        {
        }

        public static event ThreadExceptionEventHandler ThreadException;

        public static string ExecutablePath => Environment.ProcessPath;

        public static string StartupPath => AppContext.BaseDirectory;

        public static void EnableVisualStyles()
        {
        }

        public delegate bool MessageLoopCallback();

        /// <summary>
        /// Does nothing: this loop runs until Exit and asks no callback whether to go on.
        /// </summary>
        public static void RegisterMessageLoop(MessageLoopCallback callback)
        {
        }

        public static void Run()
        {
            WindowsFormsSynchronizationContext.InstallIfNeeded().RunLoop();
        }

        /// <summary>
        /// Shows the form and runs the loop until the form is closed.
        /// </summary>
        public static void Run(Form mainForm)
        {
            var context = WindowsFormsSynchronizationContext.InstallIfNeeded();
            mainForm.Closed += (sender, e) => context.RequestExit();
            mainForm.Show();
            context.RunLoop();
        }

        /// <summary>
        /// Ends the message loops of every thread.
        /// </summary>
        public static void Exit()
        {
            lock (Gate)
            {
                foreach (var loop in Loops)
                {
                    loop.RequestExit();
                }
            }
        }

        /// <summary>
        /// Ends the message loop of the calling thread.
        /// </summary>
        public static void ExitThread()
        {
            WindowsFormsSynchronizationContext.InstallIfNeeded().RequestExit();
        }

        internal static void Register(WindowsFormsSynchronizationContext context)
        {
            lock (Gate)
            {
                Loops.Add(context);
            }
        }

        internal static bool OnThreadException(Exception e)
        {
            var handler = ThreadException;
            if (handler is null)
            {
                return false;
            }
            handler(Thread.CurrentThread, new ThreadExceptionEventArgs(e));
            return true;
        }
    }
}
