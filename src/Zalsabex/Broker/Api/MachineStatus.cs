/*
 * Machine licensing and account states; Licensed is 0, so a default value reads as Licensed.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Enums

	public enum MachineStatus
	{
		Licensed,
		NeedsAccount,
		NeedsLicense,
		LicenseExpired,
		NeedsBump,
		Indeterminate,
		Unauthorized,
		Banned,
		TokenExpired,
		AccountIssue,
	}
	#endregion
}
