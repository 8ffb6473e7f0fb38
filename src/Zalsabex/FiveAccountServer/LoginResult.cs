/*
 * Parses a login reply's userid, token and expiration into one object and formats it for logs.
 */
using Zalsabex.JSONExtensions;

namespace Zalsabex.FiveAccountServer
{
	public sealed class LoginResult
	{
		public string UserId     { get; set; }
		public string Token      { get; set; }
		public int    Expiration { get; set; }

		public static LoginResult FromJSON( object jobj )
		{
			return new LoginResult{ UserId     = jobj.GetString("userid"),
				                      Token      = jobj.GetString("token"),
				                      Expiration = jobj.GetInt("expiration") };
		}

		public override string ToString()
		{
			// Prints only whether Token is set, never its value.
			return $"UserId {UserId}\nToken {(Token != null ? "present" : "null")}\n Expiration {Expiration}";
		}
	}
}
