using System;
using System.Collections.Generic;
using Zalsabex.Moo;

namespace Zalsabex
{
	/// <summary>
	/// The commands a remote support channel answers, by name.
	/// </summary>
	public sealed class RemoteSupportCommands
	{
		public static readonly RemoteSupportCommands Instance = new RemoteSupportCommands();

		public sealed class Command
		{
			public Command(Action<MooRequestContext, MooMessage> action)
			{
				Action = action;
			}

			/// <summary>
			/// Answers the request through the context.
			/// </summary>
			public Action<MooRequestContext, MooMessage> Action { get; }
		}

		private readonly Dictionary<string, Command> _commands = new Dictionary<string, Command>();

		/// <summary>
		/// Null for a name no command has.
		/// </summary>
		public Command Get(string name)
		{
			lock (_commands) {
				return _commands.TryGetValue(name, out var cmd) ? cmd : null;
			}
		}
	}
}
