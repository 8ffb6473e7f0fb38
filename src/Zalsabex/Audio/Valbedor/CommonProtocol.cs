using System.Net.Sockets;
using Base;
using Eldelin;

namespace Zalsabex.Audio.Valbedor;

public class CommonProtocol : LineBasedProtocol {
	public event PingFailedDelegate PingFailed;
	public delegate void PingFailedDelegate();
	public event TerminateComponentDelegate TerminateComponent;
	public delegate void TerminateComponentDelegate();

	////////////////////////////////////////////////////
	//
	// Constants
	//
	////////////////////////////////////////////////////
	private const int PingTimeMilliseconds = 5000;

	////////////////////////////////////////////////////
	//
	// Ctor
	//
	////////////////////////////////////////////////////
	public CommonProtocol( Socket sock, bool ownssocket ) : base(sock, ownssocket) {}
	protected override bool RequestSilenceTrace( string line )
	{
		// Pings are sent every few seconds and would flood the trace.
		if (line.StartsWith('p'))
			return true;
		else
			return base.RequestSilenceTrace(line);
	}
	protected override bool OnPreDispatchRequest(string rid, string cmd)
	{
		// Pings are answered before normal dispatch, so pongs are not held up behind other queued
		// requests.
		if (ProtocolUtils.Parse("p", out string echoval, cmd)) {
			PreDispatchRespond(rid, true, "o" + echoval);
			return true;
		}
		return false;
	}

	protected override void OnRequestRecieved( string cmd, SendResponseDelegate responder )
	{
		if (ProtocolUtils.Parse("p", out string echoval, cmd)) {
			// ping
			responder("o" + echoval, true, false);
			return;
		}

		if (ProtocolUtils.Parse("x", cmd)) {
			// Gracefully close connection, the other end is done.
			// We don't do this (L) as the other end will try and reconnect
			// We do it if the other end closes its connection (HQP)
			// Like how we don't close the zones on the network (L) but do on the HQP.
			responder( "ack", true, false );
			// The ack is flushed before closing so the remote end receives it.
			WaitForWritesToFlush();
			Close();
			return;
		}
		
		if (ProtocolUtils.Parse("q", cmd)) {
			responder("ack", true, false);
			WaitForWritesToFlush();
			TerminateComponent?.Invoke();
			return;
		}

		base.OnRequestRecieved( cmd, responder );
	}

	protected override void OnStart()
	{
		// Only the first ping is scheduled here, and each one reschedules the next until the
		// object is disposed.
		CallingThread.Current.AddOneShotTimer(PingTimeMilliseconds, _Ping);
		base.OnStart();
	}
	private void _Ping()
	{
		// The timeout equals the ping interval, so each ping's deadline comes up just as the next
		// ping is sent.
		Ping(PingTimeMilliseconds);
		if (!IsDisposed)
			CallingThread.Current.AddOneShotTimer(PingTimeMilliseconds, _Ping);
	}

	protected override void OnDispose()
	{
		base.OnDispose();
	}

	// Tells the remote that we'd like to gracefully close the connection.
	public void CloseConnection(Thunk done)
	{
		SendRequest("x", (res, isf) => {
			// done is called only on the final response, so it may never run if the connection
			// drops first.
			if (isf)
				done();
		});
	}
	public void Ping(int timeout_ms)
	{
		if (IsDisposed)
			return;

		// Send ping
		bool gotpong = false;
		SendRequest("p", true, (c,isf) => {
			if (c.StartsWith('o'))
				gotpong = true;
			else
				Debug.WriteWarning("Invalid ping response: " + c);
		});

		// In a while, if the ping didn't come back, bad scene.
		var thenow = DateTime.Now;
		// The flag is shared with the response callback. A pong that arrives after the timeout
		// still counts as lost, and the connection is closed.
		CallingThread.Current.AddOneShotTimer(timeout_ms, () => {
			var now = DateTime.Now;

			if (!gotpong && !IsDisposed) {
				Debug.WriteWarning("[ping to [" + RemoteEndPoint + "] timed out in " + GetType().Name + " after " + (now-thenow).TotalMilliseconds +
					"ms --check the remote end]");
				PingFailed?.Invoke();
				Close();
			}
		});
	}
}
