namespace Zalsabex {
	/// <summary>A user agent object, that returns user-agent strings describing HTTP traffic.</summary>
	public abstract class UserAgent {
		/// <summary>The user-agent header value for internal transfers</summary>
		public abstract string Internal { get; }

		/// <summary>The user-agent header value for external transfers</summary>
		public abstract string External { get; }
	}

	/// <summary>A user agent object having the same fixed values for all transfers</summary>
	public sealed class FixedUserAgent : UserAgent {
		/// <summary>
		/// Both values are stored exactly as given, so either may be null, and they never change
		/// after construction.
		/// </summary>
		readonly string _internal, _external;


		/// <summary>Constructs a user agent object given two fixed user-agent header values</summary>
		/// <param name="internal">The user-agent header value for internal transfers</param>
		/// <param name="external">The user-agent header value for external transfers</param>
		public FixedUserAgent(string @internal, string external) {
			_internal = @internal;
			_external = external;
		}

		/// <summary>
		/// Every transfer gets the same string, whatever the request.
		/// </summary>
		public override string Internal { get { return _internal; } }
		public override string External { get { return _external; } }
	}
}
