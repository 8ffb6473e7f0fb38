/*
 * Exposes the Accounts API to a script layer. The attributes map script-side names to six
 * properties and a logout method, and each method_ wrapper forwards its arguments to the matching
 * asynchronous Accounts call. Each wrapper then reduces the result to what the script callback
 * receives, which is usually just the status string. Login is the only wrapper that also hands
 * back an Account and raises a profile-change notification.
 */
using System;
using Base;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client {
	[ExtensionAttribute(typeof(Accounts))]
	[ExposePropertyAttribute("account_status", "AccountStatus")]
	[ExposePropertyAttribute("supports_facebook", "SupportsFacebook")]
	[ExposePropertyAttribute("account", "Account")]
	[ExposePropertyAttribute("machine_status", "MachineStatus")]
	[ExposePropertyAttribute("bump_machines", "BumpMachines")]
	[ExposePropertyAttribute("is_sso_supported", "IsSSOSupported")]
	[ExposeMethodAttribute("logout", "Logout")]
	public static class brooexposure_BROKERAccounts
	{
		public static void method_generate_sso_url(Accounts accounts, Action<string> cb_url)
		{
			// On failure the callback gets null instead of a URL, so callers must test for null.
			accounts.LoginSSOGenerateUrl(urlRes => {
				if(urlRes.IsSuccess)
				{
					cb_url(urlRes.Value);
				}
				else
				{
					cb_url(null);
				}
			});
		}
		
		public static void method_login(Accounts accounts, string email, string password, Action<string, Account> cb)
		{
			accounts.Login(email, password, result => {
				// The Account is passed only on success and is null otherwise, while the status is
				// passed in both cases.
				cb(result.Status, result.IsSuccess ? result.Value : null);
				// The profile-change notification fires after the script callback, whether or not
				// the login succeeded.
				BrokerAccount.OnCurrentProfileChanged();
			});
		}
		
		public static void method_user_create(Accounts accounts, string firstname, string lastname, string email, string password, string source, string referredby, bool joinmailinglist, string birthdate, bool? sendemail, Action<string> cb)
		{
			// The leading argument is always an empty string, and only result.Status is forwarded
			// to the callback.
			accounts.UserCreate("", firstname, lastname, email, password, source, referredby, joinmailinglist, birthdate, sendemail, result => {
				cb(result.Status);
			});
		}
		
		public static void method_reset_password(Accounts accounts, string email, Action<string> cb)
		{
			accounts.ResetPassword(email, result => {
				cb(result.Status);
			});
		}
		
		public static void method_bump_machine(Accounts accounts, string id, Action<string> cb)
		{
			accounts.BumpMachine(id, result => {
				cb(result.Status);
			});
		}
		
		public static void method_refresh_machine_status(Accounts accounts, Action<string> cb)
		{
			// The wrapper forwards only the status, so scripts must read the machine_status
			// property to see the refreshed value.
			accounts.RefreshMachineStatus(result => {
				cb(result.Status);
			});
		}
		
		public static void method_refresh_account_data(Accounts accounts, Action<string> cb)
		{
			accounts.RefreshAccountData(result => {
				cb(result.Status);
			});
		}
	}
}
