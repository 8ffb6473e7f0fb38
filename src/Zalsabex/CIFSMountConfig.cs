/*
 * Holds a network share location and its login details and round-trips them through a JSON
 * dictionary, with the password passed through caller-supplied encrypt and decrypt functions.
 * FromJSON goes through the constructor, so a stored location is checked again when read.
 */
using System;
using Base;
using Zalsabex.CIFS;

namespace Zalsabex
{
	/// <summary>
	/// A network share (\\server\share[\path]) and the credentials it is mounted with. The
	/// constructor normalises the path to backslashes and throws when it names no server and
	/// share.
	/// </summary>
	public class CIFSMountConfig
	{
		public CIFSMountConfig(string networklocation)
		{
			if (string.IsNullOrWhiteSpace(networklocation))
				throw new ArgumentException("no network path", nameof(networklocation));
			// Trailing backslashes are dropped, so \\nas\music\ is stored as \\nas\music.
			string path = CIFSUtil.WindowsizePath(networklocation.Trim()).TrimEnd('\\');
			// serverend is the backslash after the server name: for \\nas\music it is 5, and -1
			// when there is no leading \\ or no later separator.
			int serverend = path.StartsWith(@"\\", StringComparison.Ordinal) ? path.IndexOf('\\', 2) : -1;
			// A value of 2 or less rejects an empty server name, as in \\\music.
			if (serverend <= 2 || serverend == path.Length - 1)
				throw new ArgumentException($"not a network share path: {networklocation}", nameof(networklocation));
			NetworkLocation = path;
		}

		public string NetworkLocation { get; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string Workgroup { get; set; }

		public JDictionary ToJSON(Func<string, string> encrypt)
		{
			// A null password is stored as null without calling encrypt, and FromJSON skips
			// decrypt for it.
			return new JDictionary(
				"networklocation", NetworkLocation,
				"username", Username,
				"password", Password == null ? null : encrypt(Password),
				"workgroup", Workgroup);
		}

		public static CIFSMountConfig FromJSON(JDictionary j, Func<string, string> decrypt)
		{
			string password = (string)j["password"];
			return new CIFSMountConfig((string)j["networklocation"])
			{
				Username = (string)j["username"],
				Password = password == null ? null : decrypt(password),
				Workgroup = (string)j["workgroup"]
			};
		}
	}
}
