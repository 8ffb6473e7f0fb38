/*
 * Login outcomes for an account service; NotSupported is 0 and so the default.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum LoginStatus
	{
		NotSupported,
		Disabled,
		NoAccountConfigured,
		AttemptingLogin,
		LoginSucceeded,
		LoginFailed,
		InvalidSubscription,
		Suspended,
		AttemptExpired,
	}
	#endregion
}
