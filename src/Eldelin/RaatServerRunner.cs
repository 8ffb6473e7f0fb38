namespace Eldelin;

public static class RaatServerRunner
{
	/// <summary>
	/// These are tried as candidate names for the server executable across platform layouts. The
	/// second argument to PathForResource is passed as false.
	/// </summary>
	static readonly string[] _raatserverpaths =
	{
		"RAATServer",
		"RAATServer.app/Contents/MacOS/RAATServer",
		"../../RAATServer.app/Contents/MacOS/RAATServer",
		"RAATServer.exe"
	};

	static void RunThread()
	{
		// This loop never ends. Each pass either joins a running server or starts one, and it
		// returns only when that server goes away or the attempt fails.
		while (true)
		{
			try
			{
				Base.Log.WriteInfo("[raatserver] [runner] Start or Connect...");

				var raatserverexe = Zalsabex.AppEnvironment.PathForResource(_raatserverpaths, false);

				Base.Log.WriteInfo("[raatserver] [runner] Start or Connect... {0}", raatserverexe);

				RAATServer.ConnectOrStartAndWaitForExit(raatserverexe, "", status => Base.Log.WriteInfo("[raatserver] [runner] Status: {0}", status), out var p);
			}
			catch (Exception ex)
			{
				Base.Log.WriteException("[raatserver] [runner]", ex);
			}

			// If we got here... RaatServer has exited somehow, but then the connecting process(es)
			// will just crash, exit too, and then more processes will start, time to throttle a bit.
			Thread.Sleep(500 + Utils.Random.Next(2000));
		}
	}

	public static void Go()
	{
		// It runs as a background thread so it does not keep the process alive at exit.
		var t = new Thread(RunThread) { IsBackground = true };

		t.Start();
	}
}
