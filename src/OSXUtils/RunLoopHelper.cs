using System;
using System.Threading;

namespace OSXUtils
{
    /// <summary>
    /// Helper methods related to <see href="https://developer.apple.com/documentation/corefoundation/crunloopref">CFRunLoopRef</see>
    /// </summary>
    public static class RunLoopHelper
    {
	/// <summary>
	/// If your application uses the native runloop for the main thread then you should set this property to <c>true</c> in your t_main_mac.cs, otherwise you should leave it as <c>false</c>
	/// </summary>
	public static bool ApplicationWillSpinMainRunLoop = false;

	static object _lock = new object();
	static IntPtr _runloop = IntPtr.Zero;

	/// <summary>
	/// Returns a <see href="https://developer.apple.com/documentation/corefoundation/crunloopref">CFRunLoopRef</see> to spin on.
	/// </summary>
	/// <returns>A <see href="https://developer.apple.com/documentation/corefoundation/crunloopref">CFRunLoopRef</see> object</returns>
	public static IntPtr GetRunLoop ()
	{
	    // When the app spins the main run loop itself, that loop is handed out and no helper
	    // thread is started.
	    if (ApplicationWillSpinMainRunLoop)
		return CoreFoundation.CFRunLoopGetMain ();
	    // Get's a runloop we can work with off the main thread, but ensures only one exists.

	    if (_runloop == IntPtr.Zero)
	    {
		// Double-checked locking ensures that only one background run-loop thread is ever created,
		// even when several threads call this at once.
		lock (_lock)
		{
		    // Double-dog-checking
		    if (_runloop == IntPtr.Zero)
		    {
			var mre = new ManualResetEvent (false);
			new Thread (() =>
			{
			    // The run loop must be fetched on the new thread, because CFRunLoopGetCurrent
			    // returns the run loop of the calling thread.
			    _runloop = CoreFoundation.CFRunLoopGetCurrent ();
			    mre.Set ();
			    while (true)
			    {
				// CFRunLoopRun returns when the loop has no sources, so it is restarted after a
				// 500 ms pause rather than letting the thread end.
				CoreFoundation.CFRunLoopRun ();
				Thread.Sleep (500);
			    }
			})
			{
			    // As a background thread it does not keep the process alive at exit.
			    IsBackground = true
			}.Start ();

			// The caller blocks until _runloop has been assigned, so it never gets IntPtr.Zero
			// back from the first call.
			mre.WaitOne (); // Ensure it's started
		    }
		}
	    }
	    return _runloop;
	}

    }
}
