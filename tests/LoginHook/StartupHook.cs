using System;
using System.Linq;
using System.Reflection;
using System.Threading;

/// <summary>
/// The tests' own startup hook, loaded into the built server by DOTNET_STARTUP_HOOKS. The
/// account's sign-in and licence are the maker's services and stay in force; the tests begin
/// behind them, at the call the server makes once a login has passed (Accounts._DataUpdated):
/// State.NotifyIsLoggedIn(user id), posted to the broker's misc thread. It is made once the
/// broker's modules are initialised (State._did_init_transport), for the user id in
/// ZALSABEX_TEST_USERID. Everything that follows is the program's own code.
/// With ZALSABEX_TEST_BACKUP set, the immediate backup is made behind the licence check as well:
/// once a client's StartImmediateBackupNow has set the immediate destination's location (and
/// stopped at ImmediateBackupDestination.StartBackup's IsLicensed), the line after that check,
/// StartBackup(location, null, false), is called on the misc thread.
/// With ZALSABEX_TEST_UNSIGNED set, the maker's services' requests are begun behind their signing
/// too (the hidden platform routine, which stays unwritten): after the login, the program's own
/// NullAuthProvider is put back as BaseProxy.DefaultAuthProvider, so a request goes out unsigned,
/// as to the tests' search service stand-in (stubs/SearchService).
/// With ZALSABEX_TEST_NOMOBILEAUTH set, the mobile API's requests are begun behind its checks: once
/// the Mobile module is made, its own view of the account (what its ev_accounts_changed reads
/// from a passing login) is logged in and licensed, and, as the request's keypair comes from the
/// maker's mobile service and the hidden platform routine (both unwritten), its own plain-JSON
/// mode, NoMobileAuth, is turned on.
/// </summary>
internal class StartupHook
{
    public static void Initialize()
    {
        string userid = Environment.GetEnvironmentVariable("ZALSABEX_TEST_USERID");
        if (string.IsNullOrEmpty(userid))
            return;
        new Thread(() => Login(userid)) { IsBackground = true, Name = "tests' login hook" }.Start();
    }

    static void Login(string userid)
    {
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        object state = null;
        Assembly core = null;
        while (true)
        {
            Thread.Sleep(200);
            // The core library is not loaded here before the program loads it.
            core ??= AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Zalsabex.Core");
            state ??= core?.GetType("Zalsabex.Broker.Modules.Core").GetProperty("State", all).GetValue(null);
            if (state != null && (bool)state.GetType().GetField("_did_init_transport", all).GetValue(state))
                break;
        }
        var misc = state.GetType().GetProperty("MiscThread", all).GetValue(state);
        var context = (SynchronizationContext)misc.GetType().GetProperty("SynchronizationContext").GetValue(misc);
        var notify = state.GetType().GetMethod("NotifyIsLoggedIn", all);
        context.Post(_ => notify.Invoke(state, new object[] { userid }), null);
        if (Environment.GetEnvironmentVariable("ZALSABEX_TEST_UNSIGNED") != null)
            core.GetType("Zalsabex.ServiceProxies.BaseProxy").GetProperty("DefaultAuthProvider")
                .SetValue(null, Activator.CreateInstance(core.GetType("Zalsabex.ServiceProxies.NullAuthProvider")));
        if (Environment.GetEnvironmentVariable("ZALSABEX_TEST_NOMOBILEAUTH") != null)
        {
            object mobile;
            while ((mobile = state.GetType().GetProperty("Mobile", all).GetValue(state)) == null)
                Thread.Sleep(200);
            foreach (var (name, value) in new[] { ("_accountStatus", "LoggedIn"), ("_machineStatus", "Licensed") })
            {
                var field = mobile.GetType().GetField(name, all);
                field.SetValue(mobile, Enum.Parse(field.FieldType, value));
            }
            mobile.GetType().GetField("NoMobileAuth", all).SetValue(mobile, true);
        }

        if (Environment.GetEnvironmentVariable("ZALSABEX_TEST_BACKUP") == null)
            return;
        var backups = state.GetType().GetProperty("Backups", all).GetValue(state);
        var immediate = backups.GetType().GetField("_immediate", all).GetValue(backups);
        var location = immediate.GetType().GetField("_location", all);
        var start = immediate.GetType().GetMethods(all).Single(m => m.Name == "StartBackup" && m.GetParameters().Length == 3);
        // The location is read on the misc thread, where StartImmediateBackupNow sets it.
        var started = new ManualResetEventSlim();
        while (!started.Wait(200))
            context.Post(_ =>
            {
                var entry = location.GetValue(immediate);
                if (entry == null || started.IsSet)
                    return;
                started.Set();
                start.Invoke(immediate, new object[] { entry, null, false });
            }, null);
    }
}
