/*
 * Builds two user-agent strings for the client from Debug and AppEnvironment values and caches
 * each in its own field of one shared instance. The internal string is rebuilt whenever
 * Debug.UserId differs from the value seen at the last build, while the external string is built
 * once and then kept.
 */
using Eldelin;
using System;
using System.Text;

namespace Zalsabex
{
	public sealed class ClientUserAgent : UserAgent
	{
		public static readonly ClientUserAgent Instance = new ClientUserAgent();

		public override string Internal
		{
			get
			{
				// The cache is rebuilt on first use and whenever the user id changes, including a
				// change to or from null.
				if ( null == _internal || _lastuserid != Debug.UserId )
				{
					_lastuserid = Debug.UserId;

					var sbint = new StringBuilder();
					sbint.AppendFormat( "serial={0}", Debug.SerialNumber );
					if ( null != Debug.UserId )
					{
						sbint.AppendFormat( ",userid={0}", Debug.UserId );
					}
					if ( !AppEnvironment.IsDevEnvironment )
						sbint.AppendFormat( ",version={0}-{1}", Debug.Version.MachineValue, Debug.Version.Branch );
					else
						sbint.AppendFormat( ",version=dev" );
					if ( null != AppEnvironment.AppNameWithModifier )
					{
						sbint.AppendFormat( ",appname={0}", AppEnvironment.AppNameWithModifier);
					}
					// Fields are separated by commas, so commas inside the OS version become
					// underscores to keep the list splittable.
					sbint.AppendFormat( ",os={0}", AppEnvironment.OSVersion.Replace(",", "_") );

					_internal = sbint.ToString();
				}
				return _internal;
			}
		}

		public override string External
		{
			get
			{
				if ( null == _external )
				{
					var sbex = new StringBuilder();

					sbex.Append( "Zalsabex/" );
					// A machine value of zero or less falls back to "dev" or "cloud"; e.g. 512
					// gives "Zalsabex/512 (...)".
					if ( Debug.Version.MachineValue > 0 )
						sbex.Append( Debug.Version.MachineValue );
					else
						if ( AppEnvironment.IsDevEnvironment )
						sbex.Append( "dev" );
					else
						sbex.Append( "cloud" );

					sbex.AppendFormat( $" ({ AppEnvironment.AppNameWithModifier }; {AppEnvironment.Platform})" );
					_external = sbex.ToString();
				}
				return _external;
			}
		}

		private string _internal;
		private string _external;
		private string _lastuserid;

		/// <summary>
		/// The private constructor leaves Instance as the only object, so every caller shares both
		/// caches.
		/// </summary>
		private ClientUserAgent()
		{
		}
	}
}
