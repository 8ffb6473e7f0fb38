using System;
using System.Collections.Generic;

namespace Zalsabex
{
	/// <summary>
	/// The commands a push may name, registered by group and name with a description of their
	/// input.
	/// </summary>
	public sealed class PushCommands
	{
		public static readonly PushCommands Instance = new PushCommands();

		private readonly Dictionary<string, (string Description, Action<Base.JDictionary> Action)> _commands = new Dictionary<string, (string, Action<Base.JDictionary>)>();

		/// <summary>
		/// A later registration under the same group and name replaces the earlier one.
		/// </summary>
		public void Register(string group, string name, string description, Action<Base.JDictionary> action)
		{
			lock (_commands) {
				_commands[group + "/" + name] = (description, action);
			}
		}
	}
}
