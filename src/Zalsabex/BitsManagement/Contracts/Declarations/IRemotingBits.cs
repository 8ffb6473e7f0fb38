/*
 * Declares the broker remoting settings: latency analytics, dead-peer and call timeouts, reaper
 * warnings, two sampling logs, and the choice of history buffer. Both timeouts treat 0 or less as
 * off, and both sampling logs treat 0 as off.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.remoting")]
public interface IRemotingBits : ITypedBitGroup
{
	[Bit("if true, send an analytics event for each call from zalsabex remote to velnenia that reports number of milliseconds between request and response.")]
	bool LatencyAnalyticsEnabled { get => false; }

	/// <summary>
	/// With the default of 30000 ms and a check every five seconds, a silent client is torn down
	/// between 30 and about 35 seconds after its last message; at the slowest keepalive of five
	/// seconds that allows six missed keepalives.
	/// </summary>
	[Bit("How long a remoting client may stay silent before the server treats it as a dead peer and tears down the connection. Tearing down releases the session and the browse results it holds in memory. Clients send a keepalive every one to five seconds, so a long silence means the client crashed or the network dropped and left a half-open socket. A value of 0 or less turns dead-peer detection off, as a rollout safety valve. The check runs every five seconds and reads the value each time.")]
	[Unit("ms")]
	int ServerDeadPeerTimeoutMs { get => 30000; }

	[Bit("[INFERRED] Keep the replay history that a remoting connection resumes from in the old list-based buffer instead of the 16 MiB ring buffer. The source calls the old buffer working but with performance and memory usage problems. It keeps up to about 1 MiB of payload while connected and up to 32 MiB while disconnected, plus per-item overhead. The choice is made when each connection is created, so a change reaches only new connections.")]
	bool UseInefficientHistoryBuffer { get => false; }

	/// <summary>
	/// The default of 300 seconds is five minutes of waiting for a final response.
	/// </summary>
	[Bit("How long the remoting client waits for the final response to a request before it fails the request with a timeout. The server drops the response when a query or page is torn down during a call, and without the reaper the caller waits forever. A value of 0 or less turns off the reaper.")]
	[Unit("s")]
	int CallTimeoutSecs { get => 300; }

	/// <summary>
	/// This counts requests, not seconds, so matching the default of CallTimeoutSecs is only a
	/// numeric match.
	/// </summary>
	[Bit("The number of requests in one reaper pass at which the remoting reaper logs a warning. Each reap is also logged at debug level.")]
	int ReapWarnThreshold { get => 300; }

	/// <summary>
	/// Example: with 100, the log is written on the 100th, 200th and 300th registration.
	/// </summary>
	[Bit("Log the in-flight call count and its high-water mark on each Nth call registration of a remoting connection. A value of 0 turns off the log. Use it on a live or QA core to see if the in-flight calls drain.")]
	int PendingCallsSampleInterval { get => 0; }

	/// <summary>
	/// Example: with 10, and one ping each second, each connection logs about every ten seconds.
	/// </summary>
	[Bit("Log what each remoting connection holds every Nth second. The tick comes from the ping that the client sends each second, so the log continues on a connection that is idle. A value of 0 turns off the log.")]
	int OccupancySampleInterval { get => 0; }
}
