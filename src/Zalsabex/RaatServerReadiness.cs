using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex;

/// <summary>
/// Waiting for raatserver to come up on its refcount port.
///
/// Knowing why a connect failed. "Connection refused" means raatserver is not listening
/// yet and it is worth going around again. Anything else is a fault of this machine, so we
/// record the last such error and hand it back with the failure message.
///
/// A child we started that dies before opening the port ends the wait early, and a child
/// whose port never opened is stopped and its handle released.
/// </summary>
public static class RaatServerReadiness
{
	/// <summary>
	/// How long to wait for raatserver to open the port.
	/// </summary>
	public const int DefaultTimeoutMs = 60000;

	/// <summary>How often to try while we wait.</summary>
	public const int DefaultPollIntervalMs = 250;

	/// <summary>
	/// Waits for the refcount port to open.
	/// </summary>
	public static TcpClient? WaitForRefCountPort(int port, Func<bool>? childhasexited, int timeoutms = DefaultTimeoutMs, int pollintervalms = DefaultPollIntervalMs)
	{
		return WaitForRefCountPort(port, childhasexited, timeoutms, pollintervalms, out _);
	}

	/// <summary>
	/// Waits for the refcount port to open, and says what the last connection attempt failed with.
	///
	/// childhasexited is how we find out a child we started died. Pass null when there is none,
	/// and then there is only the timeout to give up on.
	///
	/// Returns the connected client, or null when we gave up on waiting.
	/// </summary>
	/// <param name="port">The refcount port to wait for.</param>
	/// <param name="childhasexited">Says whether the child we started has exited, or null.</param>
	/// <param name="timeoutms">How long to wait in all.</param>
	/// <param name="pollintervalms">How long each attempt may take, and how long to pause between attempts.</param>
	/// <param name="lastlocalfault">The last error that was not a refusal, or Success.</param>
	/// <param name="connect">Makes one connection attempt; null for a loopback connect.</param>
	public static TcpClient? WaitForRefCountPort(int port, Func<bool>? childhasexited, int timeoutms, int pollintervalms, out SocketError lastlocalfault, Func<int, TcpClient>? connect = null)
	{
		lastlocalfault = SocketError.Success;

		// The default connect gets one poll interval to finish, so with the defaults each attempt
		// takes at most 250 ms before counting as a timeout.
		connect ??= new Func<int, TcpClient>(p => ConnectWithin(p, pollintervalms));

		var startedat = Environment.TickCount64;

		while (true)
		{
			try
			{
				return connect(port);
			}
			catch (SocketException ex)
			{
				// refused is what up-but-not-listening looks like, and it is the
				// one answer that means "try again".
				// Anything else - no route, no network, a firewall - is a fault on this machine.
				lastlocalfault = ex.SocketErrorCode == SocketError.ConnectionRefused
					? SocketError.Success
					: ex.SocketErrorCode;
			}

			// A child that has died will never open the port, and going around again
			// just makes us wait out the rest of the timeout for nothing.
			if (childhasexited != null && Exited(childhasexited))
				return null;

			// The deadline is checked only after a failed attempt, so the total wait can overrun
			// timeoutms by up to one attempt plus one pause. With the defaults, the wait stops
			// after about 60 seconds and is always over by 60.5 seconds at the latest.
			if (Environment.TickCount64 - startedat >= timeoutms)
				return null;

			// The pause comes on top of the attempt itself, so a slow attempt and its pause can
			// together take twice pollintervalms.
			Thread.Sleep(pollintervalms);
		}
	}

	static TcpClient ConnectWithin(int port, int timeoutms)
	{
		var client = new TcpClient();
		Task task;

		try
		{
			task = client.ConnectAsync(System.Net.IPAddress.Loopback, port);

			// When the task finishes in time, Wait rethrows any fault as an AggregateException.
			// Only a finished connect comes back as a client.
			if (task.Wait(timeoutms))
				return client;
		}
		catch (AggregateException ex)
		{
			client.Dispose();
			// The inner SocketException is rethrown so the wait loop can read its SocketErrorCode.
			// Without this, the loop would see a bare AggregateException, which it does not catch.
			if (ex.InnerException != null)
				throw ex.InnerException;
			throw;
		}
		catch
		{
			client.Dispose();
			throw;
		}

		// This is the timeout path. The client is disposed while the connect may still be pending.
		client.Dispose();

		// We have stopped waiting for this connect, so its task is no longer anyone's.
		// If it goes on to fault, observe the exception ourselves.
		task.ContinueWith(
			static t => GC.KeepAlive(t.Exception),
			TaskContinuationOptions.OnlyOnFaulted);

		// A timeout is reported as a SocketException, so the loop treats it as a local fault
		// rather than a refusal.
		throw new SocketException((int)SocketError.TimedOut);
	}

