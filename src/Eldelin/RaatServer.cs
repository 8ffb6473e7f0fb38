/*
 * Connects to a raatserver on the loopback refcount port, or starts one and waits for it to open
 * that port. It then blocks on a one-byte read, so the connection is held until the server closes
 * it. RefCountPort picks the port from the app name modifier, a command-line value, or a random
 * port cached in _port. A started child is told that cached port, so both sides agree. Exceptions
 * from connecting or starting are caught here and logged as warnings.
 */
using System.Net.Sockets;

namespace Eldelin;

public static class RAATServer
{
	public static readonly Guid ZalsabexServiceId = new("d7634b85-8190-470f-aa51-6cb5538dc1b9");
	public static readonly Guid ServiceId = ZalsabexServiceId;

	/// <summary>
	/// Set only by the command-line or random branches of RefCountPort, and forwarded to a started
	/// child only when set.
	/// </summary>
	private static int? _port;

	public static int RefCountPort
	{
		get
		{
			if ( string.IsNullOrEmpty( Zalsabex.AppEnvironment.AppNameModifier ) )
			{
				return 9004; 
			}

			if (Zalsabex.AppEnvironment.AppNameModifier == "-dev")
			{
				return 9005;
			}

			if (Zalsabex.AppEnvironment.AppNameModifier == "-dsd2")
			{
				return 9999;
			}

			if (Zalsabex.CommandLine.Get("refcountport") != null)
			{
				_port = int.Parse(Zalsabex.CommandLine.Get("refcountport")!);
				return _port.Value;
			}

			if (!_port.HasValue)
			{
				// Chosen once and cached, so later reads, including the readiness wait after
				// starting, use the same port.
				_port = 10000 + Utils.Random.Next(20000); 
			}

			return _port.Value;
		}
	}

	public static void ConnectOrStartAndWaitForExit(string path, string args, Action<RAATStartStatus> status, out Base.ChildProcess? p)
	{
		p = null;

		Debug.WriteInfo("ConnectOrStartAndWaitForExit RAATServer, path: {0}", path);

		try
		{
			try
			{
				Debug.WriteInfo("ConnectOrStartAndWaitForExit RAATServer: Try to connect to existing raatserver");

				using (var t = new TcpClient("127.0.0.1", RefCountPort))
				{
					var s = t.GetStream();

					status?.Invoke( RAATStartStatus.Connected );
					// Blocks until the server sends a byte or closes the stream, which is what
					// holds the reference.
					s.ReadByte();
				}
			}
			catch // communication error, assume no RAATServer is running
			{
				Debug.WriteInfo("ConnectOrStartAndWaitForExit RAATServer: Failed to connect to existing raatserver, let's start one");

				p = new Base.ChildProcess();
				p.StartInfo.FileName = path;
				if ( ServiceId != ZalsabexServiceId )
				{
					args += " -serviceid=" + ServiceId;
				}

				if ( !string.IsNullOrEmpty( Zalsabex.AppEnvironment.AppNameModifier ))
				{
					// AsSpan(1) drops the modifier's first character, so "-dev" becomes "
					// -app=dev".
					args += string.Concat(" -app=", Zalsabex.AppEnvironment.AppNameModifier.AsSpan(1));
				}

				// The fixed ports 9004, 9005 and 9999 never set _port, so they are not passed on.
				if (_port.HasValue)
				{
					args += " -refcountport=" + _port;
				}

				if (Debug.IsLogToConsole || Debug.IsColorConsole)
				{
					if (Debug.IsLogToConsole)
					{
						args += " -logtoconsole";
					}
					if (Debug.IsColorConsole)
					{
						args += " -colorconsole";
					}
				}


				p.StartInfo.EnableProcessReaper = false;
				p.StartInfo.Arguments = args; 
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.CreateNoWindow = true;

				p.Start();

				// Wait for the started raatserver to open its refcount port; if it never does,
				// ConnectOrStopChild stops it and logs why.
				using (var client = Zalsabex.RaatServerReadiness.ConnectOrStopChild(
					RefCountPort,
					new StartedChildProcess(p),
					msg => Base.Log.WriteWarning("{0}", msg)))
				{
					if (client == null)
					{
						// Already reported by ConnectOrStopChild, with its reason attached.
						p = null;
						// ConnectOrStopChild has already killed and disposed the process, so the
						// caller gets null rather than a released handle.
						return;
					}

					status?.Invoke( RAATStartStatus.Started );

					// Hold the reference until raatserver goes away.
					client.GetStream().ReadByte();
				}
			}
		}
		catch (Exception ex)
		{
			Base.Log.WriteWarning("exception starting raatserver: {0}", ex);
		}
	}

	/// <summary>
	/// Hands a started child process to <see cref="Zalsabex.RaatServerReadiness"/>.
	/// </summary>
	private sealed class StartedChildProcess : Zalsabex.RaatServerReadiness.IStartedChild
	{
		readonly Base.ChildProcess _p;

		public StartedChildProcess(Base.ChildProcess p)
		{
			_p = p;
		}

		/// <summary>
		/// Each member forwards to the wrapped ChildProcess.
		/// </summary>
		public bool HasExited => _p.HasExited;

		public void Kill() => _p.Kill();

		public void Dispose() => _p.Dispose();
	}
}

public enum RAATStartStatus
{
	Connected,
	Started,
}
