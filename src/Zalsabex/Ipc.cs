/*
 * Thin static front for the platform's IPC: it sends a string to a named endpoint, or starts a
 * named server with a message callback and returns it as an IDisposable.
 */
using System;
using Zalsabex;

namespace Zalsabex {
	public class IPC {
		public delegate void MessageHandler(string message);

		public static bool SendMessage(string ipc_id, string message)
		{
			return PlatformToolsAccess.Ipc.SendMessage(ipc_id, message);
		}

		public static IDisposable CreateServer(string ipc_id, MessageHandler cb)
		{
			return PlatformToolsAccess.Ipc.CreateServer(ipc_id, cb);
		}
	}
}