	static bool Exited(Func<bool> childhasexited)
	{
		try
		{
			return childhasexited();
		}
		catch
		{
			// If we cannot ask the child whether it has died, then we cannot conclude
			// that it has, so we have to wait out the timeout after all.
			return false;
		}
	}

	/// <summary>
	/// Waits for the refcount port of a child we started; when it never opens, stops the child
	/// and reports why through warn.
	///
	/// Returns the connected client, or null when we gave up on waiting.
	/// </summary>
	public static TcpClient? ConnectOrStopChild(int port, IStartedChild? child, Action<string>? warn, int timeoutms = DefaultTimeoutMs, int pollintervalms = DefaultPollIntervalMs, Func<int, TcpClient>? connect = null)
	{
		var lastlocalfault = SocketError.Success;
		TcpClient? client = null;

		try
		{
			// Any exception thrown here skips the assignment and leaves client null, so the
			// finally block still stops the child.
			client = WaitForRefCountPort(port, child == null ? null : new Func<bool>(() => child.HasExited), timeoutms, pollintervalms, out lastlocalfault, connect);
			return client;
		}
		finally
		{
			// Only a failed wait stops the child. Once a client is connected, the child is left
			// running.
			if (client == null)
				StopChildAndWarn(port, child, warn, lastlocalfault);
		}
	}

	static void StopChildAndWarn(int port, IStartedChild? child, Action<string>? warn, SocketError lastlocalfault)
	{
		Exception? killfailure = null;
		// This stays NotAttempted only when child is null.
		var stopped = ChildStopResult.NotAttempted;
		// This is sampled before Kill, which would otherwise always make the child look exited. It
		// tells a child that died by itself apart from one we stopped.
		var childexited = child != null && Exited(() => child.HasExited);

		if (child != null)
		{
			try
			{
				child.Kill();
				stopped = ChildStopResult.Stopped;
			}
			catch (Exception ex)
			{
				// We only want the reason kept.
				killfailure = ex;
				stopped = ChildStopResult.KillFailed;
			}

			// Release our .NET wrapper around the process whatever the kill did.
			try
			{
				child.Dispose();
			}
			catch
			{
				// Releasing what we meant to stop is not worth losing the message below over.
			}
		}

		if (warn != null)
		{
			try
			{
				warn(GiveUpMessage(port, lastlocalfault, stopped, killfailure, childexited));
			}
			catch
			{
				// A log that cannot be written to is not worth dying over.
			}
		}
	}

	/// <summary>
	/// The message for raatserver never opening its port.
	///
	/// It is what somebody reads in a log to find out a machine is broken.
	/// </summary>
	public static string GiveUpMessage(int port, SocketError lastlocalfault, ChildStopResult stopped = ChildStopResult.Stopped, Exception? killfailure = null, bool childexited = false)
	{
		var message = childexited
			? $"raatserver exited during startup without answering on refcount port {port}"
			: $"raatserver did not answer on refcount port {port} after starting it";

		// The "_" arm covers values cast from integers outside the enum, which add nothing to the
		// message.
		message += stopped switch
		{
			ChildStopResult.Stopped => childexited ? "; released our handle on it" : "; stopped it",
			ChildStopResult.KillFailed => "; and the kill failed (" + (killfailure?.GetType().Name ?? "reason unrecorded") + ")" + (childexited ? ", though it had already exited" : ", so it may still be running"),
			ChildStopResult.NotAttempted => "; no handle to stop it with",
			_ => ""
		};

		// Success means every failure was a refusal or there was never a failure, so no local
		// fault is mentioned.
		if (lastlocalfault != SocketError.Success)
			message += $" (the last connect failed with {lastlocalfault}, which is a fault on this machine rather than an answer from raatserver)";

		return message;
	}

	/// <summary>
	/// What ConnectOrStopChild did with a child whose port never opened.
	/// </summary>
	public enum ChildStopResult
	{
		/// <summary>
		/// There was no child to stop.
		/// </summary>
		NotAttempted,
		/// <summary>
		/// The kill went through.
		/// </summary>
		Stopped,
		/// <summary>
		/// The kill threw. The child may still be running.
		/// </summary>
		KillFailed
	}

	/// <summary>
	/// The seam between what we do with a child we start and the platform that starts one.
	/// </summary>
	public interface IStartedChild
	{
		/// <summary>
		/// Whether it has died.
		/// </summary>
		bool HasExited { get; }

		/// <summary>
		/// Asks it to stop.
		/// </summary>
		void Kill();

		/// <summary>
		/// Releases the .NET wrapper around the OS process handle.
		///
		/// Distinct from Kill: Kill stops the child, and Dispose stops nothing.
		/// </summary>
		void Dispose();
	}
}
