/*
 * Declares the account contract. Accounts is the entry point: password or single-sign-on login,
 * logout, password reset, user creation, refresh of account data and machine status, and machine
 * bumping, with asynchronous outcomes delivered through ResultCallback. Account describes the
 * signed-in user and its profiles, which it also creates and edits through callbacks. Both raise
 * Changed so observers can re-read their properties.
 */
using Base;
using Base;
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface Account
    {
        public string UserId { get; }
        public string Token { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string Country2ISO { get; }
        public string Email { get; }
        public bool JoinMailingList { get; }
        public LicenseExpiringSoon ExpiringSoon { get; }
        public Nag Nag { get; }
        public bool IsBurnIn { get; }
        public void CreateProfile(ProfileCreate createoptions, ResultCallback<Profile> cb_result);
        public void Edit(AccountEdit edit, ResultCallback cb_result);
        public DataList<Profile> Profiles { get; }
        public event Action<Account, Profile> ProfileDeleted;
        public event Action<Account> Changed;
    }

    /// <summary>
    /// Values are explicit, and NoAccountConfigured is 0, so it is what default(AccountStatus)
    /// yields.
    /// </summary>
    public enum AccountStatus
    {
        NoAccountConfigured = 0,
        LoggedIn = 1,
        Unauthorized = 2,
        Banned = 3,
        TokenExpired = 4,
        PendingLogin = 5,
    }

    [ByRef]
    public interface Accounts
    {
        void Login(string email, string password, ResultCallback<Account> cb_result);
        /// <summary>
        /// Single sign-on is split in two: LoginSSOGenerateUrl hands back a URL through its
        /// callback, and LoginSSOConfirm later takes a code and has no callback of its own.
        /// </summary>
        void LoginSSOGenerateUrl(ResultCallback<string> cb_url);
        void LoginSSOConfirm(string code);
        void Logout();
        void ResetPassword(string email, ResultCallback cb_result);
        void RefreshAccountData(ResultCallback cb_result);

        AccountStatus AccountStatus { get; }
        Account Account { get; }
        MachineStatus MachineStatus { get; }
        DataList<BumpMachine> BumpMachines { get; }

        void BumpMachine(string machine_id_to_bump, ResultCallback cb_result);
        void RefreshMachineStatus(ResultCallback cb_result);

        bool SupportsFacebook { get; }
        bool IsSSOSupported { get; }
        public void UserCreate(string branding, string firstname, string lastname, string email, string password, string source, string referredby, bool joinmailinglist, string birthdate, bool? sendemail, ResultCallback cb_result);

        event Action<Accounts> Changed;
    }

}
