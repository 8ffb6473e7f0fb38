namespace Zalsabex;

/// <summary>
/// Both methods only register intent; the actual start happens after shutdown completes.
/// </summary>
public interface IRestart
{
    /// <summary>
    /// Register to have the entire process restarted once we are shut down.
    /// </summary>
    /// <param name="forceKillOnTimeout">Whether to force the process to end if shutdown times out.</param>
    /// <param name="args">Arguments to pass to the restarted app like `"--console"`</param>
    void RestartAppAfterShutdown(bool forceKillOnTimeout, string[] args);

    /// <summary>
    /// Register a specific app to be started once we are shut down.
    /// </summary>
    /// <param name="args">Arguments describing the app to start.</param>
    void StartSpecificAppAfterShutdown(string[] args);

}

/// <summary>
/// Platform contract for locating and launching a Zalsabex Server alongside this app.
/// </summary>
public interface IVelneNiaRunner
{
    /// <summary>
    /// Try to find the production server executable and the appliance executable.
    /// Set the path to null if it is not found.
    /// </summary>
    bool TryGetServerPaths(out string prodVelneNiaPath, out string applianceExecutable);

    /// <summary>
    /// True if we recently requested a launch of a Zalsabex Server, this can be used
    /// to show something special on boot that makes it obvious Zalsabex is trying to launch.
    /// </summary>
    bool LaunchRecentlyRequested { get; }

    /// <summary>
    /// Call when you are cancelling the plan to start an app or exiting on a failure.
    /// </summary>
    void ForgetPendingLaunch();

    /// <summary>
    /// Try to start the production server at the given path.
    /// </summary>
    /// <param name="path">Path of the server to start.</param>
    /// <param name="isDev">Is the caller in development mode?</param>
    /// <returns></returns>
    bool? TryStartProduction(string path, bool isDev);
}
